using System.Collections;
using System.Collections.Generic;

namespace Fenratro.Flow
{
    /// <summary>
    /// Walks a NodeListGraph from an entry: each MoveNext goes to the entry that follows (a branch
    /// decides when it is left), and Current is null once the walk is over. It is its own
    /// enumerable, so a scheduler can run it directly.
    /// </summary>
    public abstract class NodeListEnumerator : IEnumerator<OutputNode>, IEnumerable<OutputNode>
    {
        private readonly NodeListGraph graph;
        private int index = -1;
        private bool started;

        public int StartIndex { get; }

        public OutputNode Current { get; private set; }

        object IEnumerator.Current => Current;

        protected NodeListEnumerator(NodeListGraph graph, int startIndex)
        {
            this.graph = graph;
            StartIndex = startIndex;
        }

        public bool MoveNext()
        {
            if (graph == null)
            {
                return false;
            }
            index = !started ? StartIndex : graph.IsNode(index) ? graph.NextOf(index) : -1;
            started = true;
            if (!graph.IsNode(index))
            {
                index = -1;
                Current = null;
                return false;
            }
            Current = graph.List[index].Node;
            OnEnter(index, graph.List[index]);
            return true;
        }

        /// <summary>
        /// Called on arriving at an entry, before it runs.
        /// </summary>
        protected abstract void OnEnter(int index, NodeListGraph.Item item);

        public void Reset()
        {
            started = false;
            index = -1;
            Current = null;
        }

        public void Dispose()
        {
        }

        public IEnumerator<OutputNode> GetEnumerator()
        {
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }
    }
}
