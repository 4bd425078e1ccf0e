/*
 * Raises a hero's star level by one, spending hero stones unless forced, returns the stats before
 * and after through the ref parameters, and saves combat data. Each failed check logs a warning
 * and returns with both stats left unchanged.
 */
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using Entitas;
using UnityEngine;

namespace BrataRen.MergeKingdom.Helpers
{
	public static class HeroHelpers
	{
		public static void IncreaseHeroStarLevel(string heroId, WorldController worldController, PersistenceManager persistenceManager, ref HeroStats oldStats, ref HeroStats newStats, bool force = false)
		{
			Entity heroEntity = worldController.GetEntitiyHutInSceneFast(heroId);
			if (heroEntity == null || !heroEntity.hasHeroLevel || !heroEntity.hasGearHolder)
			{
				GGLogger.GetLogWriter("Global").Warning("No hero in the scene for " + heroId);
				return;
			}

			DataProvider dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			// A hero in a hut is looked up by the hut's harvester id; otherwise the entity's own
			// object id is used.
			string harvesterId = heroEntity.hasHut ? heroEntity.hut.harvestersId : heroEntity.gameObject.id;
			ObjectDataVO heroObjectData = dataProvider.GetObject(harvesterId);

			// If there is no data for the next level, the hero is already at the top.
			StarLevelData nextStarLevelData = dataProvider.GetStarLevelData(heroEntity.heroLevel.starLevel + 1);
			if (nextStarLevelData == null)
			{
				GGLogger.GetLogWriter("Global").Warning(heroId + " is at the max star level");
				return;
			}

			if (!force)
			{
				PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
				CummulativeHeroStone heroStone = playerData.cummulativeHeroStones.Find(c => c.stoneId == heroObjectData.rootStoneId);
				if (heroStone == null || heroStone.amount < nextStarLevelData.stonesReq)
				{
					GGLogger.GetLogWriter("Global").Warning("Not enough hero stones to raise the star level of " + heroId);
					return;
				}
				// Stones are checked first and then consumed, and only then does the level change.
				playerData.ConsumeHeroStone(heroObjectData.rootStoneId, nextStarLevelData.stonesReq);
			}

			// Both stat calculations use the same experience, promotion and gear, one on each side
			// of the increment, so the difference comes from the star level alone.
			oldStats = dataProvider.CalculateHeroStats(heroObjectData.objectType, heroEntity.heroLevel.experience, heroEntity.heroLevel.promotionLevel, heroEntity.heroLevel.starLevel, heroEntity.gearHolder.GetAllGearsId(true));
			heroEntity.heroLevel.starLevel++;
			newStats = dataProvider.CalculateHeroStats(heroObjectData.objectType, heroEntity.heroLevel.experience, heroEntity.heroLevel.promotionLevel, heroEntity.heroLevel.starLevel, heroEntity.gearHolder.GetAllGearsId(true));

			persistenceManager.SavePlayerCombatData(() =>
			{
				Debug.Log("Successfully updated combat data");
			}, (exeption) =>
			{
				Debug.LogError("Could not update combat data " + exeption.Message);
			});
		}
	}
}
