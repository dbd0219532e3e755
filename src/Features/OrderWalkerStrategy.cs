namespace Fenratro.Features
{
    /// <summary>
    /// The NPC walks its way points in order from the nearest one, and from the last back to the
    /// first, round and round.
    /// </summary>
    public class OrderWalkerStrategy : NpcMoveStrategy
    {
        private int index = -1;

        public OrderWalkerStrategy(NpcMoveComponent vehicle)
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
            index = index < 0 ? NearestPoint(points) : (index + 1) % points.Count;
            SetTarget(points[index]);
        }
    }
}
