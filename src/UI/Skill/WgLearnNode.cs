/*
 * Draws one entry of a skill list from a positional object array: a dark overlay, caption,
 * background, icon, optional learning, working and mastery markers, and a yin-yang tint. Selecting
 * the cell shows an arrow and deselecting hides it. SetCellView applies every slot, while
 * SetCellView2 leaves the learning and working markers as they were.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx.Async;

namespace Fenratro.UI.Skill
{
    public class WgLearnNode : UIScrollCellBase
    {
        [SerializeField]
        Image backGround = default;

        [SerializeField]
        public Text isLearningText;

        [SerializeField]
        public Text isWorkingText;

        [SerializeField]
        Image isExpertImage;

        [SerializeField]
        Image arrow;

        [SerializeField]
        GameObject black;

        [SerializeField]
        Image icon;

        [SerializeField]
        Image yinAndYangImage;

        public Func<string, string> getString;

        protected override void Awake()
        {
            base.Awake();
            // The arrow marks the selected cell and is toggled by the cell's own select events.
            SelectEvent.AddListener(() =>
            {
                arrow.gameObject.SetActive(true);
            });

            DeselectEvent.AddListener(() =>
            {
                arrow.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// 播放動畫時會導致 Unity 管理的 OnDestroy 還未 dispose，而繼續接收 Addlistener 的情況。
        /// 因此娶消 Addlistener 的部分，交還給 Controller 處理。
        /// </summary>
        /// <param name="param">{bool暗色,string文字,sprite底圖,sprite圖示,bool學習中,bool運用中,bool精通,color陰陽圖}</param>
        public async override void SetCellView(object param)
        {
            // Slots 0 to 3 are read without a length check, so the array needs at least four
            // elements. A slot of the wrong type is skipped, and that part of the cell keeps its
            // previous look.
            if (param is object[] state)
            {
                if (state[0] is bool flag)
                {
                    black.gameObject.SetActive(flag);
                }
                if (state[1] is string text)
                {
                    this.text.text = text;
                }
                if (state[2] is Sprite sprite)
                {
                    backGround.overrideSprite = sprite;
                }
                if (state[3] is Sprite iconSprite)
                {
                    icon.overrideSprite = iconSprite;
                }
                // Everything below runs after an awaited frame delay inside an async void method,
                // so the caller returns before the markers and tint are applied and cannot wait
                // for them.
                await UniTask.DelayFrame(0);
                // Slots 4 to 7 are optional: each is read only when the array is long enough. A
                // marker left unassigned in the inspector is skipped by Unity's null check.
                if (state.Length >= 5)
                {
                    if (state[4] is bool b)
                    {
                        if (isLearningText)
                            isLearningText.gameObject.SetActive(b);
                    }
                }
                if (state.Length >= 6)
                {
                    if (state[5] is bool b)
                    {
                        if (isWorkingText)
                            isWorkingText.gameObject.SetActive(b);
                    }
                }
                if (state.Length >= 7)
                {
                    if (state[6] is bool b)
                    {
                        if (isExpertImage)
                            isExpertImage.gameObject.SetActive(b);
                    }
                }
                if (state.Length >= 8)
                {
                    if (state[7] is Color color)
                    {
                        if (yinAndYangImage)
                            yinAndYangImage.color = color;
                    }
                }
            }
        }

        /// <summary>
        /// Same as SetCellView, but slots 4 and 5 are never read, so the learning and working
        /// markers keep the state an earlier call left.
        /// </summary>
        public async void SetCellView2(object param)
        {
            if (param is object[] state)
            {
                if (state[0] is bool flag)
                {
                    black.gameObject.SetActive(flag);
                }
                if (state[1] is string text)
                {
                    this.text.text = text;
                }
                if (state[2] is Sprite sprite)
                {
                    backGround.overrideSprite = sprite;
                }
                if (state[3] is Sprite iconSprite)
                {
                    icon.overrideSprite = iconSprite;
                }
                await UniTask.DelayFrame(0);

                if (state.Length >= 7)
                {
                    if (state[6] is bool b)
                    {
                        if (isExpertImage)
                            isExpertImage.gameObject.SetActive(b);
                    }
                }
                if (state.Length >= 8)
                {
                    if (state[7] is Color color)
                    {
                        if (yinAndYangImage)
                            yinAndYangImage.color = color;
                    }
                }
            }
        }

        /// <summary>
        /// 在 cell 左上角顯示學習中
        /// </summary>
        /// <param name="t"></param>
        public void SetLearningText(string t)
        {
            // Requires isLearningText to be assigned.
            isLearningText.text = t;
        }

        /// <summary>
        /// 在 cell 左上角顯示運用中
        /// </summary>
        /// <param name="t"></param>
        public void SetWorkingText(string t)
        {
            // Requires isWorkingText to be assigned.
            isWorkingText.text = t;
        }
    }
}
