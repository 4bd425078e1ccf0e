/*
 * Gives Entity a HeroLevelComponent with a float experience and int promotion and star levels,
 * under GameComponentIds.HeroLevel. Add and Replace build a new component from all three values,
 * so raising experience means passing the current promotion and star levels back in.
 */
namespace Entitas {

    public partial class Entity {

        public BrataRen.MergeKingdom.Components.HeroLevelComponent heroLevel { get { return (BrataRen.MergeKingdom.Components.HeroLevelComponent)GetComponent(GameComponentIds.HeroLevel); } }

        public bool hasHeroLevel { get { return HasComponent(GameComponentIds.HeroLevel); } }

        public Entity AddHeroLevel(float newExperience, int newPromotionLevel, int newStarLevel) {
            var component = new BrataRen.MergeKingdom.Components.HeroLevelComponent();
            component.experience = newExperience;
            component.promotionLevel = newPromotionLevel;
            component.starLevel = newStarLevel;
            return AddComponent(GameComponentIds.HeroLevel, component);
        }

        /// <summary>
        /// promotionLevel and starLevel are both int and adjacent, so swapping them compiles; for
        /// example ReplaceHeroLevel(120f, 2, 3) sets promotion 2 and star 3.
        /// </summary>
        public Entity ReplaceHeroLevel(float newExperience, int newPromotionLevel, int newStarLevel) {
            var component = new BrataRen.MergeKingdom.Components.HeroLevelComponent();
            component.experience = newExperience;
            component.promotionLevel = newPromotionLevel;
            component.starLevel = newStarLevel;
            return ReplaceComponent(GameComponentIds.HeroLevel, component);
        }

        public Entity RemoveHeroLevel() {
            return RemoveComponent(GameComponentIds.HeroLevel);
        }
    }
}
