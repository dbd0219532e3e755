namespace Fenratro
{
    public enum Gender
    {
        Male,
        Female,
        Child,
        無,
    }

    /// <summary>
    /// The kind of a save; its name starts the save file's name (GameConfig.GetSaveFilePath).
    /// </summary>
    public enum SaveType
    {
        Manual,
        Auto,
        Fast,
    }

    /// <summary>
    /// The groups of SystemSetting that SystemSetting.Default(SettingGroup) resets one at a time.
    /// </summary>
    public enum SettingGroup
    {
        Screen,
        Audio,
        Operation,
        Game,
        Vision3D,
    }
}
