using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// How an NPC vehicle walks. A strategy picks way points (FindNextPath); CalculatePosition
    /// walks the vehicle straight towards the current one at its MaxSpeed, turns the model to the
    /// walking direction and keeps it on the vehicle's position, and asks for the next point on
    /// arrival.
    /// </summary>
    public abstract class NpcMoveStrategy
    {
        /// <summary>
        /// Nearer than this a way point counts as reached.
        /// </summary>
        private const float ArriveDistance = 0.05f;

        protected readonly NpcMoveComponent vehicle;

        protected Vector3 target;

        protected bool hasTarget;

        protected NpcMoveStrategy(NpcMoveComponent vehicle)
        {
            this.vehicle = vehicle;
        }

        /// <summary>
        /// Chooses the next way point, or none to stop.
        /// </summary>
        public abstract void FindNextPath();

        public virtual void CalculatePosition(float elapsedTime)
        {
            if (!hasTarget || vehicle.MaxSpeed <= 0f)
            {
                vehicle.Speed = 0f;
                return;
            }

            Vector3 position = vehicle.Position;
            Vector3 toTarget = target - position;
            float step = vehicle.MaxSpeed * elapsedTime;
            vehicle.Speed = vehicle.MaxSpeed;
            if (toTarget.magnitude <= Mathf.Max(step, ArriveDistance))
            {
                position = target;
                hasTarget = false;
            }
            else
            {
                position += toTarget.normalized * step;
            }
            vehicle.Position = position;
            Place(toTarget);

            if (!hasTarget)
            {
                OnArrived();
            }
        }

        /// <summary>
        /// Lines along the way still to walk, for the scene view.
        /// </summary>
        public virtual void Draw()
        {
            if (hasTarget)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawLine(vehicle.Position, target);
            }
        }

        protected void SetTarget(Vector3 point)
        {
            target = point;
            hasTarget = true;
        }

        /// <summary>
        /// By default an arrived NPC walks on to the next point.
        /// </summary>
        protected virtual void OnArrived()
        {
            FindNextPath();
        }

        /// <summary>
        /// Keeps the model on the vehicle and facing the flat walking direction.
        /// </summary>
        private void Place(Vector3 direction)
        {
            GameObject obj = vehicle.Obj;
            if (obj == null)
            {
                return;
            }
            obj.transform.position = vehicle.Position;
            direction.y = 0f;
            if (direction.sqrMagnitude > 0.0001f)
            {
                obj.transform.forward = direction.normalized;
            }
        }

        /// <summary>
        /// The index of the way point nearest to the vehicle.
        /// </summary>
        protected int NearestPoint(System.Collections.Generic.IList<Vector3> points)
        {
            int nearest = 0;
            float best = float.MaxValue;
            for (int i = 0; i < points.Count; i++)
            {
                float distance = (points[i] - vehicle.Position).sqrMagnitude;
                if (distance < best)
                {
                    best = distance;
                    nearest = i;
                }
            }
            return nearest;
        }
    }
}
