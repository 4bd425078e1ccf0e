/*
 * Two effect kinds: PARTICLE and TEXT.
 */
namespace BrataRen.MergeKingdom.Battle
{
    public enum BattleFXType
    {
        PARTICLE,
        TEXT
    }
}
