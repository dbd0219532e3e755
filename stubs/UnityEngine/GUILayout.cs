// Stand-in for the Unity engine's immediate-mode GUI: nothing is drawn (OnGUI is not called here).
namespace UnityEngine
{
    public static class GUILayout
    {
        public static void Label(string text) { }
        public static void Space(float pixels) { }
    }
}
