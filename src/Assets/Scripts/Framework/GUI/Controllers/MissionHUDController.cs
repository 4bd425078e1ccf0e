/*
 * Keeps the top bar's mission list in sync with the mission entities in the shared Entitas pool.
 * UpdateMissionHUD runs at construction and whenever MissionController raises its static
 * OnMissionUpdated event, writing the id, icon, countdown and progress of each mission under
 * indexed UI data paths. Each time the bound list creates its items, every item's button is
 * rewired to open the mission details state for that item's mission, except when the mission is on
 * cooldown or completed. MissionDetailsPopupController also uses the icon path helper.
 */
using UnityEngine;
using UnityEngine.UI;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.Framework.GUI;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Components;
using BrataRen.Framework.Logger;

namespace BrataRen.MergeKingdom.Controllers
{
    public class MissionHUDController
    {
        DataProvider dataProvider;
        MissionController missionController;
        DraneDex draneDex;
       
        public MissionHUDController(MissionController missionController)
        {
            this.missionController = missionController;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
                
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            var panelView = draneDex.GetPanelView("top_bar");
            var missionsHUDroot = panelView.GetView("listComponentBindingRect").gameObject;

            // The list binding creates the item views itself, so their buttons can only be wired
            // after its creation event fires.
            missionsHUDroot.GetComponent<ListComponentBinding>().OnListItemsCreatedEvent += () =>
            {
                var missionsView = missionsHUDroot.GetComponentsInChildren<ListItemComponentBinding>();

                foreach (var missionView in missionsView)
                {
                    Button btnMissionsHUD = missionView.GetComponentInChildren<Button>();
                    // Clearing the old listeners first keeps an item from running several handlers
                    // after the list has been rebuilt more than once.
                    btnMissionsHUD.onClick.RemoveAllListeners();
                    btnMissionsHUD.onClick.AddListener(() =>
                    {
                        // The lambda captures this item's view, so a click reads the id that is
                        // bound to that item.
                        SelectMissionDetails(missionView);
                    });
                }
            };

            MissionController.OnMissionUpdated += UpdateMissionHUD;

            UpdateMissionHUD();
        }

        /// <summary>
        /// Removes the handler from the static event so that the event stops calling into this
        /// instance.
        /// </summary>
        ~MissionHUDController()
        {
            MissionController.OnMissionUpdated -= UpdateMissionHUD;
        }

        void SelectMissionDetails(ListItemComponentBinding missionHUD)
        {
            // The item's context path plus ".id" gives the mission id that UpdateMissionHUD wrote
            // for this slot.
            string missionType = UIDataContext.instance.GetValue<string>(missionHUD.ContextPath + ".id");
            Entitas.Entity missionEntity = missionController.GetMissionEntity(missionType);

            // Only missions that are neither on cooldown nor completed open the details; clicks in
            // those two states do nothing.
            if (missionEntity.mission.currentState.Equals(MissionState.Cooldown) == false &&
                missionEntity.mission.currentState.Equals(MissionState.Completed) == false)
            {
                UIDataContext.SetSelectedMissionDetailsId(missionType);

                draneDex.ChangeState("mission_details");
            }
        }

        void UpdateMissionHUD()
        {
            UIDataContext.instance.SetValue("game.ui.missions.active", null);

            var missionEntities = Pools.sharedInstance.game.GetEntities(GameMatcher.Mission);

            // itemIndex advances only for missions that have definition data, so the indexed paths
            // stay contiguous when a mission id has no data.
            int itemIndex = 0;
            for (int i = 0; i < missionEntities.Length; ++i)
            {
                Entitas.Entity missionEntity = missionEntities[i];
                MissionDataVO missionData = dataProvider.GetMissionData(missionEntity.mission.id);

                if (missionData != null)
                {
                    string missionIcon = GetIconPath(missionEntity.mission.currentState, missionData);
                    string missionCountdownText = GetMissionFormattedTime(missionEntity.mission);
                    // A mission on cooldown shows zero progress. Otherwise progress is current
                    // over goal, so 2 of 8 gives 0.25.
                    float goalProgress = missionEntity.mission.currentState.Equals(MissionState.Cooldown) ? 0.0f :
                        (float)missionEntity.mission.currentGoalCount / (float)missionData.goalCount;
                    
                    // enableCounter is true only during cooldown, which is the only state in which
                    // the text holds a formatted cooldown time.
                    UIDataContext.SetMissionHUD(("game.ui.missions.active_item." + itemIndex + ".id"),
                        ("game.ui.missions.active_item." + itemIndex + ".icon"),
                        ("game.ui.missions.active_item." + itemIndex + ".text"),
                        ("game.ui.missions.active_item." + itemIndex + ".enableCounter"),
                        missionData.id, missionIcon, missionCountdownText,
                        missionEntity.mission.currentState.Equals(MissionState.Cooldown),
                        ("game.ui.missions.active_item." + itemIndex + ".normprog"),
                        goalProgress,
                        ("game.ui.missions.active_item." + itemIndex + ".progresstext"),
                            missionEntity.mission.currentGoalCount + "/" + missionData.goalCount);
                    ++itemIndex;
                }
            }

            string list = UIDataContext.BuildCommaSeparatedList("game.ui.missions.active_item", missionEntities.Length);

            UIDataContext.instance.SetValue("game.ui.missions.active", list);
        }

        /// <summary>
        /// Maps each of the four known mission states to the matching icon path from the mission
        /// definition.
        /// </summary>
        public string GetIconPath(MissionState missionState, MissionDataVO missionData)
        {
            switch (missionState)
            {
                case MissionState.Completed:
                    return missionData.completeIconPath;
                case MissionState.Cooldown:
                    return missionData.inactiveIconPath;
                case MissionState.New:
                    return missionData.newIconPath;
                case MissionState.Normal:
                    return missionData.activeIconPath;
            }

            // Any other state gives an empty path.
            return string.Empty;
        }

        /// <summary>
        /// Only missions on cooldown get a time string; all others get an empty string.
        /// </summary>
        public string GetMissionFormattedTime(MissionComponent mission)
        {
            return mission.currentState.Equals(MissionState.Cooldown) ?
                        MergeKingdomUtils.GetFormattedTime(mission.cooldownTime) : string.Empty;
        }
    }
}
