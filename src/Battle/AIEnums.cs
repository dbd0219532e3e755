namespace Fenratro.Battle
{
    /// <summary>
    /// What a unit's AI means to do this turn.
    /// </summary>
    public enum AIStatus
    {
        Rest,
        Attack,
        Heal,
    }

    /// <summary>
    /// What the AI does with a unit's turn.
    /// </summary>
    public enum Decision
    {
        Attack,
        Move,
        UseItem,
        Rest,
    }
}
