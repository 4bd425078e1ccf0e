/*
 * Equips a gear item on a hero entity and shows the resulting stat change. Stats and power come
 * from the hero's level data and equipped gear ids, measured before and after AddOrReplaceGear.
 * That call must stay between the two measurements. The differences feed an AddedStatFX popup
 * spawned at the hero's position, and the gear's equip sound plays when an AudioService is given.
 * The method returns whatever AddOrReplaceGear reports as the replaced gear id.
 */
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Data;
using Entitas;
using UnityEngine;

namespace Game.Scripts
{
	public static class HeroStatCalcHelpers
	{
		public static string CalcAndShowGearUpgradePopup(Entity heroEntity, GearData gearData, DataProvider dataProvider, ObjectFactory objectFactory, AudioService audioService)
		{
			// For a hut entity, the type comes from the harvester id it holds rather than the
			// hut's own object id.
			string heroId = heroEntity.hasHut ? heroEntity.hut.harvestersId : heroEntity.gameObject.id;
			GameObjectType heroType = dataProvider.GetObject(heroId).objectType;

			HeroStats statsBefore = CalculateHeroStats(heroEntity, heroType, dataProvider);
			int powerBefore = GetHeroPower(heroEntity, heroType, dataProvider);

			string replacedGearId = heroEntity.gearHolder.AddOrReplaceGear(gearData.gearId, gearData.type);

			HeroStats statsAfter = CalculateHeroStats(heroEntity, heroType, dataProvider);
			int powerIncrease = GetHeroPower(heroEntity, heroType, dataProvider) - powerBefore;

			GameObject statsFxGo = objectFactory.CreateParticleFX("addedStats", heroEntity.GetPosition());
			if (statsFxGo != null)
			{
				// A zero or negative power change is passed as an empty string, which makes
				// AddedStatFX hide the power line.
				statsFxGo.GetComponent<AddedStatFX>().DisplayStats("gear", statsBefore, statsAfter,
					powerIncrease > 0 ? MergeKingdomUtils.GetFormattedCeilingValue(powerIncrease) : string.Empty, false);
			}

			if (audioService != null)
			{
				audioService.PlayEffect(gearData.onEquipAudioClipId);
			}

			return replacedGearId;
		}

		private static HeroStats CalculateHeroStats(Entity heroEntity, GameObjectType heroType, DataProvider dataProvider)
		{
			return dataProvider.CalculateHeroStats(heroType, heroEntity.heroLevel.experience, heroEntity.heroLevel.promotionLevel,
				heroEntity.heroLevel.starLevel, heroEntity.gearHolder.GetAllGearsId(true));
		}

		private static int GetHeroPower(Entity heroEntity, GameObjectType heroType, DataProvider dataProvider)
		{
			return dataProvider.GetHeroPower(heroType, heroEntity.heroLevel.experience, heroEntity.heroLevel.promotionLevel,
				heroEntity.heroLevel.starLevel, heroEntity.gearHolder.GetAllGearsId(true));
		}
	}
}
