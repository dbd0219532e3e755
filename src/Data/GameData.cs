namespace Fenratro.Data
{
    /// <summary>
    /// The state of one game: what a save holds.
    /// </summary>
    public class GameData
    {
    }
}
