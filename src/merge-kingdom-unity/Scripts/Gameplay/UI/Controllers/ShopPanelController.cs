/*
 * Runs the shop popup. It wires the close button, five category toggles and the buttons of a
 * data-bound item list, then handles a tapped item by either unlocking it or buying it into the
 * closest empty grid cell. The selected category (lastSelectedTab) and the list currShopItems are
 * shared state: every tab handler clears the list, records the tab, then has UIDataContext reload
 * the items and recompute their states. A purchase spends coins or gems, spawns the object through
 * an action, moves the camera and records tracking events; a failed purchase opens the currency
 * shop. Update counts the timed-shop timer down and, once it reaches zero, bumps the refresh
 * counter and reloads the timed items.
 */
using BrataRen.Framework;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using System.Collections.Generic;
using UnityEngine;
using BrataRen.Framework.Services;
using BrataRen.Framework.IsoMath;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Tracker;

using UnityEngine.UI;

namespace BrataRen.MergeKingdom.UI.Controller
{
    /// <summary>
    /// Overrides OnRefresh, OnAppear and OnDisappear from IDraneDexController. The world, action,
    /// camera and persistence controllers are passed in, while the other services come from
    /// ServiceLocator.
    /// </summary>
    public class ShopPanelController : IDraneDexController
    {
        private DataProvider dataProvider;
        private DraneDex draneDex;
        private DraneDexPanelView panelView;
        private GameObject shopRoot;
        private ObjectFactory objectFactory;
        private WorldController worldController;
        private IsoTransform isoTransform;
        private ActionController actionController;
        private GameConfig gameConfig;
        private CameraContainerController cameraContainerController;
        private PersistenceManager persistenceManager;

        /// <summary>
        /// Decides which category is listed. It is passed to every UIDataContext load and state
        /// call, so item states always match the visible tab, and it starts on the timed tab.
        /// </summary>
        private ShopItemCategory lastSelectedTab = ShopItemCategory.TIMED_ITEM;
        /// <summary>
        /// Items of the current tab, reassigned from UIDataContext's return values. Items unlocked
        /// by a tap are appended here so the following state refresh includes them.
        /// </summary>
        private List<ShopItemDataVO> currShopItems = new List<ShopItemDataVO>();


        private float lastRemainTime = -1;

        #region constructor
        public ShopPanelController(WorldController worldController, ActionController actionController,CameraContainerController cameraContainerController, PersistenceManager persistenceManager)
        {
            this.worldController = worldController;
            this.actionController = actionController;
            this.cameraContainerController = cameraContainerController;
            this.persistenceManager = persistenceManager;

            objectFactory = ServiceLocator.Instance.GetService<ObjectFactory>();
            isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            // dataProvider must be resolved first, because the game config is read from it.
            gameConfig = dataProvider.GetGameConfig();

            // The close button, the toggles and the list below are all fetched by name from this
            // "shop_popup" panel view.
            panelView = draneDex.GetPanelView("shop_popup");
            panelView.AssignController(this);

            panelView.GetView<DraneDexButtonView>("close").button.onClick.AddListener(OnPanelClose);

            // Wrapped in a lambda so that taps pass track=true, while ClearShopItems calls the
            // same handler with track=false and logs no "enter" event.
            panelView.GetView<DraneDexToggleView>("timedItemGroupToggle").toggle.onValueChanged.AddListener((value) => { OnTimedItemGroupToggled(value,true); });
            panelView.GetView<DraneDexToggleView>("itemGroupToggle").toggle.onValueChanged.AddListener(OnItemGroupToggled);
            panelView.GetView<DraneDexToggleView>("buildingGroupToggle").toggle.onValueChanged.AddListener(OnBuildingGroupToggled);
            panelView.GetView<DraneDexToggleView>("heroGroupToggle").toggle.onValueChanged.AddListener(OnHeroGroupToggled);
            panelView.GetView<DraneDexToggleView>("chestGroupToggle").toggle.onValueChanged.AddListener(OnChestGroupToggled);

            shopRoot = panelView.GetView("shopListComponentBindingRect").gameObject;

            // Runs each time the list binding builds its rows, so the buttons are rewired after
            // every rebuild of the list.
            shopRoot.GetComponent<ListComponentBinding>().OnListItemsCreatedEvent += () =>
            {
                ListItemComponentBinding[] shopElements = shopRoot.GetComponentsInChildren<ListItemComponentBinding>();

                foreach (ListItemComponentBinding shopElement in shopElements)
                {

                    Button button = shopElement.gameObject.GetComponentInChildren<Button>();
                    // Clearing first stops a reused button from stacking handlers, which would run
                    // OnShopItemClicked several times for a single tap.
                    button.onClick.RemoveAllListeners();

                    button.onClick.AddListener(() =>
                    {
                        // Each lambda captures its own foreach variable, so a button always
                        // reports the row it sits in.
                        OnShopItemClicked(shopElement);
                    });
                }
            };

            lastSelectedTab = ShopItemCategory.TIMED_ITEM;
        }
        #endregion

