namespace Fenratro.Data
{
    /// <summary>
    /// Whether an event box runs on a click or when the player walks into it.
    /// </summary>
    public enum EventCubeMode
    {
        MouseEventBox,
        TriggerEventBox,
    }
}
