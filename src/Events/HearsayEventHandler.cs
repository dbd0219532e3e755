using System;
using System.Collections.Generic;
using System.Linq;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Flow;
using Fenratro.Utility;

namespace Fenratro.Events
{
    /// <summary>
    /// Starts the rumours (HearsayEventItem) whose condition holds and that have not happened yet:
    /// it picks an NPC that no running rumour is about (HearsayNpcItem), a location that no
    /// running rumour occupies (HearsayLocationItem) and an item (HearsayInventoryItem), records
    /// them as a HearsayEventDetail (in progress and open to inquiry, the location occupied),
    /// hands them to the HearsayAction nodes of the rumour's action (and of its finished action)
    /// and runs it. Rumours are checked every game hour while the time event is registered, and
    /// after every quest event, since quest progress changes the conditions.
    /// StopHearsayAction ends them.
    /// </summary>
    public class HearsayEventHandler : IEventListener<QuestEventArgs>
    {
        private readonly IDataProvider data;
        private readonly ITimeSystem time;
        private readonly HearsayData hearsay;
        private bool registered;

        public HearsayEventHandler(EventRouter router, IDataProvider data, ITimeSystem time, GameData playData, HearsayData hearsay)
        {
            this.data = data;
            this.time = time;
            this.hearsay = hearsay ?? playData.Hearsay;

            // A loaded game's running rumours get their NPC, place and item back, for the end.
            foreach (var detail in this.hearsay.InprogressHearsay)
            {
                var item = data.Get<HearsayEventItem>(detail.EventId);
                if (item != null)
                {
                    Prepare(item, detail);
                }
            }
        }

        /// <summary>
        /// Subscribes to (true) or unsubscribes from (false) the hourly check.
        /// </summary>
        public void RegisterTimeEvent(bool register)
        {
            if (register == registered)
            {
                return;
            }
            registered = register;
            if (register)
            {
                time.OnHour += Check;
            }
            else
            {
                time.OnHour -= Check;
            }
        }

        public void OnEvent(EventArgs e)
        {
            OnEvent(e as QuestEventArgs);
        }

        public void OnEvent(QuestEventArgs e)
        {
            Check();
        }

        private void Check()
        {
            foreach (var item in data.Get<HearsayEventItem>().Values.ToList())
            {
                if (hearsay.InprogressHearsay.Exists(d => d.EventId == item.Id)
                    || hearsay.CompletedHearsay.Exists(d => d.EventId == item.Id))
                {
                    continue;
                }
                if (item.Condition != null && !item.Condition.GetValue<bool>())
                {
                    continue;
                }
                Start(item);
            }
        }

        private void Start(HearsayEventItem item)
        {
            var detail = new HearsayEventDetail
            {
                EventId = item.Id,
                NpcId = Pick<HearsayNpcItem>(id => !hearsay.InprogressHearsay.Exists(d => d.NpcId.Contains(id))),
                LocationId = Pick<HearsayLocationItem>(id => !hearsay.OccupiedLocation.Contains(id)),
                inventoryId = Pick<HearsayInventoryItem>(id => true)
            };
            if ((detail.NpcId.Count == 0 && data.Get<HearsayNpcItem>().Count > 0)
                || (detail.LocationId.Count == 0 && data.Get<HearsayLocationItem>().Count > 0))
            {
                // Every NPC or place is taken by a running rumour; this one waits for a free one.
                return;
            }

            hearsay.OccupiedLocation.AddRange(detail.LocationId);
            hearsay.InprogressHearsay.Add(detail);
            hearsay.InquiryHearsay.Add(detail);

            Prepare(item, detail);
            item.Action?.GetValue();
            Logger.Log("傳聞事件發生: " + item.Id);
        }

        /// <summary>
        /// Gives the rumour's NPC, place and item to the HearsayAction nodes of its action and of
        /// its finished action, which StopHearsayAction runs.
        /// </summary>
        private void Prepare(HearsayEventItem item, HearsayEventDetail detail)
        {
            var npcs = detail.NpcId.Select(id => data.Get<HearsayNpcItem>(id)?.NpcItem).Where(npc => npc != null).ToList();
            var locations = detail.LocationId.Select(id => data.Get<HearsayLocationItem>(id)).Where(location => location != null).Select(location => location.Location).ToList();
            var inventories = detail.inventoryId.Select(id => data.Get<HearsayInventoryItem>(id)?.InventoryItem).Where(inventory => inventory != null).ToList();
            foreach (var graph in new[] { item.Action, item.FinishedAction })
            {
                if (graph?.Output == null)
                {
                    continue;
                }
                foreach (var node in graph.GetNodes<HearsayAction>())
                {
                    node.npcs = npcs;
                    node.locations = locations;
                    node.inventories = inventories;
                }
            }
        }

        /// <summary>
        /// The id of one random row of T's table that passes, as a list (empty when none does).
        /// </summary>
        private List<string> Pick<T>(Func<string, bool> usable) where T : Item
        {
            var candidates = data.Get<T>().Keys.Where(usable).ToList();
            return candidates.Count == 0 ? new List<string>() : new List<string> { candidates.Random() };
        }
    }
}
