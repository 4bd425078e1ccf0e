/*
 * Drives the reward panel shown after a dungeon battle as a small state machine. ShowBattleResult
 * stores the completed level, sets the outcome and fires the win or lose animation, and each press
 * of the move_next button then advances one step. On a win the first press fills the loot list in
 * the UI data context and the second spawns the loot on the map and closes; on a loss a single
 * press closes. Closing returns to the camp systems and the dungeon campaign screen, and MoveNext
 * does nothing until ShowBattleResult has set a state.
 */
using System.Collections.Generic;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class DungeonCampaignRewardPanelController : IDraneDexController
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private ActionController actionController;
        private DraneDexPanelView panelView;

        private Animator animator;
        /// <summary>
        /// Selects what the next move_next press does; reset to None on close, so a later press is
        /// ignored.
        /// </summary>
        private BattleEndState currentState;
        /// <summary>
        /// Level whose campaign data supplies the loot; set by ShowBattleResult and looked up again
        /// at each later step.
        /// </summary>
        private int completedLevel;
        private WorldController worldController;
        private BattleRemoteController battleRemoteController;
        private DungeonCampaignPanelController dungeonCampaignPanelController;

        public enum BattleEndState
        {
            None,
            ShowWinChest,
            ShowLootContent,
            Lost
        }

        public DungeonCampaignRewardPanelController(ActionController actionController,
            WorldController worldController, BattleRemoteController battleRemoteController,
            DungeonCampaignPanelController dungeonCampaignPanelController)
        {
            this.worldController = worldController;
            this.actionController = actionController;
            this.battleRemoteController = battleRemoteController;
            this.dungeonCampaignPanelController = dungeonCampaignPanelController;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            panelView = draneDex.GetPanelView("dungeon_campaign_reward_panel");
            panelView.AssignController(this);
            panelView.GetView<DraneDexButtonView>("move_next").button.onClick.AddListener(MoveNext);
            animator = panelView.GetComponent<Animator>();
        }

        public override void OnRefresh()
        {
        }

        public override void OnAppear()
        {
        }

        public override void OnDisappear()
        {
        }

        private void MoveNext()
        {
            if (currentState == BattleEndState.ShowWinChest)
            {
                var campaignData = dataProvider.GetDungeonCampaignData(completedLevel);
                var lootData = dataProvider.GetLootData(campaignData.levelLootId);
                int lootItemCount = 0;
                if (lootData != null)
                {
                    foreach (var lootItem in lootData.item)
                    {
                        // Each loot entry gets its own indexed path, e.g. item.0 and item.1 for
                        // two entries, so the list built below can point at them.
                        var itemBasePath = "game.ui.dungeon_reward.loot.item." + lootItemCount;
                        var dataVo = dataProvider.GetObject(lootItem);
                        var pathToImage = itemBasePath + ".imagePath";
                        var pathToAmount = itemBasePath + ".amount";
                        UIDataContext.instance.SetValue(pathToImage, dataVo.imagePath, false);
                        // count is read at the same index as item, so it needs at least as many
                        // entries as item.
                        UIDataContext.instance.SetValue(pathToAmount, string.Format("x{0}", lootData.count[lootItemCount]),
                            false);
                        ++lootItemCount;
                    }
                }

                // Built even when there is no loot data, in which case lootItemCount is 0.
                var paths = UIDataContext.BuildCommaSeparatedList("game.ui.dungeon_reward.loot.item", lootItemCount);
                UIDataContext.instance.SetValue("game.ui.dungeon_reward.loot", paths, false);
                currentState = BattleEndState.ShowLootContent;
                animator.SetTrigger("showLoot");
            }
            else if (currentState == BattleEndState.ShowLootContent)
            {
                SpawnLootInMap();
                Close();
            }
            else if (currentState == BattleEndState.Lost)
            {
                Close();
            }

            Debug.LogFormat("[{0}] Current state {1}", GetType(), currentState);
        }

        private void SpawnLootInMap()
        {
            var campaignData = dataProvider.GetDungeonCampaignData(completedLevel);
            var lootData = dataProvider.GetLootData(campaignData.levelLootId);
            // The empty cell is used only as a check for free space; when none is found, the loot
            // id is queued in the player's cached level rewards instead of being spawned.
            if (worldController.GetRandomEmptyCell() != null)
            {
                if (lootData != null)
                {
                    List<string> ids = new List<string>();
                    // Expands the loot into one id per unit, e.g. items [a, b] with counts [2, 1]
                    // give [a, a, b].
                    for (int i = 0; i < lootData.item.Count; ++i)
                    {
                        var objectId = lootData.item[i];
                        var amount = lootData.count[i];
                        for (int j = 0; j < amount; ++j)
                        {
                            ids.Add(objectId);
                        }
                    }

                    if (ids.Count > 0)
                    {
                        var action = new ActionData();
                        action.resultCount = 1;
                        action.resultId = "dungeon_campaign_box";
                        action.type = ActionType.SPAWN;
                        action.destroyTrigger = false;
                        action.resultFX = "orbSpawn";
                        // Spawns a single box at the dungeon entity, takes the first entity the
                        // action returns as that box, and stores the expanded ids in it.
                        var spawnBox = actionController.HandleAction(action,
                            worldController.GetEntityOfType(GameObjectType.DUNGEON, false), null)[0];
                        spawnBox.AddLootContainer(ids);
                    }
                }
            }
            else if (lootData != null)
            {
                dataProvider.GetPlayerData().playerDungeonCampaignData.cachedLevelRewards.Add(lootData.id);
            }
        }

        public void ShowBattleResult(bool win, int completedLevel)
        {
            this.completedLevel = completedLevel;
            var state = win ? "win" : "lose";
            UIDataContext.instance.SetValue("game.ui.dungeon_reward.state", state, false);
            var campaignData = dataProvider.GetDungeonCampaignData(completedLevel);
            if (win)
            {
                UIDataContext.instance.SetValue("game.ui.dungeon_reward.rewardImage",
                    campaignData.collectedLevelLootImage,
                    false);
                currentState = BattleEndState.ShowWinChest;
                animator.SetTrigger("win");
            }
            else
            {
                currentState = BattleEndState.Lost;
                animator.SetTrigger("lose");
            }

            // Tracking happens on both outcomes and uses the level's loot id.
            battleRemoteController.TrackBattleEndDungeon(win, campaignData.levelLootId);
            Debug.LogFormat("[{0}] Current state {1}", GetType(), currentState);
        }

        private void Close()
        {
            // Only a battle that was not lost asks the campaign panel to play the boss win
            // animation.
            if (currentState != BattleEndState.Lost)
            {
                dungeonCampaignPanelController.triggerBossWinAnimation = true;
            }

            SystemsAdapter.SetCurrent("camp");
            draneDex.ChangeState("dungeon_campaign");
            currentState = BattleEndState.None;
        }
    }
}
