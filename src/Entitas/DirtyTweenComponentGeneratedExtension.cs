/*
 * Exposes the DirtyTween flag component as a bool property: assigning true adds a single shared
 * static instance, and assigning false removes it.
 */
namespace Entitas {

    public partial class Entity {

        static readonly Game.Scripts.Components.DirtyTweenComponent dirtyTweenComponent = new Game.Scripts.Components.DirtyTweenComponent();

        public bool isDirtyTween {
            get { return HasComponent(GameComponentIds.DirtyTween); }
            set {
                // Assigning the value it already holds is a no-op, so repeated sets never add or
                // remove twice.
                if (value != isDirtyTween) {
                    if (value) {
                        AddComponent(GameComponentIds.DirtyTween, dirtyTweenComponent);
                    } else {
                        RemoveComponent(GameComponentIds.DirtyTween);
                    }
                }
            }
        }
    }
}
