namespace Fenratro.Data
{
    /// <summary>
    /// A row that can go back to the state it was read with.
    /// </summary>
    public interface IResettable
    {
        void Reset();
    }
}
