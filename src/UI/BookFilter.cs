namespace Fenratro.UI
{
    /// <summary>
    /// A tab of the skill book list; the value is the tab index.
    /// </summary>
    public enum BookFilter
    {
        All,
        Sword,
        Blade,
        Spear,
        Arrow,
        Short,
        Neigong,
        Other,
    }
}
