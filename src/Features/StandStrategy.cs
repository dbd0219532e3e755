namespace Fenratro.Features
{
    /// <summary>
    /// The NPC stays where it is.
    /// </summary>
    public class StandStrategy : NpcMoveStrategy
    {
        public StandStrategy(NpcMoveComponent vehicle)
            : base(vehicle)
        {
        }

        public override void FindNextPath()
        {
            hasTarget = false;
        }
    }
}
