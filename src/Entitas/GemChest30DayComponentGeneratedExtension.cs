/*
 * Stores on an Entity a GemChest30DayComponent made of a current pack value, a count of days left
 * and a GEM_CHEST_STATE, under GameComponentIds.GemChest30Day. The getter, the presence check and
 * the add, replace and remove calls share that id, and Add and Replace always build a new
 * component from all three values.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.GemChest30DayComponent gemChest30Day { get { return (BrataRen.MergeKingdom.Components.GemChest30DayComponent)GetComponent(GameComponentIds.GemChest30Day); } }

        public bool hasGemChest30Day { get { return HasComponent(GameComponentIds.GemChest30Day); } }

        public Entity AddGemChest30Day(int newCurrentPackValue, int newDayLeft, BrataRen.MergeKingdom.Components.GEM_CHEST_STATE newGemChestState) {
            var component = new BrataRen.MergeKingdom.Components.GemChest30DayComponent();
            component.currentPackValue = newCurrentPackValue;
            component.dayLeft = newDayLeft;
            component.gemChestState = newGemChestState;
            return AddComponent(GameComponentIds.GemChest30Day, component);
        }

        /// <summary>
        /// To change only dayLeft, say from 30 to 29, pass currentPackValue and gemChestState read
        /// from the existing component, since the new one takes every field from the arguments.
        /// </summary>
        public Entity ReplaceGemChest30Day(int newCurrentPackValue, int newDayLeft, BrataRen.MergeKingdom.Components.GEM_CHEST_STATE newGemChestState) {
            var component = new BrataRen.MergeKingdom.Components.GemChest30DayComponent();
            component.currentPackValue = newCurrentPackValue;
            component.dayLeft = newDayLeft;
            component.gemChestState = newGemChestState;
            return ReplaceComponent(GameComponentIds.GemChest30Day, component);
        }

        public Entity RemoveGemChest30Day() {
            return RemoveComponent(GameComponentIds.GemChest30Day);
        }
    }
}
