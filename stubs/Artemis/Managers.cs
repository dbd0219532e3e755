// Stand-in for the Artemis entity-component-system library (not the library): the world's entity and system managers.
using System;
using System.Collections.Generic;
using System.Linq;
using Artemis.System;

namespace Artemis.Manager
{
    /// <summary>The live entities of an EntityWorld.</summary>
    public sealed class EntityManager
    {
        private readonly EntityWorld world;
        private readonly Dictionary<long, Entity> entities = new Dictionary<long, Entity>();
        private readonly Stack<int> freeIds = new Stack<int>();
        private int nextId;
        private long nextUniqueId;

        internal EntityManager(EntityWorld world)
        {
            this.world = world;
        }

        internal Entity Create()
        {
            int id = freeIds.Count > 0 ? freeIds.Pop() : nextId++;
            var entity = new Entity(world, id, nextUniqueId++);
            entities.Add(entity.UniqueId, entity);
            world.Refresh(entity);
            return entity;
        }

        /// <summary>
        /// Takes the entity out of every system, then removes its components in the order they were
        /// added (each IGameComponent gets OnDisabled; pooled ones go back to their pool).
        /// </summary>
        public void Remove(Entity entity)
        {
            if (entity == null)
            {
                throw new ArgumentNullException(nameof(entity));
            }
            Entity known;
            if (!entities.TryGetValue(entity.UniqueId, out known) || !ReferenceEquals(known, entity))
            {
                return;
            }
            entities.Remove(entity.UniqueId);
            entity.IsAlive = false;
            world.Refresh(entity);
            entity.RemoveAllComponents();
            freeIds.Push(entity.Id);
        }

        internal void RemoveAll()
        {
            foreach (Entity entity in entities.Values.OrderBy(e => e.UniqueId).ToArray())
            {
                Remove(entity);
            }
        }

        internal IEnumerable<Entity> Entities
        {
            get { return entities.Values; }
        }
    }

    /// <summary>The systems of an EntityWorld, processed in the order they were added.</summary>
    public sealed class SystemManager
    {
        private readonly EntityWorld world;
        private readonly List<EntitySystem> systems = new List<EntitySystem>();

        internal SystemManager(EntityWorld world)
        {
            this.world = world;
        }

        /// <summary>The system that is a T, or null.</summary>
        public T GetSystem<T>() where T : EntitySystem
        {
            return systems.OfType<T>().FirstOrDefault();
        }

        /// <summary>Adds a system (one per type); it takes the world's matching entities at once.</summary>
        public T SetSystem<T>(T system) where T : EntitySystem
        {
            if (system == null)
            {
                throw new ArgumentNullException(nameof(system));
            }
            if (systems.Any(s => s.GetType() == system.GetType()))
            {
                throw new InvalidOperationException("A system of type " + system.GetType().FullName + " is already set.");
            }
            systems.Add(system);
            foreach (Entity entity in world.EntityManager.Entities.OrderBy(e => e.UniqueId).ToArray())
            {
                system.Refresh(entity);
            }
            return system;
        }

        internal bool Contains(Type type)
        {
            return systems.Any(s => s.GetType() == type);
        }

        internal IReadOnlyList<EntitySystem> Systems
        {
            get { return systems; }
        }
    }
}
