/*
 * Flow-graph actions for music and sound effects; each does nothing and returns false outside play
 * mode. The BGM actions hand off to Game.Audio. The sound-effect pair resolves an id to the player
 * or to an entity's GameObject and shares one child object named "AmbiebtObject" under it.
 * PlaySoundEffectAction creates that child and fills it with an AudioSource; StopSoundEffectAction
 * stops and destroys it.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;
using Fenratro.Features;

namespace Fenratro.Flow
{
    [Description("音樂/播放事件背景音樂")]
    public class PlayActionBGM : GameAction
    {
        [InputField("音樂路徑")]
        public string clipPath;

        [InputField("是否重複撥放(選擇重複播放時，要在適當時機呼叫停止撥放)")]
        public bool repeat;

        [JsonIgnore]
        private AudioClip clipObject;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            Game.Audio.PlayActionBGM(clipPath, repeat);
            return true;
        }
    }

    [Description("音樂/停止事件背景音樂(會繼續撥放原區域背景音樂)")]
    public class PlayAreaBGM : GameAction
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            // The area music starts only when FadeOutAllBGM invokes this callback, so it comes
            // after the fade.
            Game.Audio.FadeOutAllBGM(() =>
            {
                Game.Audio.PlayAreaBGM();
            });
            return true;
        }
    }

    [Description("音樂/停止所有背景音樂(不會撥放任何背景音樂)")]
    public class StopAllBGM : GameAction
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            // A null callback means nothing plays after the fade, unlike PlayAreaBGM.
            Game.Audio.FadeOutAllBGM(null);
            return true;
        }
    }

    [Description("音樂/播放音效")]
    public class PlaySoundEffectAction : GameAction
    {
        [InputField("播放對象")]
        public string id;

        [InputField("音樂路徑")]
        public string clipPath;

        [InputField("是否重複撥放(選擇重複播放時，要在適當時機呼叫停止撥放)")]
        public bool repeat;

        [JsonIgnore]
        private AudioClip clipObject;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            GameObject target = null;
            // The player tag is matched without regard to case. Any other id is looked up as an
            // entity, and a missing entity or object fails with a log entry and false.
            if (id.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                target = Game.PlayerFSM.Player;
            }
            else
            {
                var entity = Game.EntityManager.GetEntity(id);
                if (entity == null)
                {
                    Logger.Log($"找不到ID = {id} 的Entity，無法掛上環境音");
                    return false;
                }

                target = entity.GetBaseComponent<ObjectComponent>()?.Object;
                if (target == null)
                {
                    Logger.Log($"找不到ID = {id} 的GameObject，無法掛上環境音");
                    return false;
                }
            }

            AudioClip clip = Game.Resource.Load<AudioClip>(clipPath);
            if (clip == null)
            {
                Logger.Log($"找不到音檔，無法掛上環境音{clipPath}");
                return false;
            }

            // StopSoundEffectAction looks up the child by this same name. A child is created only
            // when none is found, so a target holds one such source and a new call reuses it,
            // replacing its clip.
            GameObject audioObj = target.transform.Find("AmbiebtObject")?.gameObject;
            if (audioObj == null)
            {
                audioObj = new GameObject("AmbiebtObject");
                // worldPositionStays false places the child at the target's local origin, so the
                // 3D sound comes from the target.
                audioObj.transform.SetParent(target.transform, false);
            }
            AudioSource audioSource = audioObj.GetComponent<AudioSource>();
            // Settings are applied only when the source is created. The clip and loop flag are
            // set on every call, so a later call plays its own clip.
            if (audioSource == null)
            {
                audioSource = audioObj.AddComponent<AudioSource>();
                audioSource.playOnAwake = false;
                audioSource.spatialBlend = 1;
                audioSource.maxDistance = 30f;
                Game.Audio.SetOutput(audioSource, Fenratro.Audio.GameAudioType.SoundEffect);
            }
            audioSource.clip = clip;
            audioSource.loop = repeat;
            // A repeating sound gets no timer and keeps playing until StopSoundEffectAction
            // destroys the child.
            if (!repeat)
            {
                // A one-shot sound is cleaned up one second after the clip ends. For example, a
                // 3.5 s clip is stopped and its child destroyed after 4.5 s.
                new Timer(clip.length + 1, () =>
                {
                    // These checks rely on Unity's destroyed-object equality, because the child or
                    // source may already be gone, for example after StopSoundEffectAction ran.
                    if (audioSource != null)
                    {
                        audioSource.Stop();
                    }
                    if(audioObj != null)
                    {
                        UnityEngine.Object.Destroy(audioObj);
                    }
                }).Start();
            }
            audioSource.Play();
            return true;
        }
    }

    [Description("音樂/停止事件音效")]
    public class StopSoundEffectAction : GameAction
    {
        [InputField("播放對象")]
        public string id;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            GameObject target = null;
            if (id.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                target = Game.PlayerFSM.Player;
            }
            else
            {
                var entity = Game.EntityManager.GetEntity(id);
                if (entity == null)
                {
                    Logger.Log($"找不到ID = {id} 的Entity，無法掛上環境音");
                    return false;
                }

                target = entity.GetBaseComponent<ObjectComponent>()?.Object;
                if (target == null)
                {
                    Logger.Log($"找不到ID = {id} 的GameObject，無法掛上環境音");
                    return false;
                }
            }

            // Without the child or its AudioSource there is nothing to stop, and the action
            // returns false.
            GameObject audioObj = target.transform.Find("AmbiebtObject")?.gameObject;
            if (audioObj == null)
            {
                Logger.Log($"ID = {id} 沒有掛上音效，或是音效遺失了");
                return false;
            }

            AudioSource audioSource = audioObj.GetComponent<AudioSource>();
            if (audioSource == null)
            {
                Logger.Log($"ID = {id} 沒有掛上音效，或是音效遺失了");
                return false;
            }
            audioSource.Stop();
            // Destroying the child also removes its AudioSource, so the next PlaySoundEffectAction
            // on this target builds a fresh source with its settings.
            UnityEngine.Object.Destroy(audioObj);
            return true;
        }
    }
}
