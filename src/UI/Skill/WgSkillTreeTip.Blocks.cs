/*
 * ShowTip is the entry point. It remembers the node and its anchor, closes every block, then asks
 * each Show method to open and fill its own block only when the node has something for it. The
 * condition block is skipped in the Clicked state. Blocks are reused from tip to tip, which is why
 * they are all closed before any is filled.
 */
using System.Linq;
using Fenratro.Data;
using Fenratro.Data.Graph;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Skill
{
    /// <summary>
    /// The skill tip's filling: the base block (the skill, its damage type, action point and mana
    /// costs, basic attack), the learning block while the node is not learned (the experience it
    /// needs against what the book holds, its learning conditions, with the warning sprite where
    /// one is not met), the active block (targets and range), the buffer block, the property block
    /// (the bonuses it gives) and the description.
    /// </summary>
    public partial class WgSkillTreeTip
    {
        public void ShowTip(RectTransform targetPos, SkillNodeItem item, eSkillNodeType eType, int currentExp = 0)
        {
            // Set before the null check, so a null node also clears the remembered one before the
            // tip hides.
            skillitem = item;
            if (item == null)
            {
                Hide();
                return;
            }
            // Closing first keeps blocks from an earlier node hidden when this node has no
            // selector, buffers or bonuses.
            CloseAllBlock();
            target = targetPos;

            ShowBase(item);
            // Every state except Clicked shows the experience and conditions.
            if (eType != eSkillNodeType.Clicked)
            {
                ShowCondition(item, currentExp);
            }
            ShowActive(item);
            ShowBuffer(item);
            ShowProperty(item);

            if (Description != null && !string.IsNullOrEmpty(item.Description))
            {
                Description.Text_1 = item.Description;
                Description.gameObject.SetActive(true);
            }

            Show();
            if (GetComponent<HorizontalOrVerticalLayoutGroup>() != null)
            {
                // The coroutine starts only when the tip carries a layout group.
                StartCoroutine(NoTransformShow());
            }
        }

        private void ShowBase(SkillNodeItem item)
        {
            if (BaseBlock == null)
            {
                return;
            }
            BaseBlock.ShowBlock(true);
            BaseBlock.SetBlockTitle(item.Name);
            int hurt = (int)item.HurtType;
            // HurtType is an index into hurtTypeIcons; a value outside the list, such as 2 with
            // two icons, gives no icon.
            Sprite hurtIcon = hurtTypeIcons != null && hurt >= 0 && hurt < hurtTypeIcons.Count ? hurtTypeIcons[hurt] : null;
            BaseBlock.SetCellActive(0, true);
            BaseBlock.SetCellData(0, item.Icon, item.Name, StringTable("Hurt" + hurt));
            BaseBlock.SetCellActive(1, true);
            // Row 1 pairs the damage-type icon with the mana cost.
            BaseBlock.SetCellData(1, hurtIcon, StringTable(SkillTip + "ManaCost"), item.ManaCost.ToString());
            BaseBlock.SetCellActive(2, true);
            // A basic attack of 0 or less leaves the value empty.
            BaseBlock.SetCellData(2, null, StringTable(SkillTip + "Attack"), item.BasicAttack > 0 ? item.BasicAttack.ToString() : string.Empty);
            // The action point label shows only when the cost is above 0.
            BaseBlock.SetApCell(item.ActionPointCost, item.ActionPointCost > 0 ? StringTable(SkillTip + "ApCost") : string.Empty);
        }

        private void ShowCondition(SkillNodeItem item, int currentExp)
        {
            if (ConditionBlock == null)
            {
                return;
            }
            ConditionBlock.ShowBlock(true);
            ConditionBlock.SetBlockTitle(StringTable(SkillTip + "Condition"));
            bool enough = currentExp >= item.NeedExp;
            ConditionBlock.SetCellActive(0, true);
            // At 80/100 the row gets the warning sprite and red text; at 100/100 it gets no sprite
            // and green text.
            ConditionBlock.SetCellData(0, enough ? null : warning, StringTable(SkillTip + "NeedExp"), currentExp + "/" + item.NeedExp);
            ConditionBlock.SetText_2Color(0, enough ? colorGreen : Color.red);

            int row = 1;
            if (item.LearningCondition != null)
            {
                foreach (var condition in item.LearningCondition)
                {
                    // Only rows 1 to 3 hold conditions; continue skips the rest rather than
                    // stopping, so with five conditions the last two are left out. Null conditions
                    // take no row.
                    if (condition == null || row > 3)
                    {
                        continue;
                    }
                    // A property condition is named by its property's key, such as
                    // "CharacterProperty" plus the enum number; any other condition is named by
                    // its type name.
                    string name = condition.Type == ConditionType.Property
                        ? StringTable("CharacterProperty" + (int)condition.Property)
                        : StringTable(condition.Type.ToString());
                    ConditionBlock.SetCellActive(row, true);
                    // What the condition asks: a property's bound, a talent or an item by name.
                    string value = condition.Type == ConditionType.Property ? condition.OperatorString + condition.Value2
                        : condition.TalentItem?.Name ?? condition.InventoryItem?.Name ?? condition.Value1;
                    ConditionBlock.SetCellData(row, condition.IsOK ? null : warning, name, value);
                    ConditionBlock.SetText_2Color(row, condition.IsOK ? colorGreen : Color.red);
                    row++;
                }
            }
            // row is now the first unused row, so a node with no conditions passes 1.
            DisableConditionCells(row);
        }

        private void ShowActive(SkillNodeItem item)
        {
            if (ActiveBlock == null || item.Selector == null)
            {
                return;
            }
            ActiveBlock.ShowBlock(true);
            ActiveBlock.SetBlockTitle(StringTable(SkillTip + "Selector"));
            ActiveBlock.SetCellActive(0, true);
            // The label key is the selector's runtime class name; the value is "Affected" plus the
            // affected type's number.
            ActiveBlock.SetCellData(0, null, StringTable(item.Selector.GetType().Name), StringTable("Affected" + (int)item.AffectedType));
            ActiveBlock.SetCellActive(1, true);
            // "0.#" shows at most one decimal: 3 shows as "3" and 2.5 as "2.5".
            ActiveBlock.SetCellData(1, null, StringTable(SkillTip + "Range"), item.Range.ToString("0.#"));
        }

        private void ShowBuffer(SkillNodeItem item)
        {
            if (BufferBlock == null || !item.HasBuffer())
            {
                return;
            }
            BufferBlock.ShowBlock(true);
            BufferBlock.SetBlockTitle(StringTable(SkillTip + "Buffer"));
            int row = 0;
            foreach (var buffer in item.Buffer)
            {
                // A null buffer takes no row, so the rows stay contiguous.
                if (buffer == null)
                {
                    continue;
                }
                BufferBlock.SetCellActive(row, true);
                BufferBlock.SetCellData(row, buffer.Icon, buffer.Name, buffer.Desc);
                row++;
            }
        }

        /// <summary>
        /// The bonuses the node gives: the table's converter fills every property, the ones the
        /// row does not name with 0, so only the non-zero ones are rows of the block.
        /// </summary>
        private void ShowProperty(SkillNodeItem item)
        {
            // A null table gives null bonuses here and the block stays closed.
            var bonuses = item.PropertyAddValue?.Where(pair => pair.Value != 0).ToList();
            if (PropertyBlock == null || bonuses == null || bonuses.Count == 0)
            {
                return;
            }
            PropertyBlock.ShowBlock(true);
            PropertyBlock.SetBlockTitle(StringTable(SkillTip + "Property"));
            int row = 0;
            foreach (var pair in bonuses)
            {
                PropertyBlock.SetCellActive(row, true);
                // Only positive values get an explicit sign: 5 shows as "+5", while -3 already
                // carries its minus.
                PropertyBlock.SetCellData(row, null, StringTable("CharacterProperty" + (int)pair.Key), (pair.Value > 0 ? "+" : string.Empty) + pair.Value);
                PropertyBlock.SetText_2Color(row, pair.Value > 0 ? colorPurple : Color.red);
                row++;
            }
        }
    }
}
