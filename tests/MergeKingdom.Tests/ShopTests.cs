/*
 * Checks the item shop, timed shop, currency shop, starter pack and dupe purchase by clicking
 * through a running game. Results are read from the player object, the GUI state machine, UI-bound
 * values and the JSON written on quit. The Click helper asserts that every click lands, so a wrong
 * path fails at that click, with the path as the message. Store packs succeed only after
 * GoogleIAB.markPaid has been called for their id; otherwise the purchase is refused. A new game
 * starts with 50 gems, which several asserts below count from.
 */
using System.IO;
using System.Linq;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using Entitas;
using Newtonsoft.Json.Linq;
using Prime31;
using Xunit;

namespace MergeKingdom.Tests
{
    public class ShopTests
    {
        private const string ShopItem = "MergeKingdomMain/shop_popup/shopListComponentBindingRect/content/game.ui.shop.item_list.";
        private const string TimedItem = "MergeKingdomMain/shop_popup/shopListComponentBindingRect/content/game.ui.shop.timed_item_list.";
        private const string StoreItem = "MergeKingdomMain/currency_shop_panel/shopListComponentBindingRect/content/game.ui.currency_shop.items_list.";
        /// <summary>
        /// Product id that the paid starter-pack test marks before buying.
        /// </summary>
        private const string StarterPackId = "com.brataren.mergekingdom.starterpack";

        private static DataProvider Data()
        {
            return ServiceLocator.Instance.GetService<DataProvider>();
        }

        private static DraneDex Gui()
        {
            return ServiceLocator.Instance.GetService<DraneDex>();
        }

        private static T Ui<T>(string path)
        {
            return UIDataContext.instance.GetValue<T>(path);
        }

        private static void Click(Host.Host host, string path)
        {
            Assert.True(host.Click(path), path);
        }

        /// <summary>
        /// Clicks the top-bar shop button and, when given, a tab toggle, then waits 0.2 seconds for
        /// the panel to settle.
        /// </summary>
        private static void OpenShop(Host.Host host, string tab = null)
        {
            Click(host, "MergeKingdomMain/top_bar/shopButton");
            if (tab != null)
                Click(host, "MergeKingdomMain/shop_popup/betterToggleGroup/" + tab);
            host.Wait(0.2f);
        }

        /// <summary>
        /// All entities with a Dupe component, the offers to buy a copy of a merged object.
        /// </summary>
        private static Entity[] Dupes()
        {
            return Pools.sharedInstance.game.GetEntities(GameMatcher.Dupe);
        }

        [Fact]
        public void ItemShopSellsAGoldAndAGemItemOntoTheBoardAndInflatesTheNextPrice()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            GameRun.Player().playerSoftCurrency = 100;
            OpenShop(host, "itemGroupToggle");
            Assert.Equal("shop_popup", Gui().currentState.state);
            Assert.Equal("ITEM", Ui<string>("game.ui.shop.tab"));
            // An item starts as waitingForUnlock; the first click only unlocks it (gold stays
            // 100), and the second click buys it.
            Assert.Equal("waitingForUnlock", Ui<string>("game.ui.shop.item_list.0.itemState"));

            Click(host, ShopItem + "0");
            Assert.Equal("canAfford", Ui<string>("game.ui.shop.item_list.0.itemState"));
            Assert.Equal(100d, GameRun.Player().playerSoftCurrency);
            Click(host, ShopItem + "0");
            // Item 1 is unlocked and then bought the same way, with gems.
            Click(host, ShopItem + "1");
            Click(host, ShopItem + "1");

            // Prices rise after a purchase: gold goes from 100 to 50, so item 0 cost 50 and now
            // costs 55; gems go from 50 to 45, so item 1 cost 5 and now costs 6.
            Assert.Equal(55d, Ui<double>("game.ui.shop.item_list.0.cost"));
            Assert.Equal(6d, Ui<double>("game.ui.shop.item_list.1.cost"));
            // Quit saves and returns the save JSON, which holds currencies, unlocked ids,
            // per-object purchase counts and the objects on the map.
            JObject save = GameRun.Quit(host, saveDir);
            Assert.Equal(50, (int)save["playerSoftCurrency"]);
            Assert.Equal(45, (int)save["playerHardCurrency"]);
            Assert.Equal(new[] { "stone_1", "stone_2" }, save["unlockedShopObjectsId"].Values<string>());
            Assert.Equal(1, (int)save["objectPurchaseCount"]["stone_1"]);
            Assert.Equal(1, (int)save["objectPurchaseCount"]["stone_2"]);
            var objects = save["playerMapData"][0]["playerMapObjects"];
            // The board counts include objects that were already on the map at the start.
            Assert.Equal(4, objects.Count(o => (string)o["id"] == "stone_1"));
            Assert.Equal(1, objects.Count(o => (string)o["id"] == "stone_2"));
        }

