/*
 * Controls the inbox popup. On appear or refresh it fetches the tournament timing and the player's
 * inbox from the remote message service and publishes both to the UI data context; fetched
 * messages are marked read and saved. While the panel is shown, tournament time is polled again
 * every 10 seconds through a LeanTween delayed call; isPanelShown and tournamentUpdate carry that
 * loop, and OnDisappear cancels it. The panel buttons close it or switch to the chat, leaderboard
 * or team combat log popups.
 */
using System.Collections.Generic;
using GameSparks.Core;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.MergeKingdom.Data;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;

namespace BrataRen.MergeKingdom.Controllers
{
    /// <summary>
    /// Filled from the tournament data JSON by Newtonsoft, which matches fields by name, and passed
    /// to GetTournamentEndString.
    /// </summary>
    public class TournamentTime
    {
        public double startDate;
        public double endDate;
        public double serverTime;
        public int tournamentId;
        public bool isActive;
        public int status;
    }

    public class InboxPanelController : IDraneDexController
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private DraneDexPanelView panelView;
        private TournamentTime tournamentTime;
        /// <summary>
        /// Pending delayed poll; null when none is scheduled.
        /// </summary>
        private LTDescr tournamentUpdate = null;
        private bool isPanelShown = false;
        /// <summary>
        /// Stays null until the first successful inbox fetch, and RemoveItem and MarkAllAsRead
        /// return early while it is null.
        /// </summary>
        private InboxMesssageDataRoot inboxMesssageDataRoot;
        private PersistenceManager persistenceManager;

        public InboxPanelController(PersistenceManager persistenceManager)
        {
            this.persistenceManager = persistenceManager;
            this.draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            this.panelView = draneDex.GetPanelView("inbox_popup");
            panelView.AssignController(this);
            panelView.GetView<DraneDexButtonView>("b_close").AddListener(ClosePanel);
            panelView.GetView<DraneDexButtonView>("close").AddListener(ClosePanel);
            panelView.GetView<DraneDexButtonView>("chat").AddListener(OpenChatPanel);
            panelView.GetView<DraneDexButtonView>("leaderboard").AddListener(OpenLeaderboardPanel);
            panelView.GetView<DraneDexButtonView>("team_combat_log").AddListener(OpenTeamCombatLog);

            DraneDexPanelView topPanelView = draneDex.GetPanelView("top_bar");
            DraneDexButtonView infoButton = topPanelView.GetView<DraneDexButtonView>("inbox_button");
            // Both inbox buttons, on the top bar and on the region HUD, call OpenInbox, which
            // opens the chat popup.
            infoButton.AddListener(OpenInbox);

            DraneDexPanelView regionHudPanelView = draneDex.GetPanelView("region_hud");
            DraneDexButtonView settingsButton = regionHudPanelView.GetView<DraneDexButtonView>("inbox_button");
            settingsButton.AddListener(OpenInbox);
        }

        private void OnInboxItemClicked(BrataRen.Framework.DataBinding.UnityComponents.ListItemComponentBinding shopElement)
        {

        }

        ~InboxPanelController() { }
        // ------------------------------------ Private Methods ---------------------------------//


        private void OpenInbox()
        {
            draneDex.OpenPanelView("chat_popup", false);
        }

        private void ClosePanel()
        {
            draneDex.ClosePanelView("inbox_popup");

        }

        /// <summary>
        /// Logs the raw JSON and replaces any earlier messages with a new root holding the list
        /// deserialized from a JSON array.
        /// </summary>
        private void ParseInboxData(string json)
        {
            GGLogger.GetLogWriter("Global").Info(json);
            inboxMesssageDataRoot = new InboxMesssageDataRoot();
            inboxMesssageDataRoot.inboxMessageData = JsonConvert.DeserializeObject<List<InboxMessageData>>(json);
        }

        /// <summary>
        /// Index must be within the message list; the shortened list is persisted at once.
        /// </summary>
        private void RemoveItem(int index)
        {
            if (inboxMesssageDataRoot == null) return;

            inboxMesssageDataRoot.inboxMessageData.RemoveAt(index);
            persistenceManager.SavePlayerInboxData(inboxMesssageDataRoot);
        }

        private void GetRemoteInboxData()
        {
            // On success the messages are parsed, shown and then marked read; on failure only an
            // error is logged.
            RemoteMessageController.GetPlayerInboxData((string json) =>
            {
                this.ParseInboxData(json);
                UIDataContext.LoadAllInboxDataIntoContext(this.inboxMesssageDataRoot.inboxMessageData);
                this.MarkAllAsRead();
            },
            () =>
            {
                UnityEngine.Debug.LogError("Could not load the combat log");
            }
            );
        }

        // ------------------------------------ Interface IController ---------------------------------//
        public override void OnRefresh()
        {
            // Same fetches as OnAppear, but isPanelShown is left unchanged.
            this.UpdateRemainingTime();
            this.GetRemoteInboxData();
        }

        public override void OnAppear()
        {
            // The flag is set before the fetch so that the reply schedules the next poll.
            this.isPanelShown = true;
            this.UpdateRemainingTime();
            this.GetRemoteInboxData();
        }

        private void MarkAllAsRead()
        {
            if (this.inboxMesssageDataRoot == null) return;

            foreach (InboxMessageData d in this.inboxMesssageDataRoot.inboxMessageData)
            {
                d.isRead = true;
            }
            this.persistenceManager.SavePlayerInboxData(inboxMesssageDataRoot);
        }

        public override void OnDisappear()
        {
            this.isPanelShown = false;
            // Cancelling the pending call ends the polling chain.
            if (this.tournamentUpdate != null)
            {
                LeanTween.cancel(this.tournamentUpdate.uniqueId);
                this.tournamentUpdate = null;
            }
        }
        public void OpenChatPanel()
        {
            // The inbox closes before the other popup opens.
            this.ClosePanel();
            this.draneDex.OpenPanelView("chat_popup", false);
        }
        public void OpenLeaderboardPanel()
        {
            this.ClosePanel();
            this.draneDex.OpenPanelView("leaderboard_popup", false);
        }

        public void OpenTeamCombatLog()
        {
            this.ClosePanel();
            this.draneDex.OpenPanelView("team_combat_log", false);
        }

        private void UpdateRemainingTime()
        {
            RemoteMessageController.GetTournamentData((GSData gsData) =>
            {
                this.tournamentTime = JsonConvert.DeserializeObject<TournamentTime>(gsData.JSON);
                this.UpdateLocalTime(tournamentTime);
            },
            (GameBackendServiceException exception) =>
            {
                UnityEngine.Debug.LogError(exception.Message);
            });
        }

        /// <summary>
        /// Writes the end-time text, cancels any pending call so that at most one is ever
        /// scheduled, and schedules another fetch in 10 seconds while the panel is shown. This
        /// closes the loop UpdateRemainingTime, reply, UpdateLocalTime, delayed call,
        /// UpdateRemainingTime.
        /// </summary>
        private void UpdateLocalTime(TournamentTime tournamentTime)
        {
            string timeString = MergeKingdomUtils.GetTournamentEndString(tournamentTime);
            UIDataContext.instance.SetValue("game.ui.inbox.remainingTime", timeString);

            if (this.tournamentUpdate != null)
            {
                LeanTween.cancel(this.tournamentUpdate.uniqueId);
                this.tournamentUpdate = null;
            }
            if (this.isPanelShown)
            {
                this.tournamentUpdate = LeanTween.delayedCall(10f, () =>
                {
                    this.UpdateRemainingTime();
                });
            }
        }
    }
}
