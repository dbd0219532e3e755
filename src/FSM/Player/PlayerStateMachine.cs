/*
 * Drives the player character through a behaviour state machine. It turns input, physics probes
 * and character stats into movement, jumping and interaction. Awake builds the friction materials
 * and fetches Thrust. Initialize binds to the player character's property changes. The Start
 * coroutine waits for the tagged Player object, caches its components, sends FINISHED and starts a
 * 0.3 s nearby-entity scan. Each FixedUpdate refreshes the ground and water flags and the move
 * speed, then applies the active PlayerState's horizontal velocity to the Rigidbody. Input
 * handlers pass keys to that state and then handle shared keys themselves. Pause and Resume toggle
 * input, scanning and friction, and the nested SlopeDetection supplies a debounced slope flag.
 */
namespace Fenratro.FSM.Player
{
    using Artemis;
    using BehaviourMachine;
    using FileHelpers.Events;
    using Fenratro.Controller;
    using Fenratro.Data;
    using Fenratro.Events;
    using Fenratro.Features;
    using Fenratro.Features.Wearing;
    using Fenratro.UI;
    using Fenratro.Utility;
    using HighlightingSystem;
    using MoreLinq;
    using Ninject;
    using RootMotion.FinalIK;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;
    using Object = UnityEngine.Object;

    /// <summary>
    /// Serves as the input target, pushed onto Game.Input in Resume and popped in Pause, and as the
    /// player's position source through IPlayerInfo. Its tuning fields and its Rotate, Jump and
    /// Check helpers are internal and are not used by the class's own event flow alone.
    /// </summary>
    public class PlayerStateMachine : GameStateMachine, IPlayerInfo, IControllable
    {
        /// <summary>
        /// Injected properties can be set from outside but are only read inside this class.
        /// Character supplies the stats, Resource loads the animation clips and InputManager holds
        /// the UI-mode flag.
        /// </summary>
        [Inject] public CharacterManager Character { set; private get; }
        [Inject] public Fenratro.Resource.IResourceProvider Resource { set; private get; }
        [Inject] public InputManager InputManager { set; private get; }

        /// <summary>
        /// Event names passed to SendEvent to trigger transitions. Of these, this class itself
        /// sends only FINISHED, EMPTY, EMPTY_FINISHED, STEAL, JUMP and FALL.
        /// </summary>
        public const string MOVE = "MOVE";
        public const string FINISHED = "FINISHED";

        public const string EMPTY = "EMPTY";
        public const string STEAL = "STEAL";

        public const string FALL = "FALL";
        public const string JUMP = "JUMP";
        public const string BRAKES = "BRAKES";
        public const string SWIM = "SWIM";
        public const string WATER = "WATER";
        public const string EMPTY_FINISHED = "EMPTY_FINISHED";
        /// <summary>
        /// Raised by OnPlayerFalled with the fall height, or 0 when no height is given.
        /// </summary>
        public FloatEvent Falled;
        /// <summary>
        /// Found by tag in Start and null until then. Forward and Position log an error and return
        /// Vector3.zero while it is null.
        /// </summary>
        public GameObject Player { get; set; }
        private GameObject MainCamera { get; set; }

        [SerializeField]
        [Header("Properties")]
        [DisplayName("旋轉速度")]
        internal float rotateSpeed = 20f;

        /// <summary>
        /// Lerped 10% of the way toward the current speed cap on each grounded fixed step. From 5
        /// toward a cap of 8 it becomes 5.3, then 5.57. Jump divides it by forward1stSpeedMax, and
        /// OnMove scales the animation speed with it.
        /// </summary>
        [DisplayName("目前速度")]
        [SerializeField] internal float currentMoveSpeed = 5f;

        [DisplayName("行走速度")]
        [SerializeField] internal float forwardWalkSpeed = 2.5f;

        /// <summary>
        /// Copied into forward1stSpeedMax each time AddSpeed is pressed, so any change made to the
        /// cap elsewhere is undone on the next press.
        /// </summary>
        [DisplayName("原始一段跑速")]
        [SerializeField] internal float orignalForwardRunSpeed = 6.1f;

        /// <summary>
        /// Cap used when Thrust is not in its Consume status. forward2ndSpeedMax is the cap while
        /// it is.
        /// </summary>
        [DisplayName("一段跑最大速度")]
        [SerializeField] internal float forward1stSpeedMax = 5f;

        [DisplayName("二段跑最大速度")]
        [SerializeField] internal float forward2ndSpeedMax = 8f;

        [SerializeField] internal float jumpMoveSpeed = 5f;

        /// <summary>
        /// Base upward force for Jump, scaled by clampJumpForce and applied in jumpForceMode.
        /// </summary>
        [DisplayName("跳躍力量")]
        [SerializeField] internal float jumpForce = 300f;

        /// <summary>
        /// Multiplies the whole Rigidbody velocity at take-off, together with the qinggong bonus.
        /// </summary>
        [DisplayName("水平跳躍加成")]
        [SerializeField] internal float horizontalJumpForce = 1f;

        /// <summary>
        /// Weight of the speed-ratio term in Jump. At 0.3, running 60% above forward1stSpeedMax
        /// adds 18% jump force before the qinggong bonus.
        /// </summary>
        [DisplayName("垂直跳躍加成")]
        [SerializeField] internal float verticalJumpForce = 0.3f;

        /// <summary>
        /// Per-step downward velocity added while grounded, per unit of height above the highest
        /// ground hit.
        /// </summary>
        [DisplayName("黏在地板上的力量")]
        [SerializeField] internal float downForce = 4f;

        [DisplayName("跳躍模式")]
        [SerializeField] internal ForceMode jumpForceMode;

        [DisplayName("跳躍前方限制")]
        [SerializeField] internal float jumpForwardLimit = 0.2f;

        /// <summary>
        /// Copied into SlopeDetection.slopeLimit once in Start, so later edits have no effect on
        /// the running detector.
        /// </summary>
        [DisplayName("斜坡角度限制")]
        [SerializeField] internal float slopeDegreeLimit = 60f;

