/*
 * Binds a recycling vertical scroll list to an inventory controller so that the controller
 * supplies the data and the list supplies the layout and the input. Setting Controller first
 * detaches every subscription from the old controller, then attaches the same set to the new one.
 * OnDestroy repeats that detach. Cell update, select, click and drag events from the scroll rect
 * are forwarded to the controller. The controller, in turn, calls back here to refresh the view
 * and to read the page and line capacities of the scroll rect.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Fenratro.UI
{
    // 背包
    public class WgInventory : UIBlock, IView<Fenratro.Data.Inventory>, IScrollHandler
    {
        [SerializeField] protected UILoopVerticalScrollRect inventory;
        public Action OnCellCountChange;

        protected InventoryController inventoryController;

        /// <summary>
        /// Because the detach and attach lists must stay identical, any subscription added here
        /// also has to be added to the removal block above and to OnDestroy. Passing null while a
        /// controller is set only detaches, and the field keeps referring to the old controller.
        /// </summary>
        public new Controller<Fenratro.Data.Inventory> Controller
        {
            get { return inventoryController; }
            set
            {
                if (inventoryController != null)
                {
                    inventoryController.UpdateView -= UpdateView;
                    // The page and line count callbacks are method groups, so these removals match
                    // the delegates attached below.
                    inventoryController.OnePageCount -= GetOnePageCount;
                    inventoryController.OneLineCount -= GetOneLineCount;
                    inventoryController.ResetScroll -= ResetScroll;
                    inventory.OnUpdateCell -= inventoryController.UpdateCell;
                    inventory.OnSelectCell -= inventoryController.SelectCell;
                    inventory.OnDeselectCell -= inventoryController.DeselectCell;
                    inventory.OnClickCell -= inventoryController.ClickCell;
                    inventory.OnUpdateCell -= OnUpdateCell;
                    inventory.OnCellCountChange -= OnCellCountChange;

                    inventory.OnBeginDragCell -= inventoryController.BeginDragItem;
                    inventory.OnDragCell -= inventoryController.DragItem;
                    inventory.OnEndDragCell -= inventoryController.EndDragItem;

                    // Returning here leaves inventoryController unchanged. A later OnDestroy will
                    // then run its removals against that controller again, which is harmless
                    // because removing an unattached delegate does nothing.
                    if (value == null) return;
                }

                inventoryController = value as InventoryController;
                inventoryController.UpdateView += UpdateView;
                inventoryController.OnePageCount += GetOnePageCount;
                inventoryController.OneLineCount += GetOneLineCount;
                inventoryController.ResetScroll += ResetScroll;
                inventory.OnUpdateCell += inventoryController.UpdateCell;
                inventory.OnSelectCell += inventoryController.SelectCell;
                inventory.OnDeselectCell += inventoryController.DeselectCell;
                inventory.OnClickCell += inventoryController.ClickCell;
                inventory.OnUpdateCell += OnUpdateCell;
                // Combining delegates copies the invocation list that OnCellCountChange holds
                // right now. Handlers assigned to the field afterwards are not forwarded, and the
                // matching removal only succeeds while the field still holds the same delegate.
                inventory.OnCellCountChange += OnCellCountChange;

                inventory.OnBeginDragCell += inventoryController.BeginDragItem;
                inventory.OnDragCell += inventoryController.DragItem;
                inventory.OnEndDragCell += inventoryController.EndDragItem;
            }
        }

        /// <summary>
        /// Mirrors the detach in the Controller setter, including the page and line count
        /// callbacks.
        /// </summary>
        protected override void OnDestroy()
        {
            if (inventoryController != null)
            {
                inventoryController.UpdateView -= UpdateView;
                inventoryController.OnePageCount -= GetOnePageCount;
                inventoryController.OneLineCount -= GetOneLineCount;
                inventoryController.ResetScroll -= ResetScroll;
                inventory.OnUpdateCell -= inventoryController.UpdateCell;
                inventory.OnSelectCell -= inventoryController.SelectCell;
                inventory.OnDeselectCell -= inventoryController.DeselectCell;
                inventory.OnClickCell -= inventoryController.ClickCell;
                inventory.OnUpdateCell -= OnUpdateCell;
                inventory.OnCellCountChange -= OnCellCountChange;

                inventory.OnBeginDragCell -= inventoryController.BeginDragItem;
                inventory.OnDragCell -= inventoryController.DragItem;
                inventory.OnEndDragCell -= inventoryController.EndDragItem;
            }
        }

        /// <summary>
        /// Forwards wheel events that reach this block to the scroll rect, so the list scrolls even
        /// when the pointer is over the block rather than over the rect itself.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            inventory.OnScroll(eventData);
        }

        /// <summary>
        /// Ignores the model it receives and asks the controller to rebuild the inventory view with
        /// an empty string and two zeros.
        /// </summary>
        public void UpdateView(Fenratro.Data.Inventory model)
        {
            inventoryController.UpdateInventoryView(String.Empty, 0, 0);
        }

        /// <summary>
        /// Sets the list length and rebuilds the visible cells starting from index 0.
        /// </summary>
        public void UpdateView(int count)
        {
            inventory.totalCount = count;
            inventory.RefillCells(0);
        }

        protected void ResetScroll()
        {
        }

        /// <summary>
        /// Lets the controller read the number of cells per page without holding a reference to the
        /// scroll rect.
        /// </summary>
        protected int GetOnePageCount()
        {
            return inventory.OnePageCount;
        }

        protected int GetOneLineCount()
        {
            return inventory.OneLineCount;
        }

        /// <summary>
        /// Each time a cell is refreshed, its GameObject is registered for input navigation. This
        /// is skipped when no InputSelectable is available.
        /// </summary>
        protected void OnUpdateCell(UIScrollCellBase cell, int index)
        {
            if (InputSelectable != null)
                InputSelectable.SetInputButton(cell.gameObject);
        }
    }


}
