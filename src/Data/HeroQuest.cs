/*
 * Defines hero quest records loaded as a list under root, plus a row type describing one hero for
 * quest selection lists. The reward image and amount fields are skipped by JSON, so they hold
 * values only once runtime code sets them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class HeroQuestHeroListData
    {
        public string id;
        public GameObjectType type;
        public string imagePath;
        public long uniqueId;
        public string state;
        public float heroPower;
        public string affinityPath;
        public bool isPedestal;
        public string stoneAmount;
        public float stoneNormal;
    }

    [Serializable]
    public class HeroQuest
    {
        public string id;
        public int level;
        public string titleText;

        public List<string> rewardsList;
        public List<float> rewardsPower;
        public List<string> slotType;

        

        [JsonIgnore] public string rewardImagePath_0;
        [JsonIgnore] public string rewardAmount_0;
        [JsonIgnore] public string rewardImagePath_1;
        [JsonIgnore] public string rewardAmount_1;
        [JsonIgnore] public string rewardImagePath_2;
        [JsonIgnore] public string rewardAmount_2;
        
        public float completionTime;
        public string state;
        public int minHeroes;
        public float HCperMinute;
        public HeroQuest Clone()
        {
            // The clone shares the same list instances rather than copies, so editing a list
            // through one quest changes it for the other. Completion time, state, minimum heroes,
            // HCperMinute and the reward display fields stay at their defaults.
            var clone = new HeroQuest()
            {
                id = id,
                level = level,
                titleText = titleText,
                rewardsList = rewardsList,
                rewardsPower = rewardsPower,
                slotType = slotType
            };
            return clone;
        }
    }

    [Serializable]
    public class HeroQuestRoot
    {
        public List<HeroQuest> root;
    }
}
