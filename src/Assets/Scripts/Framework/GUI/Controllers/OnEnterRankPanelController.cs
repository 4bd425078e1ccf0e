/*
 * Shows the on-enter-rank panel, which reports trophies gained or lost and moves the local rank
 * when the player closes it. RefreshTrophies fetches the remote trophy count, publishes it, and
 * passes any change from the cached count to CheckRankChange. CheckRankChange caches the new count
 * through PersistenceManager and then refreshes the panel, or opens it when asked to.
 * RefreshDisplay runs on appear: it compares the persisted count with PlayerData's cached count,
 * publishes the gain or loss, stores the new count and works out how many rank steps to move.
 * Close applies that step, grants a first-time rank reward, tracks the change and hands off to the
 * rank panel.
 */
using UnityEngine;
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.Services;
using Newtonsoft.Json;
using System;
using GameSparks.Core;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Tutorial;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Tracker;

namespace BrataRen.MergeKingdom.UI.Controller
{
    public class OnEnterRankPanelController : IDraneDexController
    {
        PersistenceManager persistenceManager;
        DataProvider dataProvider;
        DraneDex draneDex;
        ActionController actionController;
        /// <summary>
        /// Holds an absolute difference when set in CheckRankChange and a signed difference when
        /// set in RefreshDisplay.
        /// </summary>
        int trophyDiff;
        /// <summary>
        /// The index of the rank that matches the new trophy count minus the index of the current
        /// rank; a positive value means moving up. Close reads it.
        /// </summary>
        int rankIndexDiff;


        public OnEnterRankPanelController(PersistenceManager persistenceManager, ActionController actionController)
        {
            this.actionController = actionController;
            this.persistenceManager = persistenceManager;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            DraneDexPanelView panel = draneDex.GetPanelView("on_enter_rank");

            panel.GetView<DraneDexButtonView>("close").AddListener(Close);
            
            panel.AssignController(this);
        }

        void Close()
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
            RankData rank = dataProvider.GetRankData(playerData.rankId);
          
            // && binds tighter than ||, so a rise always applies, while a fall applies only when
            // the current rank's cantDrop is false. A value of zero goes straight back to the
            // "game" state.
            if(rankIndexDiff > 0 || rankIndexDiff < 0 && !rank.cantDrop)
            {
                // Looks up the rank that lies rankIndexDiff steps from the current one. If that
                // lookup gives the same id, nothing changes and the "game" state resumes.
                var newLocalRank = dataProvider.GetRankData(playerData.rankId, rankIndexDiff);
                Debug.Log("DIFF " + newLocalRank.rankId + " " + playerData.rankId);
                if (newLocalRank.rankId != playerData.rankId)   //si el nuevo rango es diferente al actual
                {
                  
                    MultiplayerTracker.TrackRank(rankIndexDiff > 0 ? "up" : "down", "offline", playerData.rankId, newLocalRank.rankId);
                    // passedRanks ensures a rank's one-time reward action runs only the first time
                    // that rank is reached, whether moving up or down.
                    if (!playerData.passedRanks.Contains(newLocalRank.rankId))
                    {
                        playerData.passedRanks.Add(newLocalRank.rankId);

                        actionController.HandleAction(newLocalRank.oneTimeRewardAction, null, new Vector3(-9.0f,25.0f,0), null, null, null, false);
                    }

                    // The old id is saved before it is overwritten, so the rank panel can focus on
                    // it first and then on the new rank. The third flag passed for the new rank is
                    // true for a rise and false for a fall.
                    string previous = playerData.rankId;
                    playerData.rankId = newLocalRank.rankId;
                    draneDex.ChangeState("rank");
                    RankPanelController.FocusOnRank(previous, false, false);
                    if (rankIndexDiff > 0)
                    {
                        RankPanelController.FocusOnRank(playerData.rankId, true, true);
                    }
                    else if (rankIndexDiff < 0) {
                        RankPanelController.FocusOnRank(playerData.rankId, true, false);
                    }
                }
                else
                {
                    draneDex.ChangeState("game");
                }
            } else
            {
                draneDex.ChangeState("game");
            }
        }

        public void RefreshTrophies()
        {
            RemoteMessageController.GetNumPlayerTrophy(data =>
            {
                var numTrophy = JsonConvert.DeserializeObject<PlayerTrophyData>(data.JSON);

                PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");

                UIDataContext.instance.SetValue("game.ui.player.trophies", numTrophy.numTrophy);

                // Only a change from the cached count leads to a check. Because change is false
                // here, an open panel is refreshed but a closed panel is not opened.
                if (numTrophy.numTrophy != playerData.cachedTrophies)
                {
                    CheckRankChange(numTrophy.numTrophy, false);
                }
            }, exception => {
                GGLogger.GetLogWriter("Global").Warning("Warning: Unable to fetch trophies.");
            });
        }

        void CheckRankChange(int newTrophies, bool change = true)
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
            RankData rank = dataProvider.GetRankData(playerData.rankId);
            UIDataContext.instance.SetValue("game.ui.player.trophies.rankIcon", rank.rankIcon);

            if (playerData.enableOnlineHUD)
            {
                // The difference is absolute, so a loss of 5 and a gain of 5 both count as a
                // change here.
                trophyDiff = Mathf.Abs(newTrophies - playerData.cachedTrophies);
                
                // While a tutorial is active the new count is not cached, so a later fetch still
                // sees the difference.
                if (trophyDiff > 0 && !TutorialSystem.IsTutorialActive())
                {
                    persistenceManager.CacheTrophyCount(newTrophies);
                   
                    // If the panel is already showing, its numbers are recomputed in place instead
                    // of changing state.
                    if (draneDex.currentState.state == "on_enter_rank")
                    {
                        RefreshDisplay();
                    }
                    else if (change)
                    {
                        draneDex.ChangeState("on_enter_rank");
                    }
                }
            }
        }

        void RefreshDisplay()
        {
            int newTrophies = persistenceManager.GetNumPlayerTrophies();
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
            
            // Uses the count that CheckRankChange cached. For example, a persisted 130 against a
            // cached 150 gives trophyDiff -20, lost_trophies true and trophies_diff 20.
            trophyDiff = newTrophies - playerData.cachedTrophies;
            // Once the new count is written into PlayerData, a second call computes a difference
            // of zero.
            playerData.cachedTrophies = newTrophies;

            UIDataContext.instance.SetValue("game.ui.rank.lost_trophies", trophyDiff < 0);
            UIDataContext.instance.SetValue("game.ui.rank.trophies_diff", Mathf.Abs(trophyDiff));

            RankData currLocalRank = dataProvider.GetRankData(playerData.rankId);

            RankData newLocalRank = dataProvider.GetCurrentRank(newTrophies);

            // For example, a current rank at index 3 and a rank for the new count at index 4 give
            // rankIndexDiff 1, one step up on close.
            rankIndexDiff = newLocalRank.index - currLocalRank.index;
        }

        public override void OnRefresh()
        {
            RefreshTrophies();
        }

        public override void OnAppear()
        {
            RefreshDisplay();
        }
      
        public override void OnDisappear()
        {
        }
    }
}
