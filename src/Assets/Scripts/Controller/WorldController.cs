/*
 * Gives game code one place to ask about the isometric grid and the entities on it. Cell lookups
 * and placement go through the GridController passed to the constructor, with IsoTransform
 * converting between world positions and row and column. Entity searches scan the Entitas game
 * pool, mostly the group of entities that have both GameObject and Grid components. Searches that
 * take spawnedOnly keep only entities on a cell that is not dead. DataProvider and IsoTransform
 * come from the ServiceLocator in the constructor, so both must be registered before a
 * WorldController is built.
 */
using Entitas;
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.Framework.IsoMath;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Controllers.Grid;
using System.Collections.Generic;

namespace BrataRen.MergeKingdom.Controllers
{
	public class WorldController
	{
		DataProvider dataProvider;
		IsoTransform isoTransform;
		GridController gridController;
		/// <summary>
		/// Selects grid-placed game objects; FindGridEntities reads this matcher's group from the
		/// pool.
		/// </summary>
		IMatcher gridEntityMatcher = Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Grid);

		public WorldController(GridController gridController)
		{
			this.gridController = gridController;
			dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
		}

		public Cell GetCell(int row, int column)
		{
			return gridController.GetCell(row, column);
		}

		public Cell GetCell(Vector3 worldPos)
		{
			Vector2 cart = isoTransform.WorldToCart(worldPos);
			// Flooring maps any point inside a tile to that tile's cell. For example, grid (2.7,
			// -0.2) becomes row 2, column -1, which is passed straight to GetCell.
			return gridController.GetCell(Mathf.FloorToInt(cart.x), Mathf.FloorToInt(cart.y));
		}

		public Vector3 GetWorldPosOfCell(Cell cell)
		{
			// The Vector2 result converts to a Vector3 with z 0.
			return isoTransform.CartToIsoCenter(cell.row, cell.column);
		}

		public Entity GetEntityAt(int row, int column)
		{
			return gridController.GetEntity(row, column);
		}

		/// <summary>
		/// Asks the grid to place the entity first and returns false, with nothing moved, when that
		/// fails. On success, the target position is read back from entity.grid.cell rather than
		/// from the row and column arguments. The entity tweens there only when asked and it has a
		/// Tween component; otherwise any tween is stopped and it jumps into place. In both cases
		/// isDirtyObject is set.
		/// </summary>
		public bool SetEntityPosition(Entity entity, int row, int column, Entity ignoreEntity = null, bool tweenToPosition = false,
			Easing.Functions easeType = Easing.Functions.QuadraticEaseInOut, float duration = 0.3f)
		{
			if (!gridController.PositionEntity(entity, row, column, ignoreEntity))
			{
				return false;
			}

			Vector3 position = GetWorldPosOfCell(entity.grid.cell);
			if (tweenToPosition && entity.hasTween)
			{
				entity.MoveToPosition(position, duration, easeType);
			}
			else
			{
				entity.StopTween();
				entity.SetPosition(position);
			}
			entity.isDirtyObject = true;
			return true;
		}

		/// <summary>
		/// Returns false without moving when the entity has no grid cell. Otherwise it tweens back
		/// to its recorded row and column, skipping ignoreEntity when the grid checks placement.
		/// </summary>
		public bool ResetEntityPosition(Entity entity, Entity ignoreEntity, Easing.Functions easeType = Easing.Functions.QuadraticEaseInOut, float duration = 0.3f)
		{
			if (!entity.hasGrid || entity.grid.cell == null)
			{
				return false;
			}
			return SetEntityPosition(entity, entity.row, entity.col, ignoreEntity, true, easeType, duration);
		}

		public void RemoveEntity(Entity entity)
		{
			// An entity that is not on a cell is left alone.
			if (entity.hasGrid && entity.grid.cell != null)
			{
				gridController.RemoveWithFootprint(entity, entity.row, entity.col);
			}
		}

		public void RemoveEntityFromEntityFootprint(Entity entity)
		{
			gridController.RemoveEntityFromEntityFootprint(entity);
		}

		public void RemoveFootprintOverride(Entity entity, bool force = false)
		{
			gridController.RemoveFootprintOverride(entity, force);
		}

		public void UpdateExpansionPieceFootprint(Entity expansionPiece)
		{
			gridController.UpdateExpansionPieceFootprint(expansionPiece);
		}

