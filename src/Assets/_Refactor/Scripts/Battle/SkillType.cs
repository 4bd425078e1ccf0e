/*
 * Two skill kinds: FIRE_AND_FORGET and SKILL.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum SkillType
    {
        FIRE_AND_FORGET,
        SKILL
    }
}
