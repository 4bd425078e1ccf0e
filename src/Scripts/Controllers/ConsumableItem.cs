/*
 * Pairs a store item with its Google Play purchase record so the purchase can be consumed later.
 */
using BrataRen.MergeKingdom.Data;
using Prime31;

namespace BrataRen.Framework.Services.Store
{
	public class ConsumableItem
	{
		public StoreItemData itemData;
		public GooglePurchase purchase;

		public ConsumableItem(StoreItemData itemData, GooglePurchase purchase)
		{
			this.itemData = itemData;
			this.purchase = purchase;
		}
	}
}
