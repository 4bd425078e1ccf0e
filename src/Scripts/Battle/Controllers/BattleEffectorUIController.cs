/*
 * Maintains a row of effector icons in a scroll view, with at most one icon per effector id.
 * AddEffector creates an icon and parents it under the content root, RemoveEffector destroys it,
 * and disabling the component removes every icon.
 */
using System.Collections.Generic;
using BrataRen.MergeKingdom.Battle.Effectors;
using UnityEngine;

namespace BrataRen.MergeKingdom.Battle
{
    public class EffectorUISlot
    {
        public BattleEffectorIconController root;
        public Effector owner;
    }
    
    public class BattleEffectorUIController: MonoBehaviour
    {
        public Transform scrollViewContentRoot;

        public int maxSlots;

        public BattleEffectorIconController skillIconEffectPrefab;

        private List<EffectorUISlot> effectorUISlots = new List<EffectorUISlot>();

        public void AddEffector(Effector effector, bool fromAlly)
        {
            // Slots are keyed by effectorData.id, so a second effector with the same id is
            // ignored, as is an effector without an icon path.
            if (GetEffectorUISlotForEffector(effector) != null ||
                string.IsNullOrEmpty(effector.effectorData.effectIconPath)) {
                return;
            }
            // Created at the origin, then reparented under the scroll content with its local
            // position set to zero and its scale to one.
            BattleEffectorIconController iconControllerCopy = Object.Instantiate(skillIconEffectPrefab, Vector3.zero, Quaternion.identity);
            EffectorUISlot slot = new EffectorUISlot();
            iconControllerCopy.Init(effector, fromAlly);
            slot.root = iconControllerCopy;
            slot.owner = effector;
            effectorUISlots.Add(slot);
            slot.root.SetImage();
            slot.root.SetStackAmount();
            slot.root.transform.SetParent(scrollViewContentRoot);
            slot.root.transform.localPosition = Vector3.zero;
            slot.root.transform.localScale = Vector3.one;
        }

        public void RemoveEffector(Effector effector)
        {
            EffectorUISlot slot = GetEffectorUISlotForEffector(effector);
            if (slot == null)
            {
                return;
            }
            Destroy(slot.root.gameObject);
            effectorUISlots.Remove(slot);
        }

        /// <summary>
        /// Matches by id rather than by instance, so removal works with any effector that shares
        /// that id.
        /// </summary>
        private EffectorUISlot GetEffectorUISlotForEffector(Effector effector)
        {
            return effectorUISlots.Find(o => o.owner.effectorData.id == effector.effectorData.id);
        }

        void OnDisable()
        {
            int count = effectorUISlots.Count;
            // Always takes index 0 because each RemoveEffector call shrinks the list; the loop
            // runs once per original slot.
            while (count-- > 0)
            {
                EffectorUISlot slot = effectorUISlots[0];
                RemoveEffector(slot.owner);
            }
        }
    }
}
