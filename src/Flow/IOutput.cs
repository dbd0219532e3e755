namespace Fenratro.Flow
{
    /// <summary>
    /// A node that gives a value.
    /// </summary>
    public interface IOutput
    {
        object GetValue();
    }
}
