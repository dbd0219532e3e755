/*
 * Holds the per-entity state saved when leaving a scene and reapplied when entering one. It stores
 * the full names of the saved component types and the position and facing, written through a short
 * Vector3 JSON converter. It also stores NPC and scheduler fields as string maps and NPC flags as
 * integers.
 */
namespace Fenratro.Features
{
    using System.Collections.Generic;
    using Artemis;
    using Newtonsoft.Json;
    using Fenratro.Data.Converter;
    using UnityEngine;

    /// <summary>
    /// 進出場景時需要儲存與載入的資料
    /// </summary>
    [System.Serializable]
    public class EntitySaveData
    {
        public bool IsRemove = false;
        public List<string> components = new List<string>();
        
        [JsonConverter(typeof(ShortVector3Converter))]
        public Vector3 position = Vector3.zero;

        [JsonConverter(typeof(ShortVector3Converter))]
        public Vector3 forward = Vector3.zero;

        public Dictionary<string, string> npcdata = new Dictionary<string, string>();

        public Dictionary<string , string> scheduler = new Dictionary<string , string>();

        public Dictionary<string , int> flag = new Dictionary<string , int>();
    }
}
