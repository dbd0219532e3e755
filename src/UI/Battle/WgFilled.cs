using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// A filled image with its "value / max" text, e.g. experience toward the next level.
    /// </summary>
    public class WgFilled : UIWidget
    {
        [SerializeField]
        private Image imageFill = null;

        [SerializeField]
        private Text textValue = null;

        private int max = 1;

        /// <summary> Shows value out of max. </summary>
        public void SetValue(int value, int max)
        {
            this.max = max;
            SetValue(value);
        }

        /// <summary> Shows value out of the last max. </summary>
        public void SetValue(int value)
        {
            if (imageFill)
            {
                imageFill.fillAmount = max > 0 ? Mathf.Clamp01((float)value / max) : 0;
            }
            if (textValue)
            {
                textValue.text = value + "/" + max;
            }
        }
    }
}
