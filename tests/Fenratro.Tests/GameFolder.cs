using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenratro.Tests
{
    /// <summary>
    /// A fresh copy of the repository's game folder as the working folder, with the engine
    /// stand-in reset, as the start would run it.
    /// </summary>
    public sealed class GameFolder : IDisposable
    {
        private readonly string previous = Directory.GetCurrentDirectory();

        public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "fenratro-" + Guid.NewGuid().ToString("N"));

        public GameFolder()
        {
            Copy(FindGameFolder(), Path);
            Directory.SetCurrentDirectory(Path);
            Host.Reset();
        }

        /// <summary>Runs the body with the console written into a buffer, which it returns.</summary>
        public static string CaptureLog(Action body)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                body();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>Creates the root object with the boot component, as the start does.</summary>
        public Game Boot() => new GameObject(GameConfig.MainGameObjectName).AddComponent<Game>();

        public void Dispose()
        {
            Host.Reset();
            Directory.SetCurrentDirectory(previous);
            Directory.Delete(Path, true);
        }

        private static string FindGameFolder()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(System.IO.Path.Combine(dir.FullName, "game", "Config.json"))) return System.IO.Path.Combine(dir.FullName, "game");
            throw new DirectoryNotFoundException("game folder");
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
                if (System.IO.Path.GetFileName(file) != SystemSetting.FileName && System.IO.Path.GetFileName(file) != AchievementManager.FileName) File.Copy(file, System.IO.Path.Combine(to, System.IO.Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from))
                if (System.IO.Path.GetFileName(dir) != "SaveData") Copy(dir, System.IO.Path.Combine(to, System.IO.Path.GetFileName(dir)));
        }
    }
}
