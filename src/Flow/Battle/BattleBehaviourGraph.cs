using System.Collections.Generic;

namespace Fenratro.Flow.Battle
{
    /// <summary>
    /// A flow graph run in battle (its root is usually an EventCollectionNode). A variable it does
    /// not hold itself is looked up among the variables shared by every battle graph while a
    /// battle lasts; the battle clears them when it ends.
    /// </summary>
    public class BattleBehaviourGraph : BaseFlowGraph
    {
        /// <summary>
        /// Variables shared by all battle graphs, by name; null outside a battle.
        /// </summary>
        public static Dictionary<string, object> SharedVariables { get; set; }

        public override object GetVariable(string name)
        {
            var value = base.GetVariable(name);
            if (value == null && SharedVariables != null && name != null)
            {
                SharedVariables.TryGetValue(name, out value);
            }
            return value;
        }
    }
}
