/*
 * Previews a pending merge while an item is being dragged: when the pointer enters a new cell
 * occupied by another item with the same id, and the connected group is large enough to merge,
 * every other group member is nudged toward that cell and its cell is highlighted. mergeTweens
 * holds the nudged entities, and each one is reset and unhighlighted when it leaves the group,
 * when the preview no longer applies, or when the drag ends. Group collection and the merge-size
 * check come from MergeController, which does no actual merging here.
 */
namespace BrataRen.MergeKingdom.Controllers
{
    using System.Collections.Generic;
    using Entitas;
    using Framework.IsoMath;
    using Framework.Services;
    using Data;
    using Grid;
    using UnityEngine;

    public class MergePreviewController : DragHandler
    {
        private Entity currDragEntity;
        private WorldController worldController;
        private MergeController mergeController;
        private Rendering.GridRenderController gridRenderController;
        private IsoTransform isoTransform;
        private DataProvider dataProvider;

        /// <summary>
        /// Entities currently shown offset and highlighted; each one must pass through
        /// CancelTweenIfExists to restore its position and cell.
        /// </summary>
        private List<Entity> mergeTweens = new List<Entity>();
        /// <summary>
        /// Starts as the dragged item's own cell, so no preview is computed until the pointer
        /// leaves it.
        /// </summary>
        private Cell lastDragCell;

        public MergePreviewController(WorldController worldController, MergeController mergeController, Rendering.GridRenderController gridRenderController)
        {
            this.worldController = worldController;
            this.mergeController = mergeController;
            this.gridRenderController = gridRenderController;
            this.isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
            this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        public bool StartDrag(Vector2 touchPos, Entity dragged)
        {
            this.lastDragCell = (dragged != null && dragged.hasGrid) ? dragged.grid.cell : null;
            this.currDragEntity = dragged;
            return false;
        }

        public bool Drag(Vector2 touchPos, Entity dragged)
        {
            DoMergePreview(touchPos, dragged);
            return false;
        }

        public bool EndDrag(Vector2 touchPos, Entity dragged)
        {
            // Releasing the drag always undoes the preview; the actual merge is not started here.
            this.CancelAllTweens(true);
            return false;
        }

        private void DoMergePreview(Vector2 touchPos, Entity dragged)
        {
            // The casts truncate toward zero to get the grid row and column under the touch point.
            Vector2 cart = isoTransform.ScreenToCart(touchPos);
            Cell currCell = worldController.GetCell((int)cart.x, (int)cart.y);

            // HasMovedCell updates lastDragCell as a side effect, and it runs before
            // CanShowPreview, so the cell is recorded even for items that cannot merge.
            if (currCell != null && !currCell.IsVoidCell() && dragged != null
                && this.HasMovedCell(currCell, dragged) && this.CanShowPreview(dragged))
            {
                List<Entity> mergeables = mergeController.CollectMergeables(
                    dragged.gameObject.id, currCell.row, currCell.column, dragged);

                // Requires another item with the same id on the hovered cell and a group that
                // passes MergeController.CanMerge.
                if (this.CanTriggerPreviewOnCell(dragged, currCell) && mergeController.CanMerge(mergeables))
                {
                    // First stop the preview of all not in merge list
                    List<Entity> unchangedTweens = this.GetCurrTweensNotInMergeList(mergeables);
                    foreach(Entity unchanged in unchangedTweens)
                    {
                        this.CancelTweenIfExists(unchanged, true);
                    }

                    this.ShowMergePreview(dragged, mergeables, currCell);
                }
                else
                {
                    // No couldn't do preview or canmerge -> stop all tweens
                    this.CancelAllTweens(true);
                }
            }
        }

        private bool HasMovedCell(Cell currCell, Entity dragged)
        {
            bool hasMoved = currCell != this.lastDragCell;
            if (hasMoved)
            {
                this.lastDragCell = currCell;
            }

            return hasMoved;
        }

        private bool CanTriggerPreviewOnCell(Entity dragged, Cell cell)
        {
            return !cell.IsEmpty() && cell.GetOccupant() != dragged 
                && cell.GetOccupant().hasGrid && string.Equals(cell.GetOccupant().gameObject.id, dragged.gameObject.id);
        }

        private bool CanShowPreview(Entity dragged)
        {
            return dragged != null && dragged.hasGameObject && dragged.gameObject.isMergeable;
        }

        /// <summary>
        /// Moves each group member other than the dragged item 0.5 units from its cell centre
        /// toward the target cell centre over 0.3 s; a member at (0,0) with a target at (2,0) ends
        /// at (0.5,0). An existing tween is cancelled without a reset, so the member moves on from
        /// where it is and appears only once in mergeTweens.
        /// </summary>
        private void ShowMergePreview(Entity targetEntity, List<Entity> mergeableEntities, Cell targetCell)
        {
            foreach (Entity entity in mergeableEntities)
            {
                if (entity != targetEntity)
                {
                    this.CancelTweenIfExists(entity);
                    Vector2 targetPos = isoTransform.CartToIsoCenter(targetCell.row, targetCell.column);
                    Vector2 entityPos = isoTransform.CartToIsoCenter(entity.grid.cell.row, entity.grid.cell.column);
                    // For a member that sits on the target cell, the difference is zero, and
                    // Unity's normalized returns zero, so the member stays in place but is still
                    // highlighted.
                    Vector2 posDir = (targetPos - entityPos).normalized;
                    Vector2 newPos = entityPos + posDir * 0.5f;
                    entity.MoveToPosition(newPos, .3f, Easing.Functions.QuadraticEaseInOut);
                    this.mergeTweens.Add(entity);
                    // Highlight as merge
                    var cellController = this.gridRenderController.GetCellController(entity.grid.cell);
                    cellController.Highlight(Rendering.HighlightType.Merging);
                }
            }
        }

        private List<Entity> GetCurrTweensNotInMergeList(List<Entity> mergeables)
        {
            List<Entity> currMergeTweens = new List<Entity>();
            foreach(Entity tween in this.mergeTweens)
            {
                if (!mergeables.Contains(tween))
                {
                    currMergeTweens.Add(tween);
                }
            }
            return currMergeTweens;
        }

        private void CancelTweenIfExists(Entity entity, bool resetPosition = false)
        {
            // The lookup matches by reference, so an entity that is not being previewed is left
            // alone.
            Entity entityToCancel = this.mergeTweens.Find(t => t == entity);
            if (entityToCancel != null)
            {
                if (resetPosition)
                {
                    worldController.ResetEntityPosition(entityToCancel, entityToCancel);
                }

                // Remove cell highlight as well.
                if (entityToCancel.hasGrid && entityToCancel.grid.cell != null)
                {
                    var cellController = this.gridRenderController.GetCellController(entityToCancel.grid.cell);
                    cellController.DisableAllHighlights();
                }

                this.mergeTweens.Remove(entityToCancel);
            }
        }

        /// <summary>
        /// Iterates from the end because each CancelTweenIfExists call removes its entry from
        /// mergeTweens, which keeps the remaining indices valid.
        /// </summary>
        public void CancelAllTweens(bool resetPosition)
        {
            int remainingTweens = this.mergeTweens.Count;
            while (remainingTweens-- > 0)
            {
                this.CancelTweenIfExists(this.mergeTweens[remainingTweens], resetPosition);
            }
            this.mergeTweens.Clear();
        }
    }
}
