/*
 * Walks an NPC to one fixed spot and leaves it standing there; OnArrived sets the arrived flag,
 * which stops FindNextPath from choosing the spot again.
 */
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The NPC walks to one spot and stands there.
    /// </summary>
    public class GoToTargetStrategy : NpcMoveStrategy
    {
        private readonly Vector3 destination;
        private bool arrived;

        public GoToTargetStrategy(NpcMoveComponent vehicle, Vector3 target)
            : base(vehicle)
        {
            destination = target;
        }

        public override void FindNextPath()
        {
            if (arrived)
            {
                // After arrival, a later path request leaves no target, so CalculatePosition keeps
                // the speed at zero.
                hasTarget = false;
                return;
            }
            SetTarget(destination);
        }

        protected override void OnArrived()
        {
            arrived = true;
            vehicle.Speed = 0f;
        }
    }
}