        /// <summary>
        /// Stores the category and pushes it to UIDataContext so that bound views show the current
        /// tab state.
        /// </summary>
        public void SetLastSelectedPanel(ShopItemCategory category)
        {
            lastSelectedTab = category;
            UIDataContext.SetCurrShopTabState(lastSelectedTab);
        }

        /// <summary>
        /// Also moves the toggle group's active toggle to match the category. The tab handlers use
        /// it, and other code can call it to open a given tab.
        /// </summary>
        public void ToggleGroupType(ShopItemCategory category)
        {
            SetLastSelectedPanel(category);
            BetterToggleGroup shopActiveToggleGroup = panelView.GetView("betterToggleGroup").GetComponent<BetterToggleGroup>();
            shopActiveToggleGroup.SetShopActiveToggle(category);
        }

        /// <summary>
        /// Reads the tapped row's data, then takes one of two branches: unlock a waiting item, or
        /// try to buy it. Both branches end by reloading the current tab.
        /// </summary>
        private void OnShopItemClicked(ListItemComponentBinding clickedItem)
        {
            // Row fields are read through the row's binding path, for example ContextPath + ".id".
            // The id keys the price and the purchase, while objectToSpawn keys the unlock lookups.
            string itemId = UIDataContext.instance.GetValue<string>(clickedItem.ContextPath + ".id");
            string objectId = UIDataContext.instance.GetValue<string>(clickedItem.ContextPath + ".objectToSpawn");
            string itemState = UIDataContext.instance.GetValue<string>(clickedItem.ContextPath + ".itemState");
            int slotNum = UIDataContext.instance.GetValue<int>(clickedItem.ContextPath + ".slotNum");
            // The cost is looked up before branching but is only used on the purchase path.
            double purchaseCost = dataProvider.GetPurchaseCostOfObjectId(itemId);

            // The unlock path spends no currency. It marks the item unlocked, adds it to
            // currShopItems once, plays its effect and unlock audio, and refreshes the states.
            if (itemState == "waitingForUnlock")
            {
                dataProvider.SetHasUnlockedItemInShop(objectId);
                ShopItemDataVO unlockedShopItem = dataProvider.GetShopItemById(objectId);
                if (!currShopItems.Contains(unlockedShopItem))
                {
                    currShopItems.Add(unlockedShopItem);
                }

                RectTransform buttonRect = clickedItem.gameObject.GetComponent<RectTransform>();
                // TransformPoint turns the rect's local centre into a world position so the effect
                // appears over the tapped button.
                objectFactory.CreateParticleFX(dataProvider.GetShopItemById(objectId).unlockEffect, buttonRect.TransformPoint(buttonRect.rect.center));

                UIDataContext.UpdateItemStatesForShopCategory(lastSelectedTab, currShopItems);

                ShopItemDataVO itemToChange = dataProvider.GetShopItemById(objectId);
                actionController.HandleAction(itemToChange.onUnlockAudioAction, null);
            }
            else
            {
                var shopItem = dataProvider.GetShopItemById(itemId);

                
                // A purchase needs a free cell near the active camera's position. A null cell
                // means the land is full and goes to the floating-text branch.
                Cell emptyCell = worldController.GetClosestEmptyCell(cameraContainerController.activeController.Camera.transform.position);
                if (emptyCell != null)
                { 
                    var shopItemSelected = dataProvider.GetShopItemById(itemId);

                    bool success = false;
                    string purchaseId = string.Empty;
                    // Items outside the timed category are always in stock; a timed item needs a
                    // count above zero for its slot. With a slot count of 0, inStock is false,
                    // success stays false, and the else branch opens the currency shop.
                    bool inStock = shopItem.shopCategory != ShopItemCategory.TIMED_ITEM || dataProvider.GetNumTimedObjectRemaining(slotNum) > 0;

                    if (inStock && shopItemSelected.currencyType.Equals(CurrencyType.COIN))
                    {
                        // SpendGold's return value becomes success, so coins are only taken when
                        // the spend succeeds.
                        success = dataProvider.SpendGold(purchaseCost);
                        purchaseId = "gold";
                    }

                    if (inStock && shopItemSelected.currencyType.Equals(CurrencyType.GEM))
                    {
                        // The assignment inside the condition sets success to the HasHC check, and
                        // gems are only spent when that check passes.
                        if (success = dataProvider.HasHC(purchaseCost))
                        {
                            // If user buy a NOT available item just show this popup, don't spend
                            dataProvider.SpendGem(purchaseCost);
                        }

                        // purchaseId names the currency for the spend tracker in
                        // AwardPurchaseItem.
                        purchaseId = "gem";
                    }

                    // For timed items the stock is checked again and a "clicks" event is logged
                    // with up to three slot ids. An empty string stands in for each missing slot.
                    if (success && shopItem.shopCategory == ShopItemCategory.TIMED_ITEM)
                    {
                        success = dataProvider.GetNumTimedObjectRemaining(slotNum) > 0;
                        List<TimedShopSlotData> slotData = dataProvider.GetTimedShopSlotData();
                        ObjectDataVO objectClicked = dataProvider.GetObject(objectId);
                        GameTracker.TrackTimedShop("clicks", slotData.Count > 0 ? slotData[0].shopItemId : string.Empty,
                                   slotData.Count > 1 ? slotData[1].shopItemId : string.Empty,
                                   slotData.Count > 2 ? slotData[2].shopItemId : string.Empty,
                                   itemId, objectClicked != null ? objectClicked.objectType.ToString() : string.Empty,
                                   dataProvider.GetTimedShopItemsRemainingTime(),
                                   dataProvider.GetPlayerData().refreshCountDilyShop);
                    }
                    // On success the item is awarded and the buy audio plays at the cell's iso
                    // centre. After that, a timed item also lowers its slot count by one.
                    if (success == true)
                    {

                        AwardPurchaseItem(shopItem, purchaseCost, emptyCell, purchaseId);
                        actionController.HandleAction(shopItemSelected.onBuyAudioAction,
                            emptyCell,
                            isoTransform.CartToIsoCenter(emptyCell.row, emptyCell.column));

                        if (shopItem.shopCategory == ShopItemCategory.TIMED_ITEM)
                        {
                            dataProvider.DeductTimedItemCount(slotNum);
                        }
                    }
                    else
                    {
                        // On failure the currency shop opens and scrolls to gem packs or coin
                        // packs, matching the item's currency.
                        draneDex.ChangeState("currency_shop_popup");
                        
                        ShopCurrencyPanelController.SlideToFirstType(shopItemSelected.currencyType.Equals(CurrencyType.GEM) ? StoreItemType.GemPack : StoreItemType.CoinPack);
                    }
                }
                else
                {

                    // The "Land is full" text appears at the camera position shifted by the
                    // configured offset, with z set to 0.
                    Vector3 floatingPosition = cameraContainerController.activeController.Camera.transform.position;
                    floatingPosition -= new Vector3(gameConfig.landIsFullCameraOffset.x, gameConfig.landIsFullCameraOffset.y, 0);
                    floatingPosition.z = 0;

                    objectFactory.ShowFloatingTextInWorld("Land is full!", floatingPosition, 1f, Color.white, 80f, 100f, LeanTweenType.easeInOutQuad, "floatingText", true);

                }
            }
            // Runs after every tap so that prices, lock states and stock reflect what just
            // changed.
            UIDataContext.LoadAllShopItemsOfItemType(lastSelectedTab, currShopItems);
            UIDataContext.UpdateItemStatesForShopCategory(lastSelectedTab, currShopItems);
        }

