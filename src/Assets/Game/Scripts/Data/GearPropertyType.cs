/*
 * Declares two gear property kinds: flat damage and flat HP.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum GearPropertyType
    {
        ADD_FLAT_DAMAGE,
        ADD_FLAT_HP
    }
}
