/*
 * Runs the time-limited starter pack offer: it counts down the offer timer, opens one of two panel
 * variants, fetches store data, handles the purchase and grants the pack. The constructor wires
 * buy and close buttons on both variants plus the top-bar open button. It then calls
 * UpdateHasDiscoveredDragoon, which sets panelId, stateId and funnelSuffix together. Update is
 * meant to run every frame and publishes timer values to UIDataContext. OnAppear starts a store
 * fetch guarded by isFetching, and FetchSuccess first restores pending starter pack consumables,
 * then shows the price. AwardItem runs the configured on-buy action, sets the purchase flag and
 * saves.
 */
using BrataRen.Framework.GUI;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Tracker;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Tutorial;
using BrataRen.DungeonRaiders.Shopping;
using UnityEngine;

namespace BrataRen.MergeKingdom.Controllers
{

    public class StarterPackPanelController : IDraneDexController
    {
        GameConfig gameConfig;

        PlayerData playerData;

        WorldController worldController;
        ActionController actionController;
        PersistenceManager persistenceManager;
        DraneDex draneDex;
        StoreProvider storeProvider;

        PurchaseVerifier purchaseVerifier;

        DataProvider dataProvider;

        string panelId;
        string stateId;
        /// <summary>
        /// True picks variant 1 (panel, state and tracking suffix) and makes AwardItem use
        /// starterPackOnBuyAction_1 instead of _0.
        /// </summary>
        private bool hasDiscoveredDragoon;
        /// <summary>
        /// Either "_1" or "_0". It is appended to the tracking placement strings so the two
        /// variants can be told apart in funnels.
        /// </summary>
        string funnelSuffix;

        public StarterPackPanelController(WorldController worldController, ActionController actionController, PersistenceManager persistenceManager)
        {

            this.worldController = worldController;
            this.actionController = actionController;

            this.persistenceManager = persistenceManager;

            storeProvider = ServiceLocator.Instance.GetService<StoreProvider>();
            draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            gameConfig = dataProvider.GetGameConfig();

            DraneDexPanelView panelView = draneDex.GetPanelView("starter_pack_0");
            panelView.AssignController(this);
            panelView.GetView<DraneDexButtonView>("buy").AddListener(Buy);
            panelView.GetView<DraneDexButtonView>("close_1").AddListener(Close);
            panelView.GetView<DraneDexButtonView>("close_2").AddListener(Close);

            panelView = draneDex.GetPanelView("starter_pack_1");
            panelView.AssignController(this);
            panelView.GetView<DraneDexButtonView>("buy").AddListener(Buy);
            panelView.GetView<DraneDexButtonView>("close_1").AddListener(Close);
            panelView.GetView<DraneDexButtonView>("close_2").AddListener(Close);

            DraneDexPanelView topBarView = draneDex.GetPanelView("top_bar");
            topBarView.GetView<DraneDexButtonView>("open_starter_pack").AddListener(OpenStarterPack);

            // Update, the trackers and AwardItem all read or write this object, so the load must
            // succeed before any of them run.
            playerData = dataProvider.GetData<PlayerData>("playerData", null);

            // PurchaseVerifier
            purchaseVerifier = new PurchaseVerifier();

            // Update all states and vars
            UpdateHasDiscoveredDragoon();
        }

		/// <summary>
		/// Every store consumable whose type is StarterPack is consumed. OnItemRestored then
		/// decides, per item, whether to grant it.
		/// </summary>
		public void RestoreStarterPackItem()
		{
			foreach (ConsumableItem item in storeProvider.Consumables)
			{
				if (item.itemData.type == StoreItemType.StarterPack) {
					storeProvider.ConsumeItem(item, OnItemRestored);
				}
			}
		}

		void OnItemRestored(StoreItemData storeItemData)
		{
			// A null result grants nothing. A grant happens only for an IAP that is consumable and
			// of StarterPack type, after which the panel closes.
			if (storeItemData == null) {
				return;
			}
			else if (storeItemData.isIAP && storeItemData.isNonConsumable == false && storeItemData.type == StoreItemType.StarterPack) {
				Debug.Log("Awarding item: " + storeItemData.id);

				AwardItem();
                Close();
            }
		}

		/// <summary>
		/// The flags are refreshed first so the opened state matches current discoveries. The store
		/// funnel receives the remaining time truncated to int, while the offer funnel receives the
		/// raw float.
		/// </summary>
		public void OpenStarterPack()
        {
            // update flags
            UpdateHasDiscoveredDragoon();

            draneDex.ChangeState(stateId);
            EconomyTracker.TrackStoreFunnel("starterPackOpen", gameConfig.starterPackId, "in_game" + funnelSuffix, (int)playerData.starterPackRemainingTime);

            StoreItemData storeItemData = storeProvider.GetStoreItemWithID(gameConfig.starterPackId);
            EconomyTracker.TrackOfferFunnel("click", storeItemData.id, playerData.starterPackRemainingTime);
        }

