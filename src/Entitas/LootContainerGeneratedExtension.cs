/*
 * Gives Entity a LootContainer holding a list of strings under GameComponentIds.LootContainer,
 * with a typed getter, a presence check and add, replace and remove calls on that slot.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.LootContainer lootContainer { get { return (BrataRen.MergeKingdom.Components.LootContainer)GetComponent(GameComponentIds.LootContainer); } }

        public bool hasLootContainer { get { return HasComponent(GameComponentIds.LootContainer); } }

        public Entity AddLootContainer(System.Collections.Generic.List<string> newLoot) {
            var component = new BrataRen.MergeKingdom.Components.LootContainer();
            // The caller's list itself is stored, not a copy, so adding to that list later changes
            // the component's loot without a Replace.
            component.loot = newLoot;
            return AddComponent(GameComponentIds.LootContainer, component);
        }

        public Entity ReplaceLootContainer(System.Collections.Generic.List<string> newLoot) {
            var component = new BrataRen.MergeKingdom.Components.LootContainer();
            component.loot = newLoot;
            return ReplaceComponent(GameComponentIds.LootContainer, component);
        }

        public Entity RemoveLootContainer() {
            return RemoveComponent(GameComponentIds.LootContainer);
        }
    }
}
