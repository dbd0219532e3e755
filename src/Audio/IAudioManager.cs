/*
 * Declares the audio operations callers rely on: a volume per GameAudioType channel, playback by
 * path or by loaded clip, area and action music, stopping or fading all music, routing an
 * AudioSource to a channel, and sound effects started or stopped by object or id.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;

namespace Fenratro.Audio
{
    /// <summary>
    /// Music, sound effects and voices, played through the scene's AudioController.
    /// </summary>
    public interface IAudioManager
    {
        void SetPlayingVideo(bool isPlaying);

        void SetVolume(GameAudioType audioType, float volume);

        void Play(GameAudioType audioType, string audioClipPath);

        void Play(GameAudioType audioType, AudioClip clip);

        void PlayAreaBGM(string areaID);

        void PlayAreaBGM();

        void PlayActionBGM(string audioClipPath, bool repeat);

        void PlayActionBGM(AudioClip clip, bool repeat);

        void StopAllBGM();

        void FadeOutAllBGM(Action callback);

        void SetOutput(AudioSource audioSource, GameAudioType audioType);

        void PlaySystemAmbient(bool play);

        /// <summary>
        /// The object overload takes a repeat flag; the string overload takes only an id.
        /// </summary>
        void PlaySoundEffect(SoundEffect soundEffect, bool repeat);

        void PlaySoundEffect(string soundEffectId);

        void StopSoundEffect(SoundEffect soundEffect);

        void SetESMixer(AudioMixer am);

        float CalcVolume(float volume);
    }
}
