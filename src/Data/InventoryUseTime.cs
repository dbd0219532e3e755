namespace Fenratro.Data
{
    /// <summary>
    /// When an item can be used.
    /// </summary>
    public enum InventoryUseTime
    {
        // 0 is the default, which WgInventoryTip treats apart from Battle.
        Battle = 1,
    }
}
