using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Fenratro.Flow
{
    /// <summary>
    /// Joins conditions: And holds when every input holds (also when there is none), Or when at
    /// least one does. Inputs are checked in order and the check stops once the answer is known.
    /// </summary>
    [Description("條件/邏輯 (And / Or)")]
    public class LogicalNode : ConditionNode, IEnumerable<OutputNode<bool>>
    {
        public enum LogicalType
        {
            [DisplayName("且 (全部成立)")]
            And,
            [DisplayName("或 (任一成立)")]
            Or
        }

        [InputField("邏輯 (And = 全部成立, Or = 任一成立)", true)]
        public LogicalType type;

        [Argument("條件")]
        public List<OutputNode<bool>> inputListNode = new List<OutputNode<bool>>();

        public override bool GetValue()
        {
            if (inputListNode == null)
            {
                return type == LogicalType.And;
            }
            return type == LogicalType.And
                ? inputListNode.All(node => node != null && node.GetValue())
                : inputListNode.Any(node => node != null && node.GetValue());
        }

        public void Add(OutputNode<bool> item)
        {
            inputListNode.Add(item);
        }

        public void Remove(OutputNode<bool> item)
        {
            inputListNode.Remove(item);
        }

        /// <summary>
        /// The inputs, so that a graph reaches them.
        /// </summary>
        public IEnumerator<OutputNode<bool>> GetEnumerator()
        {
            return inputListNode.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return string.Join(type == LogicalType.And ? " 且 " : " 或 ", inputListNode.Select(node => node?.ToString() ?? "NULL"));
        }
    }
}
