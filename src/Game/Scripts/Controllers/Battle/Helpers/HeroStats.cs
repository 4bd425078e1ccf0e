/*
 * Holds a hero's combat numbers and applies gear bonuses one property at a time. ApplyGearModifier
 * reads the property type at the given index and adds the matching value to flat damage or max HP.
 * Any other type, or an index past the property list, is ignored.
 */
using System.Collections.Generic;
using BrataRen.MergeKingdom.Data;

namespace BrataRen.MergeKingdom.Battle
{
    public class HeroStats
    {
        public float totalFlatDamage;
        public float maxHP;
        public float currHP;
        public float attackSpeed;
        public float flatDamageResist;
        public float experience;
        public int starLevel;
        public int promotionLevel;
        public List<string> GearList ;


        private void ProcessFlatDamageEquipment(GearData gearData, int propertyIdx)
        {
            totalFlatDamage += gearData.value[propertyIdx];
        }

        /// <summary>
        /// Also refills current HP to the new maximum: maxHP 100 and currHP 40 with +20 gives both
        /// 120.
        /// </summary>
        private void ProcessFlatHPEquipment(GearData gearData, int propertyIdx)
        {
            maxHP += gearData.value[propertyIdx];
            currHP = maxHP;
        }
        
        public void ApplyGearModifier(GearData gearData, int propertyIdx)
        {
            // Only propertyType is bounds-checked; value is read at the same index.
            if (propertyIdx < gearData.propertyType.Count)
            {
                switch (gearData.propertyType[propertyIdx])
                {
                    case GearPropertyType.ADD_FLAT_DAMAGE:
                    {
                        ProcessFlatDamageEquipment(gearData, propertyIdx);
                        break;
                    }

                    case GearPropertyType.ADD_FLAT_HP:
                    {
                        ProcessFlatHPEquipment(gearData, propertyIdx);
                        break;
                    }
                }
            }
        }
    }
}
