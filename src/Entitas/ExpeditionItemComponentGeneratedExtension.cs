/*
 * Gives Entity typed access to the ExpeditionItem component, keyed by
 * GameComponentIds.ExpeditionItem, which stores an item type string. Add and Replace each build a
 * new component from the given string.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Controllers.ExpeditionItemComponent expeditionItem { get { return (BrataRen.MergeKingdom.Controllers.ExpeditionItemComponent)GetComponent(GameComponentIds.ExpeditionItem); } }

        public bool hasExpeditionItem { get { return HasComponent(GameComponentIds.ExpeditionItem); } }

        public Entity AddExpeditionItem(string newItemType) {
            var component = new BrataRen.MergeKingdom.Controllers.ExpeditionItemComponent();
            component.itemType = newItemType;
            return AddComponent(GameComponentIds.ExpeditionItem, component);
        }

        /// <summary>
        /// Changing the item type means a new component instance; the old one is not modified, and
        /// ReplaceComponent swaps it out on the entity.
        /// </summary>
        public Entity ReplaceExpeditionItem(string newItemType) {
            var component = new BrataRen.MergeKingdom.Controllers.ExpeditionItemComponent();
            component.itemType = newItemType;
            return ReplaceComponent(GameComponentIds.ExpeditionItem, component);
        }

        public Entity RemoveExpeditionItem() {
            return RemoveComponent(GameComponentIds.ExpeditionItem);
        }
    }
}
