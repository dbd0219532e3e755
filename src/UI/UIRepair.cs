/*
 * Runs the repair screen by building a RepairInventoryController over the player's inventory and
 * wiring it to the widgets in both directions. The controller's events feed the tip and repair
 * widgets, and the repair widget's two button actions call back into the controller. Show sets
 * everything up, and Close tears it down in reverse order. Close drops the controller so the next
 * Show builds a new one from the current inventory.
 */
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.UI;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// 計算要修理的商品，會來經過此類，一系列修理相關的流程分派
    /// </summary>
    public class UIRepair : UIForm
    {
        [SerializeField]
        WgInventory wgInventory = default;

        [SerializeField]
        WgRepair wgRepair = default;

        [SerializeField]
        WgInventoryTip wgTip = default;

        /// <summary>
        /// 修理者的控制器
        /// </summary>
        RepairInventoryController repairInventoryController;
        StringTableController stringTable;

        /// <summary>
        /// Slot keys for SetInput and EnterState, cast to int. Inventory is the item list and
        /// Button is the repair-button block. Each widget's EnterBlock switches input to its own
        /// slot.
        /// </summary>
        private enum State
        {
            None,
            Inventory,
            Button
        }

        protected override void Awake()
        {
            base.Awake();
            stringTable = new StringTableController();
        }

        public override void Show()
        {
            base.Show();
            // The controller must exist before InitailizeWidgetEvents runs, because that method
            // binds the buttons to this controller instance's methods.
            InitializeController();
            InitailizeWidgetEvents();

            repairInventoryController.AddView(wgInventory);
            wgInventory.EnterBlock += () => EnterState((int)State.Inventory);
            wgRepair.EnterBlock += () => EnterState((int)State.Button);
            SetInput((int)State.Inventory, wgInventory.InputSelectable);
            SetInput((int)State.Button, wgRepair.InputSelectable);
            // Input starts on the inventory list.
            EnterState((int)State.Inventory);
            repairInventoryController.IniMoney();
            // The strings go in the order SetUITText expects: UIRepair0 is the total-cost title, 1
            // the held-money title, 2 the money unit used for both amounts, 3 the repair-selected
            // label and 4 the repair-all label.
            wgRepair.SetUITText(
                stringTable["UIRepair0"],
                stringTable["UIRepair1"],
                stringTable["UIRepair2"],
                stringTable["UIRepair3"],
                stringTable["UIRepair4"]);
        }

        public override void Close()
        {
            // Widget events are removed first because RemoveWidgetEvents reads
            // repairInventoryController, which RemoveController sets to null. In the reverse order
            // the unhooking would fail.
            RemoveWidgetEvents();
            RemoveController();
            base.Close();
        }

        protected override void Start()
        {
            base.Start();
            // As the rest form: it takes the input while open and the world waits; Cancel closes it.
            Game.Input.Push(this);
            Game.FSM.SendEvent("UIOPEN");
        }

        protected override void OnDestroy()
        {
            Game.Input.Pop(this);
            Game.FSM.SendEvent(BehaviourMachine.GlobalBlackboard.FINISHED);
            base.OnDestroy();
        }

        public override void OnKeyDown(InputEventArgs e)
        {
            // Cancel closes the whole form instead of passing the key to the base form's handling.
            if (e.Key == Key.Cancel)
            {
                Close();
                return;
            }
            base.OnKeyDown(e);
        }

        private void InitializeController()
        {
            // 道具欄資料
            var inv = Game.PlayData.PlayerInventory;
            repairInventoryController = new RepairInventoryController(inv);
            // The controller drives the widgets through five events: tips, total cost, held money,
            // cost text colour and whether the repair-selected button shows. RemoveController
            // unhooks the same five handlers.
            repairInventoryController.ShowTip += wgTip.ShowTip;
            repairInventoryController.UpdateTotalCost += wgRepair.UpdateTotalCost;
            repairInventoryController.UpdateHaveMoney += wgRepair.UpdateHaveMoney;
            repairInventoryController.UpdateRepairCostColor += wgRepair.SetTotalCostTextColor;
            repairInventoryController.ShowRepairSelectedButton += wgRepair.ShowRepairSelectedButton;
            repairInventoryController.AddView(wgInventory);
            repairInventoryController.DoOrder();
        }
        private void RemoveController()
        {
            if (repairInventoryController != null)
            {
                repairInventoryController.ShowTip -= wgTip.ShowTip;
                repairInventoryController.UpdateTotalCost -= wgRepair.UpdateTotalCost;
                repairInventoryController.UpdateHaveMoney -= wgRepair.UpdateHaveMoney;
                repairInventoryController.UpdateRepairCostColor -= wgRepair.SetTotalCostTextColor;
                repairInventoryController.ShowRepairSelectedButton -= wgRepair.ShowRepairSelectedButton;
                // The controller is released only after its handlers are unhooked. Clearing the
                // field means the next Show creates a new controller.
                repairInventoryController.RemoveEquipItems();
                repairInventoryController.RemoveView(wgInventory);
                repairInventoryController.OnClose();
                repairInventoryController = null;
            }
        }

        private void InitailizeWidgetEvents()
        {
            wgRepair.OnRepairSelectedClick += repairInventoryController.RepairSeletedItems;
            wgRepair.OnRepairAllClick += repairInventoryController.RepairAllItems;
        }
        private void RemoveWidgetEvents()
        {
            wgRepair.OnRepairSelectedClick -= repairInventoryController.RepairSeletedItems;
            wgRepair.OnRepairAllClick -= repairInventoryController.RepairAllItems;
        }

    }
}
