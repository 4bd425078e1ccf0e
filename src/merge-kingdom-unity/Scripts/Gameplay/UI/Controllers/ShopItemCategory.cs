/*
 * Five shop item categories; TIMED_ITEM is the zero default.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum ShopItemCategory
    {
        TIMED_ITEM,
        ITEM,
        BUILDING,
        HERO,
        CHEST
    }
}
