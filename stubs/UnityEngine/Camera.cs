// Stand-in for Unity's Camera, Screen and Input: an orthographic camera's screen/world conversions,
// a screen size set by the host, and touches and mouse fed by the host.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; } = true;
        public Color backgroundColor { get; set; }

        public static Camera main
        {
            get
            {
                // Returns the Camera on the first active object tagged MainCamera, even when that
                // Camera is disabled, and null when that object has none; Unity returns only the
                // first enabled tagged camera.
                GameObject go = GameObject.FindGameObjectWithTag("MainCamera");
                return go == null ? null : go.GetComponent<Camera>();
            }
        }

        private float UnitsPerPixel { get { return orthographicSize * 2f / Screen.height; } }

        /// <summary>
        /// Treats every camera as orthographic and ignores its rotation, unlike Unity, which
        /// projects a perspective camera through its field of view and applies rotation.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Vector3 offset = new Vector3((position.x - Screen.width / 2f) * UnitsPerPixel, (position.y - Screen.height / 2f) * UnitsPerPixel, 0);
            Vector3 world = transform.position + offset;
            return new Vector3(world.x, world.y, position.z + transform.position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 offset = position - transform.position;
            return new Vector3(offset.x / UnitsPerPixel + Screen.width / 2f, offset.y / UnitsPerPixel + Screen.height / 2f, offset.z);
        }

        public Ray ScreenPointToRay(Vector3 position) { return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0)), transform.rotation * Vector3.forward); }

        public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }

        public Vector3 WorldToViewportPoint(Vector3 position) { return ScreenToViewportPoint(WorldToScreenPoint(position)); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 326f;
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum KeyCode { None, Escape, Space, Return, Backspace, R }

    public static class Input
    {
        private static readonly List<Touch> current = new List<Touch>();
        private static readonly bool[] buttons = new bool[3];
        private static readonly bool[] buttonsDown = new bool[3];
        private static readonly bool[] buttonsUp = new bool[3];

        public static Vector3 mousePosition { get; set; }
        public static int touchCount { get { return current.Count; } }
        public static Touch[] touches { get { return current.ToArray(); } }
        public static Touch GetTouch(int index) { return current[index]; }
        public static bool GetMouseButton(int button) { return buttons[button]; }
        public static bool GetMouseButtonDown(int button) { return buttonsDown[button]; }
        public static bool GetMouseButtonUp(int button) { return buttonsUp[button]; }
        /// <summary>
        /// Always false in this stub, where Unity reports a key pressed this frame.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return false; }

        public static void SetTouches(params Touch[] touches)
        {
            current.Clear();
            current.AddRange(touches);
        }

        public static void SetMouse(Vector3 position, bool pressed)
        {
            mousePosition = position;
            // The down and up flags hold until the next SetMouse call rather than for one frame as
            // in Unity.
            buttonsDown[0] = pressed && !buttons[0];
            buttonsUp[0] = !pressed && buttons[0];
            buttons[0] = pressed;
        }
    }
}
