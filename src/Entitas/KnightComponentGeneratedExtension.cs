/*
 * Attaches to an Entity a KnightComponent that records a home object id, a long hutUniqueId, a
 * target Entity and a move speed, under GameComponentIds.Knight. Add and Replace build a new
 * component from all four values on each call.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.KnightComponent knight { get { return (BrataRen.MergeKingdom.Components.KnightComponent)GetComponent(GameComponentIds.Knight); } }

        public bool hasKnight { get { return HasComponent(GameComponentIds.Knight); } }

        public Entity AddKnight(string newHomeObjectId, long newHutUniqueId, Entitas.Entity newTarget, float newMoveSpeed) {
            var component = new BrataRen.MergeKingdom.Components.KnightComponent();
            component.homeObjectId = newHomeObjectId;
            component.hutUniqueId = newHutUniqueId;
            component.target = newTarget;
            component.moveSpeed = newMoveSpeed;
            return AddComponent(GameComponentIds.Knight, component);
        }

        /// <summary>
        /// The target is stored by reference and null passes through unchecked; changing only the
        /// target still means passing the home id, hut id and speed from the current component.
        /// </summary>
        public Entity ReplaceKnight(string newHomeObjectId, long newHutUniqueId, Entitas.Entity newTarget, float newMoveSpeed) {
            var component = new BrataRen.MergeKingdom.Components.KnightComponent();
            component.homeObjectId = newHomeObjectId;
            component.hutUniqueId = newHutUniqueId;
            component.target = newTarget;
            component.moveSpeed = newMoveSpeed;
            return ReplaceComponent(GameComponentIds.Knight, component);
        }

        public Entity RemoveKnight() {
            return RemoveComponent(GameComponentIds.Knight);
        }
    }
}
