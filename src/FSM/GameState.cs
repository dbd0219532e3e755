using BehaviourMachine;

namespace Fenratro.FSM
{
    /// <summary>
    /// A state of a GameStateMachine of type T; fsm is that machine. The machine enables the state
    /// while it is current, so OnEnable is the entry and OnDisable the exit.
    /// </summary>
    public abstract class GameState<T> : InternalStateBehaviour where T : GameStateMachine
    {
        protected T fsm => parent as T;

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }
    }
}
