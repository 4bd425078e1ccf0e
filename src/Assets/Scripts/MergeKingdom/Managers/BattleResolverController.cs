/*
 * Sets each battle hero's combat stats before a fight: damage, max and current HP, level fields
 * and gear list, then applies gear modifiers. Init must be called once with its dependencies,
 * which are held in static fields shared by every call. InitHero sends player heroes to stats read
 * from their hut entity in the world, and opponents to stats from remote combat data. Dungeon
 * heroes and bosses then get HP, and for bosses also damage, adjusted from stored dungeon data.
 */
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Data;
using System.Collections.Generic;
using UnityEngine;
using Entitas;

namespace BrataRen.MergeKingdom.Controllers
{
	public static class BattleResolverController
	{
        private static DataProvider dataProvider;
        private static WorldController worldController;
        private static BattleTargetingController battleTargetingController;

        /// <summary>
        /// Stores the services every other method uses. BattleController.Initialize calls this, and
        /// any earlier InitHero call would find these fields null.
        /// </summary>
        public static void Init(DataProvider dataProvider, WorldController worldController, BattleTargetingController battleTargetingController)
        {
            BattleResolverController.dataProvider = dataProvider;
            BattleResolverController.worldController = worldController;
            BattleResolverController.battleTargetingController = battleTargetingController;
		}

        public static void InitTeam(List<HeroController> team)
        {
            foreach(var hero in team)
            {
                InitHero(hero);
            }
        }

        public static void InitHero(HeroController heroController)
        {
            if(heroController.BattleSide == BattleSide.PLAYER)
            {
                InitPlayerHero(heroController);
            }
            else
            {
                InitOpponentHero(heroController);
            }
        }

        private static void InitPlayerHero(HeroController heroController)
        {
            // The hut entity holds the player hero's experience, promotion, star level and gear,
            // which are the inputs to every stat below.
            Entity hutEntity = GetHutEntityForBattleHero(heroController);
            heroController.heroStats.totalFlatDamage = dataProvider.CalculateTotalAttackPowerForHero(
                heroController.HeroEntity.gameObject.type, 
                hutEntity.heroLevel.experience,
                hutEntity.heroLevel.promotionLevel, 
                hutEntity.heroLevel.starLevel);
            heroController.heroStats.maxHP = dataProvider.CalculateTotalHpForHero(
                heroController.HeroEntity.gameObject.type,
                hutEntity.heroLevel.experience,
                hutEntity.heroLevel.promotionLevel,
                hutEntity.heroLevel.starLevel);
            // Current HP starts full; only the dungeon branch below lowers it.
            heroController.heroStats.currHP = heroController.heroStats.maxHP;
            heroController.heroStats.experience = hutEntity.heroLevel.experience;
            heroController.heroStats.starLevel = hutEntity.heroLevel.starLevel;
            heroController.heroStats.promotionLevel = hutEntity.heroLevel.promotionLevel;
            heroController.heroStats.GearList = hutEntity.gearHolder.GetAllGearsId(true);

            InitPlayerHeroEquipment(heroController);

            // In a dungeon, HP carries over between fights: current HP becomes max HP times the
            // hero's stored fraction, e.g. 1200 × 0.25 = 300.
            if (heroController.IsInDungeon())
            {
                heroController.heroStats.currHP =
                    heroController.heroStats.maxHP * 
                    dataProvider.GetPlayerData().GetHeroHpPerc(heroController.HeroEntity.gameObject.id);
            }
        }

