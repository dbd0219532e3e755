using Fenratro.Audio;
using UnityEngine;
using Xunit;

namespace Fenratro.Tests
{
    public class AudioTests
    {
        [Fact]
        public void MusicPlaysOnTheBgmSourceAndVolumesMapOntoTheMixerRange()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                Host.Step();
                var clip = AudioClip.Create("theme", 44100, 1, 44100, false);

                Game.Audio.Play(GameAudioType.Bgm, clip);

                var bgm = GameObject.Find("BGM").GetComponent<AudioSource>();
                Assert.Same(clip, bgm.clip);
                Assert.True(bgm.isPlaying);
                Assert.Equal(-40f, Game.Audio.CalcVolume(-5f));
                Assert.Equal(0f, Game.Audio.CalcVolume(80f));
                Assert.Equal(10f, Game.Audio.CalcVolume(100f));
            }
        }
    }
}
