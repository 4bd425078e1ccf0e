/*
 * Fills and runs the dungeon level reward panel, writing the image and "x" count of each item in
 * the current campaign level's level loot under indexed UI paths, then the list of those paths.
 * Execute closes the panel on a primary mouse press while the game is in the "dungeon_campaign"
 * state.
 */
using Entitas;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class DungeonCampaignLevelRewardPanel : IDraneDexController,IExecuteSystem
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private DraneDexPanelView panelView;
        private PlayerData playerData;

        public DungeonCampaignLevelRewardPanel()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            panelView = draneDex.GetPanelView("dungeon_level_reward_panel");
            panelView.AssignController(this);
            playerData = dataProvider.GetPlayerData();
        }

        public override void OnRefresh()
        {
        }

        public override void OnAppear()
        {
            ShowLevelRewardContent();
        }

        public override void OnDisappear()
        {
        }

        public void Execute()
        {
            // Any primary press in that state closes the panel, wherever it lands.
            if (draneDex.currentState.state == "dungeon_campaign" && Input.GetMouseButtonDown(0))
            {
                Close();
            }
        }

        /// <summary>
        /// Reads levelLootId rather than the daily loot id; when no loot data is found, the context
        /// keeps whatever it held before.
        /// </summary>
        private void ShowLevelRewardContent()
        {
            DungeonCampaignData dungeonCampaignData =
                dataProvider.GetDungeonCampaignData(playerData.playerDungeonCampaignData.dungeonCampaignLevel);
            LootDataVO lootData = dataProvider.GetLootData(dungeonCampaignData.levelLootId);
            if (lootData != null)
            {
                // Item and count lists are read by the same index, so item i is shown with count
                // i, for example "x2".
                for (int i = 0; i < lootData.item.Count; i++)
                {
                    string item = lootData.item[i];
                    var count = lootData.count[i];
                    string itemContextPath = "game.ui.dungeon_reward.level.item." + i;
                    ObjectDataVO displayItemData = dataProvider.GetObject(item);
                    var imagePath = itemContextPath + ".imagePath";
                    var amountPath = itemContextPath + ".amount";
                    UIDataContext.instance.SetValue(imagePath, displayItemData.imagePath, false);
                    UIDataContext.instance.SetValue(amountPath, $"x{count}", false);
                }

                // The list is built from the same prefix and item count, so it matches the paths
                // written in the loop.
                var itemGroup =
                    UIDataContext.BuildCommaSeparatedList("game.ui.dungeon_reward.level.item",
                        lootData.item.Count);
                UIDataContext.instance.SetValue("game.ui.dungeon_reward.level", itemGroup, false);
            }
        }
        
        private void Close()
        {
            draneDex.ClosePanelView("dungeon_level_reward_panel");
        }
    }
}
