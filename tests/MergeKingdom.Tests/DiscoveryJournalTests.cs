/*
 * End-to-end tests of the discovery journal in a running MergeKingdomMain host. They cover opening
 * the journal, moving between the summary, chain-details and object-details states, unlocking
 * discovered elements, knowledge gained from a first discovery, and the discover popup. Most tests
 * start from a new save directory with a reset UI data context, then drag the sapling at cell 5,2
 * onto 2,2 so that pine_tree_2 becomes the first discovery. Checks read uGUI text by scene path,
 * values from UIDataContext, the DraneDex state, and player data from PersistenceManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom.Data;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace MergeKingdom.Tests
{
    public class DiscoveryJournalTests
    {
        /// <summary>
        /// Scene paths of the journal button and of the three journal panels; the panel paths end
        /// in '/' so child names can be appended directly.
        /// </summary>
        private const string Journal = "MergeKingdomMain/top_bar/discoveryJournalNormalState";
        private const string Summary = "MergeKingdomMain/discovery_journal_summary/";
        private const string Chain = "MergeKingdomMain/discovery_journal_chain_details/";
        private const string Details = "MergeKingdomMain/discovery_journal_object_details/";

        private class NoActions : TutorialActionHandler
        {
            public void Handle(string actionId, TutorialStep step) { }
        }

        /// <summary>
        /// List items are named by their binding path, so the i-th element of the chain list is
        /// found by appending its index.
        /// </summary>
        private static string Element(int i)
        {
            return Chain + "listComponentBindingRect/chainScrollContent/game.ui.discover.chain_item." + i + "/";
        }

        /// <summary>
        /// GameObject.Find only finds active objects, so this throws a NullReferenceException when
        /// nothing is shown at the path.
        /// </summary>
        private static string Shown(string path)
        {
            return GameObject.Find(path).GetComponent<Text>().text;
        }

        private static PlayerData Player()
        {
            return ServiceLocator.Instance.GetService<PersistenceManager>().playerData;
        }

        /// <summary>
        /// Deregisters the UI context and clears UIDataContext's private static instance through
        /// reflection, so the next start builds a new context instead of reusing the previous
        /// test's one.
        /// </summary>
        private static Host.Host StartGame(string saveDir)
        {
            ContextManager.Inst.DeregisterContext(UIDataContext.CONTEXT_ID);
            typeof(UIDataContext).GetField("uiDataContext", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            return GameRun.StartGame(saveDir);
        }

        /// <summary>
        /// The first level has pine_tree_1 at 2,2, 2,3 and 5,2, so this drag groups three saplings
        /// into pine_tree_2; the one-second wait lets the merge finish.
        /// </summary>
        private static Host.Host StartAndMergeSaplings(string saveDir)
        {
            var host = StartGame(saveDir);
            host.Command("drag cell 5 2 cell 2 2");
            host.Wait(1f);
            return host;
        }

        /// <summary>
        /// Returns "row,column" for every placed entity with the given id; entities without a grid
        /// cell are skipped.
        /// </summary>
        private static List<string> EntitiesOf(string id)
        {
            return Entitas.Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject)
                .Where(e => e.gameObject.id == id && e.hasGrid && e.grid.cell != null)
                .Select(e => e.grid.cell.row + "," + e.grid.cell.column).ToList();
        }

        [Fact]
        public void JournalOpensOnTheSummaryWhenNothingIsDiscoveredAndOnTheLastDiscoveredChainAfterAMerge()
        {
            var host = StartGame(GameRun.NewSaveDir());
            // With nothing discovered, the journal button opens the summary, and chain 0 shows
            // zero of four found.
            Assert.True(host.Click(Journal));
            Assert.Equal("discovery_journal_summary", GameRun.State());
            host.Wait(0.2f);
            Assert.Equal("0/4", Shown(Summary + "listComponentBindingRect/content/game.ui.discovery.chain_item.0/progress"));
            Assert.True(host.Click(Summary + "close"));
            Assert.Equal("game", GameRun.State());

            // After the merge, the button switches to its discover state and opens the details of
            // the chain discovered last, where element 1 (pine_tree_2) offers "Tap to discover".
            host.Command("drag cell 5 2 cell 2 2");
            host.Wait(1f);
            Assert.True(host.Click("MergeKingdomMain/top_bar/discoveryJournalDiscoverState"));
            host.Wait(0.2f);
            Assert.Equal("discovery_journal_chain_details", GameRun.State());
            Assert.Equal("Pine Trees", UIDataContext.GetSelectedDiscoveryChain().displayName);
            Assert.Equal("1/4", Shown(Chain + "count"));
            Assert.Equal(new[] { "Undiscovered", "Tap to discover", "Undiscovered", "Undiscovered" },
                Enumerable.Range(0, 4).Select(i => Shown(Element(i) + "description")));
        }

        [Fact]
        public void ATapOnASummaryChainOpensItsDetailsOnceAlsoAfterTheListIsRebuilt()
        {
            var host = StartGame(GameRun.NewSaveDir());
            Assert.True(host.Click(Journal));
            // Clicking the background closes the summary, and reopening it rebuilds the list
            // before the chain tap below.
            Assert.True(host.Click(Summary + "background"));
            Assert.Equal("game", GameRun.State());
            Assert.True(host.Click(Journal));
            host.Wait(0.2f);
            // Console output is captured during the tap, so counting "event discovery_ui" lines
            // shows that the rebuilt list fired the tap only once.
            string log = GameRun.LogOf(() => Assert.True(host.Click(Summary + "listComponentBindingRect/content/game.ui.discovery.chain_item.0/button")));
            Assert.Equal("discovery_journal_chain_details", GameRun.State());
            Assert.Single(Regex.Matches(log, "event discovery_ui"));
            Assert.True(host.Click(Chain + "back"));
            Assert.Equal("discovery_journal_summary", GameRun.State());
        }

        [Fact]
        public void UnlockingADiscoveredElementSavesItAndShowsItsPropertiesWhileAnUndiscoveredOneStaysLocked()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = StartAndMergeSaplings(saveDir);
            Assert.True(host.Click(Journal));
            host.Wait(0.2f);
            Assert.Equal("???", Shown(Element(1) + "displayName"));

            // Element 2 is still undiscovered, so its unlock button changes nothing: no id is
            // saved and its name stays hidden.
            Assert.True(host.Click(Element(2) + "unlockButton"));
            Assert.Empty(Player().unlockedDiscoveredObjectsId);
            Assert.Equal("???", Shown(Element(2) + "displayName"));

            // Unlocking the discovered element records its id, shows its name and description, and
            // removes its unlock button.
            Assert.True(host.Click(Element(1) + "unlockButton"));
            Assert.Equal(new[] { "pine_tree_2" }, Player().unlockedDiscoveredObjectsId);
            Assert.Equal("Pine Tree", Shown(Element(1) + "displayName"));
            Assert.Equal("A sturdy pine.", Shown(Element(1) + "description"));
            Assert.Null(GameObject.Find(Element(1) + "unlockButton"));
            // The element's property items are loaded into the context under that element's own
            // indexed path.
            Assert.Equal("3", UIDataContext.instance.GetValue<string>("game.ui.discover.chain_item.1.properties_item.0.quantity"));
            Assert.Equal("1/4", UIDataContext.instance.GetValue<string>("game.ui.discovery.objects.text"));

            // Quitting writes playerData.json, which is parsed to confirm that the unlock was
            // saved.
            host.Command("quit");
            host.Wait(0.5f);
            JObject save = JObject.Parse(File.ReadAllText(Path.Combine(saveDir, "playerData.json")));
            Assert.Equal(new[] { "pine_tree_2" }, save["unlockedDiscoveredObjectsId"].Select(t => (string)t));
        }

        [Fact]
        public void ObjectDetailsShowTheSelectedElementsPropertiesAndBackReturnsToItsChain()
        {
            var host = StartAndMergeSaplings(GameRun.NewSaveDir());
            Assert.True(host.Click(Journal));
            host.Wait(0.2f);
            Assert.True(host.Click(Element(1) + "selectionButton"));
            host.Wait(0.2f);
            Assert.Equal("discovery_journal_object_details", GameRun.State());
            // The details title joins the chain name and the element name with '/'.
            Assert.Equal("Pine Trees/Pine Tree", Shown(Details + "chainScrollContent/title"));
            Assert.Equal("Merge three to grow a Great Pine.",
                UIDataContext.instance.GetValue<string>("game.ui.discovery.chain.element.property_item.0.description"));
            Assert.True(host.Click(Details + "back"));
            Assert.Equal("discovery_journal_chain_details", GameRun.State());
            Assert.True(host.Click(Chain + "close"));
            Assert.Equal("game", GameRun.State());
        }

        [Fact]
        public void AFirstDiscoveryFillsTheVialByLevelTimesRarityAndItsNextLevelSpawnsTheReward()
        {
            var host = StartAndMergeSaplings(GameRun.NewSaveDir());
            Assert.Equal(0, Player().knowledgePower);
            Assert.Empty(EntitiesOf("knowledge_book"));
            // After 3.5 seconds the knowledge gain has landed: pine_tree_2 is level 2, times the
            // rarity of 10 from the test name, gives 20. That reaches knowledge level 1, and one
            // knowledge_book appears on the board.
            host.Wait(3.5f);
            Assert.Equal(2 * 10, Player().knowledgePower);
            Assert.Equal(1, ServiceLocator.Instance.GetService<DataProvider>().GetKnowledgeLevel());
            Assert.Single(EntitiesOf("knowledge_book"));
        }

        [Fact]
        public void WithTheJournalDisabledADiscoveryAddsNoKnowledge()
        {
            var host = StartGame(GameRun.NewSaveDir());
            Assert.True(Player().enabledJournal);
            // With the journal HUD off, the merge is still recorded as a discovery, but it adds no
            // knowledge and spawns no book even after 4.5 seconds.
            ServiceLocator.Instance.GetService<DataProvider>().SetJournalHUDActiveState(false);
            host.Command("drag cell 5 2 cell 2 2");
            host.Wait(4.5f);
            Assert.Contains("pine_tree_2", Player().discoveredObjectsId);
            Assert.Equal(0, Player().knowledgePower);
            Assert.Empty(EntitiesOf("knowledge_book"));
        }

        [Fact]
        public void TheDiscoverPopupShowsTheDiscoveryAndItsCloseNotifiesMoveNextAndCloses()
        {
            var host = StartAndMergeSaplings(GameRun.NewSaveDir());
            DraneDex draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            Assert.Contains("discover_popup", draneDex.stateActivePanels);
            Assert.Equal("Pine Tree", Shown("MergeKingdomMain/discover_popup/displayName"));
            // A one-step tutorial starts on "move_next", and its step waits for an event that
            // never fires, so it stays active once started; an active tutorial after the close
            // click proves that closing raised move_next.
            var tutorial = new TutorialData { id = "journal_test", startEvent = "move_next", steps = new List<TutorialStep> { new TutorialStep { waitEvent = "never" } } };
            TutorialSystem.enable = true;
            TutorialSystem.Initialize(new TutorialConfig { tutorials = new List<TutorialData> { tutorial } }, new NoActions());
            try
            {
                Assert.True(host.Click("MergeKingdomMain/discover_popup/close"));
                Assert.True(TutorialSystem.IsTutorialActive());
            }
            finally
            {
                // Runs in finally, so the tutorial system is reinitialized even when an assertion
                // above throws.
                TutorialSystem.Initialize(null, null);
            }
            // Closing also removes the popup from the state's active panels and from the scene.
            Assert.DoesNotContain("discover_popup", draneDex.stateActivePanels);
            Assert.Null(GameObject.Find("MergeKingdomMain/discover_popup"));
        }
    }
}
