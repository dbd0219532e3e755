/*
 * A tab strip over its child UIButtons, marked obsolete. Awake replaces Buttons with the children
 * it finds and routes click, select, deselect and pointer events to SelectButton and to the hover
 * handlers. Selecting a tab disables only that tab, moves selectSprite under it, raises
 * OnSelectButton with the tab's index and shows the hover highlight. heldSprite follows the
 * hovered tab and fades in or out.
 */
using UnityEngine;
using System.Linq;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections.Generic;

namespace Fenratro.UI
{
    /// <summary>
    /// 标签视图
    /// </summary>
    [Obsolete]
    public class WgTabs : UISelectableWidget
    {
        [SerializeField]
        private Image heldSprite;

        [SerializeField]
        private Image selectSprite;

        public Action<int> OnSelectButton;

        public List<UIButton> Buttons = new List<UIButton>();

        public bool SelectFirst;

        /// <summary>
        /// A value of -1 means no tab has been selected yet.
        /// </summary>
        private int previousIndex = -1;

        private int currentIndex = -1;

        #region // Unity 引擎回调方法，生命周期方法
        protected override void Awake()
        {
            base.Awake();
            //找到子类的Button
            Buttons = GetComponentsInChildren<UIButton>().ToList();
            foreach (var button in Buttons)
            {
                // The foreach variable is a fresh variable on each iteration, so each lambda keeps
                // its own button.
                button.OnClickEvent.AddListener(() =>
                {
                    this.SelectButton(button);
                });

                button.OnClickEvent.AddListener(() =>
                {
                    InputSelectable.SetCurrentInputNavigation(button);
                });

                //设置Button的点击事件，根据按向不同显示选择状态
                //当Button被选择时调用
                button.OnSelectEvent.AddListener(() =>
                {
                    this.SelectButton(button);
                });

                button.OnDeselectEvent.AddListener(() =>
                {
                    this.PointExitButton(button);
                });
                
                //当Button中选时调用
                button.OnPointerEnterEvent.AddListener(() =>
                {
                    this.PointEnterButton(button);
                });
                button.OnPointerExitEvent.AddListener(() =>
                {
                    this.PointExitButton(button);
                });

                // Registers each tab for input navigation.
                InputSelectable.SetInputButton(button);
            }
        }

        protected override void Start()
        {
            if (SelectFirst) DoSelectFirst();
        }

        /// <summary>
        /// Showing the strip always selects the first tab, whatever the value of SelectFirst.
        /// </summary>
        public override void Show()
        {
            base.Show();
            DoSelectFirst();
        }

        private void DoSelectFirst()
        {
            if (Buttons.Count > 0)
            {
                this.SelectButton(Buttons[0]);
            }
        }

        protected override void OnDestroy()
        {
            foreach (var button in Buttons)
            {
                button.OnClickEvent.RemoveListener(() =>
                {
                    this.SelectButton(button);
                });

                button.OnClickEvent.RemoveListener(() =>
                {
                    InputSelectable.SetCurrentInputNavigation(button);
                });

                button.OnSelectEvent.RemoveListener(() =>
                {
                    this.SelectButton(button);
                });

                button.OnDeselectEvent.RemoveListener(() =>
                {
                    this.PointExitButton(button);
                });

                button.OnPointerEnterEvent.RemoveListener(() =>
                {
                    this.PointEnterButton(button);
                });
                button.OnPointerExitEvent.RemoveListener(() =>
                {
                    this.PointExitButton(button);
                });
            }
        }

        private void Update()
        {
        }
        #endregion

        /// <summary>
        /// 选择指定的按键
        /// </summary>
        /// <param name="selectButton">指定按键</param>
        public void SelectButton(UIButton selectButton)
        {
            //选择按键的同时可代表点击或选择了标签
            //根据点击的索引，给其选择及停留的效果
            var buttonIndex = 0;
            // This is -1 when the button is not in Buttons. In that case the callback receives -1
            // and currentIndex keeps its previous value.
            int idx = Buttons.IndexOf(selectButton);
            foreach (var button in Buttons)
            {
                var isSelectButton = button == selectButton;
                // The selected tab becomes non-interactable so it cannot be confirmed again, and
                // every other tab is re-enabled.
                button.Interactable = !isSelectButton;

                if (isSelectButton)
                {
                    currentIndex = buttonIndex;
                }
                buttonIndex++;
            }
            this.SelectTween(selectButton);
            this.OnSelectButton?.Invoke(idx);
            this.PointEnterButton(selectButton);
        }

        /// <summary>
        /// 选择标签动画
        /// </summary>
        /// <param name="selectButton">点击的标签</param>
        protected virtual void SelectTween(UIButton selectButton)
        {
            // Assigning Transform.parent keeps the world position, so the sprite starts at its old
            // spot and the tween below slides it to the new tab's centre over 0.2 seconds.
            SetSpriteTransfrom(selectSprite, selectButton.transform);
            if (selectSprite == null)
            {
                return;
            }
            selectSprite.transform.DOLocalMove(Vector3.zero, 0.2f).OnComplete(() =>
            {
                //到达选择标签
            });
        }

        protected virtual void PointEnterButton(UIButton selectTab)
        {
            SetSpriteTransfrom(heldSprite, selectTab.transform);
            this.PointEnterTween(selectTab);
        }

        protected virtual void PointEnterTween(UIButton selectButton)
        {
            if (heldSprite == null)
            {
                return;
            }
            // Unlike the select sprite, the highlight snaps to the tab's centre and only its alpha
            // is tweened.
            heldSprite.transform.localPosition = Vector3.zero;
            heldSprite.DOFade(1, 0.2f);
        }

        /// <summary>
        /// This also runs on deselect, so both keyboard and pointer leave fade the highlight out.
        /// </summary>
        protected virtual void PointExitButton(UIButton selectButton)
        {
            this.PointExitTween(selectButton);
        }

        protected virtual void PointExitTween(UIButton selectButton)
        {
            if (heldSprite == null)
            {
                return;
            }
            heldSprite.DOFade(0, 0.2f);
        }

        /// 设置传入的图片到目标父物体下
        private void SetSpriteTransfrom(Image sprite, Transform parent)
        {
            if (sprite == null)
            {
                return;
            }
            sprite.transform.parent = parent;
            // Makes the sprite the first child so that it draws behind the tab's other children.
            sprite.transform.SetAsFirstSibling();
        }

        /// <summary>
        /// Writes the flag directly to NoEffect on the button at that index, so the index must be
        /// within Buttons.
        /// </summary>
        public void SetTabState(int index, bool isEffect)
        {
            Buttons[index].NoEffect = isEffect;
        }
    }
}
