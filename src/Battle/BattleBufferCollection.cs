using System;
using System.Collections;
using System.Collections.Generic;
using Fenratro.Data;
using MoonSharp.Interpreter;

namespace Fenratro.Battle
{
    /// <summary>
    /// The buffs of one unit, by id, kept in BufferOrder so their handlers run in that order.
    /// Each added buff is bound to the unit; a buff whose "count" reaches 0 removes itself.
    /// A buff from the table without a script acts through its own events instead: OnStartEvent
    /// when it is added, OnEvent on each of the unit's turns, OnEndEvent when it is removed (its
    /// Duration, from Times, running out removes it).
    /// </summary>
    public class BattleBufferCollection : IEnumerable<KeyValuePair<string, BattleBuffer>>, IDisposable
    {
        private readonly BattleUnit unit;

        private readonly List<KeyValuePair<string, BattleBuffer>> buffers = new List<KeyValuePair<string, BattleBuffer>>();

        /// <summary> Buffs removed while events were running; their tables are released after. </summary>
        private readonly List<BattleBuffer> released = new List<BattleBuffer>();

        /// <summary> How many events are running on the buffs (events can nest). </summary>
        private int running;

        /// <summary>
        /// Raised after a buff has been added and bound to the unit.
        /// </summary>
        public event Action<string, BattleBuffer> ItemAdded;

        public BattleBufferCollection(BattleUnit unit)
        {
            this.unit = unit;
        }

        public int Count => buffers.Count;

        public IEnumerable<BattleBuffer> Values
        {
            get
            {
                foreach (var pair in buffers)
                {
                    yield return pair.Value;
                }
            }
        }

        public BattleBuffer this[string id]
        {
            get
            {
                var index = IndexOf(id);
                return index < 0 ? null : buffers[index].Value;
            }
        }

        public bool ContainsKey(string id)
        {
            return IndexOf(id) >= 0;
        }

        /// <summary>
        /// Adds a buff from the table. With the id already present, a stackable buff adds its Times
        /// to the running count (at most MaxTimes when that is set); any other replaces the old one.
        /// </summary>
        public void Add(BufferItem item)
        {
            if (item == null)
            {
                return;
            }

            var existing = this[item.Id];
            var table = existing == null ? null : TableBuff(existing);
            if (table != null && item.Stackable)
            {
                var duration = table.Duration + Math.Max(item.Times, 0);
                table.Duration = item.MaxTimes > 0 ? Math.Min(duration, item.MaxTimes) : duration;
                return;
            }
            if (existing != null && table == null && item.Stackable && existing.Count >= 0)
            {
                var count = existing.Count + Math.Max(item.Times, 0);
                if (item.MaxTimes > 0)
                {
                    count = Math.Min(count, item.MaxTimes);
                }
                SetCount(existing, count);
                return;
            }

            Add(new BattleBuffer(item));
        }

        /// <summary>
        /// Adds a lasting (normal) buff that the character carries into battle.
        /// </summary>
        public void Add(NormalBufferItem item)
        {
            if (item == null)
            {
                return;
            }

            Add(new BattleBuffer(item));
        }

        /// <summary>
        /// Adds the buff, replacing one with the same id, binds it to the unit and raises ItemAdded.
        /// </summary>
        public void Add(BattleBuffer buffer)
        {
            if (buffer == null)
            {
                return;
            }

            Remove(buffer.Id);

            buffer.SetBattleUnit(unit);
            buffer.Finished += OnFinished;

            // Inserted after every buff of the same or an earlier order.
            var index = buffers.Count;
            for (int i = 0; i < buffers.Count; i++)
            {
                if (buffers[i].Value.Order > buffer.Order)
                {
                    index = i;
                    break;
                }
            }
            buffers.Insert(index, new KeyValuePair<string, BattleBuffer>(buffer.Id, buffer));

            var table = TableBuff(buffer);
            if (table != null)
            {
                table.Duration = table.Times;
                table.OnStartEvent(unit);
            }

            ItemAdded?.Invoke(buffer.Id, buffer);
        }

