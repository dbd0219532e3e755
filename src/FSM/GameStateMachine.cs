using System;
using BehaviourMachine;
using Ninject;

namespace Fenratro.FSM
{
    /// <summary>
    /// Base of the game's state machines. Besides the events of BehaviourMachine it carries the
    /// arguments of the last event sent with some (eventArgs) and the state left last
    /// (lastEnabledState). Injecting the machine injects its states too (Initialize), so a machine
    /// and its states are ready once the kernel has injected the machine.
    /// </summary>
    public abstract class GameStateMachine : StateMachine, IInitializable
    {
        [Inject]
        public IKernel kernel { protected get; set; }

        /// <summary>
        /// The arguments given with the last event sent by SendEvent(string, EventArgs); the state
        /// that event enters reads them.
        /// </summary>
        public EventArgs eventArgs { get; private set; }

        /// <summary>
        /// The state the machine left last: while a state is current, the one before it.
        /// </summary>
        public InternalStateBehaviour lastEnabledState { get; private set; }

        /// <summary>
        /// Sends the named event with its arguments, kept in eventArgs for the state it enters.
        /// </summary>
        public bool SendEvent(string eventName, EventArgs args)
        {
            eventArgs = args;
            return SendEvent(eventName);
        }

        /// <summary>
        /// Called by the kernel after it has injected the machine: injects each of its states, so
        /// injecting the machine again injects them again.
        /// </summary>
        public virtual void Initialize()
        {
            foreach (var state in states)
            {
                if (state && state != this)
                {
                    kernel.Inject(state);
                }
            }
        }

        protected override void OnDisableState(InternalStateBehaviour childState)
        {
            lastEnabledState = childState;
            base.OnDisableState(childState);
        }
    }
}
