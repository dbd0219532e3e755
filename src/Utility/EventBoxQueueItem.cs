using System;
using System.Threading.Tasks;
using Fenratro.Data;
using Fenratro.Utility.Pool;
using UnityEngine;

namespace Fenratro.Utility
{
    /// <summary>
    /// Queue entry that takes an event box's model (item.ObjectName) from the object pool and hands
    /// it, or null when it cannot be loaded, to the callback.
    /// </summary>
    public struct EventBoxQueueItem : IAsyncQueueItem
    {
        public EventCubeItem item;
        public Action<object> callback;
        public Vector3 Position { get; set; }
        public PreLoaderType Priority { get; set; }

        public async Task Execute()
        {
            GameObject go = null;
            if (item != null && !string.IsNullOrEmpty(item.ObjectName))
            {
                go = await ObjectPoolManager.Instance.GetObjectFromPoolAsync(item.ObjectName);
            }
            callback?.Invoke(go);
        }

        public override string ToString()
        {
            return "EventBox " + (item != null ? item.Id : "null");
        }

        /// <summary>
        /// Equal for the same event box; callback, position and priority are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is EventBoxQueueItem other)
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
