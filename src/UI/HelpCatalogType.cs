namespace Fenratro.UI
{
    /// <summary>
    /// A help catalogue: below 100 a top-level one, else a topic of the one at value / 100; each
    /// names its "HelpCatalogType{value}" string, and the help rows name their topic.
    /// </summary>
    public enum HelpCatalogType
    {
        Basics = 1,
        Moving = 101,
        Menus = 102,
    }
}
