using System;
using Fenratro.Controller;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A value between a minimum and a maximum, stepped with the left and right keys while it is
    /// selected (ChangeValue); it shows a title, a subtitle and the value, and raises
    /// onValueChanged on each change, onSelect and onDeselect with its selection.
    /// </summary>
    public class WgInputSlider : WgButton
    {
        [SerializeField]
        private Text title;

        [SerializeField]
        private Text subTitle;

        [SerializeField]
        private Text valueText;

        [SerializeField]
        private float minValue = 0f;

        [SerializeField]
        private float maxValue = 100f;

        [SerializeField]
        private float step = 1f;

        private float value;

        public Action<float> onValueChanged;

        public Action<RectTransform> onSelect;

        public Action onDeselect;

        public Text SubTitle
        {
            get { return subTitle; }
        }

        /// <summary>Setting the value shows it and raises nothing.</summary>
        public float Value
        {
            get { return value; }
            set
            {
                this.value = Mathf.Clamp(value, minValue, maxValue);
                if (valueText != null)
                {
                    valueText.text = this.value.ToString("0.##");
                }
            }
        }

        /// <summary>Sets the bounds and the step of the value; the value is kept inside them.</summary>
        public void SetRange(float min, float max, float step)
        {
            minValue = min;
            maxValue = max;
            this.step = step;
            Value = value;
        }

        public void SetTitle(string text)
        {
            if (title != null)
            {
                title.text = text;
            }
        }

        public void SetSubTitle(string text)
        {
            if (subTitle != null)
            {
                subTitle.text = text;
            }
        }

        /// <summary>One step down for Left, one up for Right; a change raises onValueChanged.</summary>
        public void ChangeValue(Key key)
        {
            if (!IsActive() || !IsInteractable())
            {
                return;
            }
            float before = value;
            if (key == Key.Left)
            {
                Value = value - step;
            }
            else if (key == Key.Right)
            {
                Value = value + step;
            }
            if (!Mathf.Approximately(before, value))
            {
                onValueChanged?.Invoke(value);
            }
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            onSelect?.Invoke(transform as RectTransform);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            onDeselect?.Invoke();
        }
    }
}
