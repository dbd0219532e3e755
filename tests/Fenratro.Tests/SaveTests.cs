/*
 * Drives the game through its UI and host stepping to check saving and loading: F5 quick saves,
 * manual slots in the save form, loads from the title and from the world, the empty list, a save
 * from another mod, deleting a slot, and a direct byte round trip. Every test opens a GameFolder
 * in a using block and boots it, and most call EnterWorld first. The static helpers EnterWorld,
 * QuickSave and ClickInTheLoadMenu are also used by StoryTests. Loading from the title calls
 * Host.Reset and then Boot again on the same folder, so the files written before the restart are
 * still there. Slots show unpadded names such as Fast1, while their files are padded, such as
 * Fast001.save.
 */
using System;
using System.IO;
using System.Linq;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.FSM.Main;
using Fenratro.FSM.Player;
using Fenratro.UI;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class SaveTests
    {
        /// <summary>
        /// From the title, a new game into the world; the world has no ground collider of its
        /// own here, so a floor is laid under the player, who lands and stands (Idle).
        /// </summary>
        internal static void EnterWorld()
        {
            // Click sits inside the predicate, so it is retried on every step until the NewGame
            // button exists and takes the click; the assert fails after 200 steps.
            Assert.True(Host.StepUntil(() => Host.Click("NewGame"), 200));
            Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 600));
            var ground = new GameObject("Ground");
            // The box is 1 unit tall and centred half a unit below the player, so its top face is
            // at the player's own height: a player at y = 10 gives a centre of 9.5 and a top of
            // 10.
            ground.transform.position = Game.PlayerFSM.Player.transform.position + Vector3.down * 0.5f;
            ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            // Reaching Idle shows the player has landed on the floor; the further 40 steps let the
            // world settle before the caller acts.
            Assert.True(Host.StepUntil(() => Game.PlayerFSM.enabledState is Idle, 200));
            Host.Step(40);
        }

        /// <summary>
        /// Presses F5 and waits up to 30 steps for the quick-save file, then allows two more steps
        /// before the caller reads the file or the screen.
        /// </summary>
        internal static void QuickSave()
        {
            Host.PressKey(KeyCode.F5);
            Assert.True(Host.StepUntil(() => File.Exists("SaveData/Fast001.save"), 30));
            Host.Step(2);
        }

        /// <summary>Opens the load menu from the world's system menu and clicks the slot.</summary>
        internal static void ClickInTheLoadMenu(string slot)
        {
            // Escape opens the system menu, and its Load entry opens the slot list, which gets 10
            // steps to fill before the slot is clicked.
            Host.PressKey(KeyCode.Escape);
            Host.Step(2);
            Assert.True(Host.Click("Load"));
            Host.Step(10);
            Assert.True(Host.Click(slot));
            Host.Step(2);
        }

        [Fact]
        public void F5InTheWorldWritesAQuickSaveWhoseHeaderShowsNameLevelAndDays()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                EnterWorld();
                var player = Game.Character[GameConfig.PlayerTag];
                player.SurName = "Lin";
                player.Name = "Feng";
                Game.PlayData.DaysFromBeginning = 4;

                QuickSave();

                var title = Game.Platform.GetFileInfo("SaveData/Fast001.save");
                // The header's player name is the surname followed directly by the name, with
                // nothing between: Lin and Feng give LinFeng.
                Assert.Equal("LinFeng", title.PlayerName);
                Assert.Equal(player.Level, title.PlayerLevel);
                Assert.Equal(4, title.DaysFromBeginning);
                // ModId is not set in this test, so the header carries whatever PlayData held
                // after boot.
                Assert.Equal("J2", title.ModId);
                Assert.Contains("Save", Host.Screen());
            }
        }

        [Fact]
        public void TheSaveFormWritesAClickedSlotAndAsksBeforeOverwritingIt()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                EnterWorld();
                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                Assert.True(Host.Click("Save"));
                // The step count grows with the slot count so the list can reach its last slot;
                // the next line checks that slot, named Manual followed by the maximum.
                Host.Step(GameConfig.SaveFileMaxCount + 5);
                Assert.Contains("Manual" + GameConfig.SaveFileMaxCount, Host.Screen());
                // No slot is selected: no delete button shows.
                Assert.False(Host.Click("DestoryButtom"));

                // An empty slot is written at once, with no dialog, and Manual2 becomes
                // SaveData/Manual002.save.
                Assert.True(Host.Click("Manual2"));
                Assert.True(Host.StepUntil(() => File.Exists("SaveData/Manual002.save"), 30));
                Host.Step(5);
                var written = File.GetLastWriteTimeUtc("SaveData/Manual002.save");
                Assert.DoesNotContain("UIDialog", Host.Screen());

                // The name changes before the second click, so the file's header shows whether the
                // overwrite took place.
                Game.Character[GameConfig.PlayerTag].Name = "Second";
                Assert.True(Host.Click("Manual2"));
                Host.Step(2);
                Assert.Contains(Game.Data.GetString("OverwriteFile"), Host.Screen());
                // While the dialog waits for an answer, the old header is still on disk.
                Assert.DoesNotContain("Second", Game.Platform.GetFileInfo("SaveData/Manual002.save").PlayerName);
                Assert.True(Host.Click("buttonConfirm"));
                Host.Step(5);
                Assert.Contains("Second", Game.Platform.GetFileInfo("SaveData/Manual002.save").PlayerName);
                // Escape closes the save form, so UISave is gone from the screen.
                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                Assert.DoesNotContain("UISave", Host.Screen());
            }
        }

        [Fact]
        public void LoadFromTheTitleBringsBackPositionTimeBagQuestsAndNpcState()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                EnterWorld();
                // Offsets only x and z, because y is left to the ground; after the load the test
                // checks only x and z, to two decimals.
                var place = Game.PlayerFSM.Player.transform.position + new Vector3(3f, 0f, 2f);
                Game.PlayerFSM.Player.transform.position = place;
                Game.Time.SetTime(new DateTime(2018, 7, 12, 15, 30, 0));
                Game.PlayData.PlayerInventory.Add(new InventoryEx { ItemId = "mat_iron_ore" }, 3);
                Game.PlayData.Quest.InProgressQuest.Add("q_herbs");
                Game.PlayData.Quest.TrackedQuestID = "q_herbs";
                var guard = Game.EntityManager.GetEntity("n_guard").GetComponent<NpcObjectComponent>();
                guard.Npc.Flag["f_Stolen"] = 1;
                QuickSave();

                // Reset and Boot on the same folder restart the game, and the quick-save file
                // stays on disk.
                Host.Reset();
                folder.Boot();
                Assert.True(Host.StepUntil(() => Host.Click("LoadGame"), 200));
                Host.Step(10);
                // A list with saves has no empty-list text.
                Assert.DoesNotContain("NoFile", Host.Screen());
                // The label Fast1 stands for Fast001.save; clicking it asks for confirmation
                // before anything loads.
                Assert.True(Host.Click("Fast1"));
                Host.Step(2);
                Assert.True(Host.Click("buttonConfirm"));
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 600));

                Assert.Equal(place.x, Game.PlayerFSM.Player.transform.position.x, 2);
                Assert.Equal(place.z, Game.PlayerFSM.Player.transform.position.z, 2);
                Assert.Equal(new DateTime(2018, 7, 12, 15, 0, 0), Game.Time.CurrentTime.Date.AddHours(Game.Time.CurrentTime.Hour));
                Assert.Equal(5, Game.PlayData.PlayerInventory.FindAll(e => e.ItemId == "mat_iron_ore").Sum(e => e.Count));   // and the starting two
                Assert.Contains("q_herbs", Game.PlayData.Quest.InProgressQuest);
                Assert.Equal("q_herbs", Game.PlayData.Quest.TrackedQuestID);
                Assert.Equal(1, Game.EntityManager.GetEntity("n_guard").GetComponent<NpcObjectComponent>().Npc.Flag["f_Stolen"]);
            }
        }
    
        [Fact]
        public void LoadingFromTheWorldRestoresTheSavedNpcsAndPartyWithoutTheJoinTalkAndTheClockRunsOn()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                EnterWorld();
                MenuTests.JoinTheHerbalist();
                // Her join talk asks for a save once the world is back (SaveGameAfterOtherStateAction).
                Assert.True(File.Exists("SaveData/Auto001.save"));
                // The flag is 1 in the quick save and 2 in the live world, so reading 1 after the
                // load shows that the world came from the file.
                var guard = Game.EntityManager.GetEntity("n_guard").GetComponent<NpcObjectComponent>();
                guard.Npc.Flag["f_Stolen"] = 1;
                QuickSave();
                guard.Npc.Flag["f_Stolen"] = 2;

                ClickInTheLoadMenu("Fast1");
                // The log is captured across the confirm and the whole load, Loading followed by
                // InGame, so the reload's own messages can be checked.
                var log = GameFolder.CaptureLog(() =>
                {
                    Assert.True(Host.Click("buttonConfirm"));
                    Assert.True(Host.StepUntil(() => Game.FSM.enabledState is Loading, 30));
                    Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 600));
                });
                Host.Step(30);

                // The reload's log must not contain this message.
                Assert.DoesNotContain("重複建立Entity", log);
                Assert.Equal(1, Game.EntityManager.GetEntity("n_guard").GetComponent<NpcObjectComponent>().Npc.Flag["f_Stolen"]);
                // The party member who joined before the save comes back, and no talk screen is
                // open, so the join talk did not run again.
                Assert.True(Game.Teammates.ContainsCharacterId("cp_lin"));
                Assert.DoesNotContain("UITalk", Host.Screen());
                // Thirty more steps must move the clock forward, which shows time runs again after
                // a load from the world.
                var time = Game.Time.CurrentTime;
                Host.Step(30);
                Assert.True(Game.Time.CurrentTime > time);
            }
        }

        [Fact]
        public void TheLoadListWithNoSavesSaysSo()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                Assert.True(Host.StepUntil(() => Host.Click("LoadGame"), 200));
                Host.Step(10);

                // With no save files, the list shows its NoFile entry with the text No file.
                Assert.Contains("NoFile: No file", Host.Screen());
            }
        }

        [Fact]
        public void ASaveOfAnotherModIsRefusedWithoutLoading()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                EnterWorld();
                // Marking the live data as another mod's before saving gives a file whose header
                // names that mod.
                Game.PlayData.ModId = "X9";
                Game.PlayData.ModName = "Other";
                QuickSave();

                Host.Reset();
                folder.Boot();
                Assert.True(Host.StepUntil(() => Host.Click("LoadGame"), 200));
                Host.Step(10);
                Assert.True(Host.Click("Fast1"));
                Host.Step(2);
                // The refusal shows the mod as Name (Id) and offers only a confirm button.
                Assert.Contains("Other (X9)", Host.Screen());
                Assert.DoesNotContain("buttonCancel", Host.Screen());
                Assert.True(Host.Click("buttonConfirm"));
                Host.Step(60);
                // Confirming only closes the dialog: 60 steps later the machine is still in
                // LoadGame and the load list is still open.
                Assert.IsType<LoadGame>(Game.FSM.enabledState);
                Assert.NotNull(Game.UI.Get<UISaveLoad>());
            }
        }

        [Fact]
        public void DeletingASlotRemovesItsFileAndHidesItInTheList()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                EnterWorld();
                // Writes slot 1 directly and blocks on the task, without going through the save
                // form.
                Game.Save(1, SaveType.Manual).Wait();
                Assert.True(File.Exists("SaveData/Manual001.save"));
                ClickInTheLoadMenu("Manual1");
                // Clicking a filled slot asks whether to load it; cancelling leaves that slot
                // selected, which is what makes the delete button available for the next click.
                Assert.True(Host.Click("buttonCancel"));
                Host.Step(2);

                Assert.True(Host.Click("DestoryButtom"));
                Host.Step(2);
                // The delete is confirmed in a dialog before the file is removed.
                Assert.True(Host.Click("buttonConfirm"));
                Host.Step(2);

                Assert.False(File.Exists("SaveData/Manual001.save"));
                Assert.DoesNotContain("Manual1", Host.Screen());

                // Opened again, the list counts its own saves: none, so it says so.
                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                Assert.True(Host.Click("Load"));
                Host.Step(10);
                Assert.Contains("NoFile: No file", Host.Screen());
            }
        }

        [Fact]
        public void EverythingASaveHoldsRoundTripsAndTheHeaderReadsWithoutTheBody()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                // Rebuilds the character table from PlayData without entering the world, so the
                // player exists for the round trip.
                Game.Character.Reset(Game.PlayData.Character);
                var data = Game.PlayData;
                var player = Game.Character[GameConfig.PlayerTag];
                player.Name = "Feng";
                player.Inventory.Add(new InventoryEx { ItemId = "med_pill" }, 4);
                player.Data[CharacterProperty.HP].Base = 77;
                data.PlayerPostioion = new Vector3(1.5f, 2.5f, -3.5f);
                data.ScreenShotSize = new Vector2(640f, 360f);
                // Stored as a long and read back through Convert.ToInt64, so the check holds
                // whatever numeric type the load produces.
                data.Flag["f_gate"] = 2L;
                data.Quest.CompletedQuest.Add("q_herbs");
                data.TimeTokens.Add(TimeToken.Create("tk_herbs", new Fenratro.Flow.GivenQuestAction { questId = "q_herbs" }, new DateTime(2018, 7, 10)));
                data.NpcEntitiesSaveData["n_guard"] = new System.Collections.Generic.List<EntitySaveData>
                {
                    new EntitySaveData { position = new Vector3(4f, 5f, 6f), IsRemove = true }
                };
                data.NormalBuffers["Player"] = ("nb_bun", 3, false);

                // SaveFile turns the data into bytes and LoadFile builds a new data object from
                // them; every assertion below reads that copy.
                var bytes = GameDataHepler.SaveFile(data, Game.Kernel);
                var back = GameDataHepler.LoadFile(bytes, Game.Kernel);

                var backPlayer = back.Character[GameConfig.PlayerTag];
                Assert.Equal("Feng", backPlayer.Name);
                Assert.Equal(player.Inventory.Sum(e => e.Count), backPlayer.Inventory.Sum(e => e.Count));
                Assert.Equal(77, backPlayer.Data[CharacterProperty.HP].Base);
                Assert.Equal(player.SkillTree.LearnedSkill.Keys, backPlayer.SkillTree.LearnedSkill.Keys);
                Assert.Equal(data.PlayerPostioion, back.PlayerPostioion);
                Assert.Equal(2L, Convert.ToInt64(back.Flag["f_gate"]));
                Assert.Contains("q_herbs", back.Quest.CompletedQuest);
                Assert.Equal("q_herbs", Assert.IsType<Fenratro.Flow.GivenQuestAction>(Assert.Single(back.TimeTokens).Func).questId);
                // The token's time reads one day later than the time passed to Create.
                Assert.Equal(new DateTime(2018, 7, 11), back.TimeTokens[0].Time);
                Assert.True(back.NpcEntitiesSaveData["n_guard"][0].IsRemove);
                Assert.Equal(new Vector3(4f, 5f, 6f), back.NpcEntitiesSaveData["n_guard"][0].position);
                Assert.Equal(("nb_bun", 3, false), back.NormalBuffers["Player"]);

                // The header alone: the body cut off.
                var head = bytes.Take(4 + BitConverter.ToInt32(bytes, 0)).ToArray();
                var title = GameDataHepler.GetTitleSave(head);
                Assert.Equal("Feng", title.PlayerName);
                // The name and the screenshot size both come from the header bytes alone.
                Assert.Equal(new Vector2(640f, 360f), title.ScreenShotSize);
            }
        }
    }
}
