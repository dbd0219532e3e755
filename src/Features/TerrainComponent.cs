using System.Threading.Tasks;
using Artemis;
using Fenratro.Map;
using UnityEngine;
using Scene = UnityEngine.SceneManagement.Scene;

namespace Fenratro.Features
{
    /// <summary>
    /// One streamed scene of the map. Coming within its load distance queues the scene with the
    /// map (nearest first); going past it asks the map to unload it. A scene named in one of the
    /// GameConfig.SceneLoad groups loads at that group's distance (near); any other, the terrain
    /// itself, at TerrainVisible (far).
    /// </summary>
    public class TerrainComponent : IGameComponent, ICullingEventComponent
    {
        public enum LoadType
        {
            near,
            far
        }

        private readonly FenratroSceneManager map;
        private readonly CullingLevel loadLevel;
        private Entity owner;

        public LoadType _loadType;

        /// <summary>
        /// The load under way or done, awaited instead of loading twice.
        /// </summary>
        public Task<Scene?> sceneLoadReq;

        public TerrainComponent(string terrainName, FenratroSceneManager map)
        {
            TerrainName = terrainName;
            this.map = map;
            loadLevel = GetLoadLevel(terrainName);
            _loadType = loadLevel == CullingLevel.TerrainVisible ? LoadType.far : LoadType.near;
        }

        public string TerrainName { get; }

        /// <summary>
        /// Loads the scene through the map, or hands back the load already under way.
        /// </summary>
        public Task<Scene?> SceneLoadAsync()
        {
            if (sceneLoadReq == null || (sceneLoadReq.IsCompleted && !map.CheckHasScene(TerrainName)))
            {
                sceneLoadReq = map.LoadAsync(TerrainName);
            }
            return sceneLoadReq;
        }

        public void OnCullingLevelIncrease(float prevDistance, float currDistance)
        {
            float value = CullingManager.GetValueByLevel(loadLevel);
            if (prevDistance > value && value >= currDistance)
            {
                // The distance to the player orders the queue, nearest first.
                var position = owner?.GetComponent<PositionComponent>();
                var player = Game.PlayerFSM != null ? Game.PlayerFSM.Player : null;
                int priority = position != null && player != null
                    ? (int)Vector3.Distance(position.Position, player.transform.position)
                    : (int)currDistance;
                map.LoadScene(this, priority);
            }
        }

        public void OnCullingLevelDecrease(float prevDistance, float currDistance)
        {
            float value = CullingManager.GetValueByLevel(loadLevel);
            if (prevDistance <= value && value < currDistance)
            {
                sceneLoadReq = null;
                map.UnloadScene(TerrainName);
            }
        }

        public void OnEnabled(Entity e)
        {
            owner = e;
        }

        public void OnDisabled(Entity e)
        {
            owner = null;
        }

        /// <summary>
        /// The level of the first SceneLoad group whose name the scene name holds, else
        /// TerrainVisible.
        /// </summary>
        private static CullingLevel GetLoadLevel(string terrainName)
        {
            if (!string.IsNullOrEmpty(terrainName))
            {
                var groups = new (string[] names, CullingLevel level)[]
                {
                    (GameConfig.SceneLoad64, CullingLevel.SceneLoad64),
                    (GameConfig.SceneLoad96, CullingLevel.SceneLoad96),
                    (GameConfig.SceneLoad128, CullingLevel.SceneLoad128),
                    (GameConfig.SceneLoad256, CullingLevel.SceneLoad256),
                    (GameConfig.SceneLoad512, CullingLevel.SceneLoad512),
                };
                foreach (var group in groups)
                {
                    if (group.names == null)
                    {
                        continue;
                    }
                    foreach (string name in group.names)
                    {
                        if (!string.IsNullOrEmpty(name) && terrainName.Contains(name))
                        {
                            return group.level;
                        }
                    }
                }
            }
            return CullingLevel.TerrainVisible;
        }
    }
}
