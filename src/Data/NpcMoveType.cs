namespace Fenratro.Data
{
    /// <summary>
    /// How an NPC walks its way points (MoveTypeItem.Type).
    /// </summary>
    public enum NpcMoveType
    {
        Stand,
        OrderWalk,
        Reverse,
        RandomPoint,
        RandomRange,
    }
}
