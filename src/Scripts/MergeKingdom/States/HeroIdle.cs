/*
 * Keeps a hero at rest beside its hut and checks its position every 0.3 seconds of TimeController
 * time instead of every frame. On entry it stops movement, clears the path target, makes the view
 * visible again and loads the knight offset. When a check finds the hero away from the hut plus
 * that offset, it sets the hut's cell as the path target and switches to HeroWander; otherwise it
 * stops any tween.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Components;

namespace BrataRen.MergeKingdom.States {
    public class HeroIdle : State {

        private float nextWanderTime;
        private Vector3 hutOffset;

        public HeroIdle() : base() { }

        private float nextUpdateTime;
        private float updatePeriod = 0.3f;

        public override void OnEnter() {
            owner.StopTween();
            nextUpdateTime = Controllers.TimeController.time + updatePeriod;
            owner.pathFinder.targetCell = null;
            owner.viewObject.SetActive(true);
            hutOffset = dataProvider.GetGameConfig().knightOffsetFromHome.ToVector3();
        }

        public override void OnUpdate() {
            if (Controllers.TimeController.time >= nextUpdateTime) {
                Entitas.Entity hutEntity = worldController.GetHutEntityByUniqueId(owner.knight.hutUniqueId);
                // A missing hut returns before nextUpdateTime is moved forward, so the lookup is
                // retried every frame until the hut is found.
                if (hutEntity == null) return;

                float distance = (hutEntity.GetPosition() + hutOffset - owner.GetPosition()).sqrMagnitude;
                if (distance >= Mathf.Epsilon) {
                    owner.pathFinder.targetCell = worldController.GetCell(hutEntity.GetPosition());
                    controller.SetState("HeroWander");
                }
                else {
                    owner.StopTween();
                }
                nextUpdateTime = Controllers.TimeController.time + updatePeriod;
            }
        }

        public override void OnExit() {

        }

        private void FindRandomNearbyTile() {
        }

        private void FindNearestDungeonTile() {
            
        }
    }
}
