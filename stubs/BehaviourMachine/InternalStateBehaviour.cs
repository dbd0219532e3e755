// Stand-in for BehaviourMachine: a state (a behaviour enabled by its machine) and its transitions.
using System;
using UnityEngine;

namespace BehaviourMachine
{
    /// <summary>Leads from a state to its destination when the event with id eventID comes.</summary>
    public class StateTransition
    {
        public int eventID;
        public InternalStateBehaviour destination;
    }

    /// <summary>
    /// A state of a StateMachine: a behaviour that its machine enables while it is the current state
    /// and disables otherwise. It may be on the machine's object or on a child of it.
    /// </summary>
    public abstract class InternalStateBehaviour : MonoBehaviour
    {
        public StateTransition[] transitions = new StateTransition[0];

        [NonSerialized]
        internal StateMachine parentMachine;

        /// <summary>The machine this state belongs to (for a clone, found among the machines above it).</summary>
        public StateMachine parent
        {
            get
            {
                if (!parentMachine)
                {
                    foreach (var machine in GetComponentsInParent<StateMachine>(true))
                    {
                        if (machine != this && machine.states.Contains(this))
                        {
                            parentMachine = machine;
                            break;
                        }
                    }
                }
                return parentMachine;
            }
        }

        /// <summary>The blackboard of the machine, where event names are looked up.</summary>
        public virtual Blackboard blackboard => parent ? parent.blackboard : null;

        /// <summary>Adds a transition on that event; its destination is set by the caller.</summary>
        public StateTransition AddTransition(int eventID)
        {
            var transition = new StateTransition { eventID = eventID };
            Array.Resize(ref transitions, transitions.Length + 1);
            transitions[transitions.Length - 1] = transition;
            return transition;
        }

        public void RemoveTransition(StateTransition transition)
        {
            transitions = Array.FindAll(transitions, t => t != transition);
        }

        /// <summary>
        /// Called with each event sent to the machine while this is its current state: follows the
        /// first transition on that event and answers true, or answers false when there is none.
        /// </summary>
        public virtual bool ProcessEvent(int eventId)
        {
            var machine = parent;
            if (!machine || machine.enabledState != this) return false;
            var transition = Array.Find(transitions, t => t.eventID == eventId && t.destination);
            if (transition == null) return false;
            machine.ChangeState(transition.destination);
            return true;
        }

        /// <summary>Sends the event to the machine; answers whether a transition was taken.</summary>
        public virtual bool SendEvent(int eventId)
        {
            var machine = parent;
            return machine && machine.SendEvent(eventId);
        }

        /// <summary>Sends the event of that name; a name the blackboard does not know is ignored.</summary>
        public virtual bool SendEvent(string eventName)
        {
            var board = blackboard;
            var e = board ? board.GetFsmEvent(eventName) : null;
            return e != null && SendEvent(e.id);
        }
    }
}
