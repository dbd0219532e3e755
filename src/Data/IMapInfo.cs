namespace Fenratro.Data
{
    /// <summary>
    /// What the big map shows of the world besides the tables: the player.
    /// </summary>
    public interface IMapInfo
    {
        IPlayerInfo Player { get; }
    }
}
