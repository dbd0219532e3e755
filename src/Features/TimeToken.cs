/*
 * Represents a one-shot scheduled action. Create stores the delay as Span and the due time as the
 * start time plus that delay, TimeSystem keeps tokens ordered by Time and calls Invoke once the
 * token is due, and Reset recomputes the due time from a new start using the same Span.
 */
using System;
using Fenratro.Flow;
using Fenratro.Data.Converter;
using MessagePack;

namespace Fenratro.Features
{
    [Serializable]
    public struct TimeToken
    {
        public static TimeToken Create(string name, GameAction func, DateTime time, int day = 1, int hour = 0)
        {
            // With the defaults of day 1 and hour 0, the span is exactly one day. Day 1 with hour
            // 6 gives a span of 30 hours.
            var span = new TimeSpan(day, hour, 0, 0);
            TimeToken timeToken = new TimeToken()
            {
                Span = span,
                Time = time + span,
                Name = name,
                Func = func
            };
            return timeToken;
        }

        public TimeSpan Span { get; set; }
        public DateTime Time { get; set; }
        [MessagePackFormatter(typeof(OutputNodeFormatter<GameAction>))]
        public GameAction Func { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Because TimeToken is a struct, Reset changes only the copy it is called on. A token read
        /// out of a list must be stored back for the change to persist.
        /// </summary>
        public void Reset(DateTime currentTime)
        {
            Time = currentTime + Span;
        }

        public void Invoke()
        {
            Func?.GetValue();
        }
    }
}
