/*
 * Drives the merge board end to end. Each test starts a game on a new save directory through
 * GameRun and sends it text commands such as "drag cell r c cell r c" and "tap cell r c", or raw
 * touches. It waits for the game to settle, then reads the board through GameRun's static At, IdAt
 * and Count, and sometimes reads the JSON save that GameRun.Quit returns. The two private helpers
 * search that save and measure how far an entity sits from a cell's isometric centre. Every cell,
 * id and count asserted here depends on the layout a new save starts with.
 */
using System;
using System.IO;
using System.Linq;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Rendering;
using Entitas;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

using static MergeKingdom.Tests.GameRun;

namespace MergeKingdom.Tests
{
    public class BoardTests
    {
        /// <summary>
        /// Path prefix for top-bar buttons; the selection popup's button names are appended to it
        /// before host.Click.
        /// </summary>
        private const string TopBar = "MergeKingdomMain/top_bar/";

        /// <summary>
        /// Searches only the first map in the save. A missing row or col key is read as 0, so an
        /// object on row 0 or column 0 still matches when that key is absent.
        /// </summary>
        private static bool Saved(JObject save, string id, int row, int column)
        {
            return save["playerMapData"][0]["playerMapObjects"].Any(o => (string)o["id"] == id && ((int?)o["row"] ?? 0) == row && ((int?)o["col"] ?? 0) == column);
        }

        /// <summary>
        /// Distance in world units between the entity's position and the centre that
        /// IsoTransform.CartToIsoCenter gives for the cell. Tests use 0.05 to mean the object rests
        /// on the cell and 0.3 to mean it has been pushed off it.
        /// </summary>
        private static float Distance(Entity entity, int row, int column)
        {
            Vector2 center = ServiceLocator.Instance.GetService<IsoTransform>().CartToIsoCenter(row, column);
            return Vector2.Distance(entity.GetPosition(), center);
        }

        [Fact]
        public void DragToAFreeCellMovesTheObjectAndTheSaveShowsIt()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);

            host.Command("drag cell 5 2 cell 3 0");
            host.Wait(1f);

