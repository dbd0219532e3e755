// Stand-in for the Artemis entity-component-system library (not the library): the entity and its components.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Artemis.Interface;

namespace Artemis
{
    /// <summary>
    /// An entity of an EntityWorld. It holds one component per runtime type. A component whose type
    /// implements the game's IGameComponent gets OnEnabled(entity) when added and OnDisabled(entity)
    /// when removed; a pooled component goes back to its pool once removed.
    /// </summary>
    public sealed class Entity
    {
        private readonly EntityWorld world;
        private readonly Dictionary<Type, IComponent> components = new Dictionary<Type, IComponent>();
        // Order of adding; deleting the entity removes its components in this order.
        private readonly List<IComponent> order = new List<IComponent>();

        internal Entity(EntityWorld world, int id, long uniqueId)
        {
            this.world = world;
            Id = id;
            UniqueId = uniqueId;
            IsAlive = true;
        }

        /// <summary>Slot number in its world; reused after the entity is removed.</summary>
        public int Id { get; }

        /// <summary>Never reused within its world.</summary>
        public long UniqueId { get; }

        internal bool IsAlive { get; set; }

        /// <summary>Adds the component under its runtime type, replacing one of the same type.</summary>
        public void AddComponent<T>(T component) where T : IComponent
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            Type type = component.GetType();
            IComponent old;
            if (components.TryGetValue(type, out old))
            {
                if (ReferenceEquals(old, component))
                {
                    return;
                }
                components.Remove(type);
                order.Remove(old);
                Disable(old);
            }
            components.Add(type, component);
            order.Add(component);
            var pooled = component as ComponentPoolable;
            if (pooled != null)
            {
                pooled.InPool = false;
            }
            GameComponentHooks.Call(component, true, this);
            world.Refresh(this);
        }

        /// <summary>The component of exactly type T, or null.</summary>
        public T GetComponent<T>() where T : IComponent
        {
            IComponent component;
            return components.TryGetValue(typeof(T), out component) ? (T)component : default(T);
        }

        /// <summary>The component of exactly type T, else the first added that is a T, or null.</summary>
        public T GetBaseComponent<T>() where T : IComponent
        {
            IComponent component;
            if (components.TryGetValue(typeof(T), out component))
            {
                return (T)component;
            }
            foreach (IComponent c in order)
            {
                if (c is T)
                {
                    return (T)c;
                }
            }
            return default(T);
        }

        public bool HasComponent<T>() where T : IComponent
        {
            return components.ContainsKey(typeof(T));
        }

        internal bool Has(Type type)
        {
            return components.ContainsKey(type);
        }

        public void RemoveComponent<T>() where T : IComponent
        {
            RemoveComponent(typeof(T));
        }

        public void RemoveComponent(ComponentType componentType)
        {
            if (componentType == null)
            {
                throw new ArgumentNullException(nameof(componentType));
            }
            RemoveComponent(componentType.Type);
        }

        private void RemoveComponent(Type type)
        {
            IComponent component;
            if (!components.TryGetValue(type, out component))
            {
                return;
            }
            components.Remove(type);
            order.Remove(component);
            world.Refresh(this);
            Disable(component);
        }

        /// <summary>Removes every component in the order they were added (used when the entity is deleted).</summary>
        internal void RemoveAllComponents()
        {
            foreach (IComponent component in order.ToArray())
            {
                IComponent current;
                // A component's OnDisabled may already have removed a later one.
                if (components.TryGetValue(component.GetType(), out current) && ReferenceEquals(current, component))
                {
                    RemoveComponent(component.GetType());
                }
            }
        }

        private void Disable(IComponent component)
        {
            try
            {
                GameComponentHooks.Call(component, false, this);
            }
            finally
            {
                var pooled = component as ComponentPoolable;
                if (pooled != null && pooled.Pool != null)
                {
                    pooled.Pool.Return(pooled);
                }
            }
        }
    }

    /// <summary>
    /// Calls OnEnabled(Entity) / OnDisabled(Entity) declared by an interface named IGameComponent
    /// (the game's own interface, which this library cannot reference).
    /// </summary>
    internal static class GameComponentHooks
    {
        private static readonly Dictionary<Type, MethodInfo[]> hooks = new Dictionary<Type, MethodInfo[]>();

        internal static void Call(IComponent component, bool enabled, Entity entity)
        {
            Type type = component.GetType();
            MethodInfo[] methods;
            lock (hooks)
            {
                if (!hooks.TryGetValue(type, out methods))
                {
                    Type gameComponent = type.GetInterfaces().FirstOrDefault(i => i.Name == "IGameComponent");
                    methods = gameComponent == null
                        ? new MethodInfo[2]
                        : new[]
                        {
                            gameComponent.GetMethod("OnEnabled", new[] { typeof(Entity) }),
                            gameComponent.GetMethod("OnDisabled", new[] { typeof(Entity) })
                        };
                    hooks.Add(type, methods);
                }
            }
            MethodInfo method = methods[enabled ? 0 : 1];
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(component, new object[] { entity });
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
