/*
 * Turns HeroQuestBuilding into a flag on Entity: isHeroQuestBuilding reports whether the slot is
 * filled, and setting it adds or removes one shared static component.
 */
namespace Entitas {

    public partial class Entity {

        static readonly Game.Scripts.Components.HeroQuestBuildingComponent heroQuestBuildingComponent = new Game.Scripts.Components.HeroQuestBuildingComponent();

        public bool isHeroQuestBuilding {
            get { return HasComponent(GameComponentIds.HeroQuestBuilding); }
            set {
                // Acting only on a change keeps a repeated true or false from adding or removing
                // twice.
                if (value != isHeroQuestBuilding) {
                    if (value) {
                        AddComponent(GameComponentIds.HeroQuestBuilding, heroQuestBuildingComponent);
                    } else {
                        RemoveComponent(GameComponentIds.HeroQuestBuilding);
                    }
                }
            }
        }
    }
}