            Assert.Equal("pine_tree_1", IdAt(3, 0));
            Assert.Null(At(5, 2));
            JObject save = GameRun.Quit(host, saveDir);
            Assert.True(Saved(save, "pine_tree_1", 3, 0));
            Assert.False(Saved(save, "pine_tree_1", 5, 2));
        }

        [Fact]
        public void ThreeAlikeMergeIntoTheNextTierAndThreeOfThatIntoTheOneAfter()
        {
            string saveDir = GameRun.NewSaveDir();
            var host = GameRun.StartGame(saveDir);

            host.Command("drag cell 5 2 cell 2 2");
            host.Wait(1f);
            Assert.Equal("pine_tree_2", IdAt(2, 2));
            Assert.Null(At(2, 3));
            Assert.Null(At(5, 2));
            Assert.Equal(1, Count("pine_tree_1"));

            host.Command("drag cell 2 2 cell 5 5");
            host.Wait(1f);
            Assert.Equal("pine_tree_3", IdAt(5, 5));
            Assert.Equal(0, Count("pine_tree_2"));

            JObject save = GameRun.Quit(host, saveDir);
            Assert.True(Saved(save, "pine_tree_3", 5, 5));
            // Every tier produced during the run must be in the saved discoveredObjectsId list.
            Assert.Contains("pine_tree_2", save["discoveredObjectsId"].Values<string>());
            Assert.Contains("pine_tree_3", save["discoveredObjectsId"].Values<string>());
        }

        [Fact]
        public void FourAlikeGiveOneResultAndOneLeftover()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Command("drag cell 5 2 cell 2 1");
            host.Wait(1f);
            Assert.Equal("pine_tree_1", IdAt(2, 1));

            host.Command("drag cell 10 2 cell 2 2");
            host.Wait(1f);

            Assert.Equal("pine_tree_2", IdAt(2, 2));
            Assert.Equal(1, Count("pine_tree_1"));
            Assert.Equal(3, Count("pine_tree_2"));
        }

        [Fact]
        public void DropOnAnotherObjectSwapsAndTwoAlikeDoNotMerge()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());

            host.Command("drag cell 10 2 cell 8 1");
            host.Wait(1f);
            Assert.Equal("pine_tree_1", IdAt(8, 1));
            Assert.Equal(1, Count("bush_0"));

            host.Command("drag cell 8 1 cell 5 2");
            host.Wait(1f);
            Assert.Equal("pine_tree_1", IdAt(5, 2));
            Assert.Equal(4, Count("pine_tree_1"));
            Assert.Equal(2, Count("pine_tree_2"));
        }

        [Fact]
        public void DropOnCursedLandOrOffTheLandReturnsTheObject()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());

            host.Command("drag cell 5 2 cell 3 7");
            host.Wait(1f);
            Assert.Equal("pine_tree_1", IdAt(5, 2));
            Assert.Null(At(3, 7));

            host.Command("drag cell 5 2 cell -4 -4");
            host.Wait(1f);
            Assert.Equal("pine_tree_1", IdAt(5, 2));
            Assert.True(Distance(At(5, 2), 5, 2) < 0.05f);
        }

        [Fact]
        public void DraggingOverAGroupPreviewsTheMergeAndLeavingTakesItBack()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            Vector2 from = host.CellOnScreen(5, 2), over = host.CellOnScreen(2, 2), away = host.CellOnScreen(3, 0);
            Entity neighbour = At(2, 3);
            // The neighbour's CellController is the one whose ownerCell is the neighbour entity's
            // grid cell.
            CellController neighbourCell = UnityEngine.Object.FindObjectsOfType<CellController>().First(c => c.ownerCell == neighbour.grid.cell);

            host.Touch(TouchPhase.Began, from, Vector2.zero);
            for (int i = 1; i <= 10; i++)
                host.Touch(TouchPhase.Moved, Vector2.Lerp(from, over, i / 10f), (over - from) / 10f);
            // While the finger hovers over (2,2), the neighbour at (2,3) must be pushed more than
            // 0.3 off its centre, and its cell highlight must show Merging. currType is read by
            // name through GameRun.Field.
            host.Wait(0.5f);
            Assert.True(Distance(neighbour, 2, 3) > 0.3f);
            Assert.Equal(HighlightType.Merging, GameRun.Field<HighlightType>(neighbourCell, "currType"));
            Assert.True(neighbourCell.highlightRenderer.gameObject.activeSelf);

            for (int i = 1; i <= 10; i++)
                host.Touch(TouchPhase.Moved, Vector2.Lerp(over, away, i / 10f), (away - over) / 10f);
            // After the finger moves away to (3,0), the neighbour must be back within 0.05 and the
            // highlight hidden. The final Ended touch then releases the drag.
            host.Wait(0.5f);
            Assert.True(Distance(neighbour, 2, 3) < 0.05f);
            Assert.False(neighbourCell.highlightRenderer.gameObject.activeSelf);
            host.Touch(TouchPhase.Ended, away, Vector2.zero);
        }

        [Fact]
        public void TappingObjectsRunsTheirSpawnCoinAndExperienceActions()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Wait(1f);

            host.Command("tap cell 8 1");
            host.Wait(0.5f);
            Assert.Equal(5, Count("pine_tree_1"));

            host.Command("tap cell 8 3");
            host.Wait(2f);
            Assert.Equal(10, GameRun.Player().playerSoftCurrency);
            Assert.Equal(0, Count("coin_0"));

            // LogOf returns the log text written while the lambda runs, so the level-up message is
            // checked against this tap only.
            string log = LogOf(() =>
            {
                host.Command("tap cell 8 5");
                host.Wait(3f);
            });
            Assert.Equal(60, GameRun.Player().experience);
            Assert.Equal(1, GameRun.Player().kingdomLevel);
            Assert.Contains("Player leveled up to 1", log);
        }

        [Fact]
        public void ACoinOnAFullTreasuryStaysAndSaysSo()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Wait(1f);
            double full = ServiceLocator.Instance.GetService<DataProvider>().GetMaxSoftCurrCapacity();
            GameRun.Player().playerSoftCurrency = full;

            host.Command("tap cell 8 3");
            host.Wait(0.5f);

            // A full treasury keeps the balance unchanged and leaves the coin on the board. A
            // "Treasury full!" label must appear among the texts under FloatingTextRoot.
            Assert.Equal(full, GameRun.Player().playerSoftCurrency);
            Assert.Equal(1, Count("coin_0"));
            Assert.Contains("Treasury full!", GameObject.Find("FloatingTextRoot").GetComponentsInChildren<TextMeshProUGUI>().Select(t => t.text));
        }

        [Fact]
        public void SelectionPopupSellsAsksToConfirmAndTrashes()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            host.Wait(1f);

            host.Click(TopBar + "sellSelectionPopup");
            Assert.Equal(0, GameRun.Player().playerSoftCurrency);
            Assert.Equal(4, Count("pine_tree_1"));

            host.Command("tap cell 10 2");
            host.Click(TopBar + "sellSelectionPopup");
            Assert.Equal(1, GameRun.Player().playerSoftCurrency);
            Assert.Null(At(10, 2));

            host.Wait(0.5f);
            host.Command("tap cell 14 1");
            host.Click(TopBar + "sellSelectionPopup");
            Assert.Equal("pine_tree_3", IdAt(14, 1));
            Assert.Equal(1, GameRun.Player().playerSoftCurrency);
            host.Click(TopBar + "confirmSelectionPopup");
            Assert.Null(At(14, 1));
            Assert.Equal(21, GameRun.Player().playerSoftCurrency);

            host.Wait(0.5f);
            host.Command("tap cell 5 5");
            host.Click(TopBar + "trashSelectionPopup");
            Assert.Null(At(5, 5));
            Assert.Equal(21, GameRun.Player().playerSoftCurrency);

            // Spawns a new pine_tree_3 through the option commands. Its cell is not known in
            // advance, so it is found as the only placed pine_tree_3 and tapped by its row and
            // column.
            host.Command("option objectId pine_tree_3");
            host.Command("option SpawnSingleObject");
            host.Wait(0.5f);
            Entity tree = Pools.sharedInstance.game.GetEntities(GameMatcher.GameObject).Single(e => e.hasGrid && e.gameObject.id == "pine_tree_3");
            host.Command("tap cell " + tree.grid.cell.row + " " + tree.grid.cell.column);
            // Trashing this pine_tree_3 needs the confirm click. Afterwards none are left and gold
            // stays 21.
            host.Click(TopBar + "trashSelectionPopup");
            host.Click(TopBar + "confirmSelectionPopup");
            Assert.Equal(0, Count("pine_tree_3"));
            Assert.Equal(21, GameRun.Player().playerSoftCurrency);
        }

        [Fact]
        public void ATimeMultiplierFootprintLowersTheTimersInItsArea()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            Entity hourglass = At(12, 4);

            float before = hourglass.timedAction.targetTime;
            host.Wait(2f);
            float inside = before - hourglass.timedAction.targetTime;

            host.Command("drag cell 12 4 cell 3 0");
            host.Wait(0.5f);
            Assert.Equal("hourglass_0", IdAt(3, 0));
            // The baseline is re-read after the move, so only time spent outside the area counts.
            before = hourglass.timedAction.targetTime;
            host.Wait(2f);
            float outside = before - hourglass.timedAction.targetTime;

            Assert.InRange(inside - outside, 1.8f, 2.2f);
        }
    }
}
