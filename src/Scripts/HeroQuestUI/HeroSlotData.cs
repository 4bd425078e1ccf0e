/*
 * Plain data holders for hero quest screens: one for a hero placed in a slot with its power and
 * hut entity, one for a power threshold with its chest and notch.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Data;
using Entitas;

namespace Game.Scripts.Controllers.UI.HeroQuest
{
    public class HeroSlotData
    {
        public HeroSlotContainer containerObject;
        public GameObjectType type;
        public string id;
        public float heroAttackPower;
        public Entity heroHut;
    }

    public class PowerLevelData
    {
        public float powerLevel;
        public GameObject powerLevelChest;
        public ChestNotchController notchController;
        public int index;
    }
}
