/*
 * Tests board touch input. A drag on empty land pans the camera against the finger, pinches zoom
 * within fixed bounds, and a tap reaches a registered tap handler with its screen position.
 * EmptyLandOnScreen finds a starting point for these gestures by scanning the grid row by row. It
 * takes the first empty, unlocked, non-void cell whose center projects inside an inset screen
 * rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using Entitas;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class InputTests
    {
        /// <summary>
        /// Records the position of each TapDown and TapUp call and returns false from both.
        /// </summary>
        private class RecordingTapHandler : TapHandler
        {
            public readonly List<Vector2> downs = new List<Vector2>();
            public readonly List<Vector2> ups = new List<Vector2>();

            public bool TapDown(Vector2 touchPos, Entity tapped)
            {
                downs.Add(touchPos);
                return false;
            }

            public bool TapUp(Vector2 touchPos, Entity tapped)
            {
                ups.Add(touchPos);
                return false;
            }
        }

        private static Vector2 EmptyLandOnScreen()
        {
            GridController grid = ServiceLocator.Instance.GetService<PersistenceManager>().gridController;
            IsoTransform iso = ServiceLocator.Instance.GetService<IsoTransform>();
            // Inset of 200 px at the sides and 300 px at top and bottom; on a 1080×1920 screen
            // this is a 680×1320 rectangle starting at (200,300).
            var screen = new Rect(200, 300, Screen.width - 400, Screen.height - 600);
            for (int row = 0; row < grid.rows; row++)
            {
                for (int col = 0; col < grid.columns; col++)
                {
                    Cell cell = grid.GetCell(row, col);
                    // The cell center's isometric world position is projected to screen pixels for
                    // the containment check.
                    Vector2 at = Camera.main.WorldToScreenPoint(iso.CartToIsoCenter(row, col));
                    if (cell != null && cell.IsEmpty() && !cell.IsLocked && !cell.IsVoidCell() && screen.Contains(at))
                        return at;
                }
            }
            // Thrown when no cell meets every condition.
            throw new InvalidOperationException("no empty land on screen");
        }

        [Fact]
        public void DragOnEmptyLandMovesTheCameraAgainstTheFinger()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            Camera camera = Camera.main;
            // The finger moves 600 px left; finger holds that motion in world units.
            Vector2 from = EmptyLandOnScreen(), to = from - new Vector2(600, 0);
            Vector3 finger = camera.ScreenToWorldPoint(to) - camera.ScreenToWorldPoint(from);
            Vector3 before = camera.transform.position;

            host.Drag(from.x, from.y, to.x, to.y);
            host.Wait(2f);

            Vector3 moved = camera.transform.position - before;
            // The camera has to move along x by 80 to 90 percent of the finger's world motion in
            // the opposite direction, with 0.01 slack, and not at all along y.
            Assert.InRange(moved.x, -0.8f * finger.x, -0.9f * finger.x + 0.01f);
            Assert.Equal(0f, moved.y, 3);
        }

        [Fact]
        public void PinchZoomsWithinTheConfiguredBounds()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            // Size starts at 6. A pinch from 200 to 600 shrinks it, five pinches from 100 to 1000
            // end at the lower bound 3, and a pinch from 1000 to 100 raises it again.
            Assert.Equal(6f, Camera.main.orthographicSize, 3);
            host.Pinch(540, 960, 200, 600);
            Assert.True(Camera.main.orthographicSize < 6f);
            for (int i = 0; i < 5; i++)
                host.Pinch(540, 960, 100, 1000);
            Assert.Equal(3f, Camera.main.orthographicSize, 3);
            host.Pinch(540, 960, 1000, 100);
            Assert.True(Camera.main.orthographicSize > 3f);
        }

        [Fact]
        public void TapReachesTheTapHandlerWithTheTappedPosition()
        {
            var host = GameRun.StartGame(GameRun.NewSaveDir());
            // The camp Systems are read from SystemsAdapter's static systems dictionary by
            // reflection, and the recorder is added to the GestureController among their execute
            // systems.
            Systems camp = ((Dictionary<string, Systems>)GameRun.Static(typeof(SystemsAdapter), "systems"))["camp"];
            var taps = new RecordingTapHandler();
            GameRun.Field<List<IExecuteSystem>>(camp, "executeSystems").OfType<GestureController>().First().AddTapHandler(taps);
            Vector2 land = EmptyLandOnScreen();
            host.Wait(1f);

            host.Tap(land.x, land.y);

            // One tap has to produce exactly one down and one up, both at the tapped point.
            Assert.Equal(new[] { land }, taps.downs);
            Assert.Equal(new[] { land }, taps.ups);
        }
    }
}
