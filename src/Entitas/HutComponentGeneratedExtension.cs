/*
 * Gives Entity a HutComponent holding an int work action cap increase and a string harvesters id,
 * under GameComponentIds.Hut, with a typed getter, a presence check and add, replace and remove
 * calls for that slot.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.HutComponent hut { get { return (BrataRen.MergeKingdom.Components.HutComponent)GetComponent(GameComponentIds.Hut); } }

        public bool hasHut { get { return HasComponent(GameComponentIds.Hut); } }

        public Entity AddHut(int newWorkActionCapIncrease, string newHarvestersId) {
            var component = new BrataRen.MergeKingdom.Components.HutComponent();
            component.workActionCapIncrease = newWorkActionCapIncrease;
            component.harvestersId = newHarvestersId;
            return AddComponent(GameComponentIds.Hut, component);
        }

        /// <summary>
        /// Replace needs both values, since the new component takes all its fields from the
        /// arguments.
        /// </summary>
        public Entity ReplaceHut(int newWorkActionCapIncrease, string newHarvestersId) {
            var component = new BrataRen.MergeKingdom.Components.HutComponent();
            component.workActionCapIncrease = newWorkActionCapIncrease;
            component.harvestersId = newHarvestersId;
            return ReplaceComponent(GameComponentIds.Hut, component);
        }

        public Entity RemoveHut() {
            return RemoveComponent(GameComponentIds.Hut);
        }
    }
}
