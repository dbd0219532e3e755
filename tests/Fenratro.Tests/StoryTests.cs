using System.Linq;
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
        private static string Talk() => Host.Screen().Split('\n').FirstOrDefault(l => l.Contains("dialogTxt:"))?.Trim();

        private static Vector3 Logic(string id) => Game.EntityManager.GetEntity(id).GetComponent<PositionComponent>().Position;

        [Fact]
        public void AMovieRunsItsTalkAndItsSideRunOfMovesAndTimersThenReturnsToTheWorld()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();

                Game.FSM.SendEvent(MainStateMachine.PERFORMANCE, new PerformanceEventArgs { MovieId = "mv_gate" });
                Assert.True(Host.StepUntil(() => Talk() != null, 30));
                Assert.IsType<Performance>(Game.FSM.enabledState);
                Assert.Equal("dialogTxt: Zzz... the gate is shut until dawn...", Talk());
                // The side run walks the guard while the talk waits for the key.
                Assert.True(Host.StepUntil(() => Vector3.Distance(Logic("n_guard"), new Vector3(-2.49f, 150.119f, -1315.502f)) < 0.01f, 300));
                Assert.IsType<Performance>(Game.FSM.enabledState);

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
        public void AnAvailableTeleporterMovesThePlayerThroughTheFadeAndBackToTheWorld()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();
                var gate = Game.Data.Get<Data.TeleporterItem>("tp_village");

                gate.MoveHere();
                Host.Step(2);
                Assert.IsType<InGame>(Game.FSM.enabledState);

                gate.isAvailable = true;
                gate.MoveHere();
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is Teleporter, 10));
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 600));
                Assert.True(Vector3.Distance(gate.Position + Vector3.up, Game.PlayerFSM.Player.transform.position) < 0.01f);
                Assert.Equal(RigidbodyConstraints.FreezeRotation, Game.PlayerFSM.Player.GetComponent<Rigidbody>().constraints);
            }
        }

        [Fact]
        public void TheSystemMenusTitleButtonLeavesTheWorldForTheMainMenu()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                SaveTests.EnterWorld();

                Host.PressKey(KeyCode.Escape);
                Host.Step(2);
                Assert.Contains("UISystem", Host.Screen());
                Assert.True(Host.Click("Title"));

                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is MainMenu, 100));
                Assert.Contains("UIMainMenu", Host.Screen());
                Assert.True(Host.Click("NewGame"));
            }
        }
    }
}
