namespace Fenratro.Data
{
    public enum AchievementMode
    {
        OneGame,
    }

    public enum AchievementType
    {
        // 0 is an ordinary achievement.
        Collection = 1,
    }
}
