/*
 * Enum that the crafting toggle data compares against to choose a tab.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum CraftingCategory
    {
    }
}
