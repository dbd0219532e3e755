using Fenratro.Data;
using UnityEngine;
using UnityEngine.UI;

namespace Fenratro.UI
{
    /// <summary>
    /// An equipment slot of a character: the icon and the name of what is worn there.
    /// </summary>
    public class WgEquip : WgButton
    {
        public EquipType equipType;

        [SerializeField]
        private Image icon;

        [SerializeField]
        private Text itemName;

        public InventoryEx Item { get; private set; }

        public void SetEquip(InventoryEx itemEx)
        {
            Item = itemEx;
            var sprite = itemEx?.Item?.Icon;
            if (icon != null)
            {
                icon.overrideSprite = sprite;
                icon.gameObject.SetActive(sprite != null);
            }
            if (itemName != null)
            {
                itemName.text = itemEx?.Item?.Name ?? string.Empty;
                itemName.color = itemEx != null ? itemEx.LevelColor : Color.white;
            }
        }
    }
}
