using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// The decompose list: the items of the bag that a smelting formula makes from fixed
    /// materials. Clicking an item selects it or lets it go; decomposing the selection costs money
    /// ("fm_decompose" of the level and the material count, else a coin a material), takes one of
    /// each selected item and gives back its formula's materials, shown as the result.
    /// </summary>
    public class DecomposeInventoryController : PlayerInventoryController
    {
        private const string DecomposeFormulaId = "fm_decompose";

        public Action<int> RefreshCells;

        public Action<int> UpdateTotalCost;

        public Action<int> UpdateHaveMoney;

        public Action<Color> UpdateDecomposeCostColor;

        public Action<bool> ShowDecomposeSelectedButton;

        public Action<Dictionary<InventoryEx, int>> ShowDecomposeResult;

        /// <summary>Toggles the highlight of the cell of that index (of that many cells).</summary>
        public Action<int, int> ReverseSelect;

        /// <summary>Names the cells by their index, after they were made again.</summary>
        public Action RenameCells;

        private readonly HashSet<InventoryEx> selected = new HashSet<InventoryEx>();

        public DecomposeInventoryController(Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
        }

        /// <summary>Shows the money held and the cost of the selection.</summary>
        public void IniMoney()
        {
            int cost = selected.Sum(Cost);
            UpdateHaveMoney?.Invoke(Money);
            UpdateTotalCost?.Invoke(cost);
            UpdateDecomposeCostColor?.Invoke(cost > Money ? Color.red : Color.white);
            ShowDecomposeSelectedButton?.Invoke(cost > 0);
        }

        public int GetFilterInventoryCount()
        {
            return filterInventory.Count;
        }

        public override void UpdateInventoryView(string id = "", int lastValue = 0, int value = 0)
        {
            selected.RemoveWhere(itemEx => !Model.Contains(itemEx));
            filterInventory.Clear();
            foreach (var itemEx in Model)
            {
                if (Filter(itemEx))
                {
                    filterInventory.Add(itemEx);
                }
            }
            int items = filterInventory.Count;
            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
            RefreshCells?.Invoke(items);
            RenameCells?.Invoke();
            IniMoney();
        }

        protected override bool Filter(InventoryEx itemEx)
        {
            return Materials(itemEx).Count > 0;
        }

        /// <summary>The cell data: icon, name, new, selected.</summary>
        public override void UpdateCell(UIScrollCellBase cell, int index)
        {
            var itemEx = index < filterInventory.Count ? filterInventory[index] : null;
            if (itemEx == null)
            {
                cell.SetCellView(null);
                return;
            }
            cell.SetCellView(new object[] { GetItemSprite(index), itemEx.Item.Name, itemEx.IsNew, selected.Contains(itemEx) });
        }

        public override void ClickCell(int index)
        {
            var itemEx = index < filterInventory.Count ? filterInventory[index] : null;
            if (itemEx == null)
            {
                return;
            }
            if (!selected.Remove(itemEx))
            {
                selected.Add(itemEx);
            }
            ReverseSelect?.Invoke(index, filterInventory.Count);
            IniMoney();
        }

        public void DecomposeSeletedItems()
        {
            int cost = selected.Sum(Cost);
            if (cost <= 0 || cost > Money)
            {
                IniMoney();
                return;
            }
            Game.PlayData.Player.Data[CharacterProperty.Money].Base -= cost;
            var result = new Dictionary<InventoryEx, int>();
            foreach (var itemEx in selected.ToList())
            {
                var materials = Materials(itemEx);
                Model.Remove(itemEx, 1);
                foreach (var material in materials)
                {
                    var got = result.Keys.FirstOrDefault(k => k.ItemId == material.Id);
                    if (got == null)
                    {
                        got = new InventoryEx { ItemId = material.Id, IsNew = true };
                        result.Add(got, 0);
                    }
                    result[got]++;
                }
            }
            selected.Clear();
            foreach (var pair in result)
            {
                Model.Add(new InventoryEx { ItemId = pair.Key.ItemId, IsNew = true }, pair.Value);
            }
            UpdateInventoryView();
            ShowDecomposeResult?.Invoke(result);
        }

        /// <summary>The materials the formula making the item takes; none when no formula does.</summary>
        private static List<NormalInventoryItem> Materials(InventoryEx itemEx)
        {
            if (itemEx?.Item == null || Game.Data == null)
            {
                return new List<NormalInventoryItem>();
            }
            var formula = Game.Data.Get<SmeltFormulaItem>()?.Values
                .FirstOrDefault(f => f.ItemId == itemEx.ItemId && f.AssignedMaterials != null && f.AssignedMaterials.Count > 0);
            return formula != null ? formula.AssignedMaterials : new List<NormalInventoryItem>();
        }

        private static int Cost(InventoryEx itemEx)
        {
            int count = Materials(itemEx).Count;
            var formula = Game.Data?.Get<FormulaItem>(DecomposeFormulaId);
            return formula != null
                ? Mathf.CeilToInt(formula.Evaluate(("level", (int)itemEx.Level), ("count", count)))
                : count;
        }

        private static int Money
        {
            get { return Game.PlayData?.Player?.Data[CharacterProperty.Money].Value ?? 0; }
        }
    }
}
