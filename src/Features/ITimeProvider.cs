using System;

namespace Fenratro.Features
{
    /// <summary>
    /// The source of the game clock (in the game, the sky dome). Update advances it; each change
    /// of minute, hour or day raises its event with the new value.
    /// </summary>
    public interface ITimeProvider
    {
        event Action<int> MinuteChange;

        event Action<int> HourChange;

        event Action<int> DayChange;

        DateTime CurrentTime { get; set; }

        /// <summary>
        /// Real minutes that one game day lasts.
        /// </summary>
        float DayLengthInMinutes { get; set; }

        bool Enabled { get; set; }

        void Update();

        void AddHours(int hour);
    }
}
