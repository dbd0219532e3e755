/*
 * Implements IAudioManager on top of AudioController: it resolves paths and data ids to clips
 * through the resource and data providers, then passes them on. Area music is picked at random
 * from the area's list in AudioConfig and passes PlayAreaBGM as the end-of-clip callback, so each
 * finished track starts another for the remembered area. Action music temporarily replaces it and
 * hands back to area music when it ends.
 */
using Fenratro.Data;
using Fenratro.FSM;
using Fenratro.FSM.Main;
using Fenratro.Resource;
using Fenratro.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

namespace Fenratro.Audio
{
    public class AudioManager : IAudioManager
    {
        /// <summary>
        /// Static, so every instance shares the controller from the most recent construction.
        /// </summary>
        private static AudioController _controller;
        private IAudioConfig _audioConfig;

        private IResourceProvider _resource;
        private IDataProvider _data;

        /// <summary>
        /// Area the end-of-clip chain resumes; null means fall back to the player's current area.
        /// </summary>
        private string currentArea;

        public void SetPlayingVideo(bool isPlaying)
        {
            PlayingVedio = isPlaying;
        }


        private string publicArea = GameConfig.PublicArea;
        private string currentMusic = null;
        /// <summary>
        /// While set, the parameterless PlayAreaBGM does nothing, so a clip ending during video
        /// does not start new music.
        /// </summary>
        bool PlayingVedio = false;


        public AudioManager(IDataProvider data, IResourceProvider resource, AudioController controller)
        {
            _resource = resource;
            _controller = controller;
            _data = data;

            _audioConfig = new AudioConfig();
        }

        public void SetVolume(GameAudioType audioType, float volume)
        {
            _controller.SetVolume(audioType, volume);
        }

        public void Play(GameAudioType audioType, string audioClipPath)
        {
            // Null or empty paths are ignored silently; a path that loads nothing is logged by the
            // overload below.
            if (string.IsNullOrEmpty(audioClipPath))
            {
                return;
            }

            AudioClip audioClip = _resource.Load<AudioClip>(audioClipPath);

            Play(audioType, audioClip);
        }

        public void Play(GameAudioType audioType, AudioClip clip)
        {
            if (clip != null)
            {
                _controller.Play(audioType, clip);
            }
            else
            {
                Logger.LogError("傳入的clip為null.");
            }
        }

        public void PlayAreaBGM(string areaID)
        {
            currentArea = areaID;
            if (string.IsNullOrEmpty(areaID))
            {
                _controller.Stop(GameAudioType.Bgm);
                return;
            }

            // isGeneralScene 假設為通用場景
            bool isGeneralScene = (areaID == publicArea);
            // The public area keeps whatever BGM is already playing and turns system ambient on;
            // every other area mutes it.
            if (isGeneralScene)
            {
                PlaySystemAmbient(true); // 播放環境音
                if (_controller.IsBGMPlaying())
                    return;
            }
            else
            {
                PlaySystemAmbient(false); // Mute 環境音
            }


            // No mapping, or an empty list, stops music rather than leaving the previous area's
            // track on.
            if (!_audioConfig.AreaMappingBGM.ContainsKey(areaID))
            {
                _controller.Stop(GameAudioType.Bgm);
                return;
            }

            List<string> bgm = _audioConfig.AreaMappingBGM[areaID];
            if (bgm == null || bgm.Count == 0)
            {
                _controller.Stop(GameAudioType.Bgm);
                return;
            }


            // Keeps playing if the current track belongs to this area's list, so moving between
            // areas that share a track does not restart it.
            if (bgm.Exists(bgmId => bgmId == currentMusic) && _controller.IsBGMPlaying())
            {   // 所播放的音樂在目前區域內 且正在播放音樂就return
                return;
            }


            System.DateTime time = Game.Time.CurrentTime;
            int hour = time.Hour;

            // Between 23:00 and 04:59 no new track starts; whatever is already playing is left as
            // is.
            if (hour >= 23 || hour < 5) // 休息時間
            {
                return;
            }

            // The int overload of Random.Range excludes the upper bound, so the index covers every
            // list entry and no more.
            int index = UnityEngine.Random.Range(0, bgm.Count);
            string fullPath = _audioConfig.BackgroundMusicPath + bgm[index];
            AudioClip clip = _resource.Load<AudioClip>(fullPath);
            if (clip)
            {

                // Passing the parameterless PlayAreaBGM makes the clip play once and then pick
                // another track for currentArea.
                _controller.Play(GameAudioType.Bgm, clip, PlayAreaBGM);
                currentMusic = bgm[index];
            }
            else
            {
                Logger.LogError("找不到: " + fullPath);
            }
        }

