using System.Collections;
using System.Collections.Generic;
using Fenratro.Data.Converter.NodeParser;
using Fenratro.Utility;
using Newtonsoft.Json.Linq;

namespace Fenratro.Flow
{
    /// <summary>
    /// A graph kept as a list of nodes that run one after another: each entry names the entry
    /// that follows it (Next, -1 or missing for none), and a BranchAction entry goes on to its
    /// true or false index by its condition instead. The JSON form is
    /// {"StartIndex": 0, "List": [{"GUID": "...", "Next": 1, "Node": "node text"}, ...]}, each node
    /// in the text form that FastOutputNodeConvert reads. Every node of the list, and each node
    /// inside one, belongs to the graph.
    /// </summary>
    public abstract class NodeListGraph : BaseFlowGraph
    {
        public class Item
        {
            public string GUID { get; set; }

            public int Next { get; set; } = -1;

            public OutputNode Node { get; set; }
        }

        public List<Item> List { get; } = new List<Item>();

        public int StartIndex { get; set; }

        protected NodeListGraph(JObject json)
        {
            StartIndex = (int?)json["StartIndex"] ?? 0;
            if (json["List"] is JArray items)
            {
                foreach (var token in items)
                {
                    var text = (string)token["Node"];
                    List.Add(new Item
                    {
                        GUID = (string)token["GUID"] ?? string.Empty,
                        Next = (int?)token["Next"] ?? -1,
                        Node = text.IsNullOrEmpty() ? null : FastOutputNodeConvert.Deserialize(text, true)
                    });
                }
            }
            Link();
        }

        internal bool IsNode(int index)
        {
            return index >= 0 && index < List.Count;
        }

        /// <summary>
        /// The index of the entry that follows the entry at index.
        /// </summary>
        internal int NextOf(int index)
        {
            if (List[index].Node is BranchAction branch)
            {
                return branch.conditionNode != null && branch.conditionNode.GetValue() ? branch.trueNodeIndex : branch.falseNodeIndex;
            }
            return List[index].Next;
        }

        /// <summary>
        /// Points the branches at their nodes, makes the start entry the output and gives every
        /// node this graph.
        /// </summary>
        private void Link()
        {
            foreach (var item in List)
            {
                if (item.Node is BranchAction branch)
                {
                    branch.trueNode = IsNode(branch.trueNodeIndex) ? List[branch.trueNodeIndex].Node as ActionNode : null;
                    branch.falseNode = IsNode(branch.falseNodeIndex) ? List[branch.falseNodeIndex].Node as ActionNode : null;
                }
            }

            if (IsNode(StartIndex) && List[StartIndex].Node is IOutput start)
            {
                Output = start;
            }

            var all = new List<OutputNode>();
            var stack = new Stack<OutputNode>();
            foreach (var item in List)
            {
                if (item.Node == null)
                {
                    continue;
                }
                stack.Push(item.Node);
                while (stack.Count > 0)
                {
                    var node = stack.Pop();
                    if (all.Contains(node))
                    {
                        continue;
                    }
                    all.Add(node);
                    if (node is IEnumerable children)
                    {
                        foreach (var child in children)
                        {
                            if (child is OutputNode childNode)
                            {
                                stack.Push(childNode);
                            }
                        }
                    }
                }
            }
            foreach (var node in all)
            {
                node.OnAfterDeserialize(this);
            }
            nodes = all;
        }
    }
}
