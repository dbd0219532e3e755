/*
 * Keeps a registry of the entities created in an Artemis EntityWorld, indexed three ways: by
 * unique id, by EntityType group and by an optional string id. The CreateEntity overloads reject
 * duplicate string ids and require the player to use the configured player tag. They then pick a
 * template from the first recognized argument type and call AddEntity, which creates and registers
 * the entity. Deletion removes the entity from all three indexes before removing it from the
 * world, so lookups stay consistent, while DeleteAllEntities clears the indexes and the whole
 * world at once.
 */
namespace Fenratro.Features
{
	using System;
	using System.Collections.Generic;
	using Artemis;
	using Artemis.Interface;
	using Fenratro.Utility;
	using System.Linq;
	using Artemis.System;
	using Fenratro.Data;
	using Fenratro.Battle;

    /// <summary>
    /// Bundles an entity with what is needed to unregister it: its unique id, its group type and
    /// the string id it was indexed under, if any.
    /// </summary>
    class EntityPack
    {
        public long uniqueId;
        public string id;
        public EntityType type;
        public Entity entity;

        public EntityPack(long uniqueId , Entity entity , EntityType type , string id)
        {
            this.uniqueId = uniqueId;
            this.entity = entity;
            this.type = type;
            this.id = id;
        }
    }
	
    public class EntityManager : IEntityManager
    {
        private EntityWorld _world;

        /// <summary>
        /// String id reserved for the player entity; creation checks and GetPlayerEntity both look
        /// the player up by this key.
        /// </summary>
        String playerTag = GameConfig.PlayerTag;

        /// <summary> 所有Entity </summary>
        private Dictionary<long , EntityPack> allEntities = new Dictionary<long , EntityPack>();

        /// <summary> 依Entity類型分類 </summary>
        private Dictionary<EntityType , HashSet<long>> groups = new Dictionary<EntityType , HashSet<long>>();
        
        /// <summary> 方便用id取得Entity </summary>
        private Dictionary<string, long> entityUniqueIdById = new Dictionary<string , long>();

        /// <summary>
        /// Pre-creates an empty set for every EntityType value, so groups[type] can be indexed
        /// without a key check anywhere else in the class.
        /// </summary>
        public EntityManager(EntityWorld world)
        {
            _world = world;

            Array entityTypes = Enum.GetValues(typeof(EntityType));
            foreach(EntityType entityType in entityTypes) {
                groups.Add(entityType , new HashSet<long>());
            }
        }

        #region 新增實體
        /// <summary>
        /// Creates a plain entity when no template name is given and otherwise builds it from the
        /// named template with templateArgs, then registers it. A PLAYER entity is always indexed
        /// under the player tag, whatever id was passed. Adding a string id that is already in
        /// entityUniqueIdById throws, which is why the public overloads check for duplicates first.
        /// </summary>
        Entity AddEntity(EntityType type , string id = null , string template = null , object[] templateArgs = null)
        {
            Entity entity;
            if(string.IsNullOrEmpty(template)) {
                entity = _world.CreateEntity();
            }
            else {
                entity = _world.CreateEntityFromTemplate(template , templateArgs);
            }

            if(type == EntityType.PLAYER) {
                id = playerTag;
            }
            var entityPack = new EntityPack(entity.UniqueId , entity , type , id);

            allEntities.Add(entity.UniqueId , entityPack);
            groups[type].Add(entity.UniqueId);

            if(!string.IsNullOrEmpty(id)) {
                entityUniqueIdById.Add(id , entity.UniqueId);
            }
            else if(type == EntityType.PLAYER) {
                entityUniqueIdById.Add(playerTag , entity.UniqueId);
            }
            return entity;
        }

        #endregion 新增實體

        #region 刪除實體
        /// <summary>
        /// Unknown unique ids are logged and ignored. For a known id, the pack is removed from the
        /// unique-id index, its string-id mapping and its type group, and only then is the entity
        /// removed from the world's own entity manager.
        /// </summary>
        public void DeleteEntity(long uniqueId)
        {
            EntityPack pack = null;
            if(allEntities.ContainsKey(uniqueId)) {
                pack = allEntities[uniqueId];
            }
            if(pack == null) {
                Logger.LogError("entity uniqueId: " + uniqueId + " , 不在控制之中");
                return;
            }

            Entity entity = pack.entity;

            //清除控制資料
            allEntities.Remove(uniqueId);
            var id = pack.id;
            if(!string.IsNullOrEmpty(id) && (entityUniqueIdById.ContainsKey(id))) {
                entityUniqueIdById.Remove(id);
            }

            //從群組中移除
            EntityType type = pack.type;
            if(groups[type].Contains(uniqueId)) {
                groups[type].Remove(uniqueId);
            }
            _world.EntityManager.Remove(entity);
        }

