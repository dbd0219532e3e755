namespace Fenratro.Data
{
    /// <summary>
    /// The area or group an NPC belongs to; friendliness is kept per area.
    /// </summary>
    public enum Area
    {
        // 0 is no place and 1 to 99 are places (named after their AreaItem); 100 and above are groups
        // that are no place (InquireHearsayAction).
        江湖散人 = 100,
        獵物 = 101,
        家畜 = 102,
        野獸 = 103,
    }
}
