namespace Fenratro.Flow
{
    /// <summary>
    /// A node holding a value of T, set through IInput.
    /// </summary>
    public class ValueNode<T> : OutputNode<T>, IInput
    {
        public T value;

        public override T GetValue()
        {
            return value;
        }

        public void SetValue(object value)
        {
            this.value = (T)value;
        }
    }
}
