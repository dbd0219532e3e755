namespace Fenratro.Data
{
    /// <summary>
    /// No file names a member yet.
    /// </summary>
    public enum AreaType
    {
    }
}
