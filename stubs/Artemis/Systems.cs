// Stand-in for the Artemis entity-component-system library (not the library): aspects and entity systems.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Artemis.Interface;
using Artemis.System;

namespace Artemis
{
    /// <summary>Which entities a system takes: those holding a component of each listed type.</summary>
    public sealed class Aspect
    {
        private readonly Type[] all;

        private Aspect(Type[] all)
        {
            this.all = all;
        }

        /// <summary>Entities that hold a component of exactly each of these types (no types: every entity).</summary>
        public static Aspect All(params Type[] types)
        {
            types = types ?? new Type[0];
            foreach (Type type in types)
            {
                if (type == null || !typeof(IComponent).IsAssignableFrom(type))
                {
                    throw new ArgumentException((type == null ? "null" : type.FullName) + " is not an IComponent.", nameof(types));
                }
            }
            return new Aspect(types.ToArray());
        }

        public bool Interests(Entity entity)
        {
            return entity.IsAlive && all.All(entity.Has);
        }
    }
}

namespace Artemis.System
{
    /// <summary>
    /// A system of an EntityWorld. It keeps the entities that match its aspect (OnAdded, OnChange when
    /// a member's components change, OnRemoved) and, while IsEnabled, runs Process for each of them
    /// on every EntityWorld.Update.
    /// </summary>
    public abstract class EntitySystem
    {
        private readonly List<Entity> active = new List<Entity>();
        private readonly HashSet<Entity> members = new HashSet<Entity>();
        private bool isEnabled = true;

        protected EntitySystem(Aspect aspect)
        {
            Aspect = aspect ?? throw new ArgumentNullException(nameof(aspect));
            ActiveEntities = new ReadOnlyCollection<Entity>(active);
        }

        public Aspect Aspect { get; }

        /// <summary>The matching entities, in the order they started matching.</summary>
        public IReadOnlyList<Entity> ActiveEntities { get; }

        /// <summary>A disabled system is not processed; switching calls OnEnabled/OnDisabled for each active entity.</summary>
        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value)
                {
                    return;
                }
                isEnabled = value;
                foreach (Entity entity in active.ToArray())
                {
                    if (value)
                    {
                        OnEnabled(entity);
                    }
                    else
                    {
                        OnDisabled(entity);
                    }
                }
            }
        }

        public virtual void OnAdded(Entity entity)
        {
        }

        public virtual void OnRemoved(Entity entity)
        {
        }

        public virtual void OnChange(Entity entity)
        {
        }

        public virtual void OnEnabled(Entity entity)
        {
        }

        public virtual void OnDisabled(Entity entity)
        {
        }

        /// <summary>Called once per active entity on each EntityWorld.Update.</summary>
        public virtual void Process(Entity entity)
        {
        }

        internal void Refresh(Entity entity)
        {
            bool interested = Aspect.Interests(entity);
            bool member = members.Contains(entity);
            if (interested && !member)
            {
                members.Add(entity);
                active.Add(entity);
                OnAdded(entity);
            }
            else if (!interested && member)
            {
                members.Remove(entity);
                active.Remove(entity);
                OnRemoved(entity);
            }
            else if (interested)
            {
                OnChange(entity);
            }
        }

        internal void Run()
        {
            if (!isEnabled)
            {
                return;
            }
            // Processing may add or remove components, so it walks a copy and skips entities that
            // have left meanwhile.
            foreach (Entity entity in active.ToArray())
            {
                if (members.Contains(entity))
                {
                    Process(entity);
                }
            }
        }
    }

    /// <summary>A system over the entities holding a T, processed with that component.</summary>
    public abstract class EntityComponentProcessingSystem<T> : EntitySystem where T : IComponent
    {
        protected EntityComponentProcessingSystem()
            : this(Aspect.All(typeof(T)))
        {
        }

        protected EntityComponentProcessingSystem(Aspect aspect)
            : base(aspect)
        {
        }

        public override void Process(Entity entity)
        {
            Process(entity, entity.GetComponent<T>());
        }

        public abstract void Process(Entity entity, T component);
    }
}
