namespace Fenratro.UI
{
    /// <summary>
    /// Names of string-table entries used by the UI.
    /// </summary>
    public enum UIStringKeys
    {
        RemoveTeammate,
    }
}
