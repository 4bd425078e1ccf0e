/*
 * Tests StoreProvider on the currency-shop data loaded from Resources, and PurchaseVerifier on its
 * results. FetchedStore asserts its flag right after FetchStoreItem, so the fetch callback has to
 * run before that call returns. A purchase goes through only after GoogleIAB.markPaid for its id,
 * and only once per mark. Each test destroys its store at the end.
 */
using System;
using BrataRen.DungeonRaiders.Shopping;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.GameBackend;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Services.User;
using BrataRen.MergeKingdom.Data;
using Newtonsoft.Json;
using GameSparks.Core;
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

            // Not marked paid, the purchase fails with PurchaseFailed, the success callback never
            // runs and no consumable is left.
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

            // The bought item is the 100-gem pack, and its transaction id is the order id in its
            // purchase data.
            GoogleIAB.markPaid("gem_pack_0");
            store.PurchaseStoreItemWithID("gem_pack_0", item => true, e => error = e, (item, transactionId) => { bought = item; transaction = transactionId; });

            Assert.Null(error);
            Assert.Equal(StoreItemType.GemPack, bought.type);
            Assert.Equal(100, bought.amount);
            Assert.Equal(bought.purchaseData.orderId, transaction);
            Assert.Empty(store.Consumables);

            bought = null;
            // A second purchase without a new mark is refused again.
            store.PurchaseStoreItemWithID("gem_pack_0", item => true, e => error = e, (item, transactionId) => bought = item);
            Assert.Equal(StoreError.PurchaseFailed, error);
            Assert.Null(bought);
            store.Destroy();
        }
    
        [Fact]
        public void PaidPurchaseIsNotVerifiedWithoutAVerificationServer()
        {
            // The replies variable is cleared, the GameSparks state is reset and the user and
            // backend services are registered before one frame runs.
            Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, null);
            var host = GameRun.Start("DraneDexMain");
            GS.Reset();
            ServiceLocator.Instance.AddService<IUserService>(new UserService());
            ServiceLocator.Instance.AddService<IGameBackendService>(new GameBackendService());
            host.Frame();

            var store = FetchedStore();
            StoreItemData bought = null;
            string transaction = null;
            GoogleIAB.markPaid("gem_pack_0");
            store.PurchaseStoreItemWithID("gem_pack_0", item => true, e => { }, (item, transactionId) => { bought = item; transaction = transactionId; });

            bool? forged = null;
            // A made-up transaction id is rejected; the result is checked right after the call
            // with no frame between.
            new PurchaseVerifier().VerifyPurchase(bought, "GPA.forged", success => forged = success);
            Assert.Equal(false, forged);

            bool? verified = null;
            new PurchaseVerifier().VerifyPurchase(bought, transaction, success => verified = success);
            // The real transaction's check gets one frame and still reports false here.
            host.Frame();
            Assert.Equal(false, verified);
            store.Destroy();
        }
    }
}
