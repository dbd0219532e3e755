// Stand-in for the Unity engine's scene manager: scenes are engine files that are not part of this
// build; a load is done at the end of the frame with nothing to add, and the manager keeps the list of
// scenes loaded and unloaded so, telling sceneLoaded and sceneUnloaded; a scene made at run time holds
// the root objects moved into it.
using System.Collections.Generic;
using System.IO;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    /// <summary>
    /// A loaded scene: its name and the path it was loaded by. A loaded one holds no objects here; one made
    /// at run time holds the root objects moved into it. An unknown scene has no name.
    /// </summary>
    public struct Scene
    {
        public string name { get; internal set; }
        public string path { get; internal set; }

        internal List<GameObject> roots;

        public GameObject[] GetRootGameObjects() =>
            roots == null ? new GameObject[0] : roots.FindAll(go => go != null && go.transform.parent == null).ToArray();
    }

    public static class SceneManager
    {
        private static readonly List<Scene> loaded = new List<Scene>();

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        /// <summary>By name or path; the scene is listed and sceneLoaded told at the end of the frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            op.completed += _ =>
            {
                if (mode == LoadSceneMode.Single) loaded.Clear();
                var scene = new Scene { name = Path.GetFileNameWithoutExtension(sceneName), path = sceneName };
                loaded.Add(scene);
                sceneLoaded?.Invoke(scene, mode);
            };
            return AsyncOperation.Finish(op);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            var op = new AsyncOperation();
            op.completed += _ =>
            {
                if (loaded.Remove(scene)) sceneUnloaded?.Invoke(scene);
            };
            return AsyncOperation.Finish(op);
        }

        public static Scene GetSceneByName(string name) => loaded.Find(s => s.name == name || s.path == name);

        /// <summary>A new empty scene of that name, loaded at once.</summary>
        public static Scene CreateScene(string sceneName)
        {
            var scene = new Scene { name = sceneName, path = string.Empty, roots = new List<GameObject>() };
            loaded.Add(scene);
            return scene;
        }

        /// <summary>Makes the root object one of the scene's roots.</summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            foreach (var other in loaded) other.roots?.Remove(go);
            scene.roots?.Add(go);
        }

        public static Scene GetSceneByPath(string scenePath) => loaded.Find(s => s.path == scenePath);

        internal static void Reset() => loaded.Clear();
    }
}
