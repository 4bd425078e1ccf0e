/*
 * While a harvester is dragged, its running tween is stopped on entry, and every frame its tween
 * target follows its current position.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Components;

namespace BrataRen.MergeKingdom.States {
    public class HarvesterDragged : State {

        public HarvesterDragged() : base() { }

        public override void OnEnter() {
            harvestController.StopHarvesterTween(owner);
        }

        public override void OnUpdate() {
            // Keeping the target on the drag position means a following state that compares
            // tween.targetPosition with the hut spot, such as HarvesterIdle, sees the harvester as
            // away and moves it back.
            owner.tween.targetPosition = owner.GetPosition();
        }

        public override void OnExit() {

        }
    }
}
