using System;
using Fenratro.Controller;
using Fenratro.GameInput;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The message box of UIManager.ShowDialog: a title, a message and the confirm and cancel
    /// buttons (the confirm button alone for a notice). It takes the input while open; confirming,
    /// cancelling (the button or the cancel key) closes it, then tells the callback which it was.
    /// </summary>
    public class UIDialog : UIForm
    {
        [SerializeField]
        private Text title;

        [SerializeField]
        private Text message;

        public WgButton buttonConfirm;

        public WgButton buttonCancel;

        private Action<bool> callback;

        private bool pushed;

        protected override void Awake()
        {
            base.Awake();
            buttonConfirm.Confrim.DownEvent.AddListener(() => Finish(true));
            buttonCancel.Confrim.DownEvent.AddListener(() => Finish(false));
            SetInput(1, GetComponent<UIInputSelectable>());
        }

        public void SetDialog(string title, string message, Action<bool> callback, bool onlyConfirm)
        {
            this.title.text = title ?? string.Empty;
            this.message.text = message ?? string.Empty;
            this.callback = callback;
            buttonCancel.gameObject.SetActive(!onlyConfirm);
            EnterState(1);
        }

        public override void Show()
        {
            base.Show();
            if (!pushed)
            {
                pushed = true;
                Game.Input?.Push(this);
            }
        }

        public override void Close()
        {
            if (pushed)
            {
                pushed = false;
                Game.Input?.Pop(this);
            }
            base.Close();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            if (e.Key == Key.Cancel)
            {
                Finish(false);
                return;
            }
            base.OnKeyDown(e);
        }

        private void Finish(bool confirm)
        {
            if (IsClosed)
            {
                return;
            }
            var action = callback;
            callback = null;
            Close();
            action?.Invoke(confirm);
        }
    }
}
