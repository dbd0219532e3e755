/*
 * Drives the game through its test host to check the flow graphs kept in table cells and the talk,
 * quest, rumour, hearsay and sound systems they act on. Most tests create a GameFolder and may
 * append rows to a table text file under Config/TextFiles before booting. They then boot directly
 * or through NewGame, which waits for the main menu and then for the in-game state. From there
 * they step the host, press keys or click named buttons, and read the screen text, play data and
 * blackboard. Graph round trips compare serialized text and a type-tagged JSON dump made by Deep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Data.Converter.NodeParser;
using Fenratro.Events;
using Fenratro.Flow;
using Fenratro.FSM.Main;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class FlowTests
    {
        /// <summary>A new game as the title menu starts it, up to the running game.</summary>
        private static void NewGame(GameFolder folder)
        {
            folder.Boot();
            // Each StepUntil waits for the state within the step bound given as its second
            // argument (100 to the menu, 300 to the game), and the assertion fails the test there
            // if the state is not reached.
            Assert.True(Host.StepUntil(() => Game.FSM.enabledState is MainMenu, 100));
            Host.Click("NewGame");
            Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 300));
            // Two more steps run after entering InGame, so callers start from frames after the
            // state change rather than on it.
            Host.Step(2);
        }


        /// <summary>Every member of the node, nested nodes and lists included, with the node types.</summary>
        private static string Deep(object node)
        {
            // TypeNameHandling.All writes each object's type name, so two dumps only match when
            // the node classes match as well as their values. ReferenceLoopHandling.Ignore skips
            // members that point back into the graph instead of throwing on the loop.
            return JsonConvert.SerializeObject(node, new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.All,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            });
        }

        /// <summary>
        /// Records the talk item of each TalkEventArgs it receives, in arrival order, once it is
        /// added with Game.Event.AddListener.
        /// </summary>
        private class TalkLog : IEventListener<TalkEventArgs>
        {
            public readonly List<NpcTalkItem> Talks = new List<NpcTalkItem>();

            public void OnEvent(TalkEventArgs e) => Talks.Add(e.TalkItem);

            /// <summary>
            /// The untyped overload casts and forwards to the typed one, so it expects only
            /// TalkEventArgs to be delivered.
            /// </summary>
            public void OnEvent(EventArgs e) => OnEvent((TalkEventArgs)e);
        }

        /// <summary>
        /// Returns the first screen line holding the dialog text label, trimmed, or null when no
        /// such line is shown; the talk tests use null to tell that the talk form has closed.
        /// </summary>
        private static string Talk() => Host.Screen().Split('\n').FirstOrDefault(l => l.Contains("dialogTxt:"))?.Trim();

        [Fact]
        public void AGraphCellOfATableAnswersFromThePlayDataAndItsActionChainChangesIt()
        {
            using (var folder = new GameFolder())
            {
                // The appended talk row has two graph cells. Its condition is an And of
                // guard_helped Equal 1 and met LessThen 0. Its action is a MultiAction whose list
                // begins with a null entry, so parsing and running the chain must both get past a
                // null node.
                File.AppendAllText(Path.Combine("Config", "TextFiles", "NpcTalkItem.txt"),
                    "t_test\tDialog\t\t\tn_guard\tLeft\tTest.\t\t\t"
                    + "LogicalNode(type: And, inputListNode: [CheckFlagAction(flagName: \"guard_helped\", op: Equal, value: 1), CheckFlagAction(flagName: \"met\", op: LessThen, value: 0)])\t"
                    + "MultiAction(actionListNode: [null, SetMoneyAction(value: 30, method: Sub), SetFlagAction(flagName: \"met\", method: Add, value: 2), "
                    + "SetTimeBlackboardAction(flagName: \"rested\", hours: 3), InventoryAction(state: Add, inventoryId: \"mat_iron_ore\", count: 2), "
                    + "SetAreaFriendlyAction(area: 江湖散人, value: 4, method: Add), UnlockTeleporter(id: \"tp_village\")])\n");
                NewGame(folder);
                var row = Game.Data.Get<NpcTalkItem>("t_test");

                // The condition is false before guard_helped is set and true once it is 1.
                Assert.False(row.Condition.GetValue<bool>());
                Game.Blackboard.SetEntry("guard_helped", 1);
                Assert.True(row.Condition.GetValue<bool>());

                // Running the action chain makes every change asserted below; its bool result is
                // not used.
                row.Action.GetValue<bool>();

                // met is now 2, so the second check fails and the condition turns false again.
                Assert.False(row.Condition.GetValue<bool>());
                // 70 after a Sub of 30 means the new game starts the player with 100 money.
                Assert.Equal(70, Game.PlayData.Player.Data[CharacterProperty.Money].Value);
                Assert.Equal(2, Game.Blackboard.GetEntry<int>("met"));
                // rested holds the current whole hour count (Ticks divided by TicksPerHour) plus
                // the action's 3 hours; at 10 hours of game time the entry would be 13.
                Assert.Equal((int)(Game.Time.CurrentTime.Ticks / TimeSpan.TicksPerHour) + 3, Game.Blackboard.GetEntry<int>("rested"));
                Assert.Equal(4, Game.PlayData.PlayerInventory.Single(i => i.ItemId == "mat_iron_ore").Count);   // and the two the player starts with
                Assert.Equal(4, Game.PlayData.AreaFriendly[Area.江湖散人]);
                // Unlocking the teleporter shows both on the table row's isAvailable and in the
                // play data's list.
                Assert.True(Game.Data.Get<TeleporterItem>("tp_village").isAvailable);
                Assert.Contains("tp_village", Game.PlayData.AvailableTeleporters);
            }
        }

        [Fact]
        public void EveryGraphOfTheTablesWritesAndReadsBackEqual()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var graphs = new List<BaseFlowGraph>();
                // Every concrete subclass of Item in that assembly is treated as a table. Get<T>()
                // is called by reflection because the type is only known at run time, and its
                // result is used as a dictionary of rows.
                foreach (var table in typeof(Item).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Item)) && !t.IsAbstract))
                {
                    var rows = (System.Collections.IDictionary)typeof(IDataProvider).GetMethod("Get", Type.EmptyTypes).MakeGenericMethod(table).Invoke(Game.Data, null);
                    // Collects getters for every public property and field whose declared type is
                    // exactly BaseFlowGraph.
                    var members = table.GetProperties().Where(p => p.PropertyType == typeof(BaseFlowGraph)).Select(p => (Func<object, object>)p.GetValue)
                        .Concat(table.GetFields().Where(f => f.FieldType == typeof(BaseFlowGraph)).Select(f => (Func<object, object>)f.GetValue)).ToList();
                    // Null graphs and graphs with no Output, such as empty cells, are skipped.
                    foreach (var row in rows.Values)
                        graphs.AddRange(members.Select(m => m(row)).OfType<BaseFlowGraph>().Where(g => g.Output != null));
                }
                // Requiring at least six graphs keeps the loop below from passing while checking
                // almost nothing.
                Assert.True(graphs.Count >= 6);

                foreach (var graph in graphs)
                {
                    // Each graph is written with OutputNodeConvert and read back with
                    // FastOutputNodeConvert. It is then compared by deep dump and by writing it
                    // again, so the text must stay the same after one read and write.
                    var text = OutputNodeConvert.Serialize(graph.Output);
                    var back = FastOutputNodeConvert.Deserialize(text, false);
                    Assert.Equal(Deep(graph.Output), Deep(back));
                    Assert.Equal(text, OutputNodeConvert.Serialize((IOutput)back));
                }

                // The expected text fixes the exact format of one node: its name, then name: value
                // arguments in parentheses.
                var quest = OutputNodeConvert.Serialize(Game.Data.Get<QuestItem>("q_herbs").CompleteAction.Output);
                Assert.Equal("SetMoneyAction(value: 20)", quest);
            }
        }

        [Fact]
        public void EveryKindOfArgumentReadsBackEqual()
        {
            // The graph covers a string with a quote, backslash, newline and tab, a negative int,
            // a non-ASCII enum name, a Vector3 with a tiny exponent component, a float, a nested
            // LogicalNode list, a false bool and a null string, so every one of these must survive
            // the text form.
            var graph = new MultiAction
            {
                new SetFlagAction { flagName = "say \"hi\"\\\n\tthere", method = SetFlagAction.Method.Sub, value = -3 },
                new SetAreaFriendlyAction { area = Area.江湖散人, value = 2, method = SetFlagAction.Method.Assign },
                new CollideToSaveGameAction { position = new Vector3(-1.5f, 0.25f, 1e-7f), eular = 90.5f },
                new BranchAction
                {
                    trueNodeIndex = 2,
                    conditionNode = new LogicalNode
                    {
                        type = LogicalNode.LogicalType.Or,
                        inputListNode = { new CheckHearsayAction { hearsayId = "hs_bandit", exist = false }, new CheckFlagAction { flagName = null, op = Operator.NotEqual } },
                    },
                },
            };

            var text = OutputNodeConvert.Serialize(graph);
            var back = FastOutputNodeConvert.Deserialize(text, false);

            // The enum name is written as it stands, and a false bool is written out rather than
            // left out.
            Assert.Contains("area: 江湖散人", text);
            Assert.Contains("exist: false", text);
            Assert.Equal(Deep(graph), Deep(back));
        }

        [Fact]
        public void AMalformedGraphCellIsReportedWithItsTableLineColumnAndField()
        {
            // Four broken cells are tried: an unclosed parenthesis, a non-number value, an unknown
            // node name and an unknown argument name. Each must give the same report.
            foreach (var cell in new[] { "SetMoneyAction(value: 20", "SetMoneyAction(value: twenty)", "PayAction(value: 20)", "SetMoneyAction(amount: 20)" })
            {
                // A fresh folder for each cell means every boot reads exactly one broken row.
                using (var folder = new GameFolder())
                {
                    File.AppendAllText(Path.Combine("Config", "TextFiles", "QuestItem.txt"), "q_bad\tBad\tBad.\tMain\t0\t\t\t\t\t5\t\t\t" + cell + "\n");

                    var log = GameFolder.CaptureLog(() => folder.Boot());

                    // The log names the table first, then the line, column, field type and field
                    // name.
                    Assert.Contains("解析 QuestItem 時發生錯誤 !!", log);
                    Assert.Contains("行數 : 4, 欄位 : 13, 類型 = BaseFlowGraph, 名稱 = CompleteAction", log);
                    // One bad row drops the whole quest table, so even q_herbs is missing, while
                    // other tables still load, as the talk row's action shows.
                    Assert.Null(Game.Data.Get<QuestItem>("q_herbs"));
                    Assert.NotNull(Game.Data.Get<NpcTalkItem>("t_guard_yes").Action.Output);
                }
            }
        }

        [Fact]
        public void TalkOpensTheFormGoesOnWithTheConfirmKeyFollowsTheChosenOptionAndRunsTheCallbackAtTheEnd()
        {
            using (var folder = new GameFolder())
            {
                NewGame(folder);
                bool ended = false;

                // The callback sets ended, which must only turn true once the last line closes.
                Game.Event.Send(new TalkEventArgs { TalkItem = Game.Data.Get<NpcTalkItem>("t_guard_01"), CallBack = () => ended = true });
                Host.Step();
                Assert.Equal("dialogTxt: Halt, traveller. The road past the bridge is not safe today.", Talk());
                Assert.Contains("dialogNameTxt: Guard Zhao", Host.Screen());

                // Each Return press followed by a step moves the talk to its next line, here the
                // player's own reply.
                Host.PressKey(KeyCode.Return);
                Host.Step();
                Assert.Equal("dialogTxt: What is the matter?", Talk());
                Assert.Contains("dialogNameTxt: 小虾米", Host.Screen());

                Host.PressKey(KeyCode.Return);
                Host.Step();
                Assert.Contains("text: I will gather the herbs.", Host.Screen());
                Assert.Contains("text: Not now.", Host.Screen());
                // Option2 is the refusal branch: guard_helped stays 0 and the callback has not run
                // yet.
                Assert.True(Host.Click("Option2"));
                Host.Step();
                Assert.Equal("dialogTxt: Then keep to the village, friend.", Talk());
                Assert.Equal(0, Game.Blackboard.GetEntry<int>("guard_helped"));
                Assert.False(ended);

                Host.PressKey(KeyCode.Return);
                Host.Step();
                // Closing the last line removes the dialog text and runs the callback, and the
                // game stays in InGame.
                Assert.Null(Talk());
                Assert.True(ended);
                Assert.IsType<InGame>(Game.FSM.enabledState);
            }
        }

        [Fact]
        public void TalkingToLinPlaysHerVoiceAndHerJoiningShowsItsHintForAWhile()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                PlayerTests.StandBefore("n_lin", 1.2f);

                // E starts the talk with the NPC being faced, and the Voice object's clip is
                // checked once the dialog shows.
                Host.PressKey(KeyCode.E);
                Assert.True(Host.StepUntil(() => Talk() != null, 30));
                Assert.Equal("lin_hello", GameObject.Find("Voice").GetComponent<AudioSource>().clip.name);
                Host.PressKey(KeyCode.Return);
                Host.Step(2);
                Assert.Contains("Hint: Herbalist Lin joins the party", Host.Screen());
                // The joining hint is on screen two steps after the talk closes and gone 90 steps
                // later.
                Host.Step(90);
                Assert.DoesNotContain("Hint:", Host.Screen());
            }
        }

        [Fact]
        public void TheStorytellersOptionsTellTheNewsOrARumourAndRestingWithHimSaves()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                PlayerTests.StandBefore("n_teller", 1.5f);
                // choose first waits 40 steps before pressing E, then waits for the greeting and
                // clicks the option. It keeps the screen text of the reply, closes the talk with
                // Return and returns that text.
                Func<string, string> choose = option =>
                {
                    Host.Step(40);
                    Host.PressKey(KeyCode.E);
                    Assert.True(Host.StepUntil(() => Talk() == "dialogTxt: Sit a while, traveller. What would you hear?", 30));
                    Assert.True(Host.Click(option));
                    Host.Step(2);
                    var said = Host.Screen();
                    Host.PressKey(KeyCode.Return);
                    Host.Step(2);
                    return said;
                };

                // No hearsay is going round yet: the fallback talk.
                Assert.Contains("dialogTxt: No news today. The roads are quiet.", choose("Option1"));
                Assert.Contains("dialogTxt: They say the old bridge was built in a single night.", choose("Option2"));
                var rest = choose("Option3");
                Assert.Contains("dialogTxt: Rest, then. I will mind the road for you.", rest);
                Assert.Contains("message: Save", rest);
                // The autosave file for slot 1 must exist within 30 steps after the save message.
                Assert.True(Host.StepUntil(() => File.Exists(GameConfig.GetSaveFilePath(SaveType.Auto, 1)), 30));

                // A quest event starts the hearsay of the bandit: the news is now that, told by him.
                new GivenQuestAction { questId = "q_herbs", type = QuestEventType.Accept }.GetValue();
                Host.Step(2);
                // Each notice raised by the accept is closed with its confirm button until none is
                // left, so the storyteller's options can be clicked again.
                while (Host.Click("buttonConfirm"))
                {
                    Host.Step(2);
                }
                var news = choose("Option1");
                Assert.Contains("dialogTxt: I heard a bandit hides by the river, east of the village.", news);
                Assert.Contains("dialogNameTxt: Storyteller Chen", news);
            }
        }

        [Fact]
        public void QuestsAreAcceptedFinishedByTheirItemsGivenUpAndFailed()
        {
            using (var folder = new GameFolder())
            {
                // q_errand and q_race differ only in the eighth column, where q_race has 2, the
                // limit the later hour steps run past.
                File.AppendAllText(Path.Combine("Config", "TextFiles", "QuestItem.txt"),
                    "q_errand\tAn errand\tRun an errand.\tMain\t0\t\t\t\t\t5\n"
                    + "q_race\tA race\tBe quick.\tMain\t0\t\t\t2\t\t5\n");
                NewGame(folder);
                var quests = Game.PlayData.Quest;
                var hero = Game.PlayData.Player;
                // send raises a quest event and steps twice so listeners and screens catch up
                // before the asserts.
                Action<string, QuestEventType> send = (id, type) => { Game.Event.Send(new QuestEventArgs { QuestId = id, Type = type }); Host.Step(2); };

                send("q_herbs", QuestEventType.Accept);
                // Accepting q_herbs also accepts q_herbs_gather, so both are in progress; the list
                // is sorted for a stable compare.
                Assert.Equal(new[] { "q_herbs", "q_herbs_gather" }, quests.InProgressQuest.OrderBy(q => q));
                // Two notices, one after the other: the side quest's (accepted inside the main one's
                // accept action) waits for none, the main quest's waits for it to close.
                Assert.Contains("message: Gather two river herbs", Host.Screen());
                Assert.DoesNotContain("message: Herbs for Lin", Host.Screen());
                Assert.True(Host.Click("buttonConfirm"));
                Host.Step(2);
                Assert.Contains("message: Herbs for Lin", Host.Screen());

                // One herb leaves the gather quest open. The second finishes it and with it
                // q_herbs, so both move to completed.
                Game.PlayData.PlayerInventory.Add(new InventoryEx { ItemId = "mat_river_herb" }, 1);
                Host.Step(2);
                Assert.Contains("q_herbs_gather", quests.InProgressQuest);
                Game.PlayData.PlayerInventory.Add(new InventoryEx { ItemId = "mat_river_herb" }, 1);
                Host.Step(3);
                Assert.Empty(quests.InProgressQuest);
                Assert.Equal(new[] { "q_herbs", "q_herbs_gather" }, quests.CompletedQuest.OrderBy(q => q));
                Assert.Equal(122, hero.Data[CharacterProperty.Money].Value);           // 20, and the wanderer's title adds a tenth
                Assert.Equal(2, hero.Data[CharacterProperty.Moral].Value);

                // Accepting after giving up does not reopen the quest: q_errand is listed once in
                // FailQuest and nothing is in progress.
                send("q_errand", QuestEventType.Accept);
                send("q_errand", QuestEventType.GiveUp);
                send("q_errand", QuestEventType.Accept);
                Assert.Equal(new[] { "q_errand" }, quests.FailQuest);
                Assert.Empty(quests.InProgressQuest);

                send("q_race", QuestEventType.Accept);
                // After one hour q_race is still running. After three hours in all, past its
                // limit, the Finish event no longer completes it, and it ends Failed.
                Game.Time.AddHours(1);
                Host.Step(2);
                Assert.Contains("q_race", quests.InProgressQuest);
                Game.Time.AddHours(2);                                                 // past its two hours
                Host.Step(2);
                send("q_race", QuestEventType.Finish);
                Assert.Equal(new[] { "q_errand", "q_race" }, quests.FailQuest);
                Assert.Equal(QuestState.Failed, Game.Data.Get<QuestItem>("q_race").CurrentType);
            }
        }

        [Fact]
        public void ARumourIsPickedByGroupConditionAndWeightAndAHearsayEndsWhenStopped()
        {
            using (var folder = new GameFolder())
            {
                NewGame(folder);
                // The log collects every talk that a rumour starts.
                var log = new TalkLog();
                Game.Event.AddListener(log);
                Action<string> rumour = group =>
                {
                    new RumorAction { entityId = "n_guard", GroupId = group }.GetValue();
                    Host.Step();
                };

                // The harbour group gives no talk, and the village group then gives
                // t_rumor_bridge.
                rumour("harbour");
                Assert.Empty(log.Talks);
                rumour("village");
                Assert.Equal("t_rumor_bridge", log.Talks.Single().Id);
                Game.Blackboard.SetEntry("guard_helped", 1);
                // With guard_helped set, eight village rumours give t_rumor_herbs exactly once,
                // and rm_herbs is then kept in RumorDontRepearing.
                for (int i = 0; i < 8; i++)
                    rumour("village");
                Assert.Equal(1, log.Talks.Count(t => t.Id == "t_rumor_herbs"));
                // The rumour writes its speaker into the talk row's TalkID.
                Assert.Equal("n_guard", Game.Data.Get<NpcTalkItem>("t_rumor_herbs").TalkID);
                Assert.Contains("rm_herbs", Game.PlayData.RumorDontRepearing);
                // The talks' ends put the placeholder back: a later rumour from the teller is his.
                Assert.True(Host.StepUntil(() => { Host.PressKey(KeyCode.Return); return Game.UI.Get<UI.UITalk>() == null; }, 600));
                new RumorAction { entityId = "n_teller", GroupId = "village" }.GetValue();
                Assert.Equal("n_teller", log.Talks.Last().TalkID);

                var hearsay = Game.PlayData.Hearsay;
                // check builds a fresh CheckHearsayAction for each status and returns its result.
                Func<CheckHearsayAction.HearsaySatus, bool> check = status => new CheckHearsayAction { hearsayId = "hs_bandit", status = status }.GetValue();
                Assert.True(check(CheckHearsayAction.HearsaySatus.None));
                // A quest event, even with an unknown id, starts hs_bandit.
                Game.Event.Send(new QuestEventArgs { QuestId = "none" });
                Assert.Equal("hs_bandit", hearsay.InprogressHearsay.Single().EventId);
                Assert.True(check(CheckHearsayAction.HearsaySatus.Inprogress));

                // Stopping clears the in-progress, inquiry and occupied lists and moves the
                // hearsay to completed, so only the Finished check passes afterwards.
                new StopHearsayAction { hearsayId = "hs_bandit" }.GetValue();

                Assert.Empty(hearsay.InprogressHearsay);
                Assert.Empty(hearsay.InquiryHearsay);
                Assert.Empty(hearsay.OccupiedLocation);
                Assert.Equal("hs_bandit", hearsay.CompletedHearsay.Single().EventId);
                Assert.True(check(CheckHearsayAction.HearsaySatus.Finished));
                Assert.False(check(CheckHearsayAction.HearsaySatus.Inprogress));
            }
        }

        [Fact]
        public void ASoundPlaysItsClipOnTheTargetsAudioSource()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                Host.Step();
                // At 44100 Hz, 44100 samples make a one-second clip and 4410 samples make a tenth
                // of a second.
                var bell = AudioClip.Create("bell", 44100, 1, 44100, false);
                var step = AudioClip.Create("step", 4410, 1, 44100, false);
                var root = new GameObject("Guard");
                var head = new GameObject("Head");
                head.transform.SetParent(root.transform, false);

                // Two ambient sends and one footstep send are made. The delayed second bell is not
                // among the head's one-shots when they are read below.
                Game.Event.Send(new SoundEventArgs { Clip = bell, Parent = head, Type = GameAudioType.Ambient });
                Game.Event.Send(new SoundEventArgs { Clip = bell, Parent = head, Delay = 0.5f, Type = GameAudioType.Ambient });
                Game.Event.Send(new SoundEventArgs { Clip = step, Parent = head, Type = GameAudioType.Footstep });

                // Ambient sound plays on the head itself, as a one-shot and as its clip, fully 3D
                // with spatialBlend 1. The footstep goes to the root object instead, with
                // spatialBlend 0.
                var source = head.GetComponent<AudioSource>();
                Assert.Equal(new[] { bell }, source.OneShots);
                Assert.Same(bell, source.clip);
                Assert.True(source.isPlaying);
                Assert.Equal(1f, source.spatialBlend);
                var feet = root.GetComponent<AudioSource>();
                Assert.Equal(new[] { step }, feet.OneShots);
                Assert.Equal(0f, feet.spatialBlend);
            }
        }
    }
}
