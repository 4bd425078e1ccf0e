/*
 * Enumerates three gem chest states: NULL, EMPTY and FULL.
 */
namespace BrataRen.MergeKingdom.Components
{
    public enum GEM_CHEST_STATE
    {
        NULL,
        EMPTY,
        FULL
    }
}
