/*
 * Runs the decompose screen. On Show it builds a DecomposeInventoryController over the player's
 * inventory, wires that controller's events to the inventory grid, the tip and the decompose
 * panel, and maps two input states to the grid and the button. Pressing decompose calls the
 * controller, and its result event opens an overlay listing what came out. Closing that overlay
 * refreshes the money and the grid. Close undoes the widget wiring and then the controller wiring,
 * while Start and OnDestroy pair the input push with the FSM events.
 */
using Fenratro;
using Fenratro.Data;
using Fenratro.GameInput;
using Fenratro.UI;

using MoreLinq;

using System.Collections.Generic;

using UnityEngine;


namespace Fenratro.UI {
    public class UIDecompose : UIForm {
        #region private
        /// <summary>
        /// Values are cast to int and used as keys for SetInput and EnterState, so Inventory and
        /// Button each name one input target.
        /// </summary>
        private enum State {
            None,
            Inventory,
            Button
        }
        #endregion

        #region [SerializeField]
        [SerializeField]
        private WgDecomposeInventory wgInventory = null;

        [SerializeField]
        private WgDecompose wgDecompose = null;

        [SerializeField]
        private WgInventoryTip wgTip = null;

        [SerializeField]
        private Transform inventoryCellParent = null;
        #endregion



        #region 系統方法
        /// <summary>
        /// Created in Awake so it already exists when Show reads labels from it; the controller, by
        /// contrast, is rebuilt on every Show and set to null on Close.
        /// </summary>
        StringTableController stringTable;
        DecomposeInventoryController controller;
        protected override void Awake() {
            base.Awake();
            stringTable = new StringTableController();
        }

        public override void Show() {
            base.Show();
            // InitializeController must run before InitailizeWidgetEvents, because that method
            // subscribes to a method of the newly built controller.
            InitializeController();
            InitailizeWidgetEvents();

            //---初始設定---
            controller.AddView(wgInventory);
            //-- 建立 widget 事件--
            wgInventory.EnterBlock += () => EnterState((int)State.Inventory);
            wgDecompose.EnterBlock += () => EnterState((int)State.Button);

            //--強制值填二個事件至 inputSelectable--
            SetInput((int)State.Inventory, wgInventory.InputSelectable);
            SetInput((int)State.Button, wgDecompose.InputSelectable);

            //--進入列表狀態--
            EnterState((int)State.Inventory);

            //--初始化金錢數量--
            controller.IniMoney();

            // The four strings go in the order SetUITText takes them: the total title, the owned
            // title, one money unit for both rows, and then the button text.
            wgDecompose.SetUITText(
                stringTable["UIDecompose0"],
                stringTable["UIRepair1"],
                stringTable["UIRepair2"],
                stringTable["UIDecompose3"]
            );
        }

        public override void Close() {
            // Widget events are removed first because RemoveController sets controller to null,
            // and the unsubscription needs the same controller instance that was subscribed.
            RemoveWidgetEvents();
            RemoveController();
            base.Close();
        }

        protected override void Start() {
            base.Start();
            // As the rest form: it takes the input while open and the world waits; Cancel closes it.
            Game.Input.Push(this);
            Game.FSM.SendEvent("UIOPEN");
        }

        protected override void OnDestroy() {
            Game.Input.Pop(this);
            // Undoes Start: pops this form off the input stack and sends FINISHED as the
            // counterpart of the UIOPEN event.
            Game.FSM.SendEvent(BehaviourMachine.GlobalBlackboard.FINISHED);
            base.OnDestroy();
        }

        public override void OnKeyDown(Controller.InputEventArgs e) {
            // Cancel is handled here and returns early, so the base form never receives it; every
            // other key goes on to base.OnKeyDown.
            if (e.Key == Controller.Key.Cancel) {
                Close();
                return;
            }
            base.OnKeyDown(e);
        }
        #endregion

