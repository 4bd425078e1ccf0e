/*
 * Fills and handles the mission details popup for the mission whose id is stored as selected in
 * the UI data context. On appear it reads that mission's definition and its live entity, then
 * publishes the title, description, progress text and ratio, state icon, reference image and a
 * loot preview. The claim button collects the reward through MissionController and then, like the
 * close button, returns DraneDex to the "game" state. MissionHUDController supplies the icon path
 * for the mission state.
 */
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.Services;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Components;
using Entitas;

namespace BrataRen.MergeKingdom.Controllers
{
    public class MissionDetailsPopupController : IDraneDexController
    {
        DataProvider dataProvider;
        MissionController missionController;
        MissionHUDController missionHUDcontroller;
        DraneDex draneDex;

        DraneDexPanelView panelView;

        public MissionDetailsPopupController(MissionController missionController,
            MissionHUDController missionHUDcontroller)
        {
            this.missionHUDcontroller = missionHUDcontroller;
            this.missionController = missionController;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            panelView = draneDex.GetPanelView("mission_details_popup");
            panelView.AssignController(this);

            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(Close);
            panelView.GetView<DraneDexButtonView>("claim").button.onClick.AddListener(ClaimReward);
        }

        void Close()
        {
            draneDex.ChangeState("game");
        }

        void ClaimReward()
        {
            // The id is read again at claim time from the same selected-mission key that OnAppear
            // used.
            string missionId = UIDataContext.GetSelectedMissionDetailsId();
           
            missionController.CollectRewardFromMission(missionId);
            
            Close();
        }

        /// <summary>
        /// Refresh rebuilds the whole popup. OnDisappear holds no state, so this amounts to running
        /// OnAppear again.
        /// </summary>
        public override void OnRefresh()
        {
            OnDisappear();
            OnAppear();
        }

        public override void OnAppear()
        {
            string missionId = UIDataContext.GetSelectedMissionDetailsId();
            MissionDataVO missionData = dataProvider.GetMissionData(missionId);
            Entity missionEntity = missionController.GetMissionEntity(missionId);

            // Progress text is current/goal, such as 3/5, and the ratio for that case is 3 / 5 =
            // 0.6. The completed flag is true only in the Completed state.
            UIDataContext.SetMissionSelectionPopup(missionData.title, missionData.description,
                string.Format("{0}/{1}", 
                    missionEntity.mission.currentGoalCount,
                    missionData.goalCount), 
                missionHUDcontroller.GetIconPath(missionEntity.mission.currentState, missionData),
                missionData.referenceImagePath,
                missionEntity.mission.currentState.Equals(MissionState.Completed),
                    (float)missionEntity.mission.currentGoalCount / (float)missionData.goalCount);

            LootDataVO lootData = dataProvider.GetLootData(missionData.displayLoot);

            // actualItems counts only non-empty loot slots, so the bound indices stay contiguous:
            // slots "a", "", "b" are published as items 0 and 1, not 0 and 2.
            int actualItems = 0;
            for (int i = 0; i < lootData.item.Count; ++i)
            {
                if (string.IsNullOrEmpty(lootData.item[i]) == false)
                {
                    string missionIconItemId = "game.ui.missions.details.loot_item." + actualItems + ".imagePath";
                    string missionQuantityItemId = "game.ui.missions.details.loot_item." + actualItems + ".amount";
                    ObjectDataVO lootObject = dataProvider.GetObject(lootData.item[i]);
                    // A missing object gives an empty image path, and a count of zero or less
                    // gives an empty amount instead of "x0".
                    UIDataContext.SetMissionSelectionLoot(missionIconItemId, 
                        missionQuantityItemId,
                        lootObject != null ? lootObject.imagePath : string.Empty,
                        lootData.count[i] > 0 ? string.Format("x{0}", lootData.count[i]) : string.Empty);
                    ++actualItems;
                }
            }

            // The comma-separated list covers exactly the actualItems entries written above, which
            // tells the preview which loot item paths to show.
            string list = UIDataContext.BuildCommaSeparatedList("game.ui.missions.details.loot_item", actualItems);

            UIDataContext.instance.SetValue("game.ui.missions.details.lootPreview", list);
        }

        public override void OnDisappear()
        {
        }
    }
}
