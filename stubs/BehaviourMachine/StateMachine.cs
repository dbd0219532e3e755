// Stand-in for BehaviourMachine: the state machine component, which enables one of its states at a time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BehaviourMachine
{
    /// <summary>
    /// A state machine: of its states (behaviours on its object or on children of it) only the current
    /// one, enabledState, is enabled. An event sent to the machine goes to the current state, which
    /// follows its transition on that event; an event without one is ignored. Enabling the machine
    /// enters the state it left when it was disabled, or else startState; disabling it leaves the
    /// current state. A machine may itself be a state of another machine; both then share the
    /// outer machine's blackboard.
    /// Built in code with AddState and AddTransition, best while its object is inactive, so that no
    /// state is enabled before the machine is complete. A clone (Instantiate) keeps the states,
    /// the start state, the transitions (led to the clone's states) and the events.
    /// </summary>
    public class StateMachine : InternalStateBehaviour
    {
        /// <summary>The state entered when the machine is enabled; by default the first state added.</summary>
        public InternalStateBehaviour startState;

        public List<InternalStateBehaviour> states = new List<InternalStateBehaviour>();

        [NonSerialized]
        private Blackboard ownBlackboard;

        [NonSerialized]
        private InternalStateBehaviour leftState;

        [NonSerialized]
        private bool bound;

        /// <summary>The current state, null while the machine is disabled or has not started.</summary>
        public InternalStateBehaviour enabledState { get; private set; }

        public override Blackboard blackboard
        {
            get
            {
                if (parent) return parent.blackboard;
                if (!ownBlackboard) ownBlackboard = GetComponent<Blackboard>() ?? gameObject.AddComponent<Blackboard>();
                return ownBlackboard;
            }
        }

        /// <summary>Makes the behaviour a state of this machine, disabled until the machine enters it.</summary>
        public T AddState<T>(T state) where T : InternalStateBehaviour
        {
            if (!states.Contains(state)) states.Add(state);
            state.parentMachine = this;
            if (state != enabledState) state.enabled = false;
            if (!startState) startState = state;
            return state;
        }

        /// <summary>Adds a state on a new child object named after the type; it wakes disabled.</summary>
        public T AddState<T>() where T : InternalStateBehaviour
        {
            var child = new GameObject(typeof(T).Name);
            child.SetActive(false);
            child.transform.SetParent(transform, false);
            var state = AddState(child.AddComponent<T>());
            child.SetActive(true);
            return state;
        }

        /// <summary>Adds the transition from one state to another on the named event (registered on the blackboard when new).</summary>
        public StateTransition AddTransition(InternalStateBehaviour from, string eventName, InternalStateBehaviour to)
        {
            AddState(from);
            AddState(to);
            var transition = from.AddTransition(blackboard.GetOrAddFsmEvent(eventName).id);
            transition.destination = to;
            return transition;
        }

        /// <summary>
        /// Leaves the current state (disables it, then OnDisableState) and enters the given one
        /// (OnEnableState, then enables it); null only leaves.
        /// </summary>
        public void ChangeState(InternalStateBehaviour state)
        {
            Bind();
            var previous = enabledState;
            if (previous)
            {
                enabledState = null;
                previous.enabled = false;
                OnDisableState(previous);
            }
            enabledState = state;
            if (state)
            {
                OnEnableState(state);
                if (enabledState == state) state.enabled = true;
            }
        }

        /// <summary>Called when the machine has disabled a state it leaves.</summary>
        protected virtual void OnDisableState(InternalStateBehaviour childState) { }

        /// <summary>Called when the machine enters a state, before enabling it.</summary>
        protected virtual void OnEnableState(InternalStateBehaviour childState) { }

        /// <summary>The current state handles the event first; failing that, this machine's own transition as a state of an outer machine.</summary>
        public override bool ProcessEvent(int eventId)
        {
            Bind();
            var current = enabledState;
            return current && current.ProcessEvent(eventId) || base.ProcessEvent(eventId);
        }

        public override bool SendEvent(int eventId) => ProcessEvent(eventId);

        public virtual void OnEnable()
        {
            Bind();
            if (!enabledState) ChangeState(leftState ? leftState : startState);
            leftState = null;
        }

        public virtual void OnDisable()
        {
            leftState = enabledState;
            ChangeState(null);
        }

        public virtual void OnDestroy()
        {
            leftState = null;
        }

        /// <summary>
        /// Once per machine: claims its states, disables all but the current one, and leads
        /// transitions copied from the machine it was cloned from to this machine's states.
        /// </summary>
        private void Bind()
        {
            if (bound) return;
            bound = true;
            foreach (var state in states)
            {
                if (!state) continue;
                state.parentMachine = this;
                if (state != enabledState) state.enabled = false;
                var transitions = state.transitions;
                for (int i = 0; i < transitions.Length; i++)
                {
                    var destination = transitions[i].destination;
                    if (!destination || states.Contains(destination)) continue;
                    var source = destination.parent;
                    int index = source ? source.states.IndexOf(destination) : -1;
                    if (index >= 0 && index < states.Count)
                        transitions[i] = new StateTransition { eventID = transitions[i].eventID, destination = states[index] };
                }
            }
        }
    }
}
