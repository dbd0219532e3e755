/*
 * Fills the property tip with one cell per positive value in a property-to-value dictionary, then
 * calls DisableCell.
 */
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.Resource;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    public class WgCharacterBuffer:WgPropertyTip
    {
        [SerializeField]
        private List<Sprite> icons;

        public override void UpdtaeView(params object[] data)
        {
            base.UpdtaeView(data);
            // data[0] must be this dictionary.
            Dictionary<CharacterProperty, int> intDictionary = data[0] as Dictionary<CharacterProperty, int>;
            int count = 0;
            int i = 0;
            foreach (var property in intDictionary)
            {
                if (property.Value > 0)
                {
                    // The icon is chosen by the entry's position in the dictionary, skipped
                    // entries included, so icons must follow the same order.
                    var cellIcon = icons[i];
                    // Key 3, for example, gives "CharacterProperty3".
                    var cellName = StringTable("CharacterProperty" + (int)property.Key);
                    var cellValue = property.Value.ToString();
                    SetCell(cellIcon, cellName, cellValue);
                    count++;
                }
                i++;
            }
            DisableCell();
        }
    }
}
