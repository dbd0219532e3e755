/*
 * Drives cutscenes, teleporting, the return to the title, and several scene and debug components
 * through the booted game and host stepping. The movie tests send a PERFORMANCE event and watch
 * the main state machine go from Performance back to InGame, or on to Battle. They read the
 * current talk line from the screen text and NPC positions from each entity's PositionComponent.
 * Private fields of the tools are read and written by name through two reflection helpers. The
 * scene-tool tests build their own GameObjects, activating some only after their fields are set,
 * then step frames and check the results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AdvancedUtilities.Cameras;
using Fenratro.Features;
using Fenratro.FSM.Main;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    /// <summary>
    /// Cutscenes, teleport, back to the title, and the scene and debug tools.
    /// </summary>
    public class StoryTests
    {
        /// <summary>
        /// Returns the first screen line that holds dialogTxt:, trimmed, or null when no talk is
        /// showing; the tests wait for a talk to open by waiting until this is not null.
        /// </summary>
        private static string Talk() => Host.Screen().Split('\n').FirstOrDefault(l => l.Contains("dialogTxt:"))?.Trim();

        /// <summary>
        /// Reads the logical position kept in the entity's PositionComponent, not the GameObject's
        /// transform.
        /// </summary>
        private static Vector3 Logic(string id) => Game.EntityManager.GetEntity(id).GetComponent<PositionComponent>().Position;

        [Fact]
        public void AMovieRunsItsTalkAndItsSideRunOfMovesAndTimersThenReturnsToTheWorld()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();

                // Sending PERFORMANCE with a MovieId switches the main machine to Performance and
                // starts that movie.
                Game.FSM.SendEvent(MainStateMachine.PERFORMANCE, new PerformanceEventArgs { MovieId = "mv_gate" });
                Assert.True(Host.StepUntil(() => Talk() != null, 30));
                Assert.IsType<Performance>(Game.FSM.enabledState);
                Assert.Equal("dialogTxt: Zzz... the gate is shut until dawn...", Talk());
                // The side run walks the guard while the talk waits for the key.
                Assert.True(Host.StepUntil(() => Vector3.Distance(Logic("n_guard"), new Vector3(-2.49f, 150.119f, -1315.502f)) < 0.01f, 300));
                // Reaching that spot does not end the movie, because the talk is still waiting.
                Assert.IsType<Performance>(Game.FSM.enabledState);

                // Return answers the talk, and the movie then ends: the world comes back with
                // n_lin at its final spot and gate_bell counted once.
                Host.PressKey(KeyCode.Return);
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 300));
                Assert.Equal(new Vector3(-5.99f, 150.119f, -1321.502f), Logic("n_lin"));
                Assert.Null(Talk());
                Assert.Equal(1, Game.Blackboard.GetEntry<int>("gate_bell"));
            }
        }

        [Fact]
        public void SkippingAMovieInItsTalkPutsEveryTrackAtItsEndAndReplaysOnlyTheMainLineFromTheTalk()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();

                Game.FSM.SendEvent(MainStateMachine.PERFORMANCE, new PerformanceEventArgs { MovieId = "mv_gate" });
                Assert.True(Host.StepUntil(() => Talk() != null, 30));
                // Five steps into the talk, SkipMovie is called directly on the current
                // Performance state.
                Host.Step(5);
                ((Performance)Game.FSM.enabledState).SkipMovie();

                Assert.Equal(new Vector3(-5.99f, 150.119f, -1321.502f), Logic("n_lin"));
                Assert.Equal(new Vector3(-2.49f, 150.119f, -1315.502f), Logic("n_guard"));
                // Once as the talk showed, once as the skip replays the main line from that talk;
                // the side run, standing at a node off the main line, replays nothing.
                Assert.Equal(2, Game.Blackboard.GetEntry<int>("gate_bell"));
            }
        }

        [Fact]
        public void ABattleNodeInAMovieCannotBeSkippedAndEndsTheMovieForTheBattle()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                // Writes a movie with two nodes into Config/MovieEvent: a timer of 0.5 at index 0
                // whose Next is 1, then a battle node whose Next of -1 ends the list.
                System.IO.File.WriteAllText(System.IO.Path.Combine("Config", "MovieEvent", "mv_ambush.json"),
                    "{ \"Id\": \"mv_ambush\", \"Target\": \"None\", \"StartIndex\": 0, \"List\": [" +
                    " { \"GUID\": \"a0\", \"Next\": 1, \"Node\": \"TimerAction(time: 0.5)\" }," +
                    " { \"GUID\": \"a1\", \"Next\": -1, \"Node\": \"BattleAction(battleConfigId: \\\"bt_bandit\\\")\" } ] }");

                Game.FSM.SendEvent(MainStateMachine.PERFORMANCE, new PerformanceEventArgs { MovieId = "mv_ambush" });
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is Performance, 30));
                Host.Step(2);
                ((Performance)Game.FSM.enabledState).SkipMovie();
                Host.Step(2);
                Assert.IsType<Performance>(Game.FSM.enabledState);

                // The movie then runs on to its battle node, which ends it by switching the
                // machine to Battle within 120 steps.
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is FSM.Main.Battle, 120));
            }
        }

        [Fact]
        public void AnAvailableTeleporterMovesThePlayerThroughTheFadeAndBackToTheWorld()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var gate = Game.Data.Get<Data.TeleporterItem>("tp_village");

                // While the teleporter is unavailable, MoveHere has no effect and the game stays
                // InGame.
                gate.MoveHere();
                Host.Step(2);
                Assert.IsType<InGame>(Game.FSM.enabledState);

                gate.isAvailable = true;
                gate.MoveHere();
                // Once available, the teleporter takes the game through the Teleporter state and
                // its fade, then back to InGame.
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is Teleporter, 10));
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 600));
                // The player lands one unit above the teleporter's position, and the Rigidbody
                // constraints are back to FreezeRotation alone.
                Assert.True(Vector3.Distance(gate.Position + Vector3.up, Game.PlayerFSM.Player.transform.position) < 0.01f);
                Assert.Equal(RigidbodyConstraints.FreezeRotation, Game.PlayerFSM.Player.GetComponent<Rigidbody>().constraints);
            }
        }

        [Fact]
        public void TheSystemMenusTitleButtonLeavesTheWorldForTheMainMenuAndANewGameStartsClean()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                MenuTests.JoinTheHerbalist();
                // Sets up state that a new game must clear: a party member, a guard flag and a
                // blackboard entry.
                Game.EntityManager.GetEntity("n_guard").GetComponent<NpcObjectComponent>().Npc.Flag["f_Stolen"] = 1;
                Game.Blackboard.SetEntry("guard_helped", 1);

                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                Assert.Contains("UISystem", Host.Screen());
                Assert.True(Host.Click("Title"));

                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is MainMenu, 100));
                Assert.Contains("UIMainMenu", Host.Screen());
                Assert.Contains("UITitle", Host.Screen());
                // The log is captured while the new game starts, so the checks below can read what
                // the rebuilt world logged.
                var log = GameFolder.CaptureLog(() =>
                {
                    Assert.True(Host.Click("NewGame"));
                    Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 600));
                });

                Assert.DoesNotContain("重複建立Entity", log);
                // The new world builds its areas again, is entered and plays the area's music.
                Assert.Contains("進入區域 ar00001", log);
                Assert.Equal("ar00001", Game.PlayData.PlayerAreaId);
                Assert.StartsWith("J200", GameObject.Find("BGM").GetComponent<AudioSource>().clip.name);
                // The party holds only the player, and the guard flag and blackboard entry are
                // back to 0.
                Assert.Equal(new[] { GameConfig.PlayerTag }, Game.Teammates.GetAllEntityId());
                Assert.Equal(0, Game.EntityManager.GetEntity("n_guard").GetComponent<NpcObjectComponent>().Npc.Flag["f_Stolen"]);
                Assert.Equal(0, Game.Blackboard.GetEntry<int>("guard_helped"));
                Assert.DoesNotContain("UITitle", Host.Screen());
            }
        }

        /// <summary>
        /// Reads an instance field by name, public or non-public, through reflection; GetField
        /// returns null for a name it cannot find, and GetValue then throws.
        /// </summary>
        private static T Field<T>(object o, string name) => (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).GetValue(o);

        /// <summary>
        /// Uses the same lookup, but writes the field instead of reading it.
        /// </summary>
        private static void SetField(object o, string name, object value) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public).SetValue(o, value);

        [Fact]
        public void NpcCreateSpawnsADressedModelThatNpcRecycleRemoves()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var tool = new GameObject("Tools").AddComponent<NpcCreate>();
                // The appearance id must be set before CreateAppearanceAsync reads it.
                SetField(tool, "appearanceId", "ap_lin");

                tool.CreateAppearanceAsync();
                GameObject model = null;
                // The assignment inside the predicate keeps the model as soon as the async
                // creation stores it in the tool's orignal field.
                Assert.True(Host.StepUntil(() => (model = Field<GameObject>(tool, "orignal")) != null, 100));
                Assert.Equal(Vector3.zero, model.transform.position);
                // The NpcRecycle component is looked up by its type name, and its Delete method is
                // called through reflection.
                var recycle = model.GetComponent("NpcRecycle");
                Assert.NotNull(recycle);

                recycle.GetType().GetMethod("Delete").Invoke(recycle, null);
                Host.Step(1);
                // Unity's == treats a destroyed object as null, so one step after Delete the model
                // compares equal to null.
                Assert.True(model == null);
            }
        }

        [Fact]
        public void TheSceneToolsOrbitCopyARotationFollowAndSwitchCameras()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var centre = new GameObject("Centre").transform;
                var orbiter = new GameObject("Orbiter").AddComponent<TESTSCENE_RotatingObjects>();
                // Starts 5 units from the centre with a speed of 90; after 30 steps it is still 5
                // units away but has left the x axis, which shows it is orbiting.
                orbiter.transform.position = new Vector3(5f, 0f, 0f);
                orbiter.RotatingPoint = centre;
                orbiter.Speed = 90f;
                var copy = new GameObject("Copy").AddComponent<TESTSCENE_CopyRotation>();
                copy.CopyFrom = orbiter.transform;
                var target = new GameObject("Target");
                target.AddComponent<Rigidbody>().useGravity = false;
                target.transform.position = new Vector3(100f, 0f, 0f);
                var followerObject = new GameObject("Follower");
                // The follower is added to an inactive object so its target can be set before the
                // component's Awake and OnEnable run on activation.
                followerObject.SetActive(false);
                var follower = followerObject.AddComponent<SmoothFollow>();
                SetField(follower, "target", target.transform);
                followerObject.SetActive(true);

                var rig = new GameObject("Cameras");
                var cameras = rig.AddComponent<MultiCameraController>();
                var basic = rig.AddComponent<BasicCameraController>();
                var locked = rig.AddComponent<LockTargetCameraController>();
                // The controller list holds locked at index 0, basic at index 1 and a second basic
                // at index 2.
                cameras.CameraControllers.AddRange(new CameraController[] { locked, basic, rig.AddComponent<BasicCameraController>() });
                // Gives the locked camera a 45 degree yaw, which the adjuster must copy to the
                // basic camera.
                locked.CameraTransform.Rotation = Quaternion.Euler(0f, 45f, 0f);
                var switcher = rig.AddComponent<TESTSCENE_MultiCameraSwitcher>();
                switcher.Camera = cameras;
                var adjuster = rig.AddComponent<TESTSCENE_MultiCameraLockRotationAdjuster>();
                adjuster.Switcher = switcher;
                adjuster.LockTarget = locked;
                adjuster.Basic = basic;

                Host.Step(30);
                Assert.Equal(5f, Vector3.Distance(orbiter.transform.position, centre.position), 3);
                Assert.True(orbiter.transform.position.z != 0f);
                Assert.Equal(orbiter.transform.rotation, copy.transform.rotation);
                // Farther than its 30 units it snaps to the target; nearer it eases towards it.
                Assert.Equal(target.transform.position, follower.transform.position);
                // Moves the target only 10 units, which is within range, so after 10 steps the
                // follower sits strictly between 100 and 110.
                target.transform.position += new Vector3(10f, 0f, 0f);
                Host.Step(10);
                Assert.InRange(follower.transform.position.x, 100.01f, 109.99f);

                var seen = new List<int>();
                // Each LeftShift moves the current index on by one and wraps: 0 to 1, 1 to 2, then
                // 2 back to 0.
                for (var i = 0; i < 3; i++)
                {
                    Host.PressKey(KeyCode.LeftShift);
                    Host.Step(1);
                    seen.Add(cameras.CurrentIndex);
                }
                Assert.Equal(new[] { 1, 2, 0 }, seen);
                Assert.Equal(locked.CameraTransform.Rotation, basic.Rotation.Rotation);
            }
        }

        [Fact]
        public void TheOctreeShowsOnlyTheSpheresNearItsWalkerAndTheSphereTreeKeepsAnItemInside()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var walker = new GameObject("Walker");
                // The object stays inactive while count and walkerRange are set, so the component
                // starts with 50 spheres and a range of 8.
                walker.SetActive(false);
                var test = walker.AddComponent<OctTreeTest>();
                test.count = 50;
                test.walkerRange = 8f;
                walker.SetActive(true);
                Host.Step(2);

                Assert.NotEmpty(test.result);
                // Every shown sphere is active and within 8 units of the walker, with 0.001
                // allowed for float error.
                Assert.All(test.result, go => Assert.True(go.activeSelf && Vector3.Distance(go.transform.position, walker.transform.position) <= 8f + 0.001f));
                // After the walker moves far away, the result is empty one step later.
                walker.transform.position = new Vector3(1000f, 0f, 0f);
                Host.Step(1);
                Assert.Empty(test.result);

                // A sphere tree of radius 10 at the origin: (30, 0) lies outside and is dropped,
                // while (1, 1) lies inside and is kept in the private list.
                var tree = new SphereTreeTest.SphereTree<Vector2>(Vector2.zero, 10f, v => v);
                tree.Add(new Vector2(30f, 0f));
                tree.Add(new Vector2(1f, 1f));
                Assert.Equal(new[] { new Vector2(1f, 1f) }, Field<List<Vector2>>(tree, "list"));
            }
        }

        [Fact]
        public void ThePreloadConsoleLiftsTheFrameCapAndCountsFramesPerSecond()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var console = new GameObject("Console").AddComponent<PreloadConsole>();
                Host.Step(1);
                // One step after the console starts, targetFrameRate is -1, Unity's value for no
                // fixed frame target.
                Assert.Equal(-1, Application.targetFrameRate);
                // Polls until the counter reports a positive value, then checks that it lies
                // between 20 and 80.
                Assert.True(Host.StepUntil(() => Field<int>(console, "fps") > 0, 200));
                Assert.InRange(Field<int>(console, "fps"), 20, 80);

            }
        }
    }
}
