using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// The sprint gauge: UpdateValue shows the part of the sprint left (0 to 1).
    /// </summary>
    public class UIThrustBar : UIForm
    {
        [SerializeField]
        private Image fill;

        [SerializeField]
        private Text valueText;

        public void UpdateValue(float value)
        {
            value = Mathf.Clamp01(value);
            if (fill != null)
            {
                fill.fillAmount = value;
            }
            if (valueText != null)
            {
                valueText.text = Mathf.RoundToInt(value * 100) + "%";
            }
        }
    }
}
