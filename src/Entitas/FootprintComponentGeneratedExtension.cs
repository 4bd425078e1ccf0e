/*
 * Attaches to an Entity a FootprintComponent that pairs a FootprintDataVO with another Entity in
 * currOverride, stored under GameComponentIds.Footprint. The getter, the presence check and the
 * add, replace and remove calls all use that one id.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.FootprintComponent footprint { get { return (BrataRen.MergeKingdom.Components.FootprintComponent)GetComponent(GameComponentIds.Footprint); } }

        public bool hasFootprint { get { return HasComponent(GameComponentIds.Footprint); } }

        /// <summary>
        /// newCurrOverride is an Entity and is stored by reference, not copied, and a null argument
        /// passes straight into the component.
        /// </summary>
        public Entity AddFootprint(BrataRen.MergeKingdom.Data.FootprintDataVO newFootprint, Entitas.Entity newCurrOverride) {
            var component = new BrataRen.MergeKingdom.Components.FootprintComponent();
            component.footprint = newFootprint;
            component.currOverride = newCurrOverride;
            return AddComponent(GameComponentIds.Footprint, component);
        }

        public Entity ReplaceFootprint(BrataRen.MergeKingdom.Data.FootprintDataVO newFootprint, Entitas.Entity newCurrOverride) {
            var component = new BrataRen.MergeKingdom.Components.FootprintComponent();
            component.footprint = newFootprint;
            component.currOverride = newCurrOverride;
            return ReplaceComponent(GameComponentIds.Footprint, component);
        }

        public Entity RemoveFootprint() {
            return RemoveComponent(GameComponentIds.Footprint);
        }
    }
}
