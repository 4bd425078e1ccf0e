/*
 * Drives the team combat log panel. OnAppear fetches the combat log JSON from the backend,
 * deserializes it into CombatLogRoot and loads the messages into UIDataContext. OnRefresh fetches
 * tournament data, publishes the remaining-time string, and reschedules the same fetch every 10
 * seconds through LeanTween. The button handlers close this panel before opening the chat,
 * leaderboard or inbox popup.
 */
using System.Collections.Generic;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Logger;
using UnityEngine.UI;
using GameSparks.Core;

namespace BrataRen.MergeKingdom.Controllers
{
    /// <summary>
    /// Shape for Json.NET deserialization; the combatLog field matches the JSON key holding the
    /// message array.
    /// </summary>
    public class CombatLogRoot
    {
        public List<InboxMessageData> combatLog;
    }

    public class TeamCombatLogPanelController : IDraneDexController
    {
        DataProvider dataProvider;
        DraneDex draneDex;
        DraneDexPanelView panelView;
        CombatLogRoot combatLogRoot;
        TournamentTime tournamentTime;

        public TeamCombatLogPanelController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            panelView = draneDex.GetPanelView("team_combat_log");
            panelView.AssignController(this);
            panelView.GetView<DraneDexButtonView>("b_close").AddListener(ClosePanel);
            panelView.GetView<DraneDexButtonView>("close").AddListener(ClosePanel);
            panelView.GetView<DraneDexButtonView>("chat").AddListener(OpenChat);
            panelView.GetView<DraneDexButtonView>("leaderboard").AddListener(OpenLeaderboardPanel);
            panelView.GetView<DraneDexButtonView>("combat").AddListener(OpenCombatLog);
        }

        public override void OnRefresh()
        {
            UpdateRemainingTime();
        }

        public override void OnAppear()
        {
            GetTeamCombatLogData();
        }

        void ParseInboxData(string json)
        {
            GGLogger.GetLogWriter("Global").Info(json);
            // The raw JSON is logged before parsing. The result replaces any previously stored
            // combatLogRoot.
            combatLogRoot = Newtonsoft.Json.JsonConvert.DeserializeObject<CombatLogRoot>(json);
        }

        void GetTeamCombatLogData()
        {
            RemoteMessageController.GetTeamCombatLogData
            (
                (GSData data) =>
                {
                    ParseInboxData(data.JSON);
                    // Runs only in the success callback, after ParseInboxData has set
                    // combatLogRoot for this response.
                    UIDataContext.LoadAllCombatLogDataIntoContext(combatLogRoot.combatLog);
                },
                (GameBackendServiceException exception) =>
                {
                    // Failures are only logged, and the context keeps whatever combat log data it
                    // already had.
                    UnityEngine.Debug.Log(exception.Message);
                }
            );
        }

        public override void OnDisappear()
		{
		}

        void ClosePanel()
        {
            draneDex.ClosePanelView("team_combat_log");

        }
        /// <summary>
        /// The combat tab opens the inbox popup after closing this panel.
        /// </summary>
        void OpenCombatLog()
        {
            ClosePanel();
            draneDex.OpenPanelView("inbox_popup");
        }

        void OpenChat()
        {
            ClosePanel();
            draneDex.OpenPanelView("chat_popup");
        }

        public void OpenLeaderboardPanel()
        {
            ClosePanel();
            draneDex.OpenPanelView("leaderboard_popup");
        }
        void UpdateRemainingTime()
        {
            RemoteMessageController.GetTournamentData
            (   (GSData gsData) =>
                {
                 tournamentTime = Newtonsoft.Json.JsonConvert.DeserializeObject<TournamentTime>(gsData.JSON);
                 UpdateLocalTime(tournamentTime);
                },
                (GameBackendServiceException exception) =>
                {
                    UnityEngine.Debug.LogError(exception.Message);
                }
            );
        }

        /// <summary>
        /// Holds the pending delayed refresh so that only one polling chain is scheduled at a time.
        /// </summary>
        LTDescr tournamentUpdate;
        void UpdateLocalTime(TournamentTime tournamentTime)
        {

            string timeString = MergeKingdomUtils.GetTournamentEndString(tournamentTime);
            UIDataContext.instance.SetValue("game.ui.inbox.remainingTime", timeString);
            if (tournamentUpdate != null)
            {
                // Any earlier pending call is cancelled, so repeated refreshes restart the 10 s
                // wait instead of stacking timers.
                LeanTween.cancel(tournamentUpdate.uniqueId);
                tournamentUpdate = null;
            }
            // After 10 s UpdateRemainingTime fetches again and lands back here, which forms a
            // polling loop that keeps the end-time string current.
            tournamentUpdate = LeanTween.delayedCall(10f, UpdateRemainingTime);
        }
    }

}
