/*
 * Two xUnit tests boot a game folder and step the host until the main menu is active. They then
 * drive the game's audio calls and check the scene's BGM and sound-effect AudioSource components
 * and the audio controller's mixer. The first test covers title music, repeated and mid-fade
 * requests for the same clip, and the volume mapping. The second covers a one-shot effect and area
 * music at night and by day.
 */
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
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is FSM.Main.MainMenu, 100));
                var bgm = GameObject.Find("BGM").GetComponent<AudioSource>();
                // The title plays its music (GameConfig.TitleBGM).
                Assert.Equal("J2010", bgm.clip.name);
                Assert.True(bgm.isPlaying);
                // Back from the load list, the title asks for its music again: the same clip plays on, unfaded.
                var title = bgm.clip;
                Assert.True(Host.Click("LoadGame"));
                Host.Step(10);
                Host.PressKey(KeyCode.Escape);
                // StepUntil returning false means that for all 60 steps the volume stayed at 1, so
                // returning to the title started no fade-out.
                Assert.False(Host.StepUntil(() => bgm.volume < 1f, 60));
                Assert.Same(title, bgm.clip);
                // Stopping the title music first means the next Play starts a clip that isn't
                // already playing.
                Game.Audio.StopAllBGM();
                // One second of mono audio at 44100 Hz, made here so it is distinct from any of
                // the game's clips.
                var clip = AudioClip.Create("theme", 44100, 1, 44100, false);

                Game.Audio.Play(GameAudioType.Bgm, clip);

                Assert.Same(clip, bgm.clip);
                Assert.True(bgm.isPlaying);
                // Asking again for the clip that plays leaves it as it is; asked during a fade, it plays on.
                Game.Audio.Play(GameAudioType.Bgm, clip);
                Host.Step(5);
                Assert.Equal(1f, bgm.volume);
                Game.Audio.FadeOutAllBGM(null);
                Game.Audio.Play(GameAudioType.Bgm, clip);
                Host.Step(60);
                Assert.True(bgm.isPlaying);
                // The mixer is a private instance field, so it is read by reflection from the
                // scene's AudioController.
                var mixer = (UnityEngine.Audio.AudioMixer)typeof(AudioController)
                    .GetField("Mixer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                    .GetValue(Object.FindObjectOfType<AudioController>());
                Game.Audio.SetVolume(GameAudioType.Bgm, 100f);
                // Worked points of the mapping: setting 100 gives 10 on the mixer, and setting 80
                // gives 0.
                Assert.True(mixer.GetFloat("BGMVolume", out var loud) && loud == 10f);
                Game.Audio.SetVolume(GameAudioType.Voice, 80f);
                Assert.True(mixer.GetFloat("VoiceVolume", out var normal) && normal == 0f);
                // A negative setting mutes the source rather than lowering it; CalcVolume maps -5
                // to -40.
                Game.Audio.SetVolume(GameAudioType.Bgm, -5f);
                Assert.True(bgm.mute);
                Assert.Equal(-40f, Game.Audio.CalcVolume(-5f));
            }
        }

        [Fact]
        public void SoundEffectPlaysItsClipByIdAndAreaMusicRestsAtNight()
        {
            using (var folder = new GameFolder())
            {
                folder.Boot();
                Assert.True(Host.StepUntil(() => Game.FSM.enabledState is FSM.Main.MainMenu, 100));
                Game.Audio.StopAllBGM();
                var effects = GameObject.Find("SoundEffectAudioSource").GetComponent<AudioSource>();
                var bgm = GameObject.Find("BGM").GetComponent<AudioSource>();

                Game.Audio.PlaySoundEffect("Confirm");
                // At 23:00 the area music stays silent; at 9:00 the same area's request starts it.
                Game.Time.SetTime(new System.DateTime(2018, 7, 10, 23, 0, 0));
                Game.Audio.PlayAreaBGM("ar00001");
                Assert.False(bgm.isPlaying);
                Game.Time.SetTime(new System.DateTime(2018, 7, 11, 9, 0, 0));
                Game.Audio.PlayAreaBGM("ar00001");

                Assert.Equal("Confirm", Assert.Single(effects.OneShots).name);
                Assert.True(bgm.isPlaying);
                Assert.StartsWith("J200", bgm.clip.name);
            }
        }
    }
}