        /// <summary>
        /// Meant to run once per frame. It reads the remaining time, subtracts this frame's delta,
        /// and writes the result back; for example, 0.5 s with a delta of 0.016 becomes 0.484.
        /// </summary>
        public void Update()
        {
            float remainTime = dataProvider.GetTimedShopItemsRemainingTime();
            remainTime -= Time.deltaTime;
            dataProvider.SetTimedShopItemsRemainingTime(remainTime);
            // At zero or below, the daily refresh counter goes up by one and the timed shop is
            // cleared and reloaded.
            if (remainTime <= 0)
            {
                dataProvider.GetPlayerData().refreshCountDilyShop++;
                ClearShopItems();
            }
            // The label gets the formatted remaining time through its binding path.
            UIDataContext.instance.SetValue("ui.timed_shop.remainTime", MergeKingdomUtils.GetFormattedTime(remainTime));
        }

        /// <summary>
        /// Resets the timer to 0, clears the timed items and reselects the timed tab without
        /// tracking. This switches to the timed tab even when another tab was open.
        /// </summary>
        private void ClearShopItems()
        {
            dataProvider.SetTimedShopItemsRemainingTime(0f);
            dataProvider.ClearTimedShopItems();
            OnTimedItemGroupToggled(true,false);
        }

        /// <summary>
        /// Spawns one copy of the bought object in the given cell through a PURCHASE_SHOP_ITEM
        /// action, points the camera near it, raises the purchase count, sends tracking events and
        /// saves to the server for some object types.
        /// </summary>
        private void AwardPurchaseItem(ShopItemDataVO shopItem, double costAmount, Cell emptyCell, string purchaseId)
        {
            ObjectDataVO itemToSpawn = dataProvider.GetObject(shopItem.objectToSpawn);

            ActionData actionData = new ActionData();
            actionData.type = ActionType.PURCHASE_SHOP_ITEM;
            actionData.resultFX = dataProvider.GetShopItemById(shopItem.id).spawnFXOnItem;
            actionData.resultCount = 1;
            actionData.resultId = shopItem.objectToSpawn;

            // The cell's row and column are converted to its iso centre, which places both the
            // spawn and the camera target.
            Vector2 isoCenter = isoTransform.CartToIsoCenter(emptyCell.row, emptyCell.column);
            actionController.HandleAction (actionData, emptyCell, isoCenter);

            // The camera looks at the spawn point shifted by the configured shop scroll offset.
            Vector2 viewPosition = isoCenter + new Vector2(gameConfig.shopCameraScrollOffset.x, gameConfig.shopCameraScrollOffset.y);
            cameraContainerController.activeController.LookAtPosition = viewPosition;

            dataProvider.AddObjectIdPurchaseCount(shopItem.id, 1);

            // A chest is tracked as premium only when it has a positive HC unlock cost.
            if (itemToSpawn.objectType.Equals(GameObjectType.CHEST) && itemToSpawn.HCunlockCost > 0)
            {
                GameTracker.TrackChest("premium", "purchased", itemToSpawn.id , "buy");
            }

            // Spends are labelled "timed_shop" or "shop" according to the item's category.
            string linkSpend = ((shopItem.shopCategory == ShopItemCategory.TIMED_ITEM) ? "timed_shop" : "shop");
            EconomyTracker.TrackSpend(purchaseId, linkSpend, costAmount, itemToSpawn.objectType.ToString(), itemToSpawn.id, itemToSpawn.level);

            // Timed purchases also log a "purchases" event with the same three-slot layout as the
            // click event.
            if (shopItem.shopCategory == ShopItemCategory.TIMED_ITEM)
            {
                //track successful purchases from timed shop
                List<TimedShopSlotData> slotData = dataProvider.GetTimedShopSlotData();
                GameTracker.TrackTimedShop("purchases",slotData.Count > 0 ? slotData[0].shopItemId : string.Empty,
                           slotData.Count > 1 ? slotData[1].shopItemId : string.Empty,
                           slotData.Count > 2 ? slotData[2].shopItemId : string.Empty,
                           shopItem.id,itemToSpawn != null ? itemToSpawn.objectType.ToString() : string.Empty,
                           dataProvider.GetTimedShopItemsRemainingTime(),
                           dataProvider.GetPlayerData().refreshCountDilyShop);
            }

            // Only castle pieces and knights trigger a server save of the player data.
            if (itemToSpawn.objectType == GameObjectType.CASTLE_PIECE || itemToSpawn.objectType == GameObjectType.KNIGHT)
            {
                persistenceManager.SaveServerPlayerData();
            }
        }
        /// <summary>
        /// Closing the panel returns the UI to the "game" state.
        /// </summary>
        private void OnPanelClose()
        {
            draneDex.ChangeState("game");
        }

