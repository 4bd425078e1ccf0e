/*
 * Checks timed game behaviour: production timers, time away between sessions, chests that open for
 * gems or on a timer, speed-ups and the thirty-day gem chest. Connected starts a game against a
 * fresh temporary reply directory and pumps frames until the backend connects, and OnlineTests
 * builds on it as well. Tests then advance game time with host waits and drive taps and clicks.
 * They read results from grid entities, in-game UI prefabs, player gems and the saved data. The
 * gem arithmetic in the tests starts from the fresh save's 50 gems.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.UI.Context;
using Entitas;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class TimedTests : IDisposable
    {
        /// <summary>
        /// Tests that call Connected leave the reply variable set, so it is cleared here for the
        /// next test.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, null);
        }

        /// <summary>
        /// Each call uses its own temporary directory with a hyphen-free GUID name. playerData is
        /// an empty JSON object encoded as a string, and the trophy count is 1. addReplies can add
        /// more files before the variable is set and the game starts, so the game sees them from
        /// the first request. If the game has not connected after 100 frames, the assertion fails.
        /// </summary>
        internal static Host.Host Connected(string saveDir, Action<string> addReplies = null)
        {
            string replies = Path.Combine(Path.GetTempPath(), "mk-replies-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(replies);
            File.WriteAllText(Path.Combine(replies, "getGameData.playerData.json"), "{\"scriptData\":{\"result\":{\"data\":{\"playerData\":\"{}\"}}}}");
            File.WriteAllText(Path.Combine(replies, "handleGameAction.getNumPlayerTrophies.json"), "{\"scriptData\":{\"result\":{\"data\":{\"numTrophy\":1}}}}");
            addReplies?.Invoke(replies);
            Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, replies);
            var host = GameRun.StartGame(saveDir);
            for (int i = 0; i < 100 && !ConnectionManager.IsConnected(); i++)
                host.Frame();
            Assert.True(ConnectionManager.IsConnected());
            return host;
        }

        /// <summary>
        /// Only entities placed in a grid cell count, which leaves out objects held in loot bubbles
        /// or otherwise off the grid.
        /// </summary>
        private static Entity[] Objects(string id)
        {
            return Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject)
                .Where(e => e.gameObject.id == id && e.hasGrid && e.grid.cell != null).ToArray();
        }

        /// <summary>
        /// Finds an open in-game prefab instance by its "(Clone)" name. It returns null when the
        /// popup is closed, which tests use to assert that it did not open.
        /// </summary>
        private static T UI<T>(string prefab) where T : Component
        {
            GameObject ui = GameObject.Find("InGameUIRoot/" + prefab + "(Clone)");
            return ui == null ? null : ui.GetComponent<T>();
        }

        private static int Gems()
        {
            return (int)ServiceLocator.Instance.GetService<DataProvider>().GetData<PlayerData>("playerData").playerHardCurrency;
        }

        private static DraneDex DraneDex()
        {
            return ServiceLocator.Instance.GetService<DraneDex>();
        }

        /// <summary>
        /// Taps the entity's current cell, so the tap follows the entity if it has moved.
        /// </summary>
        private static void Tap(Host.Host host, Entity entity)
        {
            host.Wait(0.5f);
            host.Command("tap cell " + entity.grid.cell.row + " " + entity.grid.cell.column);
        }

        /// <summary>
        /// Taps the gem chest at row 6, column 12, pays for it, and returns the timed chests it
        /// leaves on the grid.
        /// </summary>
        private static Entity[] OpenGemChest(Host.Host host)
        {
            host.Command("tap cell 6 12");
            host.Click("InGameUIRoot/UnlockChest(Clone)/Button");
            return Objects("time_chest");
        }

        [Fact]
        public void ProducingObjectDropsItsItemAfterItsTimeWhileConnected()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Connected(saveDir);
            Entity tree = Objects("seed_tree").Single();
            Assert.Equal(4, Objects("pine_tree_1").Length);

            // The seed tree produces after 5 s, so 5.5 s is enough for one item to drop and show
            // as a fifth pine tree.
            host.Wait(5.5f);

            Assert.Equal(1, tree.objectContainer.currObjectCount);
            Assert.Equal(5, Objects("pine_tree_1").Length);
            host.Command("quit");
            host.Wait(0.5f);
            JObject saved = JObject.Parse(File.ReadAllText(Path.Combine(saveDir, "playerData.json")))["playerMapData"][0]["playerMapObjects"]
                .Cast<JObject>().Single(o => (string)o["id"] == "seed_tree");
            Assert.Equal(1, (int)saved["containedObjectCount"]);
            // The timer has restarted after the drop, so the saved elapsed time lies within one 5
            // s cycle.
            Assert.InRange((float)saved["currActionTime"], 0f, 5f);
            Assert.Null(saved["timeLoops"]);
        }

        [Fact]
        public void TheTimeAwayIsCountedFromTheQuitAtTheNextStart()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            host.Wait(5f);
            GameRun.Quit(host, saveDir);
            // Time away is measured from the quit and not from the first start, so it stays under
            // 3 s even after 5 s of play.
            string log = GameRun.LogOf(() => GameRun.StartGame(saveDir));
            float away = float.Parse(Regex.Match(log, @"elapse time: (\S+) sec").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.InRange(away, 0f, 3f);

            // Moves the stored quit time 600 s into the past in the DateTime.ToBinary form, which
            // the next start must count as about ten minutes away.
            PlayerPrefs.SetString(DataProvider.QUIT_TIME_KEY, DateTime.Now.AddSeconds(-600).ToBinary().ToString());
            log = GameRun.LogOf(() => GameRun.StartGame(saveDir));
            away = float.Parse(Regex.Match(log, @"elapse time: (\S+) sec").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.InRange(away, 600f, 610f);
        }

        [Fact]
        public void ProducingObjectWaitsWhileDisconnected()
        {
            // Without a reply directory the backend never connects, and the production timer must
            // not advance.
            Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, null);
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            Entity tree = Objects("seed_tree").Single();

            host.Wait(6f);

            Assert.False(ConnectionManager.IsConnected());
            Assert.Equal(5f, tree.timedAction.targetTime);
            Assert.Equal(0, tree.objectContainer.currObjectCount);
            Assert.Equal(4, Objects("pine_tree_1").Length);
        }

        [Fact]
        public void ChestOpensForItsGemCost()
        {
            var host = Connected(GameRun.NewSaveDir());
            host.Command("tap cell 6 12");
            UnlockChestContextUI offer = UI<UnlockChestContextUI>("UnlockChest");
            Assert.Equal("Gem Chest", offer.objectName.text);
            // The offer shows the chest's price of 20 gems, which leaves 30 of the starting 50
            // after the purchase.
            Assert.Equal("20", offer.price.text);

            host.Click("InGameUIRoot/UnlockChest(Clone)/Button");

            Assert.Equal(30, Gems());
            Assert.Empty(Objects("gem_chest"));
            Entity[] chests = Objects("time_chest");
            Assert.Equal(2, chests.Length);
            // The opened gem chest is replaced by two timed chests, and neither timer runs until
            // the player starts it.
            Assert.All(chests, c => Assert.False(c.timedAction.enabled));
        }

        [Fact]
        public void TimedChestUnlocksFreeAndOpensAtTheEndWhileOthersOnlyGetTheGemOffer()
        {
            var host = Connected(GameRun.NewSaveDir());
            Entity[] chests = OpenGemChest(host);
            // The first chest sits in the gem chest's old cell at row 6, column 12, and the second
            // is the other one.
            Entity first = chests.Single(c => c.grid.cell.row == 6 && c.grid.cell.column == 12), second = chests.Single(c => c != first);

            Tap(host, first);
            Assert.Equal("Timed Chest", UI<UnlockTimedChestContextUI>("UnlockTimedChest").objectName.text);
            Assert.Equal("Pine Tree", UIDataContext.instance.GetValue<string>("chest.unlock.items_list.0.description"));
            Assert.Equal("x2", UIDataContext.instance.GetValue<string>("chest.unlock.items_list.0.amount"));
            host.Click("InGameUIRoot/UnlockTimedChest(Clone)/Button");
            Assert.True(first.timedAction.enabled);

            Tap(host, first);
            // A speed-up costing 41 gems is more than the 30 left, so it opens the currency shop,
            // takes nothing, and leaves the timer running.
            Assert.Equal("41", UI<HCSpeedUpContextUI>("SpeedUpBig").costText.text);
            host.Click("InGameUIRoot/SpeedUpBig(Clone)/Button");
            Assert.Equal("currency_shop_popup", DraneDex().currentState.state);
            Assert.Equal(30, Gems());
            Assert.InRange(first.timedAction.targetTime, 1f, 6f);
            DraneDex().ChangeState("game");

            Tap(host, second);
            // While one timed chest is running, the other gets only the gem offer of 60 instead of
            // the free timed unlock.
            Assert.Null(UI<UnlockTimedChestContextUI>("UnlockTimedChest"));
            Assert.Equal("60", UI<UnlockChestContextUI>("UnlockChest").price.text);
            host.Click("InGameUIRoot/UnlockChest(Clone)/Button");
            Assert.Equal("currency_shop_popup", DraneDex().currentState.state);
            Assert.Equal(30, Gems());
            Assert.Null(UI<UnlockChestContextUI>("UnlockChest"));
            Assert.False(second.timedAction.enabled);

            host.Wait(6f);

            // After 6 s the first chest has opened and only the second remains. Its pine trees
            // have appeared, including one in the freed chest cell.
            Assert.Equal(new[] { second }, Objects("time_chest"));
            Assert.Contains(Objects("pine_tree_2"), e => e.grid.cell.row == 6 && e.grid.cell.column == 12);
            Assert.Equal(4, Objects("pine_tree_2").Length);
        }

        [Fact]
        public void TimedChestOpeningOnAFullLandPutsOnlyWhatFoundNoCellInALootBubble()
        {
            var host = Connected(GameRun.NewSaveDir());
            OpenGemChest(host);
            var world = GameRun.Field<WorldController>(host.startObject.GetComponent<MergeKingdomMain>(), "worldController");
            var factory = ServiceLocator.Instance.GetService<ObjectFactory>();
            // Fills every empty cell with stone until no empty cell is left.
            for (Cell cell = world.GetClosestEmptyCell(); cell != null; cell = world.GetClosestEmptyCell())
                world.SetEntityPosition(factory.CreateGridEntity(ServiceLocator.Instance.GetService<DataProvider>().GetObject("stone_1"), null, false, cell), cell.row, cell.column);
            // The grid controller keeps its own private list of free cells, which is emptied here
            // so that it agrees with the filled land.
            GameRun.Field<List<Cell>>(ServiceLocator.Instance.GetService<PersistenceManager>().gridController, "emptyList").Clear();

            Tap(host, Objects("time_chest").Single(c => c.grid.cell.row == 6 && c.grid.cell.column == 12));
            host.Click("InGameUIRoot/UnlockTimedChest(Clone)/Button");
            host.Wait(6f);

            // One item takes the cell the opening chest frees, and the one item that finds no cell
            // goes into a loot bubble on its own.
            Assert.Contains(Objects("pine_tree_2"), e => e.grid.cell.row == 6 && e.grid.cell.column == 12);
            Entity bubble = Pools.sharedInstance.game.GetEntities(GameMatcher.LootContainer).Single(e => e.lootContainer.loot.Contains("pine_tree_2"));
            Assert.Equal(new[] { "pine_tree_2" }, bubble.lootContainer.loot);
        }

        [Fact]
        public void SpeedUpPaysItsCostAndFinishesTheTimerUntilTheContainerIsFull()
        {
            var host = Connected(GameRun.NewSaveDir());
            Entity tree = Objects("seed_tree").Single();
            Assert.Equal("SeedTree_0(Clone)", tree.viewObject.name);

            // Sets a long 65 s target so that the wait below does not finish the timer before the
            // speed-up.
            tree.timedAction.targetTime = 65;
            for (int i = 1; i <= 2; i++)
            {
                Tap(host, tree);
                if (i == 1)
                    host.Wait(10);
                Assert.Equal("3", UI<HCSpeedUpContextUI>("SpeedUpBig").costText.text);
                host.Click("InGameUIRoot/SpeedUpBig(Clone)/Button");
                host.Frame();
                // Each speed-up costs 3 gems and adds one item: after the first, 50 − 3 = 47 gems
                // and 1 item; after the second, 44 gems and 2 items.
                Assert.Equal(50 - 3 * i, Gems());
                Assert.Equal(i, tree.objectContainer.currObjectCount);
            }

            // With two items the container is full, so the timer stops, the view shows the full
            // model, and tapping offers no speed-up.
            Assert.False(tree.timedAction.enabled);
            Assert.Equal("SeedTree_2(Clone)", tree.viewObject.name);
            Tap(host, tree);
            Assert.Null(UI<HCSpeedUpContextUI>("SpeedUpBig"));
            Assert.Equal(44, Gems());
        }

        [Fact]
        public void GemChest30DayPaysWhenFullAndFillsOnItsTimeout()
        {
            var host = Connected(GameRun.NewSaveDir());
            Entity chest = Objects("gem_chest_30").Single();
            Assert.Equal(10, chest.gemChest30Day.currentPackValue);

            // Tapping the full chest collects its pack of 10 gems, taking the total from 50 to 60
            // and leaving the chest empty.
            Tap(host, chest);
            int daysLeft = chest.gemChest30Day.dayLeft;
            Assert.Equal(60, Gems());
            Assert.Equal(0, chest.gemChest30Day.currentPackValue);
            Assert.Equal("GemChest30_Empty(Clone)", chest.viewObject.name);
            Assert.Equal(daysLeft.ToString(), UI<GemChest30DayContextUI>("GemChest30EmptyBig").dayText.text);
            host.Click("InGameUIRoot/GemChest30EmptyBig(Clone)/Button");
            Assert.Equal("currency_shop_popup", DraneDex().currentState.state);

            host.Wait(5f);

            // Once the timeout passes, the pack refills to 10 and the day count goes down by one,
            // while the gems stay at 60 until the next tap.
            Assert.Equal(10, chest.gemChest30Day.currentPackValue);
            Assert.Equal(daysLeft - 1, chest.gemChest30Day.dayLeft);
            Assert.Equal("GemChest30_Full(Clone)", chest.viewObject.name);
            Assert.Equal(60, Gems());
        }
    }
}
