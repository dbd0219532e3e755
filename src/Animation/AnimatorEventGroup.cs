/*
 * Holds per-state event tracks keyed by Animator state short-name hashes, loaded from JSON or,
 * failing that, built from the in-code sample set. Update takes the current state's normalized
 * time, reduces it to one loop, and hands it to the matching track, which fires the nodes whose
 * times have passed. Every failure path in loading returns Default, so callers get a group rather
 * than null.
 */
using Fenratro.Data.Converter;
using Fenratro.Flow;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Fenratro.Animation
{
    [Obsolete("已經改成用動畫驅動了。")]
    public class AnimatorEventGroup
    {

        /// <summary>
        /// Builds a new group on every access, so each caller gets its own tracks and their
        /// playback progress is not shared. Tracks are keyed by Animator.StringToHash of the state
        /// name, matching the AnimatorStateInfo.shortNameHash used in Update.
        /// </summary>
        public static AnimatorEventGroup Default
        {
            get
            {
                Dictionary<int, AnimatorEventTrack> tracks = new Dictionary<int, AnimatorEventTrack>();

                tracks.Add(Animator.StringToHash("stand01"), new AnimatorEventTrack()
                {
                    EventList = new List<AnimatorEventNode>()
                    {
                        new DebugEventNode(){ time = 0.1f, Message = "Test 1"},
                        new DebugEventNode(){ time = 0.1001f, Message = "Test 1.1"},
                        new DebugEventNode(){ time = 0.5f, Message = "Test 2"},
                        new DebugEventNode(){ time = 0.6f, Message = "Test 3"},
                    }
                });

                tracks.Add(Animator.StringToHash("walk"), new AnimatorEventTrack()
                {
                    EventList = new List<AnimatorEventNode>()
                    {
                        new DebugEventNode(){ time = 0.2f, Message = "Foo 1"},
                        new AudioEventNode(){ time = 0.5f, clipPath = "_heal_effect.wav"},
                        new EffectEventNode(){ time = 0.5f, prefabName = "Particle System", timeout = 10f},
                        new DebugEventNode(){ time = 0.4f, Message = "Foo 3"},
                    }
                });

                return new AnimatorEventGroup { Name = "Test", Track = tracks };
            }
        }

        public static AnimatorEventGroup LoadFromFile(string filename)
        {
            // An empty name or the literal "0" means no file, so the sample group is returned
            // without touching resources.
            if (string.IsNullOrEmpty(filename) || filename == "0")
            {
                return Default;
            }
            JsonSerializerSettings setting = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.None,
                PreserveReferencesHandling = PreserveReferencesHandling.None,
                Formatting = Formatting.Indented,
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                Binder = new CustomSerializationBinder(),
                Converters = new List<JsonConverter>
                {
                    new Vector2Converter(),
                    new Vector3Converter(),
                    new AnimatorEventJsonConverter()
                }
            };

            try
            {
                // Resolves to "Effect/<filename>.json" through the game's resource provider; a
                // missing file or bad JSON throws into the catch below.
                byte[] bytes = Game.Resource.LoadBytes("Effect/" + filename + ".json");

                string json = Encoding.UTF8.GetString(bytes);
                AnimatorEventGroup loaded = JsonConvert.DeserializeObject<AnimatorEventGroup>(json, setting);

                // JSON text "null" deserializes to a null object, which is treated the same as a
                // missing file.
                if (loaded == null)
                {
                    Logger.LogError("Can't find 特效檔: " + filename);
                    return Default;
                }

                return loaded;
            }
            catch (Exception e)
            {
                Logger.LogError(e);
                return Default;
            }
        }

        public string Name { get; set; }

        public Dictionary<int, AnimatorEventTrack> Track { get; set; }

        [JsonIgnore]
        public AnimatorEventTrack this[int index]
        {
            // Returns null for a state with no track instead of throwing; the setter adds or
            // replaces.
            get { return Track.ContainsKey(index) ? Track[index] : null; }
            set { Track[index] = value; }
        }

        public AnimatorEventGroup()
        {
            Track = new Dictionary<int, AnimatorEventTrack>();
        }

        public void Update(Animator animator, AnimatorStateInfo info)
        {
            // normalizedTime counts completed loops in its integer part, so the remainder is
            // progress within the current loop, e.g. 2.3 becomes about 0.3.
            float time = info.normalizedTime % 1;
            int shortNameHash = info.shortNameHash;

            // States without a track are ignored.
            if (Track.ContainsKey(shortNameHash))
            {
                Track[shortNameHash].Update(animator.gameObject, time);
            }
        }
    }
}
