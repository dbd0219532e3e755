/*
 * Keeps the game clock in step with a scene time provider and runs scheduled work as that clock
 * advances. SetTimeProvider starts the provider from the saved world time and subscribes to its
 * minute, hour and day events, and Update drives the provider. On each minute, one-shot tokens
 * that are due run from the front of a table sorted by due time. On each hour, the NPC behaviour
 * batches registered for that hour run, one batch per frame. Every tick writes the current time
 * back into play data, and each add or remove in the token table reassigns the table to play data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Artemis;
using Artemis.Attributes;
using Artemis.System;
using Fenratro.Flow;
using Fenratro.Data;
using Fenratro.Utility;
using UnityEngine;

namespace Fenratro.Features
{
    [ArtemisEntitySystem]
    public class TimeSystem : ITimeSystem
    {
        private const string NEED_TIME_PROVIDER = "場景中必須要有 Sky Dome (TOD_Sky) 或 EnviroSky";

        /// <summary>
        /// Register inserts by binary search, which keeps this list sorted by Time in ascending
        /// order. OnMinuteChanged depends on that order because it only ever looks at index 0.
        /// </summary>
        private EventBasedList<TimeToken> table = new EventBasedList<TimeToken>();

        private TimeTokenComparer comparer = new TimeTokenComparer();
        private NpcTimeComparer npcTimeComparer = new NpcTimeComparer();

        /// <summary>
        /// Keyed by hour of day. Each hour holds batches of at most 100 tokens, and NpcTableEvent
        /// waits one frame before each batch, so a busy hour spreads its work over several frames.
        /// </summary>
        private Dictionary<int, List<List<NpcTimeToken>>> npcBehaviorTable = new Dictionary<int, List<List<NpcTimeToken>>>();
        private bool stopNPCEvent = false;
        private ITimeProvider timeProvider;

        public event Action OnMinute;
        public event Action OnHour;
        public event Action OnDay;

        public DateTime CurrentTime
        {
            get
            {
                // Without a provider this falls back to the system clock, so Register and
                // ComputeDay use wall-clock time until SetTimeProvider has run.
                if (timeProvider != null)
                {
                    return timeProvider.CurrentTime;
                }
                else
                {
                    return DateTime.Now;
                }
            }
        }

        public bool IsLock { get; set; }

        public bool Enabled
        {
            get
            {
                if (timeProvider != null)
                {
                    return timeProvider.Enabled;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                // While IsLock is set, writes are silently ignored, even when a provider exists.
                if (IsLock) { return; }
                if (timeProvider != null)
                {
                    timeProvider.Enabled = value;
                }
                else
                {
                    Logger.LogError(NEED_TIME_PROVIDER);
                }
            }
        }

        public bool StopNPCEvent
        {
            get => stopNPCEvent;
            set => stopNPCEvent = value;
        }

        public void SetTimeProvider(ITimeProvider provider)
        {
            if (timeProvider != null)
            {
                timeProvider = null;
            }

            timeProvider = provider;
            // The provider is seeded with the saved world time and the configured day length
            // before the handlers attach, so the first tick continues from the saved state.
            timeProvider.CurrentTime = Game.PlayData.GameWorldTime;
            timeProvider.DayLengthInMinutes = GameConfig.DayLengthInMinutes;
            timeProvider.Enabled = true;

            timeProvider.MinuteChange += OnMinuteChanged;
            timeProvider.HourChange += OnHourChanged;
            timeProvider.DayChange += OnDayChanged;

            // The handlers attach to whichever list is in table at this moment. A list installed
            // later by SetTimeTable gets these handlers only if this method runs again.
            table.ItemAdded += TimeTokenChange;
            table.ItemRemoved += TimeTokenChange;
        }

        void TimeTokenChange(object sender, EventBasedList<TimeToken>.ItemChangeEventArgs e)
        {
            Game.PlayData.TimeTokens = table;
        }

        [Sample]
        public void Update()
        {
            // Does nothing until a provider is set, so no minute, hour or day handlers fire before
            // then.
            if (timeProvider != null)
            {
                timeProvider.Update();
            }
        }

        private void OnMinuteChanged(int minute)
        {

            if (table.Count > 0)
            {
                var token = table[0];
                // Due tokens are run and then removed from the front until the first token that is
                // not yet due. For example, with tokens at 08:00, 08:00 and 09:00 and a current
                // time of 08:01, the first two run and the 09:00 token stays. Because the test is
                // strict, a token due exactly now waits for the next minute.
                while (token.Time < CurrentTime)
                {
                    token.Invoke();
                    table.RemoveAt(0);
                    if (table.Count <= 0) { break; }
                    token = table[0];
                }
            }
            Game.PlayData.GameWorldTime = CurrentTime;
            OnMinute?.Invoke();
        }

        private void OnHourChanged(int hour)
        {
            // OnHour is raised before the stop check, so hour listeners still fire when NPC events
            // are stopped. The flag only skips the NPC tables and the 5 o'clock area music.
            OnHour?.Invoke();
            Game.PlayData.GameWorldTime = CurrentTime;

            if (stopNPCEvent)
                return;
       
            NpcTableEvent(hour);

            if(hour == 5)
                Game.Audio.PlayAreaBGM();
        }

        private void OnDayChanged(int day)
        {
            OnDay?.Invoke();
            Game.PlayData.GameWorldTime = CurrentTime;
            // The new day count is stored before the achievement check reads it back.
            Game.PlayData.DaysFromBeginning = ComputeDay();

            Game.Achievement.CheckDayLimited(Game.PlayData.DaysFromBeginning);
        }

        private int ComputeDay()
        {
            // Taking .Date truncates the default time to midnight. For example, a current time 2
            // days and 5 hours after that midnight gives Days = 2, and the method returns day 3,
            // because the starting day counts as day 1.
            var defaultTime = GameConfig.DefaultWorldTime.Date;
            return (CurrentTime - defaultTime).Days + 1;
        }

        /// <summary>
        /// Runs as async void, so OnHourChanged does not wait for it. Even the first batch starts
        /// one frame later, and any exception is not passed back to the caller.
        /// </summary>
        private async void NpcTableEvent(int hour)
        {
            if (npcBehaviorTable.ContainsKey(hour))
            {
                if (npcBehaviorTable[hour].Count > 0)
                {                    
                    foreach (var item in npcBehaviorTable[hour])
                    {
                        await UniRx.Async.UniTask.DelayFrame(1);
                        for (int i = 0; i < item.Count; i++)
                        {
                            item[i].Invoke();
                        }
                    }
                }
            }

            //白天與場景中的Npc進行餐食交互
            var dic = Game.PlayData.WaitForBehaviorCheckList;
            // The dictionary maps an NPC entity id to an hour. Matching entries rerun that NPC's
            // most recent behaviour. Keys are collected first and removed after the loop, because
            // removing entries while enumerating a Dictionary throws. Entries whose NPC component
            // is not found are kept and are checked again the next time that hour comes round.
            // When the hour has batches, this part runs only after all of them have finished.
            if (dic?.Count > 0)
            {
                var keyList = new List<string>();
                foreach (var pair in dic)
                {
                    if (pair.Value == hour)
                    {
                        var component = Game.EntityManager.GetComponent<NpcObjectComponent>(pair.Key);
                        if (component != null)
                        {
                            var recentBehaviour = component.GetRecentBehaviour();
                            if (recentBehaviour != null)
                            {
                                component.TimeEvnet(recentBehaviour);
                            }
                            keyList.Add(pair.Key);
                        }
                    }
                }

                foreach (var key in keyList)
                {
                    dic.Remove(key);
                }
                keyList = null;
            }
        }

        public TimeToken Register(string name, GameAction func, int day, int hour)
        {
            // The token is due at CurrentTime plus day days and hour hours.
            var token = TimeToken.Create(name, func, CurrentTime, day, hour);

            var index = table.BinarySearch(token, comparer);
            if (index < 0)
            {
                // BinarySearch returns the bitwise complement of the insertion point when the
                // value is not found. For example, with tokens at [08:00, 10:00], a new 09:00
                // token yields -2, which becomes index 1. A token with an equal time goes in at
                // the matching index, ahead of that entry.
                index = -index - 1;
            }

            table.Insert(index, token);
            return token;
        }

        public void Unregister(TimeToken token)
        {
            // TimeToken is a struct without its own Equals, so IndexOf matches on field values. Of
            // two tokens with identical fields, the first one is removed.
            var index = table.IndexOf(token);
            if (index != -1)
            {
                table.RemoveAt(index);
            }
        }

        /// <summary>
        /// 設置時間點
        /// </summary>
        public void SetTime(DateTime t)
        {
            if (timeProvider == null)
            {
                Logger.LogError(NEED_TIME_PROVIDER);
                return;
            }
            timeProvider.CurrentTime = t;
        }

        /// <summary>
        /// 設置TimeTable
        /// </summary>
        public void SetTimeTable(EventBasedList<TimeToken> table)
        {
            // Clears the current token list and every NPC behaviour batch before the new list
            // takes over. The NPC batches are not restored by this call.
            ClearTimeTable();
            this.table = table;
        }

        /// <summary>
        /// 透過Name搜尋TokenName
        /// </summary>
        public TimeToken GetTimeToken(string Name)
        {
            return table.Find(token => token.Name.Equals(Name));
        }

        /// <summary>
        /// 清空時間表
        /// </summary>
        public void ClearTimeTable()
        {
            table.Clear();
            npcBehaviorTable.Clear();
        }

        public bool AddHours(int hour)
        {
            if (timeProvider != null)
            {
                // Returns true only when a provider took the change. Otherwise it logs and returns
                // false.
                timeProvider.AddHours(hour);
                return true;
            }

            Logger.LogError(NEED_TIME_PROVIDER);
            return false;
        }

        public void NpcRegister(string tokenId, int hour, Action func)
        {
            var token = new NpcTimeToken(tokenId, hour, func);

            // A duplicate tokenId is not checked for, so registering the same id twice stores it
            // twice.
            if (!npcBehaviorTable.ContainsKey(hour))
                npcBehaviorTable.Add(hour, new List<List<NpcTimeToken>>());

            int index=0;
            if (npcBehaviorTable[hour].Count == 0) 
                npcBehaviorTable[hour].Add(new List<NpcTimeToken>());
            else
            {
                // Picks the first batch holding fewer than 100 tokens. If every batch is full,
                // index ends up equal to Count, and the check below appends a fresh batch. For
                // example, two full batches give index 2, so a third batch is created.
                foreach (var item in npcBehaviorTable[hour])
                {
                    if (item.Count < 100)
                        break;
                    index++;
                }
            }

            if (index == npcBehaviorTable[hour].Count)
                npcBehaviorTable[hour].Add(new List<NpcTimeToken>());
            
            npcBehaviorTable[hour][index].Add(token);
        }

        public void NpcUnregister(string npcId)
        {
            if (npcId.IsNullOrEmpty()) { return; }

            var npcComponent = Game.EntityManager.GetComponent<NpcObjectComponent>(npcId);
            if (npcComponent == null) { return; }

            var behaviourNodes = npcComponent.Npc?.BehaviourNodes;
            if (!behaviourNodes.HasData()) { return; }

            foreach (var item in behaviourNodes)
            {
                // An exception on any single node is logged and skipped, so the remaining nodes
                // are still unregistered.
                try
                {
                    // Token ids are rebuilt as npcId + "_" + node Id, so NpcRegister callers must
                    // use this same format for removal to find them.
                    var tokenId = npcId + "_" + item.Id;
                    var result = IsBehaviorTokenExist(tokenId, item.Hour);
                    if (result > -1)
                    {                        
                        var npcTimeToken = npcBehaviorTable[item.Hour][result].Find(t => t.Id.Equals(tokenId,StringComparison.OrdinalIgnoreCase));
                        npcBehaviorTable[item.Hour][result].Remove(npcTimeToken);
                        Logger.Log($"已成功撤銷{npcId}的作息{item.Id}");  
                    }                                    
                }
                catch
                {
                    Logger.LogError($"無法撤銷，因為找不到{npcId}對應作息{item.Id}，是否有撤銷過了？");
                    continue;
                }
                
            }
        }

        public int IsBehaviorTokenExist(string tokenId,int hour)
        {
            if (!npcBehaviorTable.ContainsKey(hour))
                return -1;
            if (npcBehaviorTable[hour].Count < 0)
                return -1;

            // Returns the index of the batch under that hour that contains the id, or -1 when no
            // batch does. This search is case-sensitive.
            return npcBehaviorTable[hour].FindIndex(list => list.Exists(token => token.Id.Equals(tokenId)));
        }

        private class TimeTokenComparer : Comparer<TimeToken>
        {
            public override int Compare(TimeToken x, TimeToken y)
            {
                // Orders tokens by due time only. This is the comparer used by Register's binary
                // search.
                return x.Time.CompareTo(y.Time);
            }
        }
        private class NpcTimeComparer : Comparer<NpcTimeToken>
        {
            public override int Compare(NpcTimeToken x, NpcTimeToken y)
            {
                return x.Hour>=y.Hour?1: -1;
            }
        }
    }
}
