/*
 * Manages one NPC entity's scene presence and daily routine. The assigned NpcItem supplies
 * behaviour nodes, which RegisterBehavior registers with the game clock. When a node fires,
 * TimeEvnet applies it through SetData, or defers the switch while the camera can see the old or
 * new spot. OnCullingLevelIncrease decides, as the player approaches, whether to show, create or
 * destroy the scene object. Loading runs CreateObject (directly or through the world preloader),
 * then OnLoadSucceed, then Applied, which may wait on an avatar queue callback. ObjectDestroy
 * undoes that setup. The isRemove, objLoading, loader and timeDelayEvnet fields carry state
 * between these paths.
 */
using Artemis;
using Artemis.Attributes;
using BehaviourMachine;
using Fenratro.Animation;
using Fenratro.Data;
using Fenratro.Flow;
using Fenratro.FSM.Main;
using Fenratro.FSM.NPC;
using Fenratro.UI;
using Fenratro.Utility;
using Fenratro.Utility.Pool;
using Fenratro.Features.Wearing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UniRx.Async;
using Logger = Fenratro.Logger;

namespace Fenratro.Features
{
    [ArtemisComponentPool(InitialSize = 5000, ResizeSize = 100, IsResizable = true)]
    public partial class NpcObjectComponent : ObjectComponent
    {
        /// <summary>
        /// Assigned in Applied once the state machine prefab exists, and cleared on destroy and
        /// disable; callers null-check it because it exists only while a scene object is loaded.
        /// </summary>
        public NPCStateMachine FSM { get; set; }

        private NpcItem npc;

        public NpcItem Npc
        {
            get { return npc; }
            // The old item must be unsubscribed before the field changes, or a swapped-out NpcItem
            // would keep rebuilding this component's click actions.
            set
            {
                if (npc != null)
                {
                    // Remove Event register to last Npc
                    npc.PropertyChanged -= NpcPropertyChangeDelegate;
                }
                npc = value;
                if (npc != null)
                {
                    // Seeds each default flag with 0 only when it is missing, so values already
                    // stored on the NpcItem survive reassignment.
                    for (int i = 0; i < defaultFlags.Length; i++)
                    {
                        if (!npc.Flag.ContainsKey(defaultFlags[i]))
                        {
                            npc.Flag.Add(defaultFlags[i], 0);
                        }
                    }
                    // Register Event to new Npc
                    npc.PropertyChanged += NpcPropertyChangeDelegate;
                }
            }
        }

        public BehaviourItem CurrentBehavior { get; private set; }

        /// <summary>
        /// True means the behaviour nodes are not registered with the clock. GetRecentBehaviour,
        /// UpdateBehavior and TimeEvnet do nothing while it is true, and only RegisterBehavior sets
        /// it false.
        /// </summary>
        public bool isRemove = true;

        /// <summary>
        /// Set by PauseScheduler and by Applied outside the InGame state; ResumeScheduler does
        /// nothing unless it is true.
        /// </summary>
        private bool isPasue;

        /// <summary>
        /// Kept so ObjectDestroy can pull the avatar load out of AsyncTaskQueue if the NPC is
        /// culled before the load runs.
        /// </summary>
        private AvatarQueueItem loadingItem;

        private bool isVisible;

        /// <summary>
        /// Pending behaviour switch that TimeEvnet deferred because the player could see it. It
        /// clears itself when run, is dropped by OnCullingLevelIncrease, and is also cleared 0.2 s
        /// after leaveEvent runs.
        /// </summary>
        private Action timeDelayEvnet;

        /// <summary>
        /// Built by TimeEvnet for the newest node; it nulls itself on invocation, so running it
        /// again through a stale deferred action does nothing.
        /// </summary>
        private Action leaveEvent;

        private NpcAnimationComponent animation;

        /// <summary>
        /// Id of the node last applied; TimeEvnet compares against it to skip re-applying the same
        /// node.
        /// </summary>
        private string behaviourID = string.Empty;

        private PropertyChangedEventHandler NpcPropertyChangeDelegate;

        public NpcObjectComponent()
        {
            // A single cached delegate instance is required so the Npc setter can later
            // unsubscribe exactly what it subscribed.
            NpcPropertyChangeDelegate = Npc_PropertyChanged;
        }

        /// <summary>
        /// The component is pooled (initial pool size 5000), so every per-instance field returns to
        /// its starting value here; assigning Npc = null also runs the setter's unsubscribe.
        /// </summary>
        public override void OnDisabled(Entity e)
        {
            base.OnDisabled(e);
            FSM = null;
            Npc = null;
            CurrentBehavior = null;
            isRemove = true;
            isPasue = false;
            loadingItem = default;
            isVisible = false;
            timeDelayEvnet = null;
            leaveEvent = null;
            animation = null;
        }

        private static string[] defaultFlags = { "f_Stolen", "f_TodayDontSteal", "f_Ambushed", "f_TodayDontAmbush" };

