/*
 * Gives Entity typed access to the BattleKnight component: a getter that casts the stored
 * component, a presence check, and add, replace and remove calls, all keyed by
 * GameComponentIds.BattleKnight. Add and Replace build a new component from the given values and
 * pass it to the base Entity calls.
 */
namespace Entitas {

    public partial class Entity {

        public Game.Scripts.Components.BattleKnightComponent battleKnight { get { return (Game.Scripts.Components.BattleKnightComponent)GetComponent(GameComponentIds.BattleKnight); } }

        public bool hasBattleKnight { get { return HasComponent(GameComponentIds.BattleKnight); } }

        public Entity AddBattleKnight(string newHomeObjectId, long newHutUniqueId, Entitas.Entity newTarget, float newMoveSpeed) {
            var component = new Game.Scripts.Components.BattleKnightComponent();
            component.homeObjectId = newHomeObjectId;
            component.hutUniqueId = newHutUniqueId;
            // Stores a reference to the target entity, so the component shares that entity rather
            // than copying it.
            component.target = newTarget;
            component.moveSpeed = newMoveSpeed;
            return AddComponent(GameComponentIds.BattleKnight, component);
        }

        /// <summary>
        /// Builds a fresh component instead of editing the current one, so the previous instance is
        /// not modified here.
        /// </summary>
        public Entity ReplaceBattleKnight(string newHomeObjectId, long newHutUniqueId, Entitas.Entity newTarget, float newMoveSpeed) {
            var component = new Game.Scripts.Components.BattleKnightComponent();
            component.homeObjectId = newHomeObjectId;
            component.hutUniqueId = newHutUniqueId;
            component.target = newTarget;
            component.moveSpeed = newMoveSpeed;
            return ReplaceComponent(GameComponentIds.BattleKnight, component);
        }

        public Entity RemoveBattleKnight() {
            return RemoveComponent(GameComponentIds.BattleKnight);
        }
    }
}
