/*
 * Exposes the DungeonCampaign flag as a bool property, backed by one static DungeonCampaign
 * instance that is added on true and removed on false.
 */
namespace Entitas {

    public partial class Entity {

        static readonly Game.Scripts.Components.DungeonCampaign dungeonCampaignComponent = new Game.Scripts.Components.DungeonCampaign();

        public bool isDungeonCampaign {
            get { return HasComponent(GameComponentIds.DungeonCampaign); }
            set {
                // An unchanged value skips both calls, so the component is never added twice or
                // removed when it is missing.
                if (value != isDungeonCampaign) {
                    if (value) {
                        AddComponent(GameComponentIds.DungeonCampaign, dungeonCampaignComponent);
                    } else {
                        RemoveComponent(GameComponentIds.DungeonCampaign);
                    }
                }
            }
        }
    }
}
