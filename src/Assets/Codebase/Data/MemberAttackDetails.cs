/*
 * Holds the description of one opponent to attack: identity, rewards, team and per-unit combat
 * data, which can belong to a dungeon campaign level. Combat data can be rebuilt from a plain list
 * of unit ids with default stats, and attaching dungeon data does this from the dungeon's units
 * while also marking the attack as a dungeon.
 */
using System.Collections.Generic;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Controllers
{
    public class MemberAttackDetails
    {
        public string displayName;
        public string id;
        public int trophiesReward;
        public int kingdomLevel;
        public float difficultyMod;
        public bool isAI;
        public List<string> team;
        public List<string> expedition_items;
        public List<RemoteCombatData> combatData;
        public int teamPower;
        public List<string> units = new List<string>();
        public List<string> towers = new List<string>();
        public string keepId = string.Empty;
        
        private DungeonCampaignData dungeonCampaignData;

        public MemberAttackDetails()
        {
        }

        public bool IsDungeon()
        {
            // True only after SetDungeonData has been called with non-null data.
            return dungeonCampaignData != null;
        }

        public void SetDungeonData(DungeonCampaignData data)
        {
            dungeonCampaignData = data;
            SetCombatDataFromUnits(dungeonCampaignData.units);
        }

        public void SetCombatDataFromUnits(List<string> unitIds)
        {
            // Replaces any earlier combat data rather than appending to it; each id, duplicates
            // included, becomes one entry with promotion and star level 1 and uniqueId -1.
            combatData = new List<RemoteCombatData>();
            foreach (var unitId in unitIds)
            {
                combatData.Add(new RemoteCombatData
                {
                    id = unitId,
                    equipmentIds = new List<string>(),
                    experience = 0,
                    promotionLevel = 1,
                    starLevel = 1,
                    uniqueId = -1
                });
            }
        }
    }
}
