/*
 * Checks the resource chain and what feeds it: files in the game folder, fallbacks at the end of
 * the chain, mods that take precedence once selected, and Lua require resolved through the
 * resources. Each test writes its files before Boot so that they are in place when the game
 * starts.
 */
using System.IO;
using Fenratro.Mod;
using Fenratro.Resource;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ChainFindsGameFilesAndEndsInTheDummyProvider()
        {
            using (var folder = new GameFolder())
            {
                Directory.CreateDirectory("Config");
                File.WriteAllText("Config/Note.txt", "hello");
                folder.Boot();

                Assert.Equal("hello", Game.Resource.Load<TextAsset>("Config/Note.txt").text);
                Assert.Equal("hello", Game.Resource.LoadString("Config/Note.txt"));
                Assert.True(Game.Resource.CheckHasResource("Config/Note.txt"));
                Assert.False(Game.Resource.CheckHasResource("Config/Missing.txt"));
                // Missing assets of these kinds still load something, a prefab named Cube and a
                // 32-pixel-wide texture, while audio comes back null; CheckHasResource above stays
                // false for a missing file.
                Assert.Equal("Cube", Game.Resource.Load<GameObject>("Character/x.prefab").name);
                Assert.Equal(32, Game.Resource.Load<Texture2D>("UI/x.png").width);
                Assert.Null(Game.Resource.Load<AudioClip>("Audio/x.wav"));
            }
        }

        [Fact]
        public void SettingAModMakesTheChainReadItsFilesFirstAndAnUnknownIdIsRefused()
        {
            using (var folder = new GameFolder())
            {
                Directory.CreateDirectory("Mod/Extra/Config");
                File.WriteAllText("Mod/Extra/Mod.config", "{ \"Id\": \"EX\", \"Name\": \"Extra\" }");
                // A broken Mod.config and one without an id are passed over, not the end of the boot.
                Directory.CreateDirectory("Mod/Broken");
                File.WriteAllText("Mod/Broken/Mod.config", "{ \"Id\": ");
                Directory.CreateDirectory("Mod/NoId");
                File.WriteAllText("Mod/NoId/Mod.config", "{ \"Name\": \"No id\" }");
                File.WriteAllText("Mod/Extra/Config/Note.txt", "from the mod");
                Directory.CreateDirectory("Config");
                File.WriteAllText("Config/Note.txt", "from the game");
                folder.Boot();
                Assert.Contains(Game.Mod.GetModInfos(), m => m.Id == "EX" && m.Name == "Extra");

                // SetMod returns a pending result, so steps run until it completes, for at most
                // 100 steps.
                var switching = Game.Mod.SetMod("EX");
                Host.StepUntil(() => switching.IsCompleted, 100);

                Assert.Equal("EX", switching.Result.Id);
                // Once EX is set, its copy of Note.txt wins over the game's, and the choice is
                // saved in the settings file as CurrentMod.
                Assert.Equal("from the mod", Game.Resource.LoadString("Config/Note.txt"));
                Assert.Contains("\"CurrentMod\":\"EX\"", File.ReadAllText(SystemSetting.FileName));

                var unknown = Game.Mod.SetMod("nope");
                // An unknown id falls back to the default mod, both in the result and in the
                // current setting.
                Assert.Equal(ModInfo.DefaultId, unknown.Result.Id);
                Assert.Equal(ModInfo.DefaultId, Game.Setting.CurrentMod);
            }
        }

        [Fact]
        public void LuaRequireReadsABufferModuleThroughTheResources()
        {
            using (var folder = new GameFolder())
            {
                Directory.CreateDirectory("Config/BattleConfig/Buffer");
                File.WriteAllText("Config/BattleConfig/Buffer/poison.txt", "return { turns = 3 }");
                folder.Boot();
                var script = new Script();
                script.Options.ScriptLoader = new LuaScriptLoader(Game.Resource);

                // require('poison') is resolved by the loader to
                // Config/BattleConfig/Buffer/poison.txt, and the returned table's turns field
                // comes back as a number.
                Assert.Equal(3, script.DoString("return require('poison').turns").Number);
            }
        }
    }
}
