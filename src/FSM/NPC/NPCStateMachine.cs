using Artemis;
using Fenratro.Features;
using UnityEngine;

namespace Fenratro.FSM.NPC
{
    /// <summary>
    /// The state machine of a shown NPC, instantiated for it and kept as a component of its entity.
    /// It waits in Begin until FINISHED, then stands (Idle); "MOVE" walks the NPC by its walking
    /// strategy (Walk, again to restart), "INTERRUPT" stops it. Removed from the entity, it
    /// destroys its object. A machine loaded without states builds them itself.
    /// </summary>
    public class NPCStateMachine : GameStateMachine, IGameComponent
    {
        /// <summary>
        /// Whether the NPC turns to the player when talked to.
        /// </summary>
        public bool IsTurn { get; set; }

        private Entity Owner { get; set; }

        private void Awake()
        {
            if (states.Count > 0)
            {
                return;
            }
            var begin = AddState<Begin>();
            var idle = AddState<Idle>();
            var walk = AddState<Walk>();
            startState = begin;
            AddTransition(begin, "FINISHED", idle);
            AddTransition(idle, "MOVE", walk);
            AddTransition(walk, "MOVE", walk);
            AddTransition(walk, "INTERRUPT", idle);
        }

        public void OnEnabled(Entity e)
        {
            Owner = e;
        }

        public void OnDisabled(Entity e)
        {
            Owner = null;
            if (this != null)
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Sets the walking speed the NPC's animator blends with.
        /// </summary>
        private void SetAnimationSpeed(float speed)
        {
            var animation = Owner?.GetComponent<NpcAnimationComponent>();
            if (animation != null && animation.Animator)
            {
                animation.Animator.SetFloat(NpcAnimationComponent.Params.Speed, speed);
            }
        }

        /// <summary>
        /// Before the NPC is ready.
        /// </summary>
        public class Begin : GameState<NPCStateMachine>
        {
        }

        /// <summary>
        /// The NPC stands still.
        /// </summary>
        public class Idle : GameState<NPCStateMachine>
        {
            protected override void OnEnable()
            {
                if (fsm == null)
                {
                    return;
                }
                fsm.Owner?.GetComponent<NpcMoveComponent>()?.Stand();
                fsm.SetAnimationSpeed(0f);
            }
        }

        /// <summary>
        /// The NPC walks by the strategy of its MoveItemComponent.
        /// </summary>
        public class Walk : GameState<NPCStateMachine>
        {
            private NpcMoveComponent move;

            protected override void OnEnable()
            {
                move = fsm?.Owner?.GetComponent<NpcMoveComponent>();
                if (move == null)
                {
                    return;
                }
                var item = fsm.Owner.GetComponent<MoveItemComponent>();
                if (item != null)
                {
                    item.Walk(move);
                }
                else
                {
                    move.Stand();
                }
            }

            private void Update()
            {
                if (move != null && fsm != null)
                {
                    fsm.SetAnimationSpeed(move.Speed);
                }
            }

            protected override void OnDisable()
            {
                move?.Stand();
                move = null;
                fsm?.SetAnimationSpeed(0f);
            }
        }
    }
}
