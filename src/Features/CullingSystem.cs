using System.Collections.Generic;
using Artemis;
using Artemis.Attributes;
using Artemis.System;
using UnityEngine;

namespace Fenratro.Features
{
    /// <summary>
    /// Hands the culling component of every entity that also has a position to the culling manager
    /// (Game.Culler), and each frame passes on the positions that moved, so that the manager's
    /// measurement against the player raises the level events of every entity.
    /// </summary>
    [ArtemisEntitySystem]
    public class CullingSystem : EntitySystem
    {
        private readonly Dictionary<Entity, (CullingComponent culling, Vector3 position)> synced
            = new Dictionary<Entity, (CullingComponent, Vector3)>();

        private int frame = -1;
        private int count;

        public CullingSystem()
            : base(Aspect.All(typeof(CullingComponent), typeof(PositionComponent)))
        {
        }

        /// <summary>
        /// How many entities passed a new position on to the manager in the current frame.
        /// </summary>
        public int NeedUpdateCount
        {
            get { return frame == Time.frameCount ? count : 0; }
        }

        public override void OnAdded(Entity entity)
        {
            Register(entity);
        }

        public override void OnChange(Entity entity)
        {
            // The entity may have been given another culling component of the same type.
            (CullingComponent culling, Vector3 position) entry;
            if (synced.TryGetValue(entity, out entry) && !ReferenceEquals(entry.culling, entity.GetComponent<CullingComponent>()))
            {
                Unregister(entity);
                Register(entity);
            }
        }

        public override void OnRemoved(Entity entity)
        {
            Unregister(entity);
        }

        public override void Process(Entity entity)
        {
            (CullingComponent culling, Vector3 position) entry;
            PositionComponent position = entity.GetComponent<PositionComponent>();
            if (position == null || !synced.TryGetValue(entity, out entry))
            {
                return;
            }
            if (entry.position == position.Position)
            {
                return;
            }
            synced[entity] = (entry.culling, position.Position);
            Game.Culler?.Update(entry.culling, position.Position);

            if (frame != Time.frameCount)
            {
                frame = Time.frameCount;
                count = 0;
            }
            count++;
        }

        private void Register(Entity entity)
        {
            CullingComponent culling = entity.GetComponent<CullingComponent>();
            PositionComponent position = entity.GetComponent<PositionComponent>();
            if (culling == null || position == null)
            {
                return;
            }
            synced[entity] = (culling, position.Position);
            Game.Culler?.Add(culling, position.Position);
        }

        private void Unregister(Entity entity)
        {
            (CullingComponent culling, Vector3 position) entry;
            if (synced.TryGetValue(entity, out entry))
            {
                synced.Remove(entity);
                Game.Culler?.Remove(entry.culling);
            }
        }
    }
}
