using System;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class RankDataRoot
    {
        public List<RankData> root;
    }

    [Serializable]
    public class RankData
    {
        public string rankId;
        public int index;
        public bool cantDrop;
        public string displayName;
        public int minTrophyLevel;
        public int maxTrophyLevel;
        public List<string> rewardIcon = new List<string>();
        public List<string> rewardTitle = new List<string>();
        public List<string> rewardDescription = new List<string>();
        public List<string> rewardUnlockVFX = new List<string>();
        public string rankIcon;
        public string oneTimeRewardAction;
        public int goldReward;
        public string rankSmallBadgePrefab;
        public string rankBigBadgePrefab;
        public int xpReward;
    }
}
