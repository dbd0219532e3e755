namespace Fenratro.Data
{
    /// <summary>
    /// What clicking a target does. The value, as two digits, names the "Interactive" string and the
    /// pointer sprite (UITargetEntity).
    /// </summary>
    public enum MouseClickType
    {
        None,
        NpcTalk,
        Steal,
        Catch,
        Poaching,
        Capture,
        Livestock,
        Collect,
        Dig,
        Climb,
        Over,
        Sitdown,
        Touch,
    }
}