        /// <summary>
        /// Only a CurrentStatus change matters, because InitialTargetComponent strips all click
        /// actions from dead NPCs.
        /// </summary>
        private void Npc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case nameof(NpcItem.CurrentStatus):
                    {
                        InitialTargetComponent();
                        break;
                    }
            }
        }

        [Sample]

        public void InitialTargetComponent()
        {
            // Returns silently when the entity has no TargetComponent or action list, so NPCs
            // without click targets are allowed.
            TargetComponent target = Owner.GetComponent<TargetComponent>();
            if (target == null) return;
            if (target.ActionList == null) return;
            Dictionary<MouseClickType, ITargetAction> list = target.ActionList;
            // All four NPC click types are removed first, so repeated calls never hit
            // Dictionary.Add's duplicate-key exception and a dead or silent NPC ends with none of
            // them.
            list.Remove(MouseClickType.NpcTalk);
            list.Remove(MouseClickType.Catch);
            list.Remove(MouseClickType.Poaching);
            list.Remove(MouseClickType.Capture);
            if (Npc.CurrentStatus == NpcStatus.Dead) return;
            if (Npc.TalkItem == null) return;
            // A single-entry Area list of Area.獵物 gets Catch and Area.家畜 gets Poaching, both
            // handled by OnPrey. For example, [Area.家畜] yields Poaching only, while a two-entry
            // list or a null Area falls through to NpcTalk.
            if (Npc.Area != null && Npc.Area.Count == 1)
            {
                if (Npc.Area[0] == Area.獵物 || Npc.Area[0] == Area.家畜)
                {
                    MouseClickType type = Npc.Area[0] == Area.獵物 ? MouseClickType.Catch : MouseClickType.Poaching;
                    list.Add(type, new TargetAction(type, OnPrey));
                    return;
                }
            }
            // A fresh graph per call holds Owner as its Entity variable, so the TalkAction output
            // runs for this NPC.
            BaseFlowGraph action = new BaseFlowGraph();
            action.AddVariableIfNotFound<Entity>().SetValue(Owner);
            action.Output = new TalkAction();
            list.Add(MouseClickType.NpcTalk, new TargetAction(MouseClickType.NpcTalk, action.GetValue));
        }

        private object OnPrey()
        {
            // The TalkItem's graph is shared, so the Entity variable is bound only for this one
            // evaluation and removed afterwards.
            BaseFlowGraph action = Npc.TalkItem.Action;
            action.SetVariable("Entity", Owner);
            object value = action.GetValue();
            action.RemoveVariable("Entity");
            return value;
        }

        /// <summary>
        /// The pause is recorded even when there is nothing to pause. An entity with a scheduler id
        /// pauses its schedule; otherwise the FSM is sent INTERRUPT.
        /// </summary>
        public void PauseScheduler()
        {
            isPasue = true;
            SchedulerComponent schedule = Owner?.GetComponent<SchedulerComponent>();
            if (schedule != null && !schedule.SchedulerId.IsNullOrEmpty())
            {
                schedule?.Pause();
            }
            else
            {
                PauseMove();
            }
        }

        public void ResumeScheduler()
        {
            // Resuming happens only in the InGame state, after an earlier pause, and with an
            // active object. isPasue stays set when a guard fails, so a later call can still
            // resume.
            if (!(Game.FSM.enabledState is InGame)) return;
            if (!isPasue) return;
            if (Object == null || !Object.activeSelf) return;
            isPasue = false;
            SchedulerComponent schedule = Owner?.GetComponent<SchedulerComponent>();
            if (schedule != null && !schedule.SchedulerId.IsNullOrEmpty())
            {
                schedule?.Resume();
            }
            else
            {
                ResumeMove();
            }
        }

        public void PauseMove()
        {
            if (FSM != null) FSM.SendEvent("INTERRUPT");
        }

        public void ResumeMove()
        {
            if (FSM != null) FSM.SendEvent("MOVE");
        }

        [Sample]
        public BehaviourItem GetRecentBehaviour()
        {
            // Picks the node that applies now. Among nodes whose Condition is null or true, it
            // takes the latest Hour not after the current hour. If none qualify, it takes the
            // latest of the rest. Example: nodes at 6, 12 and 20; at hour 14 it picks 12, and at
            // hour 3 it picks 20.
            if (isRemove)
            {
                return null;
            }
            BehaviourItem node = null;
            if (Npc.BehaviourNodes == null) return node;
            // Only whole hours are compared, so nodes are matched at hour resolution.
            int time = Game.Time.CurrentTime.Hour;
            List<BehaviourItem> previous = new List<BehaviourItem>();
            List<BehaviourItem> noPrevious = new List<BehaviourItem>();
            foreach (var item in Npc.BehaviourNodes)
            {
                if (item.Condition == null || item.Condition.GetValue<bool>())
                {
                    if (item.Hour <= time)
                    {
                        previous.Add(item);
                    }
                    else
                    {
                        noPrevious.Add(item);
                    }
                }
            }
            if (previous.Count > 0)
            {
                // OrderByDescending is a stable sort, so among nodes with equal Hour the earliest
                // in BehaviourNodes wins.
                node = previous.OrderByDescending(x => x.Hour).FirstOrDefault();
            }
            else if (noPrevious.Count > 0)
            {
                node = noPrevious.OrderByDescending(y => y.Hour).FirstOrDefault();
            }
            previous = null;
            noPrevious = null;
            return node;
        }

        [Sample]
        public void UpdateBehavior()
        {
            if (isRemove)
                return;

            // Snaps the NPC straight to the applicable node with no visibility check, unlike
            // TimeEvnet.
            BehaviourItem node = GetRecentBehaviour();

            if (node != null)
            {
                PositionComponent positionComponent = Owner.GetComponent<PositionComponent>();
                // Rotation is a yaw in degrees about Y; for example, 90 turns Vector3.forward
                // (0,0,1) into (1,0,0).
                var forward = Quaternion.Euler(0, node.Rotation, 0) * Vector3.forward;
                SetData(node);
                positionComponent.Position = node.Position;
                positionComponent.Forward = forward;
                NpcMoveComponent moveComponent = Owner.GetComponent<NpcMoveComponent>();
                // The transform and move component are updated only while a scene object exists;
                // otherwise PositionComponent alone carries the spot until Applied reads it.
                if (Object != null && moveComponent != null)
                {
                    Object.transform.position = moveComponent.Position = node.Position;
                    Object.transform.forward = moveComponent.Forward = forward;
                }
            }
            else
            {
                // Even with no applicable node, the click actions are refreshed against the
                // current NpcItem state.
                InitialTargetComponent();
            }
        }

        [Sample]
        public void RegisterBehavior()
        {
            // Registration happens at most once per activation because isRemove is cleared at the
            // end.
            if (!isRemove)
                return;

            var behaviours = Npc?.BehaviourNodes;
            if (behaviours == null || behaviours.Count <= 0)
                return;

            foreach (BehaviourItem behaviorItem in behaviours)
            {
                if (behaviorItem.Condition != null)
                {
                    // Binds Owner into each condition graph up front, so both GetRecentBehaviour
                    // and the clock callback evaluate the condition for this NPC.
                    behaviorItem.Condition.AddVariableIfNotFound<Entity>().SetValue(Owner);
                }
                // The condition is checked again when the clock fires, not at registration. The
                // foreach variable is fresh per iteration, so each closure keeps its own node.
                Action action = () =>
                {
                    if (behaviorItem.Condition == null || behaviorItem.Condition.GetValue<bool>())
                    {
                        TimeEvnet(behaviorItem);
                    }
                };
                // Key is NpcId_NodeId, for example "n01_b2"; a result of -1 or less from
                // IsBehaviorTokenExist means no token is registered yet, so duplicates are
                // skipped.
                string key = Npc?.Id + "_" + behaviorItem.Id;
                if (Game.Time.IsBehaviorTokenExist(key, behaviorItem.Hour) <= -1)
                {
                    Game.Time.NpcRegister(key, behaviorItem.Hour, action);
                }
            }
            isRemove = false;
        }

        public override void ObjectReset()
        {
            // Returns null while isRemove is true, in which case only the base reset runs.
            BehaviourItem node = GetRecentBehaviour();
            if (node != null)
            {
                SetData(node);
                PositionComponent positionComponent = Owner.GetComponent<PositionComponent>();
                positionComponent.Position = node.Position;
                positionComponent.Forward = Quaternion.Euler(0, node.Rotation, 0) * Vector3.forward;
                if (Object != null)
                {
                    // Transform and move component are copied from PositionComponent after it is
                    // updated, keeping all three in agreement.
                    Object.transform.position = positionComponent.Position;
                    Object.transform.forward = positionComponent.Forward;
                    NpcMoveComponent moveComponent = Owner?.GetComponent<NpcMoveComponent>();
                    if (moveComponent != null)
                    {
                        moveComponent.Position = positionComponent.Position;
                        moveComponent.Forward = positionComponent.Forward;
                    }
                }
            }

            base.ObjectReset();
        }

        /// <summary>
        /// Clock callback for a node whose hour arrived. CurrentBehavior is updated even for a
        /// repeat, but a node whose id matches behaviourID stops before anything moves.
        /// </summary>
        public void TimeEvnet(BehaviourItem node)
        {
            if (isRemove)
                return;

            CurrentBehavior = node;
            if (behaviourID.Equals(node.Id))
            {
                return;
            }
            behaviourID = node.Id;
            // A newer node replaces any earlier deferral; leaveEvent is rebuilt below for this
            // node.
            timeDelayEvnet = null;

            leaveEvent = () =>
            {
                leaveEvent = null;
                // The deferral slot is cleared 0.2 s after the switch, so a deferred action queued
                // around the same moment is dropped.
                Game.Updater.DelayInvoke(() => { timeDelayEvnet = null; }, 0.2f);
                PositionComponent positionComponent = Owner.GetComponent<PositionComponent>();
                var forward = Quaternion.Euler(0, node.Rotation, 0) * Vector3.forward;
                SetData(node);
                positionComponent.Position = node.Position;
                positionComponent.Forward = forward;
                NpcMoveComponent moveComponent = Owner.GetComponent<NpcMoveComponent>();
                if (Object != null && moveComponent != null)
                {
                    Object.transform.position = moveComponent.Position = node.Position;
                    Object.transform.forward = moveComponent.Forward = forward;
                }
            };

            // During rest UI or the Performance state the switch applies at once, without the
            // visibility test.
            if(Game.UI.Get<UIRest>() != null || Game.FSM.enabledState is Performance)
            {
                leaveEvent?.Invoke();
                return;
            }

            var camera = Game.CameraController;
            // The new spot is tested one unit above node.Position, while the current spot uses
            // PositionComponent as is.
            var npcPos = node.Position + Vector3.up - camera.transform.position;
            float distUN = npcPos.magnitude;
            var entityPos = Owner.GetComponent<PositionComponent>().Position - camera.transform.position;
            float distEX = entityPos.magnitude;
            // Distances are taken in 3D before y is zeroed, so the facing test and ray direction
            // are horizontal but the range test is not.
            npcPos.y = 0;
            entityPos.y = 0;
            bool isVisibleUN = distUN < 40f;
            bool isVisibleEX = distEX < 40f;
            bool canChange = true;
            // A dot of at least 0.5 means within 60° of the camera's forward, and with a range
            // under 40 units that counts as in view. A raycast hit on mask means something hides
            // the spot, so the switch may proceed.
            if (isVisibleEX && Vector3.Dot(camera.transform.forward, entityPos.normalized) >= 0.5f)
            {
                if (Physics.Raycast(new Ray(Camera.main.transform.position, entityPos), out var hitEX, distEX, mask))
                {
                    Logger.Log(Npc.Id + "可以去下一個作息的地方了，因為原本的的位置被" + hitEX.transform.root.name + "遮蔽");
                }
                else
                {
                    // Unobstructed and in view at the current spot means the NPC must not vanish,
                    // so the switch is parked; the parked action clears itself before running
                    // leaveEvent.
                    timeDelayEvnet = () => { timeDelayEvnet = null; leaveEvent?.Invoke(); };
                    Logger.Log(Npc.Id + "本來要去下一個作息的地方，但是不能突然不見，等你離開再回來就會消失了！");
                    return;
                }
            }
            // The same test is applied to the destination, so the NPC does not pop into view
            // either.
            if (isVisibleUN && canChange && Vector3.Dot(camera.transform.forward, npcPos.normalized) >= 0.5f)
            {
                if (Physics.Raycast(new Ray(Camera.main.transform.position, npcPos), out var hitUN, distUN, mask))
                {
                    Logger.Log(Npc.Id + "可以來到你面前了，因為出現的位置被" + hitUN.transform.root.name + "遮蔽");
                }
                else
                {
                    timeDelayEvnet = () => { timeDelayEvnet = null; leaveEvent?.Invoke(); };
                    Logger.Log(Npc.Id + "本來要來到你面前，但是不能突然出現，等你離開再回來就會出來了！");
                    return;
                }
            }

            if (canChange)
            {
                leaveEvent?.Invoke();
            }
        }

        /// <summary>
        /// Layers the occlusion raycasts in TimeEvnet treat as blocking the view.
        /// </summary>
        private static int mask = LayerMask.GetMask(new string[] { "Default", "Walkable", "Not Walkable", "uNature_Terrain", "Building", "Ground", "uNature_Collider", "ForBushBend", "FogVolumeShadowCaster", "FogVolume", "FogVolumeSurrogate", "SmallObjects", "BigObjects", "ForSmallObjNoCollider", "RockWithCollider", "SkyDoom", "FarBigObject", "BigObjectNoGrass" });

        public void SetData(BehaviourItem node)
        {
            // Status is copied first so InitialTargetComponent, called below, already sees the new
            // status.
            Npc.CurrentStatus = node.Status;

            CharacterData data = Owner.GetComponent<CharacterData>();
            // TakeWeaponMode.Default means "leave the current mode", so only other values
            // overwrite CharacterData.
            if (data != null && node.TakeWeaponMode != TakeWeaponMode.Default)
            {
                data.TakeWeaponMode = node.TakeWeaponMode;
            }
            Npc.TalkID = node.TalkID.IsNullOrEmpty() ? string.Empty : node.TalkID;
            Npc.TalkItem = node.TalkItem == null ? null : node.TalkItem;
            // Called after TalkItem is updated, so the click actions reflect this node's talk
            // item.
            InitialTargetComponent();
            Npc.IsTurn = node.IsTurn;
            if (FSM != null)
            {
                FSM.IsTurn = node.IsTurn;
            }
            BaseFlowGraph action = new BaseFlowGraph();
            action.AddVariableIfNotFound<Entity>().SetValue(Owner);
            MultiAction multi = new MultiAction();
            if (node.Appearance != null)
            {
                multi.Add(new SetNpcAppearanceAction { item = node.Appearance });
            }
            if (!node.DefaultAnimation.IsNullOrEmpty())
            {
                multi.Add(new SetNpcDefaultAnimationAction { clipName = node.DefaultAnimation });
            }
            SchedulerComponent scheduler = Owner.GetComponent<SchedulerComponent>();
            if (scheduler != null)
            {
                // Stops the running schedule before DefScheduleId changes, so the old schedule and
                // a newly queued RunScheduleAction do not both run.
                scheduler.Stop();
            }
            Npc.DefScheduleId = node.SchedulerId;
            if (!Npc.DefScheduleId.IsNullOrEmpty())
            {
                multi.Add(new RunScheduleAction { scheduleId = Npc.DefScheduleId });
            }
            behaviourID = node.Id;
            CurrentBehavior = node;
            // Requires an InteractiveComponent on the entity, because its result is used without a
            // null check.
            Owner.GetComponent<InteractiveComponent>().ReSetBehaviour(node.Behaviour);
            action.Output = multi;
            // Runs all queued actions in order: appearance, default animation, then schedule.
            // Nodes with none of these run an empty MultiAction.
            action.GetValue();
        }

        [Sample]
        public override void OnCullingLevelIncrease(float prevDistance, float currDistance)
        {
            if (prevDistance > CullValue(CullingLevel.Mid) && CullValue(CullingLevel.Mid) >= currDistance && Object != null)
            {
                // Models whose name starts with "al" never get an AvatarComponent in
                // OnLoadSucceed, so they are skipped here.
                if (Npc.Appearance?.ModelName.StartsWith("al") != true)
                {
                    AvatarComponent avatar = Owner.GetComponent<AvatarComponent>();
                    if (avatar != null)
                    {
                        avatar.SetDynaminBone(true);
                    }
                    else
                    {
                        Logger.LogError(Npc.Id + " avatar is null");
                    }
                }
            }

            if (prevDistance > CullValue(CullingLevel.NpcVisible) && CullValue(CullingLevel.NpcVisible) >= currDistance)
            {
                InCulling = true;
                // A parked switch is dropped on entering visible range. Outside Performance, the
                // method then returns without showing the object or handling the Near band.
                if (timeDelayEvnet != null)
                {
                    timeDelayEvnet = null;
                    if (!(Game.FSM.enabledState is Performance))
                        return;
                }

                if (CheckCondition())
                {
                    // An NPC with partners appears only when every partner is also in range and
                    // passes its own CheckCondition, so the group shows together or not at all.
                    var partners = Npc.Patrners;
                    if (partners == null || partners.Count == 0)
                    {
                        if (Object != null)
                        {
                            Object.SetActive(true);
                            ResumeScheduler();
                        }
                        else
                        {
                            CreateObject();
                        }
                    }
                    else
                    {
                        if (CheckPartners(partners))
                        {
                            foreach (var id in partners)
                            {
                                NpcObjectComponent pcmp = Game.EntityManager.GetComponent<NpcObjectComponent>(id);
                                if (pcmp != null && pcmp.timeDelayEvnet != null)
                                {
                                    // A partner with a parked switch runs it now, and this pass
                                    // ends without showing anyone.
                                    pcmp.timeDelayEvnet?.Invoke();
                                    return;
                                }
                                if (!pcmp.CheckCondition())
                                {
                                    return;
                                }
                            }
                            if (Object != null)
                            {
                                Object.SetActive(true);
                                ResumeScheduler();
                            }
                            else
                            {
                                CreateObject();
                            }
                            // Partners are shown or created right after this NPC, using the same
                            // choice between reactivating and creating.
                            foreach (var id in partners)
                            {
                                NpcObjectComponent pCmp = Game.EntityManager.GetComponent<NpcObjectComponent>(id);
                                if (pCmp != null && pCmp.Object != null)
                                {
                                    pCmp.Object.SetActive(true);
                                    pCmp.ResumeScheduler();
                                }
                                else
                                {
                                    pCmp.CreateObject();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Conditions failing on re-entry remove an existing object rather than leaving
                    // it visible.
                    if (Object != null)
                    {
                        ObjectDestroy();
                    }
                }
            }

            if (prevDistance > CullValue(CullingLevel.Near) && CullValue(CullingLevel.Near) >= currDistance && Object != null)
            {
                if (Game.FSM.enabledState is InGame)
                {
                    // Only in the InGame state does the NPC get a fresh trigger component for the
                    // player; ObjectDestroy removes it again.
                    TriggerEventCompoonent comp = new TriggerEventCompoonent(Game.PlayerFSM.Player, Npc.Gender);
                    Owner.AddComponent(comp);
                }
                PlayerEnter?.Invoke(Owner);

                PositionComponent posCmp = Owner.GetComponent<PositionComponent>();
                // Re-grounds the object at its logical position now that it is close.
                Object.SetOnTerrain(posCmp.Position);
            }
        }

        /// <summary>
        /// All three checks must pass. A missing AppearCondition or empty AppearTimes counts as
        /// true, and ranges include both ends. Example: with the range 8–17, hour 17 passes and
        /// hour 18 fails.
        /// </summary>
        protected override bool CheckCondition()
        {
            bool flag = true;
            bool flag2 = true;

            if (Npc.AppearCondition != null)
            {
                flag = Npc.AppearCondition.GetValue<bool>();
            }


            if (Npc.AppearTimes != null && Npc.AppearTimes.Count > 0)
            {
                int now = Game.Time.CurrentTime.Hour;
                flag2 = Npc.AppearTimes.Any(range => range.begin <= now && now <= range.end);
            }

            return flag && flag2 && CheckTimer();
        }

        /// <summary>
        /// Stops at the first partner that is missing (logged) or not InCulling; an empty list
        /// returns true.
        /// </summary>
        private bool CheckPartners(List<string> partners)
        {
            bool flag = true;
            foreach (var id in partners)
            {
                var entity = Game.EntityManager.GetEntity(id);
                if (entity == null)
                {
                    Logger.LogError("NPC" + Npc.Id + " 找不到ID = " + id + "的夥伴");
                    flag = false;
                    break;
                }
                flag = entity.GetComponent<NpcObjectComponent>().InCulling;
                if (!flag)
                {
                    break;
                }
            }
            return flag;
        }

        private bool CheckTimer()
        {
            // The blackboard key is the NPC id followed by "Time"; with no such entry the timer
            // does not restrict appearance.
            var key = Npc.Id + "Time";
            var dic = Game.Blackboard.EntryList();
            if (!dic.ContainsKey(key)) return true;
            CheckTimeBlackboardAction checkTime = new CheckTimeBlackboardAction();
            checkTime.flagName = Npc.Id + "Time";
            return checkTime.CheckTime();
        }

        /// <summary>
        /// Load callback handed to the world preloader. The objLoading guard prevents a second load
        /// while one is pending or an object exists.
        /// </summary>
        public void CreateObjectPreload()
        {
            if (objLoading || Object != null) return;
            objLoading = true;
            string path = string.Empty;
            // Path choice: no appearance or an empty ModelName uses the human template "ma00000".
            // Prefix "al" uses the animal format, "at" uses the static format, and anything else
            // uses the human format.
            if (Npc.Appearance == null || Npc.Appearance.ModelName == string.Empty)
            {
                path = string.Format(GameConfig.HumanModelPathFormat, "ma00000");
            }
            else if (Npc.Appearance.ModelName.StartsWith("al"))
            {
                path = string.Format(GameConfig.AnimalModelPathFormat, Npc.Appearance.ModelName);
            }
            else if (Npc.Appearance.ModelName.StartsWith("at"))
            {
                path = string.Format(GameConfig.StaticModelPathFormat, Npc.Appearance.ModelName);
            }
            else
            {
                path = string.Format(GameConfig.HumanModelPathFormat, Npc.Appearance.ModelName);
            }
            // A null pooled object falls back to OnLoadDefault and tells the preloader this entry
            // is done.
            ObjectPoolManager.Instance.GetObjectFromPoolAsync(path, (go) => { if (go != null) { OnLoadSucceed(path, go); } else { OnLoadDefault(path); if (loader != null) loader.OnCompele?.Invoke(); } });
        }

        public override void CreateObject()
        {
            // With PreLoadNPC, loader being non-null means the NPC is already registered, so
            // repeated calls do not register twice.
            isVisible = true;

            if (GameConfig.PreLoadNPC)
            {
                if (loader != null) return;
                // Distance to the player is passed to the preloader for this request; the load
                // itself runs later in CreateObjectPreload.
                float dist = Vector3.Distance(Owner.GetComponent<PositionComponent>().Position, Game.PlayData.PlayerPostioion);
                loader = Game.WorldPreLoader.Registered(PreLoaderType.Character, dist, CreateObjectPreload);
                return;
            }
            else
            {
                if (objLoading || Object != null) return;
                Logger.Log("npc id : " + Npc.Id + "被創造~~~~");
                objLoading = true;
                string path = string.Empty;
                if (Npc.Appearance == null || Npc.Appearance.ModelName == string.Empty)
                {
                    path = string.Format(GameConfig.HumanModelPathFormat, "ma00000");
                }
                else if (Npc.Appearance.ModelName.StartsWith("al"))
                {
                    path = string.Format(GameConfig.AnimalModelPathFormat, Npc.Appearance.ModelName);
                }
                else if (Npc.Appearance.ModelName.StartsWith("at"))
                {
                    path = string.Format(GameConfig.StaticModelPathFormat, Npc.Appearance.ModelName);
                }
                else
                {
                    path = string.Format(GameConfig.HumanModelPathFormat, Npc.Appearance.ModelName);
                }

                // Without preloading, loading goes through a CreateObjectEventArgs event whose
                // Completed callback receives the loaded object.
                Game.Event.Send(new Events.CreateObjectEventArgs
                {
                    Path = path,
                    Completed = (obj) =>
                    {
                        // Any result that is not a GameObject, including null, takes the
                        // default-model fallback.
                        if (obj is GameObject go)
                        {
                            go = obj as GameObject;
                            OnLoadSucceed(path, go);
                        }
                        else
                        {
                            OnLoadDefault(path);
                        }
                    }
                });
            }
        }

        [Sample]
        private void OnLoadSucceed(string name, GameObject go)
        {
            // Create Default Capsule Colider
            float colRadius = 0.35f;
            float colHeight = 1.8f;
            var layerNName = "NPC";
            bool isUnisex = false;
            // Objects named after the three template models produce a unisex avatar.
            if (go.name.Contains("ka00000") || go.name.Contains("ma00000") || go.name.Contains("wa00000")) // 人體模板
            {
                isUnisex = true;
            }

            if (Npc.Appearance?.ModelName.StartsWith("al") == true)
            {
                // For "al" models the collider height becomes the highest child transform's world
                // y. It is measured before the object is moved to the origin.
                colHeight = go.transform.GetComponentsInChildren<Transform>().OrderBy(t => t.position.y).Last().position.y;
            }

            // The object sits at the origin until Applied places it from PositionComponent.
            go.transform.position = Vector3.zero;
            go.name = Npc.Id;
            go.tag = layerNName;
            go.layer = LayerMask.NameToLayer(layerNName);

            // A collider already on the prefab is kept. Otherwise the default capsule is 1.8 high
            // and 0.35 in radius, centred at y 0.9 so its base sits at the pivot.
            if (go.GetComponent<Collider>() == null)
            {
                CapsuleCollider col = go.AddComponent<CapsuleCollider>();
                col.height = colHeight;
                col.radius = colRadius;
                col.center = new Vector3(0, colHeight / 2);
            }

            Rigidbody rigidbody = go.AddComponentIfNotExist<Rigidbody>();
            // All constraints are frozen so physics never moves or rotates the NPC; position is
            // driven through the transform and NpcMoveComponent.
            if (rigidbody) rigidbody.constraints = RigidbodyConstraints.FreezeAll;
            // Set MouseInteractive
            InteractiveComponent interactive = Owner.GetComponent<InteractiveComponent>();
            if (interactive != null)
            {
                // Clicks on the object are forwarded to the entity's InteractiveComponent.OnClick.
                MouseInteractive mouse = go.AddComponent<MouseInteractive>();
                if (mouse != null)
                {
                    mouse.Click = new MouseInteractive.MouseEvent();
                    mouse.Click.AddListener(interactive.OnClick);
                }
            }

            // Load Animation
            AnimatorOverrideController animOverride = Game.Resource.Load<AnimatorOverrideController>(Npc.AnimatorControllerPath);
            Animator animator = go.GetComponent<Animator>();
            if (animOverride && animator)
            {
                List<ValueTuple<string, AnimationClip>> animList = new List<ValueTuple<string, AnimationClip>>();
                animator.runtimeAnimatorController = animOverride;
                if (!Npc.DefaultAnimation.IsNullOrEmpty())
                {
                    string clipPath = GameConfig.NpcAnimationPath + Npc.DefaultAnimation + ".anim";
                    try
                    {
                        AnimationClip clip = Game.Resource.Load<AnimationClip>(clipPath);
                        // The default animation is registered under the Idle state name; a load
                        // exception is logged and the NPC continues without it.
                        animList.Add((NpcAnimationComponent.State.Idle.ToString(), clip));
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e);
                    }
                }
                var data = Game.Data;
                AnimationMappingItem mapping;
                // Mapping lookup order: by model name, then the CharacterData's character mapping,
                // then by NPC id. The first found wins and fills the clip list.
                mapping = data.Get<AnimationMappingItem>(Npc.Appearance?.ModelName);
                if (mapping != null)
                {
                    OverrideAnimation(mapping, animList);
                }
                else
                {
                    mapping = Owner.GetComponent<CharacterData>()?.Character?.AnimationMapping;
                    if (mapping != null)
                    {
                        OverrideAnimation(mapping, animList);
                    }
                    else
                    {
                        mapping = data.Get<AnimationMappingItem>(Npc.Id);
                        if (mapping != null)
                        {
                            OverrideAnimation(mapping, animList);
                        }
                    }
                }
                
                animation = new NpcAnimationComponent(animator, animList.ToArray());
                Owner.AddComponent(animation);
                // Advanced walk is switched on only when the chosen mapping names both BeginWalk
                // and EndWalk clips.
                if (mapping != null
                    && !mapping.BeginWalk.IsNullOrEmpty()
                    && !mapping.EndWalk.IsNullOrEmpty())
                {
                    animator.SetBool(NpcAnimationComponent.Params.UseAdvanceWalk, true);
                }
            }

            go.AddComponentIfNotExist<AnimatorEventPlayer>();

            // load avatar
            if (Npc.Appearance?.ModelName.StartsWith("al") != true)
            {
                AvatarComponent avatar = Owner.GetComponent<AvatarComponent>();
                // Creates the avatar only when the entity has none yet; the rest of the avatar
                // setup sits inside this branch.
                if (avatar == null)
                {
                    try
                    {
                        avatar = new AvatarComponent(go, isUnisex);
                        Owner.AddComponent(avatar);
                        // With no appearance there is nothing to queue, so setup finishes at once.
                        if (Npc.Appearance == null)
                        {
                            Applied(go);
                        }
                        else
                        {
                            PositionComponent position = Owner.GetComponent<PositionComponent>();
                            loadingItem = new AvatarQueueItem()
                            {
                                avatar = avatar,
                                appearance = Npc.Appearance,
                                callback = () =>
                                {
                                    // Runs when the queued avatar load completes. Dynamic bones
                                    // stay off until OnCullingLevelIncrease crosses Mid, and the
                                    // weapon is applied before Applied finishes setup.
                                    avatar.SetDynaminBone(false);
                                    SetAvatarWeapon(avatar);
                                    Applied(go);
                                },
                                Position = Npc.Position,
                                Priority = PreLoaderType.Character
                            };
                            // A duplicate is only logged; the item is still added to the queue.
                            if (AsyncTaskQueue.Instance.IsWaiting(loadingItem))
                            {
                                Logger.LogError(Npc.Id + " is exist in queue !!");
                            }
                            AsyncTaskQueue.Instance.Add(loadingItem);
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.LogError(e);
                    }
                }
            }
            else
            {
                Applied(go);
            }
        }

        [Sample]
        private void Applied(GameObject go)
        {
            // Object is assigned only here, so CreateObject's guard and every Object != null check
            // stay false until setup reaches this point.
            Object = go;
            PositionComponent positionComponent = Owner.GetComponent<PositionComponent>();
            if (Object != null)
            {
                Object.SetOnTerrain(positionComponent.Position);
                Object.transform.forward = positionComponent.Forward;
            }

            MoveItemComponent moveItemComponent = Owner.GetComponent<MoveItemComponent>();
            // Movement starts from PositionComponent's position and facing.
            NpcMoveComponent moveComponent = new NpcMoveComponent(Owner, positionComponent.Position, moveItemComponent);
            moveComponent.Forward = positionComponent.Forward;
            Owner.AddComponent(moveComponent);
            GameObject preFab = Game.Resource.Load<GameObject>("FSM/NPCStateMachine.prefab");
            if (preFab)
            {
                preFab = preFab.Instantiate();
                preFab.transform.parent = Game.MainObject.transform;
                preFab.name = Npc.Id + " FSM";
                NPCStateMachine fsm = preFab.AddComponentIfNotExist<NPCStateMachine>();
                Owner.AddComponent(fsm);
                // The new state machine receives FINISHED right away, and it is stored in FSM for
                // PauseMove and ResumeMove.
                fsm.SendEvent(GlobalBlackboard.FINISHED);
                FSM = fsm;
            }

            // Outside the InGame state the NPC starts paused, so ResumeScheduler can restart it
            // later.
            isPasue = !(Game.FSM.enabledState is InGame);

            SchedulerComponent sche = Owner.GetComponent<SchedulerComponent>();
            // Stored progress is read first so the schedule resumes at NextIndex and NodeGUID
            // instead of restarting.
            var nextIndex = sche.NextIndex;
            var id = sche.NodeGUID;
            if (!string.IsNullOrEmpty(sche.SchedulerId))
            {
                new RunScheduleAction
                {
                    scheduleId = sche.SchedulerId,
                    npcId = Npc.Id,
                    NextIndex = nextIndex,
                    NodeGUID = id
                }.GetValue();
            }
            else if(Npc.MoveItem != null)
            {
                // Without a schedule, an NPC with a MoveItem starts moving through the FSM.
                FSM.SendEvent("MOVE");
            }

            OnCreated?.Invoke(Npc.Id, Owner);

            // Loading is cleared only here, so a later CreateObject can load again after
            // ObjectDestroy.
            objLoading = false;
            if (GameConfig.PreLoadNPC && loader != null)
                loader.OnCompele?.Invoke();

            int index = Owner.GetComponent<CullingComponent>().CurrentLevelIndex;
            // int.MaxValue from CullingComponent means no current level, so the enter check is
            // skipped.
            if (index == int.MaxValue) return;
            int distance = (int)CullingManager.GetValueByIndex(index);
            if (distance > 0)
            {
                int closist = (int)CullingManager.GetValueByLevel(CullingLevel.Closest);
                int near = (int)CullingManager.GetValueByLevel(CullingLevel.Near);
                // OnCullingLevelIncrease's Near band requires an existing Object. An NPC already
                // between Closest and Near when loading ends would miss PlayerEnter, so it is
                // raised here.
                if (distance.Between(closist, near))
                {
                    PlayerEnter?.Invoke(Owner);
                }
            }
        }

        private void OverrideAnimation(AnimationMappingItem mapping, List<ValueTuple<string, AnimationClip>> list)
        {
            // Each mapping entry pairs a state name with a clip name; empty names and clips that
            // fail to load are skipped.
            foreach (var mapItem in mapping)
            {
                if (!mapItem.Item2.IsNullOrEmpty())
                {
                    AnimationClip clip = Game.Resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + mapItem.Item2 + ".anim");
                    if (clip != null)
                        list.Add((mapItem.Item1, clip));
                }
            }
        }

        private void SetAvatarWeapon(AvatarComponent avatar)
        {
            // The avatar takes the character data only when the entity has CharacterData.
            if (Owner.HasComponent<CharacterData>())
            {
                var c = Owner.GetComponent<CharacterData>();
                avatar.SetCharacterData(c.Character, Int32.MinValue);
            }
        }

        /// <summary>
        /// Fallback after a failed model load. async void means callers do not wait for it, and its
        /// exceptions do not reach them.
        /// </summary>
        private async void OnLoadDefault(string name)
        {
            // Runs only while this load is still in progress. objLoading is cleared after the
            // fallback attempt, whether it worked or not.
            if (!objLoading)
                return;

            Logger.LogWarning(name + " load failed, Try to load default character !!");
            Task<GameObject> objTask = Game.Resource.LoadAsync<GameObject>(GameConfig.DefaultBaseModelPath);
            await objTask;
            if (objTask.Result != null)
            {
                // The default base model goes through the same setup as a normal load.
                OnLoadSucceed(GameConfig.DefaultBaseModelPath, objTask.Result);
            }
            else
            {
                OnLoadFailed(GameConfig.DefaultBaseModelPath);
            }
            // Cleared after success or failure, so the NPC can try loading again later.
            objLoading = false;
        }

        private void OnLoadFailed(string name)
        {
            Logger.LogError(name + " load failed !!");
        }

        internal override void ObjectDestroy()
        {
            isVisible = false;
            // Nothing is torn down when no object exists, which includes a load that is still
            // pending.
            if (Object != null)
            {
                PauseScheduler();
                if (GameConfig.CancelAsyncLoadingTaskWhenCullout)
                {
                    AsyncTaskQueue queue = AsyncTaskQueue.Instance;
                    // Queue entries are probed with items built from the same avatar and
                    // appearance, so each matching pending load is removed before it can run on a
                    // released object.
                    if (queue.IsWaiting(loadingItem))
                    {
                        queue.Remove(loadingItem);
                        Logger.Log("Remove AvatarQueueItem " + Npc.Id);
                    }
                    if (Owner.HasComponent<AvatarComponent>())
                    {
                        AvatarComponent avatar = Owner.GetComponent<AvatarComponent>();
                        AvatarDecorationQueueItem avatarItem = new AvatarDecorationQueueItem()
                        {
                            Priority = PreLoaderType.All,
                            appearance = Npc.Appearance,
                            avatar = avatar
                        };
                        if (queue.IsWaiting(avatarItem))
                        {
                            queue.Remove(avatarItem);
                            Logger.Log("Remove AvatarDecorationQueueItem " + Npc.Id);
                        }
                        // Checks each renderer type that has a renderer on the avatar for a
                        // pending scar load.
                        foreach (var type in EnumCacheFor<RendererType>.Members)
                        {
                            if (avatar[type.value] != null)
                            {
                                AvatarScarQueueItem scarItem = new AvatarScarQueueItem()
                                {
                                    avatar = avatar,
                                    type = type.value,
                                    appearance = Npc.Appearance,
                                    Priority = PreLoaderType.All
                                };
                                if (queue.IsWaiting(scarItem))
                                {
                                    queue.Remove(scarItem);
                                    Logger.Log("Remove AvatarScarQueueItem " + Npc.Id + " " + type.name);
                                }
                            }
                        }
                    }
                }
                // The object is returned to the pool directly only when there is no
                // AvatarComponent.
                if (Owner.HasComponent<AvatarComponent>())
                {
                    Owner.RemoveComponent<AvatarComponent>();
                }
                else
                {
                    ObjectPoolManager.Instance.ReturnObjectToPool(Object, false);
                }
                // Removes the per-object components added by OnLoadSucceed, Applied and the Near
                // band.
                Owner.RemoveComponent<NPCStateMachine>();
                Owner.RemoveComponent<NpcMoveComponent>();
                Owner.RemoveComponent<TriggerEventCompoonent>();
                Owner.RemoveComponent<NpcAnimationComponent>();
                PlayerLeave?.Invoke(Owner);
                OnDestroy?.Invoke(Npc.Id, Owner);
                Object = null;
                objLoading = false;
                FSM = null;
                // With preloading, the registration is released so the next CreateObject registers
                // again.
                if (GameConfig.PreLoadNPC)
                {
                    Game.WorldPreLoader.UnRegistered(loader);
                    loader = null;
                }
            }
        }
    }
}
