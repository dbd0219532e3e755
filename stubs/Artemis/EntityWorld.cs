// Stand-in for the Artemis entity-component-system library (not the library): the world of entities, templates, systems and pools.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Artemis.Attributes;
using Artemis.Interface;
using Artemis.Manager;
using Artemis.System;

namespace Artemis
{
    /// <summary>
    /// Holds the entities (EntityManager), the systems (SystemManager), the named entity templates and
    /// the component pools. InitializeAll registers what the given assemblies mark with
    /// [ArtemisEntityTemplate], [ArtemisEntitySystem] and [ArtemisComponentPool].
    /// </summary>
    public sealed class EntityWorld
    {
        private readonly Dictionary<string, Type> templateTypes = new Dictionary<string, Type>();
        private readonly Dictionary<string, IEntityTemplate> templates = new Dictionary<string, IEntityTemplate>();
        private readonly Dictionary<Type, ComponentPool> pools = new Dictionary<Type, ComponentPool>();

        public EntityWorld()
        {
            EntityManager = new EntityManager(this);
            SystemManager = new SystemManager(this);
        }

        public EntityManager EntityManager { get; }

        public SystemManager SystemManager { get; }

        /// <summary>
        /// Scans the assemblies (all loaded ones when none is given): templates by their name (created
        /// on first use), systems deriving from EntitySystem with a parameterless constructor (created
        /// now; other marked types are skipped), and component pools.
        /// </summary>
        public void InitializeAll(params Assembly[] assemblies)
        {
            if (assemblies == null || assemblies.Length == 0)
            {
                assemblies = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).ToArray();
            }
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type type in types)
                {
                    if (!type.IsClass || type.IsAbstract || type.ContainsGenericParameters)
                    {
                        continue;
                    }
                    var template = type.GetCustomAttribute<ArtemisEntityTemplate>();
                    if (template != null && template.Name != null && typeof(IEntityTemplate).IsAssignableFrom(type))
                    {
                        templateTypes[template.Name] = type;
                        templates.Remove(template.Name);
                    }
                    if (type.IsDefined(typeof(ArtemisEntitySystem), false)
                        && typeof(EntitySystem).IsAssignableFrom(type)
                        && type.GetConstructor(Type.EmptyTypes) != null
                        && !SystemManager.Contains(type))
                    {
                        SystemManager.SetSystem((EntitySystem)Activator.CreateInstance(type));
                    }
                    if (type.IsDefined(typeof(ArtemisComponentPool), false) && typeof(ComponentPoolable).IsAssignableFrom(type))
                    {
                        GetPool(type);
                    }
                }
            }
        }

        /// <summary>Registers a template under a name, replacing one of that name.</summary>
        public void SetEntityTemplate(string name, IEntityTemplate template)
        {
            templateTypes.Remove(name);
            templates[name] = template ?? throw new ArgumentNullException(nameof(template));
        }

        public Entity CreateEntity()
        {
            return EntityManager.Create();
        }

        /// <summary>Creates an entity and has the named template build it from the arguments.</summary>
        public Entity CreateEntityFromTemplate(string templateTag, params object[] templateArgs)
        {
            IEntityTemplate template = GetTemplate(templateTag);
            Entity entity = CreateEntity();
            try
            {
                return template.BuildEntity(entity, this, templateArgs ?? new object[0]) ?? entity;
            }
            catch
            {
                EntityManager.Remove(entity);
                throw;
            }
        }

        /// <summary>A recycled instance from T's pool (sized by [ArtemisComponentPool] on T, if any).</summary>
        public T GetComponentFromPool<T>() where T : ComponentPoolable, new()
        {
            return (T)GetPool(typeof(T)).Get();
        }

        /// <summary>Runs each enabled system over its entities.</summary>
        public void Update()
        {
            foreach (EntitySystem system in SystemManager.Systems.ToArray())
            {
                system.Run();
            }
        }

        /// <summary>Removes every entity; systems, templates and pools stay.</summary>
        public void Clear()
        {
            EntityManager.RemoveAll();
        }

        internal void Refresh(Entity entity)
        {
            foreach (EntitySystem system in SystemManager.Systems.ToArray())
            {
                system.Refresh(entity);
            }
        }

        private IEntityTemplate GetTemplate(string name)
        {
            IEntityTemplate template;
            if (name != null && templates.TryGetValue(name, out template))
            {
                return template;
            }
            Type type;
            if (name == null || !templateTypes.TryGetValue(name, out type))
            {
                throw new ArgumentException("No entity template is registered as \"" + name + "\".", nameof(name));
            }
            template = (IEntityTemplate)Activator.CreateInstance(type);
            templates.Add(name, template);
            return template;
        }

        private ComponentPool GetPool(Type type)
        {
            ComponentPool pool;
            if (!pools.TryGetValue(type, out pool))
            {
                pool = new ComponentPool(type);
                pools.Add(type, pool);
            }
            return pool;
        }
    }
}
