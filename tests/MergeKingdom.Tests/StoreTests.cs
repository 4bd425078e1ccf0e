using System.Collections.Generic;
using BrataRen.Framework.Services.Store;
using BrataRen.MergeKingdom.Data;
using Newtonsoft.Json;
using Prime31;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class StoreTests
    {
        static StoreProvider FetchedStore()
        {
            var items = JsonConvert.DeserializeObject<StoreItemDataRoot>(Resources.Load<TextAsset>("Data/default/shop_currency_data").text).root;
            var store = new StoreProvider(items);
            bool fetched = false;
            store.FetchStoreItem(success => fetched = success, item => { });
            Assert.True(fetched);
            return store;
        }

        [Fact]
        public void PurchaseIsRefusedUnpaid()
        {
            var store = FetchedStore();
            StoreError? error = null;
            StoreItemData bought = null;

            store.PurchaseStoreItemWithID("gem_pack_0", item => true, e => error = e, (item, transactionId) => bought = item);

            Assert.Equal(StoreError.PurchaseFailed, error);
            Assert.Null(bought);
            Assert.Empty(store.Consumables);
            store.Destroy();
        }

        [Fact]
        public void PurchaseSucceedsOnceAfterTheTestMarksItPaid()
        {
            var store = FetchedStore();
            StoreError? error = null;
            StoreItemData bought = null;
            string transaction = null;

            GoogleIAB.markPaid("gem_pack_0");
            store.PurchaseStoreItemWithID("gem_pack_0", item => true, e => error = e, (item, transactionId) => { bought = item; transaction = transactionId; });

            Assert.Null(error);
            Assert.Equal(StoreItemType.GemPack, bought.type);
            Assert.Equal(100, bought.amount);
            Assert.Equal(bought.purchaseData.orderId, transaction);
            Assert.Empty(store.Consumables);

            bought = null;
            store.PurchaseStoreItemWithID("gem_pack_0", item => true, e => error = e, (item, transactionId) => bought = item);
            Assert.Equal(StoreError.PurchaseFailed, error);
            Assert.Null(bought);
            store.Destroy();
        }
    }
}