		public bool CanSwap(Entity dragged, Cell target, ref List<Entity> swappables)
		{
			// Besides the result, the check fills swappables through the ref list.
			return gridController.GetAllSwappables(dragged, target, ref swappables);
		}

		public bool CanSelectCellEntity(Cell cell)
		{
			return gridController.CanSelectCellEntity(cell);
		}

		public bool AreAllCellsInEntityFootprintHealed(Entity entity)
		{
			return gridController.AreAllCellsInEntityFootprintHealed(entity);
		}

		public bool IsCellDeadAndAdjentToHealedLand(Cell cell)
		{
			return gridController.IsCellDeadAndAdjentToHealedLand(cell);
		}

		public bool IsValidCellForFootprint(Cell cell, Entity entity)
		{
			// A null cell counts as invalid rather than throwing.
			return cell != null && gridController.IsValidCellForFootprint(cell.row, cell.column, GetFootprint(entity), entity);
		}

		public bool IsFootprintOccupied(Cell cell, Entity entity)
		{
			return cell != null && gridController.IsFootprintOccupied(cell.row, cell.column, GetFootprint(entity), entity);
		}

		/// <summary>
		/// Prefers a footprint set on the entity's Footprint component and falls back to the
		/// data-defined footprint for its object id.
		/// </summary>
		private FootprintDataVO GetFootprint(Entity entity)
		{
			return entity.hasFootprint && entity.footprint.footprint != null
				? entity.footprint.footprint
				: dataProvider.GetObjectFootPrint(entity.gameObject.id);
		}

		/// <summary>
		/// A free cell exists, holds nothing, and is not dead, void or locked. The nearby-space and
		/// closest-empty searches both use this test.
		/// </summary>
		private bool IsFreeCell(Cell cell)
		{
			return cell != null && cell.IsEmpty() && !cell.IsDead() && !cell.IsVoidCell() && !cell.IsLocked;
		}

		public bool IsThereFreeSpace()
		{
			return gridController.GetAllEmptyCells().Count > 0;
		}

		/// <summary>
		/// Checks the 3×3 block centred on the cell, including the cell itself: for (5, 5) that is
		/// rows and columns 4 to 6. A null result from GetCell counts as not free.
		/// </summary>
		public bool IsThereFreeSpaceNearCell(Cell cell)
		{
			if (cell == null)
			{
				return false;
			}
			for (int row = cell.row - 1; row <= cell.row + 1; row++)
			{
				for (int column = cell.column - 1; column <= cell.column + 1; column++)
				{
					if (IsFreeCell(gridController.GetCell(row, column)))
					{
						return true;
					}
				}
			}
			return false;
		}

		public Cell GetRandomEmptyCell(Cell ignore = null)
		{
			return gridController.GetRandomEmptyCell(ignore);
		}

		/// <summary>
		/// Starts from the grid's middle using integer division, so a grid with 9 rows and 10
		/// columns searches from row 4, column 5.
		/// </summary>
		public Cell GetClosestEmptyCell()
		{
			return GetClosestEmptyCell(gridController.rows / 2, gridController.columns / 2);
		}

		public Cell GetClosestEmptyCell(Vector3 worldPos)
		{
			Vector2 cart = isoTransform.WorldToCart(worldPos);
			return GetClosestEmptyCell(Mathf.FloorToInt(cart.x), Mathf.FloorToInt(cart.y));
		}

		public Cell GetClosestEmptyCell(Cell cell, List<Cell> ignoreCells = null)
		{
			return GetClosestEmptyCell(cell.row, cell.column, ignoreCells);
		}

		public Cell GetClosestEmptyCell(int row, int column, List<Cell> ignoreCells = null)
		{
			// Cells listed in ignoreCells are skipped even when free.
			return GetClosestCell(row, column, o => IsFreeCell(o) && (ignoreCells == null || !ignoreCells.Contains(o)));
		}

		public Cell GetClosestEmptyCellForEntity(FootprintDataVO footprint, Cell cell = null, Entity ignoreEntity = null)
		{
			// With no cell given, the search starts from the middle of the grid.
			if (cell == null)
			{
				return gridController.GetClosestEmptyCellForFootprint(footprint, gridController.rows / 2, gridController.columns / 2, ignoreEntity);
			}
			return gridController.GetClosestEmptyCellForFootprint(footprint, cell, ignoreEntity);
		}

		public Cell GetClosestEmptyCellTutorial()
		{
			return gridController.GetClosestEmptyCellTutorial(gridController.rows / 2, gridController.columns / 2);
		}