        /// <summary>
        /// Multiplier on Physics.gravity, added as a force on every fixed step that is not a
        /// grounded non-jump step.
        /// </summary>
        [DisplayName("重力影響參數")]
        [SerializeField] internal float gravityFactor = 1.5f;

        [DisplayName("要播放煞車動作的速度")]
        [SerializeField] internal float brakesSpeed = 0.75f;

        /// <summary>
        /// Length of the downward ray in CheckSwim. Ground beyond this distance counts as deep
        /// enough to swim.
        /// </summary>
        [DisplayName("要游泳的水深")]
        [SerializeField] internal float swimWaterDepth = 0.8f;

        [SerializeField] internal float forwardThreshold = 0.1f;
        [SerializeField] internal float forwardRaycastDistance = 1f;
        /// <summary>
        /// Not the cast radius, which is collider.radius. It is added to forwardRadiusLimit to give
        /// the clearance kept in CheckForwardResistenceVector.
        /// </summary>
        [SerializeField] internal float forwardRaycastRadius = 0.5f;
        [SerializeField] internal float forwardRaycastHeight = 1f;
        [SerializeField] internal float backward = 0.2f;
        [SerializeField] internal float forwardRadiusLimit = 0.05f;

        /// <summary>
        /// The three serialized materials and pauseFriction are replaced with new instances in
        /// Awake, so inspector assignments are overwritten.
        /// </summary>
        [DisplayName("移動摩擦力")]
        [SerializeField] internal PhysicMaterial moveFriction;

        [DisplayName("Idle 摩擦力")]
        [SerializeField] internal PhysicMaterial idleFriction;

        [DisplayName("掉落摩擦力")]
        [SerializeField] internal PhysicMaterial fallFriction;

        [DisplayName("暫停狀態機的摩擦力")]
        internal PhysicMaterial pauseFriction;

        /// <summary>
        /// Fixed buffer for SphereCastNonAlloc. At most 10 forward hits are recorded, and only the
        /// first forwardHitCount entries are valid.
        /// </summary>
        internal RaycastHit[] forwardHit = new RaycastHit[10];

        [Header("Forward Collision")]
        [SerializeField] internal LayerMask forwardMask;

        /// <summary>
        /// Set by CheckForward. CheckForwardResistenceVector reads it, so call CheckForward first
        /// in the same step.
        /// </summary>
        internal int forwardHitCount;
        internal Ray forwardRay;

        /// <summary>
        /// Margin used by CheckGround. A ground point may sit up to this far below the Rigidbody
        /// position and still count as grounded.
        /// </summary>
        [SerializeField] internal float groundThreshold = 0.25f;
        [SerializeField] internal float groundRaycastDistance = 1f;
        [SerializeField] internal float groundRaycastRadius = 0.1f;

        [Header("Ground Collision")]
        [SerializeField] internal LayerMask groundMask;

        internal int groundHitCount;
        internal RaycastHit[] groundHit = new RaycastHit[10];
        /// <summary>
        /// Its direction stays fixed downward. Its origin is set only in CheckGround, and
        /// CheckWater casts from that same origin.
        /// </summary>
        internal Ray groundRay = new Ray { direction = Vector3.down };

        [Header("Water Detection")]
        [SerializeField] internal LayerMask waterLayer;
        /// <summary>
        /// Filled by CheckWater with the hit from the last water sphere cast.
        /// </summary>
        internal RaycastHit waterHit;

        /// <summary>
        /// The Player object's Rigidbody, assigned in Start. FixedUpdate, Jump and the Check
        /// methods all act on it.
        /// </summary>
        internal Rigidbody target;

        /// <summary>
        /// Fetched in Awake from this GameObject. OnQinggongNeigoneChange sets its ground-layer
        /// flag and maximum time, FixedUpdate reads its status, and Pause and Resume disable and
        /// enable it.
        /// </summary>
        internal Thrust thrust;

        #region 自訂屬性
        [DisplayName("衝刺")]
        [Header("其他")]
        [SerializeField] internal bool isThrust = false;

        /// <summary>
        /// Set by the AutoRun key and cleared by any non-zero move input or by StopMoving. While
        /// set, a zero move input is turned into full forward.
        /// </summary>
        [DisplayName("自動前進")]
        [SerializeField] internal bool isAutoRun = false;

        /// <summary>
        /// Set when a steal starts. While true, the next key down or up is swallowed and a 0.1 s
        /// timer clears the flag.
        /// </summary>
        [DisplayName("偷竊")]
        [SerializeField] internal bool isSteal;

        [DisplayName("提示藥草")]
        [SerializeField]
        internal bool isShowHerb;

        /// <summary>
        /// Refreshed by CheckGround on each fixed step once a state is active.
        /// </summary>
        [DisplayName("在地板上")]
        [SerializeField] internal bool isGrounded;

        [DisplayName("在水中")]
        [SerializeField]
        internal bool isWater;

        [DisplayName("在斜坡上")]
        [SerializeField]
        internal bool isSlope { get => slopeDetection.isDelaySlope; }

        /// <summary>
        /// An entity nearer than this, in metres from the player, makes isCloseEntity true.
        /// Confirm, Ambush and Steal require that.
        /// </summary>
        [DisplayName("可進行互動的距離")]
        [SerializeField] float actionDistance = 2.5f;

        /// <summary>
        /// Margin in pixels around the screen within which an entity's top point still counts as on
        /// screen.
        /// </summary>
        [DisplayName("螢幕內顯示可互動物件的誤差值")]
        [SerializeField] float screenOffset = 50f;

        #endregion

        internal Vector3 slopeNormal { get => slopeDetection.slopeNormal; }
        SlopeDetection slopeDetection;

        internal CapsuleCollider collider;

        internal Animator animator;

        internal GrounderFBBIK groundIK;

        internal FullBodyBipedIK bodyIK;

        private WaterRipple waterRipple;

        private PositionComponent positionComponent;

        /// <summary>本機相機的操控</summary>
        public com.ootii.Input.UnityInputSource CameraInputSourse { get; private set; }

