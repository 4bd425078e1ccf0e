/*
 * Declares the crafting type enum, which defines no named members.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum CraftingType
    {
    }
}