        [Fact]
        public void ItemShopSendsThePlayerToTheCurrencyShopWithoutGoldAndSellsNothingOnAFullLand()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            OpenShop(host, "itemGroupToggle");
            // With no gold, the click that would buy sends the player to the currency shop, and no
            // purchase is recorded.
            Click(host, ShopItem + "0");
            Click(host, ShopItem + "0");
            Assert.Equal("currency_shop_popup", Gui().currentState.state);
            Assert.Empty(GameRun.Player().objectPurchaseCount);

            Click(host, "MergeKingdomMain/currency_shop_panel/close");
            GameRun.Player().playerSoftCurrency = 100;
            // Locking every cell leaves no place for a bought item; item 0 is already unlocked, so
            // one click tries to buy, and nothing is charged or counted.
            GridController grid = ServiceLocator.Instance.GetService<PersistenceManager>().gridController;
            for (int row = 0; row < grid.rows; row++)
                for (int col = 0; col < grid.columns; col++)
                    grid.GetCell(row, col).IsLocked = true;
            OpenShop(host);
            Click(host, ShopItem + "0");
            Assert.Equal("shop_popup", Gui().currentState.state);
            Assert.Equal(100d, GameRun.Player().playerSoftCurrency);
            Assert.Empty(GameRun.Player().objectPurchaseCount);
        }

        [Fact]
        public void TimedShopCountsDownSellsItsStockKeepsThePriceWhenSoldOutAndRefreshesOnce()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            // One frame lets the timed shop set up; its refresh count starts at 1.
            host.Frame();
            Assert.Equal(1, GameRun.Player().refreshCountDilyShop);
            float before = Data().GetTimedShopItemsRemainingTime();
            host.Wait(1f);
            float remaining = Data().GetTimedShopItemsRemainingTime();
            // Allows slack around one second for frame timing; the UI shows the same remaining
            // time, formatted.
            Assert.InRange(before - remaining, 0.9f, 1.3f);
            Assert.Equal(MergeKingdomUtils.GetFormattedTime(remaining), Ui<string>("ui.timed_shop.remainTime"));

            GameRun.Player().playerSoftCurrency = 100;
            OpenShop(host);
            Assert.Equal("timed_stone_1", Ui<string>("game.ui.shop.timed_item_list.0.id"));
            // One timed_stone_1 costs 20 gold (100 to 80) and leaves 1 in slot 0.
            Click(host, TimedItem + "0");
            Assert.Equal(80d, GameRun.Player().playerSoftCurrency);
            Assert.Equal(1, Data().GetNumTimedObjectRemaining(0));
            // Forcing the slot's stock to 0 makes the next click buy nothing: gold stays 80 and
            // the purchase count stays 1.
            GameRun.Player().timedShopSlots[0].numRemaining = 0;
            Click(host, TimedItem + "0");
            Assert.Equal(80d, GameRun.Player().playerSoftCurrency);
            Assert.Equal(1, GameRun.Player().objectPurchaseCount["timed_stone_1"]);

            // Nearly expiring the timer and waiting 0.5 seconds runs one refresh: the count goes
            // to 2, the timer restarts at about 3600 and slot 0 holds 2.
            Data().SetTimedShopItemsRemainingTime(0.01f);
            host.Wait(0.5f);
            Assert.Equal(2, GameRun.Player().refreshCountDilyShop);
            Assert.InRange(Data().GetTimedShopItemsRemainingTime(), 3599f, 3600f);
            Assert.Equal(2, Data().GetNumTimedObjectRemaining(0));
        }

        [Fact]
        public void CurrencyShopSellsACoinPackForGemsAndRefusesTheUnpaidGemPackAndAPackBeyondTheGems()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            Click(host, "MergeKingdomMain/top_bar/openCurrencyShop");
            host.Wait(0.3f);
            Assert.Equal("currency_shop_popup", Gui().currentState.state);
            Assert.Equal(new[] { "gem_pack_0", "coin_pack_0", "coin_pack_1" },
                Enumerable.Range(0, 3).Select(i => Ui<string>("game.ui.currency_shop.items_list." + i + ".id")));

            // gem_pack_0 is a store pack not marked paid, and coin_pack_1 costs more than the 50
            // gems held; both are refused without leaving the panel or counting a pack.
            Click(host, StoreItem + "0");
            Click(host, StoreItem + "2");
            Assert.Equal("currency_shop_popup", Gui().currentState.state);
            Assert.Equal(50, GameRun.Player().playerHardCurrency);
            Assert.Empty(GameRun.Player().packsPurchaseCount);

            // coin_pack_0 is paid in gems (50 to 40), leaves 250 gold, is counted once and returns
            // the GUI to game.
            Click(host, StoreItem + "1");
            Assert.Equal("game", Gui().currentState.state);
            Assert.Equal(40, GameRun.Player().playerHardCurrency);
            Assert.Equal(250d, GameRun.Player().playerSoftCurrency);
            Assert.Equal(1, GameRun.Player().packsPurchaseCount["coin_pack_0"]);
        }

        [Fact]
        public void StarterPackCountsDownAndIsRefusedUnpaid()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            // The starter-pack offer counts down in real time, within the same timing slack as the
            // timed shop.
            float before = GameRun.Player().starterPackRemainingTime;
            host.Wait(1f);
            Assert.InRange(before - GameRun.Player().starterPackRemainingTime, 0.9f, 1.3f);
            Assert.True(Ui<bool>("game.ui.starter_pack.enabled"));

            Click(host, "MergeKingdomMain/top_bar/open_starter_pack");
            Assert.Equal("starter_pack_0", Gui().currentState.state);
            Assert.True(Ui<bool>("game.ui.starter_pack.panel"));
            // Unpaid, buying closes the panel back to game, and the pack is neither recorded nor
            // credited.
            Click(host, "MergeKingdomMain/starter_pack_0/buy");

            Assert.Equal("game", Gui().currentState.state);
            Assert.False(GameRun.Player().starterPackPurchase);
            Assert.Equal(50, GameRun.Player().playerHardCurrency);
        }

        [Fact]
        public void StarterPackMarkedPaidRunsItsActionAndIsSaved()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            Click(host, "MergeKingdomMain/top_bar/open_starter_pack");
            // Marked paid before the buy click, the pack is saved as bought and gems rise from 50
            // to 150.
            GoogleIAB.markPaid(StarterPackId);
            Click(host, "MergeKingdomMain/starter_pack_0/buy");

            Assert.Equal("game", Gui().currentState.state);
            JObject save = GameRun.Quit(host, saveDir);
            Assert.True((bool)save["starterPackPurchase"]);
            Assert.Equal(150, (int)save["playerHardCurrency"]);
        }

        [Fact]
        public void MergeDupeIsRefusedWithTooFewGemsAndBoughtForItsPrice()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            // Dragging the object at 13 15 onto 11 15 leaves one dupe offer for stone_2 at row 11,
            // priced 5 gems.
            host.Command("drag cell 13 15 cell 11 15");
            host.Wait(0.5f);
            Entity dupe = Assert.Single(Dupes());
            Assert.Equal("stone_2", dupe.dupe.dupedObjectId);
            Assert.Equal(5, dupe.dupe.dupePrice);
            Assert.Equal(11, dupe.grid.cell.row);

            // With 3 gems, below the price of 5, buying sends the player to the currency shop and
            // leaves the gems and the dupe as they were.
            GameRun.Player().playerHardCurrency = 3;
            host.Command("tap cell 11 15");
            Assert.Contains("dupe_popup", Gui().stateActivePanels);
            Assert.Equal(5, Ui<int>("ui.popup.dupe.price"));
            Click(host, "MergeKingdomMain/dupe_popup/buy");
            Assert.Equal("currency_shop_popup", Gui().currentState.state);
            Assert.Equal(3, GameRun.Player().playerHardCurrency);
            Assert.Single(Dupes());

            // With 50 gems the second attempt costs 5, removes the dupe and places stone_2 in cell
            // 11 15.
            GameRun.Player().playerHardCurrency = 50;
            Click(host, "MergeKingdomMain/currency_shop_panel/close");
            host.Wait(0.5f);
            host.Command("tap cell 11 15");
            Click(host, "MergeKingdomMain/dupe_popup/buy");
            Assert.Equal(45, GameRun.Player().playerHardCurrency);
            Assert.Empty(Dupes());
            Entity bought = ServiceLocator.Instance.GetService<PersistenceManager>().gridController.GetCell(11, 15).GetOccupant();
            Assert.Equal("stone_2", bought.gameObject.id);
        }
    }
}
