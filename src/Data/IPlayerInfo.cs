namespace Fenratro.Data
{
    /// <summary>
    /// The player as a point of the map (Id, Name and Position of IMapInfoBase); PlayerStateMachine
    /// is one.
    /// </summary>
    public interface IPlayerInfo : IMapInfoBase
    {
    }
}
