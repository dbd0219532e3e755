/*
 * Splits the inventory into tabs by item category. currentType holds the index of the shown tab,
 * and the overridden Filter keeps only items whose MatchNewType result equals it.
 * UpdateInventoryView first runs every tab index through a temporary FilterInventory to report
 * each tab's new-item count and favorite state. It then restores currentType and refreshes the
 * shown tab through the base class. OnClose clears the new flag on every item before
 * unsubscribing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Utility;

namespace Fenratro.UI
{
    public abstract class TypeInventoryController : InventoryController
    {
        public Action<int, int> SetNewIconState;
        public Action<int, bool> SetTabState;
        public Action<string> SetTabName;

        bool isTabClick;
        protected int currentType;

        InventoryType[] inventoryType;
        protected virtual InventoryType[] InventoryTypeArray
        {
            get { return inventoryType; }
            set { inventoryType = value; }
        }

        List<int> newCount = new List<int>();

        public TypeInventoryController(Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
            inventoryType = new InventoryType[]{
                InventoryType.Weapon,
                InventoryType.Armor,
                InventoryType.Medicine_Food,
                InventoryType.Poison_Forge,
                InventoryType.Book,
                InventoryType.QuestStuff};
            // MatchNewType never returns a negative index, so the filtered view holds only padding
            // until OnTabChanged picks a tab.
            currentType = -100;
        }

        public void OnTabChanged(int type)
        {
            // isTabClick is set while the tab switch runs. This makes ChangeItemNewState return at
            // once and stops UpdateInventoryView from sending new-item counts.
            isTabClick = true;

            if (currentType == type)
            {
                return;
            }
            string nameStr;
            // Indexes below 100 are positions in inventoryType and are labelled from that
            // category's string key; for example, 2 reads InventoryType plus the numeric value of
            // Medicine_Food. Larger values use UIInventoryType plus the index. A missing string
            // gives a null name.
            if (type < 100)
            {
                nameStr = Game.Data.Get<StringTableItem>("InventoryType" + (int)inventoryType[type])?.StringValue;
            }
            else
            {
                nameStr = Game.Data.Get<StringTableItem>("UIInventoryType" + type)?.StringValue;
            }
            SetTabName?.Invoke(nameStr);
            ChangeItemNewState();
            currentType = type;

            UpdateInventoryView();
            ResetScroll?.Invoke();

            isTabClick = false;
        }

        protected override bool Filter(InventoryEx itemEx)
        {
            InventoryItem item = itemEx.Item;
            if (item == null)
            {
                // Entries whose item no longer exists are logged and left out.
                Logger.LogError("Inventory沒有Item : " + itemEx.ItemId + "(被砍掉了啦！)");
                return false;
            }
            int type = currentType;
            int newType = MatchNewType(item);
            if (type == newType)
                return true;
            return false;
        }

        public override void UpdateInventoryView(string id = "", int lastValue = 0, int value = 0)
        {
            int temp = currentType;

            //各個type個別過濾
            FilterInventory ffff = new FilterInventory();
            // The temporary inventory shares the filter, which reads currentType, so setting
            // currentType on each pass retargets it. That is why the shown tab is saved in temp
            // and restored afterwards. New-item counts skip null padding.
            ffff.Filter += filterInventory.Filter;
            for (int i = 0; i < inventoryType.Length; i++)
            {
                currentType = i;
                ffff.DoFilter(Model, OnePageCount(), OneLineCount());
                int count = 0;
                for (int j = 0; j < ffff.Count; j++)
                {
                    if (ffff[j] != null && ffff[j].IsNew)
                    {
                        count++;
                    }
                }
                if (!isTabClick)
                {
                    SetNewIconState?.Invoke(currentType, count);
                }

                bool haveFavorite = false;
                for (int j = 0; j < ffff.Count; j++)
                {
                    if (IsFavoriteItem(ffff[j]))
                    {
                        haveFavorite = true;
                        break;
                    }
                }
                SetTabState?.Invoke(currentType, haveFavorite);
            }

            currentType = temp;

            base.UpdateInventoryView();
        }

        void ChangeItemNewState()
        {
            // While isTabClick is false, this clears IsNew on every model item that the current
            // tab's filter keeps.
            if (isTabClick) return;

            foreach (var item in Model)
            {
                if (filterInventory.Filter(item))
                {
                    item.IsNew = false;
                }
            }
        }

        void ChangeAllItemNewState()
        {
            Model.Where(item => item.IsNew)
            .ForEach(item => item.IsNew = false);
        }

        public override void OnClose()
        {
            ChangeAllItemNewState();
            base.OnClose();
        }

        protected virtual int MatchNewType(InventoryItem item)
        {
            int index = 0;
            // The category is the item type divided by 100; for example, 305 gives 3. Medicine and
            // Food share tab 2, Poison and Forge share tab 3, and any unlisted category falls back
            // to tab 0.
            switch ((InventoryType)((int)item.Type / 100))
            {
                case InventoryType.Weapon:
                    index = 0;
                    break;
                case InventoryType.Armor:
                    index = 1;
                    break;
                case InventoryType.Medicine:
                case InventoryType.Food:
                    index = 2;
                    break;
                case InventoryType.Poison:
                case InventoryType.Forge:
                    index = 3;
                    break;
                case InventoryType.Book:
                    index = 4;
                    break;
                case InventoryType.Stuff:
                    index = 5;
                    break;
            }
            return index;
        }
    }
}
