using BehaviourMachine;
using UnityEngine;

namespace Fenratro.FSM.Main
{
    /// <summary>
    /// Builds in code the main state machine that the first scene held: the machine and its states
    /// on one object (Game.FSM.GetComponent&lt;Battle&gt;() finds the battle state there), and the
    /// transitions that the event names lead along.
    /// </summary>
    public static class MainStateMachineBuilder
    {
        private const string FINISHED = "FINISHED";

        /// <summary>
        /// Creates the machine on a new child of root, named MainStateMachine, and leaves that
        /// object inactive so that no state runs before injection: Kernel.Inject(machine) injects
        /// the machine and its states, then SetActive(true) enters Movie.
        /// </summary>
        public static MainStateMachine Build(GameObject root)
        {
            var go = new GameObject(nameof(MainStateMachine));
            go.SetActive(false);
            go.transform.SetParent(root.transform, false);

            var fsm = go.AddComponent<MainStateMachine>();
            // The first state added is the start state.
            var movie = fsm.AddState(go.AddComponent<Movie>());
            var mainMenu = fsm.AddState(go.AddComponent<MainMenu>());
            var newGame = fsm.AddState(go.AddComponent<NewGame>());
            var loadGame = fsm.AddState(go.AddComponent<LoadGame>());
            var loading = fsm.AddState(go.AddComponent<Loading>());
            var inGame = fsm.AddState(go.AddComponent<InGame>());
            var uiOpen = fsm.AddState(go.AddComponent<UIOpen>());
            var battle = fsm.AddState(go.AddComponent<Battle>());
            var performance = fsm.AddState(go.AddComponent<Performance>());
            var teleporter = fsm.AddState(go.AddComponent<Teleporter>());
            var empty = fsm.AddState(go.AddComponent<Empty>());

            // Title flow.
            fsm.AddTransition(movie, FINISHED, mainMenu);
            fsm.AddTransition(mainMenu, GameBlackboard.NewGame, newGame);
            fsm.AddTransition(mainMenu, GameBlackboard.LoadGame, loadGame);
            fsm.AddTransition(newGame, FINISHED, loading);
            fsm.AddTransition(loadGame, MainStateMachine.LOADING, loading);
            fsm.AddTransition(loadGame, FINISHED, mainMenu);
            fsm.AddTransition(loading, FINISHED, inGame);

            // Forms over the world: UITalk and UIRest send UIOPEN when shown and FINISHED when closed.
            fsm.AddTransition(inGame, MainStateMachine.UIOPEN, uiOpen);
            fsm.AddTransition(uiOpen, FINISHED, inGame);

            // Battles: from a flow node (also after a talk, or ending a cutscene); BATTLE_END returns.
            fsm.AddTransition(inGame, MainStateMachine.BATTLE, battle);
            fsm.AddTransition(uiOpen, MainStateMachine.BATTLE, battle);
            fsm.AddTransition(performance, MainStateMachine.BATTLE, battle);
            fsm.AddTransition(battle, MainStateMachine.BATTLE_END, inGame);

            // Cutscenes: from the world, a talk, or a battle's closing movie; PERFORMANCEEND returns.
            fsm.AddTransition(inGame, MainStateMachine.PERFORMANCE, performance);
            fsm.AddTransition(uiOpen, MainStateMachine.PERFORMANCE, performance);
            fsm.AddTransition(battle, MainStateMachine.PERFORMANCE, performance);
            fsm.AddTransition(performance, MainStateMachine.PERFORMANCEEND, inGame);

            // Teleporters.
            fsm.AddTransition(inGame, MainStateMachine.TELEPORTER, teleporter);
            fsm.AddTransition(uiOpen, MainStateMachine.TELEPORTER, teleporter);
            fsm.AddTransition(teleporter, MainStateMachine.TELEPORTER_END, inGame);

            // Loading a save from the game's load menu (Game.Load sends LOADING).
            fsm.AddTransition(inGame, MainStateMachine.LOADING, loading);
            fsm.AddTransition(battle, MainStateMachine.LOADING, loading);

            // MainStateMachine.QuitGame: EMPTY parks the game, TITLE or LOADING goes on from there.
            fsm.AddTransition(inGame, MainStateMachine.EMPTY, empty);
            fsm.AddTransition(uiOpen, MainStateMachine.EMPTY, empty);
            fsm.AddTransition(battle, MainStateMachine.EMPTY, empty);
            fsm.AddTransition(performance, MainStateMachine.EMPTY, empty);
            fsm.AddTransition(empty, MainStateMachine.TITLE, mainMenu);
            fsm.AddTransition(empty, MainStateMachine.LOADING, loading);

            // A battle lost for good ends the game: the world is left, then back to the title menu.
            fsm.AddTransition(empty, MainStateMachine.GAMEOVER, mainMenu);

            return fsm;
        }
    }
}
