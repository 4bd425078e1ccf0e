/*
 * Adds accessors to Entity for the tap sequence action component, which pairs an array of actions
 * with an index. Add and replace each build a new component and return the entity.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.TapSequenceActionComponent tapSequenceAction { get { return (BrataRen.MergeKingdom.Components.TapSequenceActionComponent)GetComponent(GameComponentIds.TapSequenceAction); } }

        public bool hasTapSequenceAction { get { return HasComponent(GameComponentIds.TapSequenceAction); } }

        /// <summary>
        /// The array is stored by reference, and the index is taken as given with no check that it
        /// lies within the array's bounds.
        /// </summary>
        public Entity AddTapSequenceAction(string[] newActions, int newIndex) {
            var component = new BrataRen.MergeKingdom.Components.TapSequenceActionComponent();
            component.actions = newActions;
            component.index = newIndex;
            return AddComponent(GameComponentIds.TapSequenceAction, component);
        }

        public Entity ReplaceTapSequenceAction(string[] newActions, int newIndex) {
            var component = new BrataRen.MergeKingdom.Components.TapSequenceActionComponent();
            component.actions = newActions;
            component.index = newIndex;
            return ReplaceComponent(GameComponentIds.TapSequenceAction, component);
        }

        public Entity RemoveTapSequenceAction() {
            return RemoveComponent(GameComponentIds.TapSequenceAction);
        }
    }
}
