/*
 * Declares the gear slot type enum, which defines no named members.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum GearSlotType
    {
    }
}
