namespace Fenratro.Data
{
    /// <summary>
    /// When a teammate interaction dialog may show.
    /// </summary>
    public enum InteractTriggerTime
    {
        TeammateJoin,
        TeammateLeave,
        Rest,
        AreaFriendlyChanged,
    }

    public enum InteractTriggerType
    {
        None,
    }
}
