using System.Collections.Generic;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.Framework.Tutorial;
using BrataRen.MergeKingdom;
using BrataRen.MergeKingdom.Controllers;
using BrataRen.MergeKingdom.Controllers.Grid;
using BrataRen.MergeKingdom.Data;
using BrataRen.MergeKingdom.Managers;
using Entitas;
using UnityEngine;
using Xunit;

namespace MergeKingdom.Tests
{
    public class InputTests
    {
        private class SystemsDriver : MonoBehaviour
        {
            private void Update()
            {
                SystemsAdapter.Execute();
            }
        }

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

        private static Host.Host StartInput(out GestureController gestures, out Vector2 emptyLand)
        {
            var host = GameRun.Start("DraneDexMain");
            TutorialSystem.enable = false;
            Pools.sharedInstance.SetAllPools();
            ServiceLocator services = ServiceLocator.Instance;
            services.AddService(new IsoTransform());
            services.AddService(new DataProvider());
            services.AddService(new TiledDataManager());
            PersistenceManager persistenceManager = new PersistenceManager();
            services.AddService(persistenceManager);
            persistenceManager.LoadPlayerData(true).Wait();
            ObjectFactory objectFactory = new ObjectFactory();
            services.AddService(objectFactory);
            GridController gridController = new GridController();
            WorldController world = new WorldController(gridController);
            objectFactory.Initialize(gridController, persistenceManager, null, null, world, null, new ContextUIController(), null);
            gridController.Initialize();

            var container = Object.FindObjectOfType<CameraContainerController>();
            var pinch = new PinchController(container);
            gestures = new GestureController(world);
            gestures.AddDragHandler(new DraggingController(container));
            gestures.AddPinchHandler(pinch);
            ResetSystemsAdapter();
            SystemsAdapter.Add("camp", new Systems().Add(gestures).Add(pinch));
            SystemsAdapter.SetCurrent("camp");
            SystemsAdapter.Initialise();
            new GameObject("SystemsDriver").AddComponent<SystemsDriver>();
            host.Wait(1f);

            Cell cell = world.GetClosestEmptyCell(world.GetClosestHealedCell(0, 0));
            emptyLand = Camera.main.WorldToScreenPoint(world.GetWorldPosOfCell(cell));
            return host;
        }

        private static void ResetSystemsAdapter()
        {
            ((Dictionary<string, Systems>)GameRun.Static(typeof(SystemsAdapter), "systems")).Clear();
            typeof(SystemsAdapter).GetProperty("currentId").SetValue(null, null);
        }

        private static GameConfig Config()
        {
            return ServiceLocator.Instance.GetService<DataProvider>().GetData<GameConfig>("game_config");
        }

        [Fact]
        public void DragOnEmptyLandMovesTheCameraAgainstTheDrag()
        {
            var host = StartInput(out _, out Vector2 from);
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
            var host = StartInput(out _, out _);
            Camera camera = Camera.main;
            GameConfig config = Config();
            Assert.Equal(config.initCameraZoom, camera.orthographicSize);

            Pinch(host, 20f, 5);
            Assert.InRange(camera.orthographicSize, config.minCameraZoom, config.initCameraZoom - 0.01f);

            Pinch(host, 20f, 200);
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
            var host = StartInput(out GestureController gestures, out Vector2 land);
            var taps = new RecordingTapHandler();
            gestures.AddTapHandler(taps);

            host.Tap(land.x, land.y);

            Assert.Equal(new[] { land }, taps.downs);
            Assert.Equal(new[] { land }, taps.ups);
        }
    }
}
