/*
 * Declares the four states a mission can be in: New, Normal, Completed and Cooldown.
 */
namespace BrataRen.MergeKingdom.Data
{
    public enum MissionState
    {
        New,
        Normal,
        Completed,
        Cooldown
    }
}
