// The host example: does Unity's part and no more. Builds the scene's few objects, adds the start
// object, steps frames at a fixed rate in real time and plays script commands as touches, clicks and app events.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BrataRen.Framework.IsoMath;
using BrataRen.Framework.Services;
using BrataRen.MergeKingdom.Battle;
using BrataRen.MergeKingdom.Controllers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace MergeKingdom.Host
{
    public class Host
    {
        public const float FrameStep = 0.05f;
        /// <summary>
        /// The battle camera, its boundaries and the slots sit on this row; the boundaries then
        /// span y -150 to -50.
        /// </summary>
        private const float BattleArenaY = -100;
        public GameObject startObject { get; private set; }
        public bool quit { get; private set; }

        public Host(string startClass, string saveDir)
        {
            PlayerLoop.Reset();
            Application.persistentDataPath = Path.GetFullPath(saveDir);
            Directory.CreateDirectory(Application.persistentDataPath);
            Screen.width = 1080;
            Screen.height = 1920;
            var container = new GameObject("CameraContainer");
            // Kept inactive until every field below and the container's controller list are set,
            // so the controllers are not enabled half-configured.
            container.SetActive(false);
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.transform.SetParent(container.transform);
            camera.transform.position = new Vector3(0, 0, -10);
            var cameraController = camera.AddComponent<CameraController>();
            cameraController.activeSystemId = "camp";
            cameraController.lerpAmount = 10f;
            cameraController.Boundaries = new Rect(-50, -50, 100, 100);
            cameraController.ParallaxLayers = new ParallaxLayer[0];
            var battleCamera = new GameObject("Battle Camera");
            battleCamera.transform.SetParent(container.transform);
            battleCamera.transform.position = new Vector3(0, BattleArenaY, -10);
            var battleCameraController = battleCamera.AddComponent<CameraController>();
            battleCameraController.activeSystemId = "battle_system";
            battleCameraController.Boundaries = new Rect(-50, BattleArenaY - 50, 100, 100);
            battleCameraController.ParallaxLayers = new ParallaxLayer[0];
            battleCamera.SetActive(false);
            container.AddComponent<CameraContainerController>().cameraControllers = new[] { cameraController, battleCameraController };
            container.SetActive(true);
            new GameObject("EventSystem").AddComponent<EventSystem>();
            new GameObject("FloatingTextRoot", typeof(RectTransform)) { tag = "FloatingTextRoot" };
            foreach (BattleSide side in new[] { BattleSide.PLAYER, BattleSide.ENEMY })
                for (int slotNum = 0; slotNum < 3; slotNum++)
                {
                    BattleSlot slot = new GameObject("BattleSlot").AddComponent<BattleSlot>();
                    slot.battleSide = side;
                    slot.slotNum = slotNum;
                    // Player slots at x -2, -4, -6 and enemy slots at 2, 4, 6, all on the battle
                    // arena's row.
                    slot.transform.position = new Vector3((side == BattleSide.PLAYER ? -2 : 2) * (slotNum + 1), BattleArenaY, 0);
                }
            // Searches every loaded assembly and takes the first match; startClass must be a full
            // type name. None found throws before anything is added.
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(startClass))
                .FirstOrDefault(t => t != null) ?? throw new ArgumentException("host: no start class " + startClass);
            startObject = new GameObject(startClass);
            startObject.AddComponent(type);
            // One frame runs so the start object starts up before the first command.
            Frame();
        }

        public void Frame()
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            PlayerLoop.Step(FrameStep);
            // Milliseconds left of the 50 ms budget. A slow step sleeps nothing, so real time
            // stretches while game time still advances 0.05 per frame.
            int rest = (int)(FrameStep * 1000 - clock.ElapsedMilliseconds);
            if (rest > 0)
                System.Threading.Thread.Sleep(rest);
        }

        public void Wait(float seconds)
        {
            // The half-step margin absorbs float drift and rounds to the nearest frame count: 1
            // second gives 20 frames, 0.12 gives 2, 0.13 gives 3, zero or negative gives none.
            for (float t = 0; t < seconds - FrameStep / 2; t += FrameStep)
                Frame();
        }

        public void Touch(TouchPhase phase, Vector2 position, Vector2 delta)
        {
            // Touch and mouse are set together; the mouse button counts as held in every phase but
            // Ended.
            Input.SetTouches(new Touch { fingerId = 0, phase = phase, position = position, deltaPosition = delta, tapCount = 1 });
            Input.SetMouse(position, phase != TouchPhase.Ended);
            Frame();
        }

        public void Tap(float x, float y)
        {
            Tap(new Vector2(x, y));
        }

        public void Tap(Vector2 at)
        {
            Touch(TouchPhase.Began, at, Vector2.zero);
            Touch(TouchPhase.Ended, at, Vector2.zero);
            Release();
        }

        public void Drag(float x1, float y1, float x2, float y2)
        {
            Drag(new Vector2(x1, y1), new Vector2(x2, y2));
        }

        public void Drag(Vector2 from, Vector2 to)
        {
            const int steps = 10;
            Vector2 previous = from;
            Touch(TouchPhase.Began, from, Vector2.zero);
            for (int i = 1; i <= steps; i++)
            {
                Vector2 at = Vector2.Lerp(from, to, i / (float)steps);
                Touch(TouchPhase.Moved, at, at - previous);
                previous = at;
            }
            Touch(TouchPhase.Ended, to, Vector2.zero);
            Release();
        }

        public void Pinch(float x, float y, float fromDistance, float toDistance)
        {
            const int steps = 10;
            // Two fingers on a horizontal line through (x, y), each moving half the step outward:
            // from 100 to 300 the step is 20 and the first move puts them at x-60 and x+60.
            Func<float, TouchPhase, float, Touch[]> fingers = (distance, phase, delta) => new[]
            {
                new Touch { fingerId = 0, phase = phase, position = new Vector2(x - distance / 2, y), deltaPosition = new Vector2(-delta / 2, 0) },
                new Touch { fingerId = 1, phase = phase, position = new Vector2(x + distance / 2, y), deltaPosition = new Vector2(delta / 2, 0) }
            };
            Input.SetTouches(fingers(fromDistance, TouchPhase.Began, 0));
            Frame();
            float step = (toDistance - fromDistance) / steps;
            for (int i = 1; i <= steps; i++)
            {
                Input.SetTouches(fingers(fromDistance + step * i, TouchPhase.Moved, step));
                Frame();
            }
            Input.SetTouches(fingers(toDistance, TouchPhase.Ended, 0));
            Frame();
            Release();
        }

        private void Release()
        {
            Input.SetTouches();
            Input.SetMouse(Input.mousePosition, false);
            Frame();
        }

        public bool Click(string path)
        {
            GameObject target = GameObject.Find(path);
            Button button = target == null ? null : target.GetComponent<Button>();
            Toggle toggle = target == null ? null : target.GetComponent<Toggle>();
            // A Toggle is used only when the object has no Button; isOn is flipped directly.
            if (button == null && toggle != null && toggle.isActiveAndEnabled && toggle.interactable)
            {
                toggle.isOn = !toggle.isOn;
                Frame();
                return true;
            }
            if (button == null || !button.isActiveAndEnabled || !button.interactable)
            {
                Console.WriteLine("host: no active button at " + path);
                return false;
            }
            try
            {
                // Handler exceptions are logged rather than thrown, so a script keeps running and
                // the frame still advances.
                button.onClick.Invoke();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            PlayerLoop.EndOfFrame();
            Frame();
            return true;
        }

        public bool Type(string path, string text)
        {
            GameObject target = GameObject.Find(path);
            InputField field = target == null ? null : target.GetComponent<InputField>();
            if (field == null || !field.isActiveAndEnabled)
            {
                Console.WriteLine("host: no active input field at " + path);
                return false;
            }
            field.text = text;
            field.onEndEdit.Invoke(field.text);
            PlayerLoop.EndOfFrame();
            Frame();
            return true;
        }

        public bool Option(string name, string value)
        {
            // Values are converted with the invariant culture, so a float option takes "1.5", not
            // "1,5".
            PropertyInfo property = typeof(SROptions).GetProperty(name);
            MethodInfo method = typeof(SROptions).GetMethod(name, System.Type.EmptyTypes);
            if (property != null && value != null)
                property.SetValue(SROptions.Current, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
            else if (method != null)
                method.Invoke(SROptions.Current, null);
            else
            {
                Console.WriteLine("host: no option " + name);
                return false;
            }
            Frame();
            return true;
        }

        public Vector2 CellOnScreen(int row, int column)
        {
            // Uses the camera tagged MainCamera, the camp camera, to map a cell centre to screen
            // pixels.
            return Camera.main.WorldToScreenPoint(ServiceLocator.Instance.GetService<IsoTransform>().CartToIsoCenter(row, column));
        }

        public void Run(TextReader script)
        {
            string line;
            // quit is checked before each read, so lines after "quit" are never run.
            while (!quit && (line = script.ReadLine()) != null)
                Command(line);
        }

        public void Command(string line)
        {
            // Null separators split on any whitespace and drop empty entries; lines starting with
            // # are ignored.
            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return;
            Func<int, float> number = i => float.Parse(words[i], CultureInfo.InvariantCulture);
            // A point is either "cell row column" (three words) or "x y" (two), so a drag's second
            // point starts at word 4 or 3, as in "drag cell 2 3 cell 4 5" or "drag 10 20 30 40".
            Func<int, Vector2> point = i => words[i] == "cell"
                ? CellOnScreen((int)number(i + 1), (int)number(i + 2))
                : new Vector2(number(i), number(i + 1));
            switch (words[0])
            {
                case "wait": Wait(number(1)); break;
                case "tap": Tap(point(1)); break;
                case "drag": Drag(point(1), point(words[1] == "cell" ? 4 : 3)); break;
                case "pinch": Pinch(number(1), number(2), number(3), number(4)); break;
                // Takes the rest of the raw line so paths containing spaces survive; Trim first so
                // leading whitespace does not shift the five characters cut off.
                case "click": Click(line.Trim().Substring(5).Trim()); break;
                // The path is a single word; the text is rejoined with single spaces, so runs of
                // spaces collapse.
                case "type": Type(words[1], string.Join(" ", words.Skip(2))); break;
                // No value passes null, which makes Option call a parameterless method instead of
                // setting a property.
                case "option": Option(words[1], words.Length > 2 ? string.Join(" ", words.Skip(2)) : null); break;
                case "pause": PlayerLoop.SendApplicationPause(true); Frame(); break;
                case "resume": PlayerLoop.SendApplicationPause(false); Frame(); break;
                // Sleeps half a second of real time without stepping, then stops Run.
                case "quit": PlayerLoop.SendApplicationQuit(); System.Threading.Thread.Sleep(500); quit = true; break;
                default: Console.WriteLine("host: unknown command " + line); break;
            }
        }
    }
}
