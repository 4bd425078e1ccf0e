/*
 * Holds store catalogue entries that are deserialized as a list under root, with Newtonsoft
 * reading and writing the item type as its enum name. PopulateFromStore takes a Google Play SKU
 * record and fills the display fields. IAP items show the store's own price string, while other
 * items format their numeric price. The store currency code is copied into three fields, and the
 * SKU is kept on the item.
 */
using System;
using UnityEngine;
using Prime31;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace BrataRen.MergeKingdom.Data
{
    [Serializable]
    public class StoreItemDataRoot
    {
        public System.Collections.Generic.List<StoreItemData> root;
    }

    [Serializable]
    public class StoreItemData
    {
        public string id;
        public string title;
        public string iconPath;
        public double price;
        public int amount;
        public string amountFormatted;
        public bool isPurchased;
        public double amountMult;
        public bool isDailyGemPack;
        public bool isIAP;
        public bool isLimited;
        public int limitedPurchaseAmount;
        public bool isNonConsumable;
        [JsonConverter(typeof(StringEnumConverter))]
        public StoreItemType type;
        public string currencyCode;

        public int tierPrice;
        public bool showInShop;
        public int tier;

        //UI
        public string priceText;
        public string currencySymbol;
        public string currencyText;
        public string amountIcon;
        public string priceIcon;

        public string dealText;

        public GoogleSkuInfo storeData;
        public GooglePurchase purchaseData;

        public void PopulateFromStore(GoogleSkuInfo androidSKU)
        {
            Debug.Log("Populate from store: " + androidSKU);

            // The "##" format rounds to a whole number with no decimals, so 4.99 gives "5", and
            // zero gives an empty string.
            priceText = (isIAP) ? androidSKU.price : price.ToString("##");
            currencySymbol = androidSKU.priceCurrencyCode;
            currencyText = androidSKU.priceCurrencyCode;
            currencyCode = androidSKU.priceCurrencyCode;
            storeData = androidSKU;
        }
    }
}
