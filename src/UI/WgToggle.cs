using System;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// An on/off switch: confirming it (or a click) raises onValueChanged with the flipped value,
    /// and the listeners decide whether to take it (by setting IsOn); setting IsOn shows the mark
    /// and raises nothing.
    /// </summary>
    public class WgToggle : WgButton
    {
        /// <summary>Shown while the toggle is on.</summary>
        [SerializeField]
        private GameObject checkmark;

        private bool isOn;

        public Action<bool> onValueChanged;

        public bool IsOn
        {
            get { return isOn; }
            set
            {
                isOn = value;
                if (checkmark != null)
                {
                    checkmark.SetActive(value);
                }
            }
        }

        protected override void Awake()
        {
            base.Awake();
            IsOn = isOn;
            Confrim.DownEvent.AddListener(() => onValueChanged?.Invoke(!isOn));
        }
    }
}
