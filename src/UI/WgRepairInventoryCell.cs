/*
 * Renders one item row of the repair inventory list from a six-slot object array. Each slot is
 * type-checked on its own, so a slot holding another type leaves that part of the cell as it was.
 * ScrollCellReturn hides the item image before handing the cell back to the scroll base class.
 */
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// UIRepair中，要修理商品欄的cell，顯示圖片、商品名稱、已裝備、可裝備性等
    /// </summary>
    public class WgRepairInventoryCell : UIScrollCellBase
    {
        #region 序列化wegith
        /// <summary>
        /// 商品圖片
        /// </summary>
        [SerializeField]
        private Image itemImage = default;

        /// <summary>
        /// 點擊時顯示表示選取的圖片
        /// </summary>
        [SerializeField]
        private Image SelectedImage = default;

        /// <summary>
        /// New圖標
        /// </summary>
        [SerializeField]
        private GameObject newIcon = default;

        /// <summary>
        /// 是否在人物身上為已裝備device的文字顯示
        /// </summary>
        [SerializeField]
        private Text isWearingText = default;
        #endregion 序列化wegith

        public override void SetCellView(object param)
        {
            // Slot 4 is a bool for whether the item is worn, turned into text below, and slot 5
            // decides whether the icon is drawn normally or greyed. A non-null array must have all
            // six slots.
            var _param = param as object[];
            // _param[] 順序：圖片, 名稱, 是否New, 選取與否, 穿戴顯示文字內容, 是否裝備
            // 按照UIScrollCellBase, SetCellView的繼承
            if (_param == null)
            {
                itemImage.gameObject.SetActive(false);
                return;
            }

            if (_param[0] is Sprite sprite)
            {
                itemImage.overrideSprite = sprite;
                itemImage.gameObject.SetActive(sprite != null);
            }

            if (_param[1] is string _text)
            {
                text.text = _text;
            }

            bool isNew;
            if (_param[2] is bool)
            {
                isNew = (bool)_param[2];
                newIcon.SetActive(isNew);
            }

            bool isSelected;
            if (_param[3] is bool)
            {
                isSelected = (bool)_param[3];
                SelectedImage.gameObject.SetActive(isSelected);
            }

            if (_param[4] is bool)
            {
                var isWearing = (bool)_param[4];
                // Worn items show the UIRepairWearing string; a missing table entry leaves null
                // text.
                isWearingText.text = isWearing ? Game.Data.Get<StringTableItem>("UIRepairWearing")?.StringValue : string.Empty;
            }

            bool isEnable;
            if (_param[5] is bool)
            {
                isEnable = (bool)_param[5];
                // Items that are not enabled draw their icon in grey: false gives Color.gray and
                // true gives white.
                itemImage.color = isEnable ? Color.white : Color.gray;
            }
        }

        public override void ScrollCellReturn()
        {
            if (itemImage != null)
            {
                itemImage.gameObject.SetActive(false);
            }
            base.ScrollCellReturn();
        }
    }
}
