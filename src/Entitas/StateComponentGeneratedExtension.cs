/*
 * Lets an Entity carry a StateMachine through the State component, with a getter, a presence check
 * and add, replace and remove wrappers that return the entity.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.StateComponent state { get { return (BrataRen.MergeKingdom.Components.StateComponent)GetComponent(GameComponentIds.State); } }

        public bool hasState { get { return HasComponent(GameComponentIds.State); } }

        public Entity AddState(BrataRen.MergeKingdom.States.StateMachine newStateMachine) {
            var component = new BrataRen.MergeKingdom.Components.StateComponent();
            component.stateMachine = newStateMachine;
            return AddComponent(GameComponentIds.State, component);
        }

        /// <summary>
        /// Wraps the given machine in a new component. The machine is the same object that was
        /// passed in, so the caller and the entity share it.
        /// </summary>
        public Entity ReplaceState(BrataRen.MergeKingdom.States.StateMachine newStateMachine) {
            var component = new BrataRen.MergeKingdom.Components.StateComponent();
            component.stateMachine = newStateMachine;
            return ReplaceComponent(GameComponentIds.State, component);
        }

        public Entity RemoveState() {
            return RemoveComponent(GameComponentIds.State);
        }
    }
}
