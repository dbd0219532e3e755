using System;

namespace Fenratro.Flow
{
    /// <summary>
    /// Walks a movie from StartIndex; on reaching an entry that starts a side run, PrallelEvent
    /// gets the index the side run starts at.
    /// </summary>
    public class MovieEnumerator : NodeListEnumerator
    {
        private readonly MovieEventGraph graph;

        public event Action<int> PrallelEvent;

        public MovieEnumerator(MovieEventGraph graph, int startIndex) : base(graph, startIndex)
        {
            this.graph = graph;
        }

        protected override void OnEnter(int index, NodeListGraph.Item item)
        {
            if (graph.Prallels.TryGetValue(index, out var parallel))
            {
                PrallelEvent?.Invoke(parallel);
            }
        }
    }
}
