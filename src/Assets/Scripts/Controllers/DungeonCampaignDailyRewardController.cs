/*
 * Drives the daily and cached rewards of the dungeon campaign building. Healing the building
 * starts a countdown to the next configured refresh time of day. Execute, run every frame by the
 * system loop, lowers that countdown and, once it ends, marks the daily reward collectable and
 * resets the heroes' and boss's HP and the dungeon team. It also shows the matching context UI
 * above the building. Tapping the building first spawns any cached level rewards. Otherwise it
 * spawns the daily reward chest when that reward is ready, or opens the campaign state when it is
 * not. Spawning needs a free grid cell, and the timer is restarted after each daily collection.
 */
using System.Collections.Generic;
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class DungeonCampaignDailyRewardController : TapHandler, IExecuteSystem
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private ObjectFactory objectFactory;
        private PlayerData playerData;
        private GameConfig gameConfig;

        private WorldController worldController;
        private ContextUIController contextUiController;
        private ActionController actionController;

        /// <summary>
        /// Cached lazily by the DungeonBuilding property and looked up again on each read while it
        /// is still null.
        /// </summary>
        private Entity _dungeonBuilding;


        public DungeonCampaignDailyRewardController(WorldController worldController,
            ContextUIController contextUiController, ActionController actionController)
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            playerData = dataProvider.GetData<PlayerData>("playerData");
            gameConfig = dataProvider.GetGameConfig();

            this.worldController = worldController;
            this.contextUiController = contextUiController;
            this.actionController = actionController;

            // Starts the refresh countdown as soon as the dungeon building is healed.
            HealController.OnHealEntity += SetCooldownTime;
        }

        private Entity DungeonBuilding
        {
            get
            {
                if (_dungeonBuilding == null)
                {
                    _dungeonBuilding = worldController.GetDungeonCampaignEntity(true);
                }

                return _dungeonBuilding;
            }
        }

        public bool TapDown(Vector2 touchPos, Entity tapped)
        {
            return false;
        }

        /// <summary>
        /// Always returns false, whichever branch runs. Cached level rewards take priority: while
        /// any exist, a tap only tries to spawn them and never collects the daily reward or opens
        /// the campaign.
        /// </summary>
        public bool TapUp(Vector2 touchPos, Entity tapped)
        {
            if (tapped != null && tapped.hasGameObject)
            {
                if (tapped.gameObject.type == GameObjectType.DUNGEON_CAMPAIGN)
                {
                    // TryRewardCachedLevelRewards returns true whenever rewards were pending, even
                    // if no space let it spawn them.
                    if (TryRewardCachedLevelRewards())
                    {
                        contextUiController.DisableContextUI(DungeonBuilding.transform);
                        return false;
                    }

                    if (playerData.playerDungeonCampaignData.dungeonCampaignCollectReward)
                    {
                        RewardDailyRewardForCampaignLevel();
                    }
                    else
                    {
                        draneDex.ChangeState("dungeon_campaign");
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Restarts the countdown and clears the collectable flag for the dungeon building only;
        /// other healed entities are ignored.
        /// </summary>
        private void SetCooldownTime(Entity entity)
        {
            if (entity != null && entity.hasGameObject)
            {
                if (entity.gameObject.type == GameObjectType.DUNGEON_CAMPAIGN)
                {
                    playerData.playerDungeonCampaignData.dungeonCampaignRefreshRemaining = GetCampaignRefreshTime();
                    playerData.playerDungeonCampaignData.dungeonCampaignCollectReward = false;
                    contextUiController.DisableContextUI(DungeonBuilding.transform);
                }
            }
        }

        /// <summary>
        /// The countdown only runs while the dungeon building exists and is healed.
        /// </summary>
        public void Execute()
        {
            if (DungeonBuilding != null
                && DungeonBuilding.isEntityIsHealed)
            {
                playerData.playerDungeonCampaignData.dungeonCampaignRefreshRemaining -= Time.deltaTime;
                // The reward turns collectable only once the timer is below zero, nothing is
                // already waiting or cached, and the player is not in the campaign or battle
                // screens.
                if (!playerData.playerDungeonCampaignData.dungeonCampaignCollectReward
                    && playerData.playerDungeonCampaignData.dungeonCampaignRefreshRemaining < 0f
                    && playerData.playerDungeonCampaignData.cachedLevelRewards.Count == 0
                    && draneDex.currentState.state != "dungeon_campaign"
                    && draneDex.currentState.state != "dungeon_battle")
                {
                    playerData.playerDungeonCampaignData.dungeonCampaignCollectReward = true;
                    // Readying a new daily reward also resets hero and boss HP and empties the
                    // chosen team.
                    playerData.ResetAllHeroHpPerc();
                    playerData.ResetBossHpPerc();
                    playerData.playerDungeonCampaignData.dungeonTeamHeroes.Clear();
                    Debug.LogFormat("[{0}] Daily reward is redy to collect for level {1}", GetType(),
                        playerData.playerDungeonCampaignData.dungeonCampaignLevel);
                    GetCampaignRefreshTime();
                }
                else if (playerData.playerDungeonCampaignData.cachedLevelRewards.Count > 0)
                {
                    contextUiController.AssignContextUI("dungeonCachedRewards", DungeonBuilding.transform);
                }
                else if (playerData.playerDungeonCampaignData.dungeonCampaignCollectReward)
                {
                    contextUiController.AssignContextUI("dungeonCampaignCollectReward", DungeonBuilding.transform);
                }
            }
        }

        /// <summary>
        /// Spawns the current campaign level's daily loot as one chest, then restarts the timer and
        /// clears the collectable flag. Without an empty cell it only shows "No Space!" and leaves
        /// the reward collectable.
        /// </summary>
        private void RewardDailyRewardForCampaignLevel()
        {
            var cell = worldController.GetRandomEmptyCell();
            if (cell != null)
            {
                DungeonCampaignData dungeonCampaignData =
                    dataProvider.GetDungeonCampaignData(playerData.playerDungeonCampaignData.dungeonCampaignLevel);
                List<string> loot = new List<string>();
                LootDataVO lootData = dataProvider.GetLootData(dungeonCampaignData.dailyLootId);
                if (lootData != null)
                {
                    // The item and count lists are parallel; items ["a","b"] with counts [2,1]
                    // expand to ["a","a","b"].
                    for (int i = 0; i < lootData.item.Count; i++)
                    {
                        string item = lootData.item[i];
                        var count = lootData.count[i];
                        for (int j = 0; j < count; j++)
                        {
                            loot.Add(item);
                        }
                    }
                }

                // With empty loot no chest spawns, but the timer and flag below are still reset.
                if (loot.Count > 0)
                {
                    var actionForNewestChest = new ActionData();
                    actionForNewestChest.resultCount = 1;
                    actionForNewestChest.resultId = "dungeon_campaign_chest";
                    actionForNewestChest.type = ActionType.SPAWN;
                    actionForNewestChest.destroyTrigger = false;
                    actionForNewestChest.resultFX = "orbSpawn";

                    // The spawn action yields a list of entities; the first is the chest that
                    // receives the loot.
                    var newestChest = actionController.HandleAction(actionForNewestChest, DungeonBuilding)[0];
                    newestChest.AddLootContainer(loot);
                }

                playerData.playerDungeonCampaignData.dungeonCampaignRefreshRemaining = GetCampaignRefreshTime();
                playerData.playerDungeonCampaignData.dungeonCampaignCollectReward = false;

                contextUiController.DisableContextUI(DungeonBuilding.transform);
            }
            else
            {
                objectFactory.ShowFloatingTextInWorld("No Space!", DungeonBuilding.GetPosition(), 2f, Color.white);
            }
        }

        /// <summary>
        /// Returns the seconds until the configured refresh hour and minute. It starts from today
        /// and moves one day ahead while that moment is not in the future. With refresh at 09:00
        /// and now 10:30, today gives minus 1.5 hours and tomorrow gives 22.5 hours, so 81000 is
        /// returned.
        /// </summary>
        private float GetCampaignRefreshTime()
        {
            int finalDay = 0;
            System.TimeSpan remainingTime = new System.TimeSpan(0, 0, 0);
            while (remainingTime.TotalSeconds <= 0)
            {
                System.DateTime day = System.DateTime.Today.AddDays(finalDay);
                remainingTime = new System.DateTime(day.Year, day.Month, day.Day,
                                       gameConfig.dungeonCampaignRefreshTime.Hour, gameConfig.dungeonCampaignRefreshTime.Min, 0)
                                   .Subtract(System.DateTime.Now);
                ++finalDay;
            }

            return (float) remainingTime.TotalSeconds;
        }

        /// <summary>
        /// Spawns one box per cached reward id, last first, removing each id as it is handled. At
        /// the first missing empty cell it shows "No Space!" and stops, leaving the remaining ids
        /// cached for a later tap.
        /// </summary>
        private bool TryRewardCachedLevelRewards()
        {
            bool isRewardCachedAvailable = playerData.playerDungeonCampaignData.cachedLevelRewards.Count > 0;
            if (isRewardCachedAvailable)
            {
                for (int i = playerData.playerDungeonCampaignData.cachedLevelRewards.Count - 1; i >= 0; i--)
                {
                    var cell = worldController.GetRandomEmptyCell();
                    if (cell != null)
                    {
                        List<string> loot = new List<string>();
                        var cachedLevelRewardId = playerData.playerDungeonCampaignData.cachedLevelRewards[i];
                        LootDataVO lootData = dataProvider.GetLootData(cachedLevelRewardId);
                        // The id is removed before its loot is checked, so an id with no loot data
                        // or no items is dropped without a box.
                        playerData.playerDungeonCampaignData.cachedLevelRewards.RemoveAt(i);
                        if (lootData != null)
                        {
                            for (int j = 0; j < lootData.item.Count; j++)
                            {
                                string item = lootData.item[j];
                                var count = lootData.count[j];
                                for (int k = 0; k < count; k++)
                                {
                                    loot.Add(item);
                                }
                            }
                        }

                        if (loot.Count > 0)
                        {
                            var actionForNewestChest = new ActionData();
                            actionForNewestChest.resultCount = 1;
                            actionForNewestChest.resultId = "dungeon_campaign_box";
                            actionForNewestChest.type = ActionType.SPAWN;
                            actionForNewestChest.destroyTrigger = false;
                            actionForNewestChest.resultFX = "orbSpawn";

                            var newestChest = actionController.HandleAction(actionForNewestChest, DungeonBuilding)[0];
                            newestChest.AddLootContainer(loot);
                        }
                    }
                    else
                    {
                        objectFactory.ShowFloatingTextInWorld("No Space!", DungeonBuilding.GetPosition(), 2f, Color.white);
                        break;
                    }
                }
            }

            // Reports whether rewards were cached at the start, not whether any box spawned.
            return isRewardCachedAvailable;
        }
    }
}