        private void SetShopItemStateForAvailableSpace()
        {
            Cell emptySpot = worldController.GetRandomEmptyCell();
            if (emptySpot == null)
            {
                UIDataContext.ForceSetAllShopItemStates(lastSelectedTab, "cantAfford");
            }
        }


        /// <summary>
        /// Toggles also fire with false when they are deselected, so only the newly selected toggle
        /// reloads the list.
        /// </summary>
        private void OnTimedItemGroupToggled(bool state,bool track = true)
        {
            if (state)
            {
                currShopItems.Clear();
                ToggleGroupType(ShopItemCategory.TIMED_ITEM);
                // Both UIDataContext calls return the list, and the field is reassigned to that
                // result each time.
                currShopItems = UIDataContext.LoadAllShopItemsOfItemType(lastSelectedTab, currShopItems);
                UIDataContext.SetCurrShopTabState(lastSelectedTab);
                currShopItems = UIDataContext.UpdateItemStatesForShopCategory(lastSelectedTab, currShopItems);
                if (track)
                {

                    //track entering a timed shop event
                    List<TimedShopSlotData> slotData = dataProvider.GetTimedShopSlotData();
                    GameTracker.TrackTimedShop("enter",
                               slotData.Count > 0 ? slotData[0].shopItemId : string.Empty,
                               slotData.Count > 1 ? slotData[1].shopItemId : string.Empty,
                               slotData.Count > 2 ? slotData[2].shopItemId : string.Empty,
                               string.Empty, string.Empty,
                               dataProvider.GetTimedShopItemsRemainingTime(),
                               dataProvider.GetPlayerData().refreshCountDilyShop);
                }
            }

        }

