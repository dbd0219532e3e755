/*
 * Streams terrain scenes in and out around the player. Scene records (SceneItem, plus
 * SceneDetailThing and VillageThingItem entries merged into one dictionary) are read from the data
 * provider at construction. LoadMesh loads a low-poly terrain scene, indexes its children, loads
 * the background scenes and creates terrain and detail entities, passing this manager to each.
 * Load and unload requests go through LoadScene and UnloadScene into a priority queue and an
 * unload list, which Update drains one entry per interval. LoadAsync and UnloadAsync share
 * loadedScene and unloadingScenes, so a load of a name waits for that name's in-flight unload to
 * finish.
 */
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Flow;
using Fenratro.Resource;
using Fenratro.Search;
using Fenratro.UI;
using Fenratro.Features;
using Fenratro.Utility;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using UniRx.Async;

namespace Fenratro.Map
{
    public class FenratroSceneManager
    {
        /// <summary>
        /// 使用寻路的Mesh碰撞体 使爬坡更加平滑
        /// </summary>
        TerrainColliderManager terrainColliderManager;
        /// <summary>
        /// 存放所有SceneData资料
        /// </summary>
        Dictionary<string, SceneItem> scenes;
        /// <summary>
        /// 存放所有DetailThing资料
        /// </summary>
        Dictionary<string, SceneDetailThing> detailthings;

        /// <summary>
        /// Built once in the constructor from the NavMeshLink.json config path.
        /// </summary>
        public NavMeshManager NavMeshManager { get; private set; }
        //已经加载的关卡以及对应加载关卡的Objec
        Dictionary<string, UnityEngine.SceneManagement.Scene> loadedScene =
            new Dictionary<string, UnityEngine.SceneManagement.Scene>();
        /// <summary>
        /// Filled only by LoadMesh and keyed by the first two characters of each child's name under
        /// the low-poly terrain root.
        /// </summary>
        Dictionary<string, GameObject> meshObject = new Dictionary<string, GameObject>();
        /// <summary>
        /// Holds one completion source per scene whose Unity unload is still running. LoadAsync
        /// awaits it so that a reload never overlaps a teardown.
        /// </summary>
        Dictionary<string, TaskCompletionSource<bool>> unloadingScenes = new Dictionary<string, TaskCompletionSource<bool>>();

        /// <summary>
        /// LoadMesh loads these one after another, in list order, after the low-poly mesh scene.
        /// </summary>
        List<string> backgroundScenes = new List<string>()
        {
            "Resources_Art/Art3D/Scene/BG_Mountain/00BG_Mountain.unity",
            "Resources_Art/Art3D/Scene/GlobeTreeForTerrain/GlobeTreeForTerrain.unity",
            "Resources_Art/Art3D/Scene/VillageBuilding/S99_Villagebding.unity"
        };

        /// <summary>
        /// 將要加載的優先佇列
        /// </summary>
        PriorityQueue<TerrainComponent> willLoadScene = new PriorityQueue<TerrainComponent>();
        /// <summary>
        /// 將要卸載的地圖列表
        /// </summary>
        List<string> unloadSecnes = new List<string>();

        /// <summary>
        /// 每多久加載一個地圖
        /// </summary>
        float loadTime = 0.1f;
        /// <summary>
        /// 每多久卸載一個地圖
        /// </summary>
        float unloadTime = 0.5f;
        /// <summary>
        /// Accumulates Time.deltaTime only while the load queue is non-empty. Each load subtracts
        /// loadTime rather than resetting the value, so leftover time carries over. For example, a
        /// count of 0.12 becomes 0.02 after one load.
        /// </summary>
        float loadCount;
        float unloadCount;

        IResourceProvider resource;
        IEntityManager entityManager;