        /// <summary>
        /// Candidates for interaction, added and removed by OnPlayerEnter and OnPlayerLeave. Being
        /// a set, adding an entity twice has no effect.
        /// </summary>
        internal HashSet<Entity> NearEntities { get; private set; }

        internal Entity NearestEntity { get; private set; }

        internal bool isCloseEntity { get; private set; }

        /// <summary>
        /// Set in OnEnableState. It is null when the enabled child is not a PlayerState, and
        /// FixedUpdate then skips all physics except the position sync.
        /// </summary>
        public PlayerState currentState;

        [HideInInspector]
        public Vector3 Forward
        {
            get
            {
                if (Player == null)
                {
                    Logger.LogError("Get player forward fail!");
                    return Vector3.zero;
                }
                return Player.transform.forward;
            }
        }

        /// <summary>
        /// Returns the ground hit with the highest point. With hits at y 0.1 and 0.3 it returns the
        /// 0.3 one. With no hits it returns a default hit whose point.y is float.MinValue.
        /// </summary>
        public RaycastHit FirstHit
        {
            get
            {
                var hit = new RaycastHit { point = Vector3.up * float.MinValue };
                for (int i = 0; i < groundHitCount; i++)
                {
                    if (groundHit[i].point.y > hit.point.y)
                    {
                        hit = groundHit[i];
                    }
                }
                return hit;
            }
        }

        /// <summary>
        /// Returns the ground hit with the smallest cast distance. With no hits the result has
        /// distance float.MaxValue.
        /// </summary>
        public RaycastHit ClosetHit
        {
            get
            {
                var hit = new RaycastHit { distance = float.MaxValue };
                for (int i = 0; i < groundHitCount; i++)
                {
                    if (groundHit[i].distance < hit.distance)
                    {
                        hit = groundHit[i];
                    }
                }
                return hit;
            }
        }

        [HideInInspector]
        public string Id => GameConfig.PlayerTag;

        [HideInInspector]
        public string Name => "現在位置";

        [HideInInspector]
        public Vector3 Position
        {
            get
            {
                if (Player == null)
                {
                    Logger.LogError("Get player position fail!");
                    return Vector3.zero;
                }
                return Player.transform.position;
            }
        }

        /// <summary>
        /// Setting it also enables or disables the HighlightingRenderer on the main camera, when
        /// one exists.
        /// </summary>
        private bool IsShowHerb
        {
            set
            {
                isShowHerb = value;
                var highlightingRenderer = Camera.main.GetComponent<HighlightingRenderer>();
                if (highlightingRenderer != null) highlightingRenderer.enabled = value;
            }
            get => isShowHerb;
        }

        private UITargetEntity ui;

        private Utility.LogTimer findEntityTimer;

        Coroutine findEntityCoroutine;

        /// <summary>
        /// Builds the physics materials in code. Move and Fall have zero friction and bounce with
        /// Minimum combine, so contacts get zero friction whatever the other collider has. Idle
        /// uses friction 1, and Pause uses 100 to pin the body in place.
        /// </summary>
        private void Awake()
        {
            #region 初始化
            idleFriction = new PhysicMaterial
            {
                name = "Idle",
                dynamicFriction = 1f,
                staticFriction = 1f,
            };
            moveFriction = new PhysicMaterial
            {
                name = "Move",
                dynamicFriction = 0f,
                staticFriction = 0f,
                frictionCombine = PhysicMaterialCombine.Minimum,
                bounciness = 0f,
                bounceCombine = PhysicMaterialCombine.Minimum
            };
            fallFriction = new PhysicMaterial
            {
                name = "Fall",
                dynamicFriction = 0f,
                staticFriction = 0f,
                frictionCombine = PhysicMaterialCombine.Minimum,
                bounciness = 0f,
                bounceCombine = PhysicMaterialCombine.Minimum
            };
            pauseFriction = new PhysicMaterial
            {
                name = "Pause",
                dynamicFriction = 100f,
                staticFriction = 100f,
            };
            thrust = GetComponent<Thrust>();
            #endregion
        }

