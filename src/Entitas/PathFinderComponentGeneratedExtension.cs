/*
 * Gives Entity a PathFinderComponent holding a target grid Cell and a target Vector3 position,
 * under GameComponentIds.PathFinder, with a typed getter, a presence check and add, replace and
 * remove calls on that slot.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.PathFinderComponent pathFinder { get { return (BrataRen.MergeKingdom.Components.PathFinderComponent)GetComponent(GameComponentIds.PathFinder); } }

        public bool hasPathFinder { get { return HasComponent(GameComponentIds.PathFinder); } }

        public Entity AddPathFinder(BrataRen.MergeKingdom.Controllers.Grid.Cell newTargetCell, UnityEngine.Vector3 newTargetPos) {
            var component = new BrataRen.MergeKingdom.Components.PathFinderComponent();
            component.targetCell = newTargetCell;
            // Vector3 is a struct, so the position is copied into the component and later changes
            // to the caller's vector do not reach it.
            component.targetPos = newTargetPos;
            return AddComponent(GameComponentIds.PathFinder, component);
        }

        public Entity ReplacePathFinder(BrataRen.MergeKingdom.Controllers.Grid.Cell newTargetCell, UnityEngine.Vector3 newTargetPos) {
            var component = new BrataRen.MergeKingdom.Components.PathFinderComponent();
            component.targetCell = newTargetCell;
            component.targetPos = newTargetPos;
            return ReplaceComponent(GameComponentIds.PathFinder, component);
        }

        public Entity RemovePathFinder() {
            return RemoveComponent(GameComponentIds.PathFinder);
        }
    }
}
