/*
 * Links the decompose inventory grid to a DecomposeInventoryController through two sets of
 * delegates. The controller calls back into the view to redraw, size pages and lines, reset
 * scrolling and rename cells. The cell events of the inventory go to the controller's handlers.
 * The Controller setter swaps the whole set in one step, and OnDestroy removes it. RenameCells and
 * ReverseSelect both walk the cells under Content in hierarchy order.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace Fenratro.UI {
    public class WgDecomposeInventory : WgInventory, IView<Data.Inventory> {
        [SerializeField]
        private GameObject Content = null;

        private DecomposeInventoryController controller;
        /// <summary>
        /// Setting a new controller first unhooks every delegate from the old one. Assigning null
        /// with an old controller present stops after that unhooking. A value of another controller
        /// type becomes null through the as cast, and the value is also stored in the base field
        /// inventoryController.
        /// </summary>
        public Controller<Data.Inventory> Controller {
            get { return controller; }
            set {
                if (controller != null) {
                    //--- View => controller ---
                    controller.UpdateView -= UpdateView;
                    // Method groups compare equal to the delegates added, so these removals match.
                    controller.OnePageCount -= GetOnePageCount;
                    controller.OneLineCount -= GetOneLineCount;
                    controller.ResetScroll -= ResetScroll;
                    controller.RenameCells -= RenameCells;

                    //--- controller => View ---
                    inventory.OnUpdateCell -= controller.UpdateCell;
                    inventory.OnSelectCell -= controller.SelectCell;
                    inventory.OnDeselectCell -= controller.DeselectCell;
                    inventory.OnClickCell -= controller.ClickCell;
                    inventory.OnUpdateCell -= OnUpdateCell;
                    inventory.OnCellCountChange -= OnCellCountChange;
                    inventory.OnBeginDragCell -= controller.BeginDragItem;
                    inventory.OnDragCell -= controller.DragItem;
                    inventory.OnEndDragCell -= controller.EndDragItem;
                    if (value == null) return;
                }

                controller = value as DecomposeInventoryController;
                inventoryController = controller;
                //--- View => controller ---
                controller.UpdateView += UpdateView;
                controller.OnePageCount += GetOnePageCount;
                controller.OneLineCount += GetOneLineCount;
                controller.ResetScroll += ResetScroll;
                controller.RenameCells += RenameCells;

                //--- controller => View ---
                inventory.OnUpdateCell += controller.UpdateCell;
                inventory.OnSelectCell += controller.SelectCell;
                inventory.OnDeselectCell += controller.DeselectCell;
                inventory.OnClickCell += controller.ClickCell;
                // OnUpdateCell is added after controller.UpdateCell, so on each cell update the
                // controller's handler runs first and this view's handler runs second.
                inventory.OnUpdateCell += OnUpdateCell;
                inventory.OnCellCountChange += OnCellCountChange;
                inventory.OnBeginDragCell += controller.BeginDragItem;
                inventory.OnDragCell += controller.DragItem;
                inventory.OnEndDragCell += controller.EndDragItem;
            }
        }

        protected override void OnDestroy() {
            // Removes the same delegates the setter added, so neither the controller nor the
            // inventory keeps calling into a destroyed view.
            if (controller != null) {
                //--- View => controller ---
                controller.UpdateView -= UpdateView;
                controller.OnePageCount -= GetOnePageCount;
                controller.OneLineCount -= GetOneLineCount;
                controller.ResetScroll -= ResetScroll;
                controller.RenameCells -= RenameCells;

                //--- controller => View ---
                inventory.OnUpdateCell -= controller.UpdateCell;
                inventory.OnSelectCell -= controller.SelectCell;
                inventory.OnDeselectCell -= controller.DeselectCell;
                inventory.OnClickCell -= controller.ClickCell;
                inventory.OnUpdateCell -= OnUpdateCell;
                inventory.OnCellCountChange -= OnCellCountChange;
                inventory.OnBeginDragCell -= controller.BeginDragItem;
                inventory.OnDragCell -= controller.DragItem;
                inventory.OnEndDragCell -= controller.EndDragItem;
            }
        }

        public void RenameCells() {
            // Inactive cells are included, so names follow hierarchy order over all cells. For
            // example, three cells are named "0", "1" and "2" whether or not they are shown.
            var cells = Content.transform.GetComponentsInChildren<WgDecomposeInventoryCell>(true);
            int count = 0;
            foreach(var cell in cells) {
                cell.gameObject.name = count.ToString();
                count++;
            }
        }

        public void ReverseSelect(int index,int count) {
            Debug.Log("Reverse");
            Debug.Log("Count : " + count +" index : "+ index);
            // Cells are looked up under Content in the same order RenameCells uses, inactive included.
            var cells = Content.transform.GetComponentsInChildren<WgDecomposeInventoryCell>(true);
            // The cell is toggled only when index is below both count and the number of cells. For
            // example, index 5 with count 3 does nothing.
            if(count > index && index < cells.Length) 
                cells[index].ReverseSelect();
        }
    }
}
