/*
 * Per-Animator component that subscribes to the StateUpdate event of every AnimatorEventForwarder
 * behaviour on its animator while enabled. A static registry, filled by Initial, maps an animation
 * clip's hash code to the event track deserialized for it, plus a name-to-hash map for lookup by
 * clip name. Initial must run before any lookup by name, because that path loads clips through the
 * provider Initial stores. GetTrack hands out a fresh track object for a registered clip, or a
 * shared dummy track when none is registered.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

namespace Fenratro.Animation
{
    [RequireComponent(typeof(Animator))]
    public partial class AnimatorEventPlayer : MonoBehaviour, ICoroutineRunner
    {
        const float WeightThreshold = 0.1f;

        /// <summary>
        /// Keys are clip GetHashCode values, so a lookup only matches when it uses the same loaded
        /// clip object that Initial registered.
        /// </summary>
        static readonly Dictionary<int, AnimatorEventTrack> eventTrack = new Dictionary<int, AnimatorEventTrack>();
        static readonly Dictionary<string, int> stringToClipHash = new Dictionary<string, int>();

        static Resource.IResourceProvider _resource;

        Animator animator;
        AnimatorEventForwarder[] forwarder;
        List<AnimatorClipInfo> clipInfo = new List<AnimatorClipInfo>(4);
        Dictionary<int, IAnimatorEventTrack> track = new Dictionary<int, IAnimatorEventTrack>(8);

        Coroutine ICoroutineRunner.StartCoroutine(System.Collections.IEnumerator enumerator)
            => StartCoroutine(enumerator);

        public static AnimatorEventTrack GetEventTrackByName(string name)
        {
            // An unknown name loads its clip once and caches its hash, or 0 when nothing loads, so
            // later calls for that name skip the load.
            if (!stringToClipHash.ContainsKey(name))
            {
                var clip = _resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + name + ".anim");
                stringToClipHash.Add(name, clip ? clip.GetHashCode() : 0);
            }
            var hash = stringToClipHash[name];
            return eventTrack.ContainsKey(hash) ? eventTrack[hash] : null;
        }

        public static AnimatorEventTrack GetEventTrack(AnimationClip clip)
        {
            var hash = clip.GetHashCode();
            return eventTrack.ContainsKey(hash) ? eventTrack[hash] : null;
        }

        /// <summary>
        /// Reads a list of effect names, one per line, and for each loads its JSON track and the
        /// clip of the same name; every failure is logged and skipped so one bad entry does not
        /// stop the rest. A name listed twice makes Add throw, which the catch logs, keeping the
        /// first registration.
        /// </summary>
        public static void Initial(Resource.IResourceProvider resource)
        {
            _resource = resource;
            var bytes = resource.LoadBytes(GameConfig.EffectPath + "EffectList.txt");
            // The list file is decoded as UTF-8 text and read line by line, not parsed as JSON.
            var json = Encoding.UTF8.GetString(bytes);
            
            using (TextReader reader = new StringReader(json))
            {
                string filename = null;
                while ((filename = reader.ReadLine()) != null)
                {
                    // Each line is substituted into EffectPathFormat to build the path of that
                    // track's file.
                    bytes = resource.LoadBytes(String.Format(GameConfig.EffectPathFormat, filename));
                    if (bytes == null || bytes.Length == 0)
                    {
                        Logger.LogError($"Cant load animator effect of {filename}");
                        continue;
                    }
                    
                    json = Encoding.UTF8.GetString(bytes);

                    try
                    {
                        var trackData = JsonConvert.DeserializeObject<AnimatorEventTrack>(json, AnimatorEventTrack.SerializeSetting);
                        if (trackData == null)
                        {
                            Logger.LogError($"Deserialize animator effect {filename} error !!");
                            continue;
                        }

                        var animation = resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + filename + ".anim");// load same reference as asset bundle
                        if (animation == null)
                        {
                            Logger.LogError($"Cant load animation {filename}");
                            continue;
                        }

                        // Registered under the loaded clip's hash and under the clip's own name,
                        // which GetEventTrackByName then finds without loading again.
                        var hash = animation.GetHashCode();
                        eventTrack.Add(hash, trackData);
                        stringToClipHash.Add(animation.name, hash);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogError(ex);
                    }
                }
            }
        }

        void OnEnable()
        {
            // Forwarders are fetched each time the component is enabled, and OnDisable
            // unsubscribes from that same array.
            animator = GetComponent<Animator>();
            forwarder = animator.GetBehaviours<AnimatorEventForwarder>();
            if (forwarder.Length > 0)
            {
                for (int i = 0; i < forwarder.Length; i++)
                {
                    forwarder[i].StateUpdate += OnStateUpdate;
                }
            }
        }

        void OnDisable()
        {
            if (forwarder.Length > 0)
            {
                for (int i = 0; i < forwarder.Length; i++)
                {
                    forwarder[i].StateUpdate -= OnStateUpdate;
                }
            }
        }

        /// <summary>
        /// A registered hash gets a new AnimatorEventTrack whose EventList is taken from the
        /// registered track rather than the registered object itself; an unknown hash gets
        /// DummyAnimatorEventTrack.Default.
        /// </summary>
        IAnimatorEventTrack GetTrack(int hash)
        {
            if (eventTrack.ContainsKey(hash))
            {
                return new AnimatorEventTrack { EventList = eventTrack[hash].EventList };
            }
            return DummyAnimatorEventTrack.Default;
        }
    }
}