        /// <summary>
        /// The cast on each VillageThingItem must succeed. Dictionary.Add throws if a village key
        /// already exists among the detail things.
        /// </summary>
        public FenratroSceneManager(IResourceProvider resource, IEntityManager entityManager, IDataProvider data)
        {
            this.resource = resource;
            this.entityManager = entityManager;
            scenes = data.Get<SceneItem>();
            detailthings = data.Get<SceneDetailThing>();
            foreach (var item in data.Get<VillageThingItem>())
            {
                detailthings.Add(item.Key, (SceneDetailThing)item.Value);
            }

            NavMeshManager = new NavMeshManager(resource, "Config/NavMeshLink.json");
            terrainColliderManager = new TerrainColliderManager();
        }
        //low poly mesh
        public async Task LoadMesh()
        {
            // Once any mesh child has been indexed, later calls return at once and do not create
            // entities twice. If the mesh scene fails to load, nothing is indexed, and a later
            // call runs the whole method again.
            if (meshObject.Count > 0)
                return;

            var path = "Assets/Resources_Art/Art3D/Scene/LowPolyMeshTerrain/00MeshTerrainLowPoly.unity";
            var w = resource.LoadSceneAsync(path);
            await w;
            if (w.Result)
            {
                Scene s = SceneManager.GetSceneByPath(path);

                // The scene must contain a root whose name starts with "00MeshTerrain". Find
                // returns null otherwise.
                var go = s.GetRootGameObjects().ToList().Find((GameObject obj) =>
                {
                    return obj.name.StartsWith("00MeshTerrain");
                });
                var trs = go.GetComponentsInChildren<Transform>();

                for (int i = 0; i < go.transform.childCount; i++)
                {
                    var tr = go.transform.GetChild(i);
                    // Only direct children are indexed. A name shorter than two characters makes
                    // Substring throw. If children "A1_x" and "A1_y" both exist, "A1_x" is kept
                    // and "A1_y" is logged as a duplicate.
                    var pointName = tr.name.Substring(0, 2);
                    if (!meshObject.ContainsKey(pointName))
                    {
                        meshObject.Add(pointName, tr.gameObject);
                    }
                    else
                    {
                        Logger.LogError("FenratroSceneManager : " + pointName + " 重複加入 !!");
                    }
                }
            }

            foreach (var i in backgroundScenes)
            {
                await resource.LoadSceneAsync(i);
            }

            // Only enabled scenes get a terrain entity, while detail entities are created for
            // every record, but only when PreLoadScene is set.
            foreach (var scene in scenes)
            {
                if (scene.Value.Enabled)
                    entityManager.CreateEntity(EntityType.TERRAIN, scene.Value, this);
            }

            if (GameConfig.PreLoadScene)
            {
                foreach (var dthing in detailthings)
                {
                    entityManager.CreateEntity(EntityType.DTHING, dthing.Value, this);
                }
            }
            await 0;
        }

        /// <summary>
        /// Returns null for an unknown two-character key.
        /// </summary>
        public GameObject GetMeshObject(string sceneName)
        {
            if (meshObject.ContainsKey(sceneName))
                return meshObject[sceneName];
            return null;
        }

        public bool CheckHasScene(string sceneName)
        {
            return loadedScene.ContainsKey(sceneName);
        }

        //load a scene
        public async Task<Scene?> LoadAsync(string sceneName)
        {
            // First cancels any queued unload so ProcessUnLoad will not drop this scene later. The
            // loop then re-checks because another unload may have started while the previous one
            // was awaited.
            RemoveUnload(sceneName);
            while (unloadingScenes.TryGetValue(sceneName, out var pending))
            {
                await pending.Task;
            }
            // An already loaded scene is returned from the cache without loading it again.
            if (loadedScene.ContainsKey(sceneName))
            {
                return (loadedScene[sceneName]);
            }
            else if (scenes.TryGetValue(sceneName, out var tempitem) && tempitem.Enabled)
            {
                // Names that are unknown or disabled, and loads that fail, all fall through to
                // return null.
                var ao = Game.Resource.LoadSceneAsync(sceneName);
                await ao;
                if (ao.Result)
                {
                    Scene scene = SceneManager.GetSceneByPath(sceneName);
                    loadedScene.Add(sceneName, scene);
                    // Terrain scenes are recognised by the configured suffix anywhere in the name.
                    // Only the first root that has children gets MegaSplatCollisionInfo on its
                    // first child, with the texture list loaded from Resources.
                    if (sceneName.Contains(GameConfig.TerrainSceneNameSuffix))
                    {
                        GameObject[] rootObj = scene.GetRootGameObjects();

                        for (int i = 0; i < rootObj.Length; i++)
                        {
                            if (rootObj[i].transform.childCount == 0)
                                continue;

                            Transform mesh = rootObj[i].transform.GetChild(0);

                            mesh.gameObject.AddComponent(typeof(MegaSplatCollisionInfo));
                            Logger.Log("Add MegaSplatCollisionInfo to " + mesh.name);
                            mesh.GetComponent<MegaSplatCollisionInfo>().textureList = UnityEngine.Resources.Load<MegaSplatTextureList>("Scene/J2TA_texlist");
                            break;
                        }
                    }
                    return scene;
                }
            }
            return null;
        }

