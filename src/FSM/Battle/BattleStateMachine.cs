/*
 * Runs a battle as a state machine. Start builds a BattleController through the Ninject kernel and
 * routes its events to Lua globals, area decals, talk handling, results and camera moves. It then
 * opens the battle UI, whose callbacks become named events such as MOVE, USE_ITEM or FINISHED.
 * CreateBattleUnits turns create infos into entities with avatars, AI, projector decals and HP
 * widgets, registers them with the controller and puts them on the ground. OnEnable records the
 * camera settings and OnDisable restores them before disposing units, areas and the controller.
 * OnDestroy puts back each character's weapon mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Artemis;
using BehaviourMachine;
using DG.Tweening;
using Fenratro.Battle;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.Features.Wearing;
using Fenratro.Flow.Battle;
using Fenratro.Resource;
using Fenratro.UI;
using Fenratro.UI.Battle;
using Fenratro.Utility;
using MoonSharp.Interpreter;
using Ninject;
using ThreeEyedGames;
using UniRx.Async;
using UnityEngine;
using UnityEngine.AI;
using Logger = Fenratro.Logger;

namespace Fenratro.FSM.Battle
{
    public class BattleStateMachine : GameStateMachine
    {
        public class BattleState : GameState<BattleStateMachine>
        {
            /// <summary>
            /// This is async void, so the caller returns at once and the event is sent only after
            /// the awaited delay. Any exception thrown after the await cannot be caught by the
            /// caller.
            /// </summary>
            protected async void DelaySendEvent(string eventName)
            {
                await 0.3f;
                SendEvent(eventName);
            }
        }

        public class AnimationAttackEventArgs : EventArgs
        {
        }

        /// <summary>
        /// These are the event names passed to SendEvent. Each one has to match an event that some
        /// state transition listens for. TALK and CREATE are registered again on the blackboard in
        /// Start.
        /// </summary>
        public const string FINISHED = "FINISHED";
        public const string FORCE_FINISH = "FORCE_FINISH";
        public const string MOVE = "MOVE";
        public const string ATTACK = "ATTACK";
        public const string AI_USE_ITEM = "AI_USE_ITEM";
        public const string NEXT = "NEXT";
        public const string SKIP_UNIT = "SKIP_UNIT";

        public const string USE_ITEM = "USE_ITEM";
        public const string CHANGE_SKILL = "CHANGE_SKILL";

        public const string TALK = "TALK";
        public const string CREATE = "CREATE";
        public const string OPEN_OVERLAY = "OPEN_OVERLAY";
        public const string OPEN_SKILL_UI = "OPEN_SKILL_UI";
        public const string RESET = "RESET";

        /// <summary>
        /// The talk callback in OpenTalk uses this. If the state left for Talk implements it, that
        /// state picks the event sent when the talk ends. Any other state gets FINISHED.
        /// </summary>
        public interface INextEvent
        {
            string GetNextState();
        }

        /// <summary>
        /// Start passes this object into the controller's constructor, so both sides read the same
        /// settings. Its Position is overwritten when the player unit is created, and
        /// RearrangeUnitPosition and Update both measure from it.
        /// </summary>
        public BattleConfig Config { get; set; } = new BattleConfig();

        /// <summary>
        /// 攻擊範圍線條
        /// </summary>
        [SerializeField]
        internal DottedLine line;

        [SerializeField]
        internal Projector battlefieldProjector;

        /// <summary>
        /// Update spins this object each frame and fades its tint alpha as the player unit nearest
        /// the battle edge approaches that edge.
        /// </summary>
        [SerializeField]
        internal GameObject battlefieldIndicator;

        /// <summary>
        /// Transform.Rotate takes degrees, so this is degrees per second around the up axis.
        /// </summary>
        [SerializeField]
        private float indicatorRotateSpeed = 1f;

        /// <summary>
        /// This is the gap inside the battle radius at which the indicator starts to fade in. At
        /// this gap or more, alpha is 0.
        /// </summary>
        [SerializeField]
        private float indicatorDistanceLimit = 4f;

        /// <summary>
        /// This is the highest tint alpha the indicator reaches, used when a player unit is on or
        /// past the edge.
        /// </summary>
        [SerializeField]
        private float indicatorAlphaLimit = 0.3f;

        /// <summary>
        /// Awake fills both of these. The shader property id is cached so Update does not look up
        /// the "_TintColor" name every frame.
        /// </summary>
        internal MeshRenderer battlefieldRenderer;
        private int tintColorId;

        /// <summary>
        /// This becomes the camera anchor while the machine is enabled. CameraPos tweens it to move
        /// the view.
        /// </summary>
        [SerializeField]
        internal Transform cameraTarget;

        [SerializeField]
        public com.ootii.Cameras.CameraController cameraController;

        /// <summary>
        /// Start replaces this with the component on the camera. Unit objects are added to its
        /// exclude list so decals are not projected onto them.
        /// </summary>
        [SerializeField]
        private DecaliciousRenderer decalRenderer;

        [SerializeField]
        internal LayerMask groundMask;

        [SerializeField]
        internal LayerMask visibilityMask;

        /// <summary>
        /// HasCreateInfo reports whether any infos are queued here.
        /// </summary>
        internal List<BattleCreateInfo> preCreateInfos = new List<BattleCreateInfo>();

        private BattleController controller;

        internal UIBattle ui;
        internal BattleResult result;
        /// <summary>
        /// The setter also hands the controller to the UI, so ui must already exist. Start assigns
        /// the field directly, which bypasses this setter, and OpenUI gives the UI the controller
        /// itself.
        /// </summary>
        internal BattleController Controller
        {
            get => controller;
            private set
            {
                controller = value;
                ui.Controller = value;
            }
        }
        /// <summary>
        /// Start builds this around the same controller the units use.
        /// </summary>
        internal EnemyAI AI { get; set; }

        /// <summary>
        /// Ninject fills these by property injection. The getters are internal, so only this
        /// assembly can read them.
        /// </summary>
        [Inject]
        public IEventRouter eventRouter { internal get; set; }

        [Inject]
        public UIManager uiManager { internal get; set; }

        [Inject]
        public IDataProvider data { internal get; set; }

        [Inject]
        public IResourceProvider resource { internal get; set; }

        [Inject]
        public IEntityManager entityManager { internal get; set; }

        [Inject]
        public GameData playData { internal get; set; }

        [Inject]
        public IBattleFactory Factory { internal get; set; }

        [Inject]
        public AchievementManager Achievement { internal get; set; }

        /// <summary>
        /// OnEndBattle raises this with the result that OnResult stored.
        /// </summary>
        public event Action<BattleResult> EndBattle;

        internal BattleUnit CurrentUnit => controller.Current;
        /// <summary>
        /// This is true when there is no current unit, when the current unit is not in the Player
        /// party, or when the controller plays the player's turns by AI. Player-only actions such
        /// as the overlay are blocked in each of these cases.
        /// </summary>
        internal bool IsAI => Controller.Current == null || Controller.Current.UnitParty != Party.Player || controller.isPlayByAI;
        /// <summary>
        /// This method form exists so the property can be subscribed to ui.UseAI.
        /// </summary>
        private bool GetAI() => IsAI;

        /// <summary>
        /// OpenTalk sets talkArgs and its completion callback clears it, so this reports a talk
        /// that is pending or running.
        /// </summary>
        internal bool HasTalk => talkArgs != null;

        internal bool HasCreateInfo => preCreateInfos.HasData();

        /// <summary>
        /// OnEnable saves the anchor, zoom minimum, zoom maximum, zoom action alias and motor
        /// distance here, in that order. OnDisable restores them item by item.
        /// </summary>
        private (Transform, float, float, string, float) orignalCameraProperty;

        /// <summary>
        /// This holds each character's weapon mode as first seen in this battle. OnEnable clears it
        /// and OnDestroy writes the modes back.
        /// </summary>
        private Dictionary<Character, TakeWeaponMode> orignalTakeMode = new Dictionary<Character, TakeWeaponMode>();

        /// <summary>
        /// Awake runs before Start, so the tint id, indicator renderer and area root exist before
        /// any controller event can reach CreateArea.
        /// </summary>
        private void Awake()
        {
            tintColorId = Shader.PropertyToID("_TintColor");
            battlefieldRenderer = battlefieldIndicator.GetComponentInChildren<MeshRenderer>();

            // This new scene object parents every named area decal. OnDisable destroys it.
            areaRoot = new GameObject("AreaPoint");
        }

        internal TalkEventArgs talkArgs;

        /// <summary>
        /// These are the ground layers for the placement raycasts in CreateBattleUnits and
        /// RearrangeUnitPosition.
        /// </summary>
        [SerializeField]
        internal LayerMask mask;

        /// <summary>
        /// This prefab is instantiated once per unit as its footprint decal and once per named
        /// area.
        /// </summary>
        [SerializeField]
        private GameObject projector;

        private FsmEvent TalkEvent;
        private FsmEvent CreateEvent;

        private GameObject areaRoot;

        /// <summary>
        /// The order matters here. The events are registered first, then the controller is created
        /// with Config and its handlers are attached. OpenUI comes last because the UI needs the
        /// finished controller.
        /// </summary>
        private void Start()
        {
            TalkEvent = AddFSMEvent(TALK);
            CreateEvent = AddFSMEvent(CREATE);
            controller = kernel.Get<BattleController>(new Ninject.Parameters.ConstructorArgument("config", Config));
            controller.GroundMask = groundMask;
            controller.VisibilityMask = visibilityMask;
            // The handlers on the next lines copy the turn number, unit count and current unit's
            // AP into the shared Lua script globals. This lets formulas read live battle values.
            controller.TurnChange += (int turn) =>
            {
                Formula.SharedScript.Globals.Set("Turn", DynValue.NewNumber(turn));
            };
            controller.UnitAdd += (BattleUnit unit) =>
            {
                Formula.SharedScript.Globals.Set("UnitCount", DynValue.NewNumber(controller.Unit.Count));
            };
            controller.UnitChange += (BattleUnit unit) =>
            {
                // This reads controller.Current, so UnitChange has to be raised only when a
                // current unit exists.
                Formula.SharedScript.Globals.Set("CurrentUnitAP", DynValue.NewNumber(controller.Current.AP));
            };
            controller.UnitRemove += OnUnitRemove;
            controller.OpenTalk += OpenTalk;
            controller.OnResult += OnResult;
            controller.OnCreaterInfo += CreateNewInfo;
            controller.CreateArea += CreateArea;
            controller.RemoveArea += RemoveArea;
            controller.CameraPos += CameraPos;

            controller.GameDifficulty = playData.Difficulty;

            // The enemy AI shares the controller and the unit list with the units' own AIs.
            AI = new EnemyAI(controller);

            decalRenderer = cameraController.Camera.GetComponent<DecaliciousRenderer>();
            // Clearing the list drops exclusions left over from earlier use of the same camera
            // renderer.
            decalRenderer.ClearExcludeObject();

            // OpenUI is not awaited. ui is assigned before its first await, but the UI event hooks
            // attach one await later.
            OpenUI(controller);
        }

        Dictionary<string, GameObject> areaObjects = new Dictionary<string, GameObject>();

        /// <summary>
        /// Areas are keyed by name, and a name that already exists is ignored, so the first radius
        /// and position stay. The projector is scaled by the diameter on x and z. For example, a
        /// radius of 3 gives a local scale of (6, 1, 6).
        /// </summary>
        private void CreateArea(string areaName, Vector3 pos, float radius)
        {
            if (!areaObjects.ContainsKey(areaName))
            {
                var target = projector.Instantiate();
                target.transform.SetParent(areaRoot.transform);
                target.transform.localScale = new Vector3(radius * 2, 1, radius * 2);
                target.transform.localPosition = pos;
                target.transform.localRotation = Quaternion.identity;
                target.SetActive(true);

                var decal = target.GetComponentInChildren<Decal>();
                if (decal)
                {
                    // The material is copied so that changing this decal's material does not
                    // change every decal that shares the prefab's material asset.
                    decal.Material = new Material(decal.Material);
                }

                areaObjects.Add(areaName, target);
            }
        }

        /// <summary>
        /// An unknown name is ignored. The object is destroyed at once and its key is freed, so
        /// CreateArea can reuse the name straight away.
        /// </summary>
        private void RemoveArea(string areaName)
        {
            if (areaObjects.ContainsKey(areaName))
            {
                GameObject target = areaObjects[areaName];
                target.transform.position = Vector3.zero;
                target.DestoryImmediate();
                areaObjects.Remove(areaName);
            }
        }

        /// <summary>
        /// An event with the same name is removed by its index in fsmEvents before a new one is
        /// added. The returned event therefore has a new id, and this machine keeps that id in
        /// TalkEvent or CreateEvent.
        /// </summary>
        private FsmEvent AddFSMEvent(string name)
        {
            FsmEvent tal = blackboard.GetFsmEvent(name);
            if (tal != null)
            {
                int index = Array.FindIndex(this.blackboard.fsmEvents, x => x.id == tal.id);
                blackboard.RemoveFsmEvent(index);
            }
            tal = this.blackboard.AddFsmEvent();
            tal.name = name;
            return tal;
        }

        /// <summary>
        /// The exclude list is rebuilt from scratch from the live units in controller.Unit, so it
        /// matches the objects after any equipment change. Dead units are not added back.
        /// </summary>
        private void OnUnitEquipChange()
        {
            decalRenderer.ClearExcludeObject();
            for (int i = 0; i < controller.Unit.Count; i++)
            {
                decalRenderer.AddExcludedObject(controller.Unit[i].Object);
            }
        }

        /// <summary>
        /// The Unity bool test skips the renderer once it has been destroyed. The handler added in
        /// CreateBattleUnits is detached so the removed unit no longer triggers rebuilds.
        /// </summary>
        private void OnUnitRemove(BattleUnit unit)
        {
            if (decalRenderer)
            {
                decalRenderer.RemoveExcludeObject(unit.Object);
            }
            unit.EquipChange -= OnUnitEquipChange;
        }

        /// <summary>
        /// The camera settings are saved before they are changed to the battle zoom range of 20–80
        /// and a distance of 16. The battle target starts at the old anchor's position, so the view
        /// does not jump when the anchor is swapped.
        /// </summary>
        public override void OnEnable()
        {
            base.OnEnable();
            orignalTakeMode.Clear();
            orignalCameraProperty = (cameraController.Anchor, cameraController.ZoomMin, cameraController.ZoomMax, cameraController.ZoomActionAlias, cameraController.ActiveMotor.Distance);
            cameraController.Anchor = cameraTarget;
            cameraController.ZoomMin = 20;
            cameraController.ZoomMax = 80;
            cameraController.ActiveMotor.Distance = 16f;
            cameraTarget.position = orignalCameraProperty.Item1.position;
            cameraTarget.gameObject.AddComponentIfNotExist<AudioListener>();
        }

        /// <summary>
        /// The controller asks for units at runtime through this method. An unknown id is logged
        /// and skipped, and creation errors are logged rather than thrown. The spawned units
        /// receive BeginBattle here because they join after the battle has begun.
        /// </summary>
        private void CreateNewInfo(string id, Party party, Vector3 position)
        {
            Entity entity = entityManager.GetEntity(id);
            if (entity == null)
            {
                Logger.LogError("創立戰鬥單位 找不到 編號 " + id + " !!");
                return;
            }
            try
            {
                var info = Factory.GenerateBattleCreateInfo(entity);
                info.SetId(id);
                info.UnitParty = party;
                info.Position = position;
                var units = CreateBattleUnits(new List<BattleCreateInfo> { info });
                for (int i = 0; i < units.Count; i++)
                {
                    units[i].OnEvent(BattleEventType.BeginBattle);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e);
            }
        }

        [Sample]
        internal IList<BattleUnit> CreateBattleUnits(List<BattleCreateInfo> list, bool init = true)
        {
            List<BattleUnit> a_list = new List<BattleUnit>();

            if (!list.HasData())
            {
                return a_list;
            }
            // This is a template buffer that every created unit gets a clone of. The variable is
            // reassigned to each clone, so the next unit clones the previous unit's copy.
            var unusualValueEx = data.Get<BufferItem>("UnusualValueEx");
            for (int i = 0; i < list.Count; i++)
            {
                BattleCreateInfo createInfo = list[i];
                // An id already in the controller's unit list is logged and skipped, so a unit is
                // never added twice.
                if (controller.Unit.FindIndex(u => u.Id == createInfo.Id) > -1)
                {
                    Logger.LogError("有重複的戰鬥人員 :  " + createInfo.Id);
                    continue;
                }

                // Only the first recorded mode is kept. OnDestroy therefore restores the
                // pre-battle mode even when several infos share one character.
                if (!orignalTakeMode.ContainsKey(createInfo.Character))
                {
                    orignalTakeMode.Add(createInfo.Character, createInfo.Character.TakeWeaponMode);
                }

                createInfo.Character.TakeWeaponMode = Weapon.CheckWeapon(createInfo.Character.Equip, false);
                // The format string is chosen by model-name prefix and then filled with the name
                // itself. A name starting with "al" uses the animal format, "at" uses the static
                // format, and any other name uses the human format.
                string path = string.Format(GetModelPathFormat(createInfo.Appearance.ModelName), createInfo.Appearance.ModelName);

                var original = resource.Load<GameObject>(path);

                var entity = entityManager.CreateEntity(EntityType.BATTLEUNIT, createInfo, original, this);
                if (entity == null)
                {
                    continue;
                }
                var data = entity.GetComponent<BattleUnit>();
                // This default of 2 stays when there is no avatar, when the model is a static "at"
                // one, or when applying the appearance throws. Otherwise it is the head attach
                // point's height above the unit. For example, a head at y 1.7 over a unit at y 0
                // gives 1.7.
                float headHight = 2;
                var avatar = entity.GetComponent<AvatarComponent>();
                if (avatar != null)
                {
                    try
                    {
                        if (!createInfo.Appearance.ModelName.StartsWith("at"))
                        {
                            avatar.Apply(createInfo.Appearance);
                            headHight = avatar[AttachPointType.ha_Head_F].position.y - data.Position.y;
                        }
                        avatar.SetCharacterData(createInfo.Character, int.MinValue);
                    }
                    catch (Exception e)
                    {
                        // Avatar errors are only logged at message level, and dynamic bones are
                        // switched on whether or not the setup succeeded.
                        Logger.Log(e, Logger.LogLevel.MESSAGE);
                    }
                    avatar.SetDynaminBone(true);
                }

                data.HeadHight = headHight;
                string characteristicId = data.Character.CharacteristicId;
                // A character with no characteristic id gets the default MotivationalAI. Otherwise
                // a Lua script is loaded from BattleAIScriptPath plus the id plus ".txt". A
                // missing script or a failing LuaAI constructor also falls back to MotivationalAI,
                // with an error logged.
                if (characteristicId.IsNullOrEmpty())
                {
                    data.AI = new MotivationalAI(data, controller);
                    Logger.Log(data.Id + " 使用預設 AI !!");
                }
                else
                {
                    string script = resource.LoadString(GameConfig.BattleAIScriptPath + characteristicId + ".txt");
                    if (!script.IsNullOrEmpty())
                    {
                        try
                        {
                            data.AI = new LuaAI(data, controller, script);
                            Logger.Log(data.Id + " 使用 AI " + characteristicId + " !!");
                        }
                        catch (Exception e)
                        {
                            Logger.LogError(e);
                            data.AI = new MotivationalAI(data, controller);
                            Logger.LogError(data.Id + " AI " + characteristicId + " 有錯誤，將使用預設 AI !!");
                        }
                    }
                    else
                    {
                        data.AI = new MotivationalAI(data, controller);
                        Logger.LogError("找不到 " + data.Character.CharacteristicId + " 的 AI 檔案 !!");
                    }
                }

                if (unusualValueEx != null)
                {
                    unusualValueEx = unusualValueEx.Clone() as BufferItem;
                    data.Buffer.Add(unusualValueEx);
                }

                // The ray starts one capsule height above the initial position and runs two
                // heights down, so it finds ground up to one height above or below. With a height
                // of 2 it covers y+2 to y−2. On a miss, the object keeps the position the entity
                // manager gave it.
                if (Physics.Raycast(new Ray(data.InitialPosition + Vector3.up * GameConfig.NpcCapsuleHeight, Vector3.down), out RaycastHit info, GameConfig.NpcCapsuleHeight * 2, mask, QueryTriggerInteraction.Ignore))
                {
                    data.Object.transform.position = info.point;
                }
                else
                {
                    Logger.LogError(data + " 在位置 " + data.InitialPosition + " 找不到地板站 !!");
                }
                data.Projector = projector.Instantiate();
                data.Projector.transform.SetParent(data.Object.transform);

                // The projector is a child of the unit object, so its local scale is divided by
                // the object's x scale to keep the world diameter at 2 × Radius. For example, a
                // Radius of 0.5 on a unit scaled 2 gives a local scale of 0.5 and a world scale of
                // 1.
                float magnification = 1 / (data.Object.transform.localScale.x);
                data.Projector.transform.localScale = new Vector3(data.Radius * 2f * magnification, 1, data.Radius * 2f * magnification);
                data.Projector.transform.localPosition = Vector3.zero;
                data.Projector.transform.localRotation = Quaternion.identity;
                data.EquipChange += OnUnitEquipChange;
                var decal = data.Projector.GetComponentInChildren<Decal>();
                if (decal)
                {
                    decal.Material = new Material(decal.Material);
                }

                Controller.Add(data);
                decalRenderer.AddExcludedObject(data.Object);

                //HP條
                WgUnitHP wgUnitHP = ui.CreateWgUnitHP();
                if (wgUnitHP != null)
                {
                    wgUnitHP.gameObject.SetActive(ui.wgUnitHpOpen);
                    wgUnitHP.name = "WgUnitHP_" + data.Id;
                    data.WgUnitHP = wgUnitHP;
                    wgUnitHP.Unit = data;
                    wgUnitHP.CameraController = cameraController;
                }

                if (init)
                {
                    controller.FacedToNearestEnemy(data);
                    controller.OnEvent(BattleEventType.UnitAdd, data);
                    RearrangeUnitPosition(controller.Unit, data);
                    //玩家的位置紀錄
                    if (data.Id == GameConfig.PlayerTag)
                    {
                        Config.Position = data.Position;
                    }
                    a_list.Add(data);
                }
            }
            return a_list;

            string GetModelPathFormat(string modelName)
            {
                if (modelName.StartsWith("al")) return GameConfig.AnimalModelPathFormat;
                if (modelName.StartsWith("at")) return GameConfig.StaticModelPathFormat;
                return GameConfig.HumanModelPathFormat;
            }
        }

        [Sample]
        public void RearrangeUnitPosition(List<BattleUnit> list, BattleUnit unit)
        {
            // First the navmesh is rebuilt in a 10×5×10 box around the unit. Then a start point is
            // picked, the search radius is capped by any ceiling, the point is snapped to the
            // navmesh or its nearest edge, and finally it is dropped onto the ground.
            GetComponent<BattleNavMeshUpdater>().Build(list, unit, unit.Position, new Vector3(10, 5, 10));

            Vector3 basePos = unit.Position;
            //計算到戰鬥發生點的路徑
            if (Config.PlayerUnitSettingType == PlayerUnitSettingType.Default && Config.IncludeAroundUnit)
            {
                NavMeshPath path = new NavMeshPath();
                if (NavMesh.CalculatePath(Config.Position, basePos, 1, path))
                {
                    basePos = path.corners.Last();
                }
            }

            // The sample radius defaults to 10. If a ceiling lies within 10 and at least one
            // capsule height up, the radius becomes that distance minus 1. For example, a ceiling
            // at 4 with a capsule height of 2 gives 3. A ceiling lower than the capsule height
            // leaves the radius at 10.
            float y = 10;
            if (Physics.Linecast(basePos, basePos + Vector3.up * y, out RaycastHit info, mask, QueryTriggerInteraction.Ignore)
                && info.distance >= GameConfig.NpcCapsuleHeight)
            {
                y = info.distance - 1;
            }

            if (NavMesh.SamplePosition(basePos, out NavMeshHit hit, y, 1))
            {
                basePos = hit.position;
                //過濾掉 TP 的情況
                if (Config.PlayerUnitSettingType != PlayerUnitSettingType.Teammate)
                {
                    NavMeshPath path = new NavMeshPath();
                    if (NavMesh.CalculatePath(Config.Position, basePos, 1, path))
                    {
                        Logger.LogError(unit + " calculate " + basePos + " to " + hit.position);
                        basePos = path.corners.Last();
                    }
                    else
                    {
                        Logger.LogError(unit + " " + basePos + " 無法到達戰鬥發生點 " + Config.Position);
                    }
                }
            }
            else if (NavMesh.FindClosestEdge(basePos, out hit, 1))
            {
                basePos = hit.position;

                NavMeshPath path = new NavMeshPath();
                if (NavMesh.CalculatePath(Config.Position, basePos, 1, path))
                {
                    basePos = path.corners.Last();
                }
                else
                {
                    Logger.LogError(unit.Id + " 無法到達戰鬥發生點 " + Config.Position);
                }
            }

            //在設立座標在放置到地面上
            if (Physics.Raycast(new Ray(basePos + Vector3.up * 0.5f, Vector3.down), out info, 2, mask, QueryTriggerInteraction.Ignore))
            {
                Logger.LogError(unit + " Raycast   " + info.collider.name + "  " + info.point);
                basePos = info.point;
            }
            else
            {
                Logger.LogError(unit + "pos : " + basePos);
            }
            unit.Object.transform.position = basePos;
            return;
        }

        /// <summary>
        /// The result is stored before the forced finish, so OnEndBattle can emit it later.
        /// </summary>
        private void OnResult(BattleResult result)
        {
            this.result = result;
            ForceFinish();
        }

        /// <summary>
        /// Each character's pre-battle weapon mode is written back before the base teardown runs.
        /// </summary>
        public override void OnDestroy()
        {
            foreach (var character in orignalTakeMode)
            {
                character.Key.TakeWeaponMode = character.Value;
            }
            base.OnDestroy();
        }

        /// <summary>
        /// An unknown talk id returns early, and the callback is then never invoked. Otherwise the
        /// current state's transitions are copied onto the Talk state so it can leave by the same
        /// events. A transition from the current state to Talk on TalkEvent is also added. No event
        /// is sent here, and the pending talk is exposed through talkArgs.
        /// </summary>
        private void OpenTalk(string talkid, Action callback)
        {
            NpcTalkItem talkItem = data.Get<NpcTalkItem>(talkid);
            if (talkItem == null)
            {
                return;
            }

            Talk talkState = GetComponent<Talk>();

            //將所有過度設定為 Talk
            foreach (StateTransition target in enabledState.transitions)
            {
                StateTransition sTMP = talkState.AddTransition(target.eventID);
                sTMP.destination = target.destination;
            }
            //隸驗證  Status -> TALK 的過度
            var transition = enabledState.AddTransition(TalkEvent.id);
            transition.destination = talkState;

            talkArgs = new TalkEventArgs
            {
                TalkItem = talkItem,
                CallBack = () =>
                {
                    // When the talk ends, the temporary transition is removed from the state that
                    // was left for Talk, and the pending talk is cleared. The next event is then
                    // sent from the Talk state, and the caller's callback runs last.
                    lastEnabledState.RemoveTransition(transition);
                    string next = string.Empty;
                    talkArgs = null;
                    if (lastEnabledState is INextEvent next_state)
                    {
                        next = next_state.GetNextState();
                    }
                    else
                    {
                        next = FINISHED;
                    }
                    talkState.SendEvent(next);
                    callback?.Invoke();
                }
            };
        }

        /// <summary>
        /// The controller handlers are detached and the saved camera settings restored. Then every
        /// live and dead unit's object is destroyed and its buffer and AI disposed, before the
        /// areas, the shared graph variables and the controller are cleared.
        /// </summary>
        public override void OnDisable()
        {
            base.OnDisable();
            if (controller != null)
            {
                controller.TurnChange -= (int turn) =>
                {
                    Formula.SharedScript.Globals.Set("Turn", DynValue.NewNumber(turn));
                };
                controller.UnitAdd -= (BattleUnit unit) =>
                {
                    Formula.SharedScript.Globals.Set("UnitCount", DynValue.NewNumber(controller.Unit.Count));
                };
                controller.UnitChange -= (BattleUnit unit) =>
                {
                    Formula.SharedScript.Globals.Set("CurrentUnitAP", DynValue.NewNumber(controller.Current.AP));
                };
                controller.UnitRemove -= OnUnitRemove;
                controller.OpenTalk -= OpenTalk;
                controller.OnResult -= OnResult;
                controller.OnCreaterInfo -= CreateNewInfo;
                controller.CreateArea -= CreateArea;
                controller.RemoveArea -= RemoveArea;
                controller.CameraPos -= CameraPos;
            }

            cameraController.Anchor = orignalCameraProperty.Item1;
            cameraController.ZoomMin = orignalCameraProperty.Item2;
            cameraController.ZoomMax = orignalCameraProperty.Item3;
            cameraController.ZoomActionAlias = orignalCameraProperty.Item4;
            cameraController.ActiveMotor.Distance = orignalCameraProperty.Item5;
            cameraController.enabled = true;
            for (int i = 0; i < Controller.Unit.Count; i++)
            {
                var unit = Controller.Unit[i].Object;
                unit?.Destroy();
                Controller.Unit[i].Buffer.Dispose();
                Controller.Unit[i].AI?.Dispose();
            }
            for (int i = 0; i < Controller.DeadUnit.Count; i++)
            {
                var unit = Controller.DeadUnit[i].Object;
                unit?.Destroy();
                Controller.DeadUnit[i].Buffer.Dispose();
                Controller.DeadUnit[i].AI?.Dispose();
            }

            areaRoot.Destroy();
            areaObjects.Clear();

            if (BattleBehaviourGraph.SharedVariables != null)
            {
                BattleBehaviourGraph.SharedVariables.Clear();
                BattleBehaviourGraph.SharedVariables = null;
            }

            if (controller != null)
            {
                controller.Dispose();
            }
        }

        /// <summary>
        /// Update returns early while there are no player units, but only after the indicator has
        /// been rotated.
        /// </summary>
        private void Update()
        {
            if (battlefieldIndicator)
            {
                battlefieldIndicator.transform.Rotate(Vector3.up, indicatorRotateSpeed * Time.deltaTime);

                if (controller[Party.Player] == null || controller[Party.Player].Count == 0)
                {
                    return;
                }

                // The chosen unit has the smallest gap to the battle edge, which is the player
                // unit farthest from the centre.
                BattleUnit target = controller[Party.Player].MinByNonAlloc(unit => Config.Radius - unit.Position.HorizontalDistance(Config.Position));

                float distance = Config.Radius - target.Position.HorizontalDistance(Config.Position);
                // The gap is mapped from limit→0 onto 0→1, then scaled to the alpha limit. With a
                // limit of 4 and a gap of 1 this gives 0.75, and 0.75 × 0.3 = 0.225. A unit
                // outside the radius has a negative gap, which clamps to the full limit.
                distance = Mathf.InverseLerp(indicatorDistanceLimit, 0, distance);
                distance = Mathf.Lerp(0, indicatorAlphaLimit, distance);

                // Renderer.material gives this renderer its own material instance, so only the
                // indicator's tint changes.
                Color color = battlefieldRenderer.material.GetColor(tintColorId);
                color.a = distance;
                battlefieldRenderer.material.SetColor(tintColorId, color);
            }
        }

        /// <summary>
        /// Send Event
        /// </summary>
        /// <param name="itemEx"></param>
        internal void OnUseItem(InventoryEx itemEx)
        {
            // With no AP left the request is silently ignored. With some AP but less than the item
            // cost, a message is printed instead.
            if (this.Controller.Current.AP <= 0)
            {
                return;
            }
            if (this.Controller.Current.AP < this.Controller.Current.UseItemAP)
            {
                this.Controller.Print(this.Controller.Current, "MsgAPNotEnough");
                return;
            }
            this.Controller.CreateInventoryEvent(this.Controller.Current, Vector3.zero, itemEx);
            this.SendEvent(USE_ITEM);
        }

        internal void PrepareUseSkill(ISkillNode skill)
        {
            // The Unity bool test rules out an Attack component that has been destroyed. The skill
            // is switched before CHANGE_SKILL is sent, so the next state sees the new skill.
            if (GetComponent<Attack>() is Attack attack && attack)
            {
                attack.ChangeSkill(skill);
                this.SendEvent(CHANGE_SKILL);
            }
            else
            {
                Logger.LogError("找不到 Attack 狀態 !!");
            }
        }

        private void PrepareMove()
        {
            // A path needs at least a start and one more point, and a dead unit never moves.
            if (this.Controller.Current.HP <= 0 || GetComponent<Move>().path.Count < 2)
            {
                return;
            }
            this.SendEvent(MOVE);
        }

        internal async void OpenUI(BattleController controler)
        {
            // ui is assigned before the await so that unit creation in the same frame can create
            // HP widgets. The event hooks attach after one await.
            ui = uiManager.Open<UIBattle>();
            await 0;

            ui.Rest += Rest;
            ui.Waiting += Waiting;
            ui.UseAI += GetAI;
            ui.ItemSelection += OnItemSelection;
            ui.UseItem += OnUseItem;
            ui.ForceFinish += ForceFinish;
            ui.PrepareMove += PrepareMove;
            ui.SkillShortcut += OnSkillShortcut;
            ui.PrepareSkillUse += PrepareUseSkill;
            ui.InvSkill_Close += OnCloseInv_Skill;
            ui.Overlay += OnOverlay;
            ui.UpadteBattlePosition += CameraPos;

            ui.Controller = controller;
            ui.BattleFSM = this;
        }

        /// <summary>
        /// This unsubscribes the handlers and then closes the battle window.
        /// </summary>
        internal void CloseUI()
        {
            ui.UseAI -= GetAI;
            ui.Rest -= Rest;
            ui.ItemSelection -= OnItemSelection;
            ui.UseItem -= OnUseItem;
            ui.ForceFinish -= ForceFinish;
            ui.PrepareMove -= PrepareMove;
            ui.PrepareSkillUse -= PrepareUseSkill;
            ui.SkillShortcut -= OnSkillShortcut;
            ui.InvSkill_Close -= OnCloseInv_Skill;
            ui.Overlay -= OnOverlay;
            ui.UpadteBattlePosition -= CameraPos;

            ui?.Close();
        }

        [Button]
        public void ForceFinish()
        {
            SendEvent(FORCE_FINISH);
        }

        /// <summary>
        /// The waiting flag is cleared before FINISHED, so the unit's turn ends as a rest.
        /// </summary>
        public void Rest()
        {
            controller.Current.IsWaiting = false;
            SendEvent(FINISHED);
        }

        public void Waiting()
        {
            // The turn ends only when the controller accepts the wait.
            if (controller.Waiting())
            {
                SendEvent(FINISHED);
            }
        }

        private void OnCloseInv_Skill()
        {
            // Closing the panel finishes only from item or skill selection. In any other state it
            // does nothing.
            if (enabledState is ItemSelection || enabledState is ChangeSkill)
            {
                SendEvent(FINISHED);
            }
        }

        private void OnOverlay()
        {
            // The overlay can only be opened on a turn the player controls.
            if (!IsAI)
            {
                SendEvent(OPEN_OVERLAY);
            }
        }

        public void CameraPos(Vector3 pos)
        {
            // Each call starts a new 0.5-second DOTween move of the camera target.
            cameraTarget.DOMove(pos, 0.5f);
        }

        /// <summary>
        /// This toggles item selection: it opens from Idle or ChangeSkill and closes from
        /// ItemSelection.
        /// </summary>
        public void OnItemSelection()
        {
            if (enabledState is Idle || enabledState is ChangeSkill)
            {
                SendEvent(USE_ITEM);
            }
            else if (enabledState is ItemSelection)
            {
                SendEvent(FINISHED);
            }
        }

        /// <summary>
        /// This mirrors OnItemSelection for the skill panel: it opens from Idle or ItemSelection
        /// and closes from ChangeSkill.
        /// </summary>
        public void OnSkillShortcut()
        {
            if (enabledState is Idle || enabledState is ItemSelection)
            {
                SendEvent(OPEN_SKILL_UI);
            }
            else if (enabledState is ChangeSkill)
            {
                SendEvent(FINISHED);
            }
        }

        internal void OnEndBattle()
        {
            EndBattle?.Invoke(this.result);
        }

        /// <summary>
        /// These are inspector fields for the test buttons below. The indexes point into
        /// Controller.Unit, and an index out of range throws.
        /// </summary>
        [Header("GetPointTest")]
        [SerializeField]
        private float minRange;

        [SerializeField]
        private float maxRange = 3f;

        [SerializeField]
        private int attackerIndex;

        [SerializeField]
        private int targetIndex;

        IList<PointInfo> info;

        [Button]
        public void GetPoint()
        {
            if (info != null)
            {
                info.Clear();
            }
            BattleUnit attacker = Controller.Unit[attackerIndex];
            BattleUnit target = Controller.Unit[targetIndex];

            info = attacker.AI.GetPositionInfo((minRange, maxRange), target);
            Logger.Log("Point Count = " + info.Count);
        }

        [Button]
        public void AddHatred()
        {
            BattleUnit target = Controller.Unit[targetIndex];
            controller[Party.Enemy].ForEach((BattleUnit unit) =>
            {
                if (unit.AI is IHatredAI hatred)
                {
                    hatred.AddHatred(target, 100);
                }
            });
        }

        List<Vector3> p = new List<Vector3>();

        /// <summary>
        /// Nothing is drawn until GetPoint has filled info. Each candidate point is drawn as a red
        /// sphere.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (info == null)
            {
                return;
            }
            Gizmos.color = Color.yellow;
            for (int i = 0; i < p.Count; i++)
            {
                Gizmos.DrawSphere(p[i], 0.1f);
            }

            Gizmos.color = Color.red;
            for (int i = 0; i < info.Count; i++)
            {
                Gizmos.DrawSphere(info[i].position, 0.15f);
            }
        }

        [SerializeField]
        private HurtType hurtType;

        [SerializeField]
        private string buffId;

        /// <summary>
        /// These buttons act on the controller's current unit and throw if there is none.
        /// </summary>
        [Button]
        public void CheckWeapon()
        {
            controller.Current.WeaponCheckPose(hurtType);
        }

        [Button]
        public void AddBuff()
        {
            controller.Current.AddBuff(buffId);
        }

        [SerializeField]
        private string talkId;

        [Button]
        public void Talk()
        {
            // The talk goes through the controller with no callback.
            controller.Talk(talkId, null);
        }

        [Button]
        public void RemoveBuff()
        {
            controller.Current.RemoveBuff(buffId);
        }

        [SerializeField]
        private string animationName;

        [Button]
        public void PlayerAnimation()
        {
            controller.Current.PlayAnimation(animationName);
        }

        [SerializeField]
        private GameDifficulty difficulty;

        [Button]
        public void SetDifficulty()
        {
            // This changes the difficulty of the running battle only. The player's saved setting
            // that Start copied is left as it was.
            controller.GameDifficulty = difficulty;
        }
    }
}
