using System;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The game clock without a sky dome: while enabled, game time runs at one day per
    /// DayLengthInMinutes real minutes of the engine's frame time. Like the sky dome's clock, each
    /// Update that finds a new minute, hour or date raises that event once with the new value, so
    /// a jump (SetTime, AddHours) is reported on the next Update.
    /// </summary>
    public class TimeProvider : ITimeProvider
    {
        private const double MinutesPerDay = 24 * 60;

        private DateTime lastTime;

        public TimeProvider()
        {
            CurrentTime = GameConfig.DefaultWorldTime;
            lastTime = CurrentTime;
            DayLengthInMinutes = GameConfig.DayLengthInMinutes;
        }

        public event Action<int> MinuteChange;

        public event Action<int> HourChange;

        public event Action<int> DayChange;

        public DateTime CurrentTime { get; set; }

        public float DayLengthInMinutes { get; set; }

        public bool Enabled { get; set; }

        public void Update()
        {
            if (Enabled && DayLengthInMinutes > 0f)
            {
                // Game seconds per real second: a day of 1440 game minutes lasts DayLengthInMinutes.
                double rate = MinutesPerDay / DayLengthInMinutes;
                CurrentTime = CurrentTime.AddTicks((long)(Time.deltaTime * rate * TimeSpan.TicksPerSecond));
            }

            DateTime now = CurrentTime;
            DateTime last = lastTime;
            lastTime = now;
            bool newDay = now.Date != last.Date;
            bool newHour = newDay || now.Hour != last.Hour;
            if (newHour || now.Minute != last.Minute)
            {
                MinuteChange?.Invoke(now.Minute);
            }
            if (newHour)
            {
                HourChange?.Invoke(now.Hour);
            }
            if (newDay)
            {
                DayChange?.Invoke(now.Day);
            }
        }

        public void AddHours(int hour)
        {
            CurrentTime = CurrentTime.AddHours(hour);
        }
    }
}
