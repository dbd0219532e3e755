/*
 * A skill tooltip whose child cells are addressed in Tip enum order. Awake collects the WgTipCell
 * children, labels each cell from ApCost onward with "SkillTip" plus the enum name, and hides the
 * tip. ShowTip fills the right-hand texts from a SkillNodeItem.
 */
using Fenratro.Data;
using System.Linq;
using UnityEngine;

namespace Fenratro.UI.Battle
{
    public class WgSkillShortcutTip : WgTip
    {
        /// <summary>
        /// Each member's value is an index into cells, so the child order must match this order.
        /// </summary>
        private enum Tip
        {
            Name,
            ApCost,
            ManaCost,
            Selector,
            Attack,
            Buffer,
        }

        protected override void Awake()
        {
            base.Awake();
            cells = GetComponentsInChildren<WgTipCell>().ToList();
            // Starts at ApCost so the Name row is left for ShowTip. Extra children beyond the enum
            // get numeric names, such as "SkillTip6".
            for (int i = (int)Tip.ApCost; i < cells.Count; i++)
            {
                Tip idx = (Tip)i;
                cells[i].Text_1 = StringTable("SkillTip" + idx.ToString());
                cells[i].Image = null;
            }
            Hide();
        }

        public void ShowTip(RectTransform pos, Fenratro.Data.SkillNodeItem item)
        {
            if (item == null) return;
            target = pos;
            Show();
            // The Name row is filled only when the item has a Parent; otherwise it keeps its
            // previous contents.
            if (item.Parent != null)
            {
                Sprite icon = item.Icon;
                string hurt = StringTable("Hurt" + (int)item.HurtType);
                cells[(int)Tip.Name].Image = icon;
                cells[(int)Tip.Name].Text_1 = item.Name;
                cells[(int)Tip.Name].Text_2 = hurt;
            }
            SetCell(Tip.ApCost, item.ActionPointCost.ToString());
            SetCell(Tip.ManaCost, item.ManaCost.ToString());
            SetCell(Tip.Attack, item.BasicAttack.ToString());
            //* Selector component
            string selector = string.Empty;
            if (item.Selector != null)
            {
                // Joins the table string for the selector's runtime type name with the one for the
                // affected type.
                selector += StringTable(item.Selector.GetType().Name);
                selector += StringTable("Affected" + (int)item.AffectedType);
            }
            SetCell(Tip.Selector, selector);
            //* Buffer component
            string bufferString = string.Empty;
            if (item.Buffer != null && item.Buffer.Count > 0)
            {
                foreach (BufferItem b in item.Buffer)
                {
                    // Each name is followed by a comma, including the last one, for example
                    // "A,B,".
                    bufferString += b.Name + ",";
                }
            }
            SetCell(Tip.Buffer, bufferString);
        }

        private void SetCell(Tip idx, string value)
        {
            cells[(int)idx].Text_2 = value;
        }
    }
}
