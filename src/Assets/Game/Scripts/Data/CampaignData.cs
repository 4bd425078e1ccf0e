using System;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class CampaignData
    {
        public string id;
        public List<string> units; //basic campaign units
        public List<string> towers;
        public string keepId; //enemy castle
        public int kingdomLevel;
        public float difficultyMod;
        public int order;
        public List<string> displayObject; //the campaing object where player can go - can have multiple
        public List<string> rewardAction; //campaing rewards list - can have multiple
    }

    [Serializable]
    public class CampaignDataRoot
    {
        public List<CampaignData> root;
    }
}
