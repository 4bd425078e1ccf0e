/*
 * Moves a hero back toward its hut. SetNewPath looks up the hut and switches to HeroIdle if the
 * hero already stands at the hut plus the configured offset. Otherwise it makes the hut's cell the
 * path target and starts a tween there with that offset. Each frame, OnUpdate stops the hero and
 * returns to HeroIdle once its destination is reached. It also calls SetNewPath again while no
 * target cell is set, which happens when the hut's position maps to no cell.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Controllers.Grid;
using Entitas;

namespace BrataRen.MergeKingdom.States {
    public class HeroWander : State {

        private IntVector2[] currPath;
        private int currCellIdx;
        private PathFinderComponent pathFinderComp;
        private Vector3 hutOffset;

        public HeroWander() : base(){}

        private float nextUpdateTime;
        private float updatePeriod = 1f;

        public override void OnEnter() {
            nextUpdateTime = Controllers.TimeController.time + updatePeriod;
            pathFinderComp = owner.pathFinder;
            pathFinderComp.targetPos = Vector3.zero;
            hutOffset = dataProvider.GetGameConfig().knightOffsetFromHome.ToVector3();

            SetNewPath(owner.HasReachedDestination(hutOffset) ? null : pathFinderComp.targetCell);
        }

        private void SetNewPath(Cell goTo) {
            Entity hutEntity = worldController.GetGridEntityByUniqueIdFast(owner.knight.hutUniqueId);
            if (hutEntity == null) return;

            float distance = (hutEntity.GetPosition() + hutOffset - owner.GetPosition()).sqrMagnitude;
            // This can run from inside OnEnter. The machine has already made this the current
            // state, so HeroWander's OnExit and HeroIdle's OnEnter run nested here before OnEnter
            // returns.
            if (distance <= Mathf.Epsilon) {
                controller.SetState("HeroIdle");
                return;
            }
            
            Cell hutCell = worldController.GetCell(hutEntity.GetPosition());
            if (hutCell != null) {
                owner.pathFinder.targetCell = hutCell;
                nextUpdateTime = Controllers.TimeController.time + updatePeriod;
                currCellIdx = 0;
                owner.TweenToTarget(worldController, hutOffset);
                owner.UpdateOrientation();
            } else {
                nextUpdateTime = Controllers.TimeController.time + updatePeriod;
                // With the target cell cleared, OnUpdate calls SetNewPath again on every frame
                // until the hut maps to a cell.
                owner.pathFinder.targetCell = null;
            }
        }

        public override void OnUpdate() {
            if (owner.HasReachedDestination()) {
                owner.StopTween();
                controller.SetState("HeroIdle");
                return;
            }

            if (owner.pathFinder.targetCell == null) SetNewPath(null);

        }

        public override void OnExit() { }
    }
}
