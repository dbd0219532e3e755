// Stand-in for the Unity engine's immediate-mode GUI: OnGUI is called once a frame and nothing is drawn;
// the labels, toggles, buttons and windows of that pass are kept for the screen, and the host's click on a
// label presses that button or flips that toggle in the next pass.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIStyle
    {
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }

    public class GUI
    {
        public delegate void WindowFunction(int id);

        private struct Control
        {
            public string kind, text;
            public bool? value;
            public int depth;
        }

        private static readonly List<Control> drawn = new List<Control>();
        private static readonly List<Control> shown = new List<Control>();
        private static int depth;
        private static string clicked;

        public static bool Toggle(Rect position, bool value, string text) => Toggle(value, text);

        /// <summary>The OnGUI pass of a frame: what it draws replaces what the last pass drew; a click is taken once.</summary>
        internal static void Pass(System.Action onGUI)
        {
            drawn.Clear();
            depth = 0;
            onGUI();
            shown.Clear();
            shown.AddRange(drawn);
            clicked = null;
        }

        internal static void Reset()
        {
            drawn.Clear();
            shown.Clear();
            clicked = null;
        }

        /// <summary>Clicks the button or toggle of the last pass with that label in the next pass; false when there is none.</summary>
        internal static bool Click(string text)
        {
            if (!shown.Exists(c => (c.kind == "button" || c.kind == "toggle") && c.text == text)) return false;
            clicked = text;
            return true;
        }

        /// <summary>The last pass's controls, one a line, indented under their window; empty when none was drawn.</summary>
        internal static string Screen()
        {
            if (shown.Count == 0) return "";
            var sb = new StringBuilder("GUI\n");
            foreach (var c in shown)
                sb.Append(' ', (c.depth + 1) * 2).Append(c.kind).Append(": ").Append(c.text)
                    .AppendLine(c.value == null ? "" : c.value.Value ? " [x]" : " [ ]");
            return sb.ToString();
        }

        /// <summary>Keeps the control for this pass; answers whether the host clicked it.</summary>
        internal static bool Draw(string kind, string text, bool? value = null)
        {
            drawn.Add(new Control { kind = kind, text = text, value = value, depth = depth });
            return kind != "label" && clicked != null && clicked == text;
        }

        /// <summary>Keeps the toggle for this pass with the value it answers: flipped when the host clicked it.</summary>
        internal static bool Toggle(bool value, string text)
        {
            bool on = clicked != null && clicked == text ? !value : value;
            Draw("toggle", text, on);
            return on;
        }

        internal static void Window(int id, WindowFunction func, string text)
        {
            Draw("window", text);
            depth++;
            func(id);
            depth--;
        }
    }

    public static class GUILayout
    {
        public static void Label(string text) => GUI.Draw("label", text);
        public static void Label(string text, GUIStyle style) => GUI.Draw("label", text);
        public static void Space(float pixels) { }
        public static bool Button(string text) => GUI.Draw("button", text);
        public static bool Toggle(bool value, string text) => GUI.Toggle(value, text);
        public static void BeginVertical() { }
        public static void EndVertical() { }

        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text)
        {
            GUI.Window(id, func, text);
            return screenRect;
        }
    }
}
