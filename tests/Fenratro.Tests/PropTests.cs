using System;
using System.Collections.Generic;
using System.IO;
using Fenratro.Animation;
using Fenratro.Events;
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

            public void OnEvent(EventArgs e)
            {
                if (e is SoundEventArgs sound) OnEvent(sound);
                else OnEvent((EffectEventArgs)e);
            }
        }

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

                track.Update(owner, 0.6f);
                log.Events.Clear();
                // The next frame's time is already in the next loop: the node at 0.9 was passed over.
                track.Update(owner, 0.05f);
                Assert.Equal(new[] { "effect Dust" }, log.Events);
                track.Update(owner, 0.4f);
                Assert.Equal(new[] { "effect Dust", "sound swing.wav" }, log.Events);
            }
        }
    }
}
