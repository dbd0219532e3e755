/*
 * Runs the game end to end through xunit facts. Most facts make a fresh GameFolder, start a new
 * game through PlayerTests.NewGame, then advance frames with Host.Step or Host.StepUntil and read
 * the world back through the static Game accessors (EntityManager, Time, Map, Blackboard,
 * PlayData), which all facts share. The using block ends each fact by resetting the host and
 * removing the copied folder, so no state carries over. Facts that need different data edit the
 * copied config text files before NewGame, because the data is read when the game boots.
 */
using System;
using System.Linq;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Flow;
using Fenratro.FSM.Main;
using Fenratro.FSM.Player;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class WorldTests
    {
        /// <summary>
        /// Returns the NPC object's position, or Vector3.zero when the object is missing or
        /// inactive, so the facts treat zero as "not shown"; an NPC standing exactly at the origin
        /// would also read as hidden.
        /// </summary>
        private static Vector3 Shown(string npcId)
        {
            var npc = Game.EntityManager.GetComponent<NpcObjectComponent>(npcId);
            return npc.Object != null && npc.Object.activeSelf ? npc.Object.transform.position : Vector3.zero;
        }

        [Fact]
        public void NewGameLoadsThePlayerNpcsAndEventBoxesAndEndsInGameOnTheGround()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                // Five frames let the boot finish entering the game before any state is checked.
                Host.Step(5);

                Assert.IsType<Idle>(Game.PlayerFSM.enabledState);
                Assert.Equal(GameConfig.PlayerAppearanceId, Game.Character[GameConfig.PlayerTag].AppearanceID);
                Assert.NotNull(Game.EntityManager.GetPlayerEntity().GetComponent<AvatarComponent>());
                // Ids are sorted so the check does not depend on the entity manager's order; the
                // five NPCs come from the copied config rows.
                Assert.Equal(new[] { "n_bandit", "n_guard", "n_lin", "n_smith", "n_teller" },
                    Game.EntityManager.GetComponents<NpcObjectComponent>(EntityType.NPC).Select(n => n.Npc.Id).OrderBy(i => i));
                // Each event cube data row must become exactly one EVENT_CUBE entity.
                Assert.Equal(Game.Data.Get<Data.EventCubeItem>().Count, Game.EntityManager.GetEntities(EntityType.EVENT_CUBE).Count());
                Assert.NotEqual(Vector3.zero, Shown("n_lin"));
                // The ray starts one unit above the player and reaches 1.5 units down, so it hits
                // the Ground layer only if the player stands no more than half a unit above the
                // ground.
                Assert.True(Physics.Raycast(Game.PlayerFSM.Player.transform.position + Vector3.up, Vector3.down, 1.5f, LayerMask.GetMask("Ground")));
                Assert.Equal(GameConfig.DefaultWorldTime.Date, Game.Time.CurrentTime.Date);
                // A new game starts at 07:00 on the default world date.
                Assert.Equal(7, Game.Time.CurrentTime.Hour);
                Assert.Equal("ar00001", Game.PlayData.PlayerAreaId);
                Assert.True(UnityEngine.Object.FindObjectOfType<Fenratro.Audio.AudioController>().IsBGMPlaying());
            }
        }

        [Fact]
        public void ClockPassesMinutesWithFramesAndRunsARegisteredActionAtItsTime()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                var start = Game.Time.CurrentTime;
                // The token is not due within the first game minute: after 150 frames the flag is
                // still 0, and it fires only once the clock is moved on by an hour.
                Game.Time.Register("herb_due", new SetFlagAction { flagName = "herb_due", method = SetFlagAction.Method.Add, value = 1 }, 0, 1);

                // 150 frames carry the clock forward by at least one game minute.
                Host.Step(150);
                Assert.True(Game.Time.CurrentTime >= start.AddMinutes(1));
                Assert.Equal(0, Game.Blackboard.GetEntry<int>("herb_due"));

                // Jumping an hour passes the registered time; the next frames run the action,
                // which adds 1 to herb_due and removes its token from PlayData.TimeTokens.
                Game.Time.AddHours(1);
                Host.Step(150);
                Assert.Equal(1, Game.Blackboard.GetEntry<int>("herb_due"));
                Assert.DoesNotContain(Game.PlayData.TimeTokens, t => t.Name == "herb_due");
                Assert.Equal(start.Date, Game.PlayData.GameWorldTime.Date);

                // The clock is set one minute before midnight, and up to 300 frames are allowed
                // for the day to roll over; the extra step gives the day counter time to update.
                // After one rollover the count is 2, so counting starts at 1.
                Game.Time.SetTime(start.Date.AddDays(1).AddMinutes(-1));
                Host.StepUntil(() => Game.Time.CurrentTime.Day != start.Day, 300);
                Host.Step();
                Assert.Equal(2, Game.PlayData.DaysFromBeginning);
            }
        }

        [Fact]
        public void ChineseTimeNamesTheYearByStemAndBranchAndTheHourByItsDoubleHour()
        {
            // 1984 is 甲子, the first year of the sixty-year cycle, and 2018 is 戊戌. Hour 23 is the
            // start (初) of the 子 double hour and hour 0 is its middle (正).
            Assert.Equal("戊戌", ChineseTime.GetYear(2018));
            Assert.Equal("甲子", ChineseTime.GetYear(1984));
            Assert.Equal("子時初", ChineseTime.GetHour(23));
            Assert.Equal("子時正", ChineseTime.GetHour(0));
        }

        [Fact]
        public void NpcsLeaveWhenThePlayerGoesAwayAndComeBackWhenHeReturns()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                var player = Game.PlayerFSM.Player.transform;
                var home = player.position;
                Assert.NotEqual(Vector3.zero, Shown("n_guard"));

                // Fifty units along x takes the player out of the guard's showing range, and five
                // frames are enough for the world to deactivate the guard.
                player.position = home + new Vector3(50f, 0f, 0f);
                Host.Step(5);
                Assert.Equal(Vector3.zero, Shown("n_guard"));

                player.position = home;
                Host.Step(5);
                Assert.NotEqual(Vector3.zero, Shown("n_guard"));
            }
        }


        [Fact]
        public void AnNpcWhoseAppearanceRowIsMissingShowsInTheBaseModel()
        {
            using (var folder = new GameFolder())
            {
                // The relative path points into the copied folder, since GameFolder made that the
                // current directory. Renaming Lin's appearance id to one with no row checks that
                // the NPC still appears.
                var rows = System.IO.Path.Combine("Config", "TextFiles", "NpcItem.txt");
                System.IO.File.WriteAllText(rows, System.IO.File.ReadAllText(rows).Replace("\tap_lin\t", "\tap_gone\t"));
                PlayerTests.NewGame(folder);

                Assert.NotEqual(Vector3.zero, Shown("n_lin"));
            }
        }
        [Fact]
        public void NpcFollowsItsScheduleInOrderAndMovesToItsNightPlaceAtTheHour()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                var guard = Game.EntityManager.GetEntity("n_guard");
                var schedule = guard.GetComponent<SchedulerComponent>();
                Assert.Equal("sc_guard_patrol", schedule.SchedulerId);

                // The first node walks to the bridge's end; the next (a timer) waits there.
                Assert.True(Host.StepUntil(() => schedule.NextIndex == 1, 300));
                // The guard stands at the bridge's end; z is compared to one decimal place.
                Assert.Equal(-1313.702f, Shown("n_guard").z, 1);
                // Sixty more frames leave the index at 1, which shows the timer node is still
                // holding the guard in place.
                Host.Step(60);
                Assert.Equal(1, schedule.NextIndex);
                Assert.True(Host.StepUntil(() => schedule.NextIndex == 2, 300));

                // The player (and the camera behind him) stands at the far corner of the village, over 40
                // units away: a timetable move in sight would be held back.
                Game.PlayerFSM.Player.transform.position = new Vector3(-34f, 150.119f, -1349f);
                // Ten seconds before 20:00. Thirty frames carry the clock past the hour, which
                // puts the guard to Sleeping and sets his position component exactly to the gate,
                // without a walk.
                Game.Time.SetTime(new DateTime(2018, 7, 10, 19, 59, 50));
                Host.Step(30);
                var npc = guard.GetComponent<NpcObjectComponent>();
                Assert.Equal(NpcStatus.Sleeping, npc.Npc.CurrentStatus);
                var gate = new Vector3(1.31f, 150.119f, -1315.702f);
                Assert.Equal(gate, guard.GetComponent<PositionComponent>().Position);

                // Saved beside him and loaded, he sleeps on at the gate.
                Game.PlayerFSM.Player.transform.position = gate + new Vector3(0f, 0f, -2f);
                // Quick save, then load the Fast1 slot and confirm it. Up to 600 frames are
                // allowed to reach InGame, and 90 more let the NPCs be shown again.
                SaveTests.QuickSave();
                SaveTests.ClickInTheLoadMenu("Fast1");
                Assert.True(Host.Click("buttonConfirm"));
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 600));
                Host.Step(90);
                Assert.Equal(NpcStatus.Sleeping, Game.EntityManager.GetComponent<NpcObjectComponent>("n_guard").Npc.CurrentStatus);
                Assert.InRange(Vector3.Distance(gate, Shown("n_guard")), 0f, 0.5f);
            }
        }

        [Fact]
        public void TriggerBoxRunsItsEventOnceAndIsSpent()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                var box = Game.EntityManager.GetComponent<EventCubeObjectComponent>("ec_herb_patch");
                var player = Game.PlayerFSM.Player.GetComponent<Collider>();

                // SendMessage calls the box's OnTriggerEnter directly with the player's collider,
                // so no physics step is needed.
                box.Object.SendMessage("OnTriggerEnter", player);

                Assert.Equal(1, Game.Blackboard.GetEntry<int>("found_herbs"));
                Assert.Contains(Game.PlayData.PlayerInventory, i => i.Item.Id == "mat_river_herb");
                // A spent box has its position component set to zero.
                Assert.Equal(Vector3.zero, box.Owner.GetComponent<PositionComponent>().Position);
            }
        }

        [Fact]
        public void StealBoxLowersMoralityAndARepeatableBoxWaitsOutItsCooldown()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                var box = Game.EntityManager.GetComponent<EventCubeObjectComponent>("ec_herb_patch");
                // The moral value is read before the steal so its drop can be measured.
                var moral = Game.PlayData.Player.Data[CharacterProperty.Moral].Value;
                // The loaded cube's settings are changed in memory, so the config row stays as it
                // is.
                box.EventCube.EventMode = EventCubeMode.MouseEventBox;
                box.EventCube.ClickType = MouseClickType.Steal;
                box.EventCube.IsRepeat = true;
                box.EventCube.Hours = 2;

                // The steal lowers moral by one and writes a blackboard entry keyed by the box id,
                // which then acts as the cooldown mark.
                box.CheckRepeat();

                Assert.Equal(moral - 1, Game.PlayData.Player.Data[CharacterProperty.Moral].Value);
                Assert.True(Game.Blackboard.EntryList().ContainsKey("ec_herb_patch"));
                // CheckTime is false inside the two-hour cooldown; after three hours and two
                // frames it is true.
                Assert.False(new CheckTimeBlackboardAction { flagName = "ec_herb_patch" }.CheckTime());
                Game.Time.AddHours(3);
                Host.Step(2);
                Assert.True(new CheckTimeBlackboardAction { flagName = "ec_herb_patch" }.CheckTime());
            }
        }

        [Fact]
        public void SavedNpcEntityLoadsBackItsPlaceTalkStatusAndSchedule()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                var guard = Game.EntityManager.GetEntity("n_guard");
                var npc = guard.GetComponent<NpcObjectComponent>();
                // The snapshot is taken before anything is changed; Load must restore position,
                // talk id, status and schedule id.
                var saved = guard.Save(Game.PlayData);
                var position = guard.GetComponent<PositionComponent>().Position;

                guard.GetComponent<PositionComponent>().Position = Vector3.one;
                npc.Npc.CurrentStatus = NpcStatus.Dead;
                npc.Npc.TalkID = "t_none";
                guard.GetComponent<SchedulerComponent>().SchedulerId = "";
                guard.Load(saved);

                Assert.Equal(position, guard.GetComponent<PositionComponent>().Position);
                // t_guard_01 is the guard's talk id at the start of a new game.
                Assert.Equal("t_guard_01", npc.Npc.TalkID);
                Assert.NotEqual(NpcStatus.Dead, npc.Npc.CurrentStatus);
                Assert.Equal("sc_guard_patrol", guard.GetComponent<SchedulerComponent>().SchedulerId);
            }
        }

        [Fact]
        public void MapNamesTheScenesNearAPlaceAndMovesThePlayer()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                // Within 3 units of the start position exactly one scene is named; 500 units east,
                // none is.
                Assert.Equal(new[] { "Village_x0_z-21" }, Game.Map.Analyze(GameConfig.PlayerPosition, 3f));
                Assert.Empty(Game.Map.Analyze(GameConfig.PlayerPosition + new Vector3(500f, 0f, 0f), 3f));

                var target = GameConfig.PlayerPosition + new Vector3(3f, 0f, 0f);
                // The player is placed at the target at once, and the returned value completes
                // within 120 frames.
                var moved = Game.Map.TransitionsPlayer(target, false, null);
                Assert.Equal(target, Game.PlayerFSM.Player.transform.position);
                Assert.True(Host.StepUntil(() => moved.IsCompleted, 120));
            }
        }
        [Fact]
        public void SceneLoadRequestsDrainOneATenthNearestFirstAndAnUnloadDropsAQueuedLoad()
        {
            using (var folder = new GameFolder())
            {
                // Loading with IsAssetBundleLoadScene false makes no terrain entity, and no provider here
                // holds scene assets: the requests are the terrains' own, the map's update takes them.
                PlayerTests.NewGame(folder);
                // Three terrains are queued with priorities 50, 10 and 0; a lower number is
                // drained first, so near (10) goes before far (50).
                var far = new TerrainComponent("Village_x0_z-21", Game.Map);
                var near = new TerrainComponent("Village_x0_z-22", Game.Map);
                var dropped = new TerrainComponent("Village_x0_z-23", Game.Map);

                Game.Map.LoadScene(far, 50);
                Game.Map.LoadScene(near, 10);
                Game.Map.LoadScene(dropped, 0);
                // Unloading the still-queued request removes it, so dropped never receives a scene
                // request.
                Game.Map.UnloadScene("Village_x0_z-23");
                // After one frame near still has no request: the queue gives out one request per
                // interval, not all at once.
                Host.Step();
                Assert.Null(near.sceneLoadReq);

                Assert.True(Host.StepUntil(() => near.sceneLoadReq != null, 30));
                Assert.Null(far.sceneLoadReq);
                // Two more frames still leave far without a request, so it waits for its own
                // interval instead of following near at once.
                Host.Step(2);
                Assert.Null(far.sceneLoadReq);
                Assert.True(Host.StepUntil(() => far.sceneLoadReq != null, 30));
                Host.Step(30);
                Assert.Null(dropped.sceneLoadReq);
            }
        }
        [Fact]
        public void ApplyingAnAppearanceRowDressesEachPartColourAndMorph()
        {
            using (var folder = new GameFolder())
            {
                // This 24-cell row becomes ap_test. Per the checks below, its 0.9 is the skin
                // blend factor, its colour JSON gives red at opacity 0.5 on the body, and
                // #202020FF gives the hair tint. The morph row sets nose_up to 30.
                var cells = new[] { "ap_test", "Test", "ma00000", "ma00000", "ma20001", "ma00000", "ma00000", "mo_nose", "", "0.9", "{}", "{}", "{}",
                    "{\"Color1\":\"#FF0000FF\",\"Opacity\":0.5}", "{}", "{}", "#202020FF", "", "", "ma00000", "", "", "", "" };
                // The rows must be appended before NewGame, because the data tables load at boot.
                System.IO.File.AppendAllText("Config/TextFiles/AppearanceItem.txt", string.Join("\t", cells) + "\n");
                System.IO.File.AppendAllText("Config/TextFiles/MorphItem.txt", "mo_nose\tnose_up,30\n");
                PlayerTests.NewGame(folder);
                // A rig with the renderers and the head point the code looks up by name (the blank
                // model has none); the part prefabs are the resource stand-in's placeholders.
                var rig = new GameObject("ma00000");
                // These are the renderer names and the head point ha_Head_F that AvatarComponent
                // finds by name under the rig.
                foreach (var name in new[] { "head0", "hair", "body0", "body", "feet0", "feet", "foot0", "foot", "ha_Head_F" })
                {
                    var child = new GameObject(name);
                    child.transform.SetParent(rig.transform, false);
                    if (name == "ha_Head_F")
                    {
                        // The beard keeps its mesh; its blend shape is named as the alias table's first column.
                        var beard = new GameObject("ma00000_beard").AddComponent<SkinnedMeshRenderer>();
                        beard.transform.SetParent(child.transform, false);
                        beard.sharedMesh = new Mesh();
                        beard.sharedMaterial = new Material((Shader)null);
                        // One frame at full weight 100 makes the shape settable; the morph row's
                        // value of 30 should land on it.
                        beard.sharedMesh.AddBlendShapeFrame("Nose_Up", 100f, null, null, null);
                        continue;
                    }
                    var renderer = child.AddComponent<SkinnedMeshRenderer>();
                    renderer.sharedMesh = new Mesh();
                    renderer.sharedMaterial = new Material((Shader)null);
                }
                var avatar = new AvatarComponent(rig);

                avatar.Apply(Game.Data.Get<AppearanceItem>("ap_test"));

                // Each part took its prefab, which holds no renderer of that name: the mesh is cleared.
                Assert.All(new[] { RendererType.head0, RendererType.hair, RendererType.body0, RendererType.body, RendererType.feet0, RendererType.foot },
                    part => Assert.Null(avatar[part].sharedMesh));
                // Each channel of the hair tint is 0x20/255, about 0.125, with alpha 1.
                Assert.Equal(new Color(0x20 / 255f, 0x20 / 255f, 0x20 / 255f, 1f), avatar[RendererType.hair].material.GetColor(Shader.PropertyToID("_HairTint")));
                // The skin colour is a lerp from dark to light at 0.9. For red: 109/255 ≈ 0.4275,
                // plus 0.9 × (1 − 0.4275) ≈ 0.9427.
                var skin = Color.Lerp(new Color(0x6D / 255f, 0x52 / 255f, 0x48 / 255f, 1f), new Color(1f, 0xE5 / 255f, 0xC8 / 255f, 1f), 0.9f);
                Assert.Equal(skin, avatar[RendererType.body0].material.GetColor(Shader.PropertyToID("_Color")));
                Assert.Equal(Color.red, avatar[RendererType.body].material.GetColor(Shader.PropertyToID("_color1")));
                Assert.Equal(0.5f, avatar[RendererType.body].material.GetFloat(Shader.PropertyToID("_opacity")));
                // The feet's empty colour JSON gives white, while body0, which receives no
                // _color1, reads as default(Color).
                Assert.Equal(Color.white, avatar[RendererType.feet].material.GetColor(Shader.PropertyToID("_color1")));
                Assert.Equal(default(Color), avatar[RendererType.body0].material.GetColor(Shader.PropertyToID("_color1")));
                // Weight 30 comes from the morph row through the alias table onto the beard's only
                // blend shape.
                Assert.Equal(30f, rig.transform.Find("ha_Head_F/ma00000_beard").GetComponent<SkinnedMeshRenderer>().GetBlendShapeWeight(0));
            }
        }
        [Fact]
        public void EventBoxShowsOnlyWhenItsConditionAndCooldownPass()
        {
            using (var folder = new GameFolder())
            {
                // The bell box is shown only while the blackboard flag bell_allowed equals 1.
                PlayerTests.AddBellBox("CheckFlagAction(flagName: \"bell_allowed\", op: Equal, value: 1)");
                PlayerTests.NewGame(folder);
                var bell = Game.EntityManager.GetComponent<EventCubeObjectComponent>("ec_bell");
                var player = Game.PlayerFSM.Player.transform;
                var home = player.position;
                // Moving 200 units away and back, with five frames each way, makes the world drop
                // the box and build it again, so its condition and cooldown are checked afresh.
                void AwayAndBack()
                {
                    player.position = home + new Vector3(200f, 0f, 0f);
                    Host.Step(5);
                    player.position = home;
                    Host.Step(5);
                }
                // The flag is unset at the start, so the box has no object.
                Assert.Null(bell.Object);

                Game.Blackboard.SetEntry("bell_allowed", 1);
                AwayAndBack();
                Assert.NotNull(bell.Object);

                // Rung: two hours of cooldown, during which the box stays away.
                bell.CheckRepeat();
                // Ringing removes the box's object at once.
                Assert.Null(bell.Object);
                AwayAndBack();
                Assert.Null(bell.Object);

                // Three hours is more than the two-hour cooldown, so the next return shows the box
                // again.
                Game.Time.AddHours(3);
                Host.Step(2);
                AwayAndBack();
                Assert.NotNull(bell.Object);
            }
        }
    }
}
