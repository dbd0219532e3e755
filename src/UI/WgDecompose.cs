/*
 * Shows the decompose panel: the total value of the selection, the money the player holds, and a
 * decompose button. The owning form and the controller push values in through the public setters,
 * and a button press goes back out only through OnDecomposeClick.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI {
    public class WgDecompose : UIBlock {
        /// <summary>
        /// Its child Text serves as the button label; SetUITText sets it, and Start recolours it on
        /// select and deselect.
        /// </summary>
        [SerializeField]
        private WgButton btnDecompose = null;

        [SerializeField]
        Text totalMoneyTitle = null;
        [SerializeField]
        Text totalMoneyText = null;
        [SerializeField]
        Text totalMoneyUnit = null;

        [SerializeField]
        Text haveMoneyTitle = null;
        [SerializeField]
        Text haveMoneyText = null;
        [SerializeField]
        Text haveMoneyUnit = null;

        //WidgetEvents
        public Action OnDecomposeClick;

        protected override void Start() {
            base.Start();

            //---建立 Widget 所屬事件---
            //分解按鈕 事件
            btnDecompose.Confrim.DownEvent.AddListener(DecomposeClick);
            // The label turns red while the button is selected and back to white on deselect, so
            // the label colour shows which control has focus.
            btnDecompose.SelectEvent.AddListener(() => btnDecompose.GetComponentInChildren<Text>().color = Color.red);
            btnDecompose.DeselectEvent.AddListener(() => btnDecompose.GetComponentInChildren<Text>().color = Color.white);
        }

        #region View
        /// <summary>
        /// 設定分解介面文字
        /// </summary>
        /// <param name="totalTitle"></param>
        /// <param name="haveTitle"></param>
        /// <param name="moneyUnit"></param>
        /// <param name="repairSelected"></param>
        public void SetUITText(string totalTitle,string haveTitle,string moneyUnit,string repairSelected) {
            // Passing true finds the label even while the button is inactive, so the text is set
            // even when ShowDecomposeSelectedButton has hidden the button.
            btnDecompose.GetComponentInChildren<Text>(true).text = repairSelected;
            totalMoneyTitle.text = totalTitle;
            haveMoneyTitle.text = haveTitle;
            totalMoneyUnit.text = moneyUnit;
            haveMoneyUnit.text = moneyUnit;
        }

        public void UpdateTotalCost(int cost) {
            totalMoneyText.text = cost.ToString();
        }

        public void SetTotalCostTextColor(Color color) {
            totalMoneyText.color = color;
        }

        public void UpdateHaveMoney(int money) {
            haveMoneyText.text = money.ToString();
        }

        public void ShowDecomposeSelectedButton(bool active) {
            // Turns off the whole button object, so the player can neither see nor select it while
            // it is inactive.
            btnDecompose.gameObject.SetActive(active);
        }
        #endregion

        /// <summary>
        /// The null-conditional call makes a click with no subscriber do nothing.
        /// </summary>
        void DecomposeClick() { OnDecomposeClick?.Invoke(); }

        
    }
}
