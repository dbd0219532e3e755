/*
 * Root state machine of the main flow. Injected audio, event routing, UI and play-data services
 * feed an AreaEventHandler, which Start builds and ReSetEvent rebuilds. QuitGame pauses the player
 * FSM and sends EMPTY. Entering and leaving child states is logged before the base handling.
 */
using BehaviourMachine;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Flow;
using Ninject;
using UnityEngine;

namespace Fenratro.FSM.Main
{
    public class MainStateMachine : GameStateMachine, IInitializable
    {
        /// <summary>
        /// ReSetEvent replaces the whole instance, so any reference taken earlier still points to
        /// the old handler.
        /// </summary>
        internal AreaEventHandler AreaEventHandler { get; private set; }

        /// <summary>
        /// Set by injection; the getter is private, so only this class reads these services.
        /// </summary>
        [Inject]
        public IAudioManager Audio { private get; set; }

        [Inject]
        public EventRouter EventRouter { private get; set; }

        [Inject]
        public UI.UIManager UI { private get; set; }

        [Inject]
        public GameData PlayData { private get; set; }

        public const string EMPTY = "EMPTY";
        public const string LOADING = "LOADING";
        public const string BATTLE = "BATTLE";
        public const string BATTLE_END = "BATTLE_END";
        public const string UIOPEN = "UIOPEN";
        public const string PERFORMANCE = "PERFORMANCE";
        public const string PERFORMANCEEND = "PERFORMANCEEND";
        public const string TELEPORTER = "TELEPORTER";
        public const string TELEPORTER_END = "TELEPORTER_END";
        public const string GAMEOVER = "GAMEOVER";
        public const string TITLE = "TITLE";

        private void Start()
        {
            // Builds the handler from the injected properties, so they must already be set when
            // Start runs.
            ReSetEvent();
        }

        internal void ReSetEvent()
        {
            AreaEventHandler = new AreaEventHandler(EventRouter, UI, Audio, PlayData);
        }

        public void QuitGame()
        {
            // PlayerFSM may be null, and then no pause happens, but EMPTY is still sent.
            Game.PlayerFSM?.Pause();
            SendEvent(EMPTY);
        }

        protected override void OnEnableState(InternalStateBehaviour childState)
        {
            Logger.Log($"Main 進入 {childState}");
            base.OnEnableState(childState);
        }

        protected override void OnDisableState(InternalStateBehaviour childState)
        {
            Logger.Log($"Main 離開 {childState}");
            base.OnDisableState(childState);
        }
    }
}
