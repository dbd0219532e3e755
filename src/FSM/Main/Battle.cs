/*
 * Runs one battle as a main game state, from setup to teardown. On enable it waits for the player
 * to be grounded, works out where the battle takes place and builds a live copy of the battle
 * state machine there. That copy gets the config, injected services, the effect-target hook,
 * battle music and avatar settings, and the explorer player is paused and hidden. On disable the
 * same steps are undone in reverse: the copy is destroyed, the camera input, nav-mesh manager,
 * music and player are restored, and Config is cleared. A debug overlay and button reach into the
 * live copy while a battle runs.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Ninject;
using Fenratro.Data;
using Fenratro.Features;
using Fenratro.Audio;
using Fenratro.Resource;
using Fenratro.Battle;
using Fenratro.Events;
using Fenratro.Map;
using Fenratro.FSM.Battle;
using Fenratro.UI;
using Fenratro.Utility;
using System.Linq;
using com.ootii.Input;
using UniRx.Async;

namespace Fenratro.FSM.Main
{
    public partial class Battle : MainState
    {
        /// <summary>
        /// Template that OnEnable copies with Instantiate; its groundMask is also used for the
        /// floor linecast, and it is handed the camera controller before being copied.
        /// </summary>
        [SerializeField]
        private BattleStateMachine battleStateMachine;

        /// <summary>
        /// How far below the battle position (plus one unit above) the floor linecast searches, in
        /// world units.
        /// </summary>
        [SerializeField]
        private float floorDetectDistance = 15f;

        /// <summary>
        /// The live battle copy; it exists only between OnEnable and OnDisable, and OnGUI,
        /// GenerateBattleCreateInfo and OnEffectPostProcess all go through it.
        /// </summary>
        private BattleStateMachine runtimeBattleStateMachine;

        /// <summary>
        /// Camera view-activator value saved in OnEnable so OnDisable can put it back after the
        /// battle's override of 2.
        /// </summary>
        private int originalViewActivator;

        [Inject] public Ninject.IKernel Kernel { private get; set; }
        [Inject] public IDataProvider Data { private get; set; }
        [Inject] public ITimeSystem Time { private get; set; }
        [Inject] public ICullingManager Culler { private get; set; }
        [Inject] public IAudioManager Audio { private get; set; }
        [Inject] public IResourceProvider Resource { private get; set; }
        [Inject] public IEntityManager EntityManager { private get; set; }
        [Inject] public ITeammate Teammate { private get; set; }
        [Inject] public EventRouter EventRouter { private get; set; }
        [Inject] public FenratroSceneManager Map { private get; set; }
        [Inject] public UIManager UI { private get; set; }
        [Inject] public GameData PlayData { private get; set; }
        /// <summary>
        /// Not injected: a caller sets it before the state is enabled, otherwise OnEnable falls
        /// back to a default id. OnDisable nulls it, so each battle needs a fresh config.
        /// </summary>
        public BattleConfig Config { private get; set; }

        protected override async void OnEnable()
        {
            // Setup waits until the player stands on ground, so the position read below is not
            // taken mid-fall.
            await WaitPlayerOnGround();
            Game.UnloadInternal();
            Culler.Enabled = false;
            // With no config supplied, a default id is used so the battle can still start.
            if (Config is null)
            {
                Config = new BattleConfig() { Id = "b00000" };
            }
            // The battle is placed at the player's position and facing; if the player has no
            // PositionComponent, Config keeps whatever position it already had.
            var pos = EntityManager.GetComponent<PositionComponent>(GameConfig.PlayerTag);
            if (!(pos is null))
            {
                Config.Position = pos.Position;
                Config.Forward = pos.Forward;

                var playerFSM = Game.PlayerFSM;
                // When the player is in water and the first hit is on the water layer, the spot is
                // moved to nearby shore so the battle is not set on the water surface.
                if (playerFSM.isWater && playerFSM.FirstHit.collider != null)
                {
                    if (playerFSM.FirstHit.collider.gameObject.layer == playerFSM.waterLayer)
                    {
                        Config.Position = CheckShore(Config.Position, playerFSM.Player.transform.rotation);
                    }
                }
            }

            if (Config.IncludeAroundUnit)
            {
                // Casts from one unit above the spot down to floorDetectDistance below (16 units
                // in total by default) and snaps to the first ground hit, ignoring triggers.
                if (Physics.Linecast(
                    Config.Position + Vector3.up,
                    Config.Position + Vector3.down * floorDetectDistance,
                    out RaycastHit hit,
                    battleStateMachine.groundMask,
                    QueryTriggerInteraction.Ignore
                    ))
                {
                    Config.Position = hit.point;
                }
                else
                {
                    Logger.LogError("真的太高了，找不到地版 !!");
                }

                // Chooses the visible culled entity nearest in horizontal distance that has both a
                // PositionComponent and CharacterData. If nothing qualifies, FirstOrDefault yields
                // a default tuple whose data is null, and the block below is skipped.
                var info = Culler.Query(CullingLevel.Far)
                    .Select(culling => new { culling = culling, entity = culling.Owner })
                    .Select(a => new { a = a, pos = a.entity?.GetComponent<PositionComponent>() })
                    .Select(a => new { a = a, data = a.a.entity?.GetComponent<CharacterData>() })
                    .Where(a => a.a.a.culling.Visible && !(a.data is null) && !(a.a.pos is null))
                    .OrderBy(a => Fenratro.Utility.Extensions.HorizontalDistance(Config.Position, a.a.pos.Position))
                    .Select(a => (pos: a.a.pos.Position, data: a.data))
                    .FirstOrDefault();

                var path = new UnityEngine.AI.NavMeshPath();

                if (!(info.data is null))
                {
                    Logger.Log($"最近的敵人為 {info.data.Id}, {info.pos}");
                    // NavMesh.Raycast returns true when a nav-mesh edge blocks the straight line
                    // from the enemy to the spot, so the spot is pulled back to that edge.
                    if (UnityEngine.AI.NavMesh.Raycast(info.pos, Config.Position, out var nmHit, UnityEngine.AI.NavMesh.AllAreas))
                    {
                        Config.Position = nmHit.position;
                    }
                    // A partial path means the enemy cannot reach the spot, so the battle moves to
                    // the path's last corner, the nearest point it can reach.
                    if (UnityEngine.AI.NavMesh.CalculatePath(info.pos, Config.Position, UnityEngine.AI.NavMesh.AllAreas, path))
                    {
                        if (path.status == UnityEngine.AI.NavMeshPathStatus.PathPartial)
                        {
                            var end = path.corners.Last();
                            Logger.Log($"將戰鬥發生位置 {Config.Position} 重新定位至 {end}");
                            Config.Position = end;
                        }
                        else
                        {
                            Logger.Log("可以到達敵方位置，所以不必移動 !!");
                        }
                    }
                    else
                    {
                        Logger.LogError($"敵人在 {info.pos} 無法到達主角位置 {pos.Position} !!");
                    }
                }
            }

            // Waits six frames before suspending the nav mesh and building the battle.
            await UniTask.DelayFrame(6);
            Map.NavMeshManager.Suspend();
            var unityInputSource = Game.CameraController.InputSource as UnityInputSource;
            if (unityInputSource)
            {
                originalViewActivator = unityInputSource.ViewActivator;
                // Sets the camera view activator to 2 for the battle, keeping the old value for
                // OnDisable.
                unityInputSource.ViewActivator = 2;
            }
            battleStateMachine.cameraController = Game.CameraController;
            runtimeBattleStateMachine = battleStateMachine.Instantiate();

            // The EndBattle subscription, config and kernel injection all go onto the copy just
            // made, not onto the template.
            runtimeBattleStateMachine.EndBattle += OnEndBattle;

            runtimeBattleStateMachine.Config = Config;
            Kernel.Inject(runtimeBattleStateMachine);

            var navMeshUpdater = runtimeBattleStateMachine.GetComponent<BattleNavMeshUpdater>();

            // Every effect now gets its targets from the battle controller; see
            // OnEffectPostProcess.
            EventRouter.EffectHandler.EffectPostProcess += OnEffectPostProcess;
            // Config.BGM overrides the default battle track; either name is prefixed with the BGM
            // folder path.
            var bgmPath = string.IsNullOrEmpty(Config.BGM) ? GameConfig.BattleBGM : Config.BGM;
            bgmPath = GameConfig.BGMPath + bgmPath;
            Audio.Play(GameAudioType.Bgm, bgmPath);

            // The avatar system is switched on with forced override and dynamic bones, and IK off;
            // ResumeExploration switches it off again.
            var avatarSystem = EntityManager.GetSystem<Features.Wearing.AvatarSystem>();
            avatarSystem.IsEnabled = true;
            avatarSystem.ForceOverride = true;
            avatarSystem.DynamicBoneEnabled = true;
            avatarSystem.IKEnabled = false;

            // The exploring player is paused and hidden while the battle copy takes over;
            // OnDisable shows it again.
            Game.PlayerFSM.Pause();
            Game.PlayerFSM.Player.SetActive(false);
            Logger.Log("BeginBattle");
        }

        /// <summary>
        /// Finds shore near a water position. Eight directions (four straight, four diagonal) are
        /// turned by the player's rotation, and a probe is placed 7.5 units along each;
        /// unnormalised diagonals reach about 10.6. Each probe is snapped to the nav mesh within
        /// 7.5, then nav-mesh raycast back toward pos. The first direction whose ray hits an edge
        /// wins: a second ray is cast from 7.5 units along the reversed edge normal back to pos,
        /// and its hit is returned, or the first hit if the second ray reaches pos. If no direction
        /// hits an edge, pos is returned unchanged.
        /// </summary>
        private Vector3 CheckShore(Vector3 pos, Quaternion rotation)
        {
            Vector3[] dirs = new Vector3[]
            {
                Vector3.forward,
                Vector3.forward + Vector3.right,
                Vector3.forward + Vector3.left,
                Vector3.left,
                Vector3.right,
                Vector3.back + Vector3.right,
                Vector3.back + Vector3.left,
                Vector3.back,
            };
            const int range = 15;
            const float half = range / 2f;
            for (int i = 0; i < dirs.Length; i++)
            {
                var any = pos + rotation * (dirs[i] * half);

                if (UnityEngine.AI.NavMesh.SamplePosition(any, out UnityEngine.AI.NavMeshHit cwHit, half, UnityEngine.AI.NavMesh.AllAreas))
                {
                    any = cwHit.position;
                }
                if (UnityEngine.AI.NavMesh.Raycast(any, pos, out UnityEngine.AI.NavMeshHit rHit, UnityEngine.AI.NavMesh.AllAreas))
                {
                    any = rHit.position;

                    var dir = rHit.normal;

                    dir = -dir.normalized;
                    if (UnityEngine.AI.NavMesh.Raycast(pos + dir * half, pos, out UnityEngine.AI.NavMeshHit rHit2, UnityEngine.AI.NavMesh.AllAreas))
                    {
                        return rHit2.position;
                    }
                    else
                    {
                        Logger.LogWarning($"戰鬥發生地 {pos} 有找到岸邊，但作二次搜尋時找不到");
                        return any;
                    }
                }
            }
            Logger.LogError($"戰鬥發生地 {pos} 找不到岸邊 !!");
            return pos;
        }

        /// <summary>
        /// Completes with false at once when the player is already grounded. Otherwise it completes
        /// with true on the next Falled event. The local handler removes itself first, so it fires
        /// only once and SetResult is never called twice. OnEnable ignores the bool.
        /// </summary>
        private Task WaitPlayerOnGround()
        {
            var t = new TaskCompletionSource<bool>();
            if (Game.PlayerFSM.CheckGround())
            {
                t.SetResult(false);
            }
            else
            {
                Logger.LogError("因主角不再地面，等待主角落地 !!");
                Game.PlayerFSM.Falled.AddListener(OnFalled);

                void OnFalled(float height)
                {
                    Game.PlayerFSM.Falled.RemoveListener(OnFalled);
                    t.SetResult(true);
                    Logger.LogError("主角落地惹 !!");
                }
            }

            return t.Task;
        }

        /// <summary>
        /// Covers the screen with a mask and loads the movie JSON found by formatting movieId into
        /// the movie path. If the movie is missing or empty, it drops the mask and returns straight
        /// to exploration. Otherwise it hands the JSON to the main FSM as a PERFORMANCE event.
        /// </summary>
        private void PlayMovie(string movieId)
        {
            UI.ShowMask(string.Empty, true);
            string movieFile = string.Format(GameConfig.MovieEventPathFormat, movieId);
            string movieString = Resource.LoadString(movieFile);

            if (string.IsNullOrEmpty(movieString))
            {
                Logger.Log($"找不到 Movie {movieId}，直接結束戰鬥 !!");
                UI.Close<UIMask>();
                ResumeExploration();
                return;
            }

            var args = new PerformanceEventArgs()
            {
                Json = movieString,
            };

            Game.FSM.SendEvent("PERFORMANCE", args);
            Logger.Log($"進入 Movie {movieId} !!");
        }

        /// <summary>
        /// Undoes the avatar-system switch and player pause from OnEnable, then leaves this state
        /// through the BATTLE_END event.
        /// </summary>
        private void ResumeExploration()
        {
            var avatarSystem = EntityManager.GetSystem<Features.Wearing.AvatarSystem>();
            avatarSystem.IsEnabled = false;
            Game.PlayerFSM.Resume();
            SendEvent("BATTLE_END");
        }

        /// <summary>
        /// Teardown mirrors OnEnable: culling back on, the battle copy destroyed, camera view
        /// activator and nav-mesh manager restored, the effect hook removed, battle music stopped.
        /// </summary>
        protected override void OnDisable()
        {
            Culler.Enabled = true;
            UnityEngine.Object.Destroy(runtimeBattleStateMachine.gameObject);

            var unityInputSource = Game.CameraController.InputSource as UnityInputSource;
            if (unityInputSource)
            {
                unityInputSource.ViewActivator = originalViewActivator;
            }
            Map.NavMeshManager.Restore();
            EventRouter.EffectHandler.EffectPostProcess -= OnEffectPostProcess;
            Audio.StopAllBGM();
            // Area music resumes only when no after-battle movie is set. Config must still be
            // non-null here, so the null assignment below has to stay after this check.
            if (string.IsNullOrEmpty(Config.AfterMovieId))
                Audio.PlayAreaBGM();
            UI.Close<UINotice>();

            Game.PlayerFSM.Player.SetActive(true);

            Config = null;

            // Holds the player's body kinematic for 0.1 seconds after it reappears, then releases
            // it.
            Game.PlayerFSM.target.isKinematic = true;
            new Timer(0.1f, () =>
            {
                Game.PlayerFSM.target.isKinematic = false;
            }).Start();
            Logger.Log("EndBattle");
        }

        /// <summary>
        /// Inspector button that logs the ids the live battle factory would build from NPC-visible
        /// culled characters and the current Config; it needs a running battle.
        /// </summary>
        [Button]
        public void GenerateBattleCreateInfo()
        {
            var characters = Culler.Query(CullingLevel.NpcVisible);
            var infos = runtimeBattleStateMachine.Factory.GenerateBattleCreateInfo(Config, characters);
            foreach (var item in infos)
            {
                Logger.Log(item.Id);
            }
        }

        /// <summary>
        /// Debug overlay, drawn only when debug tools are on and a battle copy exists; each toggle
        /// writes straight into the live controller's flags on every GUI pass.
        /// </summary>
        private void OnGUI()
        {
            if (GameConfig.OpenDebugTools && runtimeBattleStateMachine)
            {
                GUILayout.BeginVertical();
                GUILayout.Space(30);
                runtimeBattleStateMachine.Controller.isLockHP = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isLockHP, "鎖血");
                runtimeBattleStateMachine.Controller.isLockAP = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isLockAP, "鎖 AP");
                runtimeBattleStateMachine.Controller.isLockMP = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isLockMP, "鎖 MP");
                runtimeBattleStateMachine.Controller.isPlayByAI = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isPlayByAI, "AI 控制");
                runtimeBattleStateMachine.Controller.isUseOldAI = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isUseOldAI, "舊 AI");
                GUILayout.Space(10);
                GUILayout.Label("以下為強制發動");
                runtimeBattleStateMachine.Controller.isForceCounterAttack = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceCounterAttack, "反擊");
                runtimeBattleStateMachine.Controller.isForceCritical = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceCritical, "爆擊");
                runtimeBattleStateMachine.Controller.isForceDodge = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceDodge, "閃避");
                runtimeBattleStateMachine.Controller.isForceTrick = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceTrick, "虛招");
                runtimeBattleStateMachine.Controller.isForceCombo = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceCombo, "連擊");
                runtimeBattleStateMachine.Controller.isForcePushing = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForcePushing, "擊退");
                runtimeBattleStateMachine.Controller.isForceRelease = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isForceRelease, "洩勁");

                // The nav-mesh debug flag is pushed to the BattleNavMeshUpdater only when it
                // changes, not on every pass.
                var isShowDebugNavMesh = GUILayout.Toggle(runtimeBattleStateMachine.Controller.isShowDebugNavMesh, "NavMesh");
                if (isShowDebugNavMesh != runtimeBattleStateMachine.Controller.isShowDebugNavMesh)
                {
                    runtimeBattleStateMachine.Controller.isShowDebugNavMesh = isShowDebugNavMesh;
                    runtimeBattleStateMachine.GetComponent<BattleNavMeshUpdater>().showDebugMesh = isShowDebugNavMesh;
                }

                if (GUILayout.Button("Buffer"))
                {
                    runtimeBattleStateMachine.Controller.PrintBuffer();
                }

                // Logs each unit's hatred table, for units whose AI implements IHatredAI only.
                if (GUILayout.Button("ShowHatred"))
                {
                    foreach (var item in runtimeBattleStateMachine.Controller.Unit)
                    {
                        if (item.AI is IHatredAI ai)
                        {
                            Logger.Log($"{item} 的仇恨");
                            foreach (var hatred in ai.Hatred)
                            {
                                Logger.Log($"{hatred.Key} : {hatred.Value}");
                            }
                        }
                    }
                }
                GUILayout.EndVertical();
            }
        }

        /// <summary>
        /// Subscribed during a battle: replaces each effect's targets with the battle controller's
        /// current EffectTargets.
        /// </summary>
        private void OnEffectPostProcess(EffectEventArgs e)
        {
            e.Target = runtimeBattleStateMachine.Controller.EffectTargets;
        }
    }
}
