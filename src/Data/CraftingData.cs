/*
 * Defines crafting recipe records and per-unit gem prices for resource types, each deserialized as
 * a list under a root field; a recipe keeps its required resource types and their costs in
 * separate lists.
 */
using System;
using System.Collections.Generic;
using BrataRen.MergeKingdom;

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class CraftingData
    {
        public string id;
        public CraftingCategory category;
        public CraftingType type;
        public List<string> craftingItem;
        public double goldCost;
        public double craftTime;
        public string imagePath;
        public string itemState;
        public string gearScore;
        public string preReqDiscovered;
        public List<GameObjectType> requiredResource;
        public List<int> resourceCost;
        public float HCperMinute;
        public string outputObjectId;
        public bool isTutorialItem;
    }

    [Serializable]
    public class CraftingDataRoot
    {
        public List<CraftingData> root;
    }

    /// <summary>
    /// Gem price for a single unit of the given resource type, as loaded from data.
    /// </summary>
    [Serializable]
    public class ResourceCostData
    {
        public GameObjectType type;
        public double gemCostPerUnit;
    }

    [Serializable]
    public class ResourceCostDataRoot
    {
        public List<ResourceCostData> root;
    }
}
