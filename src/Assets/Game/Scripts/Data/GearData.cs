using System;
using System.Collections.Generic;
using BrataRen;
using BrataRen.MergeKingdom.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class GearDataRoot
    {
        public List<GearData> root;
    }

    [Serializable]
    public class GearData
    {
        public string gearId;
        public GearSlotType gearSlotType;
        public CraftingType type;
        public string typeIcon;
        public int minHeroLevel;
        public int gearPower;

        public string onEquipAudioClipId;

        public List<GearPropertyType> propertyType = new List<GearPropertyType>();
        public List<float> value = new List<float>();
        public List<EffectorTargetType> target = new List<EffectorTargetType>();
        public List<string> propertyIcon = new List<string>();
        public List<string> propertyDescription = new List<string>();
    }

}
