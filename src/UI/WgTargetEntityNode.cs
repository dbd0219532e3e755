/*
 * A single key prompt used by UITargetEntity. It shows a key name, a label and an icon, switches
 * between the key text and the icon, and slides from its starting position to a target position.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// UITargetEntity的鍵值
    /// </summary>
    public class WgTargetEntityNode : UIWidget
    {
        #region Utility
        [SerializeField]
        private float slideSpeed = 0.5f;

        [SerializeField]
        private GameObject keyTextGroup;
        [SerializeField]
        private Text keyText;
        [SerializeField]
        private Text keyDescText;

        [SerializeField]
        private Image keyImage;

        private Vector3 localPosition = Vector3.zero;
        #endregion

        /// <summary>
        /// Records the local position the node has at Awake; every SlideTo starts again from there.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            // 變數初始化
            localPosition = transform.localPosition;
        }

        /// <summary>
        /// 設定鍵值顯示的文字與按鍵圖示
        /// </summary>
        /// <param name="keyName">按鍵名稱</param>
        /// <param name="keyDesc">按鍵文字</param>
        public void SetNode(string keyName, string keyDesc, Sprite sprite)
        {
            // Each reference is optional and is skipped when missing; the node is activated at the
            // end.
            if (keyText != null)
            {
                keyText.text = keyName;
            }

            if (keyDescText != null)
            {
                keyDescText.text = keyDesc;
            }

            if (keyImage != null)
            {
                keyImage.overrideSprite = sprite;
            }

            gameObject.SetActive(true);
        }

        /// <summary>
        /// 當遮罩關閉時
        /// </summary>
        /// <param name="isClose">遮罩關閉</param>
        public void OnEntityClose(bool isClose)
        {
            // isClose true shows the key text group and hides the icon; false does the reverse.
            keyTextGroup.gameObject.SetActive(isClose);
            keyImage.gameObject.SetActive(!isClose);
        }

        /// <summary>
        /// 移動至指定位置
        /// </summary>
        public void SlideTo(Vector3 position)
        {
            // Snapping back first makes every call replay the slide from the start position,
            // lasting slideSpeed seconds.
            transform.localPosition = localPosition;
            Sequence sequence = DOTween.Sequence();
            sequence.SetAutoKill();
            Tweener tween = transform.DOLocalMove(position, slideSpeed);
            sequence.Append(tween);
            sequence.Play();
        }
    }
}
