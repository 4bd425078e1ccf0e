/*
 * Adds typed tween accessors to Entity under GameComponentIds.Tween. The component holds start and
 * target positions, an easing function, a dirty flag, elapsed and total duration, and add and
 * replace construct it from those six values.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.TweenComponent tween { get { return (BrataRen.MergeKingdom.Components.TweenComponent)GetComponent(GameComponentIds.Tween); } }

        public bool hasTween { get { return HasComponent(GameComponentIds.Tween); } }

        /// <summary>
        /// currDuration is stored as given. Vector3 values are structs, so the component gets its
        /// own copies of the positions.
        /// </summary>
        public Entity AddTween(UnityEngine.Vector3 newStartPosition, UnityEngine.Vector3 newTargetPosition, Easing.Functions newEaseType, bool newIsDirty, float newCurrDuration, float newDuration) {
            var component = new BrataRen.MergeKingdom.Components.TweenComponent();
            component.startPosition = newStartPosition;
            component.targetPosition = newTargetPosition;
            component.easeType = newEaseType;
            component.isDirty = newIsDirty;
            component.currDuration = newCurrDuration;
            component.duration = newDuration;
            return AddComponent(GameComponentIds.Tween, component);
        }

        /// <summary>
        /// Every field comes from the arguments, so to keep the tween's current progress, pass its
        /// current currDuration back in.
        /// </summary>
        public Entity ReplaceTween(UnityEngine.Vector3 newStartPosition, UnityEngine.Vector3 newTargetPosition, Easing.Functions newEaseType, bool newIsDirty, float newCurrDuration, float newDuration) {
            var component = new BrataRen.MergeKingdom.Components.TweenComponent();
            component.startPosition = newStartPosition;
            component.targetPosition = newTargetPosition;
            component.easeType = newEaseType;
            component.isDirty = newIsDirty;
            component.currDuration = newCurrDuration;
            component.duration = newDuration;
            return ReplaceComponent(GameComponentIds.Tween, component);
        }

        public Entity RemoveTween() {
            return RemoveComponent(GameComponentIds.Tween);
        }
    }
}