        private Character playerCharacter;
        /// <summary>
        /// Removes the handler from any previously bound character before binding the current one,
        /// so repeated initialisation leaves one subscription. It then runs the handler once so the
        /// current stats apply immediately.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            if(playerCharacter != null) { 
                playerCharacter.PropertyChanged -= OnPropChange;
            }
            playerCharacter = Character[GameConfig.PlayerTag];
            playerCharacter.PropertyChanged += OnPropChange;
            OnPropChange(playerCharacter, null);
        }

        /// <summary>
        /// Ignores which property changed. Any change reapplies both qinggong and neigong.
        /// </summary>
        private void OnPropChange(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            int qinggong = playerCharacter.Data[CharacterProperty.Qinggong].Value;
            int neigong = playerCharacter.Data[CharacterProperty.Neigong].Value;
            OnQinggongNeigoneChange(qinggong, neigong);
        }

        /// <summary>
        /// A qinggong of 70 or more switches on Thrust's ground-layer change and the faster run
        /// clips. The thrust time is 3 + neigong × 0.17, so neigong 50 gives 11.5.
        /// </summary>
        private void OnQinggongNeigoneChange(int qinggong, int neigong)
        {
            thrust.changeGroundLayer = qinggong >= 70;
            thrust.SetMaxTime(3 + neigong * 0.17f);

            // 輕功調整
            var (sprint, turnRight, turnLeft) = GetAnimation("ml_run002","ml_run002TurnRight001", "ml_run002TurnLeft001");
            if (qinggong >= 70)
                (sprint, turnRight, turnLeft) = GetAnimation("ml_run003", "ml_run003TurnRight001", "ml_run003TurnLeft001");
            // The override keys stay the ml_run002 state names; only the clips behind them change.
            // The animation component is assigned in Start.
            animation.OverrideAnimaiton(new[] {
                ( PlayerAnimationComponent.State.ml_run002.ToString(), sprint),
                ( PlayerAnimationComponent.State.ml_run002TurnRight001.ToString(), turnRight),
                ( PlayerAnimationComponent.State.ml_run002TurnLeft001.ToString(), turnLeft)
            });
        }

        (AnimationClip,AnimationClip,AnimationClip) GetAnimation(string sprint, string turnRight, string turnLeft)
        {
            // The tuple is built as (sprint, turnRight, turnLeft), matching how the caller
            // unpacks it.
            return (
                Resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + sprint + ".anim"),
                Resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + turnRight + ".anim"),
                Resource.Load<AnimationClip>(GameConfig.NpcAnimationPath + turnLeft + ".anim")
                );
        }

        internal PlayerAnimationComponent animation;

        /// <summary>
        /// Runs as a coroutine so it can wait across frames for the tagged Player object before
        /// caching its components.
        /// </summary>
        private IEnumerator Start()
        {
            NearEntities = new HashSet<Entity>();
            MainCamera = Game.CameraController.Camera.gameObject;
            ui = Game.UI.Open<UITargetEntity>();

            var playerEntiy = Game.EntityManager.GetPlayerEntity();
            animation = playerEntiy.GetComponent<PlayerAnimationComponent>();
            positionComponent = playerEntiy.GetComponent<PositionComponent>();
            // This waits one frame at a time until an object tagged Player exists.
            while (Player == null)
            {
                Player = GameObject.FindGameObjectWithTag("Player");
                if (Player == null) yield return null;
            }
            if (Player != null)
            {
                Game.CameraController.Anchor = Player.transform;
                groundIK = Player.GetComponentInChildren<GrounderFBBIK>();
                bodyIK = Player.GetComponentInChildren<FullBodyBipedIK>();
                collider = Player.GetComponent<CapsuleCollider>();
                animator = Player.GetComponentInChildren<Animator>();
                target = Player.GetComponent<Rigidbody>();

                waterRipple = Player.GetComponent<WaterRipple>();

                slopeDetection = collider.gameObject.AddComponent<SlopeDetection>();
                slopeDetection.slopeLimit = slopeDegreeLimit;

                // Both IK components follow the graphics setting. Resume later reapplies the same
                // setting through AvatarComponent.
                groundIK.enabled = bodyIK.enabled = Game.Setting.Graphics.PlayerIK;

                // Sent only after the Rigidbody, collider, animator and slope detector are cached,
                // since the states' physics depend on them.
                SendEvent(FINISHED);

                // A saved position of exactly Vector3.zero is treated the same as having no saved
                // position.
                if (Game.PlayData.PlayerPostioion != Vector3.zero)
                {
                    Player.transform.position = Game.PlayData.PlayerPostioion;
                    Player.transform.eulerAngles = 
                        new Vector3(0f, Game.PlayData.PlayerDirection, 0f);
                }
            }

            CameraInputSourse = FindObjectOfType<com.ootii.Input.UnityInputSource>();
            // Starts the nearby-entity scan 0.3 s from now, repeating every 0.3 s. Pause cancels
            // it and Resume restarts it.
            InvokeRepeating(nameof(FindNearestEntity), 0.3f, 0.3f);
        }

        /// <summary>
        /// Keeps a fixed order. It syncs the position, probes ground and then water (CheckWater
        /// needs the ray origin set by CheckGround), updates the animation, eases the speed,
        /// applies velocity and then adds ground pull or gravity.
        /// </summary>
        private void FixedUpdate()
        {
            if (positionComponent != null)
            {
                positionComponent.Position = target.position;
                positionComponent.Forward = target.transform.forward;
            }
            if (currentState == null) return;

            isGrounded = CheckGround();
            isWater = CheckWater();

            animation.Grounded = isGrounded;
            if (waterRipple != null) waterRipple.isGround = isGrounded;

            animation.AirHeight = currentState.AirHeight;
            animation.Upside = target.velocity.y;

            // Outside Fall, Jump and BeginJump the speed eases toward its cap. During those states
            // it is held, so the take-off speed is kept through the air.
            if (!(currentState is Fenratro.FSM.Player.Fall) &&
               !(currentState is Fenratro.FSM.Player.Jump) &&
               !(currentState is Fenratro.FSM.Player.BeginJump))
            {
                currentMoveSpeed = Mathf.Lerp(currentMoveSpeed,
                thrust.status == Thrust.Status.Consume ? forward2ndSpeedMax : forward1stSpeedMax,
                0.1f);
            }

            // Only x and z come from the state. The vertical component is kept from physics, so
            // gravity, jumps and the ground pull still act.
            Vector3 velocity = target.velocity;
            velocity.x = currentState.velocity.x;
            velocity.z = currentState.velocity.z;
            target.velocity = velocity;

            // Pulls the body toward the highest ground hit in proportion to its height above it.
            // At 0.2 above with downForce 4, each step adds −0.8 to vertical velocity. A negative
            // height pushes it up instead.
            if (isGrounded && !(enabledState is Fenratro.FSM.Player.Jump))
            {
                float rayDistance = target.position.y - FirstHit.point.y;
                target.velocity += Vector3.down * downForce * rayDistance;
            }
            else
            {
                target.AddForce(Physics.gravity * gravityFactor);
            }

            if (positionComponent != null)
            {
                positionComponent.Position = target.position;
                positionComponent.Forward = target.transform.forward;
            }
        }

        /// <summary>
        /// 如程式結束
        /// </summary>
        private void OnApplicationQuit()
        {
            // Stops the repeating entity scan before closing the target UI.
            CancelInvoke();
            ui?.Close();
        }

        /// <summary>
        /// Chooses the nearest entity in NearEntities that has a clear line of sight and is on
        /// screen. It then updates the target UI and isCloseEntity. It skips scanning while the
        /// machine is in EmptyState or SchedulerMove.
        /// </summary>
        private void FindNearestEntity()
        {
            if (enabledState is EmptyState || enabledState is SchedulerMove) return;
            if (enabledState.GetType() == typeof(EmptyState)) return;

            if (enabledState.GetType() == typeof(SchedulerMove)) return;

            isCloseEntity = false;
            if (NearEntities.Count > 0)
            {
                Entity nearest = null;
                float nearestDistance = float.MaxValue;

                foreach (var entity in NearEntities)
                {
                    try
                    {
                        var positionComp = entity.GetComponent<PositionComponent>();
                        var targetVector = positionComp.Position - Player.transform.position;
                        var distance = targetVector.magnitude;

                        if (distance < nearestDistance)
                        {
                            // Casts from the player's position raised by
                            // GameConfig.NpcCapsuleHeight toward the entity, for exactly the
                            // entity's distance, against forwardMask.
                            Ray ray = new Ray(Player.transform.position + Vector3.up * GameConfig.NpcCapsuleHeight, targetVector);
                            var blocked = Physics.Raycast(ray, out RaycastHit hit, distance, (int)forwardMask);

                            // The entity counts as visible when nothing is hit, or when the hit
                            // transform sits exactly at the entity's position.
                            if (!blocked || hit.transform.position.Equals(positionComp.Position))
                            {
                                Vector3 viewportPoint = Camera.main.WorldToScreenPoint(
                                     positionComp.GetTopPoint()); // 座標要加上部的座標
                                // Rect takes x, y, width and height. With width 1920 and offset
                                // 50, x may range from −50 to 1920.
                                var screenLimit = new Rect(-screenOffset, -screenOffset,
                                     Screen.width + screenOffset, Screen.height + screenOffset);
                                var inScreen = screenLimit.Contains(viewportPoint);

                                if (inScreen)
                                {
                                    nearestDistance = distance;
                                    nearest = entity;
                                }
                            }
                        }
                    }
                    catch (NullReferenceException nullE)
                    {
                        NearEntities.Remove(entity);
                        Logger.LogError("移除有問題的Entity. 詳細訊息:" + nullE);
                    }
                    catch (Exception e)
                    {
                        Logger.LogError("不明原因，附近有Entity壞掉，詳細訊息: " + e);
                    }
                }
                if (nearest != null)
                {
                    // Calls ui.Show only when the nearest entity changes, but reports closeness to
                    // the UI on every scan.
                    if (nearest != NearestEntity)
                    {
                        NearestEntity = nearest;
                        ui.Show(NearestEntity);
                    }
                    if (nearestDistance < actionDistance)
                    {
                        isCloseEntity = true;
                    }
                    else
                    {
                        isCloseEntity = false;
                    }
                    ui.OnEntityClose(isCloseEntity);
                    return;
                }
            }

            // Reached when the set is empty or no entity was visible. It hides the UI and clears
            // the target.
            ui.Hide();
            NearestEntity = null;
        }

        internal void OnPlayerFalled(float height = 0f)
        {
            Falled?.Invoke(height);
        }

        public void OnPlayerEnter(Entity e)
        {
            NearEntities.Add(e);
        }

        /// <summary>
        /// Clears the target and hides the UI right away when the leaving entity is the current
        /// one, without waiting for the next scan.
        /// </summary>
        public void OnPlayerLeave(Entity e)
        {
            if (e == NearestEntity)
            {
                ui.Hide();
                NearestEntity = null;
            }
            NearEntities.Remove(e);
        }

        public void OnDrawGizmos()
        {
        }

        #region 控制用函式
        /// <summary>
        /// Hands input away and freezes the player. It stops scanning and thrust, sends FINISHED
        /// then EMPTY, zeroes the animation, velocity and camera stick, applies pauseFriction and
        /// switches on UI mode.
        /// </summary>
        public void Pause()
        {
            Game.Input.Pop(this);
            CancelInvoke();

            NearestEntity = null;
            isThrust = false;
            thrust.enabled = false;
            IsShowHerb = false;
            ui.Hide();

            SendEvent(FINISHED);
            SendEvent(EMPTY);
            currentState?.velocity.Set(0f, 0f, 0f);
            animation.Turn = 0f;
            animation.Forward = 0f;
            target.velocity = Vector3.zero;

            collider.material = pauseFriction;

            if (CameraInputSourse)
            {
                CameraInputSourse.RightJoyStickMove = Vector2.zero;
            }

            if (!InputManager.UIMode)
            {
                InputManager.UIMode = true;
            }
        }

        bool resuming;
        /// <summary>
        /// Sends EMPTY_FINISHED and restarts scanning and input. It sets resuming for 1 s, and all
        /// key handlers ignore input until then.
        /// </summary>
        public void Resume()
        {
            SendEvent(EMPTY_FINISHED);

            InvokeRepeating(nameof(FindNearestEntity), 0.3f, 0.3f);
            Game.Input.Push(this);
            if (CameraInputSourse)
            {
                CameraInputSourse.RightJoyStickMove = Vector2.zero;
            }

            var avatarComponent = Game.EntityManager.GetPlayerEntity().GetComponent<AvatarComponent>();
            avatarComponent.SetIK(Game.Setting.Graphics.PlayerIK);
            avatarComponent.SetDynaminBone(true);

            thrust.enabled = true; 

            resuming = true;
            StartCoroutine(WaitAndResume(1f, () =>
            {
                resuming = false;
            }));
        }


        private IEnumerator WaitAndResume(float sec, Action action)
        {
            yield return new WaitForSeconds(sec);
            action?.Invoke();
        }

        #endregion

        /// <summary>
        /// Keeps currentState in step with the enabled child. A child that is not a PlayerState
        /// leaves it null.
        /// </summary>
        protected override void OnEnableState(InternalStateBehaviour childState)
        {
            base.OnEnableState(childState);
            currentState = childState as PlayerState;
        }

        void ResuemState()
        {
            resuming = false;
        }

        #region 操控函式
        /// <summary>
        /// Does nothing while resuming. While stealing, the key only schedules isSteal to clear
        /// after 0.1 s. Otherwise the state receives the key first, then thrust, herb highlight,
        /// camera zoom and steal flags are released.
        /// </summary>
        public void OnKeyUp(InputEventArgs e)
        {
            if (resuming) return;

            if (isSteal)
            {
                new Timer(0.1f, () => { isSteal = false; }).Start();
                return;
            }

            currentState.OnKeyUp(e);
            switch (e.Key)
            {
                case Key.AddSpeed:
                    isThrust = false;
                    break;
                case Key.ShowHerb:
                    IsShowHerb = false;
                    break;
                case Key.LT:
                case Key.RT:
                    if (CameraInputSourse) CameraInputSourse.LTRTValue = 0f;
                    break;
                case Key.Steal:
                    isSteal = false;
                    break;
            }
        }

        private bool stealHintDelay;
        /// <summary>
        /// Follows the same resuming and stealing guards as OnKeyUp. It takes a screenshot if
        /// asked, passes the key to the state, handles the shared keys and finally updates the
        /// camera zoom.
        /// </summary>
        public void OnKeyDown(InputEventArgs e)
        {
            if (resuming) return;

            if (isSteal)
            {
                new Timer(0.1f, () => { isSteal = false; }).Start();
                return;
            }

            if (e.Key == Key.ScreenShot)
            {
                // The path is the parent folder of Application.dataPath joined with
                // ScreenShotPath, filled with the count padded to four digits (7 gives "0007").
                // Existing files are skipped by incrementing the count.
                var path = Path.GetDirectoryName(Application.dataPath) + "/" + string.Format(
                    GameConfig.ScreenShotPath, GameConfig.ScreenShotCount.ToString("0000"));
                var directory = Path.GetDirectoryName(path);
                if (!Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                while (File.Exists(path))
                {
                    GameConfig.ScreenShotCount += 1;
                    path = Path.GetDirectoryName(Application.dataPath) + "/" + string.Format(GameConfig.ScreenShotPath, GameConfig.ScreenShotCount.ToString("0000"));
                }
                ScreenCapture.CaptureScreenshot(path);
                GameConfig.ScreenShotCount++;
            }

            currentState.OnKeyDown(e);
            switch (e.Key)
            {
                case Key.Cancel:
                case Key.X:
                case Key.Y:
                case Key.Jump:
                    break;
                // With no target, break still reaches CameraControl, but a target that is too far
                // returns early and skips it. A successful action sets isBuzy for 1 s, which
                // blocks Steal.
                case Key.Confrim:
                    if (NearestEntity == null) break;
                    if (!isCloseEntity) return;

                    var uiTarget = Game.UI.Get<UITargetEntity>();
                    if (uiTarget != null)
                    {
                        uiTarget.ExecuteAction(NearestEntity);
                        isBuzy = true;
                        new Timer(1.0f, () => { BuzyReset(); }).Start();
                    }
                    break;
                // Also restores forward1stSpeedMax to orignalForwardRunSpeed.
                case Key.AddSpeed:
                    isThrust = true;
                    forward1stSpeedMax = orignalForwardRunSpeed;
                    break;
                case Key.AutoRun:
                    isAutoRun = true;
                    break;
                case Key.ShowHerb:
                    IsShowHerb = true;
                    break;
                case Key.System:
                    Game.UI.Open<UISystem>();
                    break;
                case Key.Ambush:
                    if (NearestEntity == null) break;
                    if (!isCloseEntity) return;
                    Game.Event.Send(new AmbushEventArgs { TargetEntity = NearestEntity });
                    break;
                // Ignored while busy. When the target is too far, a StealTooFar hint is sent at
                // most once every 3 s and the key returns without stealing.
                case Key.Steal:
                    if (NearestEntity == null) break;
                    if (isBuzy) return;
                    else if (!isCloseEntity)
                    {
                        if (!stealHintDelay)
                        {
                            stealHintDelay = true;
                            Game.Event.Send(new HintEventArgs
                            {
                                Type = HintType.StealTooFar
                            });
                            new Timer(3f, ()=> { stealHintDelay = false; }).Start();
                        }
                        return;
                    }
                    // The flag is set before the event is sent, so the following key down or up is
                    // swallowed and clears it.
                    isSteal = true;
                    Game.PlayerFSM.SendEvent(STEAL);
                    break;
                case Key.ShowCursor:
                    InputManager.UIMode = !InputManager.UIMode;
                    break;
            }

            CameraControl(e);
        }

        private bool isBuzy;

        /// <summary>
        /// Ignored while resuming. It passes only camera zoom handling.
        /// </summary>
        public void OnKeyHeld(InputEventArgs e)
        {
            if (resuming) return;
            CameraControl(e);
        }
        /// <summary>
        /// Any non-zero input cancels auto-run and leaves UI mode. A zero input during auto-run
        /// becomes (0, 1). The animation speed is the input length times currentMoveSpeed, so a
        /// diagonal (1, 1) at speed 5 gives about 7.07.
        /// </summary>
        public void OnMove(Vector2 direction)
        {
            if (direction != Vector2.zero)
            {
                isAutoRun = false;
                if (InputManager.UIMode) InputManager.UIMode = false;
            }
            else if (isAutoRun)
            {
                direction.y = 1f;
            }
            animation.Forward = direction.magnitude * currentMoveSpeed;
            currentState?.OnMove(direction);
        }
        public void OnRightStickMove(Vector2 direction)
        {
            if (CameraInputSourse)
            {
                CameraInputSourse.RightJoyStickMove = direction;
            }
        }

        public void OnMouseControl(bool isControl)
        {

        }
        #endregion

        /// <summary>
        /// Mouse events are ignored. LT sets 0.1 and RT sets −0.1 on the camera, other keys leave
        /// it unchanged, and OnKeyUp resets it to 0.
        /// </summary>
        private void CameraControl(InputEventArgs e)
        {
            if (CameraInputSourse && e.Type != InputType.Mouse)
            {
                float ltrtvalue = 0f;
                switch (e.Key)
                {
                    case Key.LT:
                        ltrtvalue = 0.1f;
                        break;
                    case Key.RT:
                        ltrtvalue = -0.1f;
                        break;
                }

                if (ltrtvalue != 0f)
                {
                    CameraInputSourse.LTRTValue = ltrtvalue;
                }
            }
        }

        private void BuzyReset()
        {
            isBuzy = false;
            Logger.Log("Set isBuzy " + isBuzy);
        }

        #region 其他函式
        /// <summary>依照攝影機轉向，把inputDir轉換為角色前方向量
        /// </summary>
        internal Vector3 GetForwardVector(Vector2 input)
        {
            // The camera's forward is flattened onto the ground plane and normalised before
            // scaling by input.y. The camera's right is added as is, scaled by input.x, so the
            // result's length depends on the input and on camera roll.
            Vector3 forward = MainCamera.transform.forward;
            forward = Vector3.ProjectOnPlane(forward, Vector3.up);
            forward = forward.normalized * input.y;
            forward += MainCamera.transform.right * input.x;
            return forward;
        }

        /// <summary>
        /// Cancels auto-run and thrust and stops the walk animation. Unlike Pause, it leaves the
        /// Rigidbody velocity, input stack and scanning untouched.
        /// </summary>
        internal void StopMoving()
        {
            isAutoRun = false;
            isThrust = false;
            animation.Forward = 0f;
            currentState?.velocity.Set(0f, 0f, 0f);

            if (CameraInputSourse)
            {
                CameraInputSourse.RightJoyStickMove = Vector2.zero;
            }

            if (!InputManager.UIMode)
            {
                InputManager.UIMode = true;
            }
        }

        /// <summary>
        /// 轉向量
        /// </summary>
        internal void Rotate(Vector3 vector)
        {
            // The step is fixedDeltaTime × angle × rotateSpeed, so at 0.02 s, 90° and speed 20 it
            // turns 36° this step. The dot with transform.right picks the direction, and
            // animation.Turn eases toward the signed step.
            float angle = Vector3.Angle(Player.transform.forward, vector);

            float deltaTime = Time.fixedDeltaTime * angle * rotateSpeed;
            if (Vector3.Dot(Player.transform.right, vector) > 0)
            {
                animation.Turn = Mathf.LerpAngle(animation.Turn, deltaTime, Time.fixedDeltaTime * rotateSpeed);
                Player.transform.Rotate(Vector3.up, deltaTime);
            }
            else
            {
                animation.Turn = Mathf.LerpAngle(animation.Turn, -deltaTime, Time.fixedDeltaTime * rotateSpeed);
                Player.transform.Rotate(Vector3.up, -deltaTime);
            }
        }

        public void FaceTo(Vector3 pos)
        {
            // The vertical part is dropped so the player turns only around the up axis.
            var toVector = pos - target.transform.position;
            toVector.y = 0f;
            target.transform.forward = toVector.normalized;
        }

        /// <summary>
        /// Does nothing when the entity or its PositionComponent is missing. It measures from the
        /// Rigidbody position.
        /// </summary>
        public void FaceTo(Entity entity)
        {
            if (entity == null) return;
            var position = entity.GetComponent<PositionComponent>();
            if (position == null) return;
            var toVector = position.Position - target.position;
            toVector.y = 0f;
            target.transform.forward = toVector.normalized;
        }



        internal void Jump()
        {
            // Qinggong is clamped to 50–100 and offset, giving 0–50. At 80 it is 30, so
            // qinggongAddPlus = 1 + 30 × 0.004 = 1.12. Below 50 the bonus is 1.
            int clampQing = Mathf.Clamp(playerCharacter.Data[CharacterProperty.Qinggong].Value, 50, 100)- 50;
            // 輕功基本 20 點 1 次
            float qinggongAddPlus = (1 + clampQing * 0.2f * 0.02f);

            // At speed 8 with a cap of 5: 1 + (1.6 − 1) × 0.3 × 1.12 ≈ 1.20, so the force is about
            // 360 for jumpForce 300. Speeds below the cap give a factor under 1.
            float clampJumpForce = (1 + (((currentMoveSpeed / forward1stSpeedMax) - 1) * verticalJumpForce) * qinggongAddPlus);

            // The whole current velocity, including any vertical part, is scaled here. The
            // vertical part is then replaced by the jump force, applied in the jump mode.
            Vector3 velocity = target.velocity;
            velocity *= horizontalJumpForce * qinggongAddPlus;
            velocity.y = 0f;
            target.velocity = velocity;
            target.AddForce(Vector3.up * jumpForce * clampJumpForce, jumpForceMode);

            // Sent after the force is applied, so the Jump state starts with the take-off velocity
            // already set.
            SendEvent(JUMP);
        }

        internal void Fall()
        {
            SendEvent(FALL);
        }
        #endregion

        #region 碰撞用函式
        /// <summary>
        /// Tests a sphere of the collider's radius resting at the Rigidbody position against
        /// groundMask, ignoring triggers.
        /// </summary>
        internal bool Check()
        {
            return Physics.CheckSphere(target.position + Vector3.up * collider.radius, collider.radius, groundMask.value, 
                QueryTriggerInteraction.Ignore);
        }

        /// <summary>
        /// 檢測是否落地
        /// </summary>
        internal bool CheckGround()
        {
            // With groundThreshold 0.25 and radius 0.3, the cast starts 0.55 above the feet and
            // travels 1.1 down. The player is grounded when the highest hit is above the feet
            // minus 0.25.
            var threshold = groundThreshold + collider.radius;
            groundRay.origin = target.position + Vector3.up * threshold;
            groundHitCount = Physics.SphereCastNonAlloc(groundRay, groundRaycastRadius,
                groundHit, threshold * 2, (int)groundMask, QueryTriggerInteraction.Ignore);
            if (groundHitCount > 0) return FirstHit.point.y - target.position.y > -groundThreshold;
            else return false;
        }
        /// <summary>
        /// 檢測是否在水中
        /// </summary>
        internal bool CheckWater()
        {
            // Uses groundRay with the origin set by the latest CheckGround, so that call must come
            // first within the step.
            var threshold = groundThreshold + collider.radius;
            return Physics.SphereCast(groundRay, groundRaycastRadius,out waterHit, threshold * 2, (int)waterLayer,
                QueryTriggerInteraction.Ignore);
        }

        internal bool CheckSwim()
        {
            // Returns true when no ground lies within swimWaterDepth below the Rigidbody position.
            bool isground = Physics.Raycast(target.position, Vector3.down, swimWaterDepth, (int)groundMask,
                QueryTriggerInteraction.Ignore);
            return !isground;
        }

        /// <summary>
        /// 檢查前方
        /// </summary>
        internal bool CheckForward()
        {
            // Casts a sphere of the collider's radius from forwardRaycastHeight along the body's
            // facing, using groundMask. It records hits in forwardHit for
            // CheckForwardResistenceVector.
            forwardRay.origin = target.position + Vector3.up * forwardRaycastHeight;
            forwardRay.direction = target.transform.forward;
            forwardHitCount = Physics.SphereCastNonAlloc(forwardRay, collider.radius,
                forwardHit, forwardRaycastDistance, groundMask.value,
                QueryTriggerInteraction.Ignore);
            return forwardHitCount > 0;
        }

        internal Vector3 CheckForwardResistenceVector(Vector3 dir, float speed = 0.0f)
        {
            return CheckForwardResistenceVector(target.position, dir, speed);
        }

        /// <summary>
        /// Sums a push-back from each recorded forward hit. The speed argument is not used in the
        /// calculation.
        /// </summary>
        internal Vector3 CheckForwardResistenceVector(Vector3 pos, Vector3 dir, float speed = 0.0f)
        {
            Vector3 resistanceVector = Vector3.zero;
            for (int i = 0; i < forwardHitCount; i++)
            {
                var hit = forwardHit[i];
                Vector3 targetPos = hit.point;
                // The hit point is moved to the Rigidbody's height rather than to pos's height.
                targetPos.y = target.position.y;
                float distance = Vector3.Distance(targetPos, pos);
                float threshold = forwardRaycastRadius + forwardRadiusLimit;
                // With forwardRaycastRadius 0.5 and forwardRadiusLimit 0.05 the threshold is 0.55.
                // A hit 0.4 away adds 0.15 along its horizontal normal.
                if (distance < threshold)
                {
                    // 阻力值 就是 物體要與球體保留的空間
                    Vector3 normal = hit.normal;
                    normal.y = 0f;
                    resistanceVector +=
                        normal.normalized * (threshold - distance);
                }
            }
            return resistanceVector;
        }
        #endregion

        /// <summary>
        /// Added to the player's collider in Start. It keeps one steep-contact flag per touching
        /// collider. isSlope is true when every tracked collider has only steep contacts.
        /// isDelaySlope follows isSlope after a delay when the player starts touching slope, and at
        /// once when that contact ends.
        /// </summary>
        public class SlopeDetection : MonoBehaviour
        {
            public float slopeLimit = 45f;
            public float thresholdTime = 0.5f;

            [SerializeField]
            internal bool isSlope;

            /// <summary>
            /// Maps each touching collider to whether all its contacts were steeper than slopeLimit
            /// on the latest stay callback. It starts false on enter.
            /// </summary>
            Dictionary<Collider, bool> collided = new Dictionary<Collider, bool>();

            [SerializeField]
            internal bool isDelaySlope;
            [SerializeField]
            internal Vector3 slopeNormal;

            float timer;

            public event Action<bool> SlopeChangeEvent;

            void OnCollisionEnter(Collision collision)
            {
                if (collided.ContainsKey(collision.collider)) return;
                collided.Add(collision.collider, false);
            }

            private void OnCollisionStay(Collision collision)
            {
                bool hit = CheckSlope(collision);
                collided[collision.collider] = hit;
                CheckAllSlope();
            }

            /// <summary>
            /// With no colliders left it only raises SlopeChangeEvent(false) and returns, leaving
            /// isSlope and isDelaySlope as they were.
            /// </summary>
            void OnCollisionExit(Collision collision)
            {
                collided.Remove(collision.collider);
                if (collided.Count == 0)
                {
                    SlopeChangeEvent?.Invoke(false);
                    return;
                }
                CheckAllSlope();
            }

            /// <summary>
            /// A contact counts as steep when its normal is more than slopeLimit from up; at 60, a
            /// 70° normal counts. Steep normals are summed into slopeNormal. The result is true
            /// only when every contact is steep, and also when there are none.
            /// </summary>
            bool CheckSlope(Collision collision)
            {
                int count = 0;
                for (int i = 0; i < collision.contacts.Length; i++)
                {
                    if (Vector3.Angle(Vector3.up, collision.contacts[i].normal) > slopeLimit)
                    {
                        slopeNormal += collision.contacts[i].normal;
                        count++;
                    }
                }
                return count == collision.contacts.Length;
            }

            /// <summary>
            /// Colliders that have become null are skipped in the count but still counted in
            /// collided.Count, so a destroyed collider makes isSlope false.
            /// </summary>
            void CheckAllSlope()
            {
                int slopeCount = 0;
                foreach (var c in collided)
                {
                    if (c.Key == null) continue;
                    if (c.Value) slopeCount++;
                }

                bool isPreviousSlope = slopeCount == collided.Count;

                if (isPreviousSlope != isSlope)
                {
                    isSlope = isPreviousSlope;
                }
            }

            void FixedUpdate()
            {
                // The sum built by the collision callbacks is normalised here and reset to zero at
                // the end, so a fresh sum is built for each physics step.
                slopeNormal.Normalize();

                // Entering a slope waits until the timer passes thresholdTime, just over 0.5 s by
                // default. Leaving one takes effect on the same step. SlopeChangeEvent fires only
                // when isDelaySlope changes here.
                if (isSlope != isDelaySlope)
                {
                    if (isSlope)
                    {
                        timer += Time.fixedDeltaTime;
                        if (timer > thresholdTime)
                        {
                            isDelaySlope = isSlope;
                            timer = 0f;
                            SlopeChangeEvent?.Invoke(isDelaySlope);
                        }
                    }
                    else
                    {
                        isDelaySlope = isSlope;
                        timer = 0f;
                        SlopeChangeEvent?.Invoke(isDelaySlope);
                    }
                }
                slopeNormal = Vector3.zero;
            }
        }

        /// <summary>
        /// Names three movement tiers; nothing in this class reads it.
        /// </summary>
        public enum MoveType
        {
            Walk,
            Run,
            Sprint
        }
    }
}
