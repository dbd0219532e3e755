namespace Fenratro.Data
{
    /// <summary>
    /// The grade of an item.
    /// </summary>
    public enum InventoryLevel
    {
        // The value names the "fm_ItemLevel_{n}" drop formula (EndBattle), which has no 4.
        White = 0,
        Green = 1,
        Blue = 2,
        Purple = 3,
        Special = 5,
    }
}
