namespace Fenratro.Utility
{
    /// <summary>
    /// A timer whose runs are logged. Only declared by the player state machine (its
    /// findEntityTimer), which never starts one, so it carries no members.
    /// </summary>
    public class LogTimer
    {
    }
}
