using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The NPC walks from one of its way points to another picked at random.
    /// </summary>
    public class RandomPointStrategy : NpcMoveStrategy
    {
        private int index = -1;

        public RandomPointStrategy(NpcMoveComponent vehicle)
            : base(vehicle)
        {
        }

        public override void FindNextPath()
        {
            var points = vehicle.item?.Points;
            if (points == null || points.Count == 0)
            {
                hasTarget = false;
                return;
            }
            int next = Random.Range(0, points.Count);
            // With more than one point the NPC never picks the point it stands on.
            if (points.Count > 1 && next == index)
            {
                next = (next + 1 + Random.Range(0, points.Count - 1)) % points.Count;
            }
            index = next;
            SetTarget(points[index]);
        }
    }
}
