using UnityEngine;

namespace Fenratro.Utility.Pool
{
    /// <summary>
    /// Marks an object made by the ObjectPoolManager: the path of the prefab it was made from, the
    /// pool it goes back to.
    /// </summary>
    public class PooledObject : MonoBehaviour
    {
        public string Path { get; set; }
    }
}
