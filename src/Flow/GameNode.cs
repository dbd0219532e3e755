/*
 * Defines flow-graph action nodes that run game-side effects when their GetValue is evaluated.
 * These effects include placing or hiding NPCs, event cubes and prefabs, resetting culled objects,
 * locking the camera, saving, refreshing achievements, starting battles and playing rumor talks.
 * Many actions return false when the application is not playing, then do their work and return the
 * base ActionNode result. Shared state comes from graph variables (a Transform anchor, an Entity
 * and an NPC component dictionary) and from global Game services such as the entity manager,
 * blackboard and play data. When the anchor is set, positions in the create actions' fields are
 * used as offsets relative to it.
 */
using Artemis;
using BehaviourMachine;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Data.Converter;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.UI;
using Fenratro.Utility;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Fenratro.Flow
{
    /// <summary>
    /// Base for game actions. ToString falls back to the concrete type name, and GetEntity resolves
    /// an id through the GetEntityByNode extension on this node.
    /// </summary>
    public abstract class GameAction : ActionNode
    {
        public override string ToString()
        {
            return GetType().Name;
        }

        protected Artemis.Entity GetEntity(string npcId)
        {
            return this.GetEntityByNode(npcId);
        }
    }

    [Description("行程/分歧")]
    public class BranchAction : GameAction
    {
        /// <summary>
        /// Evaluated to choose between the two targets; ToString shows only this condition.
        /// </summary>
        [Argument("條件")]
        public OutputNode<bool> conditionNode;

        /// <summary>
        /// Defaults to -1 until an index is assigned. Only the indexes are serialized, because the
        /// resolved trueNode and falseNode references are JsonIgnore.
        /// </summary>
        [Argument("成立")]
        public int trueNodeIndex = -1;

        [Argument("失敗")]
        public int falseNodeIndex = -1;

        [JsonIgnore]
        public ActionNode trueNode;

        [JsonIgnore]
        public ActionNode falseNode;

        public override string ToString()
        {
            return $"{conditionNode}";
        }
    }

    /// <summary>
    /// Shared base for create/remove actions. GetValue dispatches on state to the Create or Remove
    /// override, and subclasses read id and position and can use GetMoviePoint as a local frame.
    /// </summary>
    public abstract class CreateRemoveAction : GameAction
    {
        [InputField("Create = 創造, Remove = 移除", true, null)]
        public ObjectState state;

        [InputField("物件編號", true, null)]
        public string id;

        [InputField("位置", true, null)]
        public Vector3 position;

        [JsonIgnore]
        protected GameObject gameObject;

        [JsonIgnore]
        protected Artemis.Entity entity;

        /// <summary>
        /// Returns the graph's "Transform" variable, or null when there is no graph. Callers use it
        /// as the origin and rotation for their offsets, and the cast assumes the variable holds a
        /// Transform.
        /// </summary>
        protected Transform GetMoviePoint()
        {
            Transform t = null;
            if (Graph != null)
            {
                t = (Transform)Graph.GetVariable("Transform");
            }
            return t;
        }

        /// <summary>
        /// Falls back to the graph's Entity variable when no entity is passed and stores the result
        /// in the entity field before deleting it. If neither is available, it logs and does
        /// nothing.
        /// </summary>
        protected void RemoveEntity(Artemis.Entity sysEntity)
        {
            entity = sysEntity ?? Graph?.GetVariable<Artemis.Entity>();
            if (entity == null)
            {
                Logger.LogError("找不到 " + id + " 的 Enity !!");
                return;
            }
            Game.EntityManager.DeleteEntity(entity);
        }

        /// <summary>
        /// When the application is not playing, returns false without touching the scene or calling
        /// the base.
        /// </summary>
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // State values other than Create and Remove do nothing but still return the base
            // result.
            switch (state)
            {
                case ObjectState.Create:
                    Create();
                    break;
                case ObjectState.Remove:
                    Remove();
                    break;
            }

            return base.GetValue();
        }

        protected virtual void Create()
        {
        }

        protected virtual void Remove()
        {
        }

        public enum ObjectState
        {
            Create = 0,
            Remove = 1,
        }
    }

    /// <summary>
    /// Moves an existing NPC entity into place and shows it (Create), or parks it at the origin and
    /// flags it removed (Remove). The entity itself is never constructed or deleted here.
    /// </summary>
    [Description("動作/全域設定/創造或移除NPC")]
    public class CreateRemoveNpcAction : CreateRemoveAction, INpcUsableNode
    {
        [InputField("角度", true, null)]
        public Vector3 eular;

        protected override void Create()
        {
            // Create needs the NPC entity to already exist under id; otherwise it logs and stops.
            Artemis.Entity entity = GetEntity(id);
            if (entity == null)
            {
                Logger.LogError("NpcItem沒有這個Id" + id);
                return;
            }

            Vector3 position = this.position;
            Vector3 eular = this.eular;
            // For example, with an anchor at (10,0,0) rotated 90° about Y and an offset of
            // (0,0,2), d becomes (2,0,0) and position becomes (12,0,0). The angles are rotated the
            // same way and then added to the anchor's local Euler angles.
            Transform t = GetMoviePoint();
            if (t != null)
            {
                Vector3 d = t.rotation * position;
                // This overwrites a local copy, so the field keeps the offset for later runs.
                position = t.position + d;

                Vector3 a = t.rotation * eular;
                eular = t.localEulerAngles + a;
            }

            // Assumes the entity has a PositionComponent. Forward comes from rotating
            // Vector3.forward by the computed Euler angles.
            var pos = entity.GetComponent<PositionComponent>();
            pos.Position = position;
            pos.Forward = Quaternion.Euler(eular) * Vector3.forward;

            // Prefers the component stored in the graph's NpcObjectComponent dictionary over the
            // one attached to the entity.
            NpcObjectComponent objectComponent = GetObject() ?? entity.GetComponent<NpcObjectComponent>();
            if (objectComponent != null)
            {
                // Clears the removed flag that Remove sets before behaviour is registered again.
                objectComponent.isRemove = false;
                objectComponent.RegisterBehavior();
                if (objectComponent.Object != null)
                {
                    GameObject gameObject = objectComponent.Object;

                    gameObject.transform.position = position;
                    gameObject.transform.forward = pos.Forward;

                    gameObject.SetOnTerrain(position);

                    // Keeps the move component's position and facing equal to the position
                    // component's values.
                    var movement = entity.GetComponent<NpcMoveComponent>();
                    if (movement != null)
                    {
                        movement.Position = pos.Position;
                        movement.Forward = pos.Forward;
                    }

                    // Hidden objects are activated only after they have been positioned and placed
                    // on the terrain.
                    if (!gameObject.activeSelf)
                    {
                        gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Looks up id in the graph's "NpcObjectComponent" variable, which maps ids to NPC/culling
        /// component pairs, and returns the NPC half. Returns null when there is no graph, no map
        /// or no entry.
        /// </summary>
        private NpcObjectComponent GetObject()
        {
            if (Graph != null)
            {
                Dictionary<string, (NpcObjectComponent, CullingComponent)> dic = Graph?.GetVariable<Dictionary<string, (NpcObjectComponent, CullingComponent)>>("NpcObjectComponent");
                if (dic != null && dic.TryGetValue(id, out (NpcObjectComponent, CullingComponent) ncs))
                {
                    return ncs.Item1;
                }
            }
            return null;
        }

        protected override void Remove()
        {
            // An empty id targets the graph's Entity variable instead of doing an id lookup.
            Artemis.Entity entity = id.IsNullOrEmpty() ? Graph.GetVariable<Artemis.Entity>() : GetEntity(id);
            if (entity == null)
            {
                Logger.LogError("NpcItem沒有這個Id" + id);
                return;
            }
            // This writes Vector3.zero into the position field itself, so a later Create from the
            // same node uses a zero offset.
            position = Vector3.zero;
            var pos = entity.GetComponent<PositionComponent>();

            if (pos != null)
            {
                pos.Position = position;

                var objectComponent = GetObject() ?? entity.GetComponent<NpcObjectComponent>();

                if (objectComponent != null)
                {
                    // Marks the component removed and unregisters its NPC id from Game.Time.
                    // Unlike Create, the object is not deactivated; it is only moved to the
                    // origin.
                    objectComponent.isRemove = true;
                    Game.Time.NpcUnregister(objectComponent.Npc?.Id);
                }
                if (objectComponent != null && objectComponent.Object != null)
                {
                    GameObject gameObject = objectComponent.Object;

                    gameObject.transform.position = position;
                    gameObject.transform.forward = pos.Forward;

                    var movement = entity.GetComponent<NpcMoveComponent>();
                    if (movement != null)
                    {
                        movement.Position = pos.Position;
                        movement.Forward = pos.Forward;
                    }
                }
            }
            else
            {
                Logger.LogError("pos == null " + id);
            }
        }

        /// <summary>
        /// Reports the NPC this node uses. A Remove node reports an empty string, so only Create
        /// nodes expose their id.
        /// </summary>
        public string GetNpcId()
        {
            if (state == ObjectState.Remove)
            {
                return string.Empty;
            }
            return id;
        }

        public override string ToString()
        {
            return state + " NPC編號 " + (id ?? "NULL");
        }
    }

    /// <summary>
    /// Places the event cube entity described by the EventCubeItem data for id. Create either moves
    /// an existing entity or creates one, and Remove moves it to the origin.
    /// </summary>
    [Description("動作/全域設定/創造或移除指定物件")]
    public class CreateRemoveObjectAction : CreateRemoveAction
    {
        [InputField("是否指定位置(不指定位置出現在玩家前方)", true, null)]
        public bool isSetPosition;

        [InputField("角度", true, null)]
        public Vector3 eular;

        protected override void Create()
        {
            // The item must exist in game data. Its own Position is only an initial value and is
            // always replaced below.
            EventCubeItem item = Game.Data.Get<EventCubeItem>(id);
            if (item == null)
            {
                Logger.LogError("EventCubeItem沒有這個Id" + id);
                return;
            }

            Vector3 position = this.position;
            Vector3 eular = this.eular;
            Transform t = GetMoviePoint();
            if (t != null)
            {
                Vector3 d = t.rotation * position;
                position = t.position + d;

                Vector3 a = t.rotation * eular;
                eular = t.localEulerAngles + a;
            }
            var pos = item.Position;
            // Without isSetPosition, the anchor-relative position is ignored. The cube goes 1.2
            // units in front of the player; for a player at the origin facing +Z that is
            // (0,0,1.2). It also takes the player's local Euler angles.
            if (isSetPosition)
            {
                pos = position;
            }
            else
            {
                GameObject p = Game.PlayerFSM.Player;
                pos = p.transform.position + p.transform.forward * 1.2f;
                eular = p.transform.localEulerAngles;
            }

            // Clears any blackboard entry keyed by the item id before the cube is placed.
            if (Game.Blackboard.EntryList().ContainsKey(item.Id))
            {
                Game.Blackboard.RemoveEntry(item.Id);
            }

            // if there is already has an EventCubeObject, change it's pos now
            PositionComponent oldEntityPos = Game.EntityManager.GetComponent<PositionComponent>(id);
            // An existing entity with this id is moved in place; otherwise a new EVENT_CUBE entity
            // is created from the item with the chosen position and angles.
            if (oldEntityPos != null)
            {
                oldEntityPos.Position = pos;
                oldEntityPos.Forward = eular;
            }
            else
            {
                Game.EntityManager.CreateEntity(EntityType.EVENT_CUBE, item, pos, eular);
            }
        }

        protected override void Remove()
        {
            // Remove does not delete the entity; it only sets its PositionComponent to
            // Vector3.zero. It logs when either the entity or its position component is missing.
            Artemis.Entity entity = Game.EntityManager.GetEntity(id);
            if (entity == null)
            {
                Logger.LogError("EventCubeItem沒有這個Id" + id);
                return;
            }

            var pos = entity.GetComponent<PositionComponent>();
            if (pos != null)
            {
                pos.Position = Vector3.zero;
            }
            else
            {
                Logger.LogError("pos == null " + id);
            }
        }

        public override string ToString()
        {
            return state + " EventBox編號 " + (id ?? "NULL");
        }
    }

    /// <summary>
    /// Instantiates the prefab loaded by id at an anchor-relative position and can destroy it after
    /// timeout seconds. Remove is not overridden, so the Remove state does nothing for this action.
    /// </summary>
    [Description("動作/全域設定/創造或移除 Prefab")]
    public class CreateRemovePrefabAction : CreateRemoveAction, IDisposable
    {
        /// <summary>
        /// Defaults to 10 seconds. A value of zero or less starts no timer, so the instance stays
        /// until Dispose runs.
        /// </summary>
        [InputField("存在時間 (不填會等到 Movie 結束後自己砍掉)", false, null)]
        public float timeout = 10f;

        [InputField("旋轉角度", false, null)]
        public Vector3 rotation;

        [JsonIgnore]
        private Timer timer;

        protected override void Create()
        {
            GameObject item = Game.Resource.Load<GameObject>(id);
            if (item == null)
            {
                Logger.LogError("找不到 Prefab，" + id);
                return;
            }
            Vector3 p = position;
            Vector3 r = rotation;
            Transform t = GetMoviePoint();
            if (t != null)
            {
                // Same anchor math as the other create actions: the offset and the rotation are
                // both rotated by the anchor before being added.
                p = t.position + t.rotation * position;
                r = t.localEulerAngles + t.rotation * rotation;
            }
            // Runs first so that a repeated Create cancels the previous timer and destroys the
            // previous instance before gameObject is replaced.
            Dispose();
            gameObject = item.Instantiate();
            gameObject.transform.position = p;
            gameObject.transform.forward = Quaternion.Euler(r) * Vector3.forward;

            if (timeout > 0)
            {
                timer = new Timer(timeout, DestroyObject);
                timer.Start();
            }
        }

        private void DestroyObject()
        {
            // Unity's overloaded null check is also true for destroyed objects, so an instance
            // already destroyed or never created is skipped.
            if (gameObject != null)
            {
                gameObject.Destroy();
            }
        }

        /// <summary>
        /// Can run more than once, because the timer is nulled after stopping and the destroy step
        /// checks gameObject first.
        /// </summary>
        public void Dispose()
        {
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            DestroyObject();
        }
    }

    [Description("動作/全域設定/整理NPC")]
    public class ResetNPCAction : GameAction
    {
        /// <summary>
        /// Calls ObjectReset on the NPC component of each culling entry at the NpcVisible level.
        /// Entries without an owner or an NPC component are skipped.
        /// </summary>
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            IEnumerable<CullingComponent> visible = Game.Culler.Query(CullingLevel.NpcVisible);
            foreach (CullingComponent component in visible.Where(t =>
                t.Owner != null && t.Owner.GetComponent<NpcObjectComponent>() != null))
            {
                component.Owner.GetComponent<NpcObjectComponent>()?.ObjectReset();
            }

            return base.GetValue();
        }
    }

    [Description("動作/全域設定/整理EventCube物件")]
    public class ResetEventBoxAction : GameAction
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // Queries the NpcPool culling level rather than NpcVisible, and resets the event cube
            // objects found there.
            IEnumerable<CullingComponent> visible = Game.Culler.Query(CullingLevel.NpcPool);
            foreach (CullingComponent component in visible.Where(t =>
                t.Owner != null && t.Owner.GetComponent<EventCubeObjectComponent>() != null))
            {
                component.Owner.GetComponent<EventCubeObjectComponent>()?.ObjectReset();
            }

            return base.GetValue();
        }
    }

    [Description("動作/全域設定/整理NPC 和 EventCube")]
    public class ResetCullingAction : GameAction
    {
        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // Runs the event cube reset before the NPC reset, using fresh instances whose results
            // are discarded.
            new ResetEventBoxAction().GetValue();
            new ResetNPCAction().GetValue();
            return base.GetValue();
        }
    }

    [Description("動作/全域設定/整理指定NPC作息")]
    public class UpdateNPCBehaviorAction : GameAction
    {
        [InputField("NPC ID (複數用,隔開)", false, null)]
        public string npcId;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }
            // An empty id list returns false without calling the base.
            if (npcId.IsNullOrEmpty())
            {
                return false;
            }

            // The list is split on commas without trimming, so "a, b" looks up " b". Ids without
            // an NpcObjectComponent are logged and skipped, and found components are assumed to
            // have an Npc.
            string[] npcIds = npcId.Split(',');
            foreach (string id in npcIds)
            {
                NpcObjectComponent npcObj = Game.EntityManager.GetComponent<NpcObjectComponent>(id);
                if (npcObj == null)
                {
                    Logger.Log(id + "找不到NPCObjectComponent");
                    continue;
                }
                Logger.Log("Reset " + id + " " + npcObj.Npc.Name + " behaviour");
                npcObj.UpdateBehavior();
            }
            return base.GetValue();
        }
    }

    [Description("動作/全域設定/物理運算")]
    public class PhysicalAction : GameAction
    {
        [InputField("物件Id", false, null)]
        public string id;

        [JsonIgnore]
        protected Artemis.Entity entity;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            // The id lookup falls back to the graph's Entity variable. The local variable here
            // shadows the entity field.
            Artemis.Entity entity = Game.EntityManager.GetEntity(id);
            entity = entity ?? Graph?.GetVariable<Artemis.Entity>();
            if (entity == null)
            {
                Logger.LogError("找不到 " + id + " 的 Enity !!");
            }
            else
            {
                // Assumes the entity has an ObjectComponent with an Object. The Rigidbody is added
                // only if missing, and the one returned is destroyed after 10 seconds.
                ObjectComponent comp = entity.GetBaseComponent<ObjectComponent>();
                GameObject obj = comp.Object;
                var rigidbody = obj.AddComponentIfNotExist<Rigidbody>();

                new Timer(10f, () =>
                {
                    // Unity's null check is true for a destroyed object, in which case only a log
                    // is written.
                    if (obj != null)
                    {
                        UnityEngine.Object.Destroy(rigidbody);
                    }
                    else
                    {
                        Logger.Log("物件已經移除了");
                    }
                }).Start();
            }

            return base.GetValue();
        }
    }

    [Description("動作/全域設定/踩點式自動存檔(需設定讀檔後主角的起點)")]
    public class CollideToSaveGameAction : GameAction
    {
        [InputField("位置", true, null)]
        public Vector3 position;

        [InputField("角度", true, null)]
        public float eular;

        [JsonIgnore]
        private GameObject gameObject;

        /// <summary>
        /// Autosaves only when Game.UI.Open&lt;UINotice&gt;() returns true. The position, angle and
        /// gameObject fields are not read here.
        /// </summary>
        public override bool GetValue()
        {
            if (Game.UI.Open<UINotice>())
            {
                Game.AutoSave(SaveType.Auto, false, true); // Autosave
            }

            return base.GetValue();
        }
    }

    [Description("動作/全域設定/回到遊戲狀態後自動存檔")]
    public class SaveGameAfterOtherStateAction : GameAction
    {
        public override bool GetValue()
        {
            // Only sets a pending flag in play data, and returns true directly instead of the base
            // result.
            Game.PlayData.IsPendingSaveGame = true;

            return true;
        }
    }

    [Description("動作/全域設定/設定卡點脫逃")]
    public class LockStuckEscapeAction : GameAction
    {
        [InputField("啟用 (打勾才會顯示)", false, null)]
        public bool enable = true;

        public override bool GetValue()
        {
            string id = GameConfig.EscapeFlag;
            // The mapping is inverted: enable set to true writes 0, and false writes 1.
            int value = enable ? 0 : 1;
            Game.Blackboard.SetEntry(id, value);

            return base.GetValue();
        }
    }

    [Description("動作/全域設定/重新整理成就開始條件")]
    public class StartAchievementAction : GameAction
    {
        public override bool GetValue()
        {
            // Only achievements with a StartCondition are considered; when there are none, the
            // action returns false.
            List<AchievementItem> achievements = Game.Data.Get<AchievementItem>().Values.Where(ach => ach.StartCondition != null).ToList();
            if (achievements == null || achievements.Count <= 0)
            {
                return false;
            }

            Dictionary<string, List<string>> disableAchs = Game.PlayData.DisabledAchievementFlags;
            foreach (AchievementItem achievement in achievements)
            {
                // For each achievement whose start condition holds, every disabled-flag entry for
                // one of its Condition keys that lists this achievement's id is removed as a
                // whole. For example, a flag disabled for both A and B is freed for both when A
                // starts. The start hint is sent even when nothing is removed.
                if (achievement.StartCondition.GetValue<bool>())
                {
                    foreach (string f in achievement.Condition.Keys)
                    {
                        if (disableAchs.ContainsKey(f))
                        {
                            var existList = disableAchs[f].Exists(id => id.Equals(achievement.Id));
                            if (existList)
                            {
                                Game.PlayData.DisabledAchievementFlags.Remove(f);
                                Logger.Log("成功解除被鎖定計數的旗標" + f);
                            }
                        }
                    }

                    Game.Event.Send(new HintEventArgs { Type = HintType.AchievementStart, StringName = achievement.Name });
                }
            }

            return base.GetValue();
        }
    }

    [Description("動作/攝影機/鎖定NPC")]
    public class CameraLook : GameAction, INpcUsableNode
    {
        [InputField("NPCID", false, null)]
        public string npcId;

        /// <summary>
        /// npcId must be non-null, since Equals is called on it. A match with the player tag
        /// (ignoring case) targets the player; otherwise the target is the object of the entity
        /// returned by GetEntity.
        /// </summary>
        public override bool GetValue()
        {
            GameObject target = null;

            if (npcId.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                target = Game.PlayerFSM.Player;
            }
            else
            {
                Artemis.Entity entity = GetEntity(npcId);
                if (entity != null)
                {
                    target = entity.GetBaseComponent<ObjectComponent>()?.Object;
                }
            }

            if (target != null)
            {
                // Each call adds another CameraLookAt component, and ReturnCamera removes only the
                // one GetComponent finds.
                Game.CameraController.gameObject.AddComponent<CameraLookAt>().target = target;
            }
            else
            {
                Logger.LogError("找不到要鎖定的目標");
            }

            return base.GetValue();
        }

        public string GetNpcId()
        {
            return npcId;
        }
    }

    [Description("動作/攝影機/解除鎖定NPC")]
    public class ReturnCamera : GameAction
    {
        public override bool GetValue()
        {
            // Logs an error when the camera has no CameraLookAt and still returns the base result.
            CameraLookAt lookAt = Game.CameraController.gameObject.GetComponent<CameraLookAt>();

            if (lookAt != null)
            {
                lookAt.DestroyThisComponent();
            }
            else
            {
                Logger.LogError("攝影機沒有鎖定任何目標");
            }
            return base.GetValue();
        }
    }

    [Description("動作/特殊事件/進入戰鬥")]
    public class BattleAction : GameAction
    {
        [InputField("戰鬥編號", false, null)]
        public string battleConfigId;

        /// <summary>
        /// Not serialized; it is copied into the config on every run, so it must be set in code
        /// before GetValue.
        /// </summary>
        [JsonIgnore]
        public bool isAmbush = false;

        [JsonIgnore]
        public BattleConfig config;

        public override bool GetValue()
        {
            if (!Application.isPlaying)
            {
                return false;
            }

            OnBattle();
            return base.GetValue();
        }

        /// <summary>
        /// The config is loaded from a JSON path built from GameConfig.BattleConfigPathFormat and
        /// the id only while config is null, so later runs of this node reuse the first load. The
        /// BATTLE event is sent in every case, including an empty id or a missing Battle component
        /// or config.
        /// </summary>
        private void OnBattle()
        {
            Logger.Log("進入戰鬥 " + battleConfigId + " !!");
            // from json
            if (!battleConfigId.IsNullOrEmpty())
            {
                string path = string.Format(GameConfig.BattleConfigPathFormat, battleConfigId);
                if (config == null)
                {
                    config = Game.Resource.LoadJsonObject<BattleConfig>(path, new BattleConfigSerializerSettings());
                }

                var battle = Game.FSM.GetComponent<Fenratro.FSM.Main.Battle>();
                if (battle && config != null)
                {
                    // this has to set on every battle fsm action
                    config.IsAmbush = isAmbush;
                    config.Id = battleConfigId;
                    battle.Config = config;
                }
            }

            Game.FSM.SendEvent("BATTLE");
        }

        public override string ToString()
        {
            return "進入戰鬥 " + battleConfigId + " !!";
        }
    }

    [Description("動作/特殊事件/傳聞事件")]
    public class RumorAction : GameAction
    {
        [InputField("NpcId (不填表示Player)", false, null)]
        public string entityId;

        [InputField("群組編號 (複選請用,隔開)", false, null)]
        public string GroupId;

        /// <summary>
        /// Collects rumors from the requested groups that pass their condition and are not
        /// already-used one-shot rumors, and returns false if none remain. Otherwise it picks one
        /// by weight and sends its talk with the chosen speaker.
        /// </summary>
        public override bool GetValue()
        {
            var rumors = new List<RumorItem>();

            foreach (KeyValuePair<string, RumorItem> kv in Game.Data.Get<RumorItem>())
            {
                RumorItem rumor = kv.Value;
                if (IsInGroup(kv.Value.GroupId))
                {
                    // Non-repeating rumors already recorded are skipped, and the chosen one is
                    // recorded below, so each such rumor is offered once.
                    if (rumor.IsRepeating == false && Game.PlayData.RumorDontRepearing.Contains(rumor.Id))
                    {
                        continue;
                    }

                    if (rumor.Condition == null || rumor.Condition.GetValue<bool>())
                    {
                        rumors.Add(kv.Value);
                    }
                }
            }
            if (rumors.Count == 0)
            {
                return false;
            }

            Artemis.Entity entity = null;
            string id = string.Empty;
            // An empty entityId or the player tag speaks as the player with speaker id "0". An NPC
            // uses its Npc id, and "99" is used when the entity has no NPC component.
            if (entityId.IsNullOrEmpty() || entityId.Equals(GameConfig.PlayerTag, StringComparison.OrdinalIgnoreCase))
            {
                entity = Game.EntityManager.GetPlayerEntity();
                id = "0";
            }
            else
            {
                entity = Game.EntityManager.GetEntity(entityId);

                var nc = entity?.GetComponent<NpcObjectComponent>();
                if (nc != null)
                {
                    id = nc.Npc?.Id;
                }
                else // 以防萬一NPC沒編號才塞個99
                {
                    id = "99";
                }
            }

            NpcTalkItem item = null;
            RumorItem rumorItem = GetRandomItemByWeight(rumors);
            if (rumorItem.IsRepeating == false)
            {
                Game.PlayData.RumorDontRepearing.Add(rumorItem.Id);
            }
            item = rumorItem.TalkItem;

            string name = "Rumor";
            // Empty speaker ids and the "Rumor" placeholder are changed to the chosen speaker.
            // This writes into the shared talk data, so the talk's end puts the ids back.
            var speakers = item.GetAllTalkItem().Select(sentence => (sentence, sentence.TalkID)).ToList();
            foreach (var (sentence, _) in speakers)
            {
                if (sentence.TalkID.IsNullOrEmpty())
                {
                    sentence.TalkID = id;
                }
                else if (sentence.TalkID.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    sentence.TalkID = id;
                }
            }
            Game.Event.Send(new TalkEventArgs
            {
                TalkItem = item,
                CallBack = () => speakers.ForEach(s => s.sentence.TalkID = s.TalkID),
                TargetEntity = entity,
                FaceTo = false
            }, true);

            return base.GetValue();
        }

        /// <summary>
        /// An empty GroupId matches every rumor. Otherwise the item matches if any comma-separated
        /// group equals one of its groups; for example, "A,B" matches an item in ["B"]. itemGroup
        /// must be non-null.
        /// </summary>
        private bool IsInGroup(List<string> itemGroup)
        {
            if (GroupId.IsNullOrEmpty())
            {
                return true;
            }

            var groups = GroupId?.Split(',');

            bool find = false;
            if (groups.Length != 0)
            {
                foreach (string g in groups)
                {
                    if (itemGroup.Exists(ID => ID == g))
                    {
                        find = true;
                        break;
                    }
                }
            }
            return find;
        }

        /// <summary>
        /// Builds a list with each rumor repeated Weight times and draws one entry from it. Under a
        /// uniform draw, weights 1 and 3 give chances of 1 in 4 and 3 in 4. A single candidate is
        /// returned directly, whatever its weight.
        /// </summary>
        private RumorItem GetRandomItemByWeight(List<RumorItem> list)
        {
            RumorItem item = null;

            if (list.Count == 1)
            {
                item = list[0];
            }
            else
            {
                var pick = new List<RumorItem>();

                foreach (RumorItem w in list)
                {
                    for (int i = w.Weight; i > 0; i--)
                    {
                        pick.Add(w);
                    }
                }

                item = pick.Random();
            }

            return item;
        }
    }

    [Description("動作/特殊事件/進入結局")]
    public class GameEndingAction : GameAction
    {
        /// <summary>
        /// Holds only an ending id; this class does not override GetValue.
        /// </summary>
        [InputField("結局編號", false, null)]
        public string endingId;
    }

    /// <summary>
    /// Base for actions that target one NPC by npcId. GetItem returns that entity's
    /// NpcObjectComponent, or null when the entity is not found.
    /// </summary>
    public abstract class SetNpcDefaultAction : GameAction
    {
        [InputField("NPCID", false, null)]
        public string npcId;

        protected NpcObjectComponent GetItem()
        {
            return GetEntity(npcId)?.GetComponent<NpcObjectComponent>();
        }
    }
}