        /// <summary>
        /// Refresh HasDiscoveredDragoon flags
        /// </summary>
        private void UpdateHasDiscoveredDragoon()
        {
            // Discovering any one of these five items is enough to switch to variant 1.
            hasDiscoveredDragoon =
                dataProvider.HasDiscoveredItem("dragoon_summoning_stone_0") ||
                dataProvider.HasDiscoveredItem("dragoon_pedestal") ||
                dataProvider.HasDiscoveredItem("dragoon_pedestal_cracked") ||
                dataProvider.HasDiscoveredItem("dragoon_hut_0") ||
                dataProvider.HasDiscoveredItem("dragoon_hut_1");

            panelId = (hasDiscoveredDragoon ? "starter_pack_1" : "starter_pack_0");
            stateId = (hasDiscoveredDragoon ? "starter_pack_1" : "starter_pack_0");
            funnelSuffix = "_" + (hasDiscoveredDragoon ? 1 : 0);
        }

        public void Update()
        {
            // The timer only runs while the pack is unpurchased and the player has reached
            // starterPackLevelEnable. Otherwise the offer is hidden.
            if (!playerData.starterPackPurchase && (dataProvider.GetPlayerLevel() >= gameConfig.starterPackLevelEnable))
            {
                // Updae time only if it is enabled
                if (playerData.starterPackRemainingTime > 0f)
                {
                    // Unscaled time keeps the countdown independent of Time.timeScale. Example:
                    // 0.01 s remaining with a 0.016 s frame gives -0.006, which is then clamped to
                    // 0.
                    playerData.starterPackRemainingTime -= Time.unscaledDeltaTime;

                    if (playerData.starterPackRemainingTime < 0f)
                    {
                        playerData.starterPackRemainingTime = 0f;
                    }

                    // Fraction of the full offer duration left. For example, 1800 s remaining of a
                    // 3600 s offer gives 0.5.
                    float perc = playerData.starterPackRemainingTime / (float)gameConfig.starterPackTime;
                    UIDataContext.instance.SetValue("game.ui.starter_pack.time_perc", perc);
                    UIDataContext.instance.SetValue("game.ui.starter_pack.time", MergeKingdomUtils.GetFormattedTime(playerData.starterPackRemainingTime));
                }

                // Once the timer reaches 0, the block above is skipped on later frames and this
                // keeps publishing false, so an expired offer stays hidden.
                UIDataContext.instance.SetValue("game.ui.starter_pack.enabled", playerData.starterPackRemainingTime > 0f);
            }
            else
            {
                UIDataContext.instance.SetValue("game.ui.starter_pack.enabled", false);
            }
        }

        void Close()
        {
            draneDex.ChangeState("game");
        }

        bool IsStarterPackStateActive()
        {
            // Compares the current state id against both variant state ids, so either open variant
            // counts.
            return draneDex.currentState.state == "starter_pack_0" || draneDex.currentState.state == "starter_pack_1";
        }

		#region IDraneDexController Implementation

		public override void OnApplicationPause (bool pauseStatus)
		{
			// Resuming from a pause outside a tutorial reruns OnAppear, which refetches the store
			// data.
			if (pauseStatus == false && TutorialSystem.IsTutorialActive() == false) {
				OnAppear ();
			}
		}

		public override void OnRefresh()
        {
            OnDisappear();
            OnAppear();
        }

        public override void OnAppear()
        {
            UIDataContext.instance.SetValue("game.ui.starter_pack.error", false);
            UIDataContext.instance.SetValue("game.ui.starter_pack.panel", false);

            // The loading overlay opens on every call, even while a fetch is already running. The
            // pending fetch's FetchSuccess closes it.
            draneDex.OpenPanelView("loading_transparent", true);

            if (!isFetching)
            {
                isFetching = true;
                // The second callback is for items restored by the store, and each one is granted
                // through AwardItem.
                storeProvider.FetchStoreItem(FetchSuccess, RestoreItemCb);
            }
        }

        private void RestoreItemCb(StoreItemData obj)
        {
            AwardItem();
        }

