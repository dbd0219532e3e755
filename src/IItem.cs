namespace Fenratro
{
    /// <summary>
    /// A row of a data table, known by its Id.
    /// </summary>
    public interface IItem
    {
        string Id { get; }
    }
}
