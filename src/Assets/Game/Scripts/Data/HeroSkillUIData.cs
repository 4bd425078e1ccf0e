/*
 * Serializable record linking a hero skill id and icon path to a battle slot.
 */
using System;
using BrataRen.MergeKingdom.Battle;

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class HeroSkillUIData
    {
        public string id;
        public string iconPathPlayer;
        public BattleSlot battleSlot;
    }
}
