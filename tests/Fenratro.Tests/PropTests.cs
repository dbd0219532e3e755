/*
 * Drives visual-scripting and animation nodes directly, outside a scene: an event track fed clip
 * times, a trigger fed collider messages, a delay, a day and night node and a trigger-driven door.
 * Each node sits on a fresh GameObject, is wired through AddListener and is judged by a log or by
 * the transform it turns, while Host steps advance time for nodes that run per frame.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fenratro.Animation;
using Fenratro.Events;
using Fenratro.VisualScripting;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class PropTests
    {
        /// <summary>The sound and effect events in the order the router delivers them.</summary>
        private class EventLog : IEventListener<SoundEventArgs>, IEventListener<EffectEventArgs>
        {
            public readonly List<string> Events = new List<string>();

            public void OnEvent(SoundEventArgs e) => Events.Add("sound " + e.SoundPath);

            public void OnEvent(EffectEventArgs e) => Events.Add("effect " + e.PrefabPath);

            /// <summary>
            /// Routes an event that arrives as the base type to the matching overload; anything
            /// that is not a sound is cast to an effect.
            /// </summary>
            public void OnEvent(EventArgs e)
            {
                if (e is SoundEventArgs sound) OnEvent(sound);
                else OnEvent((EffectEventArgs)e);
            }
        }

        /// <summary>
        /// Five nodes on the clip slash. The tests show type 102 arrives as a sound and 101 as an
        /// effect, while the type 1 node at 0.1 reaches neither listener; the two nodes at 0.5 fire
        /// in the order listed.
        /// </summary>
        private const string Track = @"{
  ""ClipName"": ""slash"",
  ""EventList"": [
    { ""Type"": 1, ""time"": 0.1, ""Message"": ""start"" },
    { ""Type"": 102, ""time"": 0.3, ""clipPath"": ""swing.wav"" },
    { ""Type"": 101, ""time"": 0.5, ""prefabName"": ""Spark"", ""position"": ""0,1,0"" },
    { ""Type"": 102, ""time"": 0.5, ""clipPath"": ""hit.wav"" },
    { ""Type"": 101, ""time"": 0.9, ""prefabName"": ""Dust"" }
  ]
}";

        [Fact]
        public void ATrackLoadedFromJsonFiresItsNodesInTimeOrderAsTheClipPlays()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                File.WriteAllText(Path.Combine("Config", "Effect", "slash.json"), Track);
                var track = AnimatorEventTrack.LoadFromFile("slash");
                Assert.NotNull(track);
                var log = new EventLog();
                Game.Event.AddListener(log);
                var owner = new GameObject("Swordsman");

                // The second argument is the clip time: 0.2 passes only the unlogged node at 0.1,
                // 0.35 passes swing at 0.3, and 0.6 passes both 0.5 nodes, Spark then hit, while
                // Dust at 0.9 waits.
                track.Update(owner, 0.2f);
                Assert.Empty(log.Events);
                track.Update(owner, 0.35f);
                Assert.Equal(new[] { "sound swing.wav" }, log.Events);
                track.Update(owner, 0.6f);
                Assert.Equal(new[] { "sound swing.wav", "effect Spark", "sound hit.wav" }, log.Events);
            }
        }

        [Fact]
        public void AWrappedLoopFiresTheNodesItSkippedThenStartsOver()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var track = AnimatorEventTrack.Load(Track);
                var log = new EventLog();
                Game.Event.AddListener(log);
                var owner = new GameObject("Swordsman");

                // Plays to 0.6 so that only Dust at 0.9 is left unfired when the log is cleared.
                track.Update(owner, 0.6f);
                log.Events.Clear();
                // The next frame's time is already in the next loop: the node at 0.9 was passed over.
                track.Update(owner, 0.05f);
                // The wrap fires the skipped Dust and nothing else, since the new loop's first
                // node at 0.1 is not logged; 0.4 then fires swing at 0.3 again.
                Assert.Equal(new[] { "effect Dust" }, log.Events);
                track.Update(owner, 0.4f);
                Assert.Equal(new[] { "effect Dust", "sound swing.wav" }, log.Events);
            }
        }
    
        /// <summary>A collider of that tag at that place, with a body, as the player's and NPCs' are.</summary>
        private static Collider Body(string tag, Vector3 position)
        {
            var go = new GameObject(tag) { tag = tag };
            go.transform.position = position;
            go.AddComponent<Rigidbody>();
            return go.AddComponent<CapsuleCollider>();
        }

        [Fact]
        public void ATriggerRaisesEnterForTheFirstPlayerOrNpcAndExitAfterTheLastLeaves()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var node = new GameObject("Gate").AddComponent<GameObjectTrigger>();
                node.gameObject.AddComponent<BoxCollider>();
                var log = new List<string>();
                node.onEnter.AddListener(() => log.Add("enter"));
                node.onExit.AddListener(() => log.Add("exit"));
                // setTrigger reports the collider that opened or closed the gate, logged here by
                // its tag.
                node.setTrigger.AddListener(c => log.Add("target " + c.tag));
                var player = Body("Player", Vector3.zero);
                var npc = Body("NPC", Vector3.zero);
                var dog = Body("Untagged", Vector3.zero);

                // SendMessage calls the handler by name; a collider that is neither player nor NPC
                // is ignored entirely.
                node.SendMessage("OnTriggerEnter", dog);
                Assert.Empty(log);
                node.SendMessage("OnTriggerEnter", player);
                // A second enter by the same player and an NPC entering while the gate is occupied
                // add nothing.
                node.SendMessage("OnTriggerEnter", player);
                node.SendMessage("OnTriggerEnter", npc);
                Assert.Equal(new[] { "target Player", "enter" }, log);
                // The player leaves while the NPC is still inside, so nothing is raised; the NPC's
                // exit, as the last one out, is reported and raises exit.
                node.SendMessage("OnTriggerExit", player);
                Assert.Equal(2, log.Count);
                node.SendMessage("OnTriggerExit", npc);
                Assert.Equal(new[] { "target Player", "enter", "target NPC", "exit" }, log);
            }
        }

        [Fact]
        public void ADelayFiresOnceAfterItsTimeAndARestartCountsFromZero()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var node = new GameObject("Delay").AddComponent<DelayTime>();
                // Both bounds are set to 1 so the wait has one fixed length.
                node.minaTimeOut = node.maxTimeOut = 1f;
                var ended = 0;
                node.onEnded.AddListener(() => ended++);

                node.StartDelay();
                Host.Step(20);
                // Restarted before the first wait could end; counted from this call, nothing has
                // fired after 25 steps, one end has fired by 35, and no second end comes in the
                // next 60.
                node.StartDelay();
                Host.Step(25);
                Assert.Equal(0, ended);
                Host.Step(10);
                Assert.Equal(1, ended);
                Host.Step(60);
                Assert.Equal(1, ended);
            }
        }

        [Fact]
        public void TheDayNightNodeFiresAtSixAndTwentyOnTheGameClock()
        {
            using (var folder = new GameFolder())
            {
                PlayerTests.NewGame(folder);
                var node = new GameObject("Lamp").AddComponent<GameTime>();
                var log = new List<string>();
                node.onDay.AddListener(() => log.Add("day " + Game.Time.CurrentTime.Hour));
                node.onNight.AddListener(() => log.Add("night " + Game.Time.CurrentTime.Hour));
                // One step lets the node take in the current time, and whatever that fires is
                // cleared.
                Host.Step(1);
                log.Clear();

                // Moves the clock to the next 6 o'clock: from hour 14 that is (6 - 14 + 24) % 24 =
                // 16 hours. Then 5 hours reach 11, where nothing fires, and 9 more reach 20.
                Game.Time.AddHours((6 - Game.Time.CurrentTime.Hour + 24) % 24);
                Host.Step(1);
                Game.Time.AddHours(5);
                Host.Step(1);
                Game.Time.AddHours(9);
                Host.Step(1);
                Assert.Equal(new[] { "day 6", "night 20" }, log);
            }
        }

        /// <summary>A door behind a trigger, wired as the scene's graph wires it.</summary>
        private static Transform Door(out GameObjectTrigger trigger)
        {
            trigger = new GameObject("DoorTrigger").AddComponent<GameObjectTrigger>();
            trigger.gameObject.AddComponent<BoxCollider>();
            var door = trigger.gameObject.AddComponent<RotateObject>();
            door.target = new GameObject("Leaf").transform;
            // A player at z = +1 leaves the leaf at 90 degrees and one at z = -1 at 270, the Euler
            // form of -90, so the side chooses between these angles.
            door.posOpenAngle = new Vector3(0, 90, 0);
            door.revOpenAngle = new Vector3(0, -90, 0);
            // The trigger's events hand the door what entered, then open and close it.
            trigger.setTrigger.AddListener(c => door.Trigger = c);
            trigger.setCollider.AddListener(g => door.Collider = g);
            trigger.onEnter.AddListener(door.Open);
            trigger.onExit.AddListener(door.Close);
            return door.target;
        }

        [Fact]
        public void ADoorOpensAwayFromTheSideItIsApproachedFromAndClosesAgain()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                var front = Door(out var trigger);
                var player = Body("Player", new Vector3(0, 0, 1));
                trigger.SendMessage("OnTriggerEnter", player);
                // After 15 steps the leaf must be at 90 degrees to one decimal place, and 70 steps
                // after the exit it must be back at its rest rotation.
                Host.Step(15);
                Assert.Equal(90f, front.localEulerAngles.y, 1);
                trigger.SendMessage("OnTriggerExit", player);
                Host.Step(70);
                Assert.Equal(0f, Quaternion.Angle(front.localRotation, Quaternion.identity), 1);

                var back = Door(out trigger);
                trigger.SendMessage("OnTriggerEnter", Body("Player", new Vector3(0, 0, -1)));
                Host.Step(15);
                Assert.Equal(270f, back.localEulerAngles.y, 1);
            }
        }
}
}
