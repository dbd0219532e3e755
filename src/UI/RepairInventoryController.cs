/*
 * The list is built from two sources: the pieces the party wears, collected once when the
 * controller is made, and the repairable pieces of the bag model. UpdateInventoryView rebuilds
 * filterInventory from them, drops selections that no longer qualify and then calls IniMoney,
 * which pushes money, cost, cost colour and button state to the view through the four callbacks.
 * Repair is all or nothing: it checks the whole cost against the money held, then takes the money,
 * restores durability, clears the selection and rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using UnityEngine;

namespace Fenratro.UI
{
    /// <summary>
    /// The repair list: the worn-down equipment of the bag and the pieces the party wears (those
    /// first, marked as worn). Clicking a piece selects it or lets it go; repairing the selected
    /// pieces, or all of them, costs money ("fm_repair" of the durability lost and the level, else
    /// a coin a point) and brings them back to full durability.
    /// </summary>
    public class RepairInventoryController : PlayerInventoryController
    {
        private const string RepairFormulaId = "fm_repair";

        /// <summary>
        /// The view sets these callbacks; each is invoked with ?., so any left unset is skipped.
        /// IniMoney is what fires all four.
        /// </summary>
        public Action<int> UpdateTotalCost;

        public Action<int> UpdateHaveMoney;

        public Action<Color> UpdateRepairCostColor;

        public Action<bool> ShowRepairSelectedButton;

        /// <summary>The pieces the party wears.</summary>
        private readonly List<InventoryEx> equipItems = new List<InventoryEx>();

        /// <summary>
        /// A set, so a click can toggle a piece with one Remove or Add; it holds the pieces
        /// themselves, not their positions in the list.
        /// </summary>
        private readonly HashSet<InventoryEx> selected = new HashSet<InventoryEx>();

        public RepairInventoryController(Inventory model, params IView<Inventory>[] view) : base(model, view)
        {
            // CollectEquipItems is private and called only here, so the worn list reflects the
            // party's equipment when the controller is made.
            CollectEquipItems();
        }

        /// <summary>Shows the money held and the cost of the selection.</summary>
        public void IniMoney()
        {
            int cost = Cost(selected);
            UpdateHaveMoney?.Invoke(Money);
            UpdateTotalCost?.Invoke(cost);
            // Red only when the cost is above the money: a cost of 120 with 100 held is red, while
            // 100 with 100 held stays white.
            UpdateRepairCostColor?.Invoke(cost > Money ? Color.red : Color.white);
            ShowRepairSelectedButton?.Invoke(selected.Count > 0);
        }

        /// <summary>Drops the worn pieces from the list.</summary>
        public void RemoveEquipItems()
        {
            equipItems.Clear();
            // Clears the whole selection, bag pieces included, so nothing stays selected once it
            // has left the list.
            selected.Clear();
        }

        public void RepairSeletedItems()
        {
            Repair(selected.ToList());
        }

        public void RepairAllItems()
        {
            // ToList fixes the set once, so the cost check and the repair loop go over the same
            // pieces.
            Repair(Repairables().ToList());
        }

        public override void UpdateInventoryView(string id = "", int lastValue = 0, int value = 0)
        {
            // A piece that has become whole since it was selected is dropped, so Cost never counts
            // it.
            selected.RemoveWhere(itemEx => !IsRepairable(itemEx));
            filterInventory.Clear();
            foreach (var itemEx in Repairables())
            {
                filterInventory.Add(itemEx);
            }
            // Null entries, such as any SupplementNull may add, show as empty cells in UpdateCell
            // and are ignored by ClickCell.
            filterInventory.SupplementNull(OnePageCount(), OneLineCount());
            UpdateView?.Invoke(filterInventory.Count);
            IniMoney();
        }

        /// <summary>
        /// Uses the same rule as Repairables, so the base class's filtering agrees with this list.
        /// </summary>
        protected override bool Filter(InventoryEx itemEx)
        {
            return IsRepairable(itemEx);
        }

        /// <summary>The cell data: icon, name, new, selected, worn, repairable.</summary>
        public override void UpdateCell(UIScrollCellBase cell, int index)
        {
            // An index past the end, or a null entry, gives an empty cell.
            var itemEx = index < filterInventory.Count ? filterInventory[index] : null;
            if (itemEx == null)
            {
                cell.SetCellView(null);
                return;
            }
            cell.SetCellView(new object[]
            {
                GetItemSprite(index),
                itemEx.Item.Name,
                itemEx.IsNew,
                selected.Contains(itemEx),
                equipItems.Contains(itemEx),
                IsRepairable(itemEx)
            });
        }

        public override void ClickCell(int index)
        {
            var itemEx = index < filterInventory.Count ? filterInventory[index] : null;
            if (itemEx == null)
            {
                return;
            }
            // Remove returns false when the piece was not selected, and only then is it added, so
            // each click flips the state.
            if (!selected.Remove(itemEx))
            {
                selected.Add(itemEx);
            }
            UpdateView?.Invoke(filterInventory.Count);
            IniMoney();
        }

        private void Repair(List<InventoryEx> items)
        {
            int cost = Cost(items);
            // An empty list costs 0 but is still refused; either way only the display is refreshed
            // and nothing changes.
            if (items.Count == 0 || cost > Money)
            {
                IniMoney();
                return;
            }
            // The money is taken from the base of the money property, while Money reads its value.
            Game.PlayData.Player.Data[CharacterProperty.Money].Base -= cost;
            foreach (var itemEx in items)
            {
                // At full durability IsRepairable turns false, so the rebuild below drops these
                // pieces from the list.
                itemEx.Durability = itemEx.MaxDurability;
            }
            selected.Clear();
            UpdateInventoryView();
        }

        /// <summary>
        /// Worn pieces come first; a bag piece that is also worn is skipped, so no piece shows
        /// twice.
        /// </summary>
        private IEnumerable<InventoryEx> Repairables()
        {
            foreach (var itemEx in equipItems)
            {
                if (IsRepairable(itemEx))
                {
                    yield return itemEx;
                }
            }
            foreach (var itemEx in Model)
            {
                if (IsRepairable(itemEx) && !equipItems.Contains(itemEx))
                {
                    yield return itemEx;
                }
            }
        }

        private void CollectEquipItems()
        {
            var party = Game.Teammates?.GetAllData<CharacterData>();
            if (party == null)
            {
                return;
            }
            foreach (var data in party)
            {
                foreach (var equip in data.Character.Equip)
                {
                    // Empty slots are skipped, and Contains keeps a piece from being added twice.
                    if (equip.Value != null && !equipItems.Contains(equip.Value))
                    {
                        equipItems.Add(equip.Value);
                    }
                }
            }
        }

        private static bool IsRepairable(InventoryEx itemEx)
        {
            // A null entry gives false through ?., and whole pieces and non-equipment are excluded
            // too.
            return itemEx?.Item is EquipInventoryItem && itemEx.Durability < itemEx.MaxDurability;
        }

        private static int Money
        {
            // 0 when there is no play data or no player, so any cost above 0 is then too much.
            get { return Game.PlayData?.Player?.Data[CharacterProperty.Money].Value ?? 0; }
        }

        private static int Cost(IEnumerable<InventoryEx> items)
        {
            var formula = Game.Data?.Get<FormulaItem>(RepairFormulaId);
            int cost = 0;
            foreach (var itemEx in items)
            {
                // Each piece is priced and rounded up on its own, then summed. With no "fm_repair"
                // formula, a piece at 70 of 100 costs 30 and two such pieces cost 60; with the
                // formula, a result of 12.3 becomes 13.
                int lost = itemEx.MaxDurability - itemEx.Durability;
                cost += formula != null
                    ? Mathf.CeilToInt(formula.Evaluate(("durability", lost), ("level", (int)itemEx.Level)))
                    : lost;
            }
            return cost;
        }
    }
}
