namespace Fenratro.Features
{
    /// <summary>
    /// The NPC walks its way points to the last one and then back to the first, to and fro; the
    /// vehicle's IsReverse tells which way it is going.
    /// </summary>
    public class ReverseStrategy : NpcMoveStrategy
    {
        private int index = -1;

        public ReverseStrategy(NpcMoveComponent vehicle)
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
            if (index < 0)
            {
                index = NearestPoint(points);
            }
            else if (points.Count > 1)
            {
                if (!vehicle.IsReverse && index >= points.Count - 1)
                {
                    vehicle.IsReverse = true;
                }
                else if (vehicle.IsReverse && index <= 0)
                {
                    vehicle.IsReverse = false;
                }
                index += vehicle.IsReverse ? -1 : 1;
            }
            SetTarget(points[index]);
        }
    }
}
