/*
 * Fills two name texts and a list of property changes, then moves the widget beside the target and
 * shows it. Difference collects each item's non-zero properties into a dictionary and merges the
 * keys of both in first-seen order. It then writes one line per property whose value changes, with
 * a sign and a localized name.
 */
using System.Collections.Generic;
using System.Text;
using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// Compares the item worn in a slot with the one about to replace it: both names, and for each
    /// property either has, the change the new item brings.
    /// </summary>
    public class WgCompare : UIWidget
    {
        [SerializeField]
        private Text currentName;

        [SerializeField]
        private Text newName;

        [SerializeField]
        private Text difference;

        public void ShowCompare(RectTransform target, InventoryEx current, InventoryEx candidate)
        {
            if (currentName != null)
            {
                currentName.text = current?.Item?.Name ?? string.Empty;
            }
            if (newName != null)
            {
                newName.text = candidate?.Item?.Name ?? string.Empty;
            }
            if (difference != null)
            {
                difference.text = Difference(current, candidate);
            }
            if (target != null)
            {
                // Shifts the widget to the right of the target by the target rect's xMax.
                transform.position = target.position + new Vector3(target.rect.xMax, 0f, 0f);
            }
            Show();
        }

        private static string Difference(InventoryEx current, InventoryEx candidate)
        {
            var before = Properties(current);
            var after = Properties(candidate);
            // Keys of the worn item come first, followed by keys only the candidate has, so each
            // property appears once.
            var keys = new List<CharacterProperty>(before.Keys);
            foreach (var key in after.Keys)
            {
                if (!keys.Contains(key))
                {
                    keys.Add(key);
                }
            }
            var text = new StringBuilder();
            foreach (var key in keys)
            {
                // A property missing on one side reads as 0, since TryGetValue leaves the default:
                // a worn item with Attack 10 and a candidate without Attack gives a change of -10.
                before.TryGetValue(key, out int oldValue);
                after.TryGetValue(key, out int newValue);
                int change = newValue - oldValue;
                // Unchanged properties are left out, so two items with equal properties give an
                // empty text.
                if (change == 0)
                {
                    continue;
                }
                if (text.Length > 0)
                {
                    text.Append('\n');
                }
                // The name is looked up in the string table by the enum's number; without
                // Game.Data, the enum's own name is used.
                string name = Game.Data != null ? Game.Data.GetString("CharacterProperty" + (int)key) : key.ToString();
                // A plus is written only for gains, since a negative number prints its own minus:
                // 5 reads "+5" and -3 reads "-3".
                text.Append(name).Append(' ').Append(change > 0 ? "+" : string.Empty).Append(change);
            }
            return text.ToString();
        }

        private static Dictionary<CharacterProperty, int> Properties(InventoryEx itemEx)
        {
            var values = new Dictionary<CharacterProperty, int>();
            // A null item, or one that is not an EquipInventoryItem, counts as having no
            // properties.
            var properties = (itemEx?.Item as EquipInventoryItem)?.Property;
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    // Zero values are dropped, so they add no keys and produce no lines.
                    if (property.Value != 0)
                    {
                        values[property.Key] = property.Value;
                    }
                }
            }
            return values;
        }
    }
}