        /// <summary>
        /// Removes the buff and releases its script table (after the running events, if any);
        /// false when there is none with that id.
        /// </summary>
        public bool Remove(string id)
        {
            var index = IndexOf(id);
            if (index < 0)
            {
                return false;
            }

            var buffer = buffers[index].Value;
            buffers.RemoveAt(index);
            buffer.Finished -= OnFinished;
            TableBuff(buffer)?.OnEndEvent(unit);
            Release(buffer);
            return true;
        }

        /// <summary>
        /// One of the unit's turns for the buffs without a script: each acts (OnEvent), and one
        /// whose Duration from a positive Times runs out ends.
        /// </summary>
        public void OnTurn()
        {
            foreach (var buffer in ToArray())
            {
                var table = TableBuff(buffer);
                if (table == null)
                {
                    continue;
                }
                table.OnEvent(unit);
                if (table.Times > 0 && table.Duration <= 0)
                {
                    Remove(buffer.Id);
                }
            }
        }

        /// <summary>
        /// The table's buff behind a buffer without a script, else null.
        /// </summary>
        private static BufferItem TableBuff(BattleBuffer buffer)
        {
            return buffer.Table == null ? buffer.LuaItem as BufferItem : null;
        }

        /// <summary>
        /// The sum of what every buff's "property" table gives the property.
        /// </summary>
        public int GetBattleProperty(BattleProperty property)
        {
            var sum = 0;
            for (int i = 0; i < buffers.Count; i++)
            {
                var buffer = buffers[i].Value;
                // A buff without a script has no property table.
                if (buffer.Table == null)
                {
                    continue;
                }
                sum += buffer[property];
            }
            return sum;
        }

        /// <summary>
        /// The buffs as they are now, safe to walk while handlers add or remove buffs.
        /// </summary>
        public BattleBuffer[] ToArray()
        {
            var result = new BattleBuffer[buffers.Count];
            for (int i = 0; i < buffers.Count; i++)
            {
                result[i] = buffers[i].Value;
            }
            return result;
        }

        public void Dispose()
        {
            foreach (var pair in buffers)
            {
                pair.Value.Finished -= OnFinished;
                pair.Value.Dispose();
            }
            buffers.Clear();
            foreach (var buffer in released)
            {
                buffer.Dispose();
            }
            released.Clear();
        }

        public IEnumerator<KeyValuePair<string, BattleBuffer>> GetEnumerator()
        {
            return buffers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private int IndexOf(string id)
        {
            return buffers.FindIndex(pair => pair.Key == id);
        }

        private void OnFinished(string id)
        {
            Remove(id);
        }

        /// <summary>
        /// Marks the start of an event on the buffs. A buff removed meanwhile (a script finishing or
        /// removing it) leaves the collection at once, but its table lives on until EndEvent, as
        /// its script may still be running.
        /// </summary>
        public void BeginEvent()
        {
            running++;
        }

        /// <summary>
        /// Marks the end of an event; once no event runs, the removed buffs are released.
        /// </summary>
        public void EndEvent()
        {
            if (running > 0)
            {
                running--;
            }
            if (running > 0 || released.Count == 0)
            {
                return;
            }
            var done = released.ToArray();
            released.Clear();
            foreach (var buffer in done)
            {
                buffer.Dispose();
            }
        }

        private void Release(BattleBuffer buffer)
        {
            if (running > 0)
            {
                released.Add(buffer);
            }
            else
            {
                buffer.Dispose();
            }
        }

        /// <summary>
        /// Writes "count" the way a script would, through the table's __newindex, so the value
        /// lands in the tracked table and a 0 finishes the buff.
        /// </summary>
        private static void SetCount(BattleBuffer buffer, int count)
        {
            var newIndex = buffer.Table?.MetaTable?.Get("__newindex");
            if (newIndex == null || newIndex.IsNil())
            {
                return;
            }
            BattleBuffer.SharedRuntime.Call(newIndex, buffer.Table, "count", count);
        }
    }
}
