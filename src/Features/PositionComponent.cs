using Artemis;
using Artemis.Attributes;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// Where an entity stands and where it faces. Saves name it by its full type name, so it stays
    /// Fenratro.Features.PositionComponent.
    /// </summary>
    [ArtemisComponentPool(InitialSize = 5000, ResizeSize = 100, IsResizable = true)]
    public class PositionComponent : ComponentPoolable, IGameComponent
    {
        private Entity owner;

        public Vector3 Position { get; set; }

        public Vector3 Forward { get; set; }

        /// <summary>
        /// The top of the entity above its position, where labels and prompts go: the top of its
        /// shown object's collider, else an NPC's height above the position.
        /// </summary>
        public Vector3 GetTopPoint()
        {
            var obj = owner?.GetBaseComponent<ObjectComponent>()?.Object;
            var collider = obj != null ? obj.GetComponent<Collider>() : null;
            if (collider != null)
            {
                Bounds bounds = collider.bounds;
                return new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);
            }
            return Position + Vector3.up * GameConfig.NpcCapsuleHeight;
        }

        public void OnEnabled(Entity e)
        {
            owner = e;
        }

        /// <summary>
        /// A pooled instance starts again at the origin.
        /// </summary>
        public void OnDisabled(Entity e)
        {
            owner = null;
            Position = Vector3.zero;
            Forward = Vector3.zero;
        }
    }
}
