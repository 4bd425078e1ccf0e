/*
 * Enum of the four states a battle slot can take.
 */
namespace BrataRen.MergeKingdom.Battle
{
    public enum BattleSlotState
    {
        EMPTY,
        POSITION_ON,
        FULL,
        BATTLE
    }
}