        #endregion 刪除實體

        #region 建立Entity
        /// <summary>
        /// Creates an entity with no template and no string id. A second PLAYER is refused with
        /// null while one is registered under the player tag. Non-player entities made here can be
        /// found only by unique id or through their group.
        /// </summary>
        public Entity CreateEntity(EntityType type)
        {
            if(type == EntityType.PLAYER && entityUniqueIdById.ContainsKey(playerTag)) {
                Logger.LogError("重複建立Player");
                return null;
            }

            return AddEntity(type);
        }

        /// <summary>
        /// A duplicate string id returns null, except for TERRAIN and NAVMESH, which return the
        /// entity already registered, so creating those twice is harmless. A PLAYER must be given
        /// the player tag as its id, and an NPC created with that id is registered as the PLAYER
        /// instead.
        /// </summary>
        public Entity CreateEntity(EntityType type , string id , params object[] templateArgs)
        {
            if(!string.IsNullOrEmpty(id) && (entityUniqueIdById.ContainsKey(id))) {
                Logger.LogError($"重複建立Entity id = {id} UniqueId = {entityUniqueIdById[id]}");
                if(type == EntityType.TERRAIN || type == EntityType.NAVMESH) {
                    return allEntities[entityUniqueIdById[id]].entity;
                }
                return null;
            }

            // Player的id必須是GameConfig.PlayerTag
            if(type == EntityType.PLAYER) {
                if(id != playerTag) {
                    Logger.LogError("類型 " + type.ToString("g") + " 的 Entity 的 ID 必須是 : " + playerTag + " 。");
                    return null;
                }
            }
            else {
                if(type == EntityType.NPC && id == playerTag) {
                    type = EntityType.PLAYER;
                }
            }
            // An empty template name makes AddEntity create a plain entity instead of using a
            // template.
            var template = GetTemplate(templateArgs);
            return AddEntity(type , id , template , templateArgs);
        }

        /// <summary>
        /// Scans the arguments in order and maps the first one of a known data type to its template
        /// name. For example, args (someString, an NpcItem) yields NpcTemplate. Returns an empty
        /// string when nothing matches or the array is empty.
        /// </summary>
        static string GetTemplate(object[] templateArgs)
        {
            string template = string.Empty;
            if(templateArgs.Length > 0) {
                foreach(object arg in templateArgs) {
                    if(arg is NpcItem) {
                        template = "NpcTemplate";
                        break;
                    }
                    else if(arg is EventCubeItem) {
                        template = "EventCubeTemplate";
                        break;
                    }
                    else if(arg is SceneItem) {
                        template = "TerrainTemplate";
                        break;
                    }
                    else if(arg is SceneDetailThing) {
                        template = "DetailThingTemplate";
                        break;
                    }
                    else if(arg is BattleCreateInfo) {
                        template = "BattleTemplate";
                        break;
                    }
                    else if(arg is NavMeshCreateEventArgs) {
                        template = "NavMeshTemplate";
                        break;
                    }
                }
            }
            return template;
        }

        /// <summary> type & args[0] must return a string ID. </summary>
        public Entity CreateEntity(EntityType type , params object[] templateArgs)
        {
            // Takes the string id from the first argument that implements IItem. When there is
            // none, the id stays empty, and the entity gets no string-id entry.
            string id = string.Empty;

            // 取出 object 中的 ID
            if(templateArgs.Length > 0) {
                foreach(object arg in templateArgs) {
                    if(arg is IItem) {
                        id = (arg as IItem).Id;
                        break;
                    }
                }
            }

            return CreateEntity(type , id , templateArgs);
        }
        
        /// <summary>
        /// The player goes through the template-less overload, and AddEntity then indexes it under
        /// the player tag.
        /// </summary>
        public Entity CreatePlayerEntity()
        {
            return CreateEntity(EntityType.PLAYER);
        }
        #endregion 建立Entity

        #region 取得元件

        /// <summary>
        /// Returns null both when the id is unknown and when the entity has no T component.
        /// </summary>
        public T GetComponent<T>(string id) where T : class, IComponent
        {
            Entity entity = GetEntity(id);
            if(entity != null) {
                T comp = entity.GetComponent<T>();
                if(comp != null) {
                    return comp;
                }
            }
            return null;
        }

        public T GetComponent<T>(long uniqueId) where T : class, IComponent
        {
            Entity entity = GetEntity(uniqueId);
            if(entity != null) {
                T comp = entity.GetComponent<T>();
                if(comp != null) {
                    return comp;
                }
            }
            return null;
        }

