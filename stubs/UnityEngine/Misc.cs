// Stand-in for Unity's small engine services: Debug, Time, Input (fed by the host), Cursor, Screen,
// Application, events for OnGUI, attributes and KeyCode.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        public static void LogException(Exception e) => Console.Error.WriteLine(e);
        /// <summary>
        /// Draws nothing here, while Unity draws the ray in the Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 1/60 second here, so time is frameCount / 60 (frame 120 gives 2), while Unity
        /// measures the real interval between frames.
        /// </summary>
        public static float deltaTime => 1f / 60f;
        public static float time => (float)(Engine.frameCount / 60.0);
        public static float unscaledTime => time;
        public static int frameCount => Engine.frameCount;
    }

    public static class Application
    {
        public static bool isEditor => false;
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, while Unity reports the current window or screen size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    /// <summary>Input as the host feeds it: keys and mouse buttons held this frame, the pointer and its axes.</summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), previous = new HashSet<KeyCode>();
        static bool[] buttons = new bool[3], previousButtons = new bool[3];
        static Vector2 axes;

        public static Vector3 mousePosition { get; set; }

        /// <summary>Host: the keys and mouse buttons held during the next frame, and how far the pointer moves.</summary>
        public static void SetFrameInput(IEnumerable<KeyCode> keys, bool[] mouseButtons, float dx, float dy)
        {
            held = new HashSet<KeyCode>(keys);
            buttons = mouseButtons ?? new bool[3];
            axes = new Vector2(dx, dy);
            mousePosition += new Vector3(dx, dy, 0);
        }

        internal static void EndFrame()
        {
            previous = held;
            previousButtons = buttons;
        }

        internal static void Reset()
        {
            held = new HashSet<KeyCode>(); previous = new HashSet<KeyCode>();
            buttons = new bool[3]; previousButtons = new bool[3];
            axes = Vector2.zero; mousePosition = Vector3.zero;
        }

        internal static Event KeyEvent()
        {
            var down = held.Where(k => !previous.Contains(k)).Select(k => (KeyCode?)k).FirstOrDefault();
            return down.HasValue ? new Event { type = EventType.KeyDown, keyCode = down.Value } : new Event { type = EventType.Repaint };
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !previous.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !held.Contains(key) && previous.Contains(key);
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonUp(int button) => !buttons[button] && previousButtons[button];

        /// <summary>
        /// Other names give 0 here, while Unity throws an ArgumentException for an axis its Input
        /// Manager does not define.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Mouse X" => axes.x,
            "Mouse Y" => axes.y,
            _ => 0f,
        };
    }

    public enum EventType { KeyDown = 4, Repaint = 7 }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type;
        public KeyCode keyCode;
        public bool isKey => type == EventType.KeyDown;
    }

    public class GUIStyle { }

    public enum FontStyle { Normal, Bold }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute
    {
        /// <summary>
        /// Drops both bounds here, while Unity keeps them in the attribute's min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExecuteInEditMode : Attribute { }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
    }
}
