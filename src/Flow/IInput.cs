namespace Fenratro.Flow
{
    /// <summary>
    /// A node whose value is set from outside, such as a graph variable.
    /// </summary>
    public interface IInput
    {
        void SetValue(object value);
    }
}
