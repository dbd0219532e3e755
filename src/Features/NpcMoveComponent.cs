/*
 * Moves an NPC as a steering vehicle and hands its per-frame behaviour to a strategy object that
 * can be swapped. Each of Stand, OrderWalk, GoToTarget, RandomPoint, RandomRange and Reverse
 * replaces Strategy with a new strategy built around this component. The five walking methods then
 * restore speed and force and ask the strategy for its next path. Update advances the current
 * strategy by the elapsed time and reports the new Position to the proximity token. If no token
 * has been assigned, Update removes this component from its entity instead.
 */
using Bnoerj.AI.Steering;
using UnityEngine;

namespace Fenratro.Features
{
    public class NpcMoveComponent : SimpleVehicle, Artemis.Interface.IComponent
    {
        /// <summary>
        /// Assigned through token. Update needs it to be non-null, or the component removes itself
        /// from its entity.
        /// </summary>
        private ITokenForProximityDatabase<IVehicle> _token;

        internal ITokenForProximityDatabase<IVehicle> token
        {
            get => _token;
            set
            {
                if (value == null)
                {
                    Logger.LogError("NpcMoveComponent token is null，有此錯誤請通知程式 !!");
                }
                _token = value;
            }
        }

        internal MoveItemComponent item;

        internal NpcMoveStrategy Strategy { get; private set; }

        internal bool IsReverse { get; set; }

        /// <summary>
        /// Looked up through the entity's NpcObjectComponent on every read rather than cached.
        /// </summary>
        internal GameObject Obj { get => entity.GetComponent<NpcObjectComponent>().Object; }

        internal Vector3 OriginalPoition { get; private set; }

        private Artemis.Entity entity;
        private string name = string.Empty;

        /// <summary>
        /// The walking values set first are overridden by the Stand call at the end, which zeroes
        /// MaxSpeed and MaxForce, so a new NPC stays still until a walk method is called. The name
        /// and OriginalPoition keep their defaults when the entity has no NpcObjectComponent or
        /// NPC.
        /// </summary>
        public NpcMoveComponent(Artemis.Entity e, Vector3 position, MoveItemComponent item)
        {
            MaxSpeed = 1.25f;
            Speed = 1.25f;
            Radius = 0.35f;
            MaxForce = 4;
            entity = e;
            Position = position;
            this.item = item;
            var npc = entity.GetComponent<NpcObjectComponent>()?.Npc;
            if (npc != null)
            {
                name = npc.Id;
                OriginalPoition = npc.Position;
            }
            Stand();
        }

        public void Update(float currentTime, float elapsedTime)
        {
            if (token != null)
            {
                if (Strategy != null)
                {
                    Strategy.CalculatePosition(elapsedTime);

                    // Runs after CalculatePosition, so the proximity database receives the
                    // position this frame's strategy produced.
                    token.UpdateForNewPosition(Position);
                }
                else
                {
                    Logger.LogError(name + " Strategy == null !!");
                }
            }
            else
            {
                Logger.LogError(entity.GetComponent<NpcObjectComponent>().Npc.Id + " " + GetType().Name + " 壞了，有此錯誤請通知程式 !!");
                entity.RemoveComponent<NpcMoveComponent>();
            }
        }

        public void Stand()
        {
            Strategy = new StandStrategy(this);

            // Zero speed and zero force keep the steering from moving the vehicle while it stands.
            MaxSpeed = 0;
            Radius = 0.35f;
            MaxForce = 0;
        }

        public void OrderWalk()
        {
            Strategy = new OrderWalkerStrategy(this);

            WalkStragtegy();
        }

        public void GoToTarget(Vector3 target, float speed)
        {
            Strategy = new GoToTargetStrategy(this, target);

            WalkStragtegy(speed);
        }

        public void RandomPoint()
        {
            Strategy = new RandomPointStrategy(this);

            WalkStragtegy();
        }

        public void RandomRange()
        {
            Strategy = new RandomRangeStrategy(this);

            WalkStragtegy();
        }

        public void Reverse()
        {
            Strategy = new ReverseStrategy(this);

            WalkStragtegy();
        }

        /// <summary>
        /// Shared tail of every walk method. The speed defaults to 1.25, the constructor's value,
        /// and MaxForce goes back to 4 after Stand zeroed it. FindNextPath runs only after speed
        /// and force are set.
        /// </summary>
        private void WalkStragtegy(float speed = 1.25f)
        {
            MaxSpeed = speed;
            MaxForce = 4;
            Speed = speed;
            Strategy.FindNextPath();
        }

        public void Draw()
        {
            Strategy?.Draw();
        }
    }
}
