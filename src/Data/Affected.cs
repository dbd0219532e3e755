namespace Fenratro.Data
{
    /// <summary>
    /// Whom a skill acts on.
    /// </summary>
    public enum Affected
    {
        Myself,
        Enemy,
    }
}
