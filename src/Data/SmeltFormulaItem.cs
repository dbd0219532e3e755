/*
 * Describes a smelting recipe row read from a tab-delimited table: the target item id, the
 * category, tier and count of materials it needs, and an optional id of specific materials.
 * Setters raise PropertyChanged only when the value actually changes.
 */
using FileHelpers;
using Fenratro.Flow;
using Fenratro.Resource;
using System.Collections.Generic;

namespace Fenratro.Data
{
    /// <summary>
    /// DelimitedRecord makes FileHelpers split each row on tabs, and FieldOrder sets which column
    /// feeds each member.
    /// </summary>
    [DelimitedRecord("\t")]
    public class SmeltFormulaItem : Item
    {
        private string itemIdField;
        private InventoryType typeField;
        private InventoryLevel materialLevelField;
        private int materialCountField;

        [DisplayName("物品ID")]
        [FileHelpers.FieldOrder(5)]
        public string ItemId
        {
            get { return itemIdField; }
            set
            {
                if (string.Equals(itemIdField, value))
                {
                    return;
                }
                itemIdField = value;
                OnPropertyChanged(nameof(ItemId));
            }
        }

        [DisplayName("材料分類")]
        [FileHelpers.FieldOrder(10)]
        public InventoryType Type
        {
            get { return typeField; }
            set
            {
                if (typeField == value)
                {
                    return;
                }
                typeField = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        [DisplayName("材料階級")]
        [FileHelpers.FieldOrder(15)]
        public InventoryLevel MaterialLevel
        {
            get { return materialLevelField; }
            set
            {
                if (materialLevelField == value)
                {
                    return;
                }
                materialLevelField = value;
                OnPropertyChanged(nameof(MaterialLevel));
            }
        }

        [DisplayName("需求材料數量")]
        [FileHelpers.FieldOrder(20)]
        public int MaterialCount
        {
            get { return materialCountField; }
            set
            {
                if (materialCountField == value)
                {
                    return;
                }
                materialCountField = value;
                OnPropertyChanged(nameof(MaterialCount));
            }
        }
        /// <summary>
        /// The LinkTo attribute names AssignedMaterials as the member this id refers to; its
        /// FieldOrder of 30 places it after MaterialCount at 20.
        /// </summary>
        [DisplayName("限定的材料")]
        [FileHelpers.FieldOrder(30)]
        [LinkTo(nameof(AssignedMaterials))]
        public string AssignedMaterialsId;

        /// <summary>
        /// FieldHidden keeps this list out of the table columns, so the row parser does not fill
        /// it.
        /// </summary>
        [FileHelpers.FieldHidden]
        [Filter]
        public List<NormalInventoryItem> AssignedMaterials;
    }
}
