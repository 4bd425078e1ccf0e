/*
 * Stores on an Entity a HeroPedestalComponent with a contained object's string id and current and
 * target charge counts, under GameComponentIds.HeroPedestal. It is reached through a typed getter,
 * a presence check and add, replace and remove calls.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.HeroPedestalComponent heroPedestal { get { return (BrataRen.MergeKingdom.Components.HeroPedestalComponent)GetComponent(GameComponentIds.HeroPedestal); } }

        public bool hasHeroPedestal { get { return HasComponent(GameComponentIds.HeroPedestal); } }

        public Entity AddHeroPedestal(string newContainedObject, int newCurrentCharges, int newTargetCharges) {
            var component = new BrataRen.MergeKingdom.Components.HeroPedestalComponent();
            component.containedObject = newContainedObject;
            component.currentCharges = newCurrentCharges;
            component.targetCharges = newTargetCharges;
            return AddComponent(GameComponentIds.HeroPedestal, component);
        }

        /// <summary>
        /// Each Replace builds a new component, so stepping currentCharges from 2 to 3 toward a
        /// target of 5 also needs containedObject and targetCharges read from the existing
        /// component.
        /// </summary>
        public Entity ReplaceHeroPedestal(string newContainedObject, int newCurrentCharges, int newTargetCharges) {
            var component = new BrataRen.MergeKingdom.Components.HeroPedestalComponent();
            component.containedObject = newContainedObject;
            component.currentCharges = newCurrentCharges;
            component.targetCharges = newTargetCharges;
            return ReplaceComponent(GameComponentIds.HeroPedestal, component);
        }

        public Entity RemoveHeroPedestal() {
            return RemoveComponent(GameComponentIds.HeroPedestal);
        }
    }
}
