/*
 * Read-only audio settings: music and sound-effect paths, plus string lists keyed by area or
 * effect id.
 */
using System.Collections.Generic;

namespace Fenratro.Audio
{
    public interface IAudioConfig
    {
        Dictionary<string, List<string>> AreaMappingBGM { get; }

        string BackgroundMusicPath { get; }

        Dictionary<string, List<string>> IDMappingSoundEffect { get; }

        string SoundEffectPath { get; }
    }
}
