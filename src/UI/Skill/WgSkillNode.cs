using Fenratro.Data.Graph;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// A node of the skill tree: the skill's icon, name and description, its yin-yang colour, its
    /// learned state and whether the tree starts from it.
    /// </summary>
    public class WgSkillNode : WgTreeNode
    {
        [SerializeField]
        private Text nodeName;

        [SerializeField]
        private Text description;

        [SerializeField]
        private Image yinAndYang;

        [SerializeField]
        private GameObject startMark;

        public void Ini(Sprite icon, string name, string desc, eSkillNodeType state, Color yinYangColor)
        {
            if (image != null)
            {
                image.sprite = icon;
            }
            if (nodeName != null)
            {
                nodeName.text = name ?? string.Empty;
            }
            if (description != null)
            {
                description.text = desc ?? string.Empty;
            }
            if (yinAndYang != null)
            {
                yinAndYang.color = yinYangColor;
            }
            ChangeImage(state);
        }

        public void SetAsStartNode(bool isStart)
        {
            if (startMark != null)
            {
                startMark.SetActive(isStart);
            }
        }
    }
}
