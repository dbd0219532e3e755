/*
 * Lists smelting formulas from the data provider and manages the material slots for the selected
 * formula, moving items out of the player inventory and back as slots change. Clicking a formula
 * cell resets the slots to its material count, returning anything still placed, and builds a hint
 * from its assigned materials or its level and type. Slots are filled by hand through SetMaterial
 * or by AutoFill. ReturnAllMaterials empties them back into the inventory, and SmeltFinish
 * consumes them and then adds the result item. OnCellClicked must run first, because the slot
 * methods read currentItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.UI
{
    public class SmeltController
    {
        IDataProvider dataManager;
        Inventory playerInventory;
        SmeltFormulaItem currentItem;
        public Action ResetScroll;
        public Action<int> OnUpdateView;
        public Action<int, Sprite> SetMaterialIcon;
        public Action<int, bool> ShowMaterialCell;
        public Action<bool> ShowMaterialPage;
        public Action<int, SmeltFormulaItem> OpenInventory;
        public Action<object[]> ShowMaterialTip;
        public Action<string, string> SetMaterialHint;

        /// <summary>
        /// Holds formulas in the order the provider's dictionary enumerates them; cell indexes
        /// refer into this list.
        /// </summary>
        List<SmeltFormulaItem> smeltList = new List<SmeltFormulaItem>();
        /// <summary>
        /// Stays -1 until a cell is clicked. OnCellClicked sets it before its bounds check, so an
        /// out-of-range click still moves the highlight.
        /// </summary>
        int currentCellIndex = -1;
        /// <summary>
        /// Maps each slot index to the item placed there, with null meaning empty. After a formula
        /// is clicked, there is a key for each slot from 0 to MaterialCount - 1.
        /// </summary>
        Dictionary<int, InventoryEx> materialDic = new Dictionary<int, InventoryEx>();

        public SmeltController(IDataProvider data, Inventory inventory)
        {
            dataManager = data;
            playerInventory = inventory;
            LoadSmeltFormulas();
        }

        void LoadSmeltFormulas()
        {
            // Cleared first, so the list stays empty when the provider has no formula data.
            smeltList.Clear();
            var dict = dataManager.Get<SmeltFormulaItem>();
            if (dict.HasData())
            {
                foreach (var kv in dict)
                {
                    smeltList.Add(kv.Value);
                }
            }
        }

        /// <summary>
        /// Before clearing, each occupied slot's item is added back to
        /// Game.PlayData.PlayerInventory one unit at a time, so switching formulas does not lose
        /// placed materials. Then maxCount empty slots are created and shown, and view cells from
        /// maxCount up to 9 are hidden. For example, maxCount 4 shows cells 0 to 3 and hides 4 to
        /// 9.
        /// </summary>
        void InitMaterialDictionary(int maxCount)
        {
            if (materialDic.HasData())
            {
                foreach (var kv in materialDic)
                {
                    if (kv.Value != null)
                    {
                        Game.PlayData.PlayerInventory.Add(kv.Value, 1);
                    }
                }
            }
            materialDic.Clear();
            for (int i = 0; i < maxCount; i++)
            {
                materialDic.Add(i, null);
                SetMaterialIcon?.Invoke(i, null);
                ShowMaterialCell?.Invoke(i, true);
            }
            for (int i = maxCount; i < 10; i++)
            {
                ShowMaterialCell?.Invoke(i, false);
            }
        }

        public void UpdateView()
        {
            OnUpdateView?.Invoke(smeltList.Count);
            ResetScroll?.Invoke();
        }

        public void UpdateCell(UIScrollCellBase cell, int idx)
        {
            // Out-of-range indexes leave the cell untouched, and so do null formulas.
            if (smeltList.Count <= idx)
            {
                return;
            }
            var item = smeltList[idx];
            string key = string.Empty;
            Sprite icon = null;
            string itemName = string.Empty;
            if (item != null)
            {
                key = item.Id;
                icon = GetItemIcon(item.ItemId);
                itemName = GetItemName(item.ItemId);
                // The cell gets the formula id with the icon and name of the result item, then
                // whether it is the selected cell.
                object[] args = new object[] { key, icon, itemName };
                cell.SetCellView(args);
                cell.SetCellView(idx == currentCellIndex);
            }
        }

        public void OnCellClicked(int idx)
        {
            currentCellIndex = idx;
            if (smeltList.Count <= idx)
            {
                return;
            }
            var smeltItem = smeltList[idx];
            if (smeltItem == null)
            {
                return;
            }
            currentItem = smeltItem;
            InitMaterialDictionary(currentItem.MaterialCount);
            ShowMaterialPage?.Invoke(true);
            // The title is a localized string with a full-width colon appended.
            string hintTitle = dataManager.GetString("UIAlchemyMaterialTitle") + "：";
            string hintDetail = string.Empty;
            if (smeltItem.AssignedMaterials.HasData())
            {
                //指定材料
                foreach (var material in smeltItem.AssignedMaterials)
                {
                    // Each name is followed by a separator, and the last separator is cut off
                    // afterwards. For example, names A and B give A、B.
                    hintDetail += material.Name + "、";
                }
                hintDetail = hintDetail.Substring(0, hintDetail.Length - 1);
            }
            else
            {
                //等級類型
                hintDetail = string.Format(dataManager.GetString("UISmeltMaterialHintText"),
                    dataManager.GetString("InventoryLevel" + (int)smeltItem.MaterialLevel),
                    dataManager.GetString("InventoryType" + (int)smeltItem.Type),
                    smeltItem.MaterialCount);
            }
            SetMaterialHint?.Invoke(hintTitle, hintDetail);
        }

        Sprite GetItemIcon(string itemId)
        {
            return GetItem(itemId)?.Icon;
        }

        string GetItemName(string itemId)
        {
            return GetItem(itemId)?.Name;
        }

        InventoryItem GetItem(string id)
        {
            // Null or empty ids give null, so a formula with no result item id shows no icon or
            // name.
            if (id.IsNullOrEmpty())
            {
                return null;
            }
            return dataManager.Get<InventoryItem>(id);
        }

        public void SetMaterial(int idx, InventoryEx itemEx, bool needReturn = true)
        {
            // Indexes that are not slots of the current formula are ignored.
            if (!materialDic.ContainsKey(idx))
            {
                return;
            }
            // With needReturn set, the item already in the slot goes back to playerInventory one
            // unit at a time before it is replaced.
            if (needReturn && materialDic[idx] != null)
            {
                playerInventory.Add(materialDic[idx], 1);
            }
            materialDic[idx] = itemEx;
            if (itemEx != null)
            {
                // Placing an item takes one unit out of the inventory; passing null just empties
                // the slot.
                playerInventory.Remove(itemEx, 1);
                SetMaterialIcon?.Invoke(idx, itemEx?.Item?.Icon);
            }
            else
            {
                SetMaterialIcon?.Invoke(idx, null);
            }
        }

        /// <summary>
        /// Fills empty slots from playerInventory until MaterialCount slots are passed.
        /// currentCount carries across materials, so each material continues from the slot where
        /// the previous one stopped.
        /// </summary>
        public void AutoFill()
        {
            int needCount = currentItem.MaterialCount;
            int currentCount = 0;
            if (currentItem.AssignedMaterials.HasData()) //指定材料自動放入
            {
                foreach (var normalItem in currentItem.AssignedMaterials)
                {
                    var items = playerInventory.FindAll(
                    i => (i != null && i.ItemId == normalItem.Id) ? true : false);
                    if (items.HasData())
                    {
                        // The count across every matching entry caps how many slots this material
                        // may fill.
                        int playerItemCount = playerInventory.CheckCount(items);
                        if (playerItemCount > 0)
                        {
                            // Only the first matching entry is placed, with that combined count as
                            // its limit.
                            FillWithItem(ref currentCount, needCount, items.First(), playerItemCount);
                            if (currentCount >= needCount)
                            {
                                return;
                            }
                        }

                    }
                }
            }
            else //等級自動放入
            {
                var type = currentItem.Type;
                var level = currentItem.MaterialLevel;
                // Every entry whose item type and level match the formula is a candidate, tried in
                // the order FindAll returns them.
                var items = playerInventory.FindAll(
                    i => (i != null && i.Item.Type == type && i.Level == level) ? true : false);
                if (!items.HasData())
                {
                    return;
                }
                foreach (var inventoryItem in items)
                {
                    // Counts only this one entry, so each candidate fills at most as many slots as
                    // it holds.
                    int playerItemCount = playerInventory.CheckCount(new List<InventoryEx>{ inventoryItem });
                    if (playerItemCount > 0)
                    {
                        FillWithItem(ref currentCount, needCount, inventoryItem, playerItemCount);
                        if (currentCount >= needCount)
                        {
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 自动放入一个物品
        /// </summary>
        /// <param name="current">目前已填入数量</param>
        /// <param name="max">最多可填入数量</param>
        /// <param name="itemEx">准备填入的材料</param>
        /// <param name="itemCount">玩家拥有此材料的数量</param>
        void FillWithItem(ref int current, int max, InventoryEx itemEx, int itemCount)
        {
            // Walks slots from current, skipping occupied ones and placing itemEx in empty ones,
            // until itemCount units are used or MaterialCount slots are passed. For example, with
            // current 0, slot 0 occupied, itemCount 2 and MaterialCount 4, the loop skips slot 0,
            // fills slots 1 and 2, and leaves current at 3.
            while (current < currentItem.MaterialCount)
            {
                if (materialDic[current] != null)
                {
                    current++;
                }
                else
                {
                    SetMaterial(current, itemEx, true);
                    itemCount--;
                    current++;
                }
                if (itemCount <= 0)
                {
                    break;
                }
            }
        }

        public void ReturnAllMaterials()
        {
            // Each slot is emptied with return, so every placed item goes back to playerInventory.
            for (int i = 0; i < currentItem.MaterialCount; i++)
            {
                SetMaterial(i, null, true);
            }
        }

        public void SmeltFinish()
        {
            // Slots are emptied without return, so the units taken out when they were placed are
            // spent. Then an InventoryAction that adds one unit of the result item is built and
            // GetValue is called on it.
            for (int i = 0; i < currentItem.MaterialCount; i++)
            {
                SetMaterial(i, null, false);
            }
            InventoryAction inventoryAction = new InventoryAction
            {
                inventoryId = currentItem.ItemId,
                count = 1,
                state = SetFlagAction.Method.Add
            };
            inventoryAction.GetValue();
        }
        public void OnMaterialClick(int idx)
        {
            OpenInventory?.Invoke(idx, currentItem);
        }

        public void OnMaterialCancel(int idx)
        {
            // Uses the default needReturn, so the cancelled item goes back to the inventory.
            SetMaterial(idx, null);
        }

        public void OnMaterialSelect(int idx, RectTransform transform)
        {
            if (!materialDic.ContainsKey(idx))
            {
                return;
            }
            var itemEx = materialDic[idx];
            // The tip args are the slot's RectTransform and its item, which is null for an empty
            // slot.
            object[] args = new object[] { transform, itemEx };
            ShowMaterialTip?.Invoke(args);
        }

        /// <summary>
        /// True only when every slot holds an item. Before any formula is clicked the dictionary is
        /// empty, so this returns true.
        /// </summary>
        public bool CheckMaterials()
        {
            bool hasEmptyMaterial = false;
            foreach (var kv in materialDic)
            {
                if (kv.Value == null)
                {
                    hasEmptyMaterial = true;
                    break;
                }
            }
            return !hasEmptyMaterial;
        }
    }
}
