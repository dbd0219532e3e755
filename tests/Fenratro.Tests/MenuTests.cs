/*
 * Plays the in-world menus the way a player would. Each test boots a fresh GameFolder, enters the
 * world through SaveTests.EnterWorld, presses keys or clicks named objects, advances frames with
 * Host.Step, and then reads either the screen text or the game state behind it. Shared helpers
 * carry the common paths: TalkToTheSmith and StepUpToTheHerbalist reach the NPC menus,
 * JoinTheHerbalist adds Lin to the team and OpenSettings goes through the system menu. Select
 * moves the UI selection so that a key acts on one control, and Press clicks one object directly
 * when a name is shared. Values such as money, HP or a property are often forced first, so the
 * results can be written as plain numbers.
 */
using System.Linq;
using Fenratro.Data;
using Fenratro.UI;
using Fenratro.UI.Skill;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class MenuTests
    {
        [Fact]
        public void TabOpensTheTeamFormWhoseBagTabsFilterByTypeAndShowTheirSubtabs()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                // Tab opens the team form over the main form, so both are open after the three
                // steps.
                Assert.NotNull(Game.UI.Get<UIMain>());
                var team = Game.UI.Get<UITeam>();
                Assert.NotNull(team);

                Assert.True(Host.Click("Tab1"));
                Host.Step(2);
                Assert.Contains("inventoryTypeName: Armour", Host.Screen());
                // The subtab widget is fetched once and counted again after the switch: 3 of its
                // tabs are active for armour and 6 for weapons.
                var subtabs = team.GetComponentInChildren<WgInventorySubtabs>(true);
                Assert.Equal(3, subtabs.Tabs.Count(t => t.gameObject.activeSelf));

                Assert.True(Host.Click("Tab0"));
                Host.Step(2);
                Assert.Contains("inventoryTypeName: Weapon", Host.Screen());
                Assert.Equal(6, subtabs.Tabs.Count(t => t.gameObject.activeSelf));
            }
        }

        [Fact]
        public void KOpensTheSkillFormOnThePlayerWithTheExperienceShareAtItsStoredStep()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                // K opens the skill form over the main form, showing the player's page.
                Host.PressKey(KeyCode.K);
                Host.Step(3);
                Assert.NotNull(Game.UI.Get<UIMain>());
                Assert.NotNull(Game.UI.Get<UISkill>());
                var screen = Host.Screen();
                Assert.Contains("txtBookName: No book", screen);
                // The share slider's step 1 is labelled Medium and stores a rate of 0.5.
                Assert.Contains("subTitle: Medium", screen);
                Assert.Equal(0.5f, Game.PlayData.SkillExpDistributionRate);
            }
        }

        [Fact]
        public void TheBagEquipsAWeaponInTheChosenSlotAndUsesFoodAfterTheConfirm()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var player = Game.PlayData.Player;
                // The bag starts with the pill, the bun and the ore, so the added sword is the
                // only weapon and sits in cell 0 of the weapon tab.
                Game.PlayData.PlayerInventory.Add(new InventoryEx { ItemId = "wp_iron_sword" }, 1);
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);

                // A weapon without damage values shows its tip and opens the two weapon slots.
                Assert.True(Host.Click("Tab0"));
                Host.Step(2);
                Assert.True(Host.Click("cell0"));
                Host.Step(3);
                // Attack is read after the sword is selected but before it is equipped, so the
                // check below measures the sword's 5 alone.
                int atk = player.Data[CharacterProperty.ATK].Value;
                Assert.True(Host.Click("MinorWeapon"));
                Host.Step(3);
                // The ?. turns an empty slot into a plain mismatch instead of an exception.
                Assert.Equal("wp_iron_sword", player.Equip[EquipType.MinorWeapon]?.ItemId);
                Assert.Equal(atk + 5, player.Data[CharacterProperty.ATK].Value);

                // The bun (cell 1; the battle-only pill is cell 0) asks first, then heals and feeds.
                player.Data[CharacterProperty.HP].Base -= 50;
                // HP is read after being lowered by 50, so the bun's 10 of healing has room to
                // show.
                int hp = player.Data[CharacterProperty.HP].Value;
                Assert.True(Host.Click("Tab2"));
                Host.Step(3);
                // The pill's tip lists it: name, grade, value and when it can be used.
                Assert.True(Host.PointAt("cell0"));
                Host.Step(2);
                Assert.Contains("text_1: Healing Pill", Host.Screen());
                Assert.Contains("text_2: Usable in battle", Host.Screen());
                // A click on the battle-only pill opens no confirm dialog and uses nothing out of
                // battle.
                Assert.True(Host.Click("cell0"));
                Host.Step(3);
                Assert.DoesNotContain("UIDialog", Host.Screen());
                Assert.True(Host.Click("cell1"));
                Host.Step(3);
                // The bun asks first. Only after the confirm does HP rise by 10, the nb_full
                // buffer go to the player and the single bun leave the bag.
                Assert.True(Host.Click("buttonConfirm"));
                Host.Step(3);
                Assert.Equal(hp + 10, player.Data[CharacterProperty.HP].Value);
                Assert.Equal("nb_full", Game.PlayData.NormalBuffers[GameConfig.PlayerTag].Type);
                Assert.DoesNotContain(Game.PlayData.PlayerInventory, ex => ex.ItemId == "food_bun");
            }
        }

        /// <summary>A click on a button of a form, where another open form has one of the same name.</summary>
        internal static void Press(Transform button)
        {
            // Calls OnPointerClick on every click handler of this exact object, with pointerPress
            // set to it. The click therefore reaches this button even when another open form has
            // one of the same name. An object without a handler does nothing.
            foreach (var handler in button.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>())
            {
                handler.OnPointerClick(new UnityEngine.EventSystems.PointerEventData { pointerPress = button.gameObject });
            }
        }

        [Fact]
        public void TheSkillFormOpensTheEquippedBooksTreeAndLearnsANodeOnlyWithItsExperienceAndConditions()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var player = Game.PlayData.Player;
                Game.PlayData.PlayerInventory.Add(new InventoryEx { ItemId = "bk_sword_basic" }, 1);
                Game.Event.Send(new EquipEventArgs
                {
                    ItemEx = Game.PlayData.PlayerInventory.First(e => e.ItemId == "bk_sword_basic"),
                    Character = player,
                    Type = EquipType.Book,
                });
                Host.PressKey(KeyCode.K);
                Host.Step(3);
                // The equip event puts the book in the player's book slot, so K opens the form on
                // Basic Swordplay's tree.
                Assert.Contains("txtTitle: Basic Swordplay", Host.Screen());
                var tree = player.SkillTree["bk_sword_basic"];
                // The thrust node is the child named 1 in the tree's node layer.
                var thrust = GameObject.Find("UISkill").transform.Find("wgSkillTree/nodeLayer/1");

                // Thrust needs 40 experience: at 0 the click shows its tip and no confirm button.
                Press(thrust);
                Host.Step(3);
                // Host.Click returns false here, because there is no confirm button to click.
                Assert.False(Host.Click("confirm"));

                // With the experience but Physique 12, still none: its tip shows the bound unmet.
                tree.CurrentExp = 40;
                // Base is lowered by the gap between Physique's value and 12, which brings the
                // value to exactly 12 while any bonus on top of Base stays. The same pattern sets
                // HP, MP and money in later tests.
                player.Data[CharacterProperty.Physique].Base -= player.Data[CharacterProperty.Physique].Value - 12;
                Press(thrust);
                Host.Step(3);
                Assert.False(Host.Click("confirm"));
                // The tip's two text lines give the property and its lower bound. The newline and
                // the indentation are part of the expected screen text.
                Assert.Contains("text_1: Physique\n          text_2: ≧15", Host.Screen());

                // Learnable, the click selects it and the confirm button learns it.
                player.Data[CharacterProperty.Physique].Base += 3;
                Press(thrust);
                Host.Step(3);
                Assert.DoesNotContain("sn_sword_thrust", tree.ClickedNodes);
                Assert.True(Host.Click("confirm"));
                Host.Step(3);
                Assert.Contains("sn_sword_thrust", tree.ClickedNodes);
            }
        }

        [Fact]
        public void SettingsSwitchTabsWithLbRbStepASliderWithRightApplyWritesTheFileAndDefaultResetsTheGroup()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var form = OpenSettings();
                Assert.True(form.Find("wgScreen").gameObject.activeSelf);

                // RB (period) moves to the audio tab; LB at the first tab would stay.
                Host.PressKey(KeyCode.Period);
                Host.Step(2);
                Assert.False(form.Find("wgScreen").gameObject.activeSelf);
                var audio = form.Find("wgAudio");
                Assert.True(audio.gameObject.activeSelf);

                // The pointer selects the ambient slider; each press of Right steps it once.
                var ambient = audio.Find("Ambient").gameObject;
                Select(ambient);
                Host.PressKey(KeyCode.D);
                Host.Step(5);
                Host.PressKey(KeyCode.D);
                Host.Step(5);
                // Two presses of D take the slider from 80 to 82, one unit each. Game.Setting
                // keeps 80, because the form holds the edit until Save.
                Assert.Equal("82", ambient.transform.Find("valueText").GetComponent<UnityEngine.UI.Text>().text);
                Assert.Equal(80f, Game.Setting.AmbientVolume);

                // Save asks, then writes the group's values into System.setting.
                Press(form.Find("wgButtons/Save"));
                Host.Step(2);
                Assert.True(Host.Click("buttonConfirm"));
                Host.Step(2);
                Assert.Equal(82f, Game.Setting.AmbientVolume);
                // The file stores the settings as JSON, with the saved volume written as 82.0.
                Assert.Contains("\"AmbientVolume\":82.0", System.IO.File.ReadAllText("System.setting"));

                // Default asks, then puts the group back and shows it.
                Press(form.Find("wgButtons/Default"));
                Host.Step(2);
                Assert.True(Host.Click("buttonConfirm"));
                Host.Step(2);
                Assert.Equal(80f, Game.Setting.AmbientVolume);
                // Default writes the file as well, so the reset lasts past a restart without
                // another Save.
                Assert.Contains("\"AmbientVolume\":80.0", System.IO.File.ReadAllText("System.setting"));
                Assert.Equal("80", ambient.transform.Find("valueText").GetComponent<UnityEngine.UI.Text>().text);

                // LB (comma) on the audio tab goes back to the screen tab.
                Host.PressKey(KeyCode.Comma);
                Host.Step(2);
                Assert.True(form.Find("wgScreen").gameObject.activeSelf);
            }
        }
    
        [Fact]
        public void MOpensTheJournalWithTheAcceptedQuestAndAClickTracksIt()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                // Accepts q_herbs directly through the flow action, with no talk involved.
                new Fenratro.Flow.GivenQuestAction { questId = "q_herbs", type = QuestEventType.Accept }.GetValue();
                Host.Step(2);
                Assert.Contains("q_herbs", Game.PlayData.Quest.InProgressQuest);
                // The quest and its first sub-quest each announce themselves.
                while (Host.Click("buttonConfirm"))
                {
                    Host.Step(2);
                }
                // Tracking is cleared, so the cell click below is what sets it.
                Game.PlayData.Quest.TrackedQuestID = null;
                Host.PressKey(KeyCode.M);
                Host.Step(3);
                var map = Game.UI.Get<UIQuestMap>();
                Assert.NotNull(map);
                Assert.Contains("nameText: Herbs for Lin", Host.Screen());
                // Single picks the quest's cell by id, inactive cells included, and fails if the
                // cell is missing or shown twice.
                var cell = map.GetComponentsInChildren<WgQuestCell>(true).Single(c => c.id == "q_herbs");
                cell.Click();
                Host.Step(2);
                Assert.Equal("q_herbs", Game.PlayData.Quest.TrackedQuestID);
            }
        }

        [Fact]
        public void RestForTwoHoursPassesTheTimeAndGivesBackFifteenPercentOfHpAndMpEachHour()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var player = Game.PlayData.Player;
                // The time is set to 8:00, so the Hour10 choice below means a rest of two hours.
                Game.Time.SetTime(new System.DateTime(2018, 7, 10, 8, 0, 0));
                // HP and MP are brought down to 1, so two hours of recovery cannot reach the
                // maximum and be cut off.
                player.Data[CharacterProperty.HP].Base -= player.Data[CharacterProperty.HP].Value - 1;
                player.Data[CharacterProperty.MP].Base -= player.Data[CharacterProperty.MP].Value - 1;
                int hp = player.Data[CharacterProperty.HP].Value;
                int mp = player.Data[CharacterProperty.MP].Value;
                // One hour's share, rounded. A MaxHP of 140 would give round(21.0) = 21 per hour,
                // or 42 over the rest.
                int hpStep = Mathf.RoundToInt(player.Data[CharacterProperty.MaxHP].Value * 0.15f);
                int mpStep = Mathf.RoundToInt(player.Data[CharacterProperty.MaxMP].Value * 0.15f);

                // Lin offers a rest: her talk's second option opens the rest form.
                StepUpToTheHerbalist();
                Host.PressKey(KeyCode.E);
                Host.Step(10);
                Assert.True(Host.Click("Option2"));
                Host.Step(3);
                Assert.NotNull(Game.UI.Get<UIRest>());
                Assert.True(Host.Click("Hour10"));
                Host.Step(2);
                Assert.True(Host.Click("buttonConfirm"));
                // The rest runs on game time over many frames. The wait allows 600 steps for the
                // clock to reach 10, then five more steps let the last hour's recovery land.
                Assert.True(Host.StepUntil(() => Game.Time.CurrentTime.Hour == 10, 600));
                Host.Step(5);
                Assert.Equal(hp + 2 * hpStep, player.Data[CharacterProperty.HP].Value);
                Assert.Equal(mp + 2 * mpStep, player.Data[CharacterProperty.MP].Value);
            }
        }

        [Fact]
        public void RepairAllBringsTheWornSwordBackToFullDurabilityAndTakesItsCost()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var player = Game.PlayData.Player;
                var sword = new InventoryEx { ItemId = "wp_iron_sword" };
                Game.PlayData.PlayerInventory.Add(sword, 1);
                // The entry edited is the bag's last sword, the one just added, so the durability
                // change is on what the bag holds.
                sword = Game.PlayData.PlayerInventory.Last(e => e.ItemId == "wp_iron_sword");
                sword.Durability = sword.MaxDurability - 40;
                // Money is set to exactly 100 by the same Base pattern, so the cost shows as 100
                // minus what is left.
                player.Data[CharacterProperty.Money].Base += 100 - player.Data[CharacterProperty.Money].Value;

                // The smith's first option opens the repair form, which takes the input; Cancel closes it.
                TalkToTheSmith();
                Assert.True(Host.Click("Option1"));
                Host.Step(3);
                Assert.Contains("label: Repair all", Host.Screen());
                Assert.True(Host.Click("btnRepairAll"));
                Host.Step(2);
                Assert.Equal(sword.MaxDurability, sword.Durability);
                // fm_repair: the 40 points lost times (level White + 1).
                Assert.Equal(60, player.Data[CharacterProperty.Money].Value);
                // Escape closes the repair form, which holds the input, and the main state stays
                // InGame.
                Host.PressKey(KeyCode.Escape);
                Host.Step(3);
                Assert.Null(Game.UI.Get<UIRepair>());
                Assert.IsType<Fenratro.FSM.Main.InGame>(Game.FSM.enabledState);
            }
        }

        /// <summary>Talks to the smith, as E does with him in front.</summary>
        private static void TalkToTheSmith()
        {
            // Runs the target panel's action on the smith's entity directly, so the test needs no
            // walk to him.
            Game.UI.Get<UITargetEntity>().ExecuteAction(Game.EntityManager.GetEntity("n_smith"));
            Host.Step(10);
            // The greeting proves the smith's talk is open, and the options clicked after it
            // belong to this talk.
            Assert.Contains("dialogTxt: The forge is hot. What will it be?", Host.Screen());
        }
    
        [Fact]
        public void HSmeltsTheIronSwordFromTheTwoOreOnceEverySlotIsFilled()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var bag = Game.PlayData.PlayerInventory;
                // Adds up Count over every entry with that id, since one item can sit in several
                // stacks.
                System.Func<string, int> count = id => bag.FindAll(e => e.ItemId == id).Sum(e => e.Count);
                int swords = count("wp_iron_sword");
                Assert.Equal(2, count("mat_iron_ore"));

                Host.PressKey(KeyCode.H);
                Host.Step(3);
                Assert.True(Host.Click("cell0"));
                Host.Step(2);
                // The first recipe asks for iron ore.
                Assert.Contains("materialHint: Iron Ore", Host.Screen());
                // A slot takes one ore; the smelt waits for the other, which auto fill fills.
                Assert.True(Host.Click("Material0"));
                Host.Step(2);
                Assert.True(Host.Click("smelt"));
                Host.Step(2);
                // The ore leaves the bag as it enters the slot, so 2 becomes 1 before any smelt,
                // and the refused smelt makes no sword.
                Assert.Equal(1, count("mat_iron_ore"));
                Assert.Equal(swords, count("wp_iron_sword"));
                Assert.True(Host.Click("autoFill"));
                Host.Step(2);
                Assert.True(Host.Click("smelt"));
                Host.Step(2);
                // With both slots filled, the smelt takes the ore and gives one sword.
                Assert.Equal(0, count("mat_iron_ore"));
                Assert.Equal(swords + 1, count("wp_iron_sword"));
            }
        }

        [Fact]
        public void HelpFromTheSystemMenuShowsItsCatalogueAndATopicsTextAndCancelGoesBack()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                // In the world, Escape opens the system menu, where Help is clicked.
                Host.PressKey(KeyCode.Escape);
                Host.Step(3);
                Assert.True(Host.Click("Help"));
                Host.Step(3);
                // It opens on the first topic, its catalogue unfolded.
                var screen = Host.Screen();
                Assert.Contains("Catalog1: Basics", screen);
                Assert.Contains("Topic102: The menus", screen);
                Assert.Contains("topicTitle: Moving about", screen);

                // A click on a topic shows its text under its title.
                Assert.True(Host.Click("Topic102"));
                Host.Step(2);
                Assert.Contains("topicContent: The menus\nTab opens the team", Host.Screen());
                // Escape from help returns to the system menu, not to the world.
                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                Assert.Null(Game.UI.Get<UIHelp>());
                Assert.NotNull(Game.UI.Get<UISystem>());
            }
        }

        [Fact]
        public void NListsTheHerbFinderWithItsProgressAndReachedOnceTheHerbPatchIsFound()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                Host.PressKey(KeyCode.N);
                Host.Step(3);
                // Before the patch is found, the entry shows 0 of 1.
                Assert.Contains("label: Herb Finder: 0/1", Host.Screen());
                Assert.True(Host.Click("A_herb_finder"));
                Host.Step(2);
                Assert.Contains("description: Find the river herb patch.", Host.Screen());
                Host.PressKey(KeyCode.Escape);
                Host.Step(3);

                // The player's body meets the herb patch's trigger box.
                var box = Game.EntityManager.GetComponent<Fenratro.Features.EventCubeObjectComponent>("ec_herb_patch");
                // SendMessage calls the box's OnTriggerEnter with the player's collider, as
                // physics would on contact.
                box.Object.SendMessage("OnTriggerEnter", Game.PlayerFSM.Player.GetComponent<Collider>());
                Host.Step(3);
                Host.PressKey(KeyCode.N);
                Host.Step(3);
                // After the trigger, the same entry reads Reached.
                Assert.Contains("label: Herb Finder: Reached", Host.Screen());
            }
        }

        [Fact]
        public void JLearnsATalentWithAPointAndRefusesOneWhoseConditionFails()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var player = Game.PlayData.Player;
                var talent = player.TalentData;
                int qinggong = player.Data[CharacterProperty.Qinggong].Value;
                Host.PressKey(KeyCode.J);
                Host.Step(3);
                // The player starts with one talent point.
                Assert.Contains("pointText: 1", Host.Screen());

                // Steady Mind needs Neigong 15: the player's 10 is refused, the point kept.
                Assert.True(Host.Click("AllAround"));
                Host.Step(2);
                Assert.True(Host.Click("1_steady_mind"));
                Host.Step(2);
                Assert.DoesNotContain("1_steady_mind", talent.ClickedNodes);
                Assert.Equal(1, talent.NewPoint);
                Assert.Contains("text_1: Needs property\n        text_2: Neigong", Host.Screen());

                // Light Body follows the learned Swift Feet: the point buys it, its Qinggong and Speed.
                Assert.True(Host.Click("Fast"));
                Host.Step(2);
                Assert.True(Host.Click("0_light_body"));
                Host.Step(2);
                Assert.Contains("0_light_body", talent.ClickedNodes);
                Assert.Equal(0, talent.NewPoint);
                Assert.Contains("pointText: 0", Host.Screen());
                Assert.Equal(qinggong + 3, player.Data[CharacterProperty.Qinggong].Value);
                // Light Body adds 3 Qinggong and sets the Speed value to 25.
                Assert.Equal(25, talent.Values[TalentProperty.Speed]);
                // The radar draws Speed as a fraction of the talent maximum, 25 / Max, compared to
                // three places.
                Assert.Equal(25f / talent.Max, GameObject.Find("radar").GetComponent<Hexagonal>().value[(int)TalentProperty.Speed], 3);
            }
        }

        [Fact]
        public void TheMvcExampleAddsRenamesAndRemovesRowsAndAnEmptyRemoveThrows()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                // The example form is opened straight after boot, without entering the world.
                var form = Game.UI.Open<Fenratro.UI.Example.UIMvcExampleForm>();
                Host.Step(1);
                var texts = form.GetComponentsInChildren<UnityEngine.UI.Text>(true);
                var character = texts.Single(t => t.name == "textCharacter");
                var name = texts.Single(t => t.name == "textName");

                form.OnAddClick();
                form.OnAddClick();
                // The two adds make the rows Name 0 and Name 1.
                Assert.Contains("Name 1", character.text);
                form.GetComponentInChildren<UnityEngine.UI.InputField>(true).text = "Lin";
                // The change writes the input's Lin into the shown name.
                form.OnChangeClick();
                Assert.Equal("Name: Lin", name.text);

                // Each remove takes the first row: Name 0 goes first, then Name 1, which leaves
                // the list empty.
                form.OnRemoveClick();
                Assert.DoesNotContain("Name 0", character.text);
                form.OnRemoveClick();
                Assert.DoesNotContain("Name 1", character.text);
                // The example removes the first row without a check: an empty list throws.
                Assert.Throws<System.ArgumentOutOfRangeException>(() => form.OnRemoveClick());
            }
        }

        [Fact]
        public void DecomposingTheSwordRemovesItAndGivesTheOreOfItsFormula()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var player = Game.PlayData.Player;
                var bag = Game.PlayData.PlayerInventory;
                bag.Add(new InventoryEx { ItemId = "wp_iron_sword" }, 1);
                // The ore is counted across all its stacks before the decompose.
                int ore = bag.FindAll(e => e.ItemId == "mat_iron_ore").Sum(e => e.Count);
                player.Data[CharacterProperty.Money].Base += 100 - player.Data[CharacterProperty.Money].Value;

                // The smith's second option opens the decompose form.
                TalkToTheSmith();
                Assert.True(Host.Click("Option2"));
                Host.Step(3);
                // The list names its cells by index.
                Assert.True(Host.Click("0"));
                Host.Step(2);
                Assert.True(Host.Click("btnDecompose"));
                Host.Step(3);
                Assert.DoesNotContain(bag, e => e.ItemId == "wp_iron_sword");
                // The sword's formula gives back one ore.
                Assert.Equal(ore + 1, bag.FindAll(e => e.ItemId == "mat_iron_ore").Sum(e => e.Count));
                // fm_decompose: (level White + 1) times one material.
                Assert.Equal(99, player.Data[CharacterProperty.Money].Value);
            }
        }

        [Fact]
        public void ClosedDecomposeRepairAndBookFormsLetGoOfTheBagSoItKeepsItsItems()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var bag = Game.PlayData.PlayerInventory;
                // The bag as sorted "id xcount" strings, so the comparison ignores order, which
                // the team form changes.
                var held = bag.Select(e => e.ItemId + " x" + e.Count).OrderBy(s => s).ToList();
                // Any error logged from here on counts against the test.
                int errors = Debug.ErrorCount;

                // Each smith form is opened and closed twice: the decompose form twice, then the
                // repair form twice.
                foreach (var option in new[] { "Option2", "Option2", "Option1", "Option1" })
                {
                    TalkToTheSmith();
                    Assert.True(Host.Click(option));
                    Host.Step(3);
                    Host.PressKey(KeyCode.Escape);
                    Host.Step(3);
                }
                Host.PressKey(KeyCode.K);
                Host.Step(3);
                // btnBook opens the book form from the skill form. The two Escapes close it first
                // and then the skill form.
                Assert.True(Host.Click("btnBook"));
                Host.Step(3);
                Host.PressKey(KeyCode.Escape);
                Host.Step(3);
                Host.PressKey(KeyCode.Escape);
                Host.Step(3);
                // The team form orders the bag, emptying and refilling it.
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);

                // After the team form has emptied and refilled the bag, the items and counts must
                // match the snapshot, with no new errors.
                Assert.Equal(held, bag.Select(e => e.ItemId + " x" + e.Count).OrderBy(s => s).ToList());
                Assert.Equal(errors, Debug.ErrorCount);
            }
        }

        /// <summary>A step (W) up to the herbalist in front of the player: she is then the nearest in sight.</summary>
        private static void StepUpToTheHerbalist()
        {
            // W is held for two steps and then released. The player must settle in Idle within 60
            // steps, and ten more steps pass before the caller talks.
            Host.HoldKey(KeyCode.W, true);
            Host.Step(2);
            Host.HoldKey(KeyCode.W, false);
            Assert.True(Host.StepUntil(() => Game.PlayerFSM.enabledState is FSM.Player.Idle, 60));
            Host.Step(10);
        }

        /// <summary>Steps up to the herbalist in front of the player and talks to her until she has joined and the world goes on.</summary>
        internal static void JoinTheHerbalist()
        {
            StepUpToTheHerbalist();
            Host.PressKey(KeyCode.E);
            Host.Step(10);
            Host.PressKey(KeyCode.Return);
            // Lin must be on the team within 120 steps.
            Assert.True(Host.StepUntil(() => Game.Teammates.ContainsCharacterId("cp_lin"), 120));
            // Her last line stays until it is confirmed once the join's fade is over; back in the
            // world, her joining talk follows.
            for (int i = 0; i < 10 && !Host.Screen().Contains("dialogTxt: I will keep my herb bag ready."); i++)
            {
                // Each Return, followed by 20 steps, lets the talk move on. The loop stops after
                // ten tries, so a missing line fails at the assert below instead of looping
                // forever.
                Host.PressKey(KeyCode.Return);
                Host.Step(20);
            }
            Assert.Contains("dialogTxt: I will keep my herb bag ready.", Host.Screen());
            Host.PressKey(KeyCode.Return);
            Assert.True(Host.StepUntil(() => Game.FSM.enabledState is Fenratro.FSM.Main.InGame, 60));
            // Forty steps let the world settle before the caller goes on.
            Host.Step(40);
        }

        [Fact]
        public void YSortsTheBagByIdSoTheBunComesBeforeThePill()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var bag = Game.PlayData.PlayerInventory;
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                Assert.True(Host.Click("Tab2"));
                Host.Step(3);
                // Unsorted, cell 0 is the battle-only pill: a click asks nothing.
                Assert.Equal(new[] { "med_pill", "food_bun", "mat_iron_ore" }, bag.Select(e => e.ItemId));
                Assert.True(Host.Click("cell0"));
                Host.Step(3);
                Assert.DoesNotContain("UIDialog", Host.Screen());

                // Y (R) orders the bag and the shown tab by id.
                Host.PressKey(KeyCode.R);
                Host.Step(3);
                // Ordered by id, the bun comes first, and in cell 0 it asks before it is used.
                Assert.Equal(new[] { "food_bun", "mat_iron_ore", "med_pill" }, bag.Select(e => e.ItemId));
                Assert.True(Host.Click("cell0"));
                Host.Step(3);
                Assert.Contains("UIDialog", Host.Screen());
            }
        }

        [Fact]
        public void AClickOnOreInTheBagLeavesIt()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var bag = Game.PlayData.PlayerInventory;
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                // Tab3 holds the materials, and the ore is its first cell.
                Assert.True(Host.Click("Tab3"));
                Host.Step(3);
                Assert.True(Host.Click("cell0"));
                Host.Step(3);
                // Both ore remain: a click on a material uses nothing.
                Assert.Equal(2, bag.FindAll(e => e.ItemId == "mat_iron_ore").Sum(e => e.Count));
            }
        }

        [Fact]
        public void ANewItemsBadgeShowsOnItsTabUntilTheBagIsClosed()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                // IsNew is set on the added sword, so the weapon tab carries the badge.
                var sword = new InventoryEx { ItemId = "wp_iron_sword", IsNew = true };
                Game.PlayData.PlayerInventory.Add(sword, 1);
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                var badge = GameObject.Find("UITeam").transform.Find("inventoryTabs/Tab0/New");
                Assert.True(badge.gameObject.activeInHierarchy);

                // Closing the bag marks every item as seen; the badge is gone on the next opening.
                Host.PressKey(KeyCode.Escape);
                Host.Step(3);
                Assert.Null(Game.UI.Get<UITeam>());
                Assert.False(sword.IsNew);
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                badge = GameObject.Find("UITeam").transform.Find("inventoryTabs/Tab0/New");
                Assert.False(badge.gameObject.activeInHierarchy);
            }
        }

        [Fact]
        public void TakingMoreThanTheBagHoldsEmptiesTheStackAndUsingWhatIsGoneIsRefused()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var player = Game.PlayData.Player;
                var bag = Game.PlayData.PlayerInventory;
                // Single also checks that the bag holds exactly one bun entry.
                var bun = bag.Single(e => e.ItemId == "food_bun");
                Assert.Equal(1, bun.Count);

                // The flow's inventory action takes three buns from one: the stack leaves the bag.
                new Fenratro.Flow.InventoryAction { state = Fenratro.Flow.SetFlagAction.Method.Sub, inventoryId = "food_bun", count = 3 }.GetValue();
                Host.Step(2);
                Assert.DoesNotContain(bag, e => e.ItemId == "food_bun");
                // Remove on an entry that has left the bag returns false.
                Assert.False(bag.Remove(bun, 1));
                // No entry is left with a count of 0 or less.
                Assert.True(bag.All(e => e.Count > 0));

                // Eating the bun that is gone gives nothing.
                player.Data[CharacterProperty.HP].Base -= 50;
                int hp = player.Data[CharacterProperty.HP].Value;
                // The eat event still names the bun object that left the bag.
                Game.Event.Send(new NormalEventArgs { ItemEx = bun, Character = player });
                Host.Step(2);
                Assert.Equal(hp, player.Data[CharacterProperty.HP].Value);
                Assert.False(Game.PlayData.NormalBuffers.ContainsKey(GameConfig.PlayerTag));
            }
        }

        [Fact]
        public void TheTeamSwitchesToTheHerbalistAndEquipsHerWithTheSwordAfterComparingTheSlot()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                JoinTheHerbalist();
                var player = Game.PlayData.Player;
                var lin = Game.Character["cp_lin"];
                Game.PlayData.PlayerInventory.Add(new InventoryEx { ItemId = "wp_iron_sword" }, 1);
                // Both attacks are read before the equip, so each side's change can be checked.
                int linAtk = lin.Data[CharacterProperty.ATK].Value;
                int playerAtk = player.Data[CharacterProperty.ATK].Value;
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                Assert.Contains("characterName: " + player.Name, Host.Screen());
                // The teammate tab is named after the character id.
                Assert.True(Host.Click("cp_lin"));
                Host.Step(3);
                Assert.Contains("characterName: Herbalist Lin", Host.Screen());

                // The sword opens the weapon slots; the first slot is selected and compared with it.
                Assert.True(Host.Click("Tab0"));
                Host.Step(2);
                Assert.True(Host.Click("cell0"));
                Host.Step(3);
                var screen = Host.Screen();
                Assert.Contains("newName: Iron Sword", screen);
                // The compare panel shows the sword's name and its +5 attack difference.
                Assert.Contains("difference: Attack +5", screen);

                Assert.True(Host.Click("MajorWeapon"));
                Host.Step(3);
                // Choosing the slot closes the compare overlay.
                Assert.Null(Game.UI.Get<UIOverlay>());
                Assert.Equal("wp_iron_sword", lin.Equip[EquipType.MajorWeapon]?.ItemId);
                Assert.Equal(linAtk + 5, lin.Data[CharacterProperty.ATK].Value);
                // The player's attack does not move, because the sword goes to the character whose
                // page is shown.
                Assert.Equal(playerAtk, player.Data[CharacterProperty.ATK].Value);
            }
        }

        [Fact]
        public void TheTeamFormTakesThePlayersTitleOffOnCancelAndWearsItOnConfirmAndATeammateMayHaveNone()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var player = Game.PlayData.Player;
                // Moral is read with Wanderer worn: taking the title off lowers Moral by 1, and
                // wearing it again restores it.
                int moral = player.Data[CharacterProperty.Moral].Value;
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                Assert.Contains("nicknameName: Wanderer", Host.Screen());

                // Escape is Cancel for the selected title (no title left, and no script for it).
                Select(GameObject.Find("nickname"));
                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                Assert.Null(player.Nickname);
                Assert.Equal(moral - 1, player.Data[CharacterProperty.Moral].Value);

                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                // A click on the nickname slot of the reopened form wears Wanderer again.
                Assert.True(Host.Click("nickname"));
                Host.Step(2);
                Assert.Contains("nicknameName: Wanderer", Host.Screen());
                Assert.Equal(moral, player.Data[CharacterProperty.Moral].Value);

                // A teammate whose title the flow changes to an unknown one, or to none, is left without one.
                new Fenratro.Flow.TeammateAction { NpcId = "n_lin", method = Fenratro.Flow.SetFlagAction.Method.Add }.GetValue();
                // The titles are set in turn: known, unknown, known, empty. The final check sees
                // the last one, and an empty id leaves Lin with no title.
                foreach (var title in new[] { "nk_wanderer", "nk_unknown", "nk_wanderer", string.Empty })
                {
                    new Fenratro.Flow.SetNpcNicknameAction { npcId = "n_lin", nicknameId = title }.GetValue();
                }
                // The title is read from the character data of the n_lin entity.
                Assert.Null(Game.EntityManager.GetComponent<CharacterData>("n_lin").Character.Nickname);
            }
        }

        [Fact]
        public void CancelOnTheHerbalistsTabDismissesHerAfterTheConfirmAndHerLeavingTalkFollows()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                JoinTheHerbalist();
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                var tabs = GameObject.Find("UITeam").transform.Find("teammareTabs");

                // Escape is Cancel for the selected tab, then System for the menu.
                Select(GameObject.Find("Player"));
                // The player's own tab has nothing to dismiss, so no dialog opens and Escape
                // closes the team form.
                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                Assert.DoesNotContain("UIDialog", Host.Screen());
                Assert.DoesNotContain("UITeam", Host.Screen());
                Host.PressKey(KeyCode.Tab);
                Host.Step(3);
                // The reopened form is a new object, so its tab row is looked up again for the
                // check after the dismissal.
                tabs = GameObject.Find("UITeam").transform.Find("teammareTabs");
                Select(GameObject.Find("cp_lin"));
                // The confirm takes the input, so the menu stays behind it.
                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                // Confirming the dialog removes Lin from the team and her tab from the row.
                Assert.True(Host.Click("buttonConfirm"));
                Host.Step(2);
                Assert.False(Game.Teammates.ContainsCharacterId("cp_lin"));
                Assert.Null(tabs.Find("cp_lin"));

                // Her leaving talk must appear within 30 steps.
                Assert.True(Host.StepUntil(() => Host.Screen().Contains("dialogTxt: Take care on the road."), 30));
            }
        }
        /// <summary>The learned-book list of the open skill form, as the screen shows it.</summary>
        private static string LearnedList()
        {
            var screen = Host.Screen();
            int start = screen.IndexOf("wgLearnTree");
            // The screen text from the wgLearnTree marker up to wgChangeBook. If either marker is
            // missing, Substring throws instead of returning a wrong slice.
            return screen.Substring(start, screen.IndexOf("wgChangeBook") - start);
        }

        /// <summary>Selects a button or slider of the open form, as the pointer or the arrow keys would.</summary>
        private static void Select(GameObject item)
        {
            // Sets the event system's selection, so Escape or the stepping keys act on this
            // control.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(item);
        }

        /// <summary>From the world, Escape's system menu opens the settings; returns their form.</summary>
        private static Transform OpenSettings()
        {
            Host.PressKey(KeyCode.Escape);
            Host.Step(2);
            Assert.True(Host.Click("Setting"));
            Host.Step(3);
            // GameObject.Find sees only active objects, so the settings form must be open at this
            // point.
            return GameObject.Find("UISetting").transform;
        }

        [Fact]
        public void TheSkillFormListsTheBookInProgressAndAfterMasteringItUnderCompleted()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                Host.PressKey(KeyCode.K);
                Host.Step(3);
                // The inner art in use stands in its own row; the sword book is in progress.
                Assert.Contains("text: Basic Swordplay", LearnedList());
                // completeButton shows the completed books, and Basic Swordplay is not among them
                // yet.
                Assert.True(Host.Click("completeButton"));
                Host.Step(2);
                Assert.DoesNotContain("text: Basic Swordplay", LearnedList());

                // Adding Thrust straight to the clicked nodes is enough for the book to count as
                // completed.
                Game.PlayData.Player.SkillTree["bk_sword_basic"].ClickedNodes.Add("sn_sword_thrust");
                Assert.True(Host.Click("completeButton"));
                Host.Step(2);
                Assert.Contains("text: Basic Swordplay", LearnedList());
                // trainingButton shows the books in progress, which no longer include the
                // completed one.
                Assert.True(Host.Click("trainingButton"));
                Host.Step(2);
                Assert.DoesNotContain("text: Basic Swordplay", LearnedList());
            }
        }

        [Fact]
        public void TheInnerArtAndCounterSlotsClearOnCancelAndAreSetFromTheLearnedSkills()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var player = Game.PlayData.Player;
                Host.PressKey(KeyCode.K);
                Host.Step(3);

                // Escape is Cancel for the selected slot, then System closes the menu.
                Select(GameObject.Find("btnNeigongSkill"));
                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                // Cancel on the inner-art slot leaves an empty id, not null. Escape also closes
                // the form, which is why K opens it again.
                Assert.Equal(string.Empty, player.CurrentNeiGongID);
                Host.PressKey(KeyCode.K);
                Host.Step(3);
                // Once the slot is empty, Breathing Method shows in the learned list.
                Assert.Contains("text: Breathing Method", LearnedList());
                Assert.True(Host.Click("btnNeigongSkill"));
                Host.Step(3);
                Assert.Contains("text: Calm Breath", Host.Screen());
                // Picking the first candidate makes bk_neigong_basic the inner art.
                Assert.True(Host.Click("cell0"));
                Host.Step(3);
                Assert.Equal("bk_neigong_basic", player.CurrentNeiGongID);

                // The shipped Slash is a counter skill.
                Assert.True(Host.Click("btnCounterSkill"));
                Host.Step(3);
                Assert.Contains("text: Slash", Host.Screen());
                Assert.True(Host.Click("cell0"));
                Host.Step(3);
                // The counter slot is kept per character id in the play data.
                Assert.Equal("sn_sword_slash", Game.PlayData.SkillCounter[player.Id]);
                Select(GameObject.Find("btnCounterSkill"));
                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                // Cancel sets the player's counter entry to an empty string and keeps its key.
                Assert.Equal(string.Empty, Game.PlayData.SkillCounter[player.Id]);
            }
        }

        [Fact]
        public void TheExperienceShareSliderStepsDownAndUpForThePlayerAndIsHiddenForATeammate()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                Host.PressKey(KeyCode.K);
                Host.Step(3);

                // Down on the selected slider steps it from Medium to Low: a quarter of the experience.
                var slider = GameObject.Find("sliderDistribute");
                Select(slider);
                Host.PressKey(KeyCode.S);
                Host.Step(5);
                // Each press moves one notch: Medium at 0.5 goes down to Low at 0.25.
                Assert.Equal(0.25f, Game.PlayData.SkillExpDistributionRate);
                Assert.Contains("subTitle: Low", Host.Screen());
                // Up (W) steps it back.
                Host.PressKey(KeyCode.W);
                Host.Step(5);
                Assert.Equal(0.5f, Game.PlayData.SkillExpDistributionRate);

                // A teammate's page hides it: the share is the player's alone.
                new Fenratro.Flow.TeammateAction { NpcId = "n_lin", method = Fenratro.Flow.SetFlagAction.Method.Add }.GetValue();
                Host.Step(3);
                Assert.True(Host.Click("cp_lin"));
                Host.Step(3);
                // The same slider object is hidden on Lin's page and shown again on the player's
                // page.
                Assert.False(slider.activeInHierarchy);
                Assert.True(Host.Click("Player"));
                Host.Step(3);
                Assert.True(slider.activeInHierarchy);
            }
        }

        [Fact]
        public void TheScreenPanelsQualitySliderPicksTheFantasticPresetAndSaveAppliesAndWritesIt()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var form = OpenSettings();
                // The default settings are the Good preset.
                var quality = form.Find("wgScreen/sliderQuality").gameObject;
                Assert.Contains("subTitle: Good", Host.Screen());

                Select(quality);
                Host.PressKey(KeyCode.D);
                Host.Step(5);
                Host.PressKey(KeyCode.D);
                Host.Step(5);
                // Two steps from Good reach Fantastic.
                Assert.Contains("subTitle: Fantastic", Host.Screen());

                Press(form.Find("wgButtons/Save"));
                Host.Step(2);
                Assert.True(Host.Click("buttonConfirm"));
                Host.Step(2);
                Assert.Equal(GraphicsSetting.Fantastic, Game.Setting.Graphics);
                // Save with confirm applies the preset as quality level 5 with the engine values
                // below, and the file stores level 5.
                Assert.Equal(5, QualitySettings.GetQualityLevel());
                // The preset reaches the engine: its shadows, vsync and anti-aliasing.
                Assert.Equal(ShadowQuality.HardOnly, QualitySettings.shadows);
                Assert.Equal(200f, QualitySettings.shadowDistance);
                Assert.Equal(1, QualitySettings.vSyncCount);
                Assert.Equal(UnityEngine.Rendering.PostProcessing.PostProcessLayer.Antialiasing.SubpixelMorphologicalAntialiasing,
                    Camera.main.GetComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>().antialiasingMode);
                Assert.Contains("\"QualityLevel\":5", System.IO.File.ReadAllText("System.setting"));
            }
        }

        [Fact]
        public void TheMapMarksThePlayerAndTheQuestPlaceAndAClickOnTheGateTeleportsAfterTheConfirm()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                new Fenratro.Flow.GivenQuestAction { questId = "q_herbs", type = QuestEventType.Accept }.GetValue();
                Host.Step(2);
                while (Host.Click("buttonConfirm"))
                {
                    Host.Step(2);
                }
                var gate = Game.Data.Get<TeleporterItem>("tp_village");
                gate.isAvailable = true;

                Host.PressKey(KeyCode.M);
                Host.Step(3);
                var map = Game.UI.Get<UIQuestMap>();
                Assert.NotNull(map);
                var icons = map.GetComponentsInChildren<WgMapIcon>().Where(i => i.transform.parent.name == "iconsParent").Select(i => i.name).ToList();
                // Three icons sit under iconsParent, in this order: the player, the place for
                // q_herbs_gather and the now available village gate.
                Assert.Equal(new[] { "Player_Player", "Quest_q_herbs_gather", "Teleporter_tp_village" }, icons);

                // The mouse moves onto the gate's icon, and its click asks to go there.
                Host.SetMousePosition(map.transform.Find("iconsParent/Teleporter_tp_village").position);
                // The mouse axis moves for two steps, so the pointer counts as moved onto the icon
                // before the click.
                Host.SetAxis("Mouse X", 1f);
                Host.Step(2);
                Host.SetAxis("Mouse X", 0f);
                Host.PressKey(KeyCode.Mouse0);
                Host.Step(2);
                Assert.Contains("Travel to Village Gate?", Host.Screen());
                Assert.True(Host.Click("buttonConfirm"));
                // The confirm starts the Teleporter state within 10 steps, and the return to
                // InGame may take up to 600.
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is Fenratro.FSM.Main.Teleporter, 10));
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is Fenratro.FSM.Main.InGame, 600));
                // The player lands within 0.01 of one unit above the gate.
                Assert.True(Vector3.Distance(gate.Position + Vector3.up, Game.PlayerFSM.Player.transform.position) < 0.01f);
                Assert.Null(Game.UI.Get<UIQuestMap>());
                Assert.Null(Game.UI.Get<UIMain>());
                // Put one unit up, he falls onto the ground at the gate and stands: the map opens again.
                Assert.True(Host.StepUntil(() => Game.PlayerFSM.enabledState is FSM.Player.Idle, 90));
                // Once standing, the player is within 0.01 of the gate's position itself.
                Assert.True(Vector3.Distance(gate.Position, Game.PlayerFSM.Player.transform.position) < 0.01f);
                Host.PressKey(KeyCode.M);
                Host.Step(3);
                Assert.NotNull(Game.UI.Get<UIQuestMap>());
            }
        }

        [Fact]
        public void RestCutsDebuffsAndFoodEachHourThenRefreshesTheNpcsAndPlaysTheCompanionsRestTalk()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                // Lin joins directly through her entity, and Return answers her joining talk.
                Assert.Equal(AddTeammateResult.Success, Game.Teammates.AddByEntityID("n_lin"));
                Assert.True(Host.StepUntil(() => Game.UI.Get<UITalk>() != null, 30));
                Host.Step(5);
                Host.PressKey(KeyCode.Return);
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is Fenratro.FSM.Main.InGame, 60));
                var player = Game.PlayData.Player;
                // Lin's data is taken from the teammates list, where her debuff is set.
                var lin = Game.Teammates.GetAllData<CharacterData>().Single(d => d.Id == "cp_lin");
                player.Data[CharacterProperty.Injured].Base = 40;
                player.Data[CharacterProperty.Poisoned].Base = 60;
                lin.Data[CharacterProperty.Wounded].Base = 20;
                // The food buffer is set to 6.
                Game.PlayData.NormalBuffers["Player"] = ("nb_full", 6, false);
                // At 19:00, resting to Hour21 takes two hours and passes the guard's 20:00
                // routine.
                Game.Time.SetTime(new System.DateTime(2018, 7, 10, 19, 0, 0));
                var guard = Game.EntityManager.GetEntity("n_guard").GetComponent<Fenratro.Features.NpcObjectComponent>();
                // Before the rest, the guard keeps his day talk.
                Assert.Equal("t_guard_01", guard.Npc.TalkID);

                Game.UI.Open<UIRest>();
                Host.Step(3);
                Assert.True(Host.Click("Hour21"));
                Host.Step(2);
                Assert.True(Host.Click("buttonConfirm"));
                Assert.True(Host.StepUntil(() => Game.Time.CurrentTime.Hour == 21, 600));
                Host.Step(5);
                // Each hour: debuffs under 50 fall by 15 (not below 0), food is left for one hour.
                Assert.Equal(10, player.Data[CharacterProperty.Injured].Value);
                // Injured 40 loses 15 twice and ends at 10. Poisoned 60 is not under 50 and stays.
                // Lin's Wounded 20 falls to 5 and then to 0.
                Assert.Equal(60, player.Data[CharacterProperty.Poisoned].Value);
                Assert.Equal(0, lin.Data[CharacterProperty.Wounded].Value);
                Assert.Equal(1, Game.PlayData.NormalBuffers["Player"].Time);
                // The guard's 20 o'clock routine, held back while resting, is applied at the end.
                Assert.Equal("t_guard_night", guard.Npc.TalkID);
                Assert.Equal(NpcStatus.Sleeping, guard.Npc.CurrentStatus);

                // Closing the form stands the player up; back in the world the rest talk plays.
                Host.PressKey(KeyCode.Escape);
                // Escape closes the rest form, and the rest talk must appear within 120 steps.
                Assert.True(Host.StepUntil(() => Game.UI.Get<UITalk>() != null, 120));
                Assert.Contains("dialogTxt: A good rest.", Host.Screen());
            }
        }
    }
}
