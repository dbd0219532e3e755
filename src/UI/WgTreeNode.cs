using Fenratro.Data.Graph;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// A node of a tree view: its picture lit once the node is learned (Clicked), dim before, and a
    /// selection frame coloured by the same state.
    /// </summary>
    public class WgTreeNode : WgButton
    {
        [SerializeField]
        protected Image image;

        [SerializeField]
        protected Image selectImage;

        [SerializeField]
        private Color learnedColor = Color.white;

        [SerializeField]
        private Color unlearnedColor = Color.gray;

        public eSkillNodeType State { get; private set; }

        public void ChangeImage(eSkillNodeType state)
        {
            State = state;
            if (image != null)
            {
                image.color = state == eSkillNodeType.Clicked ? learnedColor : unlearnedColor;
            }
        }

        public void SetSelectImageColor(eSkillNodeType state)
        {
            if (selectImage != null)
            {
                selectImage.color = state == eSkillNodeType.Clicked ? learnedColor : unlearnedColor;
            }
        }
    }
}