        /// <summary>
        /// Uses the same clear, select, load, state sequence as the timed tab, but for ITEM and
        /// with no tracking. The building, hero and chest handlers below repeat it for their own
        /// categories.
        /// </summary>
        private void OnItemGroupToggled(bool state)
        {
            if (state)
            {
                currShopItems.Clear();
                ToggleGroupType(ShopItemCategory.ITEM);
                currShopItems = UIDataContext.LoadAllShopItemsOfItemType(lastSelectedTab, currShopItems);
                UIDataContext.SetCurrShopTabState(lastSelectedTab);
                currShopItems = UIDataContext.UpdateItemStatesForShopCategory(lastSelectedTab, currShopItems);
            }
        }
        
        /// <summary>
        /// Same reload sequence for the BUILDING category.
        /// </summary>
        private void OnBuildingGroupToggled(bool state)
        {
            if (state)
            {
                currShopItems.Clear();
                ToggleGroupType(ShopItemCategory.BUILDING);
                currShopItems = UIDataContext.LoadAllShopItemsOfItemType(lastSelectedTab, currShopItems);
                UIDataContext.SetCurrShopTabState(lastSelectedTab);
                currShopItems = UIDataContext.UpdateItemStatesForShopCategory(lastSelectedTab, currShopItems);
            }
        }
        
