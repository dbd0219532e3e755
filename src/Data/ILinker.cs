namespace Fenratro.Data
{
    /// <summary>
    /// Sets the member that a [LinkTo] column names.
    /// </summary>
    public interface ILinker
    {
        void Link(object obj, object value);
    }
}
