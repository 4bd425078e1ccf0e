/*
 * Runs the popup that buys, with gems, the materials still missing for a crafting recipe. On
 * appear it fetches the missing list for craftingData and publishes the total gem cost and the
 * list to UIDataContext. The buy button checks the player's gems, grants each missing amount,
 * spends the cost, calls the handler and closes the popup, or sends the player to the gem shop
 * when gems are short. craftingData must be set before the panel appears.
 */
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Controllers
{
    public class CraftingBuyResourcesController : IDraneDexController
    {
        private DraneDex draneDex;
        private DataProvider dataProvider;
        private DraneDexPanelView panelView;

        public CraftingData craftingData;
        private List<CraftingResourceData> resourceObjects;
        private Action<CraftingData> onBuyCraftingAction;

        public CraftingBuyResourcesController()
        {
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            panelView = draneDex.GetPanelView("crafting_buy_resources");
            // The controller registers itself with the panel and binds its two buttons once, at
            // construction.
            panelView.AssignController(this);
            panelView.GetView<DraneDexButtonView>("buyResources").AddListener(OnBuyResources);
            panelView.GetView<DraneDexButtonView>("cancelBuyResources").AddListener(OnDecline);
        }

        public void SetOnBuyCraftingHandler(Action<CraftingData> onBuyCraftingHandler)
        {
            onBuyCraftingAction = onBuyCraftingHandler;
        }

        private void OnDecline()
        {
            draneDex.ClosePanelView("crafting_buy_resources");
        }

        private void OnBuyResources()
        {
            // The cost comes from resourceObjects as last refreshed, here by OnAppear; the list is
            // refreshed again before the resources are granted.
            int gemCost = GetTotalGemCost();
            if (dataProvider.HasHC(gemCost))
            {
                UpdateResourceList();
                // Subtract and add all the missing materials
                foreach (CraftingResourceData craftResource in resourceObjects)
                {
                    ObjectDataVO resourceObject = dataProvider.GetObject(craftResource.id);
                    // Each missing amount is added to the resource of that object's type.
                    dataProvider.AddResourceOfType(resourceObject.objectType, craftResource.missing);
                }

                dataProvider.SpendGem(gemCost);

                // The handler is optional and is cleared in OnDisappear.
                if (onBuyCraftingAction != null)
                {
                    onBuyCraftingAction(craftingData);
                }

                draneDex.ClosePanelView("crafting_buy_resources");

                ObjectDataVO item = dataProvider.GetObject(craftingData.id);
                EconomyTracker.TrackSpend("gem", "craft_resource", gemCost, item.objectType.ToString(), item.id, item.level);
            }
            else
            {
                // Without enough gems the popup switches to the currency shop, scrolled to gem
                // packs.
                draneDex.ChangeState("currency_shop_popup");
                ShopCurrencyPanelController.SlideToFirstType(StoreItemType.GemPack);
                EconomyTracker.TrackStoreFunnel("storeOpen", "null", "crafting_buy_resources", -1);
            }
        }

        public override void OnRefresh()
        {
        }

        public override void OnAppear()
        {
            // Identify the missing resources
            UpdateResourceList();
            UIDataContext.instance.SetValue("ui.crafting.buy_resource_cost", GetTotalGemCost());
            SetBuyResourcesButtonEnabled();
            UIDataContext.LoadMissingCraftingResourceList(craftingData, resourceObjects);
        }

        private void UpdateResourceList()
        {
            resourceObjects = dataProvider.GetMissingResourceListForCraftingItem(craftingData);
        }

        private void SetBuyResourcesButtonEnabled()
        {
            UIDataContext.instance.SetValue("ui.crafting.buy_resource_button_enabled", true);
        }

        private int GetTotalGemCost()
        {
            int gemCost = 0;
            foreach(var res in resourceObjects)
            {
                // Each resource costs one gem plus the floor of its unit gem cost times the
                // missing amount: 0.5 per unit with 3 missing gives 1 + 1 = 2.
                gemCost += 1 + (int)Math.Floor(dataProvider.GetResourceGemCost(res) * res.missing);
            }
            return gemCost;
        }

        public override void OnDisappear()
        {
            // Clearing the handler keeps a later opening from calling one set for an earlier
            // recipe.
            onBuyCraftingAction = null;
        }

        public override void OnApplicationPause(bool pauseStatus)
        {
        }
    }
}
