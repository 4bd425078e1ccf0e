/*
 * Moves each dirty-tweened entity from its start position to its target position over the tween's
 * duration, then finalises it.
 */
using Entitas;
using BrataRen.MergeKingdom.Rendering;

namespace BrataRen.MergeKingdom.Controllers {
    public class TweenController : IInitializeSystem, IExecuteSystem {
        public void Initialize() {
        }

        public void Execute() {
            Entity[] entities = Pools.sharedInstance.game.GetGroup(Matcher.AllOf(GameMatcher.View, GameMatcher.Tween, GameMatcher.DirtyTween)).GetEntities();
            foreach(Entity entity in entities) {
                Interpolate(entity);
            }
        }

        private void Interpolate(Entity entity) {
            var component = entity.tween;

            component.currDuration += TimeController.deltaTime;
            // Progress is elapsed time over total time: 0.25 elapsed of a 0.5 duration gives 0.5,
            // which Easing turns into the fraction of the path covered.
            float normalizedTime = component.currDuration / component.duration;

            if(normalizedTime < 1) {
                entity.transform.position = component.startPosition + (component.targetPosition - component.startPosition) * Easing.Interpolate(normalizedTime, component.easeType);
            }
            else {
                if(entity.hasPosition) {
                    entity.SetPosition(component.targetPosition);
                }
                ObjectViewController objView = entity.viewObject.GetComponent<ObjectViewController>();
                if(objView != null) {
                    objView.SetDefaultSortingLayers();
                }
                entity.isDirtyTween = false;
                component.OnComplete();
            }
        }
    }
}