        /// <summary>
        /// Set in OnAppear and cleared in FetchSuccess, so at most one FetchStoreItem request is
        /// started at a time from this controller.
        /// </summary>
        bool isFetching = false;
        void FetchSuccess(bool success)
        {
            draneDex.ClosePanelView("loading_transparent");
            // Pending starter pack consumables are processed before the fetch result is examined,
            // whether the fetch succeeded or not.
            RestoreStarterPackItem ();
            isFetching = false;
            if (success)
            {
                // Find panel
                StoreItemData storeItem = storeProvider.GetStoreItemWithID(gameConfig.starterPackId);

                if (storeItem != null)
                {
                    UIDataContext.instance.SetValue("game.ui.starter_pack.price", storeItem.priceText);

                    UIDataContext.instance.SetValue("game.ui.starter_pack.error", false);
                    UIDataContext.instance.SetValue("game.ui.starter_pack.panel", true);

                    // The intro animation is triggered only if one of the starter pack states is
                    // the current state. Otherwise only the data-context values change.
                    if (IsStarterPackStateActive())
                        draneDex.GetPanelView(panelId).GetView("animation").GetComponent<Animator>().SetTrigger("start");

                    EconomyTracker.TrackOfferFunnel("pop_up", storeItem.id, playerData.starterPackRemainingTime);
                }
                else
                {
                    UIDataContext.instance.SetValue("game.ui.starter_pack.error", true);
                    UIDataContext.instance.SetValue("game.ui.starter_pack.panel", false);
                }
            }
            else
            {
                UIDataContext.instance.SetValue("game.ui.starter_pack.error", true);
                UIDataContext.instance.SetValue("game.ui.starter_pack.panel", false);
            }
        }

        public override void OnDisappear()
        {
        }

        #endregion

        /// <summary>
        /// Opens the loading overlay, logs click funnels, then purchases through three callbacks.
        /// The error callback closes the overlay, logs the cancel and returns to the game state.
        /// The success callback grants the pack and closes the panel immediately, and only
        /// afterwards verifies the transaction. The verification result therefore only chooses
        /// which tracking events are sent; it does not undo the grant.
        /// </summary>
        void Buy()
        {
            StoreItemData starterPackItem = storeProvider.GetStoreItemWithID(gameConfig.starterPackId);
            draneDex.OpenPanelView("loading_transparent", true);

            EconomyTracker.TrackStoreFunnel("itemClicked", gameConfig.starterPackId, "starter_pack_panel" + funnelSuffix, (int)playerData.starterPackRemainingTime);
            EconomyTracker.TrackOfferFunnel("button_click", starterPackItem.id, playerData.starterPackRemainingTime);

            storeProvider.PurchaseStoreItemWithID(gameConfig.starterPackId, (storeItem) =>
            {
                return true;
            }, (storeError) =>
			{
				draneDex.ClosePanelView("loading_transparent");
                EconomyTracker.TrackStoreFunnel("cancel", gameConfig.starterPackId, "starter_pack_panel" + funnelSuffix, (int)playerData.starterPackRemainingTime);
                Debug.LogError("Could not purchase " + gameConfig.starterPackId + " " + storeError);
                if (starterPackItem.isLimited)
                {
                    EconomyTracker.TrackOfferFunnel("puchase_failed", starterPackItem.id, playerData.starterPackRemainingTime);
                }
                Close();
            }, (storeItem, transactionId) =>
			{
				draneDex.ClosePanelView("loading_transparent");
				AwardItem();
                Close();

                // Verify purchase
                purchaseVerifier.VerifyPurchase(storeItem, transactionId, (success) =>
                {
                    if (success)
                    {
                        EconomyTracker.TrackStoreFunnel("success", gameConfig.starterPackId, "starter_pack_panel" + funnelSuffix, (int)playerData.starterPackRemainingTime);

                        EconomyTracker.TrackOfferFunnel("purchase_completed", starterPackItem.id, playerData.starterPackRemainingTime);

                        // Success
                        Debug.Log("Transaction verified " + transactionId);
                    }
                    else
                    {
                        EconomyTracker.TrackStoreFunnel("cheater_success", gameConfig.starterPackId, "starter_pack_panel" + funnelSuffix, (int)playerData.starterPackRemainingTime);

                        Debug.LogError("Could not verify the transaction " + transactionId);
                        EconomyTracker.TrackOfferFunnel("purchase_completed_cheater", starterPackItem.id, playerData.starterPackRemainingTime);
                    }
                });
            });
        }

        void AwardItem()
        {
            // The variant flag picks which configured action grants the pack. The action is
            // spawned at the keep object's position.
            string triggerId = (hasDiscoveredDragoon ? gameConfig.starterPackOnBuyAction_1 : gameConfig.starterPackOnBuyAction_0);
            actionController.HandleAction(triggerId, null, MergeKingdomUtils.GetKeepObject().GetPosition());

            // Setting this flag makes Update stop the countdown and publish the offer as disabled.
            // The save then persists it.
            playerData.starterPackPurchase = true;

            persistenceManager.SavePlayerData();
        }
    }
}
