/*
 * Brings saved timers up to date once at startup by applying the seconds that passed since the
 * last save, then stores the current time as the new save time. Countdown values on entities and
 * on saved player records are reduced by the elapsed time, while regeneration counters are
 * increased by it. Hero quests and crafting jobs instead share the elapsed time as a queue: each
 * takes off what it still needed before the next one gets the rest. Timed actions on grid entities
 * are advanced only by the part of the elapsed time left after their whole loops.
 */
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Data;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers {

    // Updates the startup values in the instatiated Game
    public class GameBackgroundController : IInitializeSystem
    {

        private DataProvider dataProvider;

        #region IInitializeSystem implementation

        public void Initialize()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            UpdateGame();
        }

        #endregion

        public void UpdateGame()
        {
            // Every updater receives this one value, and the save time is stored only after all of
            // them ran, so the next start measures from this point.
            float elapsedSeconds = dataProvider.GetElapseSecondsFromLastSave();

            Debug.Log("[GameBackgroundController] elapse time: " + elapsedSeconds + " sec");

            UpdateTimeActionComponents(elapsedSeconds);
            UpdateHarvesterActions(elapsedSeconds);
            UpdateQuestRemainingTime(elapsedSeconds);
            UpdateMissionCooldowns(elapsedSeconds);  
            UpdateRecipeCooldownTime(elapsedSeconds);
            UpdateStarterPackTime(elapsedSeconds);
            UpdateTokenRegenTime(elapsedSeconds);
            UpdateFeatherRegenTime(elapsedSeconds);
            UpdateCraftingItems(elapsedSeconds);
            UpdateTimedShopBackground(elapsedSeconds);
            UpdateHeroQuestsInBackground(elapsedSeconds);
            UpdateDungeonCampaignTime(elapsedSeconds);

            // Update LastSave
            dataProvider.SaveGameTime();
        }

        private void UpdateDungeonCampaignTime(float elapsedTime)
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData", null);
            // The refresh time is not clamped and goes below zero when more time passed than was
            // left.
            playerData.playerDungeonCampaignData.dungeonCampaignRefreshRemaining -= elapsedTime;
        }

        private void UpdateHeroQuestsInBackground(float elapsedTime)
        {
            List<PlayerHeroQuestObject> allQuestObjects = dataProvider.GetAllSavedHeroQuestData();
            // The loop stops once the elapsed budget is used up. Worked example: 100 seconds and
            // two in-progress quests with 30 and 50 left end at -70 and -20, leaving 20 seconds;
            // if the first had 150 left it would end at 50 and the budget would turn to -50, so
            // later quests get nothing.
            for (int i = 0; i < allQuestObjects.Count && elapsedTime > 0; i++)
            {
                PlayerHeroQuestObject allQuestObject = allQuestObjects[i];
                if (allQuestObject.questState == "in_progress" && allQuestObject.remainingTime > 0)
                {
                    var timeRemaining = allQuestObject.remainingTime;
                    allQuestObject.remainingTime -= elapsedTime;
                    elapsedTime -= (float)timeRemaining;
                }
            }
        }

        private void UpdateTimedShopBackground(float elapsedTime)
        {
            var tiomedShopRemainingTime = dataProvider.GetTimedShopItemsRemainingTime();
            tiomedShopRemainingTime -= elapsedTime;
            dataProvider.SetTimedShopItemsRemainingTime(tiomedShopRemainingTime);
        }

        private void UpdateCraftingItems(float elapsedTime)
        {
            // Uses the same queue as hero quests, but every record with time left takes part,
            // whatever its state.
            List<PlayerCraftingObject> allCraftedObjects = dataProvider.GetAllSavedCraftingData();
            for (int i = 0; i < allCraftedObjects.Count && elapsedTime > 0; i++)
            {
                PlayerCraftingObject playerCraftingObject = allCraftedObjects[i];
                if (playerCraftingObject.remainingTime > 0)
                {
                    var timeRemaining = playerCraftingObject.remainingTime;
                    playerCraftingObject.remainingTime -= elapsedTime;
                    elapsedTime -= (float)timeRemaining;
                }
            }
        }

        void UpdateMissionCooldowns(float elapseTime)
        {
            var missionEntities = Pools.sharedInstance.game.GetEntities(GameMatcher.Mission);

            foreach (Entity entity in missionEntities)
            {
                // Only missions in the Cooldown state count down; all others keep their cooldown.
                if (entity.mission.currentState.Equals(MissionState.Cooldown))
                {
                    entity.mission.cooldownTime -= elapseTime;
                }
            } 
        }

        void UpdateTimeActionComponents(float elapseTime)
        {
            var entityGroups = Pools.sharedInstance.game.GetEntities(Matcher.AllOf(GameMatcher.TimedAction, GameMatcher.GameObject));
            foreach (Entity entity in entityGroups)
            {
                // Calculate how many times the action will loop given save time and units of time by action
                var loops = (int)(elapseTime / entity.timedAction.initTime);
                // Worked example: 250 seconds with an initTime of 60 give 4 whole loops and a
                // remainder of 10 seconds, so targetTime drops by 10 and loops becomes 4; the
                // remainder is clamped to 0..initTime.
                loops = Mathf.Clamp(loops, 0, int.MaxValue);

                var applyTime = elapseTime - loops * entity.timedAction.initTime;
                applyTime = Mathf.Clamp(applyTime, 0f, entity.timedAction.initTime);

                // An entity on a grid cell advances only while enabled and on a cell that is
                // neither dead nor locked; an entity without a grid cell advances whenever its
                // action is enabled.
                if (entity.hasGrid && entity.grid.cell != null)
                {
                    // Running timed actions have cumulative time
                    if (!entity.grid.cell.IsDead() && !entity.grid.cell.IsLocked && entity.timedAction.enabled)
                    {
                        entity.timedAction.targetTime -= applyTime;
                        entity.timedAction.loops = loops;
                    }                    
                } 
                else if (entity.timedAction.enabled)
                {
                    // Cemetery Hero
                    entity.timedAction.targetTime -= applyTime;
                    entity.timedAction.loops = loops;
                }

                // Objects with Object Container must be disabled if their containers are full
                if (entity.hasObjectContainer)
                {
                    // This runs after the time update, so it affects later ticks: a full container
                    // turns the action off, and one with room turns it on even if it was off
                    // before.
                    entity.timedAction.enabled = !entity.objectContainer.IsFull();
                }
            }
        }

        void UpdateHarvesterActions(float elapseTime)
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData", null);
            // Harvester regeneration time only grows here, with no upper limit.
            playerData.harvesterCurrentActionRegenTime += elapseTime;
        }

        void UpdateQuestRemainingTime(float elapseTime) 
        {
            var entityGroups = Pools.sharedInstance.game.GetGroup(Matcher.AllOf(GameMatcher.Quest, GameMatcher.GameObject)).GetEntities();
            foreach (Entity entity in entityGroups) {
                if (entity.quest.questState.Equals(QuestState.InProgress)) {
                    entity.quest.remainingTime -= elapseTime;
                }
            }
        }

        void UpdateRecipeCooldownTime(float elapseTime)
        {
            var recipeEntities = Pools.sharedInstance.game.GetEntities(GameMatcher.Recipe);
            foreach (Entity entity in recipeEntities) {
                if (entity.recipe.currentState.Equals(RecipeState.COOLDOWN)) {
                    entity.recipe.cooldown -= elapseTime;
                }
            }
        }

        void UpdateStarterPackTime(float elapseTime)
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData", null);
            // The starter pack timer runs only once the pack has been shown.
            if (playerData.hasShownStarterPack) {
                playerData.starterPackRemainingTime -= elapseTime;     
            }
        }

        void UpdateTokenRegenTime(float elapseTime)
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData", null);

            // Tokens regenerate only while below the configured maximum; the feather timer below
            // has no such cap.
            if (playerData.currentTokens < dataProvider.GetGameConfig().maxTokens) {
                playerData.currentTokenRegenTime += elapseTime;
            }
        }

        void UpdateFeatherRegenTime(float elapseTime)
        {
            PlayerData playerData = dataProvider.GetData<PlayerData>("playerData", null);
            playerData.currentFeatherRegenTime += elapseTime;
        }
    }
}
