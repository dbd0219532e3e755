namespace Fenratro.Data
{
    public enum GameDifficulty
    {
        None,
        Easy,
        Normal,
        Hard,
        Master,
    }

    public enum Difficult
    {
        // UITargetEntity casts a GameDifficulty to this type and compares, so the values match.
        Hard = (int)GameDifficulty.Hard,
    }
}
