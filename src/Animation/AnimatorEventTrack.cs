/*
 * Plays a list of timed event nodes against a looping progress value, firing each node once per
 * loop when its time is reached. JSON loading uses one shared settings object whose converter maps
 * integer type codes to node classes. Update is meant to be called with progress in the 0–1 range;
 * the last time and the next-event index carry state between calls.
 */
using Fenratro.Data.Converter;
using Fenratro.Flow;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Fenratro.Animation
{

    public class AnimatorEventTrack : IAnimatorEventTrack
    {
        /// <summary>
        /// Built once in the static constructor; codes 1, 101 and 102 are registered against
        /// DebugEventNode, EffectEventNode and AudioEventNode.
        /// </summary>
        public static readonly JsonSerializerSettings SerializeSetting;

        static AnimatorEventTrack()
        {
            JsonSerializerSettings setting = new JsonSerializerSettings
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
                    new ObjectJsonConverter(typeof(AnimatorEventNode), new Dictionary<int, Type>()
                    {
                        [1] = typeof(DebugEventNode),
                        [101] = typeof(EffectEventNode),
                        [102] = typeof(AudioEventNode),
                    })
                }
            };

            SerializeSetting = setting;
        }

        public static AnimatorEventTrack LoadFromFile(string filename)
        {
            // An empty name or "0" means no track; any load or parse exception also gives null
            // without logging, so callers must handle null.
            if (string.IsNullOrEmpty(filename) || filename == "0")
            {
                return null;
            }

            try
            {
                byte[] bytes = Game.Resource.LoadBytes(string.Format(GameConfig.EffectPathFormat, filename));
                string json = Encoding.UTF8.GetString(bytes);
                return JsonConvert.DeserializeObject<AnimatorEventTrack>(json, SerializeSetting);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static AnimatorEventTrack Load(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            // Unlike LoadFromFile, parse exceptions here reach the caller.
            return JsonConvert.DeserializeObject<AnimatorEventTrack>(str, SerializeSetting);
        }

        public string Description { get; set; }

        public string ClipName { get; set; }

        public float Time { get; set; }

        public List<AnimatorEventNode> EventList { get; set; }

        /// <summary>
        /// Index of the next unfired node; together with Time it records progress within the
        /// current loop.
        /// </summary>
        private int currentEventIndex = 0;

        public AnimatorEventTrack()
        {
            EventList = new List<AnimatorEventNode>();
        }

        public void Update(GameObject go, float currentTime)
        {
            // A value lower than the last one means the animation wrapped around, so nodes not
            // reached before the wrap still fire once before the reset. Example: nodes at 0.1 and
            // 0.5, Time 0.45 with index 1, then currentTime 0.05: the 0.5 node fires, the index
            // returns to 0, and 0.1 waits.
            if (Time > currentTime)
            {
                for (int i = currentEventIndex; i < EventList.Count; i++)
                {
                    EventList[i].Execute(go);
                }
                Time = 0;
                currentEventIndex = 0;
            }

            if (currentEventIndex < EventList.Count)
            {
                AnimatorEventNode next = EventList[currentEventIndex];
                // Stops at the first node later than currentTime, so the list must be sorted by
                // ascending time; several nodes whose times have already passed all fire in the
                // same call.
                while (next.time <= currentTime)
                {
                    next.Execute(go);
                    currentEventIndex++;
                    if (currentEventIndex < EventList.Count)
                    {
                        next = EventList[currentEventIndex];
                    }
                    else
                    {
                        break;
                    }
                }
            }

            Time = currentTime;
        }

    }
}
