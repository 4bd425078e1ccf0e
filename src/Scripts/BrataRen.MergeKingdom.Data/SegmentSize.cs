namespace BrataRen.MergeKingdom.Data
{
    public enum SegmentSize
    {
        /// <summary>
        /// Only member, so its value is 0, the enum's default.
        /// </summary>
        LARGE
    }
}
