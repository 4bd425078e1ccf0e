/*
 * Declares an enum type that lists no named values at all.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum FootprintEffectType
    {
    }
}
