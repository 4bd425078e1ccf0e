/*
 * Shows one visual per battle slot state and records which hero occupies the slot. Each slot holds
 * an array of state-to-sprite pairs. SetState hides every sprite and then shows the one that
 * matches the requested state. SetSlotGFXRenderLayer moves all of those sprites, plus the slot
 * itself, to one sprite sorting layer.
 */
using UnityEngine;
using BrataRen.MergeKingdom.Controllers;

namespace BrataRen.MergeKingdom.Battle
{
    /// <summary>
    /// One inspector-editable pairing of a slot state with the object shown for it.
    /// </summary>
    [System.Serializable]
    public class SlotStateMap
    {
        public BattleSlotState State;
        public GameObject sprite;
    }

    public class BattleSlot : MonoBehaviour
    {
        public BattleSide battleSide;
        public BattleSlotType battleSlotType;
        public HeroController occupant;
        public int slotNum;

        public SlotStateMap[] slotStates;

        public bool isLocked = false;

        public void DisableAllSlots()
        {
            foreach(var SlotState in slotStates)
            {
                SlotState.sprite.SetActive(false);
            }
        }

        /// <summary>
        /// When several entries share a state, only the first is shown. When no entry matches,
        /// every sprite stays hidden.
        /// </summary>
        public void SetState(BattleSlotState state)
        {
            if(slotStates == null)
            {
                return;
            }
            DisableAllSlots();
            foreach(var SlotState in slotStates)
            {
                if(SlotState.State == state)
                {
                    SlotState.sprite.SetActive(true);
                    break;
                }
            }
        }

        public void SetSlotGFXRenderLayer(string renderLayer)
        {
            foreach (var slotState in slotStates)
            {
                MergeKingdomUtils.SetSpriteSortingLayer(slotState.sprite.transform, renderLayer);
            }
            
            MergeKingdomUtils.SetSpriteSortingLayer(transform, renderLayer);
        }
    }
}
