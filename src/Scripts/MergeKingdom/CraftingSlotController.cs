/*
 * List item for one crafting slot, holding its slot number, two buttons and current crafting
 * record. The slot counts as crafting only while that record is non-null.
 */
namespace BrataRen.MergeKingdom.UI.Controller
{
    using Framework;
    using Framework.DataBinding.UnityComponents;
    using Framework.Services;

    using UnityEngine;
    using UnityEngine.UI;

    using Data;

    public class CraftingSlotController : ListItemComponentBinding
    {
        public int slotNum;
        public Button slotButton;
        public Button cancelCraftingButton;

        CraftingData currCrafting;
        public CraftingData GetCraftingData() { return currCrafting; }
        public bool IsCrafting()              { return currCrafting != null; }
    }
}
