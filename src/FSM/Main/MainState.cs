/*
 * Common base that ties main-flow states to MainStateMachine as their owner.
 */
using Fenratro.Flow;

namespace Fenratro.FSM.Main
{
    public class MainState : GameState<MainStateMachine>
    {
    }
}
