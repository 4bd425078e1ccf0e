/*
 * Gives Entity a GearHolderComponent holding a list of GearSlot entries under
 * GameComponentIds.GearHolder, read through gearHolder and managed by add, replace and remove
 * calls on that slot.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.GearHolderComponent gearHolder { get { return (BrataRen.MergeKingdom.Components.GearHolderComponent)GetComponent(GameComponentIds.GearHolder); } }

        public bool hasGearHolder { get { return HasComponent(GameComponentIds.GearHolder); } }

        public Entity AddGearHolder(System.Collections.Generic.List<BrataRen.MergeKingdom.Components.GearSlot> newGearSlots) {
            var component = new BrataRen.MergeKingdom.Components.GearHolderComponent();
            // The list reference is stored as given, not copied, so later changes to the caller's
            // list show up in the component, and an empty or null list is kept as is.
            component.gearSlots = newGearSlots;
            return AddComponent(GameComponentIds.GearHolder, component);
        }

        public Entity ReplaceGearHolder(System.Collections.Generic.List<BrataRen.MergeKingdom.Components.GearSlot> newGearSlots) {
            var component = new BrataRen.MergeKingdom.Components.GearHolderComponent();
            component.gearSlots = newGearSlots;
            return ReplaceComponent(GameComponentIds.GearHolder, component);
        }

        public Entity RemoveGearHolder() {
            return RemoveComponent(GameComponentIds.GearHolder);
        }
    }
}
