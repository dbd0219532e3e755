using FileHelpers;
using Fenratro.UI;

namespace Fenratro.Data
{
    /// <summary>
    /// A help page, listed under its catalogue in the help tree.
    /// </summary>
    [DelimitedRecord("\t")]
    public class HelpItem : Item
    {
        [FieldOrder(5), DisplayName("分類")]
        [FieldConverter(typeof(EnumConverter<HelpCatalogType>))]
        public HelpCatalogType CatalogType;

        [FieldOrder(10), DisplayName("標題")]
        public string Title;

        [FieldOrder(15), DisplayName("內容")]
        public string Content;
    }
}
