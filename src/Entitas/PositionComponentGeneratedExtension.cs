/*
 * Gives Entity a PositionComponent holding one Vector3, under GameComponentIds.Position, with a
 * typed getter, a presence check and add, replace and remove calls for that slot.
 */
namespace Entitas {

    public partial class Entity {

        public Game.Scripts.Components.PositionComponent position { get { return (Game.Scripts.Components.PositionComponent)GetComponent(GameComponentIds.Position); } }

        public bool hasPosition { get { return HasComponent(GameComponentIds.Position); } }

        public Entity AddPosition(UnityEngine.Vector3 newPosition) {
            var component = new Game.Scripts.Components.PositionComponent();
            component.position = newPosition;
            return AddComponent(GameComponentIds.Position, component);
        }

        public Entity ReplacePosition(UnityEngine.Vector3 newPosition) {
            // Each new position goes into a new component, and since Vector3 is a struct the
            // stored position is a copy.
            var component = new Game.Scripts.Components.PositionComponent();
            component.position = newPosition;
            return ReplaceComponent(GameComponentIds.Position, component);
        }

        public Entity RemovePosition() {
            return RemoveComponent(GameComponentIds.Position);
        }
    }
}
