/*
 * Routes game audio through one AudioMixer, turning 0–100 setting values into decibel levels
 * between minMixerVolume and maxMixerVolume. Background music goes through BGM with coroutine
 * fades and end-of-clip callbacks, tracked in BGMCoroutine so only one fade or delay runs at a
 * time. One-shot sound effects and voice use their own sources, while looping effects get a cloned
 * source per SoundEffect key. A separate environment mixer can be attached later and is only
 * driven while system ambient playback is switched on.
 */
using Fenratro.FSM.Main;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace Fenratro.Audio
{
    public class AudioController : MonoBehaviour
    {
        /// <summary>
        /// 音量淡入淡出的時間
        /// </summary>
        [SerializeField]
        private float fadeTime = 1f;

        [SerializeField]
        private AudioMixer Mixer;

        [SerializeField]
        private AudioSource BGM;

        [SerializeField]
        private AudioSource SoundEffectAudioSource;
        [SerializeField]
        private AudioSource Voice;

        /// <summary>
        /// Looping sound-effect sources keyed by the SoundEffect instance; entries are added by
        /// PlayRepeat and removed, with their clone, in Stop(SoundEffect).
        /// </summary>
        private Dictionary<SoundEffect, AudioSource> soundEffects = new Dictionary<SoundEffect, AudioSource>();

        /// <summary>
        /// Bounds of the linear volume mapping: 0 → -40 dB, 50 → -15 dB, 100 → 10 dB.
        /// </summary>
        private float minMixerVolume = -40;
        private float maxMixerVolume = 10;

        private AudioMixer ESMixer; // 用來播放 環境音 的
        /// <summary>
        /// Remembers the last PlaySystemAmbient request even when no environment mixer is set, so
        /// SetVolume knows whether to touch ESMixer.
        /// </summary>
        private bool bPlayEnvironmentAudio = false;

        /// <summary>
        /// Full BGM volume that FadeOut restores after a fade; PlayBGM resets it to 1.
        /// </summary>
        private float bgmVoluem = 1;

        private void Start()
        {
            // Scans every AudioSource in the loaded scene once at startup; sources without a mixer
            // group are sent to the first group matching "SystemAmbient". Indexing [0] throws if
            // the mixer has no such group.
            foreach (AudioSource audio in FindObjectsOfType<AudioSource>())
            {
                if (audio.outputAudioMixerGroup == null)
                {
                    // 如果沒有 MixerGroup 就塞一個
                    audio.outputAudioMixerGroup = Mixer.FindMatchingGroups("SystemAmbient")[0];
                }
            }



            // Applies the saved settings after routing, so each group starts at its stored level.
            SetVolume(GameAudioType.Bgm, Game.Setting.BGMVolume);
            SetVolume(GameAudioType.SoundEffect, Game.Setting.SoundEffectVolume);
            SetVolume(GameAudioType.Ambient, Game.Setting.AmbientVolume);
            SetVolume(GameAudioType.Voice, Game.Setting.VoiceVolume);
            SetVolume(GameAudioType.Footstep, Game.Setting.FootstepVolume);

        }

        /// <summary>
        /// The one running BGM fade or delay coroutine; every path that starts a new one stops this
        /// first.
        /// </summary>
        private Coroutine BGMCoroutine;

        public void PlaySystemAmbient(bool play)
        {
            bPlayEnvironmentAudio = play;
            if (ESMixer == null)
            {
                return;
            }
            if (play)
            {
                // Uses the same mapping as SetVolume, taking the stored ambient setting.
                float volume = Mathf.Clamp(Game.Setting.AmbientVolume, 0, 100) * (maxMixerVolume - minMixerVolume) * 0.01f + minMixerVolume;
                ESMixer.SetFloat("AmbientVolume", volume);
            }
            else
            {
                // float.MinValue is the level this class writes everywhere for silence.
                ESMixer.SetFloat("AmbientVolume", float.MinValue);
            }
        }

        /// <summary>
        /// 設定音量
        /// </summary>
        /// <param name="audioType"></param>
        /// <param name="volume"></param>
        /// <returns>傳入myMixerGroup的數值,方便設定到storage</returns>
        public float SetVolume(GameAudioType audioType, float volume)
        {
            // Clamped first, so 150 maps as 100 and -5 as 0; the method returns this clamped
            // value, not the decibel level.
            volume = Mathf.Clamp(volume, 0, 100);

            float targetVolume = volume * (maxMixerVolume - minMixerVolume) * 0.01f + minMixerVolume; // Convert to dB
            switch (audioType)
            {
                case GameAudioType.Bgm:
                    // Only a volume of exactly 0 reaches minMixerVolume, so any positive value
                    // unmutes; zero both mutes the source and drops the mixer level to
                    // float.MinValue.
                    if (targetVolume > minMixerVolume)
                    {
                        Mixer.SetFloat("BGMVolume", targetVolume);
                        BGM.mute = false;
                    }
                    else
                    {
                        BGM.mute = true;
                        Mixer.SetFloat("BGMVolume", float.MinValue);
                    }
                    break;
                case GameAudioType.SoundEffect:
                    if (targetVolume > minMixerVolume)
                    {

                        Mixer.SetFloat("SEVolume", targetVolume);
                        SoundEffectAudioSource.mute = false;
                    }
                    else
                    {
                        SoundEffectAudioSource.mute = true;
                        Mixer.SetFloat("SEVolume", float.MinValue);
                    }
                    break;
                case GameAudioType.Ambient:
                    if (targetVolume > minMixerVolume)
                    {
                        // The environment mixer is only adjusted while system ambient is on, so a
                        // volume change cannot make it audible while switched off.
                        if (ESMixer != null && bPlayEnvironmentAudio)
                        {
                            Logger.LogFormat("阿明 環境音 AmbientVolume = {0}", targetVolume);
                            ESMixer.SetFloat("AmbientVolume", targetVolume);
                        }
                        Mixer.SetFloat("AmbientVolume", targetVolume);
                        Mixer.SetFloat("SystemAmbientVolume", targetVolume);
                    }
                    else
                    {
                        if (ESMixer != null && bPlayEnvironmentAudio)
                        {
                            Logger.LogFormat("阿明 環境音 AmbientVolume = {0}", float.MinValue);
                            ESMixer.SetFloat("AmbientVolume", float.MinValue);
                        }

                        Mixer.SetFloat("AmbientVolume", float.MinValue);
                        Mixer.SetFloat("SystemAmbientVolume", float.MinValue);
                    }
                    break;
                case GameAudioType.Voice:
                    if (targetVolume > minMixerVolume)
                    {
                        Mixer.SetFloat("VoiceVolume", targetVolume);
                        Voice.mute = false;
                    }
                    else
                    {
                        Voice.mute = true;
                        Mixer.SetFloat("VoiceVolume", float.MinValue);
                    }
                    break;
                // Footstep has no dedicated source here, so only the mixer level changes.
                case GameAudioType.Footstep:
                    if (targetVolume > minMixerVolume)
                    {
                        Mixer.SetFloat("FootStepVolume", targetVolume);
                    }
                    else
                    {
                        Mixer.SetFloat("FootStepVolume", float.MinValue);
                    }
                    break;
            }
            return volume;
        }

        public void Play(GameAudioType audioType, AudioClip clip, System.Action callback = null)
        {
            // Only Bgm, SoundEffect and Voice are handled; other types do nothing, and callback is
            // used only for Bgm.
            switch (audioType)
            {
                case GameAudioType.Bgm:
                    // If other music is playing, or a fade is still under way, it fades out
                    // before the new clip starts. Any fade or delay coroutine still running is
                    // cancelled first so two of them never fight over BGM.
                    if (BGM.isPlaying && (BGM.clip != clip || BGM.volume < bgmVoluem))
                    {
                        if (BGMCoroutine != null)
                        {
                            StopCoroutine(BGMCoroutine);
                        }
                        BGMCoroutine = StartCoroutine(FadeOut(BGM, () =>
                        {
                            PlayBGM(clip, callback);
                        }));
                    }
                    else
                    {
                        PlayBGM(clip, callback);
                    }
                    return;
                case GameAudioType.SoundEffect:
                    // PlayOneShot lets effects overlap on the shared source.
                    SoundEffectAudioSource.PlayOneShot(clip);
                    return;
                case GameAudioType.Voice:
                    // A new voice line cuts off the previous one; a null clip just stops voice.
                    if (Voice.isPlaying)
                        Voice.Stop();
                    if (clip != null)
                    {
                        Voice.clip = clip;
                        Voice.Play();
                    }
                    return;
            }
        }

        private IEnumerator FadeOut(AudioSource audioSource, System.Action OnCompleted)
        {
            // Captures the starting volume so each frame removes the same share and the fade takes
            // about fadeTime seconds, e.g. volume 0.8 with fadeTime 1 drops by 0.8 per second of
            // frame time.
            bgmVoluem = audioSource.volume;
            while (audioSource.volume > 0)
            {
                audioSource.volume -= bgmVoluem * Time.deltaTime / fadeTime;
                yield return null;
            }
            // Volume is restored after stopping so the next clip on this source is not silent.
            audioSource.Stop();
            audioSource.volume = bgmVoluem;
            OnCompleted?.Invoke();
        }

        private void PlayBGM(AudioClip clip, System.Action callback = null)
        {
            // Asking for the clip already playing does nothing, including not scheduling the
            // callback.
            if (BGM.clip == clip && BGM.isPlaying) return;
            BGM.volume = bgmVoluem = 1;
            BGM.clip = clip;
            BGM.Play();
            // Without a callback the clip loops; with one it plays once and the callback runs
            // through DelayAction.
            if (callback == null)
            {
                BGM.loop = true;
            }
            else
            {
                if (BGMCoroutine != null)
                {
                    StopCoroutine(BGMCoroutine);
                }

                BGMCoroutine = StartCoroutine(DelayAction(callback, BGM.clip.length));
                BGM.loop = false;
            }
        }

        private IEnumerator<WaitForSeconds> DelayAction(System.Action action, float sec)
        {
            // Waits the clip length plus one second, e.g. a 90-second clip fires the action after
            // 91 seconds.
            yield return new WaitForSeconds(sec + 1);
            action.Invoke();
        }

        public void Stop(GameAudioType audioType)
        {
            switch (audioType)
            {
                // Stops at once without a fade; Ambient and Footstep are not handled.
                case GameAudioType.Bgm:
                    BGM.Stop();
                    return;
                case GameAudioType.SoundEffect:
                    SoundEffectAudioSource.Stop();
                    return;
                case GameAudioType.Voice:
                    Voice.Stop();
                    return;
            }
        }

        public void FadeOutStop(GameAudioType audioType, System.Action callback)
        {
            switch (audioType)
            {
                case GameAudioType.Bgm:
                    if (BGMCoroutine != null)
                    {
                        StopCoroutine(BGMCoroutine);
                    }

                    // For Bgm the callback runs after the fade completes; for SoundEffect and
                    // Voice the sources stop at once and callback is never invoked.
                    BGMCoroutine = StartCoroutine(FadeOut(BGM, () =>
                    {
                        BGM.Stop();
                        callback?.Invoke();
                    }));
                    return;
                case GameAudioType.SoundEffect:
                    SoundEffectAudioSource.Stop();
                    return;
                case GameAudioType.Voice:
                    Voice.Stop();
                    return;
            }
        }

        public void PlayRepeat(SoundEffect soundEffect, AudioClip clip)
        {
            // A second request for a key already playing is ignored, even with a different clip.
            if (!soundEffects.ContainsKey(soundEffect))
            {
                // Instantiate copies the shared source's component settings, including its mixer
                // group, into the looping clone.
                AudioSource audioSource = Instantiate(SoundEffectAudioSource, transform);
                soundEffects.Add(soundEffect, audioSource);
                audioSource.clip = clip;
                audioSource.loop = true;
                audioSource.Play();
            }
        }

        public void Stop(SoundEffect soundEffect)
        {
            if (soundEffects.ContainsKey(soundEffect))
            {
                soundEffects[soundEffect].Stop();
                // Destroys the cloned object so each PlayRepeat and Stop pair leaves nothing
                // behind.
                Destroy(soundEffects[soundEffect].gameObject);
                soundEffects.Remove(soundEffect);
            }
        }

        public AudioMixerGroup GetOutputGroup(GameAudioType audioType)
        {
            // Returns the first group whose path matches the name; indexing throws if none match,
            // and unlisted types get null.
            switch (audioType)
            {
                case GameAudioType.Bgm:
                    return Mixer.FindMatchingGroups("BGM")[0];
                case GameAudioType.SoundEffect:
                    return Mixer.FindMatchingGroups("SoundEffect")[0];
                case GameAudioType.Ambient:
                    return Mixer.FindMatchingGroups("Ambient")[0];
                case GameAudioType.Voice:
                    return Mixer.FindMatchingGroups("Voice")[0];
                case GameAudioType.Footstep:
                    return Mixer.FindMatchingGroups("Footstep")[0];
            }
            return null;
        }
        public bool IsBGMPlaying()
        {
            return BGM.isPlaying;
        }

        public void SetESMixer(AudioMixer mix)
        {
            ESMixer = mix;
            // A newly attached environment mixer starts silenced until PlaySystemAmbient(true) is
            // called.
            PlaySystemAmbient(false);
        }

        public float CalcVolume(float volume)
        {
            // Same mapping as SetVolume without applying it, e.g. 20 → -30 dB.
            volume = Mathf.Clamp(volume, 0, 100) * (maxMixerVolume - minMixerVolume) * 0.01f + minMixerVolume; // Convert to dB

            return volume;
        }
    }
}
