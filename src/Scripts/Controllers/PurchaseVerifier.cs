/*
 * Checks a Google Play purchase with the game backend and reports true or false through
 * onVerified.
 */
using System;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Services.GameBackend.GameAction;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Data;
using GameSparks.Core;
using Prime31;
using UnityEngine;

namespace BrataRen.DungeonRaiders.Shopping
{
	public class PurchaseVerifier
	{
		public void VerifyPurchase(StoreItemData storeItem, string transactionId, Action<bool> onVerified)
		{
			GooglePurchase purchase = storeItem.purchaseData;
			// Fails locally, without sending a request, when the item has no purchase or the
			// transaction id differs from the stored order id.
			if (purchase == null || purchase.orderId != transactionId)
			{
				onVerified(false);
				return;
			}

			var request = new GameActionRemoteRequest("verifyPurchase", new GSRequestData()
				.AddString("productId", storeItem.id)
				.AddString("transactionId", transactionId)
				.AddString("signedData", purchase.originalJson)
				.AddString("signature", purchase.signature));

			MergeKingdomServices.GetGBSActionModule().Do(request, delegate(GameActionRemoteResponse resp)
			{
				// True only if the response has data, marks the purchase verified and echoes the
				// same transaction id. A backend error also reports false.
				onVerified(resp.Data != null && resp.Data.GetBoolean("verified") == true && resp.Data.GetString("transactionId") == transactionId);
			}, delegate(GameBackendServiceException ex)
			{
				Debug.LogError("Purchase verification failed: " + ex.Message);
				onVerified(false);
			});
		}
	}
}
