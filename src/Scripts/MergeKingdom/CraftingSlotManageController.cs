/*
 * Drives the manage_crafting_slot panel, where the player pays gems to finish a crafting slot at
 * once. Assigning TargetCraftingSlot copies that slot's remaining-time and lerp values into shared
 * selected-slot bindings, and Update repeats the copy so the panel follows the slot. OnAppear
 * prices the speed-up from the slot's remaining time and the item's per-minute cost, storing it in
 * ui.crafting.complete_cost. OnCompleteCrafting reads that price back on confirm, calls the
 * handler, tracks the spend, deducts gems and closes the panel.
 */
namespace BrataRen.MergeKingdom.UI.Controller
{
    using System;

    using Framework.DataBinding.UnityComponents;
    using Framework.Services;
    using Framework.GUI;

    using Data;
    using Framework;
    using Tracker;
    using Controllers;

    public class CraftingSlotManageController : IDraneDexController
    {
        DraneDex draneDex          = null;
        DataProvider dataProvider = null;

        DraneDexPanelView panelView = null;

        Action<CraftingSlotController> onCompleteHandler = null;

        CraftingSlotController targetCraftingSlot;
        public CraftingSlotController TargetCraftingSlot {
            get { return targetCraftingSlot; }
            set {
                targetCraftingSlot = value;
                UpdateBindingValue();
            }
        }

        public CraftingSlotManageController()
        {
            draneDex      = ServiceLocator.Instance.GetService<DraneDex>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            panelView = draneDex.GetPanelView("manage_crafting_slot");
            panelView.AssignController(this);

            // These button ids match the cancel panel's, but here yes completes the crafting
            // instead of cancelling it.
            panelView.GetView<DraneDexButtonView>("cancelCraftingYes").AddListener(OnCompleteCrafting);
            panelView.GetView<DraneDexButtonView>("cancelCraftingNo").AddListener(OnDeclineCancel);
        }

        void OnDeclineCancel()
        {
            draneDex.ClosePanelView("manage_crafting_slot");
        }

        public void SetOnCompleteHandler(Action<CraftingSlotController> handler)
        {
            onCompleteHandler = handler;
        }

        public void ClearOnCompleteHandler()
        {
            onCompleteHandler = null;
        }

        void OnCompleteCrafting()
        {
            // The price comes from the binding OnAppear wrote, so OnAppear must have run for the
            // current target before confirm is pressed.
            int goldCost = UIDataContext.instance.GetValue<int>("ui.crafting.complete_cost");
            // When HasHC fails for this price, the shop opens on gem packs and the store funnel is
            // tracked. The handler is not called and nothing is spent.
            if(!dataProvider.HasHC(goldCost))
            {
                draneDex.ChangeState("currency_shop_popup");
                ShopCurrencyPanelController.SlideToFirstType(StoreItemType.GemPack);

                EconomyTracker.TrackStoreFunnel("storeOpen", "null", "crafting_speed_up");  

                return;
            }

            // targetCraftingSlot is dereferenced just below, so it must be set by now. The handler
            // runs before the item lookup, tracking and gem deduction.
            onCompleteHandler?.Invoke(targetCraftingSlot);

            string currCraftingItem = targetCraftingSlot.ContextPath + ".id";
            // The crafted item is found through the id bound under the slot's context path, and
            // its type, id and level go into the spend event.
            ObjectDataVO o = dataProvider.GetObject(UIDataContext.instance.GetValue<string>(currCraftingItem));

            EconomyTracker.TrackSpend(
                    "gem",
                    "craft_speed_up",
                    goldCost,
                    o.objectType.ToString(),
                    o.id,
                    o.level);

            dataProvider.SpendGem(goldCost);

            draneDex.ClosePanelView("manage_crafting_slot");
        }

        /// <summary>
        /// An owner must call this repeatedly for the copied values to stay current. Without a
        /// target it does nothing.
        /// </summary>
        public void Update()
        {
            UpdateBindingValue();
        }

        public override void OnRefresh() { }

        public override void OnAppear()
        {
            // This reads the slot's numeric remainingTime, which is a different binding from the
            // remainTimeFriendly value that UpdateBindingValue copies.
            string binder = targetCraftingSlot.ContextPath + ".remainingTime";

            float cost = GetCurrentItemGemCost();

            float remainingTime = UIDataContext.instance.GetValue<float>(binder);

            // The whole-number price depends on both the remaining time and the per-minute gem
            // cost. It is stored for OnCompleteCrafting to charge.
            int costToComplete = Meta.MetaHelpers.GetTimedCost(remainingTime, cost);

            UIDataContext.instance.SetValue("ui.crafting.complete_cost", costToComplete);
            UIDataContext.instance.SetValue("ui.crafting.complete_button_enabled", true);
        }

        /// <summary>
        /// The item id is read from the slot's bound .id value, then priced per minute by
        /// DataProvider.
        /// </summary>
        private float GetCurrentItemGemCost()
        {
            string currCraftingItem =  targetCraftingSlot.ContextPath + ".id";
            string crafting = UIDataContext.instance.GetValue<string>(currCraftingItem);

            return dataProvider.GetHCCostPerMinuteForCrafting(crafting);
        }

        public override void OnDisappear()
        {
        }

        /// <summary>
        /// Copies from per-slot paths into fixed selected_slot paths, so the panel's widgets bind
        /// to one place whichever slot is targeted.
        /// </summary>
        void UpdateBindingValue()
        {
            if (targetCraftingSlot == null)
                return;

            string remainingTimeBinder = targetCraftingSlot.ContextPath + ".remainTimeFriendly";
            string targetLerpBinder = targetCraftingSlot.ContextPath + ".lerpTime";
            UIDataContext.instance.SetValue("ui.crafting.selected_slot.remainingTime", UIDataContext.instance.GetValue(remainingTimeBinder));
            UIDataContext.instance.SetValue("ui.crafting.selected_slot.slider", UIDataContext.instance.GetValue(targetLerpBinder));
        }
    }
}
