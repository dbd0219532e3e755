using System;
using System.Collections.Generic;
using Fenratro.Controller;
using Fenratro.GameInput;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// A pop-up over the current form, made of widgets copied into it (CreateWidget). It takes the
    /// input while open; Init gives the keys to its widgets' input blocks, the first one first,
    /// and a block entered by the pointer takes them. Cancel closes it; OnClose is raised on
    /// closing.
    /// </summary>
    public class UIOverlay : UIForm
    {
        public event Action OnClose;

        /// <summary>A copy of the widget prefab inside the overlay (a new widget when there is no prefab).</summary>
        public T CreateWidget<T>(T prefab) where T : Component
        {
            T widget;
            if (prefab != null)
            {
                widget = Instantiate(prefab, transform, false);
            }
            else
            {
                var go = new GameObject(typeof(T).Name, typeof(RectTransform));
                go.layer = gameObject.layer;
                go.transform.SetParent(transform, false);
                widget = go.AddComponent<T>();
                FormPrefabs.FillWidget(widget);
            }
            widget.gameObject.SetActive(true);
            return widget;
        }

        /// <summary>The input blocks of the overlay, as states 1, 2, ...; the first is entered.</summary>
        public void Init(List<UIInputSelectable> inputs)
        {
            for (int i = 0; i < inputs.Count; i++)
            {
                int state = i + 1;
                var input = inputs[i];
                SetInput(state, input);
                if (input != null)
                {
                    input.OnEnter += () => EnterState(state);
                }
            }
            if (inputs.Count > 0)
            {
                EnterState(1);
            }
        }

        public override void Show()
        {
            base.Show();
            TakeInput(true);
        }

        public override void Close()
        {
            if (IsClosed)
            {
                return;
            }
            var onClose = OnClose;
            OnClose = null;
            base.Close();
            onClose?.Invoke();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            if (e.Key == Key.Cancel)
            {
                Close();
                return;
            }
            base.OnKeyDown(e);
        }
    }
}
