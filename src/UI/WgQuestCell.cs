/*
 * Displays one quest row in the quest list: its name, text colour, main or side icon, tracked mark
 * and new-quest hint. Initialized fills the row, and the owning tab shows or hides it through
 * SetCellActive. The base button's events are forwarded. Selection enlarges the name, moves the
 * selection image onto the cell and asks for scrolling, and deselection reverses this. A confirm
 * press sets the tracked sprite before raising onClick.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// 任務跌Cell
    /// 被WgQuestTab管理
    /// </summary>
    public class WgQuestCell : WgButton
    {
        /// <summary>
        /// 任務ID
        /// </summary>
        [DisplayName("任務ID")]
        [SerializeField]
        public string id { get; set; }

        /// <summary>
        /// 任務名稱文字欄位
        /// </summary>
        [DisplayName("任務名稱文字欄位")]
        [SerializeField]
        private Text nameText = default;

        /// <summary>
        /// OnSelect時的圖
        /// </summary>
        [DisplayName("OnSelect時的圖")]
        [SerializeField]
        private Image selectImage = default;

        /// <summary>
        /// 追蹤的圖片欄位
        /// </summary>
        [DisplayName("追蹤的圖片欄位")]
        [SerializeField]
        private Image tractedImage = default;

        [DisplayName("追蹤圖示Sprite")]
        [SerializeField]
        private Sprite tractedSprite = default;

        /// <summary>
        /// 主線任務圖片欄位
        /// </summary>
        [DisplayName("主線任務圖片欄位")]
        [SerializeField]
        private Image MainQuestImage = default;

        /// <summary>
        /// 支線任務圖片欄位
        /// </summary>
        [DisplayName("支線任務圖片欄位")]
        [SerializeField]
        private Image SideQuestImage = default;

        /// <summary>
        /// 新任務顯示
        /// </summary>
        [DisplayName("新任務提示")]
        [SerializeField]
        private Image newQuestHintImage = default;

        /// <summary>
        /// 新任務顯示
        /// </summary>
        [DisplayName("新任務提示文字")]
        [SerializeField]
        private Text newQuestHintText = default;

        /// <summary>
        /// Font sizes for the name: defSize when not selected, enterSize while selected.
        /// </summary>
        [SerializeField]
        private int defSize = 25;
        [SerializeField]
        private int enterSize = 28;

        /// <summary>
        /// Where the selection image is parked on deselect, far away from the list.
        /// </summary>
        private Vector2 defaultPosition = new Vector2(5000, 5000);

        private List<WgMapIcon> mapQuestIcons = default;
        public Action<string> MarkTrackedQuest = default;

        /// <summary>
        /// 按鈕選項被按下
        /// </summary>
        public Action onClick = default;

        /// <summary>
        /// 按鈕選項被選取
        /// </summary>
        public Action onSelect = default;

        /// <summary>
        /// 按鈕選項被取消選取
        /// </summary>
        public Action onDeselect = default;

        /// <summary>
        /// 要滾動卷軸
        /// </summary>
        public Action<Vector3> needScroll = default;

        private bool isTracked = false;

        protected override void Awake()
        {
            base.Awake();
            // Listeners are added in Awake and removed in OnDestroy, so they stay attached for the
            // cell's whole lifetime, including while it is inactive.
            Confrim.DownEvent.AddListener(Click);
            SelectEvent.AddListener(OnSelect);
            DeselectEvent.AddListener(Deselect);
        }

        protected override void OnDestroy()
        {
            Confrim.DownEvent.RemoveListener(Click);
            SelectEvent.RemoveListener(OnSelect);
            DeselectEvent.RemoveListener(Deselect);
        }

        /// <summary>
        /// 初始化cell內容
        /// 主線or支線、字體顏色等等
        /// </summary>
        /// <param name="isMain">是否是主線</param>
        public void Initialized(string id, string questName, Color textColor, bool isMain, bool isTracked)
        {
            this.id = id;

            string tempName = string.Empty;
            tempName = questName;

            nameText.text = tempName;
            SetTextColor(textColor);

            // Exactly one of the two type icons is shown.
            MainQuestImage.gameObject.SetActive(isMain);
            SideQuestImage.gameObject.SetActive(!isMain);

            this.isTracked = isTracked;
            // Only the visibility of the tracked image is set here; its sprite is set by Click.
            MarkQuest(isTracked);
        }

        /// <summary>
        /// 顯示/隱藏個cell
        /// </summary>
        /// <param name="active"></param>
        public void SetCellActive(bool active)
        {
            // Called by WgQuestTab.ShowCells when its tab expands or collapses.
            gameObject.SetActive(active);
        }

        /// <summary>
        /// 欄位顯示成新任務
        /// </summary>
        /// <param name="isNew"></param>
        public void SetAsNewQuest(bool isNew)
        {
            newQuestHintImage.gameObject.SetActive(isNew);
        }

        public void SetNewQuestText(string text)
        {
            newQuestHintText.text = text;
        }


        /// <summary>
        /// 設置文字的顏色
        /// </summary>
        /// <param name="color"></param>
        private void SetTextColor(Color color)
        {
            nameText.color = color;
        }

        /// <summary>
        /// 任務追蹤狀態切換
        /// </summary>
        /// <param name="state"></param>
        public void MarkQuest(bool state)
        {
            tractedImage.gameObject.SetActive(state);

        }

        /// <summary>
        /// Cell被選取
        /// </summary>
        public void OnSelect()
        {
            // The scroll request comes first and uses the cell's world position; then the
            // selection image is moved onto the cell.
            needScroll?.Invoke(transform.position);
            nameText.fontSize = enterSize;
            selectImage.transform.position = transform.position;
            onSelect?.Invoke();
        }

        /// <summary>
        /// Cell被取消選取
        /// </summary>
        public void Deselect()
        {
            nameText.fontSize = defSize;

            selectImage.transform.position = defaultPosition;

            onDeselect?.Invoke();
        }


        /// <summary>
        /// Cell被按下
        /// </summary>
        public void Click()
        {
            // Pressing the cell changes the tracked sprite but does not show the tracked image;
            // MarkQuest controls the image's visibility.
            tractedImage.sprite = tractedSprite;
            onClick?.Invoke();
        }
    }
}
