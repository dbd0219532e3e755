using System.Text;
using Fenratro.Features;
using Fenratro.FSM.Main;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// Runs a schedule (Config/Schedule/{scheduleId}.json) on an NPC's SchedulerComponent: the
    /// NPC of npcId, or the graph's "Entity" when npcId is empty. A saved place (NodeGUID, else
    /// NextIndex) resumes the schedule there. An NPC with no model yet only keeps the schedule,
    /// which starts when the model is made; outside the InGame state it waits for the NPC to be
    /// resumed.
    /// </summary>
    [Description("行程/執行排程")]
    public class RunScheduleAction : GameAction
    {
        private const string SchedulePathFormat = "Config/Schedule/{0}.json";

        [InputField("排程編號", true)]
        public string scheduleId;

        [InputField("NPC ID (不填為此圖的 NPC)", true)]
        public string npcId;

        /// <summary>
        /// The index to resume at, -1 for the start.
        /// </summary>
        public int NextIndex = -1;

        /// <summary>
        /// The GUID of the entry to resume at; it wins over NextIndex.
        /// </summary>
        public string NodeGUID;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            if (scheduleId.IsNullOrEmpty())
            {
                return false;
            }

            var entity = GetEntity(npcId);
            var scheduler = entity?.GetComponent<SchedulerComponent>();
            if (scheduler == null)
            {
                Logger.LogError("找不到要執行排程 " + scheduleId + " 的 NPC " + npcId);
                return false;
            }

            var bytes = Game.Resource.LoadBytes(string.Format(SchedulePathFormat, scheduleId));
            if (bytes == null || bytes.Length == 0)
            {
                Logger.LogError($"找不到排程或排程資料為空 {scheduleId} !!");
                return false;
            }
            var graph = new ScheduleGraph(scheduleId, Encoding.UTF8.GetString(bytes));
            graph.SetVariable("Entity", entity);

            var resume = graph.List.FindIndex(item => !NodeGUID.IsNullOrEmpty() && item.GUID == NodeGUID);
            if (resume < 0 && NextIndex >= 0 && NextIndex < graph.List.Count)
            {
                resume = NextIndex;
            }
            if (resume >= 0)
            {
                graph.StartIndex = resume;
            }

            if (entity.GetComponent<NpcObjectComponent>()?.Object == null)
            {
                scheduler.SchedulerId = graph.FileName;
                scheduler.NextIndex = graph.StartIndex;
                scheduler.NodeGUID = graph.StartGUID;
                return base.GetValue();
            }

            scheduler.ExecuteByGraph(graph, !(Game.FSM.enabledState is InGame));
            return base.GetValue();
        }

        public override string ToString()
        {
            return "執行排程 " + (scheduleId ?? "NULL") + (npcId.IsNullOrEmpty() ? string.Empty : " NPC " + npcId);
        }
    }
}
