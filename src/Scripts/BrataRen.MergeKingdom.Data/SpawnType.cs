namespace BrataRen.MergeKingdom.Data
{
    public enum SpawnType
    {
        /// <summary>
        /// NONE is 0, so an unassigned field of this type reads as NONE.
        /// </summary>
        NONE,
        ONGROUND,
        PHOENIX
    }
}