        private static void InitOpponentHero(HeroController heroController)
        {
            var remoteCombatData = heroController.remoteCombatData;
            heroController.heroStats.totalFlatDamage =  dataProvider.CalculateTotalAttackPowerForHero(
                heroController.HeroEntity.gameObject.type,
                remoteCombatData.experience,
                remoteCombatData.promotionLevel,
                remoteCombatData.starLevel);
            heroController.heroStats.maxHP = dataProvider.CalculateTotalHpForHero(
                heroController.HeroEntity.gameObject.type,
                remoteCombatData.experience,
                remoteCombatData.promotionLevel,
                remoteCombatData.starLevel);
            heroController.heroStats.currHP = heroController.heroStats.maxHP;
            heroController.heroStats.experience = remoteCombatData.experience;
            heroController.heroStats.starLevel = remoteCombatData.starLevel;
            heroController.heroStats.promotionLevel = remoteCombatData.promotionLevel;
            heroController.heroStats.GearList = heroController.remoteCombatData.equipmentIds;

            InitOpponentHeroEquipment(heroController);

            // Bosses replace damage and max HP with values that also depend on the player's
            // current dungeon campaign level. These assignments come after the gear loop, so they
            // overwrite whatever these two fields held after it.
            if (heroController.IsDungeonBoss())
            {
                int currPlayerDungeonCampaignLevel = dataProvider.GetCurrPlayerDungeonCampaignLevel();
                heroController.heroStats.totalFlatDamage = dataProvider.
                    CalculateTotalAttackPowerForDungeonBoss(
                        heroController.HeroEntity.gameObject.type, 
                        remoteCombatData.experience,
                        remoteCombatData.promotionLevel,
                        remoteCombatData.starLevel,
                        currPlayerDungeonCampaignLevel);

                heroController.heroStats.maxHP = dataProvider.CalculateTotalHpForDungeonBoss(
                    heroController.HeroEntity.gameObject.type,
                    remoteCombatData.experience,
                    remoteCombatData.promotionLevel,
                    remoteCombatData.starLevel,
                    currPlayerDungeonCampaignLevel);

                // Boss HP is scaled by the campaign's stored hpPercentage. The boss's star level
                // is reset to the initial star level from its combat data.
                heroController.heroStats.currHP = heroController.heroStats.maxHP * dataProvider.GetPlayerData().GetCurrentBossCampaingData().hpPercentage;
                heroController.heroStats.starLevel = heroController.combatData.initialStarLevel;
            }
        }

        /// <summary>
        /// Two lookups: first the entity with the hero's hut unique id, then the hut in the scene
        /// by that entity's id. The first lookup must succeed, because its gameObject is read
        /// without a check.
        /// </summary>
        public static Entity GetHutEntityForBattleHero(HeroController heroController)
        {
            Entity entity = worldController.GetEntityByUniqueId(heroController.HutUniqueId);
            Entity hutEntity = worldController.GetEntitiyHutInSceneFast(entity.gameObject.id, true);
            return hutEntity;
        }

        /// <summary>
        /// gearData.propertyType and gearData.target are walked by the same index. Each property i
        /// is applied to the heroes the targeting controller returns for target i relative to this
        /// hero at this moment.
        /// </summary>
        public static void InitHeroWithEquipment(HeroController heroController, string gearId)
        {
            GearData gearData = dataProvider.GetGearData(gearId);

            for (int i = 0; i < gearData.propertyType.Count; ++i)
            {
                List<HeroController> heroesToModify = battleTargetingController.GetTargets(gearData.target[i], heroController);
                foreach (HeroController targetController in heroesToModify)
                {
                    targetController.heroStats.ApplyGearModifier(gearData, i);
                }
            }
        }

        public static void InitOpponentHeroEquipment(HeroController heroController)
        {
            foreach (string gearId in heroController.remoteCombatData.equipmentIds)
            {
                InitHeroWithEquipment(heroController, gearId);
            }
        }

        /// <summary>
        /// Only huts with a gear holder contribute modifiers; without one, no gear is applied.
        /// </summary>
        public static void InitPlayerHeroEquipment(HeroController heroController)
        {
            Entity hutEntity = GetHutEntityForBattleHero(heroController);
            if (hutEntity.hasGearHolder)
            {
                List<string> gearIds = hutEntity.gearHolder.GetAllGearsId(true);
                foreach(string gearId in gearIds)
                {
                    InitHeroWithEquipment(heroController, gearId);
                }
            }
        }
	}
}
