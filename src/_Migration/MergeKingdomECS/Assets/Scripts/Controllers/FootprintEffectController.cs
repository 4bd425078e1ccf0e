/*
 * Speeds up the timers of whatever occupies cells covered by a healed entity's footprint, and
 * keeps one particle object on each affected cell. Initialize runs one pass with the seconds since
 * the last save, Execute runs a pass every frame with the frame's delta time, and EndDrag runs a
 * pass with zero seconds that only adds or removes particles. StartDrag removes the particles
 * under the dragged entity's footprint before it moves. Every add and every removal goes through
 * cellEffectDB, the map from a cell to the particle object shown on it.
 */
using System.Collections.Generic;
using Entitas;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;
using BrataRen.Framework.IsoMath;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    // Handles all the entities with a Footprint and which are healed
    // It reads all the Footprint Effects and applies a different visual effect on affected entities
    public class FootprintEffectController : IInitializeSystem, IExecuteSystem, DragHandler
    {
        DataProvider dataProvider;
        IsoTransform isoTransform;

        ObjectFactory objectFactory;
        GridController gridController;
        GridRenderController gridRenderController;
        /// <summary>
        /// Holds at most one particle object per cell; an entry is added only after
        /// HasCellVisualEffect reports none, since Dictionary.Add throws on a key that is already
        /// present.
        /// </summary>
        Dictionary<Cell, GameObject> cellEffectDB = new Dictionary<Cell, GameObject>();

        public FootprintEffectController(GridController gridController, GridRenderController gridRenderController)
        {
            this.gridController = gridController;
            this.gridRenderController = gridRenderController;
            // The object factory is resolved here, but the data provider and iso transform are
            // resolved only in Initialize, so any pass that looks up effect data or positions
            // needs Initialize to have run first.
            this.objectFactory = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<ObjectFactory>();
        }

        public void Initialize()
        {
            dataProvider = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<DataProvider>();
            isoTransform = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<IsoTransform>();

            // Apply footprint effects with elapse time to have an initial effect visual for first app load
            ApplyFootprintEffectsForAllEntities(dataProvider.GetElapseSecondsFromLastSave());
        }

        public void Execute()
        {
            // Each frame subtracts delta time times (multiplier - 1) from each affected timer's
            // target time.
            ApplyFootprintEffectsForAllEntities(Time.deltaTime);
        }

        void ApplyFootprintEffectsForAllEntities(float elapsedTime)
        {
            // Only entities that have both a Footprint and an EntityIsHealed component are
            // visited, and each is handled on its own, so overlapping footprints can lower the
            // same timer more than once per pass while the cell still gets one particle.
            var entityGroups = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.Footprint, GameMatcher.EntityIsHealed));
            foreach (var entity in entityGroups)
            {
                var footprintData = entity.footprint.footprint;

                // Entities whose base footprint lists no effect ids are skipped here, so the
                // clearing branch in ApplyFootprintEffects is reached only when an active override
                // lists no effects while the base footprint lists some.
                if (footprintData == null || footprintData.footprintEffectId.Count == 0)
                {
                    continue;
                }

                if (!entity.hasFootprint)
                {
                    continue;
                }

                ApplyFootprintEffects(entity, elapsedTime);
            }
        }

        private void ApplyFootprintEffects(Entity entity, float elapsedTime)
        {
            // An active override's footprint supplies the effect list, while the cells walked
            // afterwards come from the entity's base footprint.
            var footprintData = entity.footprint.currOverride != null ? entity.footprint.currOverride.footprint.footprint : entity.footprint.footprint;

            if (footprintData.footprintEffectId.Count > 0)
            {
                // apply for multiple RepeatedField<string> footprintEffectId in FootprintData
                foreach (var effect in footprintData.footprintEffectId)
                {
                    // Effect ids other than "time_multiplier" match no case and are ignored.
                    switch (effect)
                    {
                        case "time_multiplier":
                            ApplyTimeMultiplierEffect(entity, effect, entity.grid.cell.row, entity.grid.cell.column, elapsedTime);
                            break;
                    }
                }
            }
            else
            {
                // Clear all existing FE on grid cells
                if (!footprintData.isDefault) {
                    // A default override keeps the particles; any other effect-free override
                    // clears them from the whole base footprint.
                    RemoveAllEffectsFromFootprint(entity);
                }
            }
        }

        /// <summary>
        /// Clear all existing FE on grid cells
        /// </summary>
        /// <param name="entity">  Entity. </param>
        private void RemoveAllEffectsFromFootprint(Entity entity)
        {
            var footprintData = entity.footprint.footprint;
            // Unlike the other loops, this one visits every cell of the footprint rectangle, not
            // only area-effect cells, and skips cells that fall outside the grid.
            for (int r = 0; r < footprintData.Rows; r++)
            {
                for (int c = 0; c < footprintData.Cols; c++)
                {
                    int cartCol = MergeKingdomUtils.FootprintColToCartCoord(entity.row, c, footprintData);
                    int cartRow = MergeKingdomUtils.FootprintRowToCartCoord(entity.col, r, footprintData);
                    var foundCell = gridController.GetCell(cartCol, cartRow);
                    if (foundCell != null)
                    {
                        RemoveFootprintVisualEffectsToEntityCell(foundCell);
                    }
                }
            }

        }

        void ApplyTimeMultiplierEffect(Entity entity, string effectId, int row, int col, float elapsedTime)
        {
            // The effect's configuration supplies the multiplier, the occupant type filter and the
            // particle prefab used below.
            FootprintEffectData effectData = dataProvider.GetFootprintEffectDataWithId(effectId);
            FootprintDataVO footprintData = entity.footprint.footprint;

            for (int r = 0; r < footprintData.Rows; r++)
            {
                for (int c = 0; c < footprintData.Cols; c++)
                {
                    // Only footprint cells flagged as area effect are touched; other footprint
                    // cells keep whatever particle they already have.
                    if (!footprintData.IsAreaEffect(r, c))
                    {
                        continue;
                    }

                    int cartCol = MergeKingdomUtils.FootprintColToCartCoord(entity.row, c, footprintData);
                    int cartRow = MergeKingdomUtils.FootprintRowToCartCoord(entity.col, r, footprintData);

                    Cell foundCell = gridController.GetCell(cartCol, cartRow);
                    // The occupant must have a timed action that is currently enabled; an empty,
                    // missing or idle cell loses its particle instead, and removal returns at once
                    // for a null cell.
                    if (foundCell != null && !foundCell.IsEmpty() && foundCell.GetOccupant().hasTimedAction && foundCell.GetOccupant().timedAction.enabled)
                    {
                        // A filter of NONE lets every occupant type through; otherwise the
                        // occupant's type must match exactly.
                        if (effectData.objectTypeFilter == GameObjectType.NONE || foundCell.GetOccupant().gameObject.type == effectData.objectTypeFilter)
                        {
                            Entity targetEntity = foundCell.GetOccupant();
                            float multiplier = effectData.multiplier; // increasing speed
                            // Worked example: a multiplier of 3 with 0.2 seconds elapsed gives 0.2
                            // * 2 = 0.4 seconds taken off targetTime; a multiplier of 1 gives 0,
                            // and one below 1 raises targetTime. With 0 seconds from EndDrag only
                            // the particle is refreshed.
                            float applyTime = elapsedTime * (multiplier - 1.0f);

                            targetEntity.timedAction.targetTime -= applyTime;

                            // The particle is created once per cell and left in place on later
                            // passes, while the timer change above happens on every pass.
                            if (!HasCellVisualEffect(foundCell)) {
                                ApplyFootprintVisualEffectsToEntityCell(foundCell, effectId);
                            }
                        }
                        else {
                            RemoveFootprintVisualEffectsToEntityCell(foundCell);
                        }
                    }
                    else {
                        RemoveFootprintVisualEffectsToEntityCell(foundCell);
                    }
                }
            }
        }

        /// <summary>
        /// Removes particles only from the area-effect cells of the base footprint, the same cells
        /// ApplyTimeMultiplierEffect decorates.
        /// </summary>
        void ClearFXObjectsForEntityFootprint(Entity entity)
        {
            var footprintData = entity.footprint.footprint;
            for (int r = 0; r < footprintData.Rows; r++)
            {
                for (int c = 0; c < footprintData.Cols; c++)
                {
                    if (!footprintData.IsAreaEffect(r, c))
                    {
                        continue;
                    }

                    int cartCol = MergeKingdomUtils.FootprintColToCartCoord(entity.row, c, footprintData);
                    int cartRow = MergeKingdomUtils.FootprintRowToCartCoord(entity.col, r, footprintData);

                    var foundCell = gridController.GetCell(cartCol, cartRow);
                    if (foundCell != null)
                    {
                        RemoveFootprintVisualEffectsToEntityCell(foundCell);
                    }
                }
            }
        }

        public bool StartDrag(Vector2 touchPos, Entity dragged)
        {
            if (dragged != null && dragged.hasFootprint)
            {
                ClearFXObjectsForEntityFootprint(dragged);
            }
            // Returning false lets the other drag handlers still receive the event.
            return false;
        }
        public bool Drag(Vector2 touchPos, Entity dragged)
        {
            return false;
        }
        public bool EndDrag(Vector2 touchPos, Entity dragged)
        {
            // A zero-second pass puts particles back at the dropped position without moving any
            // timer.
            ApplyFootprintEffectsForAllEntities(0f);
            return false;
        }

        void ApplyFootprintVisualEffectsToEntityCell(Cell cell, string effectId)
        {
            // The particle is spawned at the iso center computed from the cell's row and column.
            var cellCartCoord = isoTransform.CartToIsoCenter(cell.row, cell.column);
            var effectData = dataProvider.GetFootprintEffectDataWithId(effectId);
            cellEffectDB.Add(cell, objectFactory.CreateParticleFX(effectData.particleEffect, cellCartCoord));
        }

        void RemoveFootprintVisualEffectsToEntityCell(Cell cell)
        {
            if (cell == null || !cellEffectDB.ContainsKey(cell)) {
                return;
            }
            // Removal deactivates the particle object instead of destroying it and then forgets
            // it, so a later pass creates a fresh object for the same cell.
            cellEffectDB[cell].SetActive(false);
            cellEffectDB.Remove(cell);
        }

        bool HasCellVisualEffect(Cell cell)
        {
            return cellEffectDB.ContainsKey(cell);
        }
    }
}
