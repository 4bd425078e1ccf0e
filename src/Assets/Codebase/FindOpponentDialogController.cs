/*
 * Runs the find-opponent panel. Each time the panel appears, it gets an opponent in one of two
 * ways. If campaign data exists for the player's current progression, it builds an AI opponent
 * locally; otherwise it asks the backend for a bot and deserializes the reply. Both paths end in
 * OnProcessOpponent, which fills the versus dialog, stores the opponent on the battle controller
 * and, after a configured wait, spends a battle token and enters the battle state. A shared
 * wasCanceled flag, set by the cancel button or a lost connection and cleared on each appearance,
 * stops late callbacks from starting a battle.
 */
using System;
using GameSparks.Core;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace BrataRen.MergeKingdom.Controllers
{
    public class FindOpponentDialogController : IDraneDexController
    {
        public bool mock;
        private DraneDex draneDex;
        private DataProvider dataProvider;
        private DraneDexRectView versusDialog;
        private Animator animator;
        private Button cancelButton;
        private GameConfig gameConfig;
        private BattleController battleController;
        private bool wasCanceled;

        /// <summary>
        /// Looks up services and views once. It needs a panel named "find_opponent_panel" with
        /// "versusDialog" and "cancelButton" children and an Animator on the panel.
        /// </summary>
        public FindOpponentDialogController(BattleController battleController)
        {
            this.battleController = battleController;
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            DraneDexPanelView panelView = draneDex.GetPanelView("find_opponent_panel");
            panelView.AssignController(this);
            versusDialog = panelView.GetView<DraneDexRectView>("versusDialog");
            cancelButton = panelView.GetView<DraneDexButtonView>("cancelButton").button;
            gameConfig = dataProvider.GetGameConfig();
            // Reports the cancel to the battle funnel with "null" as the opponent id, and sets
            // wasCanceled before closing so any pending callbacks return early.
            cancelButton.onClick.AddListener(() =>
            {
                string playerID = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
                MultiplayerTracker.BattleFunnel(playerID, "null", "cancel_battle", -1, -1, -1,
                    -1);
                wasCanceled = true;
                ClosePanel();
            });
            animator = panelView.GetComponent<Animator>();
        }

        private void OnSearchOpponentClicked()
        {
            var campaignDataForLevel =
                dataProvider.GetCampaignDataForLevel(dataProvider.GetPlayerCampaignProgression());
            // With no campaign entry for this progression, the opponent comes from the backend; if
            // that request fails, the player is sent back to the camp and game state.
            if (campaignDataForLevel == null)
            {
                RemoteMessageController.GetBotForCombat(dataProvider.GetPlayerCampaignProgression(),
                    (GSData gsData) => { OnFindOpponent(gsData); },
                    exception =>
                    {
                        SystemsAdapter.SetCurrent("camp");
                        draneDex.ChangeState("game");
                    }
                );
            }
            else
            {
                MemberAttackDetails memberAttack = new MemberAttackDetails();
                // gameConfig.battleNames must be non-empty. Because isAI is set below,
                // OnProcessOpponent picks a name again and replaces this one.
                memberAttack.displayName = gameConfig.battleNames[Random.Range(0, gameConfig.battleNames.Length)];
                memberAttack.id = campaignDataForLevel.id;
                memberAttack.towers = campaignDataForLevel.towers;
                memberAttack.units = campaignDataForLevel.units;
                memberAttack.SetCombatDataFromUnits(campaignDataForLevel.units);
                memberAttack.difficultyMod = campaignDataForLevel.difficultyMod;
                memberAttack.keepId = campaignDataForLevel.keepId;
                memberAttack.kingdomLevel = campaignDataForLevel.kingdomLevel;
                memberAttack.isAI = true;
                OnProcessOpponent(memberAttack);
            }
        }

        private void OnFindOpponent(GSData gsData)
        {
            // The backend reply can arrive after the player canceled, so it is dropped then.
            if (wasCanceled)
            {
                return;
            }

            MemberAttackDetails memberAttack = JsonConvert.DeserializeObject<MemberAttackDetails>(gsData.JSON);
            OnProcessOpponent(memberAttack);
        }
        
        private void OnProcessOpponent(MemberAttackDetails memberAttack)
        {
            // Once an opponent is chosen, cancelling is blocked; ClosePanel and OnDisappear turn
            // the button back on.
            cancelButton.interactable = false;
            if (memberAttack.isAI)
            {
                memberAttack.displayName = gameConfig.battleNames[Random.Range(0, gameConfig.battleNames.Length)];
            }

            // The keep image falls back to "keep_0" when keepId is null or empty.
            UIDataContext.SetOpponentFindOpponentPanelData(memberAttack.displayName, memberAttack.trophiesReward, 0,
                memberAttack.kingdomLevel,
                !string.IsNullOrEmpty(memberAttack.keepId) ? dataProvider.GetObject(memberAttack.keepId).imagePath : "keep_0");
            battleController.memberToAttack = memberAttack;
            versusDialog.gameObject.SetActive(true);
            // The wait leaves the versus dialog on screen. The cancel button is disabled by now,
            // so only a lost connection can set wasCanceled during this delay.
            MergeKingdomUtils.DelayedCall(gameConfig.battleUIWaitTime, () =>
            {
                if (wasCanceled)
                {
                    return;
                }

                TutorialEvents tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events", null);
                TutorialSystem.Notify(tutorialEvents.enterRegionMap);
                string playerID = GameBackendServiceUtils.GetGameSparksDeviceAuthPlayerID();
                MultiplayerTracker.BattleFunnel(playerID, memberAttack.id, "battle_match", -1, -1, -1, -1);
                // The token is spent only when the battle actually starts, not when the opponent
                // is found.
                dataProvider.ConsumeBattleToken();
                draneDex.ChangeState("battle");
            }, false);
        }

        private void ClosePanel()
        {
            cancelButton.interactable = true;
            animator.SetTrigger("OnDisappear");
            // The one-second delay lets the disappear animation play before the state changes and
            // the panel view closes.
            MergeKingdomUtils.DelayedCall(1f, () =>
            {
                SystemsAdapter.SetCurrent("camp");
                draneDex.ChangeState("game");
                draneDex.ClosePanelView("find_opponent_panel");
            }, false);
        }

        public override void OnRefresh()
        {
        }

        public override void OnAppear()
        {
            animator.SetTrigger("OnAppear");
            wasCanceled = false;
            versusDialog.gameObject.SetActive(false);
            OnSearchOpponentClicked();
            ConnectionManager.OnConnectionLost += ConnectionManagerOnOnConnectionLost;
            ConnectionManager.OnConnectionFound += ConnectionManagerOnOnConnectionFound;
        }

        /// <summary>
        /// A lost connection sets wasCanceled, so when the connection returns the panel closes
        /// instead of resuming the search.
        /// </summary>
        private void ConnectionManagerOnOnConnectionFound()
        {
            if (wasCanceled)
            {
                ClosePanel();
            }
        }

        private void ConnectionManagerOnOnConnectionLost()
        {
            wasCanceled = true;
        }

        /// <summary>
        /// These removals mirror the subscriptions in OnAppear, so the handlers do not pile up
        /// across repeated appearances.
        /// </summary>
        public override void OnDisappear()
        {
            cancelButton.interactable = true;
            mock = false;
            ConnectionManager.OnConnectionLost -= ConnectionManagerOnOnConnectionLost;
            ConnectionManager.OnConnectionFound -= ConnectionManagerOnOnConnectionFound;
        }
    }
}
