/*
 * Wraps a GearComponent that holds only a string id, stored on an Entity under
 * GameComponentIds.Gear, with a typed getter, a presence check and add, replace and remove calls
 * on that slot.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.GearComponent gear { get { return (BrataRen.MergeKingdom.Components.GearComponent)GetComponent(GameComponentIds.Gear); } }

        public bool hasGear { get { return HasComponent(GameComponentIds.Gear); } }

        public Entity AddGear(string newId) {
            var component = new BrataRen.MergeKingdom.Components.GearComponent();
            component.id = newId;
            return AddComponent(GameComponentIds.Gear, component);
        }

        /// <summary>
        /// Replace builds a fresh component, so the gear id is swapped without touching the old
        /// instance.
        /// </summary>
        public Entity ReplaceGear(string newId) {
            var component = new BrataRen.MergeKingdom.Components.GearComponent();
            component.id = newId;
            return ReplaceComponent(GameComponentIds.Gear, component);
        }

        public Entity RemoveGear() {
            return RemoveComponent(GameComponentIds.Gear);
        }
    }
}
