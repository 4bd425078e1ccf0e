/*
 * Exposes the DungeonBoss flag component as a bool: true adds one shared static instance, false
 * removes it.
 */
namespace Entitas {

    public partial class Entity {

        static readonly Game.Scripts.Components.DungeonBossComponent dungeonBossComponent = new Game.Scripts.Components.DungeonBossComponent();

        public bool isDungeonBoss {
            get { return HasComponent(GameComponentIds.DungeonBoss); }
            set {
                // The comparison makes repeated assignments harmless, since nothing is added twice
                // or removed when absent.
                if (value != isDungeonBoss) {
                    if (value) {
                        AddComponent(GameComponentIds.DungeonBoss, dungeonBossComponent);
                    } else {
                        RemoveComponent(GameComponentIds.DungeonBoss);
                    }
                }
            }
        }
    }
}
