/*
 * Serializable handle to a sound-effect data id; its play and stop calls go to Game.Audio, looked
 * up on first use and cached in a static field shared by all instances.
 */
using System;
using UnityEngine;

namespace Fenratro.Audio
{
    [Serializable]
    public class SoundEffect : ISoundEffect
    {
        [SerializeField]
        private string id;

        private static IAudioManager audio;
        private IAudioManager Audio
        {
            get
            {
                // The cache is filled only once Game.Audio is non-null; until then every call
                // retries the lookup and returns without playing.
                if (audio == null)
                {
                    audio = Game.Audio;
                }
                return audio;
            }
        }

        public SoundEffect(string id)
        {
            this.id = id;
        }

        public void SetId(string id)
        {
            this.id = id;
        }

        public string GetId()
        {
            return id;
        }

        /// <summary>
        /// 重複播放這個音效。
        /// </summary>
        public void PlayRepeat()
        {
            if (Audio == null)
            {
                return;
            }

            Audio.PlaySoundEffect(this, true);
        }

        public void Stop()
        {
            if (Audio == null)
            {
                return;
            }

            // With AudioManager, looping playback is keyed by the instance, so Stop must be called
            // on the same object that called PlayRepeat.
            Audio.StopSoundEffect(this);
        }

        /// <summary>
        /// 播放音效一次。
        /// </summary>
        public void PlayOnce()
        {
            if (Audio == null)
            {
                return;
            }

            Audio.PlaySoundEffect(this, false);
        }
    }
}
