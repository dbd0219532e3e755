/*
 * Holds the repair screen's cost panel and its two buttons. UIRepair sets the labels once through
 * SetUITText and pushes values through the controller events hooked to the update methods. Button
 * presses go out through OnRepairSelectedClick and OnRepairAllClick, which UIRepair points at the
 * repair controller. Each button's label turns red while selected and white otherwise.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// UIRepair中，計算要修理的金額，提供給玩家的UI
    /// 包含修理選取內容、修理全部內容兩個按鈕
    /// </summary>
    public class WgRepair : UIBlock
    {
        #region 序列化欄位
        /// <summary>
        /// 選取修理內容按鈕
        /// </summary>
        [SerializeField]
        private WgButton btnRepairSelected = default;

        /// <summary>
        /// 修理全部內容按鈕
        /// </summary>
        [SerializeField]
        private WgButton btnRepairAll = default;

        /// <summary>
        /// 一定得達所需要花費的金額　標題文字
        /// </summary>
        [SerializeField]
        private Text totalMoneyTitle = default;

        /// <summary>
        /// 所需花費的金額　顯示文字
        /// </summary>
        [SerializeField]
        private Text totalMoneyText = default;

        /// <summary>
        /// 所需花費的金額　單位文字
        /// </summary>
        [SerializeField]
        private Text totalMoneyUnit = default;

        /// <summary>
        /// 持有金額　標題文字
        /// </summary>
        [SerializeField]
        private Text haveMoneyTitle = default;

        /// <summary>
        /// 持有金額　顯示有顏色判定的文字
        /// </summary>
        [SerializeField]
        private Text haveMoneyText = default;

        /// <summary>
        /// 持有金額　單位文字
        /// </summary>
        [SerializeField]
        private Text haveMoneyUnit = default;
        #endregion 序列化欄位

        /// <summary>
        /// 修理所選商品
        /// </summary>
        public Action OnRepairSelectedClick;

        /// <summary>
        /// 修理全部商品
        /// </summary>
        public Action OnRepairAllClick;

        protected override void Start()
        {
            base.Start();

            // Listeners are added in Start, so presses before Start do nothing.
            btnRepairSelected.Confrim.DownEvent.AddListener(RepairSelectedClick);
            btnRepairSelected.SelectEvent.AddListener(() =>
            {
                // The label is looked up on each selection change rather than cached.
                btnRepairSelected.GetComponentInChildren<Text>().color = Color.red;
            });
            btnRepairSelected.DeselectEvent.AddListener(() =>
            {
                btnRepairSelected.GetComponentInChildren<Text>().color = Color.white;
            });

            btnRepairAll.Confrim.DownEvent.AddListener(RepairAllClick);
            btnRepairAll.SelectEvent.AddListener(() =>
            {
                btnRepairAll.GetComponentInChildren<Text>().color = Color.red;
            });
            btnRepairAll.DeselectEvent.AddListener(() =>
            {
                btnRepairAll.GetComponentInChildren<Text>().color = Color.white;
            });
        }

        /// <summary>
        /// 設置此UITBlock一開始的部分文字
        /// </summary>
        /// <param name="totalTitle">所需花費的金額　標題文字</param>
        /// <param name="haveTitle">持有金額　顯示有顏色判定的文字</param>
        /// <param name="moneyUnit">持有金額　單位文字</param>
        /// <param name="repairSelected">修理所選　按鈕文字</param>
        /// <param name="repairAll">修理全部　按鈕文字</param>
        public void SetUITText(
            string totalTitle,
            string haveTitle,
            string moneyUnit,
            string repairSelected,
            string repairAll)
        {
            // Inactive labels are included, so the text is set even while a button is hidden, for
            // example after ShowRepairSelectedButton(false).
            btnRepairSelected.GetComponentInChildren<Text>(true).text = repairSelected;
            btnRepairAll.GetComponentInChildren<Text>(true).text = repairAll;

            totalMoneyTitle.text = totalTitle;
            haveMoneyTitle.text = haveTitle;
            // One unit string serves both the cost and the held amount.
            totalMoneyUnit.text = moneyUnit;
            haveMoneyUnit.text = moneyUnit;
        }

        /// <summary>
        /// 更新需要花費的總金額顯示
        /// </summary>
        /// <param name="cost">總金額</param>
        public void UpdateTotalCost(int cost)
        {
            // Shown as a plain integer with no digit grouping, so 1200 stays 1200.
            totalMoneyText.text = cost.ToString();
        }

        /// <summary>
        /// 設置差幾多錢修理的數字顏色
        /// </summary>
        /// <param name="color"></param>
        public void SetTotalCostTextColor(Color color)
        {
            totalMoneyText.color = color;
        }

        /// <summary>
        /// 更新持有的總金額顯示
        /// </summary>
        /// <param name="money">總金額</param>
        public void UpdateHaveMoney(int money)
        {
            haveMoneyText.text = money.ToString();
        }

        /// <summary>
        /// 顯示修理所選按鈕
        /// (修理所選會影響價錢，而修理全部並不影響)
        /// </summary>
        /// <param name="active"></param>
        public void ShowRepairSelectedButton(bool active)
        {
            // Deactivates the whole button object, label included.
            btnRepairSelected.gameObject.SetActive(active);
        }

        /// <summary>
        /// 修理所選按鈕點擊時
        /// </summary>
        private void RepairSelectedClick()
        {
            // With nothing subscribed, a press does nothing.
            OnRepairSelectedClick?.Invoke();
        }

        /// <summary>
        /// 修理全部按鈕點擊時
        /// </summary>
        private void RepairAllClick()
        {
            OnRepairAllClick?.Invoke();
        }
    }
}
