namespace Fenratro.Map
{
    /// <summary>
    /// The side of a navigation mesh tile that a link crosses.
    /// </summary>
    public enum Direction
    {
        Up,
        Down,
        Right,
    }
}
