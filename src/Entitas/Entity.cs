using UnityEngine;
using BrataRen.MergeKingdom.Controllers.Grid;

namespace Entitas {

    public partial class Entity {

        public GameObject viewObject { get { return hasView ? view.view : null; } }

        public Transform transform { get { return viewObject != null ? viewObject.transform : null; } }

        public Cell cell { get { return hasGrid ? grid.cell : null; } }

        public int row { get { return cell.row; } }

        public int col { get { return cell.column; } }

        public Vector3 GetPosition() {
            if (hasPosition) {
                return position.position;
            }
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

        public void MoveToPosition(Vector3 pos, float duration, Easing.Functions easeType) {
            Vector3 start = transform != null ? transform.position : GetPosition();
            tween.TweenToPosition(start, pos, duration, easeType, null);
            isDirtyTween = true;
        }

        public void StopTween() {
            if (hasTween) {
                tween.isDirty = false;
            }
            isDirtyTween = false;
        }
    }
}
