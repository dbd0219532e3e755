namespace Fenratro.FSM.Player
{
    /// <summary>
    /// The ground under the player.
    /// </summary>
    public enum GroundType
    {
        Normal,
        Water,
    }
}
