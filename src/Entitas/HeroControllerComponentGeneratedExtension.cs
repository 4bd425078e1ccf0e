/*
 * Holds a BrataRen.MergeKingdom.Battle.HeroController inside a HeroControllerComponent on an
 * Entity, under GameComponentIds.HeroController, with a typed getter, a presence check and add,
 * replace and remove calls on that slot.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.HeroControllerComponent heroController { get { return (BrataRen.MergeKingdom.Components.HeroControllerComponent)GetComponent(GameComponentIds.HeroController); } }

        /// <summary>
        /// Check this before reading heroController, whose getter casts whatever the slot holds.
        /// </summary>
        public bool hasHeroController { get { return HasComponent(GameComponentIds.HeroController); } }

        public Entity AddHeroController(BrataRen.MergeKingdom.Battle.HeroController newHeroController) {
            var component = new BrataRen.MergeKingdom.Components.HeroControllerComponent();
            component.heroController = newHeroController;
            return AddComponent(GameComponentIds.HeroController, component);
        }

        public Entity ReplaceHeroController(BrataRen.MergeKingdom.Battle.HeroController newHeroController) {
            var component = new BrataRen.MergeKingdom.Components.HeroControllerComponent();
            component.heroController = newHeroController;
            return ReplaceComponent(GameComponentIds.HeroController, component);
        }

        public Entity RemoveHeroController() {
            return RemoveComponent(GameComponentIds.HeroController);
        }
    }
}
