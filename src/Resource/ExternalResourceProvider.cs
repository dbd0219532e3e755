using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Fenratro.Resource
{
    /// <summary>
    /// Loads files from disk: the current mod's folder first, then the working folder. Text and
    /// bytes come as TextAssets and WAV files as AudioClips; other asset types are left to the
    /// next provider.
    /// </summary>
    public class ExternalResourceProvider : ObjectResourceProvider
    {
        private Mod.IModManager modManager;

        /// <summary>One clip per file, as the engine hands back one asset per path.</summary>
        private readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

        public ExternalResourceProvider(ICoroutineRunner runner, Mod.IModManager modManager) : base(runner)
        {
            this.modManager = modManager;
        }

        private string FindFile(string path)
        {
            string modPath = modManager.GetCurrentModPath();
            if (!string.IsNullOrEmpty(modPath) && File.Exists(Path.Combine(modPath, path)))
                return Path.Combine(modPath, path);
            return File.Exists(path) ? path : null;
        }

        public override T Load<T>(string path)
        {
            string file = FindFile(path);
            if (file == null)
                return null;
            if (typeof(T) == typeof(AudioClip))
            {
                AudioClip clip;
                if (!clips.TryGetValue(file, out clip) || clip == null)
                    clips[file] = clip = LoadWave(file);
                return clip as T;
            }
            if (!typeof(T).IsAssignableFrom(typeof(TextAsset)))
                return null;
            return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileNameWithoutExtension(file) } as T;
        }

        /// <summary>
        /// A clip of the length a PCM WAV file's header gives; null for any other file.
        /// </summary>
        private static AudioClip LoadWave(string file)
        {
            var bytes = File.ReadAllBytes(file);
            if (bytes.Length < 44 || System.Text.Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF")
                return null;
            int channels = System.BitConverter.ToInt16(bytes, 22);
            int frequency = System.BitConverter.ToInt32(bytes, 24);
            int bits = System.BitConverter.ToInt16(bytes, 34);
            int samples = System.BitConverter.ToInt32(bytes, 40) / (channels * bits / 8);
            return AudioClip.Create(Path.GetFileNameWithoutExtension(file), samples, channels, frequency, false);
        }

        public override byte[] LoadBytes(string path)
        {
            string file = FindFile(path);
            return file == null ? null : File.ReadAllBytes(file);
        }

        public override bool CheckHasResource(string path)
        {
            return FindFile(path) != null;
        }
    }
}
