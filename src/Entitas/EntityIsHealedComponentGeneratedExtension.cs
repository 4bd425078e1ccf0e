/*
 * Exposes the EntityIsHealed flag component as a bool: assigning true adds one shared static
 * instance, and assigning false removes it.
 */
namespace Entitas {

    public partial class Entity {

        static readonly Game.Scripts.Components.EntityIsHealedComponent entityIsHealedComponent = new Game.Scripts.Components.EntityIsHealedComponent();

        public bool isEntityIsHealed {
            get { return HasComponent(GameComponentIds.EntityIsHealed); }
            set {
                // The setter exits when the value is unchanged, so the component is neither added
                // twice nor removed when absent.
                if (value != isEntityIsHealed) {
                    if (value) {
                        AddComponent(GameComponentIds.EntityIsHealed, entityIsHealedComponent);
                    } else {
                        RemoveComponent(GameComponentIds.EntityIsHealed);
                    }
                }
            }
        }
    }
}
