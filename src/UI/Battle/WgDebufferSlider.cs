/*
 * Shows a label, a fill bar, an icon and a percent text. Each setter does nothing when its
 * reference is unassigned. Fill and icon alpha animate through DOTween over 0.2 seconds instead of
 * jumping.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgDebufferSlider : UIWidget
    {
        [SerializeField]
        private Text text;

        [SerializeField]
        private Image slider;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Text valueText;

        /// <summary>
        /// 文字
        /// </summary>
        public string TextString
        {
            get => text ? text.text : string.Empty;
            set
            {
                if(text)
                    text.text = value;
            }
        }
        /// <summary>
        /// 百分比值文字
        /// </summary>
        public string ValueString 
        {
            get => valueText ? valueText.text : string.Empty;
            set
            {
                if (valueText)
                {
                    // An empty or null string hides the percent text entirely.
                    valueText.gameObject.SetActive(!string.IsNullOrEmpty(value));
                    valueText.text = value;
                }
            }
        }

        /// <summary>
        /// 百分比
        /// </summary>
        public float ImageValue
        {
            // Returns the current fillAmount, so during the 0.2-second tween it can differ from
            // the value last set.
            get => slider ? slider.fillAmount : 0;
            set
            {
                if (slider)
                {
                    slider.DOFillAmount(value, 0.2f);
                }
            }
        }

        public float IconAlpha
        {
            set
            {
                // Write-only: the fade starts from the icon's current alpha.
                if (icon)
                    icon.DOFade(value, 0.2f);
            }
        }

        public Sprite Icon
        {
            set
            {
                // overrideSprite replaces what is shown but leaves the Image's own sprite
                // assigned.
                if (icon)
                    icon.overrideSprite = value;
            }
        }
    }
}
