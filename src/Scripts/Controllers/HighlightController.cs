/*
 * Highlights grid cells under an entity's footprint while it is dragged. StartDrag records the
 * starting cell and footprint; Drag maps the touch to a cart cell and repaints only when that cell
 * changes; EndDrag clears the highlight. For phoenix spirits, every dead cell bordering healed
 * land is also marked as a heal target during the drag. lastDragCell and footprint carry state
 * between these calls, so they must come in StartDrag, Drag, EndDrag order for a drag.
 */
using Entitas;
using BrataRen.Framework.IsoMath;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
	public class HighlightController : IInitializeSystem, DragHandler
	{
		private Entity currDragEntity;
		/// <summary>
		/// Cell whose footprint is currently highlighted, or null when the dragged entity has no
		/// grid.
		/// </summary>
		private Cell lastDragCell;
		private GridRenderController gridRenderController;
		private WorldController worldController;
		private DataProvider dataProvider;
		private IsoTransform isoTransform;
		private GridController gridController;

		private FootprintDataVO footprint;

		public HighlightController(GridRenderController gridRenderController, WorldController worldController, GridController gridController)
		{
			this.gridRenderController = gridRenderController;
			this.worldController = worldController;
			this.gridController = gridController;
			isoTransform = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<IsoTransform>();
			dataProvider = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<DataProvider>();
		}
		
		public void Initialize() { }

		public bool StartDrag(Vector2 touchPos, Entity dragged)
		{
			lastDragCell = dragged != null && dragged.hasGrid ? dragged.grid.cell : null;
			currDragEntity = dragged;
			// Void cells get no highlight.
			if(lastDragCell != null && dragged != null && !lastDragCell.IsVoidCell())
			{
				footprint = dataProvider.GetObjectFootPrint(currDragEntity.gameObject.id);
				SetHighlightActiveFootprint(footprint, lastDragCell, GetCellHighlightType(dragged, lastDragCell), true);
			}
			
			if (dragged != null && dragged.hasGameObject && dragged.hasGrid)
            {
				ObjectDataVO objectData = dataProvider.GetObject(dragged.gameObject.id);
				if (objectData.objectType == GameObjectType.PHOENIX_SPIRIT)
                {
					SetHighlightToAllDeadCellsAdjentToHealLand(true);
				}
			}

			return false;
		}

		public bool Drag(Vector2 touchPos, Entity dragged)
		{
			if (dragged != null && dragged.hasGrid)
			{
				Vector2 touchPosCart = isoTransform.ScreenToCart(touchPos);
				// The cart coordinates are truncated to ints to pick the cell.
				var currCell = worldController.GetCell((int)touchPosCart.x, (int)touchPosCart.y);
				UpdateCellStates(dragged, currCell);
			}

			return false;
		}

		public bool EndDrag(Vector2 touchPos, Entity dragged)
		{
			if (dragged != null && dragged.hasGameObject && dragged.hasGrid)
			{
				// Clears the footprint at lastDragCell, the last painted cell, and the highlight
				// type only matters when active is true.
				SetHighlightActiveFootprint(footprint, lastDragCell, GetCellHighlightType(dragged, dragged.grid.cell), false);
				ObjectDataVO objectData = dataProvider.GetObject(dragged.gameObject.id);
				if (objectData.objectType == GameObjectType.PHOENIX_SPIRIT)
				{
					SetHighlightToAllDeadCellsAdjentToHealLand(false);
				}
			}

			return false;
		}

		/// <summary>
		/// Priority: Heal for a phoenix spirit over a dead cell beside healed land; then
		/// InvalidDrag when the footprint does not fit; then Merging for mergeable objects;
		/// otherwise Obstacle.
		/// </summary>
		private HighlightType GetCellHighlightType(Entity dragged, Cell currCell)
		{
			if (dragged != null && dragged.hasGameObject && dragged.gameObject.type == GameObjectType.PHOENIX_SPIRIT && worldController.IsCellDeadAndAdjentToHealedLand(currCell))
			{
				return HighlightType.Heal;
			}
			
			return (dragged != null && dragged.hasGameObject && !worldController.IsValidCellForFootprint(currCell, dragged)) 
				? HighlightType.InvalidDrag 
				: dragged.gameObject.isMergeable ? HighlightType.Merging : HighlightType.Obstacle;
		}
		
		public void DisableAllHighlightStatesForFootprint(Entity dragged, Cell target)
		{
			if (!dragged.hasGrid || dragged.grid.cell == null || target == null)
			{
				return;
			}

			// Uses the entity's own footprint component rather than the cached footprint field.
			FootprintDataVO footprint = dragged.footprint.footprint;
			for (int row = 0; row < footprint.Rows; row++)
			{
				for (int col = 0; col < footprint.Cols; col++)
				{
					if (!footprint.IsOccupiedOrAreaOfEffect(row, col))
					{
						continue;
					}
					// Each occupied or area-of-effect footprint slot is mapped through
					// MergeKingdomUtils to a grid coordinate relative to the target cell.
					int cartCol = MergeKingdomUtils.FootprintColToCartCoord(target.row, col, footprint);
					int cartRow = MergeKingdomUtils.FootprintRowToCartCoord(target.column, row, footprint);
					Cell curr = gridController.GetCell(cartCol, cartRow);
					CellController highlightCell = gridRenderController.GetCellController(curr);
					if (highlightCell == null)
					{
						continue;
					}
					highlightCell.DisableAllHighlights();
				}
			}
		}

		/// <summary>
		/// Returns true only when the cell under the drag changed. In that case the old footprint
		/// is cleared, the new one painted and lastDragCell advanced, while repeated calls on the
		/// same cell change nothing.
		/// </summary>
		public bool UpdateCellStates(Entity dragged, Cell currCell)
		{
			if (dragged == null || !dragged.hasGameObject)
			{
				return false;
			}

			bool isDirty = currCell != lastDragCell;
			footprint = dataProvider.GetObjectFootPrint(dragged.gameObject.id);
			if (isDirty)
			{
				// Must run before lastDragCell is overwritten, or the old highlight would stay on
				// screen.
				DisableAllHighlightStatesForFootprint(dragged, lastDragCell);
				SetHighlightActiveFootprint(footprint, currCell, GetCellHighlightType(dragged, currCell), true);
				lastDragCell = currCell;
				if (dragged.gameObject.type == GameObjectType.PHOENIX_SPIRIT)
				{
					// Applied again because the clearing above may have removed heal highlights
					// from cells under the old footprint.
					SetHighlightToAllDeadCellsAdjentToHealLand(true);
				}
			}
			return isDirty; 
		}

		/// <summary>
		/// With active true, each covered non-void cell is painted with the type; with false, those
		/// cells are reset. Nothing is painted for a null or void target.
		/// </summary>
		public void SetHighlightActiveFootprint(FootprintDataVO footprint, Cell targetCell, HighlightType type, bool active)
		{
			if (targetCell == null || targetCell.IsVoidCell())
			{
				return;
			}
			
			for (int row = 0; row < footprint.Rows; row++)
			{
				for (int col = 0; col < footprint.Cols; col++)
				{
					if (!footprint.IsOccupiedOrAreaOfEffect(row, col))
					{
						continue;
					}
					int cartCol = MergeKingdomUtils.FootprintColToCartCoord(targetCell.row, col, footprint);
					int cartRow = MergeKingdomUtils.FootprintRowToCartCoord(targetCell.column, row, footprint);
					Cell curr = worldController.GetCell(cartCol, cartRow);
					if (curr != null && !curr.IsVoidCell())
                    {
						if (active)
                        {
							gridRenderController.GetCellController(curr).Highlight(type);
						}
						else
                        {
							gridRenderController.GetCellController(curr).Reset();
						}
					}
				}
			}
		}

		/// <summary>
		/// Walks the whole grid. Turning the highlight off uses DisableAllHighlights, so any other
		/// highlight on those cells is cleared too.
		/// </summary>
		private void SetHighlightToAllDeadCellsAdjentToHealLand(bool highlight)
        {
			for(int row = 0; row < gridController.rows; row++)
            {
				for (int col = 0; col < gridController.columns; col++)
				{
					Cell curr = gridController.GetCell(row, col);
					if (worldController.IsCellDeadAndAdjentToHealedLand(curr))
                    {
						if (highlight)
                        {
							gridRenderController.GetCellController(curr).Highlight(HighlightType.Heal);
						}
						else
                        {
							gridRenderController.GetCellController(curr).DisableAllHighlights();
						}
					}
				}
			}
        }
	}
}
