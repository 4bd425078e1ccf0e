/*
 * Tests the harvesting workers: sending them from huts to bushes by drag or double tap, calling
 * them back, the action, token and feather counters with their regeneration and gem refills, idle
 * workers choosing bushes on their own, floating feathers, and the hut's explanation panel. Start
 * resets GestureController's private static tapUpTime to -1 through reflection before each game;
 * as a static, it would otherwise keep its value from an earlier game in the same process. Workers
 * are read from the shared pool sorted by hut id, so indexes 0 and 1 name the same two workers in
 * every test.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Data;
using Entitas;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class WorkerTests
    {
        /// <summary>
        /// Cell arguments for host commands: the two huts sit in row 2 and the two bushes in row 5,
        /// in columns 10 and 11.
        /// </summary>
        private const string HutA = "cell 2 10", HutB = "cell 2 11", Bush1 = "cell 5 10", Bush2 = "cell 5 11";

        private static Host.Host Start(string saveDir)
        {
            typeof(GestureController).GetField("tapUpTime", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, -1f);
            return GameRun.StartGame(saveDir);
        }

        /// <summary>
        /// Taps 60 screen pixels to the left of the cell's on-screen point rather than on the point
        /// itself.
        /// </summary>
        private static void TapBeside(Host.Host host, int row, int column)
        {
            host.Tap(host.CellOnScreen(row, column) - new Vector2(60, 0));
        }

        /// <summary>
        /// Clicks a top-bar button, then the refill button of the panel it opens. Both clicks must
        /// hit an object; Click returns false when the object is not there.
        /// </summary>
        private static void Refill(Host.Host host, string button, string panel)
        {
            Assert.True(host.Click("MergeKingdomMain/top_bar/" + button));
            Assert.True(host.Click("MergeKingdomMain/" + panel + "/refill"));
        }

        /// <summary>
        /// Sorting by hutUniqueId gives the same order on every call, so the worker from hut A
        /// comes first.
        /// </summary>
        private static Entity[] Workers()
        {
            return Pools.sharedInstance.game.GetEntities(GameMatcher.Harvester).OrderBy(w => w.harvester.hutUniqueId).ToArray();
        }

        /// <summary>
        /// Returns the id of the worker's target object, or null when it has none.
        /// </summary>
        private static string Target(Entity worker)
        {
            return worker.harvester.target == null ? null : worker.harvester.target.gameObject.id;
        }

        private static string StateOf(Entity worker)
        {
            return worker.state.stateMachine.GetCurrStateName();
        }

        [Fact]
        public void DraggedWorkerSpendsAnActionHarvestsTheBushAndWalksHome()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Start(saveDir);
            Entity worker = Workers()[0];
            Assert.Equal(2, Workers().Length);
            Assert.Equal(2, GameRun.Player().harvesterCurrentActions);

            host.Command("drag " + HutA + " " + Bush1);
            Assert.Equal(1, GameRun.Player().harvesterCurrentActions);
            Assert.Equal("bush_1", Target(worker));

            host.Wait(3.5f);
            JObject save = GameRun.Quit(host, saveDir);
            Assert.Equal(1, (int)save["harvesterCurrentActions"]);
            Assert.Equal(5, (double)save["playerSoftCurrency"]);
            Assert.Equal(5, (int)save["experience"]);
            JToken map = save["playerMapData"][0];
            Assert.Equal(2, (int)map["playerMapObjects"].Single(o => (string)o["id"] == "bush_1")["harvestCharges"]);
            JToken home = map["playerHarvesterObjects"].Single(o => (long)o["uniqueId"] == worker.gameObject.uniqueId);
            Assert.Equal("HarvesterIdle", (string)home["currState"]);
            Assert.Equal(-1, (long)home["targetUniqueId"]);
            Assert.Equal(7f, (float)home["worldPos"]["x"], 2);
            Assert.Equal(1.75f, (float)home["worldPos"]["y"], 2);
        }

        [Fact]
        public void DoubleTapSendsTheFirstFreeWorkerAndADragOntoAFullBushSwapsWorkers()
        {
            var host = Start(GameRun.NewSaveDir());
            Entity first = Workers()[0], second = Workers()[1];
            host.Command("tap " + Bush2);
            host.Command("tap " + Bush2);
            Assert.Equal("bush_2", Target(first));
            Assert.Equal("HarvesterOrder", StateOf(first));
            Assert.Equal(1, GameRun.Player().harvesterCurrentActions);

            host.Wait(0.6f);
            host.Command("drag " + HutB + " " + Bush2);
            Assert.Equal("bush_2", Target(second));
            Assert.Null(Target(first));
            Assert.Equal("HarvesterMoveToHut", StateOf(first));
            Assert.Equal(1, GameRun.Player().harvesterCurrentActions);
        }

        [Fact]
        public void TappingABushSendsEveryWorkerOnItHomeWithItsActionBack()
        {
            var host = Start(GameRun.NewSaveDir());
            host.Command("drag " + HutA + " " + Bush1);
            host.Command("drag " + HutB + " " + Bush1);
            Assert.All(Workers(), w => Assert.Equal("bush_1", Target(w)));
            Assert.Equal(0, GameRun.Player().harvesterCurrentActions);

            host.Wait(0.5f);
            TapBeside(host, 5, 10);
            Assert.All(Workers(), w => Assert.Null(Target(w)));
            Assert.All(Workers(), w => Assert.Equal("HarvesterMoveToHut", StateOf(w)));
            Assert.Equal(2, GameRun.Player().harvesterCurrentActions);
        }

        [Fact]
        public void WorkerWithoutActionsIsNotSentAndTheRefillOpens()
        {
            var host = Start(GameRun.NewSaveDir());
            GameRun.Player().harvesterCurrentActions = 0;
            GameRun.Player().enabledShop = true;

            host.Command("drag " + HutA + " " + Bush1);
            Assert.Null(Target(Workers()[0]));
            Assert.Equal("HarvesterIdle", StateOf(Workers()[0]));
            Assert.Equal(0, GameRun.Player().harvesterCurrentActions);
            Assert.Equal("refill_actions", GameRun.State());
        }

        [Fact]
        public void RefillPanelFillsActionsForGemsOrSendsToTheShop()
        {
            var host = Start(GameRun.NewSaveDir());
            GameRun.Player().harvesterCurrentActions = 0;
            // A frame after the count drops to 0 lets the top bar show its refill button, which is
            // hidden while actions are left.
            host.Frame();
            Assert.True(host.Click("MergeKingdomMain/top_bar/refill"));
            Assert.Equal("refill_actions", GameRun.State());
            Assert.True(host.Click("MergeKingdomMain/refill_worker_action/a_close"));
            Assert.Equal("game", GameRun.State());

            // A refill gives 4 actions for 10 gems (50→40) and returns to the game. With only 5
            // gems it opens the currency shop and changes neither the actions nor the gems.
            Refill(host, "refill", "refill_worker_action");
            Assert.Equal(4, GameRun.Player().harvesterCurrentActions);
            Assert.Equal(40, GameRun.Player().playerHardCurrency);
            Assert.Equal("game", GameRun.State());

            GameRun.Player().harvesterCurrentActions = 0;
            GameRun.Player().playerHardCurrency = 5;
            host.Frame();
            Refill(host, "refill", "refill_worker_action");
            Assert.Equal("currency_shop_popup", GameRun.State());
            Assert.Equal(0, GameRun.Player().harvesterCurrentActions);
            Assert.Equal(5, GameRun.Player().playerHardCurrency);
        }

        [Fact]
        public void TokenRefillFillsTokensForGemsOrSendsToTheShop()
        {
            var host = Start(GameRun.NewSaveDir());
            GameRun.Player().currentTokens = 0;
            host.Frame();
            Refill(host, "refillTokens", "token_refill");
            Assert.Equal(5, GameRun.Player().currentTokens);
            Assert.Equal(40, GameRun.Player().playerHardCurrency);

            GameRun.Player().currentTokens = 0;
            GameRun.Player().playerHardCurrency = 5;
            host.Frame();
            Refill(host, "refillTokens", "token_refill");
            Assert.Equal("currency_shop_popup", GameRun.State());
            Assert.Equal(0, GameRun.Player().currentTokens);
        }

        [Fact]
        public void TheRefillButtonsAreHiddenWhileActionsAndTokensAreLeft()
        {
            var host = Start(GameRun.NewSaveDir());
            Assert.False(host.Click("MergeKingdomMain/top_bar/refill"));
            Assert.False(host.Click("MergeKingdomMain/top_bar/refillTokens"));
            Assert.Equal("game", GameRun.State());
            Assert.Equal(50, GameRun.Player().playerHardCurrency);
        }

        [Fact]
        public void ActionsTokensAndFeathersRegainOneEachRegenTime()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = Start(saveDir);
            // Starting from 3 tokens and 1 feather, after 10.2 s the save holds 3 actions, 5
            // tokens and 2 feathers.
            GameRun.Player().currentTokens = 3;
            GameRun.Player().currentFeatherQuantity = 1;
            host.Wait(10.2f);
            JObject save = GameRun.Quit(host, saveDir);
            Assert.Equal(3, (int)save["harvesterCurrentActions"]);
            Assert.Equal(5, (int)save["currentTokens"]);
            Assert.Equal(2, (int)save["currentFeatherQuantity"]);
        }

        [Fact]
        public void IdleWorkersHarvestTheHighestLevelBushWithRoomOnTheirOwn()
        {
            var host = Start(GameRun.NewSaveDir());
            host.Wait(8.5f);
            Assert.Equal(new[] { "bush_1", "bush_2" }, Workers().Select(Target).OrderBy(t => t));
            Assert.Equal(3, GameRun.Player().harvesterCurrentActions);
        }

        [Fact]
        public void FeatherSpawnsAndTappingItRunsItsAction()
        {
            var host = Start(GameRun.NewSaveDir());
            Entity feather = Pools.sharedInstance.game.GetEntities(GameMatcher.Floating).Single();
            Assert.Equal(3, GameRun.Player().currentFeatherQuantity);

            host.Tap(Camera.main.WorldToScreenPoint(feather.GetPosition()));
            Assert.Empty(Pools.sharedInstance.game.GetEntities(GameMatcher.Floating));
            Assert.Equal(2, GameRun.Player().currentFeatherQuantity);
            Assert.Equal(51, GameRun.Player().playerHardCurrency);

            host.Wait(5.2f);
            Assert.Single(Pools.sharedInstance.game.GetEntities(GameMatcher.Floating));
        }

        [Fact]
        public void HutTapOpensTheHarvestExplanationAndCloseClosesIt()
        {
            var host = Start(GameRun.NewSaveDir());
            // Close fails while the panel is absent. A tap beside hut A opens it, the first close
            // succeeds, and a second close fails because the panel is gone again.
            Assert.False(host.Click("MergeKingdomMain/harvest_explanation/close"));
            TapBeside(host, 2, 10);
            Assert.True(host.Click("MergeKingdomMain/harvest_explanation/close"));
            Assert.False(host.Click("MergeKingdomMain/harvest_explanation/close"));
        }
    }
}
