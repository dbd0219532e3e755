/*
 * Loads the navigation mesh tile at the entity's position when the entity culls in, and unloads it
 * when the entity culls out. Both go through the NavMeshManager passed to the constructor.
 */
using Artemis;
using Fenratro.Map;
using Fenratro.Utility;

namespace Fenratro.Features
{
    public class NavMeshComponent : CullingEventComponent
    {
        private PositionComponent pos;
        private NavMeshManager linkManager;
        public NavMeshComponent(NavMeshManager linkManager, float enterLevel, float leaveLevel)
            : base(enterLevel, leaveLevel)
        {
            this.linkManager = linkManager;
        }

        public override void OnEnabled(Entity e)
        {
            // The position is cached before the base subscribes to culling events, so it is
            // already set when a handler loads or unloads a tile.
            pos = e.GetComponent<PositionComponent>();
            base.OnEnabled(e);
        }

        [Sample]
        protected override void OnCullingEnter()
        {
            linkManager.LoadTile(pos.Position);
        }

        [Sample]
        protected override void OnCullingLeave()
        {
            linkManager.UnloadTile(pos.Position);
        }
    }
}
