// Stand-in for BehaviourMachine: events, named on a machine's blackboard, that move a state machine along its transitions.
using System;
using UnityEngine;

namespace BehaviourMachine
{
    /// <summary>An event of a state machine: a name and an id, unique in the process.</summary>
    public class FsmEvent
    {
        private static int lastId = GlobalBlackboard.FINISHED;

        public string name;

        public int id { get; private set; }

        internal FsmEvent(string name, int id)
        {
            this.name = name;
            this.id = id;
        }

        internal static FsmEvent Create() => new FsmEvent(null, ++lastId);
    }

    /// <summary>The events every blackboard knows.</summary>
    public static class GlobalBlackboard
    {
        /// <summary>The id of the event named "FINISHED".</summary>
        public const int FINISHED = 1;

        internal static readonly FsmEvent[] fsmEvents = { new FsmEvent("FINISHED", FINISHED) };
    }

    /// <summary>
    /// The events of one machine (and of its states), on the machine's object, so that a cloned
    /// machine keeps them. A name is looked up here first, then among the global events.
    /// </summary>
    public class Blackboard : MonoBehaviour
    {
        public FsmEvent[] fsmEvents = new FsmEvent[0];

        /// <summary>The event of that name, or null when there is none.</summary>
        public FsmEvent GetFsmEvent(string name)
        {
            return Array.Find(fsmEvents, e => e.name == name) ?? Array.Find(GlobalBlackboard.fsmEvents, e => e.name == name);
        }

        /// <summary>A new event with a fresh id and no name yet.</summary>
        public FsmEvent AddFsmEvent()
        {
            var e = FsmEvent.Create();
            Array.Resize(ref fsmEvents, fsmEvents.Length + 1);
            fsmEvents[fsmEvents.Length - 1] = e;
            return e;
        }

        /// <summary>Removes the event at that index of fsmEvents; an index out of range is ignored.</summary>
        public void RemoveFsmEvent(int index)
        {
            if (index < 0 || index >= fsmEvents.Length) return;
            var list = new System.Collections.Generic.List<FsmEvent>(fsmEvents);
            list.RemoveAt(index);
            fsmEvents = list.ToArray();
        }

        internal FsmEvent GetOrAddFsmEvent(string name)
        {
            var e = GetFsmEvent(name);
            if (e == null)
            {
                e = AddFsmEvent();
                e.name = name;
            }
            return e;
        }
    }
}
