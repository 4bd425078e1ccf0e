/*
 * Enum for the way a battle pause ends; it has one member, SKILL.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum BattlePauseFinishedType
    {
        SKILL
    }
}
