/*
 * Acts as one collapsible quest-category header in the quest list. Clicking it moves the selection
 * image onto the tab, toggles every WgQuestCell under cellParent, turns the arrow and reports its
 * TabIndex. Selecting and deselecting recolour the label and raise the matching actions.
 * ExpandState records whether the cells are shown, and UpdateArrow reads it.
 */
using DG.Tweening;
using Fenratro.Data;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// 任務總類 分頁
    /// </summary>
    public class WgQuestTab : UIBlock
    {
        /// <summary>
        /// 是否被展開
        /// </summary>
        public bool ExpandState = false;

        /// <summary>
        /// Tab的index 0: 全部, 1:主要, 2:支等等
        /// </summary>
        [SerializeField]
        private int TabIndex;

        /// <summary>
        /// Tab的按鈕
        /// </summary>
        [SerializeField]
        private WgButton tab;

        /// <summary>
        /// Tab的文字
        /// </summary>
        [SerializeField]
        private Text tabText;

        /// <summary>
        /// Cell被管理地方
        /// </summary>
        [SerializeField]
        private Transform cellParent;

        /// <summary>
        /// 該分頁被選中的圖
        /// </summary>
        [SerializeField]
        private Image selectSprite;

        /// <summary>
        /// 箭頭表示打開/合起
        /// </summary>
        [SerializeField]
        private Transform ArrorImage;
        /// <summary>
        /// 該分頁被選中的點擊時
        /// </summary>
        public Action<int> onCkick = default;

        /// <summary>
        /// 該分頁被選中的時候要做的事情
        /// </summary>
        public Action onSelect = default;

        /// <summary>
        /// 該分頁被取消選中的時候要做的事情
        /// </summary>
        public Action onDeselect = default;

        /// <summary>
        /// 內部的Cell要被顯示時被呼叫
        /// </summary>
        public Action showCells = default;

        /// <summary>
        /// 內部的Cell要被隱藏時被呼叫
        /// </summary>
        public Action hideCells = default;

        /// <summary>
        /// 要滾動卷軸
        /// </summary>
        public Action<Vector3> needScroll = default;

        /// <summary>
        /// Must be set before Start, which uses it to look up the label. The key is UIQuestMapTab
        /// plus TabIndex, so index 2 reads UIQuestMapTab2.
        /// </summary>
        public Func<string, string> getStringTable = default;

        private Vector2 defaultPosition = new Vector2(5000, 5000);

        protected override void Awake()
        {
            base.Awake();
        }

        protected override void Start()
        {
            // Listeners are attached in Start rather than Awake, so button events before Start has
            // run reach nothing.
            tab.Confrim.DownEvent.AddListener(OnClick);
            tab.SelectEvent.AddListener(OnSelecte);
            tab.DeselectEvent.AddListener(OnDeselect);

            tabText.text = getStringTable?.Invoke("UIQuestMapTab" + TabIndex);

            UpdateArrow();
        }

        protected override void OnDestroy()
        {
            tab.Confrim.DownEvent.RemoveListener(OnClick);
            tab.SelectEvent.RemoveListener(OnSelecte);
            tab.DeselectEvent.RemoveListener(OnDeselect);
        }

        /// <summary>
        /// Tab被選到
        /// </summary>
        private void OnSelecte()
        {
            needScroll?.Invoke(tab.transform.position);
            tabText.color = Color.red;
            onSelect?.Invoke();
        }

        /// <summary>
        /// Tab被取消選取
        /// </summary>
        private void OnDeselect()
        {
            tabText.color = Color.white;
            onDeselect?.Invoke();
        }

        /// <summary>
        /// 分頁被點了
        /// </summary>
        public void OnClick()
        {
            selectSprite.transform.position = tab.transform.position;
            // Toggles the tab: a collapsed tab expands and an expanded one collapses.
            ShowCells(!ExpandState);
            onCkick?.Invoke(TabIndex);
        }

        /// <summary>
        /// 分頁要負責顯示/隱藏cell
        /// 
        /// </summary>
        /// <param name="isShow"></param>
        public void ShowCells(bool isShow)
        {
            ExpandState = isShow;
            // Inactive cells must be included; otherwise cells hidden by an earlier call could not
            // be found to show again.
            var cells = cellParent.GetComponentsInChildren<WgQuestCell>(true);
            if (cells.Length > 0)
            {
                foreach (var cell in cells)
                {
                    cell.SetCellActive(isShow);
                }
            }
            UpdateArrow();
        }

        public void UpdateArrow()
        {
            Quaternion rotationSource = new Quaternion();
            // The arrow's z rotation is 180 degrees while expanded and 90 while collapsed.
            rotationSource.eulerAngles = ExpandState
                ? new Vector3(0, 0, 180)
                : new Vector3(0, 0, 90);
            ArrorImage.rotation = rotationSource;
        }

        /// <summary>
        /// 顯示這個Tab被選取的圖示
        /// </summary>
        public void ShowSelectImage(bool active)
        {
            selectSprite.gameObject.SetActive(active);
        }

    }
}
