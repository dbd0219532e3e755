/*
 * Declares the registry of the world's entities. Entities are created from a kind, with an
 * optional string id and template arguments. They are found or deleted by numeric unique id,
 * string id, kind or the entity itself, and components of a type can be fetched the same ways. It
 * also gives access to the player entity and to entity systems by type.
 */
using System.Collections.Generic;
using Artemis;
using Artemis.Interface;
using Artemis.System;

namespace Fenratro.Features
{
    /// <summary>
    /// The registry of the world's entities by unique id, string id and kind (EntityManager).
    /// </summary>
    public interface IEntityManager
    {
        Entity CreateEntity(EntityType type);

        Entity CreateEntity(EntityType type, string id, params object[] templateArgs);

        Entity CreateEntity(EntityType type, params object[] templateArgs);

        Entity CreatePlayerEntity();

        /// <summary>
        /// The two lookups differ only in the key: string id here, numeric unique id in the next
        /// one.
        /// </summary>
        T GetComponent<T>(string id) where T : class, IComponent;

        T GetComponent<T>(long uniqueId) where T : class, IComponent;

        IEnumerable<T> GetComponents<T>(EntityType type) where T : class, IComponent;

        IEnumerable<T> GetComponents<T>() where T : class, IComponent;

        IEnumerable<Entity> GetAllEntities();

        IEnumerable<Entity> GetEntities(EntityType type);

        Entity GetEntity(string id);

        Entity GetEntity(long uniqueId);

        Entity GetPlayerEntity();

        void DeleteAllEntities();

        void DeleteEntities(EntityType type);

        void DeleteEntity(long uniqueId);

        void DeleteEntity(string id);

        void DeleteEntity(Entity entity);

        IEnumerable<Entity> GetActiveEntities<T>() where T : EntitySystem;

        T GetSystem<T>() where T : EntitySystem;
    }
}
