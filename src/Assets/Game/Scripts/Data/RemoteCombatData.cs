/*
 * Serializable snapshot of a combat unit: its id, equipped item ids, unique id, experience,
 * promotion and star levels.
 */
using System;
using System.Collections.Generic;

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class RemoteCombatData
    {
        public string id;
        public List<string> equipmentIds;
        public long uniqueId;
        public float experience;
        public int promotionLevel;
        public int starLevel;
    }
}
