namespace Fenratro.Data
{
    /// <summary>
    /// The map's view of the running game: the player is the player state machine.
    /// </summary>
    public class MapInfo : IMapInfo
    {
        public IPlayerInfo Player
        {
            get { return Game.PlayerFSM; }
        }
    }
}
