/*
 * Boots the copied game folder and checks the loaded data. Each visible Item table must load and
 * log its row count, and one malformed cell must fail only its own table. Link cells, scripts,
 * schedules and graphs must be attached, and the cell converters must parse the table formats.
 * Characters built from templates must add up their equipment, talents and levels, and a talk
 * graph and a teleporter are also walked through on the main state machine. Each test works in its
 * own GameFolder, so edits to config files stay in the temporary copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Features.Wearing;
using Fenratro.Flow;
using Fenratro.FSM.Main;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class DataTests
    {

        /// <summary>The characters come to life as Loading makes them: from the saved (here empty) set.</summary>
        private static Character Make(string id)
        {
            // Rebuilds the character set from the saved play data before each lookup, so every
            // call gives characters fresh from their templates.
            Game.Character.Reset(Game.PlayData.Character);
            return Game.Character[id];
        }

        [Fact]
        public void StartLoadsEveryTableAndLogsItsRowCount()
        {
            using (var folder = new GameFolder())
            {
                var log = GameFolder.CaptureLog(() => folder.Boot());

                // Every Item subclass in the game's assembly that is not marked Hidden must show
                // up in the log, so a new table type is covered here without being listed.
                var tables = typeof(Item).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Item)) && !t.IsDefined(typeof(Hidden), false)).ToList();
                // First throws when no line names the table. The line it finds must carry the
                // start-up tag.
                Assert.All(tables, t => Assert.Contains("[Inital][", log.Split('\n').First(l => l.Contains("] " + t.Name + ": "))));
                Assert.Contains("NpcTalkItem: 32 rows", log);
                Assert.Contains("QuestItem: 2 rows", log);
                Assert.Equal("Guard Zhao", Game.Data.Get<NpcItem>("n_guard").Name);
                Assert.Equal(5, Game.Data.Get<NpcItem>().Count);
                Assert.DoesNotContain("時發生錯誤", log);
            }
        }

        [Fact]
        public void AMalformedCellIsReportedWithTableLineColumnAndFieldAndTheOtherTablesStillLoad()
        {
            using (var folder = new GameFolder())
            {
                var file = Path.Combine("Config", "TextFiles", "RumorItem.txt");
                File.AppendAllText(file, "rm_bad\tvillage\theavy\tt_rumor_bridge\n");

                var log = GameFolder.CaptureLog(() => folder.Boot());

                Assert.Contains("解析 RumorItem 時發生錯誤 !!", log);
                Assert.Contains("行數 : 4, 欄位 : 3, 類型 = Int32, 名稱 = Weight", log);
                // The bad row takes the whole RumorItem table down, so even the valid rm_bridge
                // row is missing. NpcItem still loads and the state machine still starts.
                Assert.Null(Game.Data.Get<RumorItem>("rm_bridge"));
                Assert.NotNull(Game.Data.Get<NpcItem>("n_guard"));
                Assert.NotNull(Game.FSM);
            }
        }

        [Fact]
        public void LinkCellsFillTheirMembersAndAfterParseAttachesScriptsSchedulesAndTrees()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var data = Game.Data;

                var player = data.Get<CharacterPropertyItem>("Player");
                Assert.Equal(new[] { "ds_player_sword", "ds_player_neigong" }, player.DefaultSkill.Select(s => s.Id));
                Assert.Equal("0_swift_feet", player.DefaultTalent.TalentNodes.Single().Id);
                Assert.Equal(new[] { "t_guard_yes", "t_guard_no" }, data.Get<NpcTalkItem>("t_guard_03").ButtonList.Select(t => t.Id));
                // Same rather than Equal: a link cell resolves to the row object held in the
                // table, so following NextDialog reaches the very instance that Get returns.
                Assert.Same(data.Get<NpcTalkItem>("t_guard_02"), data.Get<NpcTalkItem>("t_guard_01").NextDialog);
                Assert.Same(data.Get<QuestItem>("q_herbs_gather"), data.Get<QuestItem>("q_herbs").SideQuests.Single());

                // Skill, buffer and nickname scripts are the text of a file named after the row id
                // in that table's folder. buff_wound has no such text and keeps LuaCode null.
                Assert.Equal(File.ReadAllText("Config/SkillTree/Skill/sn_sword_thrust.txt"), data.Get<SkillNodeItem>("sn_sword_thrust").LuaCode);
                Assert.Equal(File.ReadAllText("Config/BattleConfig/Buffer/UnusualValueEx.txt"), data.Get<BufferItem>("UnusualValueEx").LuaCode);
                Assert.Null(data.Get<BufferItem>("buff_wound").LuaCode);
                Assert.Equal(File.ReadAllText("Config/NickName/nk_wanderer.txt"), data.Get<NicknameItem>("nk_wanderer").LuaCode);
                // After parsing, bh_guard_day carries a schedule and bh_guard_night has none.
                Assert.NotNull(data.Get<BehaviourItem>("bh_guard_day").Schedule);
                Assert.Null(data.Get<BehaviourItem>("bh_guard_night").Schedule);
                Assert.NotEmpty(data.Get<AchievementItem>("A_herb_finder").Graph);
                Assert.Equal("sn_sword_slash", data.Get<SkillTreeItem>("bk_sword_basic").FirstSkill.Id);
            }
        }

        [Fact]
        public void CellConvertersReadTheTablesFormats()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var data = Game.Data;

                // A position cell becomes a Vector3 with its three components in the written
                // order.
                Assert.Equal(new Vector3(-2.49f, 150.119f, -1317.002f), data.Get<NpcItem>("n_guard").Position);
                var player = data.Get<CharacterPropertyItem>("Player");
                Assert.Equal(120, player.Property[CharacterProperty.MaxHP]);
                // The check is written as a difference so that the base attack of 10 shows in the
                // line. The character test below adds the sword's 5 to it.
                Assert.Equal(0, player.Property[CharacterProperty.ATK] - 10);
                Assert.Equal("wp_iron_sword", player.Equip[EquipType.MajorWeapon]);
                // A range cell reads into a tuple, here 24 to 48.
                Assert.Equal((24, 48), data.Get<CharacterPropertyItem>("cp_bandit").ResetRange);
                Assert.Equal(InventoryType.Sword_Weapon, data.Get<EquipInventoryItem>("wp_iron_sword").Type);
                var thrust = data.Get<SkillNodeItem>("sn_sword_thrust");
                Assert.Equal(3f, thrust.Range);
                Assert.Equal(ConditionType.Property, thrust.LearningCondition.Single().Type);
                // fm_weight is evaluated with named inputs. Physique 20, Neigong 10 and Level 2
                // give 49.
                Assert.Equal(49, data.Get<FormulaItem>("fm_weight").EvaluateToInt(("Physique", 20), ("Neigong", 10), ("Level", 2)));
                // The converter accepts a space after the comma: 0-30, 60-90 yields the two pairs
                // (0, 30) and (60, 90).
                Assert.Equal(new List<(int, int)> { (0, 30), (60, 90) }, new TimeRangeListConverter().StringToField("0-30, 60-90"));
                // Hex colours read as RRGGBBAA. FF gives red 1, 00 gives green and blue 0, and 80
                // gives alpha 128/255.
                Assert.Equal(new Color(1f, 0f, 0f, 128f / 255f), new ColorConverter().StringToField("#FF000080"));
                // The enum converter accepts the member's integer value written as text.
                Assert.Equal(EquipType.MinorWeapon, new EnumConverter<EquipType>().StringToField(((int)EquipType.MinorWeapon).ToString()));
            }
        }

        [Fact]
        public void ACharacterIsMadeFromItsTemplateGainsLevelsAndAnswersItsEvents()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var hero = Make(GameConfig.PlayerTag);
                hero.SetNpc(null);

                Assert.Equal("小虾米", hero.SurName + hero.Name);
                Assert.Equal(140, hero.Data[CharacterProperty.MaxHP].Value);        // 120 and the robe's 20
                Assert.Equal(15, hero.Data[CharacterProperty.ATK].Value);           // 10 and the sword's 5
                Assert.Equal(70, hero.Data[CharacterProperty.MaxMP].Value);         // 60 and the inner art's 10
                Assert.Equal(14, hero.Data[CharacterProperty.Qinggong].Value);      // 12 and Swift Feet's 2
                Assert.Equal(new[] { "bk_sword_basic", "bk_neigong_basic" }, hero.SkillTree.LearnedSkill.Keys);
                Assert.Equal("bk_neigong_basic", hero.CurrentNeiGong.Id);
                Assert.Equal("wp_iron_sword", hero.Equip[EquipType.MajorWeapon].Item.Id);
                Assert.Equal(1, hero.TalentData.NewPoint);

                Assert.Equal(1.15f, hero.GetExpFactor(), 3);
                hero.AddExp(100, true, true);                                       // 115: 56 to level 2, 59 left
                Assert.Equal(2, hero.Level);
                Assert.Equal(59, hero.Exp);
                Assert.Equal(160, hero.Data[CharacterProperty.MaxHP].Value);        // 10 + Physique / 2
                // HP equals the new MaxHP, so the level-up fills HP to the raised maximum.
                Assert.Equal(160, hero.Data[CharacterProperty.HP].Value);
                Assert.Equal(80, hero.Data[CharacterProperty.MaxMP].Value);        // 5 + Neigong / 2
                // This is the same 49 that fm_weight gave for Physique 20, Neigong 10 and Level 2,
                // which the hero now has.
                Assert.Equal(49, hero.MaxWeight);

                // Pointing the inner art at the sword book drops the neigong book's 10, so MaxMP
                // falls from 80 to 70.
                hero.CurrentNeiGongID = "bk_sword_basic";
                Assert.Equal(70, hero.Data[CharacterProperty.MaxMP].Value);
                // Learning sn_ng_flow in the neigong tree lifts Neigong from 10 to 12.
                Assert.True(hero.LearnSkillNode("bk_neigong_basic", "sn_ng_flow"));
                Assert.Equal(12, hero.Data[CharacterProperty.Neigong].Value);
                // Wearing nk_wanderer gives Moral 1 and adds the title to the player's available
                // nicknames.
                hero.EquipNickName("nk_wanderer");
                Assert.Equal(1, hero.Data[CharacterProperty.Moral].Value);
                Assert.Contains("nk_wanderer", Game.PlayData.AvailableNicknames);
            }
        }

        [Fact]
        public void TalentsAreLearnedInTreeOrderAndConditionsCheckEachKind()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var hero = Make(GameConfig.PlayerTag);

                // Auto-learning along Fast takes Light Body after the already learned Swift Feet
                // and spends the one free point. Qinggong goes from 14 to 17.
                hero.TalentData.AutoLearnNode(hero, TalentType.Fast);

                Assert.Equal(new[] { "0_swift_feet", "0_light_body" }, hero.TalentData.ClickedNodes);
                Assert.Equal(0, hero.TalentData.NewPoint);
                Assert.Equal(17, hero.Data[CharacterProperty.Qinggong].Value);

                // Builds a one-off Condition and checks it against the hero, so each kind of
                // condition is tried with its own operands.
                Func<ConditionType, string, string, Operator, bool> check = (type, v1, v2, op) =>
                    new Condition { Type = type, Value1 = v1, Value2 = v2, Operator = op }.CheckCondition(hero);
                // Physique is above 19 but not above 21, which pins it at 20 or 21.
                Assert.True(check(ConditionType.Property, "Physique", "19", Operator.GreaterThen));
                Assert.False(check(ConditionType.Property, "Physique", "21", Operator.GreaterThen));
                // For a Talent condition only Value2, the node id, is filled: a learned node
                // passes and an unlearned one does not.
                Assert.True(check(ConditionType.Talent, "", "0_light_body", Operator.GreaterThen));
                Assert.False(check(ConditionType.Talent, "", "1_iron_skin", Operator.GreaterThen));
                // With Swift Feet and Light Body learned, the Fast type equals 2.
                Assert.True(check(ConditionType.TalentType, "Fast", "2", Operator.Equal));
                // The hero holds no more than 1 river herb, so this inventory check fails.
                Assert.False(check(ConditionType.InventoryItem, "mat_river_herb", "1", Operator.GreaterThen));
                // An Ask condition with empty values passes.
                Assert.True(check(ConditionType.Ask, "", "", Operator.Equal));
            }
        }

        [Fact]
        public void WeaponsAttachByModelAndGiveThePoseAndModeOfTheEquipment()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var guard = Make("cp_guard");

                // The attach point follows the model name and the slot. wp_sword01 goes to the
                // right hand, while ac3a_sword hangs at the back: on Spine1_BR as the major weapon
                // and on Spine1_B as the minor one.
                Assert.Equal(AttachPointType.ha_Hand_R, Weapon.GetAttachPoint(EquipType.MajorWeapon, "wp_sword01"));
                Assert.Equal(AttachPointType.ha_Spine1_BR, Weapon.GetAttachPoint(EquipType.MajorWeapon, "ac3a_sword"));
                Assert.Equal(AttachPointType.ha_Spine1_B, Weapon.GetAttachPoint(EquipType.MinorWeapon, "ac3a_sword"));
                Assert.True(Weapon.IsTwoHanded(InventoryType.Spear_Weapon));
                Assert.False(Weapon.IsTwoHanded(guard.Equip[EquipType.MajorWeapon]));
                // The guard's one-handed major weapon makes the equipment's mode OneHand. The pose
                // is read from the character's TakeWeaponMode, which the next line sets.
                Assert.Equal(TakeWeaponMode.OneHand, Weapon.CheckWeapon(guard.Equip));
                guard.TakeWeaponMode = TakeWeaponMode.OneHand;
                Assert.Equal(TakeWeaponPose.OneHand, Weapon.CheckWeapon(guard));
                // A freshly made Lin gives no pose.
                Assert.Equal(TakeWeaponPose.None, Weapon.CheckWeapon(Make("cp_lin")));
            }
        }

        [Fact]
        public void ATalkGraphIsWalkedWholeAndAnAvailableTeleporterMovesThePlayer()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var talk = Game.Data.Get<NpcTalkItem>("t_guard_01").GetAllTalkItem().Select(t => t.Id);
                // The walk lists each reachable talk once. The expected order takes the no branch
                // before the yes branch even though ButtonList gives yes first, so a change in
                // walk order breaks this line.
                Assert.Equal(new[] { "t_guard_01", "t_guard_02", "t_guard_03", "t_guard_no", "t_guard_no_end", "t_guard_yes", "t_guard_yes_end" }, talk);

                Host.StepUntil(() => Game.FSM.enabledState is MainMenu, 100);
                Host.Click("NewGame");
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 300));
                var gate = Game.Data.Get<TeleporterItem>("tp_village");
                // While isAvailable is false, MoveHere leaves the game in InGame.
                gate.MoveHere();
                Assert.IsType<InGame>(Game.FSM.enabledState);

                gate.isAvailable = true;
                gate.MoveHere();
                // An available gate switches to the Teleporter state, which returns to InGame with
                // the player one unit above the gate's position.
                Assert.IsType<Teleporter>(Game.FSM.enabledState);
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 300));
                Assert.Equal(gate.Position + Vector3.up, Game.PlayerFSM.Player.transform.position);
            }
        }
    }
}
