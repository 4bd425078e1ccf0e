using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using Entitas;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class InputTests : IDisposable
    {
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

        public void Dispose()
        {
            DataProvider.DATA_DIR = "Data/";
        }

        private static Host.Host StartGame(out Vector2 emptyLand)
        {
            ((Dictionary<string, Systems>)GameRun.Static(typeof(SystemsAdapter), "systems")).Clear();
            typeof(SystemsAdapter).GetProperty("currentId").SetValue(null, null);
            TutorialSystem.enable = false;
            DataProvider.DATA_DIR = "Data/";
            var host = GameRun.Start("MergeKingdomMain");
            var clock = Stopwatch.StartNew();
            while (SystemsAdapter.currentId != "camp" && clock.Elapsed < TimeSpan.FromSeconds(30))
                host.Frame();
            Assert.Equal("camp", SystemsAdapter.currentId);
            host.Wait(0.5f);
            emptyLand = EmptyLandOnScreen();
            return host;
        }

        private static Vector2 EmptyLandOnScreen()
        {
            GridController grid = ServiceLocator.Instance.GetService<PersistenceManager>().gridController;
            IsoTransform iso = ServiceLocator.Instance.GetService<IsoTransform>();
            var screen = new Rect(200, 300, Screen.width - 400, Screen.height - 600);
            for (int row = 0; row < grid.rows; row++)
            {
                for (int col = 0; col < grid.columns; col++)
                {
                    Cell cell = grid.GetCell(row, col);
                    Vector2 at = Camera.main.WorldToScreenPoint(iso.CartToIsoCenter(row, col));
                    if (cell != null && cell.IsEmpty() && !cell.IsLocked && !cell.IsVoidCell() && screen.Contains(at))
                        return at;
                }
            }
            throw new InvalidOperationException("no empty land on screen");
        }

        private static T CampSystem<T>()
        {
            Systems camp = ((Dictionary<string, Systems>)GameRun.Static(typeof(SystemsAdapter), "systems"))["camp"];
            var systems = (List<IExecuteSystem>)typeof(Systems).GetField("executeSystems", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(camp);
            return systems.OfType<T>().First();
        }

        private static GameConfig Config()
        {
            return ServiceLocator.Instance.GetService<DataProvider>().GetData<GameConfig>("game_config");
        }

        [Fact]
        public void DragOnEmptyLandMovesTheCameraAgainstTheDrag()
        {
            var host = StartGame(out Vector2 from);
            Camera camera = Camera.main;
            Vector3 start = camera.transform.position;
            Vector2 to = from - new Vector2(600, 0);
            Vector3 finger = camera.ScreenToWorldPoint(to) - camera.ScreenToWorldPoint(from);

            host.Drag(from.x, from.y, to.x, to.y);
            host.Wait(2f);

            Vector3 moved = camera.transform.position - start;
            Assert.InRange(moved.x, -0.8f * finger.x, -0.9f * finger.x + 0.01f);
            Assert.Equal(0f, moved.y, 3);
        }

        [Fact]
        public void PinchApartZoomsInDownToTheMinimumAndTogetherZoomsOut()
        {
            var host = StartGame(out _);
            Camera camera = Camera.main;
            GameConfig config = Config();
            Assert.Equal(config.initCameraZoom, camera.orthographicSize);

            Pinch(host, 20f, 5);
            Assert.InRange(camera.orthographicSize, config.minCameraZoom, config.initCameraZoom - 0.01f);

            Pinch(host, 60f, 20);
            Assert.Equal(config.minCameraZoom, camera.orthographicSize);

            Pinch(host, -20f, 5);
            Assert.InRange(camera.orthographicSize, config.minCameraZoom + 0.01f, config.maxCameraZoom);
        }

        private static void Pinch(Host.Host host, float step, int frames)
        {
            Vector2 first = new Vector2(440, 960), second = new Vector2(640, 960);
            Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Began, position = first },
                new Touch { fingerId = 1, phase = TouchPhase.Began, position = second });
            host.Frame();
            for (int i = 0; i < frames; i++)
            {
                Vector2 delta = new Vector2(step, 0);
                first -= delta;
                second += delta;
                Input.SetTouches(new Touch { fingerId = 0, phase = TouchPhase.Moved, position = first, deltaPosition = -delta },
                    new Touch { fingerId = 1, phase = TouchPhase.Moved, position = second, deltaPosition = delta });
                host.Frame();
            }
            Input.SetTouches();
            host.Frame();
        }

        [Fact]
        public void TapReachesTheTapHandlerWithTheTappedPosition()
        {
            var host = StartGame(out Vector2 land);
            var taps = new RecordingTapHandler();
            CampSystem<GestureController>().AddTapHandler(taps);

            host.Tap(land.x, land.y);

            Assert.Equal(new[] { land }, taps.downs);
            Assert.Equal(new[] { land }, taps.ups);
        }
    }
}
