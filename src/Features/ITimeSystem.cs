using System;
using Fenratro.Flow;
using Fenratro.Utility;

namespace Fenratro.Features
{
    /// <summary>
    /// The game clock (TimeSystem): its time comes from an ITimeProvider that the boot sets and
    /// Update advances each frame; minute ticks run due TimeTokens, hour ticks the NPC timetables,
    /// day ticks the day count.
    /// </summary>
    public interface ITimeSystem
    {
        event Action OnMinute;

        event Action OnHour;

        event Action OnDay;

        DateTime CurrentTime { get; }

        bool IsLock { get; set; }

        bool Enabled { get; set; }

        bool StopNPCEvent { get; set; }

        void SetTimeProvider(ITimeProvider provider);

        void Update();

        TimeToken Register(string name, GameAction func, int day, int hour);

        void Unregister(TimeToken token);

        void SetTime(DateTime t);

        void SetTimeTable(EventBasedList<TimeToken> table);

        TimeToken GetTimeToken(string Name);

        void ClearTimeTable();

        bool AddHours(int hour);

        void NpcRegister(string tokenId, int hour, Action func);

        void NpcUnregister(string npcId);

        int IsBehaviorTokenExist(string tokenId, int hour);
    }
}
