using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// Makes, finds and closes the forms under the UI root, the object this component is on: a
    /// canvas (with its raycaster) and the event system. A form is made from its prefab
    /// (UI/Form/{type name}.prefab) through Game.Resource, parented under the root, given its
    /// component where the object lacks it, injected with Game.Kernel once awake, and shown.
    /// </summary>
    public class UIManager : MonoBehaviour
    {
        public const string FormPathFormat = "UI/Form/{0}.prefab";

        private const float FadeInTime = 0.5f;
        private const float FadeDelayTime = 0.5f;
        private const float FadeOutTime = 2f;
        private const float HintShowTime = 3f;

        private readonly List<UIForm> forms = new List<UIForm>();
        private readonly StringTableController stringTable = new StringTableController();

        private readonly Queue<UIDialog> waitingDialogs = new Queue<UIDialog>();

        private GameObject mouseHint;
        private GameObject hints;
        private CanvasGroup fadeGroup;
        private Canvas canvas;

        /// <summary>The root canvas of the UI.</summary>
        public Canvas Canvas
        {
            get
            {
                if (canvas == null)
                {
                    canvas = GetComponent<Canvas>() ?? gameObject.AddComponent<Canvas>();
                }
                return canvas;
            }
        }

        private void Awake()
        {
            gameObject.layer = LayerMask.NameToLayer("UI");
            Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            if (GetComponent<GraphicRaycaster>() == null)
            {
                gameObject.AddComponent<GraphicRaycaster>();
            }
            if (GetComponent<EventSystem>() == null)
            {
                gameObject.AddComponent<EventSystem>();
            }
        }

        #region Forms
        /// <summary>The open form of that type (the last opened), or null.</summary>
        public T Get<T>() where T : UIForm
        {
            for (int i = forms.Count - 1; i >= 0; i--)
            {
                if (forms[i] is T form && form != null && !form.IsClosed)
                {
                    return form;
                }
            }
            return null;
        }

        /// <summary>The open form of that type, shown; a new one when none is open.</summary>
        public T Open<T>() where T : UIForm
        {
            var form = Get<T>();
            if (form == null)
            {
                form = Create<T>();
                form.Show();
            }
            else if (!form.gameObject.activeSelf)
            {
                form.Show();
            }
            return form;
        }

        public void Close<T>() where T : UIForm
        {
            var form = Get<T>();
            if (form != null)
            {
                form.Close();
            }
        }

        /// <summary>Called by a form that closes or is destroyed.</summary>
        internal void Forget(UIForm form)
        {
            if (forms.Remove(form) && form is UIDialog)
            {
                ShowNextDialog();
            }
        }

        private T Create<T>() where T : UIForm
        {
            string name = typeof(T).Name;
            var prefab = Game.Resource?.Load<GameObject>(string.Format(FormPathFormat, name));
            GameObject go;
            if (prefab == null)
            {
                go = new GameObject(name, typeof(RectTransform));
            }
            else if (prefab.activeInHierarchy && prefab.transform.parent == null)
            {
                // A live object of the scene (a blank one from the Dummy provider) is used as it
                // is; an asset is copied.
                go = prefab;
            }
            else
            {
                go = Instantiate(prefab);
            }
            go.name = name;
            if (!(go.transform is RectTransform))
            {
                // A form is a UI object, whatever blank object stood in for its prefab.
                go.AddComponent<RectTransform>();
            }
            go.layer = Canvas.gameObject.layer;
            go.transform.SetParent(Canvas.transform, false);
            go.SetActive(true);

            // As with a prefab in the engine, the form wakes first and is injected after.
            var form = go.GetComponent<T>() ?? go.AddComponent<T>();
            FormPrefabs.Fill(go);
            form.Manager = this;
            Game.Kernel?.Inject(form);
            forms.Add(form);
            return form;
        }
        #endregion

        #region Dialogs
        /// <summary>
        /// A new message box; the callback gets whether it was confirmed. With onlyConfirm it has
        /// the confirm button alone. While another message box is open it waits, hidden, until
        /// the ones before it have closed.
        /// </summary>
        public UIDialog ShowDialog(string title, string message, Action<bool> callback, bool onlyConfirm = false)
        {
            bool wait = Get<UIDialog>() != null;
            var dialog = Create<UIDialog>();
            dialog.SetDialog(title, message, callback, onlyConfirm);
            if (wait)
            {
                dialog.Hide();
                waitingDialogs.Enqueue(dialog);
            }
            else
            {
                dialog.Show();
            }
            return dialog;
        }

        private void ShowNextDialog()
        {
            while (waitingDialogs.Count > 0)
            {
                var dialog = waitingDialogs.Dequeue();
                if (dialog != null && !dialog.IsClosed)
                {
                    dialog.Show();
                    return;
                }
            }
        }

        /// <summary>A message box awaited for whether it was confirmed.</summary>
        public Task<bool> ShowDialogAsync(string title, string message, bool onlyConfirm = false)
        {
            var result = new TaskCompletionSource<bool>();
            ShowDialog(title, message, confirm => result.TrySetResult(confirm), onlyConfirm);
            return result.Task;
        }
        #endregion

        #region Overlays
        /// <summary>
        /// The loading mask with the picture at that path (black when there is none).
        /// </summary>
        public UIMask ShowMask(string imagePath, bool fullScreen = false, bool canClose = false, bool hintText = true, bool loadingEffect = true)
        {
            Sprite sprite = string.IsNullOrEmpty(imagePath) ? null : Game.Resource?.Load<Sprite>(imagePath);
            var mask = Open<UIMask>();
            mask.SetImage(sprite, fullScreen, canClose, hintText, loadingEffect);
            return mask;
        }

        /// <summary>Shows or hides the hint telling how to bring the cursor back.</summary>
        public void ShowMouseHint(bool show)
        {
            if (mouseHint == null)
            {
                if (!show)
                {
                    return;
                }
                mouseHint = Label("MouseHint", Canvas.transform, stringTable["UIMouseHint"]).gameObject;
            }
            mouseHint.SetActive(show);
            if (show)
            {
                mouseHint.transform.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Shows a hint line over the forms; it goes by itself after a while. Hints that come
        /// together stand one under the other.
        /// </summary>
        public void ShowHint(string text)
        {
            if (hints == null)
            {
                hints = new GameObject("Hints", typeof(RectTransform));
                hints.layer = Canvas.gameObject.layer;
                hints.transform.SetParent(Canvas.transform, false);
            }
            hints.transform.SetAsLastSibling();
            Destroy(Label("Hint", hints.transform, text).gameObject, HintShowTime);
        }

        /// <summary>A text on the UI layer under the parent, that takes no clicks.</summary>
        private Text Label(string name, Transform parent, string text)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.layer = Canvas.gameObject.layer;
            go.transform.SetParent(parent, false);
            var label = go.AddComponent<Text>();
            label.raycastTarget = false;
            label.text = text;
            return label;
        }

        /// <summary>
        /// Fades the screen to black, runs the action while it is black, then fades back; the input
        /// is held meanwhile.
        /// </summary>
        public void Fade(Action action)
        {
            if (fadeGroup == null)
            {
                var go = new GameObject("Fade", typeof(RectTransform));
                go.layer = Canvas.gameObject.layer;
                go.transform.SetParent(Canvas.transform, false);
                var rect = (RectTransform)go.transform;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                rect.sizeDelta = Vector2.zero;
                go.AddComponent<Image>().color = Color.black;
                fadeGroup = go.AddComponent<CanvasGroup>();
            }
            var blocker = new EmptyController();
            Game.Input?.Push(blocker);
            fadeGroup.gameObject.SetActive(true);
            fadeGroup.transform.SetAsLastSibling();
            fadeGroup.alpha = 0f;
            DOTween.Sequence()
                .Append(fadeGroup.DOFade(1f, FadeInTime).OnComplete(() => action?.Invoke()))
                .Append(fadeGroup.DOFade(1f, FadeDelayTime))
                .Append(fadeGroup.DOFade(0f, FadeOutTime))
                .OnComplete(() =>
                {
                    fadeGroup.gameObject.SetActive(false);
                    Game.Input?.Pop(blocker);
                })
                .Play();
        }
        #endregion
    }
}
