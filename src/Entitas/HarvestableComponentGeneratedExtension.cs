/*
 * Gives Entity a HarvestableComponent with a float harvest time and two int counts, a maximum
 * number of working harvesters and a number of harvest charges, under
 * GameComponentIds.Harvestable. Add and Replace build a fresh component from all three values.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.HarvestableComponent harvestable { get { return (BrataRen.MergeKingdom.Components.HarvestableComponent)GetComponent(GameComponentIds.Harvestable); } }

        public bool hasHarvestable { get { return HasComponent(GameComponentIds.Harvestable); } }

        public Entity AddHarvestable(float newHarvestTime, int newMaxWorkingHarvester, int newHarvestCharges) {
            var component = new BrataRen.MergeKingdom.Components.HarvestableComponent();
            component.harvestTime = newHarvestTime;
            component.maxWorkingHarvester = newMaxWorkingHarvester;
            component.harvestCharges = newHarvestCharges;
            return AddComponent(GameComponentIds.Harvestable, component);
        }

        /// <summary>
        /// newMaxWorkingHarvester and newHarvestCharges are both int and sit side by side, so a
        /// swapped pair compiles; keep the order harvest time, max workers, charges.
        /// </summary>
        public Entity ReplaceHarvestable(float newHarvestTime, int newMaxWorkingHarvester, int newHarvestCharges) {
            var component = new BrataRen.MergeKingdom.Components.HarvestableComponent();
            component.harvestTime = newHarvestTime;
            component.maxWorkingHarvester = newMaxWorkingHarvester;
            component.harvestCharges = newHarvestCharges;
            return ReplaceComponent(GameComponentIds.Harvestable, component);
        }

        public Entity RemoveHarvestable() {
            return RemoveComponent(GameComponentIds.Harvestable);
        }
    }
}
