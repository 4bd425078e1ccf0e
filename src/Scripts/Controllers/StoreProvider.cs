/*
 * Wraps Google Play billing for the store items: it initializes billing, queries the inventory to
 * fill in store details and restore owned items, buys products and consumes purchases. Each
 * request stores its callback in a field, and the matching billing event later takes it, clears it
 * and calls it, so at most one init, fetch or purchase callback is held at a time. Consume
 * callbacks wait in a list keyed by product id. Consumable purchases stay in a list until a
 * consume succeeds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.Logger;
using BrataRen.MergeKingdom.Data;
using Prime31;

namespace BrataRen.Framework.Services.Store
{
	public class StoreProvider : AbstractService
	{
		/// <summary>
		/// Never null after construction; a null list passed in becomes an empty one.
		/// </summary>
		public List<StoreItemData> storeItems;

		private readonly List<ConsumableItem> consumables = new List<ConsumableItem>();
		/// <summary>
		/// Consume callbacks keyed by product id, kept in the order they were requested.
		/// </summary>
		private readonly List<KeyValuePair<string, Action<GooglePurchase>>> pendingConsumes = new List<KeyValuePair<string, Action<GooglePurchase>>>();
		private bool isInitialized;
		private Action<bool> initCallback;
		private Action<bool> fetchCallback;
		private Action<StoreItemData> restoreCallback;
		private StoreItemData purchasingItem;
		private Action<StoreError> purchaseErrorCallback;
		private Action<StoreItemData, string> purchaseSuccessCallback;

		public StoreProvider(List<StoreItemData> storeItems) : base(null)
		{
			this.storeItems = storeItems ?? new List<StoreItemData>();

			// The handlers stay subscribed for the object's lifetime, and Destroy removes the same
			// ones.
			GoogleIABManager.billingSupportedEvent += OnBillingSupported;
			GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
			GoogleIABManager.queryInventorySucceededEvent += OnQueryInventorySucceeded;
			GoogleIABManager.queryInventoryFailedEvent += OnQueryInventoryFailed;
			GoogleIABManager.purchaseSucceededEvent += OnPurchaseSucceeded;
			GoogleIABManager.purchaseFailedEvent += OnPurchaseFailed;
			GoogleIABManager.consumePurchaseSucceededEvent += OnConsumePurchaseSucceeded;
			GoogleIABManager.consumePurchaseFailedEvent += OnConsumePurchaseFailed;
		}

		public List<ConsumableItem> Consumables
		{
			// Returns a copy, so callers cannot change the internal list.
			get { return new List<ConsumableItem>(consumables); }
		}

		public override void Destroy()
		{
			GoogleIABManager.billingSupportedEvent -= OnBillingSupported;
			GoogleIABManager.billingNotSupportedEvent -= OnBillingNotSupported;
			GoogleIABManager.queryInventorySucceededEvent -= OnQueryInventorySucceeded;
			GoogleIABManager.queryInventoryFailedEvent -= OnQueryInventoryFailed;
			GoogleIABManager.purchaseSucceededEvent -= OnPurchaseSucceeded;
			GoogleIABManager.purchaseFailedEvent -= OnPurchaseFailed;
			GoogleIABManager.consumePurchaseSucceededEvent -= OnConsumePurchaseSucceeded;
			GoogleIABManager.consumePurchaseFailedEvent -= OnConsumePurchaseFailed;
		}

		public void Init(Action<bool> onComplete)
		{
			// After the first success, later calls answer at once without calling billing again.
			if (isInitialized)
			{
				onComplete(true);
				return;
			}

			initCallback = onComplete;
			// The public key comes from the context data under ctx/store.
			GoogleIAB.init(Context.Context.GetInstance().GetData("ctx/store", "googlePublicKey") as string);
		}

		public StoreItemData GetStoreItemWithID(string id)
		{
			return storeItems.Find(item => item.id == id);
		}

		public void FetchStoreItem(Action<bool> onComplete, Action<StoreItemData> onRestored)
		{
			Init(delegate(bool success)
			{
				if (!success)
				{
					onComplete(false);
					return;
				}

				fetchCallback = onComplete;
				restoreCallback = onRestored;
				// Only IAP items are queried, and the callbacks are stored only after init
				// succeeds.
				GoogleIAB.queryInventory(storeItems.Where(item => item.isIAP).Select(item => item.id).ToArray());
			});
		}

		public void PurchaseStoreItemWithID(string id, Func<StoreItemData, bool> canPurchase, Action<StoreError> onError, Action<StoreItemData, string> onSuccess)
		{
			StoreItemData storeItem = GetStoreItemWithID(id);
			// The checks run in this order: unknown or non-IAP item, billing not ready, another
			// purchase pending, then the caller's own canPurchase.
			if (storeItem == null || !storeItem.isIAP)
			{
				onError(StoreError.ItemNotFound);
				return;
			}

			if (!isInitialized)
			{
				onError(StoreError.BillingNotAvailable);
				return;
			}

			if (purchasingItem != null)
			{
				onError(StoreError.PurchaseInProgress);
				return;
			}

			if (!canPurchase(storeItem))
			{
				onError(StoreError.PurchaseNotAllowed);
				return;
			}

			// These stay stored until a purchase success or failure event clears them.
			purchasingItem = storeItem;
			purchaseErrorCallback = onError;
			purchaseSuccessCallback = onSuccess;
			GoogleIAB.purchaseProduct(storeItem.id);
		}

		public void ConsumeItem(ConsumableItem item, Action<StoreItemData> onConsumed)
		{
			// The callback gets null on failure, or the item's data once the item is consumed and
			// has left the consumables list.
			pendingConsumes.Add(new KeyValuePair<string, Action<GooglePurchase>>(item.itemData.id, delegate(GooglePurchase purchase)
			{
				if (purchase == null)
				{
					onConsumed(null);
					return;
				}

				consumables.Remove(item);
				onConsumed(item.itemData);
			}));
			GoogleIAB.consumeProduct(item.itemData.id);
		}

		void OnBillingSupported()
		{
			// Ignores the event when no init is pending.
			if (initCallback == null)
			{
				return;
			}

			isInitialized = true;
			// The callback is cleared before it runs, so a callback that calls Init again is not
			// overwritten afterwards.
			Action<bool> callback = initCallback;
			initCallback = null;
			callback(true);
		}

		void OnBillingNotSupported(string error)
		{
			if (initCallback == null)
			{
				return;
			}

			GGLogger.GetLogWriter("Store").Warning("Billing not supported: " + error);
			Action<bool> callback = initCallback;
			initCallback = null;
			callback(false);
		}

		void OnQueryInventorySucceeded(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
		{
			if (fetchCallback == null)
			{
				return;
			}

			// Fills in store details for each returned product that is known locally.
			foreach (GoogleSkuInfo sku in skus)
			{
				StoreItemData storeItem = GetStoreItemWithID(sku.productId);
				if (storeItem != null)
				{
					storeItem.PopulateFromStore(sku);
				}
			}

			// The consumables list is rebuilt from the owned purchases on every fetch.
			consumables.Clear();
			foreach (GooglePurchase purchase in purchases)
			{
				StoreItemData storeItem = GetStoreItemWithID(purchase.productId);
				if (storeItem == null)
				{
					continue;
				}

				storeItem.purchaseData = purchase;
				// Owned non-consumables are marked purchased and reported as restored; other owned
				// items wait to be consumed.
				if (storeItem.isNonConsumable)
				{
					storeItem.isPurchased = true;
					restoreCallback(storeItem);
				}
				else
				{
					consumables.Add(new ConsumableItem(storeItem, purchase));
				}
			}

			Action<bool> callback = fetchCallback;
			fetchCallback = null;
			restoreCallback = null;
			callback(true);
		}

		void OnQueryInventoryFailed(string error)
		{
			if (fetchCallback == null)
			{
				return;
			}

			GGLogger.GetLogWriter("Store").Warning("Query inventory failed: " + error);
			Action<bool> callback = fetchCallback;
			fetchCallback = null;
			restoreCallback = null;
			callback(false);
		}

		void OnPurchaseSucceeded(GooglePurchase purchase)
		{
			// Ignores the event when no purchase is pending or when it is for a different product.
			if (purchasingItem == null || purchasingItem.id != purchase.productId)
			{
				return;
			}

			StoreItemData storeItem = purchasingItem;
			Action<StoreError> onError = purchaseErrorCallback;
			Action<StoreItemData, string> onSuccess = purchaseSuccessCallback;
			// Cleared before the callbacks run, so a new purchase can start from inside them.
			ClearPurchase();

			storeItem.purchaseData = purchase;
			if (storeItem.isNonConsumable)
			{
				storeItem.isPurchased = true;
				// A non-consumable succeeds at once and is reported with the order id.
				onSuccess(storeItem, purchase.orderId);
				return;
			}

			ConsumableItem consumable = new ConsumableItem(storeItem, purchase);
			consumables.Add(consumable);
			// For a consumable, success is reported only after the consume completes; a failed
			// consume reports ConsumeFailed instead.
			pendingConsumes.Add(new KeyValuePair<string, Action<GooglePurchase>>(storeItem.id, delegate(GooglePurchase consumed)
			{
				if (consumed == null)
				{
					onError(StoreError.ConsumeFailed);
					return;
				}

				consumables.Remove(consumable);
				onSuccess(storeItem, purchase.orderId);
			}));
			GoogleIAB.consumeProduct(storeItem.id);
		}

		void OnPurchaseFailed(string error, int response)
		{
			if (purchasingItem == null)
			{
				return;
			}

			GGLogger.GetLogWriter("Store").Warning("Purchase of " + purchasingItem.id + " failed (" + response + "): " + error);
			Action<StoreError> onError = purchaseErrorCallback;
			ClearPurchase();
			onError(StoreError.PurchaseFailed);
		}

		void OnConsumePurchaseSucceeded(GooglePurchase purchase)
		{
			// Matches the first pending consume for the product; an event with no match is
			// ignored.
			int index = pendingConsumes.FindIndex(pending => pending.Key == purchase.productId);
			if (index >= 0)
			{
				Action<GooglePurchase> callback = pendingConsumes[index].Value;
				pendingConsumes.RemoveAt(index);
				callback(purchase);
			}
		}

		void OnConsumePurchaseFailed(string error)
		{
			// The failure event carries no product id, so it is applied to the oldest pending
			// consume.
			if (pendingConsumes.Count == 0)
			{
				return;
			}

			GGLogger.GetLogWriter("Store").Warning("Consume of " + pendingConsumes[0].Key + " failed: " + error);
			Action<GooglePurchase> callback = pendingConsumes[0].Value;
			pendingConsumes.RemoveAt(0);
			callback(null);
		}

		void ClearPurchase()
		{
			purchasingItem = null;
			purchaseErrorCallback = null;
			purchaseSuccessCallback = null;
		}
	}
}
