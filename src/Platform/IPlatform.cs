namespace Fenratro.Platform
{
    /// <summary>
    /// The platform the game runs on: its account, achievements and word filter, with its save
    /// storage and mods. Initialize answering false stops the game.
    /// </summary>
    public interface IPlatform : ICloudFileStorage, ICloudModManager
    {
        string PlayerName { get; }

        bool Initialize();

        bool SetAchievement(string id, int current_value, int max_value);

        bool ClearAchievement(string id);

        AchievementSaveData LoadAchievementFile(string filename);

        bool SaveAchievementFile(AchievementSaveData data, string filename);

        bool CheckWordLegality(string word);
    }
}
