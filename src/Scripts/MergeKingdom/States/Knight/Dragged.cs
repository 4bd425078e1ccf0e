/*
 * While a knight is dragged, its tween is stopped and every frame it is turned to face its spot
 * beside the hut by flipping the sign of localScale.x.
 */
using UnityEngine;
using Entitas;
using BrataRen.MergeKingdom.Components;

namespace BrataRen.MergeKingdom.States.Knight {
    public class Dragged : State {

        private Vector3 hutOffset;
		private Vector3 lookPos;
        public Dragged() : base() { }

        public override void OnEnter() {
            owner.StopTween();
            hutOffset = dataProvider.GetGameConfig().knightOffsetFromHome.ToVector3();
        }

        public override void OnUpdate() {
            Entity hutEntity = worldController.GetGridEntityByUniqueIdFast(owner.knight.hutUniqueId);
            // Without a hut, the knight keeps its current facing for that frame.
            if (hutEntity == null) return;

			lookPos = hutEntity.GetPosition() + hutOffset;
			
            UpdateOrientation();
        }

		public override void OnExit() {
            
        }

		public void UpdateOrientation() {
            // A look point level with the knight faces left. For example, lookPos.x 3 and a knight
            // x of 3 give -|ls.x|. The size of the scale is kept and only its sign changes.
            bool shouldFaceRight = lookPos.x - owner.GetPosition().x > 0f;
            Vector3 ls = owner.transform.localScale;
            ls.x = Mathf.Abs(ls.x) * (shouldFaceRight ? 1 : -1);
            owner.transform.localScale = ls;
        }

    }
}
