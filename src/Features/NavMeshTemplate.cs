using Artemis;
using Artemis.Attributes;
using Artemis.Interface;
using Fenratro.Map;

namespace Fenratro.Features
{
    /// <summary>
    /// Builds a NAVMESH entity for one navmesh block from NavMeshCreateEventArgs (the same
    /// arguments object serves every block, so its values are copied here): the block's centre, a
    /// culling sphere around the block and the NavMeshComponent that loads the block's tile within
    /// SceneLoad64 of the player and unloads it past SceneLoad128.
    /// </summary>
    [ArtemisEntityTemplate("NavMeshTemplate")]
    public class NavMeshTemplate : IEntityTemplate
    {
        public Entity BuildEntity(Entity entity, EntityWorld entityWorld, params object[] args)
        {
            NavMeshCreateEventArgs data = args[0] as NavMeshCreateEventArgs;

            var pos = entityWorld.GetComponentFromPool<PositionComponent>();
            var culling = entityWorld.GetComponentFromPool<CullingComponent>();
            var navmesh = new NavMeshComponent(
                data.NavMeshManager,
                CullingManager.GetValueByLevel(CullingLevel.SceneLoad64),
                CullingManager.GetValueByLevel(CullingLevel.SceneLoad128));

            pos.Position = data.Position;
            // The sphere reaches the corners of the square block.
            culling.Radius = NavMeshSettings.HalfBlockSize * 1.41421356f;

            entity.AddComponent(pos);
            entity.AddComponent(culling);
            entity.AddComponent(navmesh);
            return entity;
        }
    }
}
