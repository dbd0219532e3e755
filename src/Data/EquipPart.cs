/*
 * Describes one equipment slot: its part type, grid count and allowed material types, with
 * Materials starting as an empty list.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Fenratro.Data
{
    public class EquipPart
    {
        [DisplayName("裝備部位")]
        public EquipPartType PartType { get; set; }

        [DisplayName("格子數量")]
        public int GridCount { get; set; }

        [DisplayName("材料類型")]
        public List<InventoryType> Materials { get; set; } = new List<InventoryType>();
    }
}
