/*
 * Answer button that shows a selection colour and a label, and fills its background image while
 * selected.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
namespace Fenratro.UI
{
    public class WgTalkButton : WgButton
    {
        #region View
        public void SetCellView(object param)
        {
            // Expects an object[] with at least two elements: a bool selected flag, then a label.
            // {true, "Yes"} gives the text selectedColor and "Yes"; an element of another type
            // leaves that part unchanged.
            if (param is object[] obj)
            {
                if (obj[0] is bool isSelect)
                {
                    text.color = isSelect ? selectedColor : Color.white;
                }
                if(obj[1] is string word)
                {
                    text.text = word; 
                }
         
            }
        }
        #endregion

        #region Utility
        [SerializeField]
        private Color selectedColor = Color.gray;
        [SerializeField]
        private Text text;
        [SerializeField]
        private Image backGround;
        [SerializeField]
        private float time;
        #endregion

        protected override void Awake()
        {
            base.Awake();
            SelectEvent.AddListener(BackgroundEnterAnimation);
            DeselectEvent.AddListener(BackgroundExitAnimation);
        }
        /// <summary>
        /// Fill amount tweens to 1 on select and back to 0 on deselect, over time seconds.
        /// </summary>
        void BackgroundEnterAnimation()
        {
            backGround.DOFillAmount(1, time);
        }
        void BackgroundExitAnimation()
        {
            backGround.DOFillAmount(0, time);
        }
    }
}
