using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// The button of a skill slot (inner art, counter skill): the skill's icon and label, and the
    /// yin-yang colour of the skill.
    /// </summary>
    public class WgSkillSelectButton : WgImageButton
    {
        [SerializeField]
        private Image yinAndYang;

        public void SetYinAndYang(Color color)
        {
            if (yinAndYang != null)
            {
                yinAndYang.color = color;
            }
        }
    }
}
