/*
 * Runs the harvest countdown for a harvester already standing at its target. Each frame it first
 * checks that the target is still valid and close enough to the harvester's tween target. If not,
 * the harvester is sent home, and when the target still has a harvestable it is released there
 * with a Cancel text and a refund. Otherwise harvestRemainingTime is counted down and the progress
 * bar updated. Once the time drops below zero the harvest is executed and the harvester returns to
 * the hut. Exit hides the context UI on both entities and clears the target.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Data;
using BrataRen.Framework.Tutorial;

namespace BrataRen.MergeKingdom.States {
    public class HarvesterHarvest : State {

        private PlayerData playerData;

        public HarvesterHarvest() : base() { }

        public override void OnEnter() {
			// Tutorial listeners get the start-of-harvest event every time this state is entered.
			TutorialEvents tutorialEvents = dataProvider.GetData<TutorialEvents>("tutorial_events");
			TutorialSystem.Notify(tutorialEvents.startHarvest);
            if(playerData == null) playerData = dataProvider.GetData<PlayerData>("playerData");
        }

        public override void OnUpdate() {
            // Out of reach means the squared distance between the harvester's tween target and the
            // target's position is greater than harvestDistance plus Mathf.Epsilon.
            bool harvestableInvalid = !harvestController.IsTargetValid(owner.harvester.target) ||
                                      (owner.tween.targetPosition - owner.harvester.target.GetPosition()).sqrMagnitude > dataProvider.GetGameConfig().harvestDistance + Mathf.Epsilon;

            if (harvestableInvalid) {
                // The refund and the Cancel text happen only while the target still has a
                // harvestable component; a null or stripped target only sends the harvester home.
                if (owner.harvester.target != null && owner.harvester.target.hasHarvestable) {
                    owner.harvester.target.harvestable.Remove(owner);
                    objectFactory.ShowFloatingTextInWorld("Cancel", owner.GetPosition(), 2f, Color.white, 65f, 100f, LeanTweenType.linear, "floatingText");
					harvestController.RefundHarvestAction();
                }

                controller.SetState("HarvesterMoveToHut");
                return;
            }

            // The harvest fires on the first frame after the remaining time falls below zero, so
            // it can overrun the nominal duration by up to one frame.
            bool remainingTimeNegative = owner.harvester.harvestRemainingTime < 0f;
            if (!remainingTimeNegative) {
                owner.harvester.harvestRemainingTime -= Time.deltaTime;
				// The full duration, for example harvestTime 6 at harvestSpeed 2, is 3 seconds,
				// the same value HarvesterOrder.PrepareHarvestAction used to seed
				// harvestRemainingTime, so the bar is drawn from the remaining and total times.
				float targetTime = owner.harvester.target.harvestable.harvestTime / owner.harvester.harvestSpeed;
				harvestController.UpdateHarvesterBar(owner.transform, owner.harvester.harvestRemainingTime, targetTime);
            }
            else {
                harvestController.ExecuteHarvest(owner);
                controller.SetState("HarvesterMoveToHut");
            }
        }

        public override void OnExit() {
            if (owner.harvester.target != null) {
                contextUIController.DisableContextUI(owner.harvester.target.transform);
                if(owner.harvester.target.hasHarvestable) owner.harvester.target.harvestable.Remove(owner);
            }

            contextUIController.DisableContextUI(owner.transform);
            // Clearing the target here means HarvesterIdle has to pick a fresh target before it
            // orders the harvester out again.
            owner.harvester.target = null;
        }

        public override bool IsAvailableForSelection() {
            return false;
        }
    }
}
