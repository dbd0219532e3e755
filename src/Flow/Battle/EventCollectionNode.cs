using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Fenratro.Flow.Battle
{
    /// <summary>
    /// The root of a battle behaviour graph: the event nodes that make up one behaviour. The graph
    /// registers each of them (they are its children); running the collection runs them in order.
    /// A collection without children is saved as no graph.
    /// </summary>
    [Description("戰鬥/事件集合")]
    public class EventCollectionNode : OutputNode<bool>, IEnumerable<OutputNode>
    {
        [Argument("事件")]
        public List<OutputNode> child = new List<OutputNode>();

        /// <summary>
        /// Runs every child; the collection itself always succeeds.
        /// </summary>
        public override bool GetValue()
        {
            if (child == null)
            {
                return true;
            }
            foreach (var node in child)
            {
                (node as IOutput)?.GetValue();
            }
            return true;
        }

        public IEnumerator<OutputNode> GetEnumerator()
        {
            return (child ?? new List<OutputNode>()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
