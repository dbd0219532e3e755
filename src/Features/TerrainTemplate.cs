using Artemis;
using Artemis.Attributes;
using Artemis.Interface;
using Fenratro.Data;
using Fenratro.Map;

namespace Fenratro.Features
{
    /// <summary>
    /// Builds a TERRAIN entity from a SceneItem (args[0]) and the map that streams it (args[1]):
    /// its position, a culling sphere as large as the scene and the TerrainComponent that loads
    /// and unloads the scene by distance.
    /// </summary>
    [ArtemisEntityTemplate("TerrainTemplate")]
    public class TerrainTemplate : IEntityTemplate
    {
        public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
        {
            SceneItem item = args[0] as SceneItem;
            FenratroSceneManager map = args.Length > 1 ? args[1] as FenratroSceneManager : Game.Map;

            var pos = entityWorld.GetComponentFromPool<PositionComponent>();
            var culling = entityWorld.GetComponentFromPool<CullingComponent>();
            var terrain = new TerrainComponent(item.Id, map);

            pos.Position = item.Position;
            culling.Radius = item.Extend.magnitude * GameConfig.TerrainRadiusScale;
            culling.OnCullingLevelIncrease += terrain.OnCullingLevelIncrease;
            culling.OnCullingLevelDecrease += terrain.OnCullingLevelDecrease;

            entity.AddComponent(terrain);
            entity.AddComponent(pos);
            entity.AddComponent(culling);
            return entity;
        }
    }
}
