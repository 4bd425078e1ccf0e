/*
 * Drives cursed land, cloud tiers, damaged towers and the knight hut in a started game. Helpers
 * read live cells through the grid controller and entities through the pool, or read the JSON save
 * that GameRun.Quit returns. Context views are found as "(Clone)" objects under InGameUIRoot. Two
 * tests supply a canned getDamagedTowers reply file in a directory named by
 * GSService.REPLIES_VARIABLE. Both clear that variable in finally so it cannot leak into later
 * tests.
 */
using System;
using System.IO;
using System.Linq;
using BrataRen.Framework.GUI;
using BrataRen.Framework.Services;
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
    public class CursedLandTests
    {
        private static Cell Cell(int row, int column)
        {
            // Live cell from PersistenceManager's grid controller, so later assertions see current
            // deadHP values.
            return ServiceLocator.Instance.GetService<PersistenceManager>().gridController.GetCell(row, column);
        }

        private static JToken SavedCell(JObject save, int row, int column)
        {
            // Finds a saved cell by row and column. For row 0 an entry with no row key also
            // matches, since that key can be absent there. First throws when nothing matches.
            return save["playerMapData"][0]["playerCellData"].First(c => (int?)c["row"] == row && (int?)c["column"] == column
                || (row == 0 && c["row"] == null && (int?)c["column"] == column));
        }

        private static string[] SavedObjectsAt(JObject save, int row, int column)
        {
            // Casts row and col with (int), so every saved object must carry both keys.
            return save["playerMapData"][0]["playerMapObjects"].Where(o => (int)o["row"] == row && (int)o["col"] == column)
                .Select(o => (string)o["id"]).ToArray();
        }

        private static int[] VisibleCloudTiers(JObject save)
        {
            // Sorted, distinct castleLevel values of the clouds still visible. A cloud with no
            // isVisible key counts as visible.
            return save["playerMapData"][0]["playerCloudObjects"].Where(c => (bool?)c["isVisible"] ?? true)
                .Select(c => (int)c["castleLevel"]).Distinct().OrderBy(l => l).ToArray();
        }

        private static T ContextUI<T>(string name)
        {
            // Returns default(T) when the view is not open, so callers can assert it is absent.
            GameObject view = GameObject.Find("InGameUIRoot/" + name + "(Clone)");
            return view == null ? default(T) : view.GetComponent<T>();
        }

        private static Entity SpiritAwayFrom(int row, int column)
        {
            // The first placed phoenix_spirit whose cell is not the given one. Callers re-query
            // before each drag because a dragged spirit is used up.
            return Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject).First(e => e.gameObject.id == "phoenix_spirit"
                && e.hasGrid && e.grid.cell != null && !(e.grid.cell.row == row && e.grid.cell.column == column));
        }

        [Fact]
        public void TappedSpiritHealsTheClosestDeadCellsAndTheHealedStumpIsDiscoveredWithExperience()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            host.Wait(1);
            host.Command("tap cell 3 9");
            host.Wait(2);
            JObject save = GameRun.Quit(host, saveDir);

            Assert.Equal(1, (int)SavedCell(save, 3, 8)["typeId"]);
            Assert.Null(SavedCell(save, 3, 8)["deadHP"]);
            Assert.Equal(5f, (float)SavedCell(save, 2, 8)["deadHP"]);
            Assert.Empty(SavedObjectsAt(save, 3, 9));
            Assert.Equal(new[] { "hero_1", "lancer_0", "archer_0", "cleric_0", "cursed_stump" }, save["discoveredObjectsId"].Select(t => (string)t));
            Assert.Equal(60, (int)save["experience"]);
        }

        [Fact]
        public void DraggedSpiritHealsOnlyADeadCellTouchingHealedLand()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Wait(1);
            host.Command("drag cell 5 9 cell 0 8");
            host.Wait(1);
            Assert.Equal(10f, Cell(0, 8).deadHP);
            Cell spiritCell = SpiritAwayFrom(3, 9).grid.cell;
            host.Command("drag cell " + spiritCell.row + " " + spiritCell.column + " cell 4 8");
            host.Wait(1);
            Assert.Equal(new[] { 10f, 10f, 10f, 10f }, Enumerable.Range(0, 4).Select(r => Cell(r, 8).deadHP));

            spiritCell = SpiritAwayFrom(3, 9).grid.cell;
            host.Command("drag cell " + spiritCell.row + " " + spiritCell.column + " cell 2 8");
            host.Wait(2);
            Assert.False(Cell(2, 8).IsDead());
            Assert.Equal(5f, Cell(1, 8).deadHP);
        }

        [Fact]
        public void TappingADeadCellShowsItsHpAndAHealthyCellShowsNone()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Wait(1);
            host.Command("tap cell 4 8");
            Assert.Null(ContextUI<FillBarContextUI>("DeadLandHp"));
            host.Wait(0.5f);
            host.Command("tap cell 0 8");
            Assert.Equal(1f, ContextUI<FillBarContextUI>("DeadLandHp").fillBar.fillAmount);
        }

        [Fact]
        public void CloudTierClearsWhenItsButtonIsPressedAtThePlayersLevelAndATierAboveHasNone()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            host.Wait(1);
            Assert.Equal("2", ContextUI<TextContextUI>("CloudLevel").text.text);
            Assert.False(host.Click("InGameUIRoot/CloudUnlockButton(Clone)"));

            host.Command("tap cell 3 9");
            host.Wait(2);
            Assert.Equal("3", ContextUI<TextContextUI>("CloudLevel").text.text);
            Assert.True(host.Click("InGameUIRoot/CloudUnlockButton(Clone)"));
            host.Wait(1.5f);
            int[] tiers = VisibleCloudTiers(GameRun.Quit(host, saveDir));
            Assert.DoesNotContain(1, tiers);
            Assert.Contains(2, tiers);
        }

        [Fact]
        public void DamagedTowerReplySpawnsTheDestroyedTowerWhoseRebuildIsSentAsHealed()
        {
            string replies = GameRun.NewSaveDir();
            Directory.CreateDirectory(replies);
            // The reply file name joins the action and the request; the JSON lists tower_1 as
            // damaged.
            File.WriteAllText(Path.Combine(replies, "handleGameAction.getDamagedTowers.json"),
                "{\"scriptData\":{\"result\":{\"data\":{\"damagedTowers\":[\"tower_1\"]}}}}");
            Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, replies);
            try
            {
                string saveDir = GameRun.NewSaveDir();
                var host = GameRun.StartGame(saveDir);
                host.Wait(1);
                PlayerData playerData = ServiceLocator.Instance.GetService<PersistenceManager>().playerData;
                // On start, (7,9) holds destroyed_tower_1 and playerData records tower_1. Tapping
                // it restores tower_1 and empties the list.
                Assert.Equal("destroyed_tower_1", Cell(7, 9).GetOccupant().gameObject.id);
                Assert.Equal(new[] { "tower_1" }, playerData.damagedTowers);

                host.Command("tap cell 7 9");
                host.Wait(1);
                Assert.Equal("tower_1", Cell(7, 9).GetOccupant().gameObject.id);
                Assert.Empty(playerData.damagedTowers);
            }
            finally
            {
                Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, null);
            }
        }

        [Fact]
        public void DamagedTowerReplyOnALaterStartSpawnsTheDestroyedTowerOnceSignedIn()
        {
            string saveDir = GameRun.NewSaveDir();
            // The first run only creates the save, and GS.Reset clears the earlier session. The
            // second start goes through TimedTests.Connected, whose callback writes the reply file
            // into its replies directory.
            GameRun.Quit(GameRun.StartGame(saveDir), saveDir);
            GS.Reset();
            try
            {
                var host = TimedTests.Connected(saveDir, replies => File.WriteAllText(Path.Combine(replies, "handleGameAction.getDamagedTowers.json"),
                    "{\"scriptData\":{\"result\":{\"data\":{\"damagedTowers\":[\"tower_1\"]}}}}"));
                host.Wait(0.5f);
                Assert.Equal("destroyed_tower_1", Cell(7, 9).GetOccupant().gameObject.id);
                // The destroyed tower appears within half a second of that start, and the save
                // keeps tower_1 in damagedTowers.
                Assert.Equal(new[] { "tower_1" }, GameRun.Quit(host, saveDir)["damagedTowers"].ToObject<string[]>());
            }
            finally
            {
                Environment.SetEnvironmentVariable(GSService.REPLIES_VARIABLE, null);
            }
        }

        [Fact]
        public void RebuiltKnightHutSendsItsKnightHealedAndTheKnightWandersHomeAndIsSaved()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);
            host.Wait(1);
            host.Command("tap cell 9 8");
            host.Wait(2);
            Entity hut = Cell(9, 8).GetOccupant();
            Entity knight = Pools.sharedInstance.game.GetEntities(GameMatcher.Knight).Single(e => e.gameObject.id == "knight_1");
            Assert.Equal("knight_hut_1", hut.gameObject.id);
            Assert.Equal(hut.gameObject.uniqueId, knight.knight.hutUniqueId);
            Vector3 home = hut.GetPosition() + new Vector3(-0.5f, -0.25f, 0f);
            Assert.True((knight.GetPosition() - home).sqrMagnitude < 0.01f);

            JToken saved = GameRun.Quit(host, saveDir)["playerMapData"][0]["playerKnightObjects"].Single(k => (long)k["homeUniqueId"] == hut.gameObject.uniqueId);
            Assert.Equal("knight_1", (string)saved["id"]);
            Assert.Equal("HeroIdle", (string)saved["currState"]);
        }

        [Fact]
        public void KeepFootprintExplanationClosesOnItsCloseButton()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            DraneDex draneDex = ServiceLocator.Instance.GetService<DraneDex>();
            // Opens the panel directly through DraneDex with the flag true, which puts it in
            // globalActivePanels. The close button must remove it from there.
            draneDex.OpenPanelView("keep_footprint_explanation", true);
            Assert.Contains("keep_footprint_explanation", draneDex.globalActivePanels);

            Assert.True(host.Click("MergeKingdomMain/keep_footprint_explanation/close"));
            Assert.DoesNotContain("keep_footprint_explanation", draneDex.globalActivePanels);
        }
    }
}
