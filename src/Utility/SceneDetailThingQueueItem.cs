using System;
using System.Threading.Tasks;
using Fenratro.Data;
using Fenratro.Utility.Pool;
using UnityEngine;

namespace Fenratro.Utility
{
    /// <summary>
    /// Queue entry that takes a scene prop's model (item.Name) from the object pool and hands it,
    /// or null when it cannot be loaded, to the callback.
    /// </summary>
    public struct SceneDetailThingQueueItem : IAsyncQueueItem
    {
        public SceneDetailThing item;
        public Action<GameObject> callback;
        public Vector3 Position { get; set; }
        public PreLoaderType Priority { get; set; }

        public async Task Execute()
        {
            GameObject go = null;
            if (item != null && !string.IsNullOrEmpty(item.Name))
            {
                go = await ObjectPoolManager.Instance.GetObjectFromPoolAsync(item.Name);
            }
            callback?.Invoke(go);
        }

        public override string ToString()
        {
            return "DetailThing " + (item != null ? item.Id : "null");
        }

        /// <summary>
        /// Equal for the same prop; callback, position and priority are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is SceneDetailThingQueueItem other)
            {
                return other.item == item;
            }
            return false;
        }

        public override int GetHashCode()
        {
            return item != null ? item.GetHashCode() : 0;
        }
    }
}
