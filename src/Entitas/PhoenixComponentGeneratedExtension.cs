/*
 * Stores on an Entity a PhoenixComponent with a move speed, a healing power, a leftover healing
 * power and a healing Cell, under GameComponentIds.Phoenix. Add and Replace build a fresh
 * component from all four values on each call.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.PhoenixComponent phoenix { get { return (BrataRen.MergeKingdom.Components.PhoenixComponent)GetComponent(GameComponentIds.Phoenix); } }

        public bool hasPhoenix { get { return HasComponent(GameComponentIds.Phoenix); } }

        public Entity AddPhoenix(float newMoveSpeed, float newHealingPower, float newLeftoverHealingPower, BrataRen.MergeKingdom.Controllers.Grid.Cell newHealingCell) {
            var component = new BrataRen.MergeKingdom.Components.PhoenixComponent();
            component.moveSpeed = newMoveSpeed;
            component.healingPower = newHealingPower;
            component.leftoverHealingPower = newLeftoverHealingPower;
            component.healingCell = newHealingCell;
            return AddComponent(GameComponentIds.Phoenix, component);
        }

        /// <summary>
        /// Three floats come first in a fixed order (move speed, healing power, leftover healing
        /// power), so a swapped pair compiles; for example ReplacePhoenix(2f, 10f, 4f, cell) sets
        /// the leftover healing power to 4.
        /// </summary>
        public Entity ReplacePhoenix(float newMoveSpeed, float newHealingPower, float newLeftoverHealingPower, BrataRen.MergeKingdom.Controllers.Grid.Cell newHealingCell) {
            var component = new BrataRen.MergeKingdom.Components.PhoenixComponent();
            component.moveSpeed = newMoveSpeed;
            component.healingPower = newHealingPower;
            component.leftoverHealingPower = newLeftoverHealingPower;
            component.healingCell = newHealingCell;
            return ReplaceComponent(GameComponentIds.Phoenix, component);
        }

        public Entity RemovePhoenix() {
            return RemoveComponent(GameComponentIds.Phoenix);
        }
    }
}
