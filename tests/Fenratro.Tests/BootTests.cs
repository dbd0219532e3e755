/*
 * Boots the game from a copied folder and checks start-up: the first run writes default settings,
 * a saved change is read at the next boot, and an empty settings file brings the defaults back. It
 * also checks that a new game's loading hint holds, that a group reset touches only its group,
 * that a config file overrides GameConfig statics and that the logger filters by level. Tests that
 * change statics or the console restore them in finally blocks, because those values outlive a
 * test.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class BootTests
    {
        [Fact]
        public void FirstStartWritesTheDefaultSettingsAndAChangedValueIsReadAtTheNextStart()
        {
            using (var folder = new GameFolder())
            {
                // The folder copy leaves out the settings file, so this first boot finds none and
                // has to write the defaults, BGMVolume 80 among them.
                folder.Boot();
                Assert.True(File.Exists(SystemSetting.FileName));
                Assert.Equal(80f, Game.Setting.BGMVolume);

                Game.Setting.BGMVolume = 35f;
                Game.Setting.SaveToFile();
                // Host.Reset between boots gives the next Boot a fresh start, so the 35 seen
                // afterwards can only come from the saved file.
                Host.Reset();
                folder.Boot();

                Assert.Equal(35f, Game.Setting.BGMVolume);

                // An empty file is taken as missing: the defaults again.
                File.WriteAllText(SystemSetting.FileName, "");
                Host.Reset();
                folder.Boot();
                Assert.Equal(80f, Game.Setting.BGMVolume);
            }
        }

        [Fact]
        public void ANewGamesLoadingScreenShowsAHintThatStaysForItsSeconds()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                // The click sits inside the StepUntil condition, so it is tried each step until
                // the main menu offers NewGame, within 200 steps.
                Assert.True(Host.StepUntil(() => Host.Click("NewGame"), 200));
                Assert.True(Host.StepUntil(() => Host.Screen().Contains("hintText: "), 60));
                string hint = HintLine();
                // Thirty steps after the hint first appears, the same line must still be on
                // screen. A hint that changed every frame would fail here.
                Host.Step(30);
                Assert.Equal(hint, HintLine());
            }
        }

        /// <summary>
        /// Returns the first screen line that mentions hintText, or null when none does, as
        /// Array.Find does.
        /// </summary>
        private static string HintLine() => Array.Find(Host.Screen().Split('\n'), line => line.Contains("hintText"));

        [Fact]
        public void DefaultOfAGroupResetsOnlyThatGroup()
        {
            var setting = SystemSetting.Default();
            setting.BGMVolume = 10f;
            setting.VoiceVolume = 10f;
            setting.FootstepVolume = 10f;
            setting.CameraSpeed = 3f;

            // Only the Audio group is reset. BGM and voice return to 80 and 60, but the footstep
            // volume keeps its 10, so Default(Audio) does not reset it, and CameraSpeed keeps its
            // 3.
            setting.Default(SettingGroup.Audio);

            Assert.Equal(80f, setting.BGMVolume);
            Assert.Equal(60f, setting.VoiceVolume);
            Assert.Equal(10f, setting.FootstepVolume);
            Assert.Equal(3f, setting.CameraSpeed);
        }

        [Fact]
        public void ConfigFileOverwritesTheGameConfigStatics()
        {
            using (var folder = new GameFolder())
            {
                var before = GameConfig.SaveFileMaxCount;
                File.WriteAllText(GameConfig.ConfigName, "{ \"SaveFileMaxCount\": 7 }");
                try
                {
                    folder.Boot();
                    Assert.Equal(7, GameConfig.SaveFileMaxCount);
                }
                finally
                {
                    // SaveFileMaxCount is static and outlives the test, so the value from before
                    // the boot is put back even when an assert fails.
                    GameConfig.SaveFileMaxCount = before;
                }
            }
        }

        [Fact]
        public void LoggerPrintsAMessageOnlyAtOrBelowTheConfiguredLevel()
        {
            var before = GameConfig.LogLevel;
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // At INFO a MESSAGE line prints and a DEBUG line does not. At NONE a warning is
                // silent, while LogError still prints.
                GameConfig.LogLevel = Logger.LogLevel.INFO;
                Logger.Log("shown", Logger.LogLevel.MESSAGE);
                Logger.Log("hidden", Logger.LogLevel.DEBUG);
                GameConfig.LogLevel = Logger.LogLevel.NONE;
                Logger.LogWarning("quiet warning");
                Logger.LogError("always");
            }
            finally
            {
                Console.SetOut(console);
                GameConfig.LogLevel = before;
            }
            var text = output.ToString();
            Assert.Contains("shown", text);
            Assert.DoesNotContain("hidden", text);
            Assert.DoesNotContain("quiet warning", text);
            Assert.Contains("always", text);
        }
    }
}
