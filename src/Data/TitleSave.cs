namespace Fenratro.Data
{
    /// <summary>
    /// The header of a save, readable without the whole game data.
    /// </summary>
    public class TitleSave
    {
    }
}
