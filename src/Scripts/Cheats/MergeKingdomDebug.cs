/*
 * Merges every eligible merge group on the grid in one pass, then saves player data.
 */
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using Entitas;

namespace BrataRen.MergeKingdom.DebugUtils
{
	public static class MergeKingdomDebug
	{
		public static void MergeAllTheThings(WorldController worldController, MergeController mergeController)
		{
			if (mergeController.lockMerge)
			{
				return;
			}
			// Entities already merged in this pass are tracked, so they are skipped when the loop
			// reaches them later.
			List<Entity> merged = new List<Entity>();
			foreach (Entity entity in Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.GameObject, GameMatcher.Grid)))
			{
				if (merged.Contains(entity) || !entity.hasGameObject || !entity.hasGrid || !entity.gameObject.isMergeable)
				{
					continue;
				}
				Cell cell = entity.grid.cell;
				// Skips entities that do not currently occupy their recorded cell.
				if (cell == null || cell.IsDead() || worldController.GetEntityAt(cell.row, cell.column) != entity)
				{
					continue;
				}

				string mergeId = entity.gameObject.id;
				List<Entity> mergeables = mergeController.CollectMergeables(mergeId, cell.row, cell.column, entity);
				if (mergeController.CanMerge(mergeables))
				{
					merged.AddRange(mergeables);
					mergeController.DestroyMergeableObjects(mergeables);
					// Spawns the result at the cell of the entity that started the merge, sized by
					// how many entities were merged.
					mergeController.SpawnObjects(mergeId, mergeables.Count, cell.row, cell.column, worldController.GetWorldPosOfCell(cell));
				}
			}
			// Saves once after the loop, whether or not any merge happened.
			ServiceLocator.Instance.GetService<PersistenceManager>().SavePlayerData();
		}
	}
}
