/*
 * Builds one cell for each of the ten consecutive BattleProperty values starting at ATK. The cells
 * are cloned from a template in Awake, and each value shown is also cached. Selecting a cell shows
 * the shared tip with the cached value of that property. Deselecting any cell hides the tip.
 * UnitChange fills every cell at once, and UpdateTalentValue sets one.
 */
using System.Collections.Generic;
using Fenratro.Battle;
using Fenratro.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI.Battle
{
    /// <summary>
    /// The fighting values of a unit (the ten BattleProperty values from ATK), one cell each with
    /// its name and value; selecting a cell shows its tip.
    /// </summary>
    public class WgTalentValues : UIWidget
    {
        /// <summary> How many values from ATK are shown. </summary>
        public const int ValueCount = 10;

        [SerializeField]
        private WgButton cellTemplate = null;

        [SerializeField]
        private WgTalentValueTip tip = null;

        private readonly EnumArray<BattleProperty, WgButton> cells = new EnumArray<BattleProperty, WgButton>();

        private readonly Dictionary<BattleProperty, float> values = new Dictionary<BattleProperty, float>();

        protected override void Awake()
        {
            base.Awake();
            // Without a template, no cells or listeners are made.
            if (!cellTemplate)
            {
                return;
            }
            var data = Game.Data;
            for (int i = 0; i < ValueCount; i++)
            {
                // This relies on the ten values after ATK being consecutive in the enum: i = 3
                // gives the value three places after ATK.
                var property = (BattleProperty)((int)BattleProperty.ATK + i);
                var cell = Instantiate(cellTemplate, cellTemplate.transform.parent);
                cell.gameObject.SetActive(true);
                cell.name = property.ToString();
                // The label key is "CharacterProperty" followed by the property's number. Without
                // game data, the enum name is used as the title.
                var title = data?.GetString("CharacterProperty" + (int)property) ?? property.ToString();
                var rect = cell.GetComponent<RectTransform>();
                // The listener looks up the value when the cell is selected, not when it is made,
                // so the tip shows the latest update. Before any update, TryGetValue leaves the
                // value at 0.
                cell.SelectEvent.AddListener(() =>
                {
                    values.TryGetValue(property, out var value);
                    if (tip)
                    {
                        tip.ShowTip(rect, title, value.ToString());
                    }
                });
                cell.DeselectEvent.AddListener(HideTip);
                cells[property] = cell;
            }
            cellTemplate.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the unit's values, with what its buffs add.
        /// </summary>
        public void UnitChange(BattleUnit unit)
        {
            if (unit == null)
            {
                return;
            }
            for (int i = 0; i < ValueCount; i++)
            {
                var property = (BattleProperty)((int)BattleProperty.ATK + i);
                // The shown value is the unit's own value plus what its buffs add, so 50 and 5
                // show 55.
                UpdateTalentValue(property, unit[property] + unit.Buffer.GetBattleProperty(property));
            }
        }

        public void UpdateTalentValue(BattleProperty property, float value)
        {
            // The value is cached before the cell check, so the tip's value stays current even if
            // the cell write is skipped.
            values[property] = value;
            var cell = cells[property];
            if (!cell)
            {
                return;
            }
            // Only the first Text found under the cell receives the value.
            var text = cell.GetComponentInChildren<Text>();
            if (text)
            {
                text.text = value.ToString();
            }
        }

        public void HideTip()
        {
            if (tip)
            {
                tip.Hide();
            }
        }
    }
}
