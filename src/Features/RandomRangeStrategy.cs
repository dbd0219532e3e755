using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// The NPC wanders to random spots within the strategy's range around its first position.
    /// </summary>
    public class RandomRangeStrategy : NpcMoveStrategy
    {
        public RandomRangeStrategy(NpcMoveComponent vehicle)
            : base(vehicle)
        {
        }

        public override void FindNextPath()
        {
            float range = vehicle.item != null ? vehicle.item.Range : 0f;
            if (range <= 0f)
            {
                hasTarget = false;
                return;
            }
            Vector2 offset = Random.insideUnitCircle * range;
            Vector3 origin = vehicle.OriginalPoition;
            SetTarget(new Vector3(origin.x + offset.x, origin.y, origin.z + offset.y));
        }
    }
}
