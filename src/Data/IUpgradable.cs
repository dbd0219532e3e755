namespace Fenratro.Data
{
    /// <summary>
    /// Something that gains experience and levels.
    /// </summary>
    public interface IUpgradable
    {
        int Level { get; }

        int Exp { get; }

        /// <summary>
        /// Experience needed to reach the next level.
        /// </summary>
        int MaxExp { get; }
    }
}
