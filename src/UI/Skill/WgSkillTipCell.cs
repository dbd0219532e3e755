using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// A row of a skill tip with a boost mark: the boost a value gets from the tree (hidden when
    /// there is none).
    /// </summary>
    public class WgSkillTipCell : WgTipCell
    {
        [SerializeField]
        private Text boost;

        public void SetBoost(int value)
        {
            SetBoost(value > 0 ? "+" + value : value < 0 ? value.ToString() : string.Empty);
        }

        public void SetBoost(string text)
        {
            if (boost == null)
            {
                return;
            }
            boost.text = text ?? string.Empty;
            boost.gameObject.SetActive(!string.IsNullOrEmpty(text));
        }
    }
}