        #region controller
        /// <summary>
        /// The controller starts with no views, and the grid is attached through AddView only after
        /// every event handler is hooked.
        /// </summary>
        void InitializeController() {
            //--- Controller 系統初始化
            controller = new DecomposeInventoryController(
                Game.PlayData.PlayerInventory, new IView<Inventory>[0]);

            //--- Controller 控制 View 變更內容 ---
            //控制 View 繪製 Tip
            controller.ShowTip += wgTip.ShowTip;
            //控制 View 繪製格子內容
            controller.RefreshCells += RefreshCells;
            //控制 View 顯示總價值
            controller.UpdateTotalCost += wgDecompose.UpdateTotalCost;
            //控制 View 顯示持有金錢
            controller.UpdateHaveMoney += wgDecompose.UpdateHaveMoney;
            //控制 View 總價值文字顏色
            controller.UpdateDecomposeCostColor += wgDecompose.SetTotalCostTextColor;
            //價值等於零時不可分解
            controller.ShowDecomposeSelectedButton += wgDecompose.ShowDecomposeSelectedButton;
            //分解結果
            controller.ShowDecomposeResult += ShowResult;
            //反選
            controller.ReverseSelect += wgInventory.ReverseSelect;
            
            controller.AddView(wgInventory);

            // DoOrder runs last, so anything it raises through the events above already reaches
            // the widgets.
            controller.DoOrder();
        }

        void RemoveController() {
            // The null check makes a second call do nothing once the controller is gone.
            if (controller != null) {
                //--- Controller 控制 View 變更內容 ---
                //控制 View 繪製 Tip
                controller.ShowTip -= wgTip.ShowTip;
                //控制 View 繪製格子內容
                controller.RefreshCells -= RefreshCells;
                //控制 View 顯示總價值
                controller.UpdateTotalCost -= wgDecompose.UpdateTotalCost;
                //控制 View 顯示持有金錢
                controller.UpdateHaveMoney -= wgDecompose.UpdateHaveMoney;
                //控制 View 總價值文字顏色
                controller.UpdateDecomposeCostColor -= wgDecompose.SetTotalCostTextColor;
                //價值等於零時不可分解
                controller.ShowDecomposeSelectedButton -= wgDecompose.ShowDecomposeSelectedButton;
                //分解結果
                controller.ShowDecomposeResult -= ShowResult;
                //反選
                controller.ReverseSelect -= wgInventory.ReverseSelect;
                controller.RemoveView(wgInventory);
                controller.OnClose();
                controller = null;
            }
        }

        void InitailizeWidgetEvents() {
            wgDecompose.OnDecomposeClick += controller.DecomposeSeletedItems;
        }

        void RemoveWidgetEvents() {
            wgDecompose.OnDecomposeClick -= controller.DecomposeSeletedItems;
        }

        void ShowResult(Dictionary<InventoryEx, int> dic) {
            // The result list is shown in its own overlay form. Its onClose handler re-reads the
            // money, closes the overlay, then redraws the grid with the controller's filtered
            // count and renames the cells.
            var ui = Game.UI.Open<UIOverlay>();
            var res = Game.Resource.Load<WgDecomposeResult>("UI/Widget/Decompose/WgDecomposeResult.prefab");
            var wg = ui.CreateWidget<WgDecomposeResult>(res);
            wg.onClose += () => {
                controller.IniMoney();
                ui.Close();
                wgInventory.UpdateView(controller.GetFilterInventoryCount());
                wgInventory.RenameCells();
            };
            var title = stringTable["UIDecomposeResult"];
            wg.UpdtaeView(title, dic);

            var block = wg.GetComponent<UIBlock>();
            // The overlay's input is given the result widget's own selectable, so its confirm
            // button receives keys while the overlay is open.
            ui.Init(new List<UIInputSelectable> { block.InputSelectable });
        }

        void RefreshCells(int itemsCount) {
            // Only active cells are collected. Those at index itemsCount and beyond get null,
            // which SetCellView treats as empty and uses to hide the icon. For example, with 10
            // cells and itemsCount 7, cells 7 to 9 are cleared.
            var cells = inventoryCellParent.GetComponentsInChildren<WgDecomposeInventoryCell>();
            for(int i = itemsCount; i < cells.Length; i++) {
                cells[i].SetCellView(null);
            }
        }
        #endregion
    }
}
