// Stand-in for the Unity engine's immediate-mode GUI: nothing is drawn (OnGUI is not called here);
// a button is never pressed and a toggle keeps its value.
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

        public static bool Toggle(Rect position, bool value, string text) => value;
    }

    public static class GUILayout
    {
        public static void Label(string text) { }
        public static void Label(string text, GUIStyle style) { }
        public static void Space(float pixels) { }
        public static bool Button(string text) => false;
        public static bool Toggle(bool value, string text) => value;
        public static void BeginVertical() { }
        public static void EndVertical() { }
        public static Rect Window(int id, Rect screenRect, GUI.WindowFunction func, string text) => screenRect;
    }
}
