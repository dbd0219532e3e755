namespace Fenratro.Platform
{
    /// <summary>
    /// The achievements file that the platform loads and saves as JSON.
    /// </summary>
    public class AchievementSaveData
    {
    }
}
