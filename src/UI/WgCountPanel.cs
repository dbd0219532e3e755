using System;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// Chooses how many (1 to the maximum): Less and More step the count, Ok raises OkClicked with
    /// it, Cancel raises CancelClicked. The header row holds the item's name.
    /// </summary>
    public class WgCountPanel : UIBlock
    {
        [SerializeField]
        private WgTipCell header;

        [SerializeField]
        private Text countText;

        public WgButton Less;

        public WgButton More;

        public WgButton Ok;

        public WgButton Cancel;

        private int current = 1;

        private int max = 1;

        public event Action<int> OkClicked;

        public event Action CancelClicked;

        protected override void Awake()
        {
            base.Awake();
            Less?.Confrim.DownEvent.AddListener(() => SetCurrent(current - 1));
            More?.Confrim.DownEvent.AddListener(() => SetCurrent(current + 1));
            Ok?.Confrim.DownEvent.AddListener(() => OkClicked?.Invoke(current));
            Cancel?.Confrim.DownEvent.AddListener(() => CancelClicked?.Invoke());
        }

        /// <summary>Sets the count, kept between 1 and the maximum.</summary>
        public void SetCurrent(int count)
        {
            current = Mathf.Clamp(count, Mathf.Min(1, max), max);
            if (countText != null)
            {
                countText.text = current + "/" + max;
            }
        }

        /// <summary>Shows the panel for counts up to max.</summary>
        public void ShowCountPanel(int max)
        {
            this.max = Mathf.Max(0, max);
            SetCurrent(current);
            Show();
        }
    }
}
