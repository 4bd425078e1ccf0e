// Stand-in for Prime31's Google Play billing plug-in: no store and no payment behind it. Every purchase fails
// as unpaid, except one purchase of a product that a test has marked paid with markPaid; the products it
// reports carry their id only, and it owns only the purchases it let through until they are consumed.
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
    public static class GoogleIAB
    {
        private const int BILLING_RESPONSE_RESULT_USER_CANCELED = 1;
        private const int BILLING_RESPONSE_RESULT_ERROR = 6;

        private static readonly object gate = new object();
        private static readonly Dictionary<string, int> paid = new Dictionary<string, int>();
        private static readonly List<GooglePurchase> owned = new List<GooglePurchase>();
        private static bool bound;
        private static int orderCount;

        public static void markPaid(string sku)
        {
            lock (gate)
            {
                int count;
                paid.TryGetValue(sku, out count);
                paid[sku] = count + 1;
            }
        }

        public static void init(string publicKey)
        {
            bound = true;
            GoogleIABManager.OnBillingSupported();
        }

        public static void unbindService()
        {
            bound = false;
        }

        public static void queryInventory(string[] skus)
        {
            if (!bound)
            {
                GoogleIABManager.OnQueryInventoryFailed("Billing service is not bound");
                return;
            }
            List<GooglePurchase> purchases;
            lock (gate)
            {
                purchases = owned.Where(p => skus.Contains(p.productId)).ToList();
            }
            List<GoogleSkuInfo> skuInfos = skus.Select(sku => new GoogleSkuInfo { productId = sku, price = string.Empty, priceCurrencyCode = string.Empty }).ToList();
            GoogleIABManager.OnQueryInventorySucceeded(purchases, skuInfos);
        }

        public static void purchaseProduct(string sku)
        {
            if (!bound)
            {
                GoogleIABManager.OnPurchaseFailed("Billing service is not bound", BILLING_RESPONSE_RESULT_ERROR);
                return;
            }
            GooglePurchase purchase = null;
            lock (gate)
            {
                int count;
                if (paid.TryGetValue(sku, out count) && count > 0)
                {
                    paid[sku] = count - 1;
                    orderCount++;
                    string orderId = "GPA.0000-0000-0000-" + orderCount.ToString("00000");
                    purchase = new GooglePurchase
                    {
                        orderId = orderId,
                        productId = sku,
                        signature = string.Empty,
                        originalJson = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + sku + "\",\"purchaseState\":0}"
                    };
                    owned.Add(purchase);
                }
            }
            if (purchase == null)
            {
                GoogleIABManager.OnPurchaseFailed("Purchase of " + sku + " was not paid", BILLING_RESPONSE_RESULT_USER_CANCELED);
                return;
            }
            GoogleIABManager.OnPurchaseSucceeded(purchase);
        }

        public static void consumeProduct(string sku)
        {
            GooglePurchase purchase;
            lock (gate)
            {
                purchase = bound ? owned.FirstOrDefault(p => p.productId == sku) : null;
                if (purchase != null) owned.Remove(purchase);
            }
            if (purchase == null)
            {
                GoogleIABManager.OnConsumePurchaseFailed("Item not owned: " + sku);
                return;
            }
            GoogleIABManager.OnConsumePurchaseSucceeded(purchase);
        }
    }
}
