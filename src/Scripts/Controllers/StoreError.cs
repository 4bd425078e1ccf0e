/*
 * Reasons a store request can fail, passed to the purchase error callbacks.
 */
namespace BrataRen.Framework.Services.Store
{
	public enum StoreError
	{
		BillingNotAvailable,
		ItemNotFound,
		PurchaseNotAllowed,
		PurchaseInProgress,
		PurchaseFailed,
		ConsumeFailed
	}
}
