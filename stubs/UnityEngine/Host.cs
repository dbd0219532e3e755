// Stand-in for the Unity engine: the host's side, used by start/ and the tests only:
// step frames, feed keys, axes and clicks, and print "the screen" (the active objects under the UI canvases).
using System;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Host
    {
        /// <summary>Destroys every object and starts time, input and random numbers afresh.</summary>
        public static void Reset()
        {
            SynchronizationContext.SetSynchronizationContext(Engine.Context);
            Engine.Reset();
            Time.Reset();
            Input.Reset();
            Random.Reset();
            AI.NavMesh.Reset();
            SceneManagement.SceneManager.Reset();
            Application.isQuitting = false;
            Debug.ErrorCount = 0;
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Engine.Frame();
        }

        /// <summary>Steps until the condition holds or the frames run out; answers whether it held.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames)
        {
            for (int i = 0; i < maxFrames && !condition(); i++) Engine.Frame();
            return condition();
        }

        public static void PressKey(KeyCode key) => Input.Press(key);

        public static void HoldKey(KeyCode key, bool hold) => Input.Hold(key, hold);

        public static void SetAxis(string name, float value) => Input.SetAxis(name, value);

        public static void SetMousePosition(Vector3 position) => Input.mousePosition = position;

        /// <summary>Clicks the active object of that name as the event system would; false when there is none to click.</summary>
        public static bool Click(string objectName)
        {
            foreach (var go in Engine.AllObjects().Where(g => g.name == objectName && g.activeInHierarchy))
            {
                var handlers = go.GetComponents<IPointerClickHandler>();
                if (handlers.Length == 0) continue;
                foreach (var handler in handlers) handler.OnPointerClick(new PointerEventData { pointerPress = go });
                return true;
            }
            return false;
        }

        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var canvas in Engine.AllObjects().Where(g => g.activeInHierarchy && g.GetComponent<Canvas>() != null
                && (g.transform.parent == null || g.transform.parent.gameObject.GetComponentInParent<Canvas>() == null)))
                Print(canvas, 0, sb);
            return sb.ToString();
        }

        private static void Print(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return;
            sb.Append(' ', depth * 2).Append(go.name);
            var text = go.GetComponent<Text>();
            if (text != null && text.enabled && !string.IsNullOrEmpty(text.text)) sb.Append(": ").Append(text.text);
            sb.AppendLine();
            foreach (Transform child in go.transform) Print(child.gameObject, depth + 1, sb);
        }
    }
}
