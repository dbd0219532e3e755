using Fenratro.Events;
using UnityEngine;

namespace Fenratro.FSM.Player
{
    /// <summary>
    /// Builds in code the player's state machine that the player prefab held: the machine with its
    /// sprint gauge (Thrust) and states on one object, and the transitions that the event names
    /// lead along. Every moving state can be parked by EMPTY; only EMPTY_FINISHED (Resume) leaves
    /// the parked state.
    /// </summary>
    public static class PlayerStateMachineBuilder
    {
        /// <summary>
        /// Creates the machine on a new child of root, named PlayerStateMachine, and activates it:
        /// it starts parked in EmptyState. Its Start needs the player entity and the body tagged
        /// "Player"; the kernel injects it afterwards (Loading, before Resume), since Initialize
        /// reads what Awake and Start set up.
        /// </summary>
        public static PlayerStateMachine Build(GameObject root)
        {
            var go = new GameObject(nameof(PlayerStateMachine));
            go.SetActive(false);
            go.transform.SetParent(root.transform, false);

            var fsm = go.AddComponent<PlayerStateMachine>();
            go.AddComponent<Thrust>();
            // A serialized event starts empty, as the prefab's does.
            fsm.Falled = new FloatEvent();
            fsm.groundMask = LayerMask.GetMask("Default", "Ground");
            fsm.forwardMask = LayerMask.GetMask("Default", "Ground");
            fsm.waterLayer = LayerMask.GetMask("Water");

            // The first state added is the start state.
            var empty = fsm.AddState(go.AddComponent<EmptyState>());
            var idle = fsm.AddState(go.AddComponent<Idle>());
            var move = fsm.AddState(go.AddComponent<Move>());
            var brakes = fsm.AddState(go.AddComponent<Brakes>());
            var beginJump = fsm.AddState(go.AddComponent<BeginJump>());
            var jump = fsm.AddState(go.AddComponent<Jump>());
            var fall = fsm.AddState(go.AddComponent<Fall>());
            var falled = fsm.AddState(go.AddComponent<Falled>());
            var water = fsm.AddState(go.AddComponent<WaterMove>());
            var steal = fsm.AddState(go.AddComponent<Steal>());

            fsm.AddTransition(empty, PlayerStateMachine.EMPTY_FINISHED, idle);

            fsm.AddTransition(idle, PlayerStateMachine.MOVE, move);
            fsm.AddTransition(idle, PlayerStateMachine.JUMP, beginJump);
            fsm.AddTransition(idle, PlayerStateMachine.FALL, fall);
            fsm.AddTransition(idle, PlayerStateMachine.WATER, water);
            fsm.AddTransition(idle, PlayerStateMachine.STEAL, steal);

            fsm.AddTransition(move, PlayerStateMachine.FINISHED, idle);
            fsm.AddTransition(move, PlayerStateMachine.BRAKES, brakes);
            fsm.AddTransition(move, PlayerStateMachine.JUMP, beginJump);
            fsm.AddTransition(move, PlayerStateMachine.FALL, fall);
            fsm.AddTransition(move, PlayerStateMachine.WATER, water);
            fsm.AddTransition(move, PlayerStateMachine.STEAL, steal);

            fsm.AddTransition(brakes, PlayerStateMachine.FINISHED, idle);
            fsm.AddTransition(brakes, PlayerStateMachine.MOVE, move);
            fsm.AddTransition(brakes, PlayerStateMachine.JUMP, beginJump);
            fsm.AddTransition(brakes, PlayerStateMachine.FALL, fall);
            fsm.AddTransition(brakes, PlayerStateMachine.WATER, water);

            // BeginJump gives the jump velocity and sends JUMP; the rise ends after jumpTime.
            fsm.AddTransition(beginJump, PlayerStateMachine.JUMP, jump);
            fsm.AddTransition(jump, PlayerStateMachine.FINISHED, fall);

            // Landing; a fall that lasts over three seconds may jump again.
            fsm.AddTransition(fall, PlayerStateMachine.FINISHED, falled);
            fsm.AddTransition(fall, PlayerStateMachine.JUMP, beginJump);
            fsm.AddTransition(fall, PlayerStateMachine.WATER, water);
            fsm.AddTransition(falled, PlayerStateMachine.FINISHED, idle);

            fsm.AddTransition(water, PlayerStateMachine.FINISHED, idle);
            fsm.AddTransition(water, PlayerStateMachine.FALL, fall);

            fsm.AddTransition(steal, PlayerStateMachine.FINISHED, idle);

            foreach (var state in new PlayerState[] { idle, move, brakes, beginJump, jump, fall, falled, water, steal })
            {
                fsm.AddTransition(state, PlayerStateMachine.EMPTY, empty);
            }

            go.SetActive(true);
            return fsm;
        }
    }
}
