/*
 * Game component holding a hero's experience, promotion level and star level.
 */
using Entitas;

namespace BrataRen.MergeKingdom.Components
{
    [Game]
    public class HeroLevelComponent : IComponent
    {
        public float experience;
        public int promotionLevel;
        public int starLevel;
    }
}
