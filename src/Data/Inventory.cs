using System;
using System.Collections.Generic;
using System.ComponentModel;
using Fenratro.Data.Converter;
using Fenratro.Utility;
using MessagePack;

namespace Fenratro.Data
{
    /// <summary>
    /// A bag. Items of one id share an entry whose Count grows and shrinks; equipment is kept
    /// piece by piece, since each piece has its own wear. ItemAdded and ItemRemoved report entries
    /// with their Count at that moment: when a stack changes size it is reported removed at its
    /// old Count and added at its new one, so a listener that sums the counts of the events
    /// follows the bag exactly. ItemCountChanged gives the item id with the total held before and
    /// after. PropertyChanged ("Item[]") follows every change of the entries.
    /// </summary>
    [MessagePackFormatter(typeof(InventoryFormatter))]
    public class Inventory : EventBasedList<InventoryEx>, INotifyPropertyChanged
    {
        public event Action<string, int, int> ItemCountChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public Inventory()
        {
            ItemAdded += OnItemsChanged;
            ItemRemoved += OnItemsChanged;
        }

        /// <summary>
        /// A bag holding a template's items: item id to count.
        /// </summary>
        public Inventory(Dictionary<string, int> template) : this()
        {
            if (template == null)
            {
                return;
            }
            foreach (var pair in template)
            {
                Add(new InventoryEx { ItemId = pair.Key }, pair.Value);
            }
        }

        /// <summary>
        /// Adds count of the item: onto the entry of the same id, or as a new entry (itemEx
        /// itself when it is not in the bag yet). Equipment is added as count pieces of one each.
        /// </summary>
        public void Add(InventoryEx itemEx, int count)
        {
            if (itemEx == null || count <= 0)
            {
                return;
            }
            var id = itemEx.ItemId;
            var last = GetCount(id);
            if (itemEx.Item is EquipInventoryItem)
            {
                for (int i = 0; i < count; i++)
                {
                    var piece = i == 0 && !Contains(itemEx) ? itemEx : itemEx.Clone(true);
                    piece.Count = 1;
                    base.Add(piece);
                }
            }
            else
            {
                var index = FindIndex(x => x != null && x.ItemId == id);
                if (index < 0)
                {
                    itemEx.Count = count;
                    base.Add(itemEx);
                }
                else
                {
                    var stack = this[index];
                    RemoveAt(index);
                    stack.Count += count;
                    Insert(index, stack);
                }
            }
            ItemCountChanged?.Invoke(id, last, GetCount(id));
        }

        /// <summary>
        /// Takes count of the item out of the bag, from itemEx's own entry first and then from the
        /// other entries of its id; an entry that reaches 0 leaves the bag. Returns false when the
        /// bag held fewer (it then takes what there was).
        /// </summary>
        public bool Remove(InventoryEx itemEx, int count)
        {
            if (itemEx == null || count <= 0)
            {
                return false;
            }
            var id = itemEx.ItemId;
            var last = GetCount(id);
            var remaining = count;
            var index = IndexOf(itemEx);
            while (remaining > 0)
            {
                if (index < 0)
                {
                    index = FindIndex(x => x != null && x.ItemId == id);
                    if (index < 0)
                    {
                        break;
                    }
                }
                var entry = this[index];
                RemoveAt(index);
                if (entry.Count > remaining)
                {
                    entry.Count -= remaining;
                    remaining = 0;
                    Insert(index, entry);
                }
                else
                {
                    remaining -= entry.Count;
                }
                index = -1;
            }
            ItemCountChanged?.Invoke(id, last, GetCount(id));
            return remaining == 0;
        }

        /// <summary>
        /// The total Count of the given entries, e.g. of FindAll(x =&gt; x.ItemId == id).
        /// </summary>
        public int CheckCount(IEnumerable<InventoryEx> items)
        {
            var count = 0;
            if (items == null)
            {
                return count;
            }
            foreach (var item in items)
            {
                if (item != null)
                {
                    count += item.Count;
                }
            }
            return count;
        }

        private void OnItemsChanged(object sender, ItemChangeEventArgs e)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Item[]"));
        }

        private int GetCount(string id)
        {
            return CheckCount(FindAll(x => x != null && x.ItemId == id));
        }
    }
}
