namespace Fenratro.UI
{
    /// <summary>
    /// A help catalogue: below 100 a top-level one, else a child of the one at value / 100. No file
    /// names a member yet.
    /// </summary>
    public enum HelpCatalogType
    {
    }
}
