// Stand-in for the Unity engine: keys, axes, the mouse and the cursor, answered from what the host feeds each frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15,
        CapsLock = 301, RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14,
        JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> queuedPress = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> queuedHold = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> queuedRelease = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> releaseNext = new HashSet<KeyCode>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static Vector3 mouseMoved, mouseDelta;

        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta { get; internal set; }
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => down.Count > 0;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>The axis as the host set it; "Mouse X" and "Mouse Y" add the mouse's move into this frame (0.1 a pixel).</summary>
        public static float GetAxis(string axisName) => (axes.TryGetValue(axisName, out var v) ? v : 0f)
            + (axisName == "Mouse X" ? mouseDelta.x * 0.1f : axisName == "Mouse Y" ? mouseDelta.y * 0.1f : 0f);
        /// <summary>
        /// This stub returns exactly what GetAxis returns. In Unity the two differ, because
        /// GetAxisRaw skips the smoothing that GetAxis applies to keyboard and joystick axes.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
        /// <summary>
        /// This stub always returns an empty array, as if no joystick were connected. Unity lists
        /// the names of the joysticks that are connected.
        /// </summary>
        public static string[] GetJoystickNames() => new string[0];

        /// <summary>Pressed in the next frame and released in the one after.</summary>
        internal static void Press(KeyCode key) => queuedPress.Add(key);

        internal static void Hold(KeyCode key, bool hold)
        {
            if (hold) queuedHold.Add(key);
            else queuedRelease.Add(key);
        }

        internal static void SetAxis(string name, float value) => axes[name] = value;

        /// <summary>The mouse moves there now; the next frame's mouse axes answer the move.</summary>
        internal static void MoveMouse(Vector3 position)
        {
            mouseMoved += position - mousePosition;
            mousePosition = position;
        }

        internal static void BeginFrame()
        {
            down.Clear();
            up.Clear();
            mouseDelta = mouseMoved;
            mouseMoved = Vector3.zero;
            foreach (var key in releaseNext.Concat(queuedRelease)) if (held.Remove(key)) up.Add(key);
            releaseNext.Clear();
            queuedRelease.Clear();
            foreach (var key in queuedPress.Concat(queuedHold)) if (held.Add(key)) down.Add(key);
            releaseNext.UnionWith(queuedPress);
            queuedPress.Clear();
            queuedHold.Clear();
        }

        internal static void EndFrame()
        {
            mouseScrollDelta = Vector2.zero;
            mouseDelta = Vector3.zero;
        }

        internal static void Reset()
        {
            foreach (var set in new[] { held, down, up, queuedPress, queuedHold, queuedRelease, releaseNext }) set.Clear();
            axes.Clear();
            mousePosition = mouseMoved = mouseDelta = Vector3.zero;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }
}
