/*
 * Adds helpers to the Entitas Entity over its view, grid, position, tween and pathFinder
 * components. The position component wins over the view transform, and SetPosition writes both so
 * they stay in step. TweenToTarget sets pathFinder.targetPos, flattens z and starts a linear tween
 * marked dirty. HasReachedDestination stays false while that flag is set, then compares only x and
 * y. StopTween clears the flags.
 */
using UnityEngine;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;

namespace Entitas {

    public partial class Entity {

        public GameObject viewObject { get { return hasView ? view.view : null; } }

        public Transform transform { get { return viewObject != null ? viewObject.transform : null; } }

        public Cell cell { get { return hasGrid ? grid.cell : null; } }

        /// <summary>
        /// row and col throw NullReferenceException when the entity has no grid component, since
        /// cell is then null.
        /// </summary>
        public int row { get { return cell.row; } }

        public int col { get { return cell.column; } }

        public Vector3 GetPosition() {
            if (hasPosition) {
                return position.position;
            }
            // Without a position component or view, the origin is returned.
            return transform != null ? transform.position : Vector3.zero;
        }

        public void SetPosition(Vector3 pos) {
            ReplacePosition(pos);
            if (transform != null) {
                transform.position = pos;
            }
        }

        public void FlatZCoordinate() {
            Vector3 pos = GetPosition();
            pos.z = 0f;
            SetPosition(pos);
        }

        public void MoveToPosition(Vector3 pos, float duration, Easing.Functions easeType, System.Action onComplete = null) {
            // The tween starts from the visible transform when there is one, which can differ from
            // the position component.
            Vector3 start = transform != null ? transform.position : GetPosition();
            tween.TweenToPosition(start, pos, duration, easeType, onComplete);
            isDirtyTween = true;
        }

        public void TweenToTarget(WorldController worldController, Vector3 offset) {
            Vector3 target = worldController.GetWorldPosOfCell(pathFinder.targetCell) + offset;
            pathFinder.targetPos = target;
            FlatZCoordinate();
            // Speed comes from knight, then harvester, then falls back to 1.
            float speed = hasKnight ? knight.moveSpeed : hasHarvester ? harvester.moveSpeed : 1f;
            // Example: 6 units at speed 2 gives 3 seconds; zero or negative speed gives an
            // instant, zero-length tween.
            float duration = speed > 0f ? Vector3.Distance(GetPosition(), target) / speed : 0f;
            MoveToPosition(target, duration, Easing.Functions.Linear);
        }

        public bool HasReachedDestination() {
            if (isDirtyTween) {
                return false;
            }
            // Epsilon makes this nearly an exact match on x and y; z is ignored.
            Vector3 delta = pathFinder.targetPos - GetPosition();
            delta.z = 0f;
            return delta.sqrMagnitude <= Mathf.Epsilon;
        }

        public bool HasReachedDestination(Vector3 offset) {
            // This overload rebuilds the target from targetCell through IsoTransform instead of
            // targetPos, and doesn't look at isDirtyTween.
            if (pathFinder.targetCell == null) {
                return false;
            }
            IsoTransform isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
            Vector3 delta = (Vector3)isoTransform.CartToIsoCenter(pathFinder.targetCell.row, pathFinder.targetCell.column) + offset - GetPosition();
            delta.z = 0f;
            return delta.sqrMagnitude <= Mathf.Epsilon;
        }

        public void UpdateOrientation() {
            if (transform == null) {
                return;
            }
            // Equal x counts as not right, so the entity turns to face left.
            bool shouldFaceRight = pathFinder.targetPos.x - GetPosition().x > 0f;
            Vector3 scale = transform.localScale;
            // Only the sign of x scale changes; its size is kept.
            scale.x = Mathf.Abs(scale.x) * (shouldFaceRight ? 1 : -1);
            transform.localScale = scale;
        }

        public void StopTween() {
            if (hasTween) {
                tween.isDirty = false;
            }
            isDirtyTween = false;
        }
    }
}
