/*
 * Shows one drop row with an icon, a name and a count. PlayTween shifts the panel right and hides
 * it immediately, then returns a sequence that fades it in while sliding it back to anchored x 0.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    public class WgDropItemCell : UIWidget
    {
        [SerializeField]
        private RectTransform tweenPanel;

        [SerializeField]
        private CanvasGroup canvasGroup;


        [SerializeField]
        private Image image;
        [SerializeField]
        private Text label;
        [SerializeField]
        private Text count;

        public void SetData(Sprite sprite, string name, int amount)
        {
            image.sprite = sprite;
            label.text = name;
            // Exactly 1 hides the count; any other amount shows text such as "x 5".
            if(amount==1)
            {
                count.gameObject.SetActive(false);

            }
            else
            {
                count.text = "x " + amount;
            }           
        }

        /// <summary>
        /// 播放短暫的從右側移入並淡入的動畫
        /// </summary>
        public Tween PlayTween(float offsetX = 20f, float duration = 0.2f)
        {
            // The offset is added to the current position, but the tween always ends at x 0,
            // whatever the starting x was.
            tweenPanel.anchoredPosition += Vector2.right * offsetX;
            canvasGroup.alpha = 0f;
            return DOTween.Sequence()
                .Join(canvasGroup.DOFade(1f, duration))
                .Join(tweenPanel.DOAnchorPosX(0, duration));
        }

    }
}
