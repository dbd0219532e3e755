using System;

namespace Fenratro.Flow
{
    /// <summary>
    /// Walks a schedule; UpdateNext hears the GUID and index of each entry as it is reached, so
    /// the scheduler can save where the NPC is in its schedule.
    /// </summary>
    public class ScheduleEnumerator : NodeListEnumerator
    {
        public Action<string, int> UpdateNext { get; set; }

        public ScheduleEnumerator(ScheduleGraph graph, int startIndex) : base(graph, startIndex)
        {
        }

        protected override void OnEnter(int index, NodeListGraph.Item item)
        {
            UpdateNext?.Invoke(item.GUID, index);
        }
    }
}
