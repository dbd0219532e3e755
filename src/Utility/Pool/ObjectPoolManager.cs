using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Fenratro.Utility.Pool
{
    /// <summary>
    /// Pools scene objects by the path of their prefab. Getting an object reuses one given back
    /// before or instantiates the prefab (loaded through Game.Resource and kept while referenced);
    /// giving it back deactivates it under the pool's root, or destroys it when asked to. Prefabs
    /// fetched by path are counted and unloaded when the last user gives them back.
    /// </summary>
    public class ObjectPoolManager
    {
        private static ObjectPoolManager instance;

        /// <summary>
        /// The asynchronous requests under way: request number and path.
        /// </summary>
        public static Dictionary<int, string> asyncQueue = new Dictionary<int, string>();

        private static int nextRequest;

        private readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();
        private readonly Dictionary<string, int> prefabReferences = new Dictionary<string, int>();
        private readonly Dictionary<string, Task<GameObject>> prefabLoads = new Dictionary<string, Task<GameObject>>();
        private readonly Dictionary<string, Stack<GameObject>> idle = new Dictionary<string, Stack<GameObject>>();
        private GameObject root;

        public static ObjectPoolManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ObjectPoolManager();
                }
                return instance;
            }
        }

        public GameObject GetObjectFromPool(string path)
        {
            return GetObjectFromPool(path, 1, null);
        }

        /// <summary>
        /// An object of the prefab at the path, parented to parent; the pool of that path is first
        /// filled up to preloadCount objects. Null when the prefab cannot be loaded.
        /// </summary>
        public GameObject GetObjectFromPool(string path, int preloadCount, Transform parent)
        {
            GameObject go = TakeIdle(path);
            if (go == null)
            {
                GameObject prefab = LoadPrefab(path);
                if (prefab == null)
                {
                    return null;
                }
                Preload(path, prefab, preloadCount - 1);
                go = Create(path, prefab);
            }
            return Hand(go, parent, false);
        }

        /// <summary>
        /// As GetObjectFromPool, loading the prefab asynchronously; the callback gets the object
        /// (null when the prefab cannot be loaded) before the task finishes.
        /// </summary>
        public async Task<GameObject> GetObjectFromPoolAsync(string path, Action<GameObject> callback = null, int preloadCount = 1, Transform parent = null, bool worldPositionStays = false)
        {
            int request = ++nextRequest;
            asyncQueue[request] = path;
            GameObject go = null;
            try
            {
                go = TakeIdle(path);
                if (go == null)
                {
                    GameObject prefab = await LoadPrefabAsync(path);
                    if (prefab != null)
                    {
                        Preload(path, prefab, preloadCount - 1);
                        go = Create(path, prefab);
                    }
                }
                if (go != null)
                {
                    go = Hand(go, parent, worldPositionStays);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(path + " : " + e);
                go = null;
            }
            finally
            {
                asyncQueue.Remove(request);
            }
            callback?.Invoke(go);
            return go;
        }

        /// <summary>
        /// The prefab at the path itself (not an instance), counted until ReturnPrefabToPool.
        /// </summary>
        public GameObject GetPrefabFromPool(string path)
        {
            GameObject prefab = LoadPrefab(path);
            if (prefab != null)
            {
                Reference(path);
            }
            return prefab;
        }

        public async Task<GameObject> GetPrefabFromPoolAsync(string path)
        {
            GameObject prefab = await LoadPrefabAsync(path);
            if (prefab != null)
            {
                Reference(path);
            }
            return prefab;
        }

        /// <summary>
        /// Gives back an object. A pooled one is deactivated and kept for its path, unless
        /// isDelete; any other is destroyed.
        /// </summary>
        public void ReturnObjectToPool(GameObject go, bool isDelete = false)
        {
            if (go == null)
            {
                return;
            }
            PooledObject pooled = go.GetComponent<PooledObject>();
            if (pooled == null || isDelete || string.IsNullOrEmpty(pooled.Path))
            {
                go.Destroy();
                return;
            }
            Stack<GameObject> stack;
            if (!idle.TryGetValue(pooled.Path, out stack))
            {
                stack = new Stack<GameObject>();
                idle.Add(pooled.Path, stack);
            }
            if (stack.Contains(go))
            {
                return;
            }
            go.SetActive(false);
            go.transform.SetParent(Root, false);
            stack.Push(go);
        }

        /// <summary>
        /// Ends one use of a prefab fetched with GetPrefabFromPool; the last one unloads it.
        /// </summary>
        public void ReturnPrefabToPool(string path)
        {
            int count;
            if (string.IsNullOrEmpty(path) || !prefabReferences.TryGetValue(path, out count))
            {
                return;
            }
            if (count > 1)
            {
                prefabReferences[path] = count - 1;
                return;
            }
            prefabReferences.Remove(path);
            Stack<GameObject> stack;
            // Objects still pooled for the path keep their prefab.
            if (!idle.TryGetValue(path, out stack) || stack.Count == 0)
            {
                prefabs.Remove(path);
                Game.Resource.Unload(path);
            }
        }

        private Transform Root
        {
            get
            {
                if (root == null)
                {
                    root = new GameObject("ObjectPool");
                    Object.DontDestroyOnLoad(root);
                }
                return root.transform;
            }
        }

        private void Reference(string path)
        {
            int count;
            prefabReferences.TryGetValue(path, out count);
            prefabReferences[path] = count + 1;
        }

        private GameObject TakeIdle(string path)
        {
            Stack<GameObject> stack;
            if (string.IsNullOrEmpty(path) || !idle.TryGetValue(path, out stack))
            {
                return null;
            }
            while (stack.Count > 0)
            {
                GameObject go = stack.Pop();
                // An object destroyed while pooled (for example with its scene) is skipped.
                if (go != null)
                {
                    return go;
                }
            }
            return null;
        }

        private GameObject LoadPrefab(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            GameObject prefab;
            if (prefabs.TryGetValue(path, out prefab) && prefab != null)
            {
                return prefab;
            }
            prefab = Game.Resource.Load<GameObject>(path);
            if (prefab != null)
            {
                prefabs[path] = prefab;
            }
            return prefab;
        }

        private async Task<GameObject> LoadPrefabAsync(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            GameObject prefab;
            if (prefabs.TryGetValue(path, out prefab) && prefab != null)
            {
                return prefab;
            }
            // Requests for one path share a single load.
            Task<GameObject> load;
            if (!prefabLoads.TryGetValue(path, out load))
            {
                load = Game.Resource.LoadAsync<GameObject>(path);
                prefabLoads.Add(path, load);
            }
            try
            {
                prefab = load != null ? await load : null;
            }
            finally
            {
                prefabLoads.Remove(path);
            }
            if (prefab != null)
            {
                prefabs[path] = prefab;
            }
            return prefab;
        }

        private void Preload(string path, GameObject prefab, int count)
        {
            for (int i = 0; i < count; i++)
            {
                ReturnObjectToPool(Create(path, prefab));
            }
        }

        private static GameObject Create(string path, GameObject prefab)
        {
            GameObject go = Object.Instantiate(prefab);
            go.name = prefab.name;
            go.AddComponentIfNotExist<PooledObject>().Path = path;
            return go;
        }

        private static GameObject Hand(GameObject go, Transform parent, bool worldPositionStays)
        {
            go.transform.SetParent(parent, worldPositionStays);
            go.SetActive(true);
            return go;
        }
    }
}