        /// <summary>
        /// 取得附近所有需要加載的關卡;range=[0,float.InF] 0:加載當前地圖; float.InF: 加載所有地圖;
        /// </summary>
        /// <param name="position"></param>
        /// <param name="radius"></param>
        public IEnumerable<string> Analyze(Vector3 position, float radius)
        {
            foreach (var scene in scenes)
            {
                var dir = (scene.Value.Position - position);
                if (dir.magnitude <= (radius + scene.Value.Extend.magnitude * GameConfig.TerrainRadiusScale))
                {
                    yield return scene.Key;
                }
            }
        }

        //load batch scene
        public async Task<Scene?[]> LoadAsync(Vector3 position, float radius)
        {
            await 0;
            return null;
        }
        /// <summary>
        /// 先加载,后卸载的方式卸载地图
        /// </summary>
        /// <param name="sceneName"></param>
        public async void UnloadAsync(string sceneName)
        {
            if (loadedScene.TryGetValue(sceneName, out Scene scene))
            {
                var unloading = new TaskCompletionSource<bool>();
                unloadingScenes[sceneName] = unloading;
                await SceneManager.UnloadSceneAsync(scene, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);

                resource.Unload(sceneName);
                loadedScene.Remove(sceneName);
                // The entry is removed only if it is still this call's entry, so an entry
                // registered by a newer unload of the same name survives.
                if (unloadingScenes.TryGetValue(sceneName, out var current) && current == unloading)
                    unloadingScenes.Remove(sceneName);
                // Wakes any LoadAsync waiting on this name.
                unloading.SetResult(true);
            }
        }

        //先卸载,后加载的方式卸载地图
        public async void UnloadAsync(Scene scene)
        {
            await SceneManager.UnloadSceneAsync(scene, UnloadSceneOptions.UnloadAllEmbeddedSceneObjects);
        }


        /// <summary>
        /// With fade enabled, the player moves inside the fade-out callback; otherwise it moves at
        /// once. Scenes within radius 3 of the target are loaded and awaited only when both
        /// asset-bundle flags are set. Under PreLoadScene, only components whose load type is far
        /// are loaded here. An existing sceneLoadReq is awaited instead of starting a second load.
        /// </summary>
        public async Task TransitionsPlayer(Vector3 position, bool isFade, System.Action Completed)
        {
            if (isFade)
            {
                FieldboardFadeAction fadeAction = new FieldboardFadeAction()
                {
                    state = FieldboardFadeAction.FadeState.Out,
                    duration = 0.2f,
                    Completed = () =>
                    {
                        Game.PlayerFSM.Player.transform.position = position;
                    }
                };
                fadeAction.GetValue();
            }
            else
            {
                Game.PlayerFSM.Player.transform.position = position;
            }

            // 加载地图
            List<string> mapNames = Analyze(position, 3f).ToList();

            if (GameConfig.IsAssetBundleLoadScene && GameConfig.IsResourcesLoadFromAssetBundle)
            {
                foreach (var n in mapNames)
                {
                    TerrainComponent component = Game.EntityManager.GetComponent<TerrainComponent>(n);
                    if (GameConfig.PreLoadScene && component._loadType != TerrainComponent.LoadType.far)
                        continue;
                    if (component.sceneLoadReq != null)
                        await component.sceneLoadReq;
                    else
                        await component.SceneLoadAsync();
                }
            }

            // 等待關卡(TerrainRos) Data結構建立完成
            await 1f;

            // 等待該區域關卡物件都加載完成
            if (GameConfig.PreLoadScene)
            {
                // Completed is attached to the task queue under PreLoadScene. Otherwise it is
                // attached to the object handler while objects are still loading, or invoked
                // immediately. In both attached cases, the camera culling reset below can run
                // before Completed fires.
                AsyncTaskQueue.Instance.Completed += Completed;
            }
            else
            {
                var handler = Game.Event.ObjectHandler;
                if (handler.IsLoading)
                {
                    handler.AllObjectCompleted += Completed;
                }
                else
                {
                    Completed?.Invoke();
                }
            }

            Game.CameraController.SetDefaultCulling();
        }

