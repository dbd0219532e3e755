/*
 * FilterInventory is a scratch inventory that copies the source items passing Filter, then pads
 * the result with null entries so the view fills a whole page or completes its last row.
 * InventoryController refreshes that copy whenever the model gains an item, loses one or changes
 * an item's count, and reports the padded count through UpdateView. Every cell index refers to the
 * filtered copy, not to the model. OnePageCount and OneLineCount are called without null checks,
 * so they must be assigned before the first refresh. Subclasses change the filter, the favorite
 * state and the click or drag hooks by overriding the virtual methods.
 */
using System;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.UI
{
    public class FilterInventory : Inventory
    {
        public Func<InventoryEx, bool> Filter;

        /// <param name="onePageCount">一頁幾個</param>
        /// <param name="oneLineCount">一行幾個</param>
        public void DoFilter(Inventory source, int onePageCount, int oneLineCount)
        {
            // The copy is cleared first so repeated calls rebuild it instead of accumulating.
            // Filter must be set, since it is invoked directly.
            Clear();
            source.ForEach((itemEx) =>
            {
                if (Filter(itemEx))
                {
                    Add(itemEx, itemEx.Count);
                }
            });
            SupplementNull(onePageCount, oneLineCount);
        }

        /// <summary>補空頁</summary>
        public void SupplementNull(int onePageCount, int oneLineCount)
        {
            // Worked example with 20 per page and 5 per line: 7 items get 13 nulls, giving 20. 23
            // items have remainder 3 and get 2 nulls, giving 25. 25 items have remainder 0 and get
            // a full row of 5, giving 30. A count equal to the page size takes the row branch.
            if (Count < onePageCount)
            {
                int test = onePageCount - Count;
                for (int i = 0; i < test; i++)
                {
                    Add(null, 1);
                }
            }
            else
            {
                int test = Count % oneLineCount;
                int lastLine = oneLineCount - test;
                for (int i = 0; i < lastLine; i++)
                {
                    Add(null, 1);
                }
            }
        }
    }

    public class InventoryController : NotifyPropertyChangedController<Inventory>
    {
        /// <summary>Item數量更新 : 參數(itemcount)</summary>
        public Action<int> UpdateView;
        public Action<RectTransform, InventoryEx> ShowTip;
        public Action HideTip;
        public Func<int> OnePageCount;
        public Func<int> OneLineCount;
        public Action ResetScroll;

        protected FilterInventory filterInventory = new FilterInventory();

        public InventoryController(Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
            // Count changes call the refresh directly; adds and removes go through an adapter that
            // drops the event arguments.
            model.ItemAdded += Model_OmModelChange;
            model.ItemRemoved += Model_OmModelChange;
            model.ItemCountChanged += UpdateInventoryView;
            // This hooks the virtual Filter, so an override in a subclass decides what the copy
            // keeps.
            filterInventory.Filter += Filter;
        }

        public virtual void OnClose()
        {
            Model.ItemAdded -= Model_OmModelChange;
            Model.ItemRemoved -= Model_OmModelChange;
            Model.ItemCountChanged -= UpdateInventoryView;
            Model.PropertyChanged -= OnModelChanged;
            filterInventory.Filter -= Filter;
        }

        public virtual void UpdateInventoryView(string id = "", int lastValue = 0, int value = 0)
        {
            filterInventory.DoFilter(Model, OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
        }

        private void Model_OmModelChange(object sender, EventBasedList<InventoryEx>.ItemChangeEventArgs e)
        {
            UpdateInventoryView();
        }

        protected virtual bool Filter(InventoryEx itemEx)
        {
            return true;
        }

        /// <summary>Cell在ScrollView被Tween播完呼叫的方法</summary>
        public virtual void UpdateCell(UIScrollCellBase cell, int index)
        {
            InventoryEx model = filterInventory[index];
            Sprite sprite = null;
            string count = string.Empty;
            string name = string.Empty;
            bool isNew = false;
            // Null entries are page padding and render as an empty cell with no sprite or text.
            if (model != null)
            {
                sprite = GetItemSprite(index);
                count = model.Count.ToString();
                name = model.Item.Name;
                isNew = model.IsNew;
            }
            var view = new InventoryCell()
            {
                Sprite = sprite,
                Count = count,
                Name = name,
                IsNew = isNew,
                IsFavorite = IsFavoriteItem(index)
            };
            cell.SetCellView(view);
        }



        public virtual void SelectCell(UIScrollCellBase cell, int index)
        {
            InventoryEx model = filterInventory[index];

            var rect = cell.transform as RectTransform;
            // On a padding cell, the model passed to ShowTip is null.
            ShowTip?.Invoke(rect, model);
        }

        protected virtual bool IsFavoriteItem(int idx)
        {
            return true;
        }

        protected virtual bool IsFavoriteItem(InventoryEx item)
        {
            return true;
        }

        /// <summary>覆寫點擊物品後的行為</summary>
        public virtual void ClickCell(int index)
        {
        }

        public virtual void DeselectCell()
        {
            HideTip?.Invoke();
        }

        protected virtual Sprite GetItemSprite(int index)
        {
            InventoryEx model = filterInventory[index];
            if (model == null) return null;
            // An item without an image name is logged and shown without an icon; otherwise the
            // icon path comes from GameConfig.IconPath.
            if (string.IsNullOrEmpty(model.Item.ImageName))
            {
                Logger.LogError($"{model.Item.Name}沒有Icon資料，請檢查txt檔。");
                return null;
            }
            return Game.Resource.Load<Sprite>(string.Format(GameConfig.IconPath, model.Item.ImageName))
                ?? null;
        }

        /// <summary>附加在拖曳第一幀</summary>
        public virtual void BeginDragItem(int index)
        {
        }

        /// <summary>附加在怕佃遜拉</summary>
        public virtual void DragItem(int index)
        {
        }

        /// <summary>附加在放手的那剎那</summary>
        public virtual void EndDragItem(int index)
        {
        }

    }
}
