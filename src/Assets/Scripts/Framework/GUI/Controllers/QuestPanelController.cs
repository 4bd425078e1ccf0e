/*
 * Runs the quest popup. On appear it picks idle quest actors from the shared Entitas pool, lowest
 * quest power first, until their combined power reaches the selected quest's minimum, then reveals
 * them in the popup one at a time. Starting the quest marks the loaded quest entity as in progress
 * with its full time, swaps its context UI for a progress display and sends the picked actors to
 * it. It then notifies missions, audio, the tutorial and tracking before returning to the "game"
 * state. The questActors list is shared state: OnAppear fills it, OnStartQuest and the reveal
 * coroutine read it, and OnDisappear clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Logger;
using BrataRen.Framework.SceneAttach;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using UnityEngine;

namespace BrataRen.MergeKingdom.UI.Controller
{
    public class QuestPanelController : IDraneDexController
    {
        MissionController missionController;
        DataProvider dataProvider;
        DraneDex draneDex;
        DraneDexPanelView panelView;
        ContextUIController contextUIController;
        /// <summary>
        /// Actors picked in OnAppear for the selected quest. The list is cleared when the panel
        /// hides, so each showing starts empty.
        /// </summary>
        List<Entitas.Entity> questActors = new List<Entitas.Entity>();
        /// <summary>
        /// Handle of the running reveal coroutine, kept so that OnDisappear can stop it.
        /// </summary>
        Coroutine panelAnimation;
        ActionController actionController;

        public QuestPanelController(ContextUIController contextUIController, MissionController missionController, ActionController actionController)
        {
            this.missionController = missionController;
            this.contextUIController = contextUIController;
            this.actionController = actionController;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();

            panelView = draneDex.GetPanelView("quest_popup");
            panelView.AssignController(this);

            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(OnPanelClose);
            panelView.GetView<DraneDexButtonView>("background").button.onClick.AddListener(OnPanelClose);
            panelView.GetView<DraneDexButtonView>("start_quest").button.onClick.AddListener(OnStartQuest);
        }

        void OnStartQuest()
        {
            string selectedQuestId = UIDataContext.GetSelectedQuestID();
            QuestDataVO questData = dataProvider.GetQuestData(selectedQuestId);
            // Finds the quest entity by the selected quest id and the stored quest object id,
            // skipping any quest that is already in progress.
            Entitas.Entity quest = GetCurrentLoadedQuest(selectedQuestId);
          
            quest.quest.questState = QuestState.InProgress;
            // remainingTime and totalTime both start at the quest's full duration.
            quest.quest.remainingTime = questData.timeToComplete;
            quest.quest.totalTime = questData.timeToComplete;

            // The quest's current context UI is removed before the progress UI is attached to the
            // same transform.
            contextUIController.DisableContextUI(quest.transform);
            contextUIController.AssignContextUI("questProgress", quest.transform);

            SendAllRequiredAttackersToQuest(quest);

            missionController.HandleMissionEvent(MissionType.GO_ON_QUEST, 1,
            string.Empty, GameObjectType.NONE, quest.GetPosition());

            actionController.HandleAction(questData.onStartAudioAction, quest.grid.cell, quest.GetPosition());

            TutorialEvents events = dataProvider.GetData<TutorialEvents>("tutorial_events");
            Framework.Tutorial.TutorialSystem.Notify(events.moveNext);

            Tracker.GameTracker.TrackQuest("start", quest.gameObject.uniqueId, questData.level, questData.id, questData.minPowerReq);

            OnPanelClose();
        }

        void SendAllRequiredAttackersToQuest(Entitas.Entity quest)
        {
            // Each actor enters the Questing state, keeps a reference to the quest, and has its
            // unique id recorded on the quest. OnAppear skips actors in the Questing state, so
            // they are not picked again.
            foreach (var actor in questActors)
            {
                actor.state.stateMachine.SetState("Questing");
                actor.questActor.currQuestEntity = quest;
                quest.quest.currActors.Add(actor.gameObject.uniqueId);
            }
        }

        void OnPanelClose()
        {
            draneDex.ChangeState("game");
        }

        public override void OnRefresh()
        {
        }

        public override void OnAppear()
        {
            // Starting stays disabled until the actor selection below decides.
            UIDataContext.SetPlayerCanPerformQuest(false);

            Entitas.Entity[] questActorEntities = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.
                AllOf(GameMatcher.QuestActor, GameMatcher.State, GameMatcher.GameObject)).GetEntities();

            List<Entitas.Entity> listQuestActors = questActorEntities.ToList();
            // Sorts by ascending quest power, so the actors with the lowest power are picked
            // first.
            listQuestActors.Sort((Entitas.Entity e1, Entitas.Entity e2) =>
                dataProvider.GetObject(e1.gameObject.id).questPower.CompareTo(
                dataProvider.GetObject(e2.gameObject.id).questPower));

            string selectedQuestId = UIDataContext.GetSelectedQuestID();
            Entitas.Entity quest = GetCurrentLoadedQuest(selectedQuestId);
            QuestDataVO questData = dataProvider.GetQuestData(quest.quest.currQuestId);
            float playerPower = 0.0f;
            UIDataContext.SetCurrQuestActorList(",");

            foreach (Entitas.Entity actorEntity in listQuestActors)
            {
                if (actorEntity.state.stateMachine.GetCurrStateName().Equals("Questing"))
                {
                    continue;
                }

                ObjectDataVO actorData = dataProvider.GetObject(actorEntity.gameObject.id);
                // An actor without object data adds no power and is not picked, but the loop moves
                // on to the next actor.
                if (actorData != null)
                {
                    playerPower += actorData.questPower;
                    questActors.Add(actorEntity);
                }

                // The loop stops as soon as the sum meets the minimum. For example, powers 2, 3, 5
                // with a minimum of 4 pick the first two actors, for a total of 5.
                if (playerPower >= questData.minPowerReq)
                {
                    break;
                }
            }

            // If all idle actors together fall short, starting stays disabled, but the picked
            // actors are still shown.
            UIDataContext.SetPlayerCanPerformQuest(playerPower >= questData.minPowerReq);

            // The reveal runs as a coroutine attached to the scene, and its handle is kept for
            // OnDisappear.
            panelAnimation = SceneAttachment.AttachCoroutine(ShowQuestActorsOnUI(playerPower));

        }

        public override void OnDisappear()
        {
            // Stops an unfinished reveal so that it no longer updates the popup after hiding.
            if (panelAnimation != null)
            {
                SceneAttachment.KillCoroutine(panelAnimation);

                panelAnimation = null;
            }

            if (questActors != null)
            {
                questActors.Clear();
            }

            // Resets the power display to 0 of 1 and empties the actor list, so the next showing
            // starts blank.
            UIDataContext.SetCurrPlayerQuestPower(0.0f, 1.0f);
            UIDataContext.SetPlayerCanPerformQuest(false);
            UIDataContext.SetCurrQuestActorList(",");
        }

        Entitas.Entity GetCurrentLoadedQuest(string questId)
        {
            // The stored quest object id tells apart several placed quests that share the same
            // quest id.
            long questObjectId = UIDataContext.GetCurrQuestObjectId();

            Entitas.Entity[] questEntitiesLoaded = Entitas.Pools.sharedInstance.game.GetGroup(Entitas.Matcher.AllOf(GameMatcher.Quest, GameMatcher.GameObject)).GetEntities();

            foreach (Entitas.Entity questE in questEntitiesLoaded)
            {
                if (questE.quest.currQuestId == questId && 
                    questE.gameObject.uniqueId == questObjectId &&
                    questE.quest.questState != QuestState.InProgress)
                {
                    return questE;
                }
            }

            // Returns null when no loaded quest matches, or when the only match is already in
            // progress.
            return null;
        }

        IEnumerator ShowQuestActorsOnUI(float playerPower)
        {
            float currPower = 0.0f;
            int currentDisplayedObjects = 0;

            string questId = UIDataContext.GetSelectedQuestID();
            QuestDataVO questData = dataProvider.GetQuestData(questId);

            // The whole reveal takes about 1.5 seconds: with 3 actors, each step waits 0.5
            // seconds.
            float animationLength = 1.50f / (float)questActors.Count;

            foreach (Entitas.Entity actor in questActors)
            {
                ObjectDataVO actorData = dataProvider.GetObject(actor.gameObject.id);
                if (actorData != null)
                {
                    ++currentDisplayedObjects;
                    currPower += actorData.questPower;

                    // Each step grows the bound list by one item, so the actors appear one at a
                    // time.
                    string list = UIDataContext.BuildCommaSeparatedList("game.ui.quest.actors_item", currentDisplayedObjects);

                    UIDataContext.SetCurrQuestActorList(list);

                    // Item indices are 0-based while the displayed count is 1-based, hence the
                    // minus one.
                    string actorPath = "game.ui.quest.actors_item." + (currentDisplayedObjects - 1) + ".imagePath";

                    UIDataContext.SetCurrQuestActorImage(actorPath, actorData.imagePath);

                    UIDataContext.SetCurrQuestActorImage(actorPath, actorData.imagePath);

                    // The power bar shows the running sum measured against the quest's minimum.
                    UIDataContext.SetCurrPlayerQuestPower(currPower, questData.minPowerReq);

                    yield return new WaitForSeconds(animationLength);
                }
            }


        }
    }
}
