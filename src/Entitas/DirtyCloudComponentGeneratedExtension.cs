/*
 * Exposes the DirtyCloud flag component as a bool: setting it true adds one shared static
 * instance, and setting it false removes it.
 */
namespace Entitas {

    public partial class Entity {

        static readonly Game.Scripts.Components.DirtyCloudComponent dirtyCloudComponent = new Game.Scripts.Components.DirtyCloudComponent();

        public bool isDirtyCloud {
            get { return HasComponent(GameComponentIds.DirtyCloud); }
            set {
                // Setting the current value does nothing, so the component is never added twice or
                // removed when it is absent.
                if (value != isDirtyCloud) {
                    if (value) {
                        AddComponent(GameComponentIds.DirtyCloud, dirtyCloudComponent);
                    } else {
                        RemoveComponent(GameComponentIds.DirtyCloud);
                    }
                }
            }
        }
    }
}
