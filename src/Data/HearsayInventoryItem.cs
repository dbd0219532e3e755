using FileHelpers;

namespace Fenratro.Data
{
    /// <summary>
    /// An item a rumour can be about.
    /// </summary>
    [DelimitedRecord("\t")]
    public class HearsayInventoryItem : Item
    {
        [FieldOrder(5), DisplayName("物品")]
        [LinkTo(nameof(InventoryItem))]
        public string InventoryId;

        [FieldHidden]
        public InventoryItem InventoryItem;
    }
}
