using System;

namespace Fenratro.Features
{
    /// <summary>
    /// One entry of an NPC's daily timetable: the action runs each time the game clock reaches the
    /// hour. The id is "npcId_nodeId", so a timetable node is registered at most once per hour.
    /// </summary>
    public class NpcTimeToken
    {
        private readonly Action action;

        public NpcTimeToken(string id, int hour, Action action)
        {
            Id = id;
            Hour = hour;
            this.action = action;
        }

        public string Id { get; }

        public int Hour { get; }

        public void Invoke()
        {
            action?.Invoke();
        }
    }
}
