namespace Fenratro.Audio
{
    /// <summary>
    /// The audio channels, each with its own volume setting and mixer group.
    /// </summary>
    public enum GameAudioType
    {
        Bgm,
        SoundEffect,
        Ambient,
        Voice,
        Footstep,
    }

    public enum AudioEffectType
    {
    }
}