        public void PlayAreaBGM()
        {
            // Ignored while a video plays.
            if (PlayingVedio)
            {
                return;
            }

            if (currentArea == null)
            {
                // After action music clears currentArea, this falls back to the player's area.
                currentArea = Game.PlayData.PlayerAreaId;
            }

            PlayAreaBGM(currentArea);
        }

        public void PlayActionBGM(string audioClipPath, bool repeat)
        {
            AudioClip audioClip = _resource.Load<AudioClip>(audioClipPath);
            if (audioClip == null)
            {
                Logger.LogError($"找不到背景音樂 {audioClipPath} !!");
                return;
            }

            PlayActionBGM(audioClip, repeat);
        }

        public void PlayActionBGM(AudioClip clip, bool repeat)
        {
            // Clearing currentArea makes the following area music use the player's area.
            currentArea = null;
            if (repeat)
            {
                // Repeating continues only while the FSM is in the Performance state; outside it,
                // area music starts at once without playing this clip.
                if (Game.FSM.enabledState is Performance)
                {
                    _controller.Play(GameAudioType.Bgm, clip, () =>
                    {
                        // Each replay re-checks the state, so leaving Performance ends the loop at
                        // the next clip end.
                        PlayActionBGM(clip, repeat);
                    });
                }
                else
                {
                    PlayAreaBGM();
                }
            }
            else
            {
                // A one-off clip hands back to area music when it finishes.
                _controller.Play(GameAudioType.Bgm, clip, PlayAreaBGM);
            }
        }

        public void StopAllBGM()
        {
            _controller.Stop(GameAudioType.Bgm);
        }

        public void FadeOutAllBGM(System.Action callback)
        {
            _controller.FadeOutStop(GameAudioType.Bgm, callback);
        }

        public void SetOutput(AudioSource audioSource, GameAudioType audioType)
        {
            audioSource.outputAudioMixerGroup = _controller.GetOutputGroup(audioType);
        }

        public void PlaySystemAmbient(bool play)
        {
            _controller.PlaySystemAmbient(play);
        }

        public void PlaySoundEffect(SoundEffect soundEffect, bool repeat)
        {
            SoundEffectItem item = _data.Get<SoundEffectItem>(soundEffect.GetId());

            // Missing items, empty paths and clips that fail to load are skipped without logging.
            if (string.IsNullOrEmpty(item?.Path))
            {
                return;
            }

            AudioClip audioClip = _resource.Load<AudioClip>(item.Path);
            if (audioClip == null)
            {
                return;
            }

            if (repeat)
            {
                // Looping effects are keyed by this SoundEffect instance, so StopSoundEffect needs
                // the same instance.
                _controller.PlayRepeat(soundEffect, audioClip);
            }
            else
            {
                Play(GameAudioType.SoundEffect, audioClip);
            }
        }

        public void PlaySoundEffect(string soundEffectId)
        {
            var se = _data.Get<SoundEffectItem>(soundEffectId);

            // Plain ids only get one-shot playback.
            if (se == null || se.Path.IsNullOrEmpty())
            {
                return;
            }

            AudioClip audioClip = _resource.Load<AudioClip>(se.Path);
            if (audioClip == null)
            {
                return;
            }

            Play(GameAudioType.SoundEffect, audioClip);
        }

        public void StopSoundEffect(SoundEffect soundEffect)
        {
            _controller.Stop(soundEffect);
        }

        public void SetESMixer(AudioMixer am)
        {
            _controller.SetESMixer(am);
        }

        public float CalcVolume(float volume)
        {
            return _controller.CalcVolume(volume);
        }
    }

}
