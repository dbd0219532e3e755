using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// One buff or debuff of a unit: its icon and, when above 0, the turns or stacks left.
    /// </summary>
    public class WgBufferCell : WgButton
    {
        [SerializeField]
        private Image imageIcon = null;

        [SerializeField]
        private Text textValue = null;

        private int value;

        public int TextValue
        {
            get => value;
            set
            {
                this.value = value;
                if (textValue)
                {
                    textValue.text = value > 0 ? value.ToString() : string.Empty;
                }
            }
        }

        public void SetImage(Sprite icon)
        {
            if (imageIcon)
            {
                imageIcon.sprite = icon;
                imageIcon.color = icon != null ? Color.white : Color.clear;
            }
        }
    }
}
