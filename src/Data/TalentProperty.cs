namespace Fenratro.Data
{
    /// <summary>
    /// A value that talents add up (TalentData.Values). No file names a member yet.
    /// </summary>
    public enum TalentProperty
    {
    }
}
