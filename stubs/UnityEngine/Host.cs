// Stand-in for the Unity engine: the host's side, used by start/ and the tests only:
// step frames, feed keys, axes, the mouse and clicks, and print "the screen" (the active objects under the UI
// canvases, then the controls of the last OnGUI pass).
using System;
using System.Collections.Generic;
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
            GUI.Reset();
            pointed = null;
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

        /// <summary>The mouse moves there (pixels from the bottom left); the next frame's mouse axes answer the move.</summary>
        public static void SetMousePosition(Vector3 position) => Input.MoveMouse(position);

        /// <summary>
        /// Moves the mouse over the active object of that name as the main camera sees it, the world point moved by
        /// the ground offset (x, z); a UI object is where it stands on the screen. False when there is none.
        /// </summary>
        public static bool PointAt(string objectName, Vector2 groundOffset = default(Vector2))
        {
            var go = Engine.AllObjects().FirstOrDefault(g => g.name == objectName && g.activeInHierarchy);
            if (go == null || (!(go.transform is RectTransform) && Camera.main == null)) return false;
            SetMousePosition(go.transform is RectTransform ? go.transform.position
                : Camera.main.WorldToScreenPoint(go.transform.position + new Vector3(groundOffset.x, 0f, groundOffset.y)));
            Enter(go.transform is RectTransform ? go : null);
            return true;
        }

        /// <summary>The UI object the mouse is over.</summary>
        private static GameObject pointed;

        /// <summary>As the event system does when the mouse moves onto a UI object (or off the UI): the one it left is told first.</summary>
        private static void Enter(GameObject go)
        {
            if (pointed == go) return;
            if (pointed != null)
                foreach (var h in pointed.GetComponents<IPointerExitHandler>()) h.OnPointerExit(new PointerEventData());
            pointed = go;
            if (go != null)
                foreach (var h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData());
        }

        /// <summary>
        /// Clicks as the event system would: the OnGUI button or toggle of that label (drawn over everything), else
        /// the first active object of that name with a click handler in the form drawn last, on top, else anywhere;
        /// false when there is none.
        /// </summary>
        public static bool Click(string objectName)
        {
            if (GUI.Click(objectName)) return true;
            bool Clickable(GameObject g) => g.name == objectName && g.activeInHierarchy && g.GetComponents<IPointerClickHandler>().Length > 0;
            var roots = Canvases().ToList();
            var drawn = Drawn().ToList();
            GameObject Form(GameObject g) => g.transform.parent == null || roots.Contains(g.transform.parent.gameObject) ? g : Form(g.transform.parent.gameObject);
            var go = drawn.Where(Clickable).GroupBy(Form).OrderBy(form => drawn.IndexOf(form.Key)).LastOrDefault()?.First()
                ?? Engine.AllObjects().FirstOrDefault(Clickable);
            if (go == null) return false;
            foreach (var handler in go.GetComponents<IPointerClickHandler>()) handler.OnPointerClick(new PointerEventData { pointerPress = go });
            return true;
        }

        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var canvas in Canvases()) Print(canvas, 0, sb);
            return sb.Append(GUI.Screen()).ToString();
        }

        /// <summary>The active root canvases, in the order they are drawn (by sorting order).</summary>
        private static IEnumerable<GameObject> Canvases() => Engine.AllObjects().Where(g => g.activeInHierarchy && g.GetComponent<Canvas>() != null
            && (g.transform.parent == null || g.transform.parent.gameObject.GetComponentInParent<Canvas>() == null))
            .OrderBy(g => g.GetComponent<Canvas>().sortingOrder);

        /// <summary>The active objects under the root canvases in the order they are drawn: a later one is on top.</summary>
        private static IEnumerable<GameObject> Drawn()
        {
            var list = new List<GameObject>();
            void Walk(GameObject go)
            {
                if (!go.activeInHierarchy) return;
                list.Add(go);
                foreach (Transform child in go.transform) Walk(child.gameObject);
            }
            foreach (var canvas in Canvases()) Walk(canvas);
            return list;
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
