/*
 * Holds a flow graph as one root node plus a table of named variables. Setting Output flattens the
 * node tree into a list and binds each node to this graph. Event registration, node lookup,
 * enumeration and disposal all walk that list, so Output must be set to a non-null node before any
 * of them. Variables are stored as value nodes keyed by a hash of their name and are read back
 * through their IOutput side.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Fenratro.Utility;
using Newtonsoft.Json;

namespace Fenratro.Flow
{
    [JsonObject]
    public class BaseFlowGraph : INodeGraph, IEnumerable<OutputNode>, IEnumerable, IOutput, ICloneable, IDisposable
    {
        [JsonIgnore]
        public Dictionary<int, OutputNode> Variables
        {
            get => _variables;
            set => _variables = value;
        }

        public IOutput Output
        {
            get => _output;
            set
            {
                _output = value;
                // Null clears the root but keeps the list flattened from the previous root.
                if (value == null)
                {
                    return;
                }

                OutputNode outputNode = value as OutputNode;
                // Only a root that enumerates children is flattened; a plain node becomes a
                // one-item list. Each node gets OnAfterDeserialize here, and that call is what
                // sets OutputNode.Graph.
                if (outputNode is IEnumerable)
                {
                    // 遞迴呼叫所有子節點方法
                    nodes = Flatten(outputNode);

                    foreach (OutputNode item in nodes)
                    {
                        item.OnAfterDeserialize(this);
                    }
                }
                else
                {
                    outputNode.OnAfterDeserialize(this);
                    nodes = new List<OutputNode>() { outputNode };
                }
            }
        }

        public Dictionary<string, UnityEngine.Object> ObjectReference { get; private set; }
            = new Dictionary<string, UnityEngine.Object>();

        protected Dictionary<int, OutputNode> _variables;

        protected List<OutputNode> nodes;
        private IOutput _output;

        public BaseFlowGraph()
        {
            _variables = new Dictionary<int, OutputNode>();
        }

        public BaseFlowGraph(OutputNode output) : this()
        {
            Output = output as IOutput;
        }

        /// <summary>
        /// This constructor leaves the node list null until Output is set.
        /// </summary>
        public BaseFlowGraph(Dictionary<int, OutputNode> variables)
            => _variables = variables;

        /// <summary>
        /// Output is assigned first, so the nodes are bound while _variables is still null. The
        /// given dictionary is assigned only after that.
        /// </summary>
        public BaseFlowGraph(OutputNode output, Dictionary<int, OutputNode> variables)
        {
            Output = output as IOutput;
            _variables = variables;
        }

        public object GetValue()
        {
            return Output?.GetValue();
        }

        public T GetValue<T>()
        {
            // A null result gives default(T). Any other value is cast, which throws if it is not a
            // T.
            object value = Output?.GetValue();
            if (value != null)
            {
                return (T)value;
            }
            return default(T);
        }

        public virtual object GetVariable(string name)
        {
            // Only the hash is stored, so two names with the same hash share one slot.
            int hash = GetCharArrayHashCode(name);
            if (_variables.ContainsKey(hash))
            {
                return (_variables[hash] as IOutput).GetValue();
            }
            return null;
        }

        public void RemoveVariable(string name)
        {
            int hash = GetCharArrayHashCode(name);
            if (_variables.ContainsKey(hash))
            {
                _variables.Remove(hash);
            }
        }

        /// <summary>
        /// The key is the type's simple name, so GetVariable&lt;Artemis.Entity&gt;() reads the
        /// variable named "Entity".
        /// </summary>
        public T GetVariable<T>()
            => GetVariable<T>(typeof(T).Name);

        /// <summary>
        /// The cast throws when the stored value is of another type, and also when the variable is
        /// absent and T is a value type.
        /// </summary>
        public T GetVariable<T>(string name)
            => (T)GetVariable(name);

        public void SetVariable(string name, object value)
        {
            int hash = GetCharArrayHashCode(name);
            if (!_variables.ContainsKey(hash))
            {
                // The node is created once, typed by the runtime type of the first value, so value
                // must not be null here. Later calls set the existing node.
                Type variableNodeType = typeof(ValueNode<>).MakeGenericType(value.GetType());
                _variables.Add(hash, Activator.CreateInstance(variableNodeType) as OutputNode);
            }

            (_variables[hash] as IInput).SetValue(value);
        }

        public IInput AddVariableIfNotFound<T>()
            => AddVariableIfNotFound<T>(typeof(T).Name);

        [Sample]
        public IInput AddVariableIfNotFound<T>(string name)
        {
            int hash = GetCharArrayHashCode(name);
            if (!_variables.ContainsKey(hash))
            {
                // Unlike SetVariable, this creates a VariableNode<T> typed by T. An existing entry
                // is returned as IInput, or as null if it is not one.
                VariableNode<T> variableNode = new VariableNode<T>();
                _variables.Add(hash, variableNode);
                return variableNode;
            }
            return _variables[hash] as IInput;
        }

        public T GetNode<T>() where T : OutputNode
        {
            return nodes.Find(n => n is T) as T;
        }

        public List<T> GetNodes<T>() where T : OutputNode
        {
            List<T> list = new List<T>();
            nodes.ForEach((n) =>
            {
                if (n is T item)
                {
                    list.Add(item);
                }
            });
            return list;
        }

        public void RegisterEvent()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] is IEventNode node)
                {
                    node.Register();
                }
            }
        }

        public void UnregisterEvent()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] is IEventNode node)
                {
                    node.Unregister();
                }
            }
        }

        public virtual IEnumerator<OutputNode> GetEnumerator() => nodes.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => nodes.GetEnumerator();

        public object Clone()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Iterative depth-first walk: the root comes first, and children are pushed in order, so
        /// the last child is visited first. There is no visited set, so a node reached by two paths
        /// is listed twice.
        /// </summary>
        private List<OutputNode> Flatten(OutputNode node)
        {
            List<OutputNode> nodes = new List<OutputNode>();
            Stack<OutputNode> stack = new Stack<OutputNode>();
            stack.Push(node);
            while (stack.Count > 0)
            {
                node = stack.Pop();
                nodes.Add(node);
                if (node is IEnumerable enumerable)
                {
                    foreach (var item in enumerable)
                    {
                        node = item as OutputNode;
                        if (node != null)
                        {
                            stack.Push(node);
                        }
                    }
                }
            }
            return nodes;
        }

        public override string ToString()
        {
            try
            {
                // A node's ToString may evaluate the node, so a failure there yields a marker
                // string instead of an exception.
                return Output == null ? "NULL" : Output.ToString();
            }
            catch (Exception)
            {
                return "ERROR !!";
            }
        }

        private static int GetCharArrayHashCode(string s)
        {
            // FNV-1 style hash: start from the offset basis, then for each character multiply by
            // the prime and XOR in the character's hash code, wrapping on overflow.
            int hash = unchecked((int)2166136261);
            for (int i = 0; i < s.Length; i++)
            {
                hash = unchecked((hash * 16777619) ^ s[i].GetHashCode());
            }
            return hash;
        }

        /// <summary>
        /// Disposes each IDisposable node, such as PlayPrefabAnimation, which replays its default
        /// clip.
        /// </summary>
        public void Dispose()
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i] is IDisposable disposable)
                {
                    disposable.Dispose();
                }
            }
        }
    }
}
