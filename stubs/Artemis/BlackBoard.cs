// Stand-in for the Artemis entity-component-system library (not the library): the blackboard of named entries and its triggers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Artemis.Blackboard
{
    /// <summary>Why a trigger is being checked.</summary>
    public enum TriggerStateType
    {
        /// <summary>An entry the trigger watches was set.</summary>
        Change,
        /// <summary>An entry the trigger watches was removed.</summary>
        Remove,
        /// <summary>The trigger was added with AddTrigger(trigger, true).</summary>
        Fire
    }

    /// <summary>
    /// Named entries of any type. Setting or removing an entry checks the triggers that watch its
    /// name, in the order they were added.
    /// </summary>
    public class BlackBoard
    {
        private readonly Dictionary<string, object> entries = new Dictionary<string, object>();
        private readonly Dictionary<string, TriggerCollection> triggers = new Dictionary<string, TriggerCollection>();

        public IReadOnlyDictionary<string, object> EntryList()
        {
            return entries;
        }

        /// <summary>The entry, or null when there is none.</summary>
        public object GetEntry(string name)
        {
            object value;
            return entries.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>The entry as a T (numbers convert between types), or default(T) when there is none.</summary>
        public T GetEntry<T>(string name)
        {
            object value;
            if (!entries.TryGetValue(name, out value) || value == null)
            {
                return default(T);
            }
            if (value is T)
            {
                return (T)value;
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(typeof(T)) && !typeof(T).IsEnum)
            {
                return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            }
            return (T)value;
        }

        public void SetEntry<T>(string name, T value)
        {
            entries[name] = value;
            Check(name, TriggerStateType.Change);
        }

        public void RemoveEntry(string name)
        {
            if (entries.Remove(name))
            {
                Check(name, TriggerStateType.Remove);
            }
        }

        /// <summary>Adds a trigger under each name it watches; with checkNow it is checked at once as Fire.</summary>
        public void AddTrigger(Trigger trigger, bool checkNow = false)
        {
            if (trigger == null)
            {
                throw new ArgumentNullException(nameof(trigger));
            }
            if (trigger.BlackBoard == this)
            {
                return;
            }
            if (trigger.BlackBoard != null)
            {
                throw new InvalidOperationException("The trigger belongs to another blackboard.");
            }
            trigger.BlackBoard = this;
            foreach (string name in trigger.WorldPropertiesMonitored.Distinct())
            {
                TriggerCollection list;
                if (!triggers.TryGetValue(name, out list))
                {
                    list = new TriggerCollection();
                    triggers.Add(name, list);
                }
                list.Items.Add(trigger);
            }
            if (checkNow)
            {
                trigger.Check(TriggerStateType.Fire);
            }
        }

        public void RemoveTrigger(Trigger trigger)
        {
            if (trigger == null || trigger.BlackBoard != this)
            {
                return;
            }
            trigger.BlackBoard = null;
            foreach (string name in trigger.WorldPropertiesMonitored.Distinct())
            {
                TriggerCollection list;
                if (triggers.TryGetValue(name, out list))
                {
                    list.Items.Remove(trigger);
                }
            }
        }

        /// <summary>Every watched name (a name stays once watched) with its triggers.</summary>
        public IReadOnlyDictionary<string, TriggerCollection> TriggerList()
        {
            return triggers;
        }

        /// <summary>The live list of the triggers watching the name, or null if the name was never watched.</summary>
        public TriggerCollection TriggerList(string name)
        {
            TriggerCollection list;
            return triggers.TryGetValue(name, out list) ? list : null;
        }

        private void Check(string name, TriggerStateType state)
        {
            TriggerCollection list;
            if (!triggers.TryGetValue(name, out list))
            {
                return;
            }
            foreach (Trigger trigger in list.Items.ToArray())
            {
                // A callback may have removed a trigger that is still in the copy.
                if (trigger.BlackBoard == this)
                {
                    trigger.Check(state);
                }
            }
        }
    }

    /// <summary>
    /// The triggers watching one name: a live list (Count and the indexer follow removals), while
    /// enumerating and ForEach walk a copy, so a trigger may remove itself on the way.
    /// </summary>
    public sealed class TriggerCollection : IReadOnlyList<Trigger>
    {
        internal readonly List<Trigger> Items = new List<Trigger>();

        public int Count
        {
            get { return Items.Count; }
        }

        public Trigger this[int index]
        {
            get { return Items[index]; }
        }

        public void ForEach(Action<Trigger> action)
        {
            foreach (Trigger trigger in Items.ToArray())
            {
                action(trigger);
            }
        }

        public IEnumerator<Trigger> GetEnumerator()
        {
            return ((IEnumerable<Trigger>)Items.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A condition over blackboard entries with a callback, checked when a watched entry changes.</summary>
    public abstract class Trigger
    {
        protected Trigger(params string[] worldPropertiesMonitored)
        {
            WorldPropertiesMonitored = (worldPropertiesMonitored ?? new string[0]).ToArray();
        }

        /// <summary>The entry names this trigger watches.</summary>
        public IReadOnlyList<string> WorldPropertiesMonitored { get; }

        /// <summary>The blackboard it was added to, or null.</summary>
        public BlackBoard BlackBoard { get; internal set; }

        public void RemoveThisTrigger()
        {
            BlackBoard?.RemoveTrigger(this);
        }

        protected abstract bool CheckConditionToFire(TriggerStateType state);

        protected abstract void CalledOnFire(TriggerStateType state);

        internal void Check(TriggerStateType state)
        {
            if (CheckConditionToFire(state))
            {
                CalledOnFire(state);
            }
        }
    }

    /// <summary>A trigger whose condition reads the blackboard and the state; it fires its callback when the condition holds.</summary>
    public class TriggerMultiCondition : Trigger
    {
        private readonly Func<BlackBoard, TriggerStateType, bool> condition;
        private readonly Action<TriggerStateType> onFire;

        public TriggerMultiCondition(Func<BlackBoard, TriggerStateType, bool> condition, Action<TriggerStateType> onFire, params string[] worldPropertiesMonitored)
            : base(worldPropertiesMonitored)
        {
            this.condition = condition;
            this.onFire = onFire;
        }

        protected override bool CheckConditionToFire(TriggerStateType state)
        {
            return condition == null || condition(BlackBoard, state);
        }

        protected override void CalledOnFire(TriggerStateType state)
        {
            onFire?.Invoke(state);
        }
    }
}
