/*
 * Sends a harvester from its hut to its assigned target. On entry it starts a tween toward the
 * target and shows the "harvest" prompt over it. Each frame it cancels back to the hut if the
 * target has become invalid, and re-tweens if the target has moved away from the tween target.
 * When the harvester is within harvestDistance, PrepareHarvestAction stops it, hides the prompt,
 * starts the harvest animation and seeds the countdown, and control passes to HarvesterHarvest.
 * Exit hides context UI on the target, the harvester and the hut, each only where a view still
 * exists.
 */
using System.Collections.Generic;
using UnityEngine;
using BrataRen.MergeKingdom.Components;

namespace BrataRen.MergeKingdom.States {

    public class HarvesterOrder : State {

        /// <summary>
        /// The hut is cached on entry so OnExit can hide the hut's context UI.
        /// </summary>
        private Entitas.Entity hut;

        public HarvesterOrder() : base() { }

        public override void OnEnter() {
            hut = harvestController.GetHut(owner);
			
            harvestController.TweenHarvesterToTarget(owner);
            harvestController.ShowHarvesterContextUI(owner.harvester.target.transform, "harvest");
        }

        public override void OnUpdate() {

			bool harvestableInvalid = !harvestController.IsTargetValid(owner.harvester.target);
            if (harvestableInvalid) {

                if (owner.harvester.target != null && owner.harvester.target.hasHarvestable) {
                    owner.harvester.target.harvestable.Remove(owner);
                    objectFactory.ShowFloatingTextInWorld("Cancel", owner.harvester.target.GetPosition(), 2f, Color.white, 65f, 100f, LeanTweenType.linear, "floatingText");
                }

                controller.SetState("HarvesterMoveToHut");
				// The target is cleared only after SetState, so the OnExit that SetState triggers
				// still finds the target and hides its prompt.
				owner.harvester.target = null;
                return;
            }

			// When the target no longer sits at the tween target, a fresh tween toward it is
			// started and arrival is not checked until the next frame.
			bool isTweenToTarget = (owner.tween.targetPosition - owner.harvester.target.GetPosition()).sqrMagnitude > Mathf.Epsilon;
            if (harvestController.IsTargetValid(owner.harvester.target) && isTweenToTarget) {
                harvestController.TweenHarvesterToTarget(owner);
                return;
            }

            // Arrival uses the real distance from the harvester's current position, not a squared
            // one, so harvesting can begin before the tween has finished.
            bool isAtHarvestable = Vector3.Distance(owner.GetPosition(), owner.harvester.target.GetPosition()) < dataProvider.GetGameConfig().harvestDistance;
            if (isAtHarvestable) {
                PrepareHarvestAction(owner.harvester.target);
                controller.SetState("HarvesterHarvest");
            }
        }

        public override void OnExit() {
            if (owner != null && owner.hasHarvester && owner.harvester.target != null && owner.harvester.target.hasView) {
                contextUIController.DisableContextUI(owner.harvester.target.transform);
            }

            if (owner != null && owner.hasView) {
                contextUIController.DisableContextUI(owner.transform);
            }

            if (hut != null && hut.hasView) {
                contextUIController.DisableContextUI(hut.transform);
            }
        }

        public override bool IsAvailableForSelection() {
            return false;
        }

        /// <summary>
        /// The countdown is harvestTime divided by harvestSpeed, for example 6 / 2 = 3 seconds, and
        /// HarvesterHarvest then counts it down. The duration comes from the harvestable passed in,
        /// while the prompt is hidden on owner.harvester.target; the caller passes that same
        /// entity.
        /// </summary>
        public void PrepareHarvestAction(Entitas.Entity harvestable) {
            owner.StopTween();

            contextUIController.DisableContextUI(owner.harvester.target.transform);
            harvestController.Animate(owner, "harvest", true);
            owner.harvester.harvestRemainingTime = harvestable.harvestable.harvestTime / owner.harvester.harvestSpeed;
        }
    }
}
