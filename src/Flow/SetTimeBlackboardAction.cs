using System;
using Fenratro.Utility;

namespace Fenratro.Flow
{
    /// <summary>
    /// Starts a wait of some game hours under a blackboard name: the entry holds the game hour at
    /// which the wait is over (hours counted from year 1), so it is saved with the game's flags.
    /// CheckTimeBlackboardAction tells whether that hour has come.
    /// </summary>
    [Description("動作/全域設定/設定幾小時後的時間旗標")]
    public class SetTimeBlackboardAction : GameAction
    {
        [InputField("旗標名稱", true)]
        public string flagName;

        [InputField("時間(小時)", true)]
        public int hours;

        public override bool GetValue()
        {
            if (flagName.IsNullOrEmpty())
            {
                Logger.LogError("旗標名稱不可為空");
                return false;
            }
            Game.Blackboard.SetEntry(flagName, GameHour(Game.Time.CurrentTime) + hours);
            return base.GetValue();
        }

        /// <summary>
        /// The game time in whole hours.
        /// </summary>
        internal static int GameHour(DateTime time)
        {
            return (int)(time.Ticks / TimeSpan.TicksPerHour);
        }

        public override string ToString()
        {
            return $"{flagName ?? "NULL"} {hours} 小時後";
        }
    }
}
