/*
 * Turns drag and tap gestures on the world grid into placing, merging and swapping entities.
 * StartDrag records the cell the entity came from and lifts its footprint off the world grid so
 * those cells don't block the drop. EndDrag then picks one outcome for the drop cell: merge with a
 * matching occupant, move into free cells, swap the occupants out, or snap back to the old
 * position. The grid render and highlights are refreshed as each outcome is applied, and any drop
 * of a grid entity saves player data. Tap up and drag start also close the shop popups when the
 * gesture begins outside the UI.
 */
using System.Collections.Generic;
using Entitas;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrataRen.MergeKingdom.Controllers
{


    public class GameController : DragHandler, TapHandler, IInitializeSystem
    {

        /// <summary>
        /// Holds the entity between StartDrag and EndDrag; null otherwise.
        /// </summary>
        Entity currDragEntity;
        /// <summary>
        /// The cell the dragged entity occupied when the drag began; EndDrag clears the highlights
        /// left around it.
        /// </summary>
        Cell lastDragCell;
        IsoTransform isoTransform;

        MergeController mergeController;
        PersistenceManager persistenceManager;
        WorldController worldController;
        DataProvider dataProvider;
        UIDataContext uiDataContext;
        GridRenderController gridRenderController;
        DraneDex draneDex;
        HighlightController highlightController;

        public GameController(WorldController worldController, MergeController mergeController, PersistenceManager persistenceManager, GridRenderController gridRenderController, HighlightController highlightController)
        {
            this.mergeController = mergeController;
            this.persistenceManager = persistenceManager;
            this.worldController = worldController;
            this.gridRenderController = gridRenderController;
            this.highlightController = highlightController;
        }

        public void Initialize() {
            isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            // The UI data context is fetched by name from the context manager, not from the
            // service locator.
            uiDataContext = (UIDataContext)ContextManager.Inst["UIContext"];
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
        }

        #region TapHandler implemetation

        public bool TapDown(Vector2 touchPos, Entity tapped)
        {
            return false;
        }

        public bool TapUp(Vector2 touchPos, Entity tapped)
        {
            // Test if pointer is not over any UI elements
            bool isPointerOverUI = !GestureController.IsUIObject(EventSystem.current);

            // Close Shop popup
            if (isPointerOverUI && draneDex.currentState.state == "shop_popup")
            {
                // Returning true after closing the popup tells the caller the tap was consumed.
                draneDex.ChangeState("game");
                return true;
            }

            return false;
        }

        #endregion

        #region DragHandler implementation

        public bool StartDrag(Vector2 touchPos, Entity dragged)
        {
            // Stays null for entities that are not on the grid, and EndDrag then clears highlights
            // with a null cell.
            lastDragCell = dragged != null && dragged.hasGrid ? dragged.grid.cell : null;
            currDragEntity = dragged;

            // Reset Entity Grid Cell Footprint in case the position stays the same after merge
            if (dragged != null && dragged.hasGrid && dragged.grid.cell != null && !dragged.grid.cell.IsEmpty())
            {
                // Remove entity from footprint in the World grid
                worldController.RemoveEntityFromEntityFootprint(dragged);

                // Remove entity from footprint with current override
                if (dragged.hasFootprint && dragged.footprint.currOverride != null)
                {
                    worldController.RemoveFootprintOverride(dragged, false);
                } else
                {
                    worldController.RemoveEntityFromEntityFootprint(dragged);
                }

				// While the entity is held, the cells under its lifted footprint go back to their
				// default look.
				gridRenderController.SetGridCellDefaultRenderForFootprint(dragged, true);
            }

            bool isPointerOverUI = !GestureController.IsUIObject(EventSystem.current);
            // Either popup closes back to the "game" state and consumes the drag start; otherwise
            // false lets other handlers react.
            if (isPointerOverUI) {
                // Close Shop popup
                if (draneDex.currentState.state == "shop_popup") {
                    draneDex.ChangeState("game");
                    return true;
                }
                // Close Expedition_Shop popup
                else if (draneDex.currentState.state == "currency_shop_popup") {
                    draneDex.ChangeState("game");
                    return true;
                }
            }
            return false;
		}

        //stop propagation if we did something here
        public bool Drag(Vector2 touchPos, Entity dragged){
            return false;
        }

        public bool EndDrag(Vector2 touchPos, Entity dragged)
        {
            // Get current cell (sync with input)
            var touchPosCart = isoTransform.ScreenToCart(touchPos);
            // The cart coordinates are truncated to ints, and the cell can be null when the drop
            // lands off the grid; it is passed to the validity check as is.
            var cell = worldController.GetCell((int)touchPosCart.x, (int)touchPosCart.y);


            // Cannot drag null or not grid entities
            if (dragged != null && dragged.hasGrid)
            {
                // Is a valid grid to place
                if (worldController.IsValidCellForFootprint(cell, dragged)) {
                    // A merge takes priority over a plain move; if the merge controller declines,
                    // the drop falls back to swapping or snapping back.
                    if (IsFootprintOverlapMergeable(dragged, cell)) {
                        bool haveMerge = mergeController.Merge(cell.row, cell.column, dragged);
                        if (!haveMerge) {
                            SwapOrResetPosition(dragged, cell);
                        }
                    } else if (IsCellFree(cell, dragged)) {
                        DoPositionEntity(dragged, cell);  
                    } else {
                        SwapOrResetPosition(dragged, cell);
                    }
                }
                else {
                    // Return to last position if dragged on existing entity or on unavailable isoTransform
                    worldController.ResetEntityPosition(dragged, dragged, Easing.Functions.QuadraticEaseInOut, 0.3f);
                    // Restores the cell render for the footprint at the entity's unchanged row and
                    // column.
                    gridRenderController.SetGridCellRenderForFootprintAtLocation(dragged.row, dragged.col, true, true, dragged);

                    if (cell != null) {
                        highlightController.DisableAllHighlightStatesForFootprint(dragged, cell);
                    }
                }

                // Disable all Highlight Footprints from lastDragCell
                highlightController.DisableAllHighlightStatesForFootprint(dragged, lastDragCell);   

                // Save Grid state on each merge
                persistenceManager.SavePlayerData();
            }

			//Disable all Highlight Footprints from drop grid
			if (dragged != null && dragged.hasGrid && dragged.grid.cell != null && !dragged.grid.cell.IsEmpty())
			{
                highlightController.DisableAllHighlightStatesForFootprint(dragged, cell);
            }

            // Cleared whatever the outcome, so each drag ends here.
            currDragEntity = null;
            // stop propagation if we did something here
            return false;
        }

        #endregion

        // Place Dragged entity in an empty grid cell
        private void DoPositionEntity(Entity dragged, Cell target)
		{
			// The move is eased with a quadratic in-out curve over 0.3 seconds, like every other
			// move in this class.
			worldController.SetEntityPosition(dragged, target.row, target.column, dragged, true, Easing.Functions.QuadraticEaseInOut, 0.3f);
            gridRenderController.SetGridCellRenderWithEntityFootprint(dragged, true);

            // Disable all Highlight Footprints from drop grid
            highlightController.DisableAllHighlightStatesForFootprint(dragged, target);

            // Links are refreshed after placement so expansion footprints, overrides and footprint
            // status match the new position.
            UpdatePositionedEntityLinks(dragged);
        }

        void UpdatePositionedEntityLinks(Entity positioned) {
            // Update footprint when positioned an expansion piece
            if (positioned != null && positioned.hasFootprint && positioned.footprint.footprint.expansionPiece) {
                // Expansion pieces rewrite their footprint at the new spot and redraw it before
                // the overrides are checked.
                worldController.UpdateExpansionPieceFootprint(positioned);
                gridRenderController.SetGridCellRenderWithEntityFootprint(positioned, true);
            }

            // Manage expansion Footprint Overrides
            gridRenderController.CheckAllEntityOverrides();

            // Update footprint area of positioned item and linked entities
            gridRenderController.RefreshAllFootprintStatus(positioned);
        }

        bool IsCellFree(Cell cell, Entity dragged) {
            return worldController.IsValidCellForFootprint(cell, dragged)
                && !worldController.IsFootprintOccupied(cell, dragged);
        }

        // Returns TRUE if target cell is occupied with a mergeable footprint overlap
        bool IsFootprintOverlapMergeable(Entity dragged, Cell target) {
            // The footprint comes from the configuration for the object id, not from the entity's
            // component, so an active override doesn't change which cells are tested.
            FootprintDataVO draggedFootprintVo = dataProvider.GetObjectFootPrint(dragged.gameObject.id);
            for (int r = 0; r < draggedFootprintVo.Rows; r++) {
                for (int c = 0; c < draggedFootprintVo.Cols; c++) {
                    // Only footprint cells that are both non-empty and occupied are tested against
                    // the grid.
                    if (draggedFootprintVo.IsEmpty(r, c) || !draggedFootprintVo.IsOccupied(r, c)) {
                        continue;
                    }
                    // Target location
                    int cellCol = MergeKingdomUtils.FootprintColToCartCoord(target.row, c, draggedFootprintVo);
                    int cellRow = MergeKingdomUtils.FootprintRowToCartCoord(target.column, r, draggedFootprintVo);

                    // Get footprint cell in grid for entity using correct world target isoTransform
                    Cell footprintCell = worldController.GetCell(cellCol, cellRow);

                    // A match needs a different entity with the same object id; while lockMerge is
                    // set, no cell can return true, so the method ends with false.
                    if (footprintCell != null && !footprintCell.IsEmpty() && footprintCell.GetOccupant() != dragged && string.Equals(footprintCell.GetOccupant().gameObject.id, dragged.gameObject.id)) {
						if (!mergeController.lockMerge) {
							return true;
						}
                    }
                }
            }
            return false;
        }

        // Uses dragged entity footprint to place target or swist the other
        void SwapOrResetPosition(Entity dragged, Cell target) {
            
            // CanSwap fills this list through ref with the entities that would have to move.
            List<Entity> swappables = new List<Entity>();
            if (worldController.CanSwap(dragged, target, ref swappables)) {
                SwapAll(dragged, target, swappables);
                highlightController.DisableAllHighlightStatesForFootprint(dragged, target);
            } else {
                // Return to last position 
                worldController.ResetEntityPosition(dragged, dragged, Easing.Functions.QuadraticEaseInOut, 0.3f);
                highlightController.DisableAllHighlightStatesForFootprint(dragged, target);
                gridRenderController.SetGridCellRenderForFootprintAtLocation(dragged.row, dragged.col, true, true, dragged);
            }

			// Runs after either branch and refreshes the footprint status of every entity, since a
			// swap can move several at once.
			gridRenderController.RefreshAllFootprintStatusForAllEntities();
        }

        void SwapAll(Entity dragged, Cell target, List<Entity> swappables) {
            // The dragged entity and then every swappable are taken off the grid first, so their
            // cells are free before any of them is placed again.
            worldController.RemoveEntity(dragged);
            for (int i = 0; i < swappables.Count; i++) {
                Entity swap = swappables[i];
                if (swap.footprint.footprint.expansionPiece) {
                    worldController.RemoveFootprintOverride(swap, false);
                }

                // Disable expansion footprint and remove from grid
                worldController.RemoveEntity(swap);

                // Refresh footprint render
                gridRenderController.SetGridCellRenderWithEntityFootprint(swap, true);
            }

            // The dragged entity is placed before the displaced entities search for new cells, and
            // each of those is placed before the next one searches.
            worldController.SetEntityPosition(dragged, target.row, target.column, dragged, true, Easing.Functions.QuadraticEaseInOut, 0.3f);
            UpdatePositionedEntityLinks(dragged);

            // Refresh footprint render
            gridRenderController.SetGridCellRenderForFootprintAtLocation(target.row, target.column, true, true, dragged);

            for (int i = 0; i < swappables.Count; i++) {
                Entity swap = swappables[i];
                // The search starts from the swapped entity's own grid cell and uses its
                // configured footprint.
                Cell nextCell = worldController.GetClosestEmptyCellForEntity(dataProvider.GetObjectFootPrint(swap.gameObject.id), swap.grid.cell, swap);

                // Place the next object
                if (swap.footprint.footprint.expansionPiece) {
                    worldController.RemoveFootprintOverride(swap, false);
                }
                worldController.SetEntityPosition(swap, nextCell.row, nextCell.column, dragged, true, Easing.Functions.QuadraticEaseInOut, 0.3f);
                UpdatePositionedEntityLinks(swap);

                // Refresh footprint render
                gridRenderController.SetGridCellRenderForFootprintAtLocation(nextCell.row, nextCell.column, true, true, null);
            }
        }

        /// <summary>
        /// Exchanges two entities: the dragged one takes the collided entity's cell, then the
        /// collided one moves to the closest empty cell found from its own cell.
        /// </summary>
        void Swap(Entity dragged, Entity collided) {
            // Position dragged remaining the last collided item
            int row = collided.grid.cell.row;
            int col = collided.grid.cell.column;
            worldController.SetEntityPosition(dragged, row, col, collided, true, Easing.Functions.QuadraticEaseInOut, 0.3f);

            // Push back collided item near the last collided position
            Cell pushback = worldController.GetClosestEmptyCell(collided.grid.cell);
            worldController.SetEntityPosition(collided, pushback.row, pushback.column, dragged, true, Easing.Functions.QuadraticEaseInOut, 0.3f);
        }

    }
}
