namespace BrataRen.MergeKingdom.Data
{
    public enum TileMapType
    {
        /// <summary>
        /// Set explicitly to 0, which is also the default value.
        /// </summary>
        ELEVATION = 0
    }
}
