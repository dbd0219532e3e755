namespace Fenratro.Data
{
    /// <summary>
    /// Whom a skill draws hatred to. No file names a member yet.
    /// </summary>
    public enum AggroType
    {
    }
}
