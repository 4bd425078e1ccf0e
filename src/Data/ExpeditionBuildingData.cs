/*
 * Describes expedition buildings loaded as a list under root: the kingdom level that unlocks each,
 * its gold cost, upgrade action and XP reward.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class ExpeditionBuildingDataRoot
    {
        public List<ExpeditionBuildingData> root;
    }

    [Serializable]
    public class ExpeditionBuildingData
    {
        public string id;
        public int kingdomLevelUnlock;
        public int goldCost;
        public string onUpgradeAction;
        public int xpReward;
    }
}
