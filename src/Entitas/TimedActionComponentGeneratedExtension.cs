/*
 * Gives Entity typed access to the timed action component, which holds an enabled flag, target and
 * initial times and a loop count. Add and replace construct a fresh component, and remove clears
 * it.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.TimedActionComponent timedAction { get { return (BrataRen.MergeKingdom.Components.TimedActionComponent)GetComponent(GameComponentIds.TimedAction); } }

        public bool hasTimedAction { get { return HasComponent(GameComponentIds.TimedAction); } }

        public Entity AddTimedAction(bool newEnabled, float newTargetTime, float newInitTime, int newLoops) {
            var component = new BrataRen.MergeKingdom.Components.TimedActionComponent();
            component.enabled = newEnabled;
            component.targetTime = newTargetTime;
            component.initTime = newInitTime;
            component.loops = newLoops;
            return AddComponent(GameComponentIds.TimedAction, component);
        }

        /// <summary>
        /// Pass every value again, including ones meant to stay the same, because the replacement
        /// is built from scratch and nothing carries over from the old component.
        /// </summary>
        public Entity ReplaceTimedAction(bool newEnabled, float newTargetTime, float newInitTime, int newLoops) {
            var component = new BrataRen.MergeKingdom.Components.TimedActionComponent();
            component.enabled = newEnabled;
            component.targetTime = newTargetTime;
            component.initTime = newInitTime;
            component.loops = newLoops;
            return ReplaceComponent(GameComponentIds.TimedAction, component);
        }

        public Entity RemoveTimedAction() {
            return RemoveComponent(GameComponentIds.TimedAction);
        }
    }
}
