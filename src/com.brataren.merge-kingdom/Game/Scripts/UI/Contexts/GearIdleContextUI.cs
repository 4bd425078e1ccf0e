/*
 * Shows whether each gear slot of a hero is filled: for every GearSlot on the holder, the
 * gearSlots entry with the same type shows its isEmpty or isFull object and hides the other.
 */
using BrataRen.MergeKingdom.Components;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{
    public class GearIdleContextUI : ContextUI
    {
        [Serializable]
        public class GearSlotContextUI
        {
            public GameObject isFull;
            public GameObject isEmpty;
            public CraftingType gearSlotType;
        }

        public List<GearSlotContextUI> gearSlots;

        public void UpdateAssignedGear(Entitas.Entity gearHolder)
        {
            foreach (GearSlot gearSlot in gearHolder.gearHolder.gearSlots)
            {
                SetGearSlot(gearSlot.gearType, string.IsNullOrEmpty(gearSlot.gearId));
            }
        }

        private void SetGearSlot(CraftingType gearSlotType, bool isEmpty)
        {
            // Find takes the first entry with this type and returns null when none matches, so
            // every gear type on the holder needs an entry.
            GearSlotContextUI slotContext = gearSlots.Find(g => g.gearSlotType == gearSlotType);
            slotContext.isEmpty.SetActive(isEmpty);
            slotContext.isFull.SetActive(!isEmpty);
        }
    }
}
