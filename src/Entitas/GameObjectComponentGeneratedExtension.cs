/*
 * Gives Entity its GameObjectComponent, which records a string id, a long uniqueId, a level, a
 * GameObjectType and flags for merging, dragging and exclusion from saving, all under
 * GameComponentIds.GameObject. Add and Replace take all seven values in the same order and build a
 * new component each time. Updating one field, such as level, therefore means passing the other
 * six unchanged.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.GameObjectComponent gameObject { get { return (BrataRen.MergeKingdom.Components.GameObjectComponent)GetComponent(GameComponentIds.GameObject); } }

        public bool hasGameObject { get { return HasComponent(GameComponentIds.GameObject); } }

        public Entity AddGameObject(string newId, bool newIsMergeable, bool newCanDrag, long newUniqueId, int newLevel, BrataRen.MergeKingdom.Data.GameObjectType newType, bool newExcludeFromSave) {
            var component = new BrataRen.MergeKingdom.Components.GameObjectComponent();
            component.id = newId;
            component.isMergeable = newIsMergeable;
            component.canDrag = newCanDrag;
            component.uniqueId = newUniqueId;
            component.level = newLevel;
            component.type = newType;
            component.excludeFromSave = newExcludeFromSave;
            return AddComponent(GameComponentIds.GameObject, component);
        }

        /// <summary>
        /// newIsMergeable, newCanDrag and newExcludeFromSave are all bool, so swapping them still
        /// compiles; for example ReplaceGameObject(id, true, false, ...) makes the object mergeable
        /// but not draggable.
        /// </summary>
        public Entity ReplaceGameObject(string newId, bool newIsMergeable, bool newCanDrag, long newUniqueId, int newLevel, BrataRen.MergeKingdom.Data.GameObjectType newType, bool newExcludeFromSave) {
            var component = new BrataRen.MergeKingdom.Components.GameObjectComponent();
            component.id = newId;
            component.isMergeable = newIsMergeable;
            component.canDrag = newCanDrag;
            component.uniqueId = newUniqueId;
            component.level = newLevel;
            component.type = newType;
            component.excludeFromSave = newExcludeFromSave;
            return ReplaceComponent(GameComponentIds.GameObject, component);
        }

        public Entity RemoveGameObject() {
            return RemoveComponent(GameComponentIds.GameObject);
        }
    }
}