		public Cell GetClosestDeadCell(int row, int column, Cell ignore = null)
		{
			// A candidate must be dead land next to healed land, not void, not already healing,
			// not the ignored cell, and not under a visible cloud.
			return GetClosestCell(row, column, o => o != ignore && !o.IsVoidCell() && !o.isHealing
				&& gridController.IsCellDeadAndAdjentToHealedLand(o) && !HasCloudAt(o.row, o.column));
		}

		public Cell GetClosestHealedCell(int row, int column)
		{
			return GetClosestCell(row, column, o => !o.IsDead() && !o.IsVoidCell());
		}

		/// <summary>
		/// Scans every cell and keeps a match with the smallest squared distance, which orders
		/// cells the same as true distance without square roots. The predicate runs only for cells
		/// strictly closer than the best so far, so on a tie the cell met first in row-major order
		/// wins. From (0, 0), cells (0, 1) and (1, 0) both score 1, and (0, 1) is kept. Returns
		/// null when nothing matches.
		/// </summary>
		private Cell GetClosestCell(int row, int column, System.Predicate<Cell> match)
		{
			Cell closestCell = null;
			int closestDistance = int.MaxValue;
			for (int r = 0; r < gridController.rows; r++)
			{
				for (int c = 0; c < gridController.columns; c++)
				{
					int distance = (r - row) * (r - row) + (c - column) * (c - column);
					if (distance < closestDistance)
					{
						Cell cell = gridController.GetCell(r, c);
						if (cell != null && match(cell))
						{
							closestCell = cell;
							closestDistance = distance;
						}
					}
				}
			}
			return closestCell;
		}

		public Entity GetCloudAt(int row, int column)
		{
			// Only visible clouds count. Each call scans all Cloud entities, so
			// GetClosestDeadCell's predicate rescans them for every candidate that reaches this
			// check.
			foreach (Entity entity in Pools.sharedInstance.game.GetEntities(GameMatcher.Cloud))
			{
				if (entity.cloud.isVisible && entity.cloud.row == row && entity.cloud.col == column)
				{
					return entity;
				}
			}
			return null;
		}

		public bool HasCloudAt(int row, int column)
		{
			return GetCloudAt(row, column) != null;
		}

		private bool IsSpawned(Entity entity)
		{
			// Spawned means placed on a cell that is not dead.
			return entity.hasGrid && entity.grid.cell != null && !entity.grid.cell.IsDead();
		}

		/// <summary>
		/// Collects every match into a new list. The single-result getters take element 0, so which
		/// entity they return depends on the group's order.
		/// </summary>
		private List<Entity> FindGridEntities(System.Predicate<Entity> match, bool spawnedOnly)
		{
			List<Entity> entities = new List<Entity>();
			foreach (Entity entity in Pools.sharedInstance.game.GetGroup(gridEntityMatcher).GetEntities())
			{
				if ((!spawnedOnly || IsSpawned(entity)) && match(entity))
				{
					entities.Add(entity);
				}
			}
			return entities;
		}

		/// <summary>
		/// Stops at the first match. Unlike FindGridEntities, it scans whatever matcher the caller
		/// gives, so it can return entities without a Grid component.
		/// </summary>
		private Entity FindEntity(IMatcher matcher, System.Predicate<Entity> match, bool spawnedOnly)
		{
			foreach (Entity entity in Pools.sharedInstance.game.GetEntities(matcher))
			{
				if ((!spawnedOnly || IsSpawned(entity)) && match(entity))
				{
					return entity;
				}
			}
			return null;
		}

		/// <summary>
		/// Builds the full list of matches, then returns the first, or null when there is none.
		/// </summary>
		public Entity GetGridEntityByUniqueIdFast(long uniqueId, bool spawnedOnly = false)
		{
			List<Entity> entities = FindGridEntities(o => o.gameObject.uniqueId == uniqueId, spawnedOnly);
			return entities.Count > 0 ? entities[0] : null;
		}

		public Entity GetEntityByUniqueId(long uniqueId)
		{
			// Searches every GameObject entity, grid or not, regardless of spawn state.
			return FindEntity(GameMatcher.GameObject, o => o.gameObject.uniqueId == uniqueId, false);
		}

