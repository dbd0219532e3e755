/*
 * Base for flow nodes with a bool output; ToString prints the runtime type name.
 */
namespace Fenratro.Flow
{
    public abstract class ConditionNode : OutputNode<bool>
    {
        public override string ToString()
        {
            return GetType().Name;
        }
    }
}
