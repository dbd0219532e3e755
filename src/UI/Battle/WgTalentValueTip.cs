/*
 * Shows the tip of one value: it writes the title and value texts and moves itself beside the
 * target.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// The tip of one talent value: its name and what it is worth now.
    /// </summary>
    public class WgTalentValueTip : UIWidget
    {
        [SerializeField]
        private Text textTitle = null;

        [SerializeField]
        private Text textValue = null;

        [SerializeField]
        private Vector2 offset = new Vector2(0, 40);

        public void ShowTip(RectTransform target, string title, string value)
        {
            Show();
            // Without a target the tip stays where it last was. Otherwise it sits at the target's
            // world position plus the offset, which is (0, 40) by default.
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
                textValue.text = value;
            }
        }
    }
}
