/*
 * Describes one alchemy formula as a tab-separated row holding a category enum, an item id and a
 * material dictionary, in FieldOrder order. Each setter skips a value equal to the current one and
 * otherwise raises OnPropertyChanged; ItemId compares ignoring case, and Materials compares by
 * reference.
 */
using FileHelpers;

namespace Fenratro.Data
{
	[DelimitedRecord("\t")]
    public class AlchemyFormulaItem : Item
    {
        /// <summary>
        /// 分類。
        /// </summary>
        [FieldOrder(5), DisplayName("分類")]
        public AlchemyType Type
        {
            get { return type; }
            set
            {
                if (type == value) return;
                type = value;
                OnPropertyChanged(nameof(Type));
            }
        }
        private AlchemyType type;

        /// <summary>
        /// 物品標籤。
        /// </summary>
        [FieldOrder(10), DisplayName("物品名稱")]
        public string ItemId
        {
            get { return itemId; }
            set
            {
                if (string.Equals(itemId, value, System.StringComparison.CurrentCultureIgnoreCase)) return;
                itemId = value;
                OnPropertyChanged(nameof(ItemId));
            }
        }
        private string itemId;

        /// <summary>
        /// 需求材料。
        /// </summary>
        [FieldOrder(15), DisplayName("需求材料"), FieldConverter(typeof(StringDictionaryConverter))]
        public System.Collections.Generic.Dictionary<string, int> Materials
        {
            get { return materials; }
            set
            {
                // A different dictionary instance with the same pairs still counts as a change,
                // and edits made inside the stored dictionary raise no notification.
                if (materials == value) return;
                materials = value;
                OnPropertyChanged(nameof(Materials));
            }
        }
        private System.Collections.Generic.Dictionary<string, int> materials;

       
    }
}
