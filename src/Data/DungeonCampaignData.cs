/*
 * Describes dungeon levels loaded as a list under root: loot ids and images, recommended power,
 * enemy units and stat modifiers.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class DungeonCampaignDataRoot
    {
        public List<DungeonCampaignData> root;
    }

    [Serializable]
    public class DungeonCampaignData
    {
        public int dungeonLevel;
        public string levelLootId;
        public string dailyLootId;
        public string collectedLevelLootImage;
        public string notCollectedLevelLootImage;
        public int recommendedPower;
        public List<string> units = new List<string>();
        /// <summary>
        /// These defaults of 1 hold when the loaded data leaves the fields out.
        /// </summary>
        public float healthMod = 1;
        public float attackPowerMod = 1;
    }
}
