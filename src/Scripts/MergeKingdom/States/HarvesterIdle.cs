/*
 * Keeps a harvester parked at its hut and decides when it goes out again. On entry it caches the
 * hut and the configured offset and points the tween at that spot. Each frame it lowers idleTime,
 * and it sends the harvester back through HarvesterMoveToHut whenever the tween target has been
 * moved off the hut spot. Once idleTime is below zero, the harvester is autonomous or holds a
 * valid target, and the world has free space, it resets idleTime, picks the highest-level
 * harvestable if needed and switches to HarvesterOrder. Exit hides the context UI on the harvester
 * and on its hut.
 */
using UnityEngine;

namespace BrataRen.MergeKingdom.States {
    public class HarvesterIdle : State {

        private Entitas.Entity hut;
        private Vector3 hutOffset;
        private BrataRen.MergeKingdom.Data.PlayerData playerData;

        public HarvesterIdle() : base() { }

        public override void OnEnter() {
            // hut and hutOffset are cached for use by OnUpdate every frame and by
            // DisableContextsUI on exit.
            hut = harvestController.GetHut(owner);
            hutOffset = dataProvider.GetGameConfig().harvesterOffsetFromHome.ToVector3();
            owner.tween.targetPosition = hut.GetPosition() + hutOffset;
			if (playerData == null) {
				playerData = dataProvider.GetData<BrataRen.MergeKingdom.Data.PlayerData>("playerData");
			}
        }

        public override void OnUpdate() {
            // All three conditions must hold at once; while any one fails, the else branch keeps
            // lowering idleTime further below zero.
            if (owner.harvester.idleTime < 0.0f &&
                (harvestController.autonomousHarvesters.Contains(owner) || harvestController.IsTargetValid(owner.harvester.target)) &&
                worldController.IsThereFreeSpace()) {
                Data.ObjectDataVO harvesterData = dataProvider.GetObject(owner.gameObject.id);
                // idleTime is reset before a target is searched for, so when no harvestable exists
                // the harvester waits a whole idleTime again before the next attempt.
                owner.harvester.idleTime = harvesterData.idleTime;

                if (!harvestController.IsTargetValid(owner.harvester.target)) {
                    owner.harvester.target = worldController.GetHighestLevelHarvestable();
                    if (owner.harvester.target == null) return;
					// Assign registers this harvester on the chosen harvestable, and
					// HarvesterOrder and HarvesterHarvest later undo it with Remove.
					owner.harvester.target.harvestable.Assign(owner);
				}

                controller.SetState("HarvesterOrder");
            } else {
                owner.harvester.idleTime -= Time.deltaTime;

                Vector3 hutPos = hut.GetPosition() + hutOffset;
                // OnEnter points the tween at the hut spot, so a mismatch means the tween target
                // was changed after entry, for instance by HarvesterDragged; in that case the
                // harvester is walked back. A match only stops the tween.
                bool isTweenToHut = (owner.tween.targetPosition - hutPos).sqrMagnitude > Mathf.Epsilon;
                bool isAtHut = (owner.tween.targetPosition - hutPos).sqrMagnitude < Mathf.Epsilon;
                if (isTweenToHut) {
                    controller.SetState("HarvesterMoveToHut");
                } else if (isAtHut) {
                    owner.StopTween();
                }

            }
        }

		public override void OnExit() {
            DisableContextsUI();
        }

        private void CheckReadyContextUI() {
            if (playerData.harvesterCurrentActions > 0) harvestController.ShowHarvesterContextUI(owner.transform, "ready");
            else DisableContextsUI();
        }

        private void DisableContextsUI() {
            contextUIController.DisableContextUI(owner.transform);
            contextUIController.DisableContextUI(hut.transform);
        }
	}
}
