/*
 * Serializable record describing one crafting resource for display: image, count and state text,
 * missing amount, and source flags.
 */
using System;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class CraftingResourceData
    {
        public string id;
        public string imagePath;
        public string itemCount;
        public string itemState;
        public int missing;
        public bool isObjectResource;
        public bool isFromKnight;
        public string isFromKnightImagePath;
    }
}
