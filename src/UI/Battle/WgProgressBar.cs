using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// A bar filled from 0 to 1 through its fill image.
    /// </summary>
    public class WgProgressBar : UIWidget
    {
        [SerializeField]
        private Image imageFill = null;

        public Image ImageFill => imageFill;

        /// <summary> Share of the bar filled, kept between 0 and 1. </summary>
        public float value
        {
            get => imageFill ? imageFill.fillAmount : 0;
            set
            {
                if (imageFill)
                {
                    imageFill.fillAmount = float.IsNaN(value) ? 0 : Mathf.Clamp01(value);
                }
            }
        }
    }
}
