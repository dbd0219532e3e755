using System.Collections.Generic;
using System.Linq;
using Artemis.Blackboard;
using Fenratro.Data;
using Fenratro.Platform;
using Fenratro.Utility;

namespace Fenratro
{
    /// <summary>
    /// Tracks the achievements: each is reached when every flag of its Condition stands at or
    /// above its target on the blackboard (and its start condition holds); it is then reported to
    /// the platform, its TriggerEvent runs, and it is kept in the achievements file. An
    /// achievement whose day limit has passed stops counting its flags.
    /// </summary>
    public class AchievementManager
    {
        public const string FileName = "Achievement.json";

        private readonly IDataProvider data;
        private readonly IPlatform platform;
        private readonly BlackBoard blackboard;
        private readonly List<Trigger> triggers = new List<Trigger>();
        private readonly AchievementSaveData save;

        public AchievementManager(IDataProvider data, IPlatform platform, BlackBoard blackboard)
        {
            this.data = data;
            this.platform = platform;
            this.blackboard = blackboard;
            save = platform.LoadAchievementFile(FileName) ?? new AchievementSaveData();
        }

        private IEnumerable<AchievementItem> Counted(AchievementMode mode)
        {
            return data.Get<AchievementItem>().Values.Where(a => a.Mode == mode && a.Condition.HasData());
        }

        /// <summary>
        /// Watches the flags of every achievement of the mode, replacing the triggers of an
        /// earlier call.
        /// </summary>
        public void InitTrigger(AchievementMode mode)
        {
            foreach (var trigger in triggers)
                blackboard.RemoveTrigger(trigger);
            triggers.Clear();
            foreach (var item in Counted(mode))
            {
                var achievement = item;
                var trigger = new TriggerMultiCondition((board, state) => IsReached(achievement), state => Achieve(achievement),
                    achievement.Condition.Keys.ToArray());
                triggers.Add(trigger);
                blackboard.AddTrigger(trigger, false);
            }
        }

        /// <summary>
        /// Reports the progress of every counted achievement from the flags as they stand, and
        /// reaches those that are complete.
        /// </summary>
        public void ApplyGameFlag()
        {
            foreach (var item in data.Get<AchievementItem>().Values.Where(a => a.Condition.HasData()))
            {
                if (IsDisabled(item))
                    continue;
                platform.SetAchievement(item.Id, GetProgress(item), item.Condition.Values.Sum());
                if (IsReached(item))
                    Achieve(item);
            }
        }

        /// <summary>
        /// Stops counting the flags of every unreached achievement whose day limit is past.
        /// </summary>
        public void CheckDayLimited(int days)
        {
            var disabled = Game.PlayData.DisabledAchievementFlags;
            foreach (var item in data.Get<AchievementItem>().Values)
            {
                if (item.DayLimited < 0 || days <= item.DayLimited || save.Achieved.Contains(item.Id) || !item.Condition.HasData())
                    continue;
                foreach (var flag in item.Condition.Keys)
                {
                    if (!disabled.ContainsKey(flag))
                        disabled.Add(flag, new List<string>());
                    if (!disabled[flag].Contains(item.Id))
                        disabled[flag].Add(item.Id);
                }
            }
        }

        /// <summary>Whether the achievement has been reached.</summary>
        public bool IsAchieved(string id)
        {
            return save.Achieved.Contains(id);
        }

        /// <summary>How far the flags of the achievement stand toward their targets, each counted up to its target.</summary>
        public int GetProgress(AchievementItem item)
        {
            return item.Condition.HasData() ? item.Condition.Sum(c => System.Math.Min(Flag(c.Key), c.Value)) : 0;
        }

        private int Flag(string name)
        {
            return blackboard.GetEntry<int>(name);
        }

        /// <summary>Whether the achievement has stopped counting its flags (its day limit passed).</summary>
        public bool IsDisabled(AchievementItem item)
        {
            var disabled = Game.PlayData?.DisabledAchievementFlags;
            return disabled != null && item.Condition.Keys.Any(f => disabled.ContainsKey(f) && disabled[f].Contains(item.Id));
        }

        private bool IsReached(AchievementItem item)
        {
            return !save.Achieved.Contains(item.Id) && !IsDisabled(item)
                && item.Condition.All(c => Flag(c.Key) >= c.Value)
                && (item.StartCondition == null || item.StartCondition.GetValue<bool>());
        }

        private void Achieve(AchievementItem item)
        {
            if (save.Achieved.Contains(item.Id))
                return;
            save.Achieved.Add(item.Id);
            platform.SaveAchievementFile(save, FileName);
            platform.SetAchievement(item.Id, item.Condition.Values.Sum(), item.Condition.Values.Sum());
            Logger.Log("Achievement reached: " + item.Id, Logger.LogLevel.INFO);
            item.TriggerEvent?.GetValue();
        }
    }
}