        /// <summary>
        /// Same reload sequence for the HERO category.
        /// </summary>
        private void OnHeroGroupToggled(bool state)
        {
            if (state)
            {
                currShopItems.Clear();
                ToggleGroupType(ShopItemCategory.HERO);
                currShopItems = UIDataContext.LoadAllShopItemsOfItemType(lastSelectedTab, currShopItems);
                UIDataContext.SetCurrShopTabState(lastSelectedTab);
                currShopItems = UIDataContext.UpdateItemStatesForShopCategory(lastSelectedTab, currShopItems);
            }
        }
        
        /// <summary>
        /// Same reload sequence for the CHEST category.
        /// </summary>
        private void OnChestGroupToggled(bool state)
        {
            if (state)
            {
                currShopItems.Clear();
                ToggleGroupType(ShopItemCategory.CHEST);
                currShopItems = UIDataContext.LoadAllShopItemsOfItemType(lastSelectedTab, currShopItems);
                UIDataContext.SetCurrShopTabState(lastSelectedTab);
                currShopItems = UIDataContext.UpdateItemStatesForShopCategory(lastSelectedTab, currShopItems);
            }
        }

        /// <summary>
        /// Does nothing; the list is reloaded in OnAppear and in the tab handlers.
        /// </summary>
        public override void OnRefresh()
        {
        }
        /// <summary>
        /// Reloads the last selected tab each time the panel appears, so the shop reopens on the
        /// previous category. When that tab is the timed one, the "enter" event is logged just as a
        /// tap on its toggle would.
        /// </summary>
        public override void OnAppear()
        {
            currShopItems.Clear();
            currShopItems = UIDataContext.LoadAllShopItemsOfItemType(lastSelectedTab, currShopItems);
            currShopItems = UIDataContext.UpdateItemStatesForShopCategory(lastSelectedTab, currShopItems);
            if (lastSelectedTab == ShopItemCategory.TIMED_ITEM)
            {
                //track entering a timed shop event
                List<TimedShopSlotData> slotData = dataProvider.GetTimedShopSlotData();
                GameTracker.TrackTimedShop("enter",
                           slotData.Count > 0 ? slotData[0].shopItemId : string.Empty,
                           slotData.Count > 1 ? slotData[1].shopItemId : string.Empty,
                           slotData.Count > 2 ? slotData[2].shopItemId : string.Empty,
                           string.Empty, string.Empty,
                           dataProvider.GetTimedShopItemsRemainingTime(),
                           dataProvider.GetPlayerData().refreshCountDilyShop);
            }
            UIDataContext.SetCurrShopTabState(lastSelectedTab);
        }

        /// <summary>
        /// Nothing is torn down, so the listeners added in the constructor stay attached for the
        /// controller's lifetime.
        /// </summary>
        public override void OnDisappear()
        {

        }
    }

}