		public Entity GetHutEntityByUniqueId(long uniqueId)
		{
			return FindEntity(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Hut), o => o.gameObject.uniqueId == uniqueId, false);
		}

		public List<Entity> GetEntitiesInSceneFast(string id)
		{
			return FindGridEntities(o => o.gameObject.id == id, false);
		}

		public Entity GetEntitiyInSceneFast(string id, bool spawnedOnly = false)
		{
			List<Entity> entities = FindGridEntities(o => o.gameObject.id == id, spawnedOnly);
			return entities.Count > 0 ? entities[0] : null;
		}

		public Entity GetEntitiyHutInSceneFast(string id, bool spawnedOnly = false)
		{
			// Matches a hut either by its own object id or by the id of the harvester it holds.
			List<Entity> entities = FindGridEntities(o => o.hasHut && (o.gameObject.id == id || o.hut.harvestersId == id), spawnedOnly);
			return entities.Count > 0 ? entities[0] : null;
		}

		public Entity GetEntityInScene(string id, bool spawnedOnly = false)
		{
			return FindEntity(GameMatcher.GameObject, o => o.gameObject.id == id, spawnedOnly);
		}

		/// <summary>
		/// Compares squared distance in the x/y plane only, with z zeroed so depth does not change
		/// which entity is nearest. On a tie, the first entity scanned is kept. Grid and spawn
		/// state are ignored.
		/// </summary>
		public Entity GetClosestEntityInScene(Vector3 position, string id)
		{
			Entity closest = null;
			float closestDistance = float.MaxValue;
			foreach (Entity entity in Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject))
			{
				if (entity.gameObject.id != id)
				{
					continue;
				}
				Vector3 delta = entity.GetPosition() - position;
				delta.z = 0f;
				if (delta.sqrMagnitude < closestDistance)
				{
					closest = entity;
					closestDistance = delta.sqrMagnitude;
				}
			}
			return closest;
		}

		public Entity GetEntityOfType(GameObjectType type, bool spawnedOnly = false)
		{
			List<Entity> entities = FindGridEntities(o => o.gameObject.type == type, spawnedOnly);
			return entities.Count > 0 ? entities[0] : null;
		}

		public List<Entity> GetGearEntitiesInScene(string id)
		{
			// Gear lookups always keep spawned entities only.
			return FindGridEntities(o => o.hasGear && o.gameObject.id == id, true);
		}

		public Entity[] GetAllHutObjects(bool spawnedOnly = false)
		{
			return FindGridEntities(o => o.hasHut, spawnedOnly).ToArray();
		}

		public Entity[] GetAllHeroPedestalObjects(bool spawnedOnly = false)
		{
			return FindGridEntities(o => o.hasHeroPedestal, spawnedOnly).ToArray();
		}

		public Entity GetDungeonCampaignEntity(bool spawnedOnly = false)
		{
			List<Entity> entities = FindGridEntities(o => o.isDungeonCampaign, spawnedOnly);
			return entities.Count > 0 ? entities[0] : null;
		}

		public Entity GetHeroQuestBuilding(bool spawnedOnly = false)
		{
			List<Entity> entities = FindGridEntities(o => o.isHeroQuestBuilding, spawnedOnly);
			return entities.Count > 0 ? entities[0] : null;
		}

		public Entity GetHeroInScene(string heroId)
		{
			return FindEntity(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Knight), o => o.gameObject.id == heroId, false);
		}

		public Entity GetHeroInSceneByType(GameObjectType type)
		{
			return FindEntity(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Knight), o => o.gameObject.type == type, false);
		}

		public Entity GetHighestLevelHarvestable()
		{
			return GetHighestLevelHarvestable(o => HarvestController.HasHarvestableEmptySlots(o));
		}

		public Entity GetHighestLevelHarvestable(GameObjectType type)
		{
			return GetHighestLevelHarvestable(o => o.gameObject.type == type);
		}

		/// <summary>
		/// Among spawned harvestable grid entities that match, skips any whose footprint the grid
		/// reports as not fully healed. Keeps the highest level; the strict comparison keeps the
		/// first one found on a tie. Returns null when none qualify.
		/// </summary>
		private Entity GetHighestLevelHarvestable(System.Predicate<Entity> match)
		{
			Entity highest = null;
			foreach (Entity entity in FindGridEntities(o => o.hasHarvestable && match(o), true))
			{
				if (!gridController.AreAllCellsInEntityFootprintHealed(entity))
				{
					continue;
				}
				if (highest == null || entity.gameObject.level > highest.gameObject.level)
				{
					highest = entity;
				}
			}
			return highest;
		}
	}
}
