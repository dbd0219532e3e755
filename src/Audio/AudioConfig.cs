/*
 * Builds the audio lookup data once, at construction: each area's music list keyed by its area
 * key, an empty sound-effect map, and the base folders for background music and sound effects.
 */
using System.Collections.Generic;
using Fenratro.Data;

namespace Fenratro.Audio
{
    public class AudioConfig : IAudioConfig
    {
        public Dictionary<string, List<string>> AreaMappingBGM { get; }

        public string BackgroundMusicPath { get; }

        public Dictionary<string, List<string>> IDMappingSoundEffect { get; }

        public string SoundEffectPath { get; }

        public AudioConfig()
        {
            AreaMappingBGM = new Dictionary<string, List<string>>();
            var areas = Game.Data.Get<AreaItem>();
            foreach(var pair in areas)
            {
                // Dictionary.Add throws if the area data yields the same key twice, so each key
                // from Game.Data must be unique.
                AreaMappingBGM.Add(pair.Key, pair.Value.Music);
            }

            IDMappingSoundEffect = new Dictionary<string, List<string>>();
            BackgroundMusicPath = GameConfig.BGMPath;
            SoundEffectPath = "Resources_Audio/SoundEffect/";
        }
    }
}
