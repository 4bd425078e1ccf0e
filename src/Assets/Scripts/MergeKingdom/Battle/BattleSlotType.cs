/*
 * Enum with no members, so only its default value 0 exists.
 */
namespace BrataRen.MergeKingdom.Battle
{
    public enum BattleSlotType
    {
    }
}
