using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Fenratro.Battle;
using Fenratro.FSM.Battle;
using Fenratro.FSM.Main;
using Fenratro.Flow;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    /// <summary>
    /// Battles from a BattleAction node in the world to their result: the bandit fight of the
    /// game folder (Config/BattleConfig/bt_bandit.json), the player on ground made here.
    /// </summary>
    public class BattleTests
    {
        /// <summary>
        /// A new game in the world, ground under the player, then the graph node that a talk or an
        /// event box runs; returns the battle's controller once the battle machine has started.
        /// </summary>
        private static BattleController StartBattle(string configId, bool byAI)
        {
            Host.StepUntil(() => Game.FSM.enabledState is MainMenu, 100);
            Host.Click("NewGame");
            Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 600));
            var ground = new GameObject("Ground");
            ground.AddComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);
            ground.transform.position = Game.PlayerFSM.Player.transform.position + Vector3.down * 0.5f;
            return Begin(configId, byAI);
        }

        /// <summary>From the world, the graph node that a talk or an event box runs; returns the battle's controller once the battle machine has started.</summary>
        private static BattleController Begin(string configId, bool byAI)
        {
            new BattleAction { battleConfigId = configId }.GetValue();

            var field = typeof(BattleStateMachine).GetField("controller", BindingFlags.NonPublic | BindingFlags.Instance);
            BattleController controller = null;
            Assert.True(Host.StepUntil(() =>
            {
                var machine = Object.FindObjectOfType<BattleStateMachine>();
                controller = machine ? (BattleController)field.GetValue(machine) : null;
                return controller != null;
            }, 100));
            // The debug window's "AI 控制" toggle.
            typeof(BattleController).GetField("isPlayByAI", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, byAI);
            return controller;
        }

        /// <summary>The bandit battle with that closing movie, won by AI up to its summary, which is confirmed.</summary>
        private static void WinTheBanditBattleWithTheClosingMovie(string movieId)
        {
            var config = Path.Combine("Config", "BattleConfig", "bt_bandit.json");
            File.WriteAllText(config, File.ReadAllText(config).Replace("\"LuaId\"", "\"AfterMovieId\": \"" + movieId + "\", \"LuaId\""));
            StartBattle("bt_bandit", true);
            Assert.True(Host.StepUntil(() => Host.Screen().Contains("UIBattleSummary"), 3000));
            Host.PressKey(KeyCode.Return);
        }

        private static BattleUnit Unit(BattleController controller, string id) => controller.Unit.Single(u => u.Id == id);

        /// <summary>Steps until the player's unit (or the party's unit of that id) waits for input in Idle; returns the battle machine.</summary>
        private static BattleStateMachine PlayersTurn(BattleController controller, string id = null)
        {
            var machine = Object.FindObjectOfType<BattleStateMachine>();
            Assert.True(Host.StepUntil(() => machine.enabledState is Idle && controller.Current?.Id == (id ?? GameConfig.PlayerTag), 300));
            return machine;
        }

        /// <summary>The part of the battle screen from that widget up to the next one.</summary>
        private static string Block(string widget, string next)
        {
            var screen = Host.Screen();
            return screen.Substring(screen.IndexOf(widget), screen.IndexOf(next) - screen.IndexOf(widget));
        }

        /// <summary>The names in the turn queue on the battle screen, in order.</summary>
        private static string Queue() => string.Join(", ", Regex.Matches(Block("wgUnitQueue", "wgUnitProfile"), "textName: (.*)").Select(m => m.Groups[1].Value));

        [Fact]
        public void WithTheHerbalistInThePartyTheQueueFollowsHerWaitAndAStepBesideHerAndTheBanditIsTaken()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                MenuTests.JoinTheHerbalist();
                var controller = Begin("bt_bandit", false);
                PlayersTurn(controller, "n_lin");
                Assert.Equal("Herbalist Lin, " + GameConfig.PlayerName + ", River Bandit", Queue());

                // She, beside the bandit, waits: the player acts, she comes last.
                Assert.True(Host.Click("buttonWaiting"));
                PlayersTurn(controller);
                Assert.Equal(GameConfig.PlayerName + ", River Bandit, Herbalist Lin", Queue());

                // With the player a little way off, a click just between the two of them, inside the
                // ground they both hold: he walks to the nearest free point, where their edges meet.
                var player = controller.Current;
                var lin = Unit(controller, "n_lin").Position;
                var bandit = Unit(controller, "n_bandit").Position;
                var side = Vector3.Cross(bandit - lin, Vector3.up).normalized;
                player.Object.transform.position = (lin + bandit) / 2 + side * 3f;
                var start = player.Position;
                var aim = (lin + bandit) / 2 + side * 0.3f - bandit;
                var log = GameFolder.CaptureLog(() =>
                {
                    Assert.True(Host.PointAt("n_bandit", new Vector2(aim.x, aim.z)));
                    Host.PressKey(KeyCode.Mouse0);
                    Host.Step(90);
                });
                Assert.DoesNotContain("找不到路徑", log);
                Assert.True(Vector3.Distance(start, player.Position) > 1f);
            }
        }

        [Fact]
        public void TheUnitPanelShowsThePlayersAndTheBanditsValuesSkillsAndBuffs()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", false);
                PlayersTurn(controller);
                int errors = Debug.ErrorCount;

                // A click on a cell of the turn queue: the player's, then the bandit's.
                var cells = GameObject.Find("wgUnitQueue").GetComponentsInChildren<UI.Battle.WgUnit>();
                foreach (var (cell, unit) in new[] { (cells[0], Unit(controller, GameConfig.PlayerTag)), (cells[1], Unit(controller, "n_bandit")) })
                {
                    MenuTests.Press(cell.transform);
                    Host.Step(3);
                    var panel = Block("wgUnitInformation", "wgSkillShortcutBar");
                    Assert.Contains("textName: " + unit.Name, panel);
                    Assert.Contains("text_1: Attack\n          text_2: " + unit[BattleProperty.ATK], panel);
                    Assert.Contains("label: Slash", panel);
                    Assert.Contains("UnusualValueEx", panel);
                    // The bandit's Slash is his counter skill; the player has none chosen.
                    Assert.Equal(unit.Id == "n_bandit", panel.Contains("wgCAButton"));
                }
                Assert.Equal(errors, Debug.ErrorCount);
            }
        }

        [Fact]
        public void BattleActionStartsTheBattleWithThePartyAndTheEnemyOnTheBattleScreen()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", false);
                Host.Step(60);

                Assert.IsType<FSM.Main.Battle>(Game.FSM.enabledState);
                Assert.Equal(new[] { GameConfig.PlayerTag, "n_bandit" }, controller.Unit.Select(u => u.Id));
                var screen = Host.Screen();
                var queue = Block("wgUnitQueue", "wgUnitProfile");
                Assert.True(queue.IndexOf("textName: Player") < queue.IndexOf("textName: River Bandit"));
                Assert.Contains("textTurn: 1", screen);
                Assert.Contains(GameConfig.PlayerName + "(Player) acts.", screen);
                // The battle's music (bt_bandit names none: the default track).
                Assert.StartsWith("J2009", GameObject.Find("BGM").GetComponent<AudioSource>().clip.name);
            }
        }

        [Fact]
        public void ASecondBanditWhoseIdIsPartOfTheFirstsJoinsTheBattle()
        {
            using (var folder = new GameFolder())
            {
                var rows = Path.Combine("Config", "TextFiles", "NpcItem.txt");
                File.AppendAllText(rows, "n_band" + File.ReadAllLines(rows).First(l => l.StartsWith("n_bandit\t")).Substring("n_bandit".Length) + "\n");
                var config = Path.Combine("Config", "BattleConfig", "bt_bandit.json");
                File.WriteAllText(config, File.ReadAllText(config).Replace("\n  ],", ", { \"NpcId\": \"n_band\", \"UnitParty\": \"Enemy\" }\n  ],"));
                folder.Boot();
                var controller = StartBattle("bt_bandit", false);

                Assert.Equal(new[] { GameConfig.PlayerTag, "n_bandit", "n_band" }, controller.Unit.Select(u => u.Id));
            }
        }

        [Fact]
        public void UnitsActInQinggongOrderAndEachUnitTurnRefillsItsAP()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", true);
                var order = new List<string>();
                controller.UnitChange += unit => { if (unit != null) order.Add(unit.Id + ":" + unit.AP); };
                Assert.True(Host.StepUntil(() => order.Count >= 3, 600));

                var player = Unit(controller, GameConfig.PlayerTag);
                var bandit = Unit(controller, "n_bandit");
                Assert.True(player.Qinggong >= bandit.Qinggong);
                Assert.Equal(new[] { GameConfig.PlayerTag, "n_bandit", GameConfig.PlayerTag }, order.Select(o => o.Split(':')[0]));
                // The player spent its AP on a blow at the bandit beside it in turn 1; turn 2 gives it back.
                Assert.Contains(GameConfig.PlayerName + "(Player): AP +" + player.APRecovery, Host.Screen());
            }
        }

        [Fact]
        public void TheEnemyWithAnAIScriptUsesItAndTheOthersTheMotivationalAI()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", false);
                Host.Step(30);

                Assert.IsType<LuaAI>(Unit(controller, "n_bandit").AI);
                Assert.IsType<MotivationalAI>(Unit(controller, GameConfig.PlayerTag).AI);
            }
        }

        [Fact]
        public void TheDebuffScriptTakesOneOffEachDebuffAtTheEndOfTheUnitsTurn()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", true);
                var bandit = Unit(controller, "n_bandit");
                bandit[BattleProperty.Poisoned] = 3;
                bandit[BattleProperty.Frozen] = 1;
                var ends = 0;
                controller.UnitChange += unit => { if (unit != null && unit.Id == GameConfig.PlayerTag) ends++; };

                // The player acts again only after the bandit's turn has ended.
                Assert.True(Host.StepUntil(() => ends >= 2, 600));

                Assert.Equal(2, bandit[BattleProperty.Poisoned]);
                Assert.Equal(0, bandit[BattleProperty.Frozen]);
            }
        }

        [Fact]
        public void TheMoveButtonWithNoPathLeavesThePlayerInIdleAndTheOtherButtonsWork()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", false);
                var machine = PlayersTurn(controller);

                Host.Click("buttonMove");
                Host.Step(10);
                Assert.IsType<Idle>(machine.enabledState);
                Host.Click("buttonRest");
                Assert.True(Host.StepUntil(() => controller.Current?.Id == "n_bandit", 300));
            }
        }

        [Fact]
        public void TheOverlayButtonOpensTheSkillPanelWithTheUnitsSkillsByName()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", false);
                var machine = PlayersTurn(controller);

                Host.Click("buttonOverlay");
                Host.Step(2);
                Assert.IsType<ChangeSkill>(machine.enabledState);
                Assert.Contains("skillTemplate(Clone)\n      label: Slash", Host.Screen());
            }
        }

        [Fact]
        public void KeyOneAimsWithTheSkillOfTheShortcutBarsFirstSlot()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", false);
                var machine = PlayersTurn(controller);
                Assert.Contains("textSkillName: Slash", Host.Screen());

                Host.Step(5);
                Host.PressKey(KeyCode.Alpha1);
                Host.Step(2);
                Assert.IsType<Attack>(machine.enabledState);
            }
        }

        [Fact]
        public void AClickOnTheBanditWalksThePlayerUpToHisSideAndNoFurther()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", false);
                var machine = PlayersTurn(controller);
                var player = Unit(controller, GameConfig.PlayerTag);
                var bandit = Unit(controller, "n_bandit");
                float Apart() => new Vector2(player.Position.x - bandit.Position.x, player.Position.z - bandit.Position.z).magnitude;
                var start = Apart();

                // The mouse on the bandit, a little to the player's side of his centre.
                Assert.True(Host.PointAt("n_bandit", new Vector2(0.2f, 0f)));
                Host.PressKey(KeyCode.Mouse0);
                Host.Step(90);

                Assert.InRange(Apart(), player.Radius + bandit.Radius, start - 0.1f);
                Assert.IsType<Idle>(machine.enabledState);
            }
        }

        [Fact]
        public void SlashsWoundWithoutAScriptBleedsTheBanditOnHisTurnsAndEndsAfterItsTimes()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", true);
                var bandit = Unit(controller, "n_bandit");
                // The player's AI strikes first with Slash, whose buff_wound has no script.
                Assert.True(Host.StepUntil(() => bandit.Buffer.ContainsKey("buff_wound"), 600));
                Assert.Equal(60, bandit.Wounded);

                typeof(BattleController).GetField("isPlayByAI", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(controller, false);
                var log = GameFolder.CaptureLog(() => Host.StepUntil(() =>
                {
                    var machine = Object.FindObjectOfType<BattleStateMachine>();
                    if (machine && machine.enabledState is Idle && controller.Current?.Id == GameConfig.PlayerTag) Host.Click("buttonRest");
                    return !bandit.Buffer.ContainsKey("buff_wound");
                }, 3000));

                // Three turns of the bandit (its Times) with a half wound, 3% of his 80 HP each;
                // its end takes the 60 back (the debuff script took one off at each turn's end).
                Assert.Equal(3, log.Split("River Bandit(n_bandit): HP -2 (Wounded)").Length - 1);
                Assert.Equal(0, bandit.Wounded);
            }
        }

        [Fact]
        public void AWholeBattleByAIEndsInAWinWithTheSummaryAndTheWorldResumesWithTheHPWrittenBack()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", true);
                var player = Unit(controller, GameConfig.PlayerTag);
                var bandit = Unit(controller, "n_bandit");
                var lin = Game.EntityManager.GetComponent<Data.CharacterData>("n_lin").Character;
                var linExp = lin.Exp;
                // The book being studied, at 20 experience: the summary counts on from there.
                var skills = Game.PlayData.Player.SkillTree;
                skills.CurrentSkillTreeId = "bk_sword_basic";
                skills["bk_sword_basic"].CurrentExp = 20;

                Assert.True(Host.StepUntil(() => Host.Screen().Contains("UIBattleSummary"), 3000));
                Assert.Contains("bookExp: 20", Host.Screen());
                Assert.Equal(0, bandit.HP);
                // The herbalist's growth row: half of the 20 experience of a level 2 bandit, scaled
                // by her experience factor.
                Assert.Equal(linExp + 12, lin.Exp);
                var hp = player.HP;
                Assert.True(hp < player.MaxHP);
                // The rows slide in and the experience bar runs up from 0; the bandit's ore drops.
                Host.Step(150);
                Assert.Matches("textValue: [1-9][0-9]*/56", Host.Screen());
                Assert.Contains("label: Iron Ore", Host.Screen());
                var summary = Host.Screen();
                Host.PressKey(KeyCode.Return);

                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 100));
                // The book's share, taken once the summary ends, is where its counter stopped.
                Assert.True(skills["bk_sword_basic"].CurrentExp > 20);
                Assert.Contains("bookExp: " + skills["bk_sword_basic"].CurrentExp, summary);
                Assert.Equal(hp, Game.EntityManager.GetPlayerEntity().GetComponent<Data.CharacterData>().Data[Data.CharacterProperty.HP].Base);
                Assert.DoesNotContain("UIBattle", Host.Screen());
            }
        }

        [Fact]
        public void ANpcGrowsNoFurtherThanTheMaxLevelOfItsGrowthRow()
        {
            using (var folder = new GameFolder())
            {
                var rows = Path.Combine("Config", "TextFiles", "NpcGrowingItem.txt");
                File.WriteAllText(rows, File.ReadAllText(rows).Replace("n_lin\t50\t0\t10", "n_lin\t5000\t0\t3"));
                folder.Boot();
                SaveTests.EnterWorld();
                var lin = Game.EntityManager.GetComponent<Data.CharacterData>("n_lin").Character;
                var maxHP = lin.Data[Data.CharacterProperty.MaxHP].Base;

                var log = GameFolder.CaptureLog(() => Game.Event.Send(new Events.NpcExpEventArgs { Exp = 20 }));

                Assert.Equal(3, lin.Level);
                Assert.Contains("NPC 成長 n_lin +1000 經驗, 3 級（最高 3 級）", log);
                // One level's growth: the row's MaxHP 10 and the level's own.
                Assert.Equal(maxHP + 10 + lin.GetMaxHpByLevel(), lin.Data[Data.CharacterProperty.MaxHP].Base);
            }
        }

        [Fact]
        public void TheIronSwordsDamageKindAddsToSlashsBlow()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var controller = StartBattle("bt_bandit", true);
                var bandit = Unit(controller, "n_bandit");
                var log = GameFolder.CaptureLog(() => Host.StepUntil(() => bandit.HP <= 0, 3000));

                // Slash's 10 and the player's ATK 15 (his 10, the sword's 5), and 6 more: the iron
                // sword deals Sword damage 10, the bandit's rusty sword 4. A critical blow is half
                // as much again.
                var blows = Regex.Matches(log, @"River Bandit\(n_bandit\): HP -(\d+) \(Slash\)").Select(m => int.Parse(m.Groups[1].Value)).ToList();
                Assert.Contains(31, blows);
                Assert.All(blows, blow => Assert.Contains(blow, new[] { 31, 46 }));
            }
        }

        [Fact]
        public void AWonBattleWithAClosingMoviePlaysItsTextAndThenTheWorldGoesOn()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                WinTheBanditBattleWithTheClosingMovie("mv_gate");
                Assert.True(Host.StepUntil(() => Host.Screen().Contains("dialogTxt: Zzz... the gate is shut until dawn..."), 100));
                Assert.IsType<Performance>(Game.FSM.enabledState);

                // The summary leaves the input stack a frame after the talk opens; no key goes through in that frame.
                Host.Step(10);
                Host.PressKey(KeyCode.Return);
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 300));
                Assert.Equal(1, Game.Blackboard.GetEntry<int>("gate_bell"));
            }
        }

        [Fact]
        public void AWonBattleWhoseClosingMovieIsMissingEndsAndTheWorldGoesOn()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                WinTheBanditBattleWithTheClosingMovie("mv_none");
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 100));
                Host.Step(2);
                Assert.DoesNotContain("UIMask", Host.Screen());
                Assert.Same(Game.PlayerFSM, Game.Input.Peek());
            }
        }

        [Fact]
        public void ALostBattleThatMayNotBeLostEndsTheGameAtTheTitleMenu()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                File.WriteAllText(Path.Combine("Config", "BattleConfig", "bt_lose.json"),
                    "{ \"PlayerUnitSettingType\": \"Default\", \"IncludeAroundUnit\": false, \"ContinueGameWhenLose\": false," +
                    " \"CreateUnitInfo\": [ { \"NpcId\": \"n_bandit\", \"UnitParty\": \"Enemy\" } ] }");
                var controller = StartBattle("bt_lose", false);
                Unit(controller, GameConfig.PlayerTag).HP = 1;
                // The player only rests, by the battle screen's button; the bandit's blows end the
                // fight.
                Assert.True(Host.StepUntil(() =>
                {
                    var machine = Object.FindObjectOfType<BattleStateMachine>();
                    if (machine && machine.enabledState is Idle && controller.Current?.Id == GameConfig.PlayerTag) Host.Click("buttonRest");
                    return Game.FSM.enabledState is MainMenu;
                }, 3000));
                Assert.Contains("UIMainMenu", Host.Screen());
                // The world's areas went with it: none is entered over the main menu.
                Assert.DoesNotContain("進入區域", GameFolder.CaptureLog(() => Host.Step(60)));
            }
        }

        /// <summary>A new game from the title; the bandit, the nearest in sight at the start, is talked to into his battle.</summary>
        private static void TalkToTheBandit()
        {
            Host.StepUntil(() => Game.FSM.enabledState is MainMenu, 100);
            Host.Click("NewGame");
            Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 600));
            Host.Step(50);
            Assert.Contains("entityNameText: River Bandit", Host.Screen());
            Host.PressKey(KeyCode.E);
            Host.Step(10);
            Host.PressKey(KeyCode.Return);
        }

        [Fact]
        public void TheBanditIsBeatenByWalkingUpToHimAndSlashingHimWithTheMouse()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                TalkToTheBandit();
                var field = typeof(BattleStateMachine).GetField("controller", BindingFlags.NonPublic | BindingFlags.Instance);
                BattleController controller = null;
                bool PlayersTurn()
                {
                    var machine = Object.FindObjectOfType<BattleStateMachine>();
                    controller = machine ? (BattleController)field.GetValue(machine) : controller;
                    return machine && machine.enabledState is Idle && controller?.Current?.Id == GameConfig.PlayerTag;
                }
                Assert.True(Host.StepUntil(PlayersTurn, 300));
                var player = controller.Current;
                var bandit = Unit(controller, "n_bandit");

                // The mouse on the ground beside the bandit, a click there: the player walks up to him.
                var start = player.Position;
                Assert.True(Host.PointAt("n_bandit", new Vector2(1f, 0f)));
                Host.PressKey(KeyCode.Mouse0);
                Assert.True(Host.StepUntil(() => !PlayersTurn(), 5));
                Assert.True(Host.StepUntil(PlayersTurn, 120));
                Assert.True(Vector3.Distance(player.Position, bandit.Position) < Vector3.Distance(start, bandit.Position));

                // Then, on each of his turns, Slash from the skill panel aimed at the bandit with the
                // mouse while the AP lasts, else rest.
                var slash = player.Skills.Single(s => s.Name == "Slash");
                var log = GameFolder.CaptureLog(() =>
                {
                    for (int i = 0; i < 40 && !Host.Screen().Contains("UIBattleSummary"); i++)
                    {
                        if (!Host.StepUntil(PlayersTurn, 300)) break;
                        if (player.AP < slash.ActionPointCost)
                        {
                            Host.Click("buttonRest");
                            Host.Step(2);
                            continue;
                        }
                        Host.Click("buttonSkill");
                        Host.Step(2);
                        Host.Click("skillTemplate(Clone)");
                        Host.Step(2);
                        Host.PointAt("n_bandit");
                        Host.PressKey(KeyCode.Mouse0);
                        Host.Step(2);
                    }
                    Assert.True(Host.StepUntil(() => Host.Screen().Contains("UIBattleSummary"), 300));
                    Host.PressKey(KeyCode.Return);
                    Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 100));
                });
                Assert.Equal(0, bandit.HP);
                Assert.Contains("River Bandit(n_bandit): HP -", log);
                Assert.Contains("戰鬥結果 Win", log);
            }
        }

        /// <summary>The bandit battle with the debug tools on (OpenDebugTools in the folder's Config.json), off again after the body.</summary>
        private static void WithTheDebugTools(GameFolder folder, System.Action<BattleController> body)
        {
            File.WriteAllText("Config.json", File.ReadAllText("Config.json").Replace("{", "{ \"OpenDebugTools\": true,"));
            try
            {
                folder.Boot();
                body(StartBattle("bt_bandit", false));
            }
            finally
            {
                GameConfig.OpenDebugTools = false;
            }
        }

        [Fact]
        public void WithTheDebugToolsOnTheBattlePanelsHPLockKeepsThePlayersHPUnderTheBanditsBlows()
        {
            using (var folder = new GameFolder())
            {
                WithTheDebugTools(folder, controller =>
                {
                    Assert.True(Host.StepUntil(() => Host.Screen().Contains("toggle: 鎖血 [ ]"), 60));
                    Assert.True(Host.Click("鎖血"));
                    Host.Step();
                    Assert.Contains("toggle: 鎖血 [x]", Host.Screen());

                    var player = Unit(controller, GameConfig.PlayerTag);
                    var log = GameFolder.CaptureLog(() => Host.StepUntil(() =>
                    {
                        var machine = Object.FindObjectOfType<BattleStateMachine>();
                        if (machine.enabledState is Idle && controller.Current == player) Host.Click("buttonRest");
                        return controller.Turn > 3;
                    }, 3000));
                    Assert.Contains(GameConfig.PlayerName + "(Player): HP -0 (Slash)", log);
                    Assert.Equal(player.MaxHP, player.HP);
                });
            }
        }

        [Fact]
        public void WithTheDebugPanelsCounterOnTheBanditAnswersABlowWithHisSlash()
        {
            using (var folder = new GameFolder())
            {
                WithTheDebugTools(folder, controller =>
                {
                    PlayersTurn(controller);
                    var player = Unit(controller, GameConfig.PlayerTag);
                    var bandit = Unit(controller, "n_bandit");
                    var hp = player.HP;
                    Assert.True(Host.Click("反擊"));
                    Assert.True(Host.PointAt("n_bandit", new Vector2(0.2f, 0f)));
                    Host.PressKey(KeyCode.Mouse0);
                    Host.Step(90);

                    // Key 1 aims Slash; the click on him strikes, and his counter skill strikes back in the player's turn.
                    Host.PressKey(KeyCode.Alpha1);
                    Host.Step(5);
                    Assert.True(Host.PointAt("n_bandit"));
                    Host.PressKey(KeyCode.Mouse0);
                    Assert.True(Host.StepUntil(() => bandit.HP < bandit.MaxHP, 60));
                    Assert.True(Host.StepUntil(() => player.HP < hp, 60));
                    Assert.Same(player, controller.Current);
                });
            }
        }

        [Fact]
        public void TheBanditBattleRunsFromTheWorldToItsResultByThePlayersInputOnly()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                // The README's path: talk to the bandit and only rest on the battle screen until his
                // blows end the fight (bt_bandit: the game goes on after a loss, through his closing
                // movie, which Escape skips).
                TalkToTheBandit();
                Host.Step(120);
                Assert.Contains("buttonRest", Host.Screen());

                var output = new StringWriter();
                var console = System.Console.Out;
                System.Console.SetOut(output);
                try
                {
                    for (int i = 0; i < 20 && !(Game.FSM.enabledState is Performance); i++)
                    {
                        Host.Click("buttonRest");
                        Host.Step(60);
                    }
                }
                finally
                {
                    System.Console.SetOut(console);
                }
                Assert.Contains("戰鬥結果 Lose", output.ToString());
                Assert.True(Host.StepUntil(() => Host.Screen().Contains("dialogTxt: Next time, bring a heavier purse."), 60));
                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                Assert.True(Game.FSM.enabledState is InGame);
                Assert.DoesNotContain("UIBattle", Host.Screen());
                Assert.DoesNotContain("UITalk", Host.Screen());
            }
        }
    }
}
