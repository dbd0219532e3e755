namespace Fenratro.Data
{
    public enum NpcStatus
    {
        // 0 is the ordinary state, so an NPC whose status is never set is neither dead nor asleep.
        Dead = 1,
        Sleeping = 2,
    }
}
