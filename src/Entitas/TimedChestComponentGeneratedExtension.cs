/*
 * Exposes the TimedChest flag component, which lives in a different namespace from most components
 * here, as a boolean on Entity.
 */
namespace Entitas {

    public partial class Entity {

        /// <summary>
        /// One static instance is reused by every entity that has the flag.
        /// </summary>
        static readonly Game.Scripts.Components.TimedChestComponent timedChestComponent = new Game.Scripts.Components.TimedChestComponent();

        public bool isTimedChest {
            get { return HasComponent(GameComponentIds.TimedChest); }
            set {
                // Setting the current value again does nothing.
                if (value != isTimedChest) {
                    if (value) {
                        AddComponent(GameComponentIds.TimedChest, timedChestComponent);
                    } else {
                        RemoveComponent(GameComponentIds.TimedChest);
                    }
                }
            }
        }
    }
}
