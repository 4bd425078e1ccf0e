namespace BrataRen.MergeKingdom.Data
{
    public enum MissionState
    {
        NULL,
        New,
        Normal,
        Completed,
        COMPLETED,
        Cooldown
    }
}
