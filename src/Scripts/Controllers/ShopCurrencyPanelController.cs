/*
 * Runs the currency shop popup. It fetches store items from StoreProvider, writes each visible
 * item into UIDataContext paths under game.ui.currency_shop.items_list, and grants rewards when an
 * item is bought or a pending consumable is restored. OnAppear starts a fetch, guarded by
 * isFetching. OnFetchComplete restores pending consumables, fills the list and, 0.1 seconds later,
 * sets itemFetched and runs any deferred slide. List button clicks go to OnShopItemClicked, and
 * every reward path ends in HandlePackReward. ShopHUDController separately wires the top bar shop
 * button and refreshes the soft currency display when a treasury entity is created.
 */
using System;
using Entitas;
using BrataRen.DungeonRaiders.Shopping;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.MergeKingdom.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.MergeKingdom.Controllers
{
    public class ShopCurrencyPanelController : IDraneDexController
    {
        DraneDexPanelView panelView;
        DraneDex draneDex;
        /// <summary>
        /// Static, along with storeProvider, slideToType and itemFetched, so that the static
        /// SlideToFirstType can reach the list without an instance; Initialize must run first to
        /// set them.
        /// </summary>
        static GameObject shopRoot;

        PurchaseVerifier purchaseVerifier;
        DataProvider dataProvider;
        static StoreProvider storeProvider;

	    Vector3 shopRootInitPos;
	    WorldController worldController;
	    ActionController actionController;
	    CameraContainerController cameraContainerController;

		/// <summary>
		/// A slide requested before items finished loading; it runs once after the next successful
		/// fetch and is then cleared.
		/// </summary>
		static StoreItemType? slideToType;
		/// <summary>
		/// True only from the delayed call after a successful fetch until the next OnDisappear;
		/// SlideToFirstType checks it before measuring the list.
		/// </summary>
		static bool itemFetched;
	    IsoTransform isoTransform;
	    GameConfig gameConfig;

	    /// <summary>
	    /// Set while a FetchStoreItem call is pending, so repeated OnAppear calls, such as on app
	    /// resume, don't start a second fetch.
	    /// </summary>
	    private bool isFetching;
	    
	    public ShopCurrencyPanelController(WorldController worldController, CameraContainerController cameraContainerController, ActionController actionController)
	    {
		    this.worldController = worldController;
		    this.actionController = actionController;
		    this.cameraContainerController = cameraContainerController;
	    }

	    public void Initialize()
	    {
		    storeProvider = ServiceLocator.Instance.GetService<StoreProvider>();
		    draneDex = ServiceLocator.Instance.GetService<DraneDex>();
		    dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
		    gameConfig = dataProvider.GetGameConfig();

		    panelView = draneDex.GetPanelView("currency_shop_panel");
		    panelView.AssignController(this);
		    panelView.GetView<DraneDexButtonView>("close").AddListener(Close);

		    isoTransform = ServiceLocator.Instance.GetService<IsoTransform>();

		    shopRoot = panelView.GetView("shopListComponentBindingRect").gameObject;
		    // Kept so OnDisappear can undo any slide applied by SlideToFirstType.
		    shopRootInitPos = shopRoot.transform.localPosition;

			// Runs each time the bound list rebuilds its items, so the buttons of the new elements
			// get rewired.
			shopRoot.GetComponent<ListComponentBinding>().OnListItemsCreatedEvent += delegate
			 { 
			     var shopButtons = shopRoot.GetComponentsInChildren<ListItemComponentBinding>(); 
			     foreach (ListItemComponentBinding shopElement in shopButtons)
			     { 
				     var button = shopElement.gameObject.GetComponentInChildren<Button>();
				     // Clearing first keeps a reused button from stacking one click handler per
				     // rebuild.
				     button.onClick.RemoveAllListeners();
			         // ReSharper disable once AccessToModifiedClosure
				     button.onClick.AddListener(() => { OnShopItemClicked(shopElement); });
			     } 
			 };

		    draneDex.GetPanelView("top_bar").GetView<DraneDexButtonView>("openCurrencyShop").AddListener(OpenHCCurrencyPanel);
		    draneDex.GetPanelView("top_bar").GetView<DraneDexButtonView>("openCurrencyShopSC").AddListener(OpenCurrenyShopPanel);
		    
		    draneDex.GetPanelView("crafting_panel_popup").GetView<DraneDexButtonView>("openCurrencyShop").AddListener(OpenHCCurrencyPanel);
		    draneDex.GetPanelView("crafting_panel_popup").GetView<DraneDexButtonView>("openCurrencyShopSC").AddListener(OpenCurrenyShopPanel);
		    
		  
		    purchaseVerifier = new PurchaseVerifier();
	    }  
        
	    /// <summary>
	    /// Consumes each pending consumable of a currency type; the store calls OnItemRestored for
	    /// it, which grants the reward.
	    /// </summary>
	    public void RestoreAllCurrencyItems()
	    {
		    foreach (ConsumableItem item in storeProvider.Consumables)
		    {
			    Debug.Log("@@@ Attempting to restore purchase 1: " + item.itemData.id);
			    
			    if (IsValidItem(item.itemData))
			    {
				    Debug.Log("@@@ Attempting to restore purchase 2: " + item.itemData.id);
				    storeProvider.ConsumeItem(item, OnItemRestored);
			    }	   
		    }
	    }

	    /// <summary>
	    /// Only CoinPack, GemPack and GemPack30Day count as currency items for restoring.
	    /// </summary>
	    bool IsValidItem(StoreItemData item)
	    {
		    return item.type == StoreItemType.CoinPack || item.type == StoreItemType.GemPack || item.type == StoreItemType.GemPack30Day;
	    }
	    
	    /// <summary>
	    /// Opens the shop and scrolls to the first gem pack, or queues that scroll until the items
	    /// are loaded.
	    /// </summary>
	    void OpenHCCurrencyPanel()
	    {
		    OpenCurrenyShopPanel(); 
		    SlideToFirstType(StoreItemType.GemPack);
	    }

	    bool IsCurrencyShopActive()
	    {
		    return draneDex.currentState.state == "currency_shop_popup";
	    }

		/// <summary>
		/// On resume (pauseStatus false) outside a tutorial, fetches the store again through
		/// OnAppear.
		/// </summary>
		public override void OnApplicationPause(bool pauseStatus)
	    {
		    if (!pauseStatus && !TutorialSystem.IsTutorialActive())
		    {
			    OnAppear();
		    }
	    }

	    void OpenCurrenyShopPanel()
	    {
		    draneDex.ChangeState("currency_shop_popup");
		    EconomyTracker.TrackStoreFunnel("storeOpen","null","camp",-1);
	    }

	   

	    public override void OnRefresh()
	    {
		    OnDisappear();
		    OnAppear();
	    }

	    public override void OnAppear()
	    {
			// The loading overlay opens even when a fetch is already pending; that fetch's
			// OnFetchComplete closes it.
			draneDex.OpenPanelView("loading_transparent", true);
		    
		    //Fixing issue not showing shop items after viewing ad
		    if (!isFetching)
		    {
			    isFetching = true;
			    storeProvider.FetchStoreItem(OnFetchComplete, OnItemRestored);
		    }
	    }

	    /// <summary>
	    /// Grants the reward only for IAP consumables; with no list element passed,
	    /// CompleteItemReward places the reward at the keep.
	    /// </summary>
	    void OnItemRestored(StoreItemData storeItemData)
	    {
		    if (storeItemData == null)
		    {
			    Debug.Log("Store item is null.");
			    return;
		    }
		    
		    Debug.Log("Store item isIAP: " + storeItemData.isIAP);
		    Debug.Log("Store item isNonConsumable: " + storeItemData.isNonConsumable);
		    if (storeItemData.isIAP && !storeItemData.isNonConsumable)
		    {
			    Debug.Log("Completing item reward");
			    CompleteItemReward(null, storeItemData);
		    }		    
	    }

	    /// <summary>
	    /// Resetting itemFetched makes later SlideToFirstType calls wait for the next fetch instead
	    /// of measuring an empty list.
	    /// </summary>
	    public override void OnDisappear()
	    {
		    shopRoot.GetComponent<ListComponentBinding>().Clear();
		    UIDataContext.instance.SetValue("game.ui.currency_shop.items", string.Empty);
		    UIDataContext.instance.SetValue("game.ui.currency_shop.fetch_error", false);
		    shopRoot.transform.localPosition = shopRootInitPos;
		    itemFetched = false;
	    }

	    void Close()
	    {
		    draneDex.ChangeState("game");
		    EconomyTracker.TrackStoreFunnel("cancel","null","shop",-1);
	    }

	    void OnFetchComplete(bool success)
	    {
		    draneDex.ClosePanelView("loading_transparent");
		    // Pending consumables are restored whether or not the fetch succeeded.
		    RestoreAllCurrencyItems();
		    
		    isFetching = false;
		    
		    if (success)
		    {
			    PlayerData playerData = dataProvider.GetData<PlayerData>("playerData"); 
			  
		        // i counts only the items actually written, so skipped items leave the indices
		        // contiguous from 0 to i-1, matching the count passed to BuildCommaSeparatedList.
		        int i = 0;
		        foreach (StoreItemData storeItem in storeProvider.storeItems)
		        {
			        if (storeItem.showInShop)
			        {
				        // Items never bought have no dictionary entry and count as 0 purchases.
				        int purchaseCount = playerData.packsPurchaseCount.ContainsKey(storeItem.id)
					        ? playerData.packsPurchaseCount[storeItem.id]
					        : 0;
				        
				        // A limited item is hidden once it has been bought limitedPurchaseAmount
				        // times; for example, a limit of 1 with one recorded purchase hides it.
				        if (storeItem.isLimited && purchaseCount >= storeItem.limitedPurchaseAmount)
				        {
					        continue;
				        }
				        
			            string idPath = "game.ui.currency_shop.items_list." + i + ".id";     
			            string imagePath = "game.ui.currency_shop.items_list." + i + ".imagePath";
			            string titlePath = "game.ui.currency_shop.items_list." + i + ".title";
			            string amountPath = "game.ui.currency_shop.items_list." + i + ".amount";
			            string priceTextPath = "game.ui.currency_shop.items_list." + i + ".priceText";
			            string dealTextPath = "game.ui.currency_shop.items_list." + i + ".dealText";
			            string amountIconPath = "game.ui.currency_shop.items_list." + i + ".amountIcon";
			            string enableAmountIconPath = "game.ui.currency_shop.items_list." + i + ".enableAmountIcon";
			            string priceIconPath = "game.ui.currency_shop.items_list." + i + ".priceIcon";
			            string enablePriceIconPath = "game.ui.currency_shop.items_list." + i + ".enablePriceIcon";
			            string enableDealPath = "game.ui.currency_shop.items_list." + i + ".enableDeal";
			            string isLimitedPath = "game.ui.currency_shop.items_list." + i + ".isLimited";
			            string limitedAmountPath = "game.ui.currency_shop.items_list." + i + ".limitedPurchaseAmount";
			            
			            // This is a hack for Braincloud integration that doesn't provide a localized price string for consumables.
			            if (!storeItem.isIAP)
			            {
				            // The "##" custom format shows the price as a whole number with no
				            // decimals.
				            storeItem.priceText = storeItem.price.ToString("##");
			            }
			            
			            //Converting percentage to an amount for display.
			            int amount = (storeItem.type.Equals(StoreItemType.CoinPack)) ? 
				            (int) (storeItem.amount / 100f * dataProvider.GetMaxSoftCurrCapacity()) : storeItem.amount;
			            
			            // amount is the displayed figure: a CoinPack stored as 25 with a maximum
			            // capacity of 4000 gives (int)(25 / 100 * 4000) = 1000. The icon and deal
			            // flags are true only when their string is non-empty.
			            UIDataContext.SetCurrencyItem(idPath, imagePath, titlePath, priceTextPath, amountPath, dealTextPath, amountIconPath, enableAmountIconPath, priceIconPath, enablePriceIconPath, enableDealPath, isLimitedPath, limitedAmountPath, storeItem.id, storeItem.iconPath, storeItem.title, storeItem.priceText, amount, storeItem.dealText, storeItem.amountIcon, !string.IsNullOrEmpty(storeItem.amountIcon), 
				            storeItem.priceIcon, !string.IsNullOrEmpty(storeItem.priceIcon), !string.IsNullOrEmpty(storeItem.dealText), storeItem.isLimited, storeItem.limitedPurchaseAmount);
									
			            i++;
			        }
		        }
			    
			    string list = UIDataContext.BuildCommaSeparatedList("game.ui.currency_shop.items_list", i);
			    UIDataContext.instance.SetValue("game.ui.currency_shop.items", list);
			    
			    // itemFetched becomes true 0.1 seconds after the list data is published, and a
			    // slide queued during loading runs at that point.
			    LeanTween.delayedCall(0.1f, () =>
			    {
				    itemFetched = true;
				    if (slideToType != null)
				    {
					    SlideToFirstType((StoreItemType) slideToType);
					    slideToType = null;
				    }
			    });
		    }
		    else
		    {
			    // On failure the list is emptied and fetch_error is set, so the view can show the
			    // error state.
			    shopRoot.GetComponent<ListComponentBinding>().Clear();
			    UIDataContext.instance.SetValue("game.ui.currency_shop.fetch_error", true);
		    }
	    }

	    void OnShopItemClicked(ListItemComponentBinding shopElement)
	    {
		    draneDex.OpenPanelView("loading_transparent", true);
		    
		    // The item is found by the id stored at the clicked element's context path.
		    string id = UIDataContext.instance.GetValue<string>(shopElement.ContextPath + ".id");
		    StoreItemData storeItemData = storeProvider.GetStoreItemWithID(id);
		    EconomyTracker.TrackStoreFunnel("itemClicked", id, "shop", -1);
		    
		    // Non-IAP items skip the store purchase and go straight to HandlePackReward.
		    if (!storeItemData.isIAP)
		    {
			    draneDex.ClosePanelView("loading_transparent");
				HandlePackReward(storeItemData, shopElement.transform.position);
		    }
		    else
		    {
			    storeProvider.PurchaseStoreItemWithID(id, delegate(StoreItemData storeItem)
			    {
				    return true;
			    }, delegate(StoreError storeError)
			    {
				    // On a failed purchase the loading overlay closes and no reward is given.
				    EconomyTracker.TrackStoreFunnel("fail",id,"shop", -1);
				    draneDex.ClosePanelView("loading_transparent");
				    Debug.LogError("Could not purchase " + id + " " + storeError.ToString());
			    }, delegate(StoreItemData storeItem, string transactionId)
			    {
				    // The reward is granted before verification; the verification result only
				    // decides which funnel event and log entry are recorded.
				    draneDex.ClosePanelView("loading_transparent");

				    CompleteItemReward(shopElement, storeItem);
					
				    // If item is limited, refresh the panel to remove them from the list if the quota is reached.
				    if( storeItem.isLimited )
					    OnRefresh();

				    purchaseVerifier.VerifyPurchase(storeItem, transactionId, delegate(bool success)
				    {
					    if (success)
					    {
						    EconomyTracker.TrackStoreFunnel("success",id,"shop", -1);
						    Debug.Log("Transaction verified " + transactionId);
					    }
					    else
					    {
						    EconomyTracker.TrackStoreFunnel("cheater_success",id,"shop", -1);
						    Debug.LogError("Could not verify the transaction " + transactionId);
					    }
				    });
			    });
		    }
	    }

	    /// <summary>
	    /// Without a list element, as for restored purchases, the reward effect is placed at the
	    /// keep object's position.
	    /// </summary>
	    void CompleteItemReward(ListItemComponentBinding shopElement, StoreItemData storeItem)
	    {
		    HandlePackReward(storeItem, shopElement != null ? shopElement.transform.position : MergeKingdomUtils.GetKeepObject().GetPosition());
	    }

	    /// <summary>
	    /// Raises the per-pack purchase count that OnFetchComplete reads to hide limited items; a
	    /// first purchase adds an entry of 1.
	    /// </summary>
	    void AddPackToPlayerData(StoreItemData storeItem)
	    {
		    PlayerData playerData = dataProvider.GetData<PlayerData>("playerData");
		    
		    if (playerData.packsPurchaseCount.ContainsKey(storeItem.id))
		    {
			    playerData.packsPurchaseCount[storeItem.id]++;
		    }
		    else
		    {
			    playerData.packsPurchaseCount.Add(storeItem.id, 1);
		    }
	    }
	    
	    /// <summary>
	    /// Types other than the three handled here grant nothing.
	    /// </summary>
	    void HandlePackReward(StoreItemData storeItem, Vector3 pos)
	    {
		    Debug.Log("Handle pack reward: " + storeItem.id);
		    
			if (storeItem.type.Equals(StoreItemType.GemPack30Day))
		    {
				Debug.Log("Gem Pack 30 Day: " + storeItem.id);
				
				Spawn30DayGemPack(pos);
				
				AddPackToPlayerData(storeItem);
		    }
			else if (storeItem.type.Equals(StoreItemType.GemPack))
		    {
			    Debug.Log("Gem Pack: " + storeItem.id);
			
			    dataProvider.AddHardCurrency(storeItem.amount);
			    
			    AddPackToPlayerData(storeItem);      
			    EconomyTracker.TrackEarn("gem", "shop", storeItem.amount, "null", "null", -1, -1);
		    }
		    else if (storeItem.type.Equals(StoreItemType.CoinPack))
		    {
				Debug.Log("Buying coin pack");
			    
				// A coin pack costs price in hard currency. If the player can't afford it, nothing
				// is spent or counted, and the shop scrolls to the gem packs instead.
				if (dataProvider.HasHC(storeItem.price))
				{
					AddPackToPlayerData(storeItem);
					
					// The coins are delivered through a COLLECT_SC_OVERFLOW action at pos. The
					// amount is the same percent-of-capacity figure that the list displays.
					ActionData actionData = new ActionData {type = ActionType.COLLECT_SC_OVERFLOW};
					int coinPackAmt = (int) (storeItem.amount / 100f * dataProvider.GetMaxSoftCurrCapacity()); 
					actionData.resultCount = coinPackAmt;
					actionController.HandleAction(actionData, null, pos);
					
					EconomyTracker.TrackEarn("gold", "convert", coinPackAmt, "null", "null", -1, -1);
					EconomyTracker.TrackSpend("gem", "convert", storeItem.price, storeItem.id, "null", -1);		
					dataProvider.SpendGem(storeItem.price);
			        
					Close();
				}
				else
				{
					SlideToFirstType(StoreItemType.GemPack);
				}
		    }
	    }

	    /// <summary>
	    /// If no 30-day gem chest entity exists, one is spawned from gemPackObjectId; otherwise
	    /// every existing chest gains gemPackDays more days.
	    /// </summary>
	    void Spawn30DayGemPack(Vector3 pos)
	    {
		    Entity[] entities = Pools.sharedInstance.game.GetEntities(GameMatcher.GemChest30Day);
		    if (entities == null || entities.Length == 0)
		    {
			    ActionData actionData = new ActionData();
			    actionData.type = ActionType.SPAWN;
			    actionData.resultCount = 1;
			    actionData.resultId = dataProvider.GetGameConfig().gemPackObjectId;
			    actionController.HandleAction(actionData);
		    }
		    else
		    {
				GameConfig config = dataProvider.GetGameConfig();
			    foreach (var entity in entities)
			    {
					entity.gemChest30Day.dayLeft += config.gemPackDays;
			    }
		    }
		    
		    // In both cases the player is marked as having bought the pack, and the 30-day pack UI
		    // is hidden.
		    dataProvider.GetPlayerData().hasPurchased30DayGemPack = true;
		    UIDataContext.instance.SetValue("game.ui.30_day_pack.enabled", false);
	    }
	    
		/// <summary>
		/// Slides the list so the first item of storeItemType comes into view. The target starts at
		/// -15, and each earlier non-matching element moves it left by its width minus 75; two
		/// 300-wide elements before the match give -15 - 225 - 225 = -465. If no element matches,
		/// nothing moves.
		/// </summary>
		public static void SlideToFirstType(StoreItemType storeItemType)
		{
			if (itemFetched)
			{
				ListItemComponentBinding[] shopButtons = shopRoot.GetComponentsInChildren<ListItemComponentBinding>(); 
				float moveX = -15;
				
				foreach (ListItemComponentBinding shopElement in shopButtons)
				{
					string id = UIDataContext.instance.GetValue<string>(shopElement.ContextPath + ".id");
					StoreItemData storeItemData = storeProvider.GetStoreItemWithID(id);
			
					if (storeItemData.type.Equals(storeItemType))
					{
						// Cancelling first stops a slide that is still running from an earlier
						// call.
						LeanTween.cancel(shopRoot);
						LeanTween.move(shopRoot.GetComponent<RectTransform>(), new Vector2(moveX, 0), 0.4f);
						return;
					}
					else
					{
						moveX = moveX - (shopElement.GetComponent<RectTransform>().GetWidth() - 75);
					}
				}
			}
			else
			{
				// Only the latest request is kept; OnFetchComplete runs it later.
				slideToType = storeItemType;
			}
		}
    }
    
    /// <summary>
    /// Wires the top bar shop button, and updates the available soft currency when a treasury grid
    /// entity is created.
    /// </summary>
    public class ShopHUDController
    {
        DataProvider dataProvider;
        DraneDex draneDex;
        
        Button shopButton;
        
        public ShopHUDController()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            
            DraneDexPanelView panelView = draneDex.GetPanelView("top_bar");
            shopButton = panelView.GetView<DraneDexButtonView>("shopButton").button;
            shopButton.onClick.AddListener(OpenShop);
            
            ObjectFactory.OnCreateGridEntity += UpdateSoftCurrCap;
        }
                
        /// <summary>
        /// Removes the handler from the static OnCreateGridEntity event when the instance is
        /// finalized.
        /// </summary>
        ~ShopHUDController()
        {
            ObjectFactory.OnCreateGridEntity -= UpdateSoftCurrCap;
        }   
        
        void UpdateSoftCurrCap(Entity entity)
        {
            // Only treasury entities trigger the refresh, which uses the current soft currency
            // value.
            if (entity.gameObject.type.Equals(GameObjectType.TREASURY))
            {
                UIDataContext.SetAvailableSoftCurr(dataProvider.GetSoftCurrency());
            }
        }

        void OpenShop()
        {
            draneDex.ChangeState("shop_popup");
        }
    }
}