        /// <summary>
        /// Collects T from every entity in the group and skips entities without it. The result is a
        /// new list, so callers may delete entities while iterating over it.
        /// </summary>
        public IEnumerable<T> GetComponents<T>(EntityType type) where T : class, IComponent
        {
            IEnumerable<Entity> entityies = GetEntities(type);
            List<T> ts = new List<T>();
            if(entityies != null) {
                foreach(var entity in entityies) {
                    T comp = entity.GetComponent<T>();
                    if(comp != null) {
                        ts.Add(comp);
                    }
                }
            }
            return ts;
        }

        public IEnumerable<T> GetComponents<T>() where T : class, IComponent
        {
            IEnumerable<Entity> entityies = GetAllEntities();
            List<T> ts = new List<T>();
            if(entityies != null) {
                foreach(var entity in entityies) {
                    T comp = entity.GetComponent<T>();
                    if(comp != null) {
                        ts.Add(comp);
                    }
                }
            }
            return ts;
        }

        #endregion 取得元件

        #region 取得Entity
        
        /// <summary>
        /// Returns a lazy projection over the live dictionary, so deleting entities while
        /// enumerating it invalidates the enumeration, unlike GetComponents, which copies into a
        /// list.
        /// </summary>
        public IEnumerable<Entity> GetAllEntities()
        {
            return allEntities.Values
            .Select(pack => {
                return pack.entity;
            });
        }

        /// <summary>  透過type取得列表，用來作批次計算  </summary>
        public IEnumerable<Entity> GetEntities(EntityType type)
        {
            // Also lazy: each entity is looked up from allEntities only as the group set is
            // enumerated.
            return groups[type].Select(uniqueId => {
                return allEntities[uniqueId].entity;
            });
        }

        /// <summary> 透過id取得實體 </summary>
        public Entity GetEntity(string id)
        {
            if(!string.IsNullOrEmpty(id) && entityUniqueIdById.ContainsKey(id)) {
                long uniqueId = entityUniqueIdById[id];
                return allEntities[uniqueId].entity;
            }
            return null;
        }

        public Entity GetEntity(long uniqueId)
        {
            if(allEntities.ContainsKey(uniqueId)) {
                return allEntities[uniqueId].entity;
            }
            return null;
        }

        public Entity GetPlayerEntity()
        {
            return GetEntity(playerTag);
        }

        #endregion 取得Entity

        #region 刪除Entity

        /// <summary>
        /// Clears the indexes directly and then the whole world, without calling DeleteEntity for
        /// each entity. The per-type sets are emptied but kept, so groups[type] stays valid
        /// afterwards.
        /// </summary>
        public void DeleteAllEntities()
        {
            entityUniqueIdById.Clear();
            allEntities.Clear();
            foreach(HashSet<long> set in groups.Values) {
                set.Clear();
            }
            _world.Clear();
        }

        public void DeleteEntities(EntityType type)
        {
            // 因為DeleteEntity(long uniqueId)會把uniqueId從groups中拿掉，
            // 所以必須用List跑重新遍歷
            List<long> uniqueIds = new List<long>(groups[type]);
            foreach(long uniqueId in uniqueIds) {
                DeleteEntity(uniqueId);
            }
        }

        /// <summary> 需要entity擁有id </summary>
        public void DeleteEntity(string id)
        {
            // A null, empty or unregistered id does nothing, without the error log that
            // DeleteEntity(long) writes for an unknown unique id.
            if(string.IsNullOrEmpty(id)) {
                return;
            }

            if(entityUniqueIdById.ContainsKey(id)) {
                long uniqueId = entityUniqueIdById[id];

                DeleteEntity(uniqueId);
            }
        }

        /// <summary> 需要entity擁有id </summary>
        public void DeleteEntity(Entity entity)
        {
            // Any non-null entity is passed to the unique-id overload, so an entity this manager
            // never registered is logged as uncontrolled and left in the world.
            if(entity == null) {
                return;
            }
            long uniqueId = entity.UniqueId;
            DeleteEntity(uniqueId);
        }

        #endregion 刪除Entity

        #region 系統

        /// <summary>
        /// Reads ActiveEntities from the world's system of type T, without going through this
        /// manager's indexes.
        /// </summary>
        public IEnumerable<Entity> GetActiveEntities<T>() where T : EntitySystem
        {
            return _world.SystemManager.GetSystem<T>().ActiveEntities;
        }

        public T GetSystem<T>() where T : EntitySystem
        {
            return _world.SystemManager.GetSystem<T>();
        }
        #endregion 系統
    }
}
