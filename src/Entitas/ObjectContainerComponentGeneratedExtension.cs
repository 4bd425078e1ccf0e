/*
 * Gives Entity an ObjectContainerComponent holding a contained object's string id, a maximum size
 * and a current object count, under GameComponentIds.ObjectContainer. The getter, the presence
 * check and the add, replace and remove calls all use that id.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.ObjectContainerComponent objectContainer { get { return (BrataRen.MergeKingdom.Components.ObjectContainerComponent)GetComponent(GameComponentIds.ObjectContainer); } }

        public bool hasObjectContainer { get { return HasComponent(GameComponentIds.ObjectContainer); } }

        public Entity AddObjectContainer(string newContainedObjectId, int newMaxSize, int newCurrObjectCount) {
            var component = new BrataRen.MergeKingdom.Components.ObjectContainerComponent();
            component.containedObjectId = newContainedObjectId;
            component.maxSize = newMaxSize;
            component.currObjectCount = newCurrObjectCount;
            return AddComponent(GameComponentIds.ObjectContainer, component);
        }

        /// <summary>
        /// Both counts are stored exactly as passed, so stepping the count from 2 to 3 with a
        /// maximum of 5 means calling ReplaceObjectContainer(id, 5, 3) with the id and maximum
        /// taken from the current component.
        /// </summary>
        public Entity ReplaceObjectContainer(string newContainedObjectId, int newMaxSize, int newCurrObjectCount) {
            var component = new BrataRen.MergeKingdom.Components.ObjectContainerComponent();
            component.containedObjectId = newContainedObjectId;
            component.maxSize = newMaxSize;
            component.currObjectCount = newCurrObjectCount;
            return ReplaceComponent(GameComponentIds.ObjectContainer, component);
        }

        public Entity RemoveObjectContainer() {
            return RemoveComponent(GameComponentIds.ObjectContainer);
        }
    }
}
