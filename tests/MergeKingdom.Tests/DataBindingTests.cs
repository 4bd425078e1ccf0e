/*
 * Checks that values written into the UI data context reach bound Unity text components, that a
 * relative binding under a root path follows a single list item, and that object lists become
 * indexed context paths. Each HUD test starts a host on "DraneDexMain", writes values through
 * UIDataContext's static setters, and then spawns the binding HUD prefab. The prefab only picks up
 * a value once the host runs a frame, so every later change is followed by host.Frame() before the
 * text is checked.
 */
using System.Collections.Generic;
using BrataRen.Framework.DataBinding.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MergeKingdom.Tests
{
    public class DataBindingTests
    {
        /// <summary>
        /// Plain object whose public fields the object-list loader writes under each item's path;
        /// the nested badges list gets its own indexed sub-paths, so entry 1's second badge lands
        /// at items_list.1.badges.1.
        /// </summary>
        public class LeaderboardEntry
        {
            public string name;
            public int score;
            public List<string> badges;
        }

        /// <summary>
        /// Places the HUD prefab under a new Canvas object and advances one frame, so bound
        /// components already show the current context values on return; set any values you expect
        /// to see before calling this.
        /// </summary>
        private static GameObject ShowHud(Host.Host host)
        {
            var canvas = new GameObject("Canvas");
            GameObject hud = Object.Instantiate(Resources.Load<GameObject>("Tests/binding_hud"), canvas.transform);
            host.Frame();
            return hud;
        }

        /// <summary>
        /// Builds every key path as items_list.i plus a field suffix and passes the paths together
        /// with their values; only title and amount change per call, while the id is "pack_i", the
        /// image is "coins_i" and the price is "0.99".
        /// </summary>
        private static void SetCurrencyItem(int i, string title, int amount)
        {
            string item = "game.ui.currency_shop.items_list." + i;
            UIDataContext.SetCurrencyItem(item + ".id", item + ".imagePath", item + ".title", item + ".priceText", item + ".amount",
                item + ".dealText", item + ".amountIcon", item + ".enableAmountIcon", item + ".priceIcon", item + ".enablePriceIcon",
                item + ".enableDeal", item + ".isLimited", item + ".limitedPurchaseAmount", "pack_" + i, "coins_" + i, title, "0.99",
                amount, "", "", false, "", false, false, false, 0);
        }

        [Fact]
        public void SoftCurrencySetByTheTopBarReachesTheBoundTextAndFollowsLaterChanges()
        {
            var host = GameRun.Start("DraneDexMain");
            UIDataContext.SetAvailableSoftCurr(250d);
            GameObject hud = ShowHud(host);
            TextMeshProUGUI text = hud.transform.Find("soft_currency").GetComponent<TextMeshProUGUI>();
            // The static instance is the context registered as "UIContext", so the setters and the
            // HUD bindings share one context.
            Assert.Same(UIDataContext.instance, ContextManager.Inst["UIContext"]);
            Assert.Equal("250", text.text);

            // The new value only shows after the following frame.
            UIDataContext.SetAvailableSoftCurr(1075d);
            host.Frame();
            Assert.Equal("1075", text.text);
        }

        [Fact]
        public void RelativePathUnderARootPathBindsToItsOwnListItem()
        {
            var host = GameRun.Start("DraneDexMain");
            SetCurrencyItem(0, "Pile of coins", 100);
            SetCurrencyItem(1, "Chest of coins", 900);
            // A count of 2 yields the indexed paths 0 and 1 under the root, joined by a comma with
            // no spaces.
            Assert.Equal("game.ui.currency_shop.items_list.0,game.ui.currency_shop.items_list.1",
                UIDataContext.BuildCommaSeparatedList("game.ui.currency_shop.items_list", 2));
            GameObject hud = ShowHud(host);
            Text title = hud.transform.Find("currency_item/title").GetComponent<Text>();
            // The prefab's currency_item resolves its relative "title" under item 1, so it shows
            // the second item.
            Assert.Equal("Chest of coins", title.text);

            // Changing item 0 must leave the title alone; only the change to item 1 below reaches
            // it.
            SetCurrencyItem(0, "Bag of coins", 200);
            host.Frame();
            Assert.Equal("Chest of coins", title.text);
            SetCurrencyItem(1, "Vault of coins", 5000);
            host.Frame();
            Assert.Equal("Vault of coins", title.text);
            Assert.Equal(5000, UIDataContext.instance.GetValue<int>("game.ui.currency_shop.items_list.1.amount"));
        }

        [Fact]
        public void ObjectListLoadsEachFieldAndListEntryUnderTheItemsIndexedPath()
        {
            var entries = new List<LeaderboardEntry>
            {
                new LeaderboardEntry { name = "Arthur", score = 30, badges = new List<string> { "gold" } },
                new LeaderboardEntry { name = "Merlin", score = 12, badges = new List<string> { "silver", "wizard" } }
            };

            // Returns the item paths in the same comma-separated form as BuildCommaSeparatedList.
            string list = UIDataContext.LoadObjectListIntoContext(entries.ConvertAll(item => (object)item), "game.ui.leaderboard.items_list");

            Assert.Equal("game.ui.leaderboard.items_list.0,game.ui.leaderboard.items_list.1", list);
            Assert.Equal("Merlin", UIDataContext.instance.GetValue<string>("game.ui.leaderboard.items_list.1.name"));
            Assert.Equal(30, UIDataContext.instance.GetValue<int>("game.ui.leaderboard.items_list.0.score"));
            Assert.Equal("wizard", UIDataContext.instance.GetValue<string>("game.ui.leaderboard.items_list.1.badges.1"));
            // Child count of the list root equals the number of loaded entries.
            Assert.Equal(2, UIDataContext.instance.GetNodeChildCount("game.ui.leaderboard.items_list"));
        }
    }
}
