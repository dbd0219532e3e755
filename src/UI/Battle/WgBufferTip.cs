using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// The tip of a buff or debuff cell: title, an optional "label value" line, the description
    /// and the count, placed beside the cell.
    /// </summary>
    public class WgBufferTip : UIWidget
    {
        [SerializeField]
        private Text textTitle = null;

        [SerializeField]
        private Text textValue = null;

        [SerializeField]
        private Text textMessage = null;

        [SerializeField]
        private Text textCount = null;

        [SerializeField]
        private Vector2 offset = new Vector2(0, 40);

        /// <summary>
        /// Shows the tip; a value of -1 hides the "label value" line.
        /// </summary>
        public void ShowTip(RectTransform target, string title, (string message, int value) value, string message, string count)
        {
            Show();
            if (target && transform is RectTransform rect)
            {
                rect.position = target.position + (Vector3)offset;
            }
            if (textTitle)
            {
                textTitle.text = title;
            }
            if (textValue)
            {
                textValue.gameObject.SetActive(value.value >= 0);
                textValue.text = value.value >= 0 ? value.message + " " + value.value : string.Empty;
            }
            if (textMessage)
            {
                textMessage.text = message;
            }
            if (textCount)
            {
                textCount.text = count;
            }
        }
    }
}
