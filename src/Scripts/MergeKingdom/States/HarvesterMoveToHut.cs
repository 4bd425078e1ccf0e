/*
 * Walks the harvester back to its spot beside its hut, which is the hut position plus the
 * configured offset. The spot is recomputed every frame, and the tween is restarted whenever the
 * tween target no longer matches it, for example after the hut has moved. The harvester switches
 * to HarvesterIdle once it is within epsilon of that spot.
 */
using UnityEngine;

namespace BrataRen.MergeKingdom.States {
    public class HarvesterMoveToHut : State {

        private Entitas.Entity hut;
        private Vector3 hutOffset;

        public HarvesterMoveToHut() : base() { }

        public override void OnEnter() {
            hut = harvestController.GetHut(owner);
            hutOffset = dataProvider.GetGameConfig().harvesterOffsetFromHome.ToVector3();
            owner.tween.targetPosition = hut.GetPosition() + hutOffset;
            harvestController.TweenHarvesterToHut(owner);
        }

        public override void OnUpdate() {
            Vector3 hutPosition = hut.GetPosition() + hutOffset;
            if ((owner.tween.targetPosition - hutPosition).sqrMagnitude > Mathf.Epsilon) {
                harvestController.TweenHarvesterToHut(owner);
            } else {
                // Arrival is judged by the harvester's actual position rather than its tween
                // target, so idling starts only after the movement has finished.
                if ((owner.GetPosition() - hutPosition).sqrMagnitude < Mathf.Epsilon) {
					controller.SetState("HarvesterIdle");
                }
            }
        }

        public override void OnExit() {
            contextUIController.DisableContextUI(owner.transform);
            contextUIController.DisableContextUI(hut.transform);
        }

    }
}
