/*
 * Boots the game and steps it through Host to check the player: walking and jumping through its
 * state machine, key rebinding across a restart, the input handler stack, talking to and stealing
 * from NPCs, the target panel on quit, and an event box added to a config table. NewGame is also
 * used by the prop tests, and most checks match labelled lines in the screen text.
 */
using System.Linq;
using System.Collections.Generic;
using System.IO;
using Fenratro.Controller;
using Fenratro.FSM.Main;
using Fenratro.FSM.Player;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class PlayerTests
    {
        /// <summary>From the title through NewGame and Loading into InGame, as the start's clicks do.</summary>
        internal static void NewGame(GameFolder folder)
        {
            folder.Boot();
            // The click is the loop's condition, retried each step until it succeeds, for at most
            // 200 steps; InGame must then follow within 600 more.
            Assert.True(Host.StepUntil(() => Host.Click("NewGame"), 200));
            Assert.True(Host.StepUntil(() => Game.FSM.enabledState is InGame, 600));
            // Input is ignored for a second after the player resumes.
            Host.Step(40);
        }

        /// <summary>
        /// A pushed input handler that records only which keys went down, to show whether a key
        /// reached it instead of the player.
        /// </summary>
        private sealed class Recorder : IControllable
        {
            public readonly List<Key> Down = new List<Key>();

            public void OnKeyDown(InputEventArgs e) => Down.Add(e.Key);

            public void OnKeyUp(InputEventArgs e) { }

            public void OnKeyHeld(InputEventArgs e) { }

            public void OnMove(Vector2 direction) { }

            public void OnRightStickMove(Vector2 direction) { }

            public void OnMouseControl(bool isControl) { }
        }

        [Fact]
        public void HeldMoveKeyWalksThePlayerForwardAndJumpLandsOnTheGround()
        {
            using (var folder = new GameFolder())
            {
                NewGame(folder);
                var fsm = Game.PlayerFSM;
                var body = fsm.Player.GetComponent<Rigidbody>();
                Assert.IsType<Idle>(fsm.enabledState);
                var start = body.position;

                // Ten steps of held W must switch Idle to Move with a speed above 1 along the
                // player's own facing.
                Host.HoldKey(KeyCode.W, true);
                Host.Step(10);
                Assert.IsType<Move>(fsm.enabledState);
                Assert.True(Vector3.Dot(body.velocity, fsm.Player.transform.forward) > 1f);

                Host.HoldKey(KeyCode.W, false);
                // On release Idle must return within 90 steps, and the height must match the start
                // to three decimals.
                Assert.True(Host.StepUntil(() => fsm.enabledState is Idle, 90));
                // W walks away from the camera, which looks the way the player faced at the start.
                Assert.True(Vector3.Dot(body.position - start, Vector3.forward) > 1f);
                Assert.Equal(start.y, body.position.y, 3);

                var states = new HashSet<System.Type>();
                Host.PressKey(KeyCode.Space);
                // Count > 1 keeps the loop from ending on the Idle it starts in, so it ends only
                // on the Idle that follows another state.
                Host.StepUntil(() => { states.Add(fsm.enabledState.GetType()); return states.Count > 1 && fsm.enabledState is Idle; }, 120);
                // Superset forbids any state outside the five listed but does not demand that all
                // five occurred.
                Assert.Superset(new HashSet<System.Type> { typeof(BeginJump), typeof(Jump), typeof(Fall), typeof(Falled), typeof(Idle) }, states);
                Assert.IsType<Idle>(fsm.enabledState);
                Assert.Equal(start.y, body.position.y, 3);
            }
        }

        [Fact]
        public void ChangedBindingIsReadBackAndAMissingHotkeyFileIsRewritten()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                Assert.Equal(KeyCode.Space, Game.Input.GetKeyCode<KeyboardControl>(Key.Jump));
                // Only the keyboard table is saved, and the joystick file is deleted so the next
                // boot finds it missing.
                Game.Input.SetKeyCode<KeyboardControl>("Jump", Key.Jump, KeyCode.J);
                Game.Input.SaveData<KeyboardControl>("hotkey.json");
                File.Delete("hotkey_joystick.json");

                // Reset and a second Boot in the same folder act as a restart: the saved J is read
                // back and the joystick file is written anew with its defaults.
                Host.Reset();
                folder.Boot();

                Assert.Equal(KeyCode.J, Game.Input.GetKeyCode<KeyboardControl>(Key.Jump));
                Assert.True(File.Exists("hotkey_joystick.json"));
                Assert.Equal(KeyCode.JoystickButton3, Game.Input.GetKeyCode<JoystickControl>(Key.Ambush));
            }
        }

        [Fact]
        public void PushedHandlerTakesTheKeysUntilPoppedAndNoKeyArrivesInTheFrameOfAPushOrPop()
        {
            using (var folder = new GameFolder())
            {
                NewGame(folder);
                var form = new Recorder();

                Game.Input.Push(form);
                // This press falls in the frame of the push, so neither the recorder nor the
                // player gets it.
                Host.PressKey(KeyCode.Space);
                Host.Step(2);
                Assert.Empty(form.Down);
                Assert.IsType<Idle>(Game.PlayerFSM.enabledState);

                // The next press goes to the recorder alone, and the player stays Idle.
                Host.PressKey(KeyCode.Space);
                Host.Step(2);
                Assert.Equal(new[] { Key.Jump }, form.Down);
                Assert.IsType<Idle>(Game.PlayerFSM.enabledState);

                Game.Input.Pop(form);
                // The press in the frame of the pop is dropped too; the following one reaches the
                // player, and the recorder keeps just its one Jump.
                Host.PressKey(KeyCode.Space);
                Host.Step();
                Assert.IsType<Idle>(Game.PlayerFSM.enabledState);
                Host.PressKey(KeyCode.Space);
                Host.Step(2);
                Assert.IsNotType<Idle>(Game.PlayerFSM.enabledState);
                Assert.Single(form.Down);
            }
        }
    
        [Fact]
        public void TheConfirmKeyTalksToTheNpcInFrontOfThePlayer()
        {
            using (var folder = new GameFolder())
            {
                NewGame(folder);
                var player = Game.PlayerFSM.Player.transform;
                // Picks the nearest NPC by its position component; First throws if there is none.
                var npc = Game.EntityManager.GetEntities(Fenratro.Features.EntityType.NPC)
                    .Select(e => e.GetComponent<Fenratro.Features.PositionComponent>().Position)
                    .OrderBy(p => (p - player.position).magnitude).First();
                // Steps up to the nearest NPC, facing it.
                player.position = npc + (player.position - npc).normalized * 1.5f;
                player.forward = npc - player.position;
                // The player looks for the nearest target every 0.3 s.
                Host.Step(12);
                // Targeting the NPC shows the Talk prompt without opening a dialog; only E opens
                // it, within 30 steps.
                Assert.Contains("keyDescText: Talk", Host.Screen());
                Assert.DoesNotContain("dialogTxt:", Host.Screen());

                Host.PressKey(KeyCode.E);
                Assert.True(Host.StepUntil(() => Host.Screen().Contains("dialogTxt:"), 30));
            }
        }

        /// <summary>Puts the player that far south of the NPC, facing it, until he has found it.</summary>
        internal static void StandBefore(string npcId, float distance)
        {
            var player = Game.PlayerFSM.Player.transform;
            // Vector3.back is (0,0,-1), so at distance 1.2 the player stands 1.2 units toward
            // negative z of the NPC's table position, facing positive z toward it.
            player.position = Game.Data.Get<Fenratro.Data.NpcItem>(npcId).Position + Vector3.back * distance;
            player.forward = Vector3.forward;
            Host.Step(12);
        }

        [Fact]
        public void StealingFromLinTakesHerHerbAndASecondTryTheSameDayIsCaughtButNotTheNextDay()
        {
            using (var folder = new GameFolder())
            {
                NewGame(folder);
                StandBefore("n_lin", 1.2f);
                var lin = Game.EntityManager.GetEntity("n_lin").GetComponent<Fenratro.Features.NpcObjectComponent>().Npc;
                var moral = Game.PlayData.Player.Data[Fenratro.Data.CharacterProperty.Moral].Value;
                // Sums every river herb stack in that entity's inventory, however the herbs are
                // split across stacks.
                System.Func<string, int> herbs = id => Game.EntityManager.GetEntity(id).GetComponent<Fenratro.Data.CharacterData>()
                    .Inventory.FindAll(e => e.ItemId == "mat_river_herb").Sum(e => e.Count);

                // A theft sets both flags to 1, lowers Moral by one and moves the single herb from
                // Lin to the player.
                Host.PressKey(KeyCode.F);
                Host.Step(10);
                Assert.Equal(1, lin.Flag["f_Stolen"]);
                Assert.Equal(1, lin.Flag["f_TodayDontSteal"]);
                Assert.Equal(moral - 1, Game.PlayData.Player.Data[Fenratro.Data.CharacterProperty.Moral].Value);
                Assert.Equal(1, herbs(GameConfig.PlayerTag));
                Assert.Equal(0, herbs("n_lin"));
                Assert.Contains("Hint: Got River Herb x1", Host.Screen());

                Host.Step(40);
                Host.PressKey(KeyCode.F);
                // The second try on the same day opens Lin's warning instead and changes neither
                // the herb count nor Moral.
                Assert.True(Host.StepUntil(() => Host.Screen().Contains("dialogTxt: Your hand is in my herb bag! Keep away from me today."), 30));
                Assert.Equal(1, herbs(GameConfig.PlayerTag));
                Assert.Equal(moral - 1, Game.PlayData.Player.Data[Fenratro.Data.CharacterProperty.Moral].Value);

                // The next day she is off guard again; that she was robbed stays.
                Game.Time.SetTime(Game.Time.CurrentTime.AddDays(1));
                // Two steps let the new day take effect before the flags are read.
                Host.Step(2);
                Assert.Equal(0, lin.Flag["f_TodayDontSteal"]);
                Assert.Equal(1, lin.Flag["f_Stolen"]);
            }
        }

        [Fact]
        public void QuittingTheGameClosesThePlayersTargetPanel()
        {
            using (var folder = new GameFolder())
            {
                NewGame(folder);
                Assert.Contains("UITargetEntity", Host.Screen());

                // One step after Application.Quit, the target panel shown in game must be gone.
                Application.Quit();
                Host.Step();

                Assert.DoesNotContain("UITargetEntity", Host.Screen());
            }
        }

        /// <summary>A clickable box twenty metres west of the start, written into the folder's table.</summary>
        internal static Vector3 AddBellBox(string condition = "")
        {
            // Writes one tab-separated row; the optional condition fills the column just before
            // the action, which adds 1 to bell_rung. The returned vector repeats the row's
            // position.
            File.AppendAllText("Config/TextFiles/EventCubeItem.txt",
                "ec_bell\tShrine Bell\tMouseEventBox\tModel/Bell\tTouch\t-24.69,150.119,-1319.702\t1,1,1\t1,1,1\t0\tTRUE\t2\t\t" + condition +
                "\tSetFlagAction(flagName: \"bell_rung\", method: Add, value: 1)\n");
            return new Vector3(-24.69f, 150.119f, -1319.702f);
        }

        [Fact]
        public void TheConfirmKeyRunsTheGraphOfTheEventBoxInFrontOfThePlayer()
        {
            using (var folder = new GameFolder())
            {
                var bell = AddBellBox();
                NewGame(folder);
                var player = Game.PlayerFSM.Player.transform;
                // Standing 1.5 units east and facing west makes the box the target, so its name
                // and Touch prompt show while the flag is still 0; E must then raise it to 1
                // within 30 steps.
                player.position = bell + Vector3.right * 1.5f;
                player.forward = Vector3.left;
                Host.Step(12);
                Assert.Contains("entityNameText: Shrine Bell", Host.Screen());
                Assert.Contains("keyDescText: Touch", Host.Screen());
                Assert.Equal(0, Game.Blackboard.GetEntry<int>("bell_rung"));

                Host.PressKey(KeyCode.E);
                Assert.True(Host.StepUntil(() => Game.Blackboard.GetEntry<int>("bell_rung") == 1, 30));
                // The box repeats after two hours: until then it is gone, and so is its prompt.
                Assert.DoesNotContain("Shrine Bell", Host.Screen());
            }
        }
}
}
