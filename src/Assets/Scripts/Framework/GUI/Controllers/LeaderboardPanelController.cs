/*
 * Drives the leaderboard popup. On appear it fetches leaderboard entries from the remote backend,
 * sorts them by descending score, gives each a 1-based position and a chest image, and publishes
 * them to the UI data context. It also fetches tournament timing and writes a remaining-time
 * string, then polls again every 10 seconds through a LeanTween delayed call while the panel is
 * shown. OnAppear, OnDisappear and the polling loop share the isPanelShown flag and the stored
 * tween handle, so hiding the panel stops further polling. Buttons on this popup and on the region
 * HUD open, close or switch to other panels.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using BrataRen.Framework.Services;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.Logger;
using GameSparks.Core;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.MergeKingdom.Tracker;

namespace BrataRen.MergeKingdom.Controllers
{
    public class LeaderboardPanelController : IDraneDexController
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private DraneDexPanelView panelView;
        private TournamentTime tournamentTime;
        /// <summary>
        /// Handle of the pending 10-second poll, or null when none is scheduled. It is kept so that
        /// a new schedule or the panel hiding can cancel the previous one, leaving at most one poll
        /// loop.
        /// </summary>
        private LTDescr tournamentUpdate = null;
        /// <summary>
        /// Set in OnAppear and cleared in OnDisappear. A tournament response that arrives after the
        /// panel has hidden sees false and does not schedule another poll.
        /// </summary>
        private bool isPanelShown = false;

        public LeaderboardPanelController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            panelView = draneDex.GetPanelView("leaderboard_popup");
            panelView.AssignController(this);

            panelView.GetView<DraneDexButtonView>("b_close").AddListener(ClosePanel);
            panelView.GetView<DraneDexButtonView>("chat").AddListener(OpenChat);
            // The leaderboard tab button closes the popup rather than reopening it.
            panelView.GetView<DraneDexButtonView>("leaderboard").AddListener(ClosePanel);
            panelView.GetView<DraneDexButtonView>("combat").AddListener(OpenCombatLog);
            panelView.GetView<DraneDexButtonView>("team_combat_log").AddListener(OpenTeamCombatLog);

            // Both region HUD entry buttons open this popup through OpenLeaderBoard.
            DraneDexPanelView regionHudPanel = draneDex.GetPanelView("region_hud");
            regionHudPanel.GetView<DraneDexButtonView>("openLeaderboard").button.onClick.AddListener(OpenLeaderBoard);
            regionHudPanel.GetView<DraneDexButtonView>("openLeaderboardFromTournament").button.onClick.AddListener(OpenLeaderBoard);
        }

        public override void OnRefresh()
        {
            UpdateRemainingTime();
        }

        public override void OnAppear()
        {
            isPanelShown = true;
            UpdateRemainingTime();

            RemoteMessageController.GetLeaderboardData(gsData =>
            {
                LeaderboardDataRoot leaderboardDataRoot = JsonConvert.DeserializeObject<LeaderboardDataRoot>(gsData.JSON);
                // Higher scores come first, so scores 50, 120, 80 become 120, 80, 50. Equal scores
                // compare as 0, and List.Sort is not stable, so tied entries may end up in any
                // order.
                leaderboardDataRoot.leaderboard.Sort((LeaderboardData l1, LeaderboardData l2) =>
                {
                    if (l1.score > l2.score) return -1;
                    if (l1.score < l2.score) return 1;
                    return 0;
                });

                // Positions are 1-based: index 0 gets position 1 and the chest id configured for
                // first place, and that chest object's image becomes the row's imagePath.
                for (int i = 0; i < leaderboardDataRoot.leaderboard.Count; i++)
                {
                    string chestId = dataProvider.GetChestIdForLeaderboardPosition(i + 1);
                    leaderboardDataRoot.leaderboard[i].imagePath = dataProvider.GetObject(chestId).imagePath;
                    leaderboardDataRoot.leaderboard[i].position = i + 1;
                }

                // The entries are loaded under an items-list path, and the list name that comes
                // back is stored at the items key that the bound view reads.
                string listName = UIDataContext.LoadObjectListIntoContext(leaderboardDataRoot.leaderboard.ConvertAll(item => (object)item), "game.ui.leaderboard.items_list");
                UIDataContext.instance.SetValue("game.ui.leaderboard.items", listName);
            }, (exception) =>
            {
                // On failure the error is only logged, and whatever list was loaded before stays
                // in the context.
                Debug.LogError(exception);
            });
        }

        /// <summary>
        /// Cancelling the pending tween ends the poll loop. Clearing the flag also stops a response
        /// that is still in flight from scheduling another poll.
        /// </summary>
        public override void OnDisappear()
        {
            isPanelShown = false;
            if (tournamentUpdate != null)
            {
                LeanTween.cancel(tournamentUpdate.uniqueId);
                tournamentUpdate = null;
            }
        }

        private void ClosePanel()
        {
            draneDex.ClosePanelView("leaderboard_popup");
        }

        private void OpenCombatLog()
        {
            ClosePanel();
            draneDex.OpenPanelView("inbox_popup", false);
        }

        private void OpenChat()
        {
            ClosePanel();
            draneDex.OpenPanelView("chat_popup", false);
        }

        public void OpenTeamCombatLog()
        {
            ClosePanel();
            draneDex.OpenPanelView("team_combat_log", false);
        }

        public void OpenLeaderBoard()
        {
            draneDex.OpenPanelView("leaderboard_popup", false);
        }

        private void UpdateRemainingTime()
        {
            RemoteMessageController.GetTournamentData(gsData =>
            {
                // The response is kept in the tournamentTime field as well as passed on for
                // formatting.
                tournamentTime = JsonConvert.DeserializeObject<TournamentTime>(gsData.JSON);
                UpdateLocalTime(tournamentTime);
            }, (exception) =>
            {
                Debug.LogError(exception.Message);
            });
        }

        /// <summary>
        /// Formats and publishes the remaining time, then replaces any pending poll with a new
        /// 10-second one, but only if the panel is still shown. Because of this, OnRefresh and the
        /// loop never leave two timers running.
        /// </summary>
        void UpdateLocalTime(TournamentTime tournamentTime)
        {
            string timeRemaining = MergeKingdomUtils.GetTournamentEndString(tournamentTime);
            
            UIDataContext.instance.SetValue("game.ui.inbox.remainingTime", timeRemaining);
            if (tournamentUpdate != null)
            {
                LeanTween.cancel(tournamentUpdate.uniqueId);
                tournamentUpdate = null;
            }
            if (isPanelShown)
            {
                tournamentUpdate = LeanTween.delayedCall(10f, UpdateRemainingTime);
            }
        }
      
    }
}