        /// <summary>
        /// 添加要加载的地图,根据距离来排序
        /// </summary>
        /// <param name="t"></param>
        /// <param name="priotity"></param>
        void AddWillLoad(TerrainComponent t, int priotity)
        {
            lock (willLoadScene)
            {
                willLoadScene.Enqueue(t, priotity);
            }
        }
        /// <summary>
        /// 添加要卸载的地图
        /// </summary>
        /// <param name="name"></param>
        void AddUnload(string name)
        {
            lock (unloadSecnes)
            {
                // Keeps the list free of duplicates, so a name is unloaded at most once per
                // request cycle.
                if (!unloadSecnes.Contains(name))
                {
                    unloadSecnes.Add(name);
                }
            }
        }
        /// <summary>
        /// 检查某个地图是不是要卸载		
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        bool CheckUnload(string name)
        {
            lock (unloadSecnes)
            {
                if (unloadSecnes.Contains(name))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// 去掉某个地图的卸载列表
        /// </summary>
        /// <param name="name"></param>
        void RemoveUnload(string name)
        {
            lock (unloadSecnes)
            {
                if (unloadSecnes.Contains(name))
                {
                    unloadSecnes.Remove(name);
                }
            }
        }

        /// <summary>
        /// 加载某个地图
        /// </summary>
        /// <param name="t"></param>
        /// <param name="priotity"></param>
        public void LoadScene(TerrainComponent t, int priotity)
        {
            // Cancelling the pending unload first stops ProcessWillLoad from discarding this
            // entry. Repeated calls can enqueue the same component more than once.
            RemoveUnload(t.TerrainName);
            AddWillLoad(t, priotity);
        }

        /// <summary>
        /// 卸载某个地图
        /// </summary>
        /// <param name="name"></param>
        public void UnloadScene(string name)
        {
            AddUnload(name);
        }

        /// <summary>
        /// 一次加载一个地图
        /// </summary>
        public void ProcessWillLoad()
        {
            if (willLoadScene.Count > 0)
            {
                if (loadCount < loadTime)
                {
                    loadCount += Time.deltaTime;
                    return;
                }
                loadCount -= loadTime;
                lock (willLoadScene)
                {
                    var t = willLoadScene.Dequeue();
                    // An entry whose name was put on the unload list after it was queued is
                    // dropped, not requeued. SceneLoadAsync is started without being awaited.
                    if (CheckUnload(t.TerrainName))
                    {
                        return;
                    }
                    t.SceneLoadAsync();
                }
            }
        }

        /// <summary>
        /// The dictionary is cleared right away, so CheckHasScene reports false before Unity has
        /// finished the individual unloads, which complete later.
        /// </summary>
        public void UnloadAllSceneImmediately()
        {
            foreach (var z in loadedScene)
            {
                UnloadAsync(z.Key);
            }
            loadedScene.Clear();
        }

        /// <summary>
        /// 一次卸载一个地图
        /// </summary>
        public void ProcessUnLoad()
        {
            // Requests are served oldest first, one per unloadTime interval. The counter works the
            // same way as loadCount.
            if (unloadSecnes.Count > 0)
            {
                if (unloadCount < unloadTime)
                {
                    unloadCount += Time.deltaTime;
                    return;
                }
                unloadCount -= unloadTime;


                var n = unloadSecnes[0];
                unloadSecnes.RemoveAt(0);
                UnloadAsync(n);
            }
        }


        /// <summary>
        /// Must be called every frame for either queue to drain. Loads are processed before unloads
        /// within a frame.
        /// </summary>
        [Sample]
        public void Update()
        {
            ProcessWillLoad();
            ProcessUnLoad();
        }
    }
}
