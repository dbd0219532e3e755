namespace Fenratro.Flow
{
    /// <summary>
    /// A graph variable of type T.
    /// </summary>
    public class VariableNode<T> : ValueNode<T>
    {
        public VariableNode()
        {
        }

        public VariableNode(T value)
        {
            this.value = value;
        }
    }
}
