using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Fenratro.Flow
{
    /// <summary>
    /// An NPC's schedule (Config/Schedule/{id}.json): its actions in order, run by the NPC's
    /// SchedulerComponent. FileName is the schedule id; StartIndex, and the GUID of its entry,
    /// say where a run begins.
    /// </summary>
    public class ScheduleGraph : NodeListGraph
    {
        public string FileName { get; }

        public string StartGUID => IsNode(StartIndex) ? List[StartIndex].GUID : string.Empty;

        public ScheduleGraph(string fileName, string json) : base(JObject.Parse(json))
        {
            FileName = fileName;
        }

        public override IEnumerator<OutputNode> GetEnumerator()
        {
            return new ScheduleEnumerator(this, StartIndex);
        }
    }
}
