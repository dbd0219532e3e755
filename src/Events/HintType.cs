namespace Fenratro.Events
{
    /// <summary>
    /// The kind of a notice for the player, which picks its text.
    /// </summary>
    public enum HintType
    {
        Inventory,
        LevelUp,
        TeammateFriendly,
        TeamFull,
        TeammmateJoin,
        TeammmateLeave,
        NicknameUnlocked,
        AchievementStart,
        StealTooFar,
    }
}
