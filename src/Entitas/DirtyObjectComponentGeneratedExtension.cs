/*
 * Exposes the DirtyObject flag component as a bool. True adds one shared static instance and false
 * removes it.
 */
namespace Entitas {

    public partial class Entity {

        static readonly Game.Scripts.Components.DirtyObjectComponent dirtyObjectComponent = new Game.Scripts.Components.DirtyObjectComponent();

        public bool isDirtyObject {
            get { return HasComponent(GameComponentIds.DirtyObject); }
            set {
                // When the value is unchanged the setter returns at once, which avoids a duplicate
                // add or a remove of a component that is absent.
                if (value != isDirtyObject) {
                    if (value) {
                        AddComponent(GameComponentIds.DirtyObject, dirtyObjectComponent);
                    } else {
                        RemoveComponent(GameComponentIds.DirtyObject);
                    }
                }
            }
        }
    }
}
