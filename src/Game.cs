using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Artemis;
using Artemis.Blackboard;
using Fenratro.Animation;
using Fenratro.Audio;
using Fenratro.Battle;
using Fenratro.Controller;
using Fenratro.Data;
using Fenratro.Events;
using Fenratro.Features;
using Fenratro.FSM.Main;
using Fenratro.FSM.Player;
using Fenratro.Map;
using Fenratro.Mod;
using Fenratro.Platform;
using Fenratro.Resource;
using Fenratro.UI;
using Fenratro.Utility;
using Newtonsoft.Json;
using Ninject;
using UnityEngine;
using UnityEngine.EventSystems;
using CameraController = com.ootii.Cameras.CameraController;

namespace Fenratro
{
    /// <summary>
    /// The boot: the component on the root object (GameConfig.MainGameObjectName) that starts the
    /// game, and the service locator whose static members the scripts read. Awake builds, in code,
    /// what the first scene held: the kernel and its bindings, the UI root, the camera, the audio
    /// controller and the main state machine. Update drives what nothing else drives each frame.
    /// </summary>
    public class Game : MonoBehaviour
    {
        public static IKernel Kernel { get; private set; }

        public static SystemSetting Setting { get; private set; }

        public static GameObject MainObject { get; private set; }

        public static UpdaterManager Updater { get; private set; }

        public static IPlatform Platform { get; private set; }

        public static IModManager Mod { get; private set; }

        public static IResourceProvider Resource { get; private set; }

        public static IDataProvider Data { get; private set; }

        public static GameData PlayData { get; private set; }

        public static EventRouter Event { get; private set; }

        public static BlackBoard Blackboard { get; private set; }

        public static IEntityManager EntityManager { get; private set; }

        public static ITimeSystem Time { get; private set; }

        public static ICullingManager Culler { get; private set; }

        public static IWorldPreLoader WorldPreLoader { get; private set; }

        public static CharacterManager Character { get; private set; }

        public static ITeammate Teammates { get; private set; }

        public static UIManager UI { get; private set; }

        public static IAudioManager Audio { get; private set; }

        public static InputManager Input { get; private set; }

        public static CameraController CameraController { get; private set; }

        public static FenratroSceneManager Map { get; private set; }

        public static AchievementManager Achievement { get; private set; }

        public static MainStateMachine FSM { get; private set; }

        public static PlayerStateMachine PlayerFSM { get; set; }

        private static EntityWorld world;

        private void Awake()
        {
            MainObject = gameObject;
            DontDestroyOnLoad(gameObject);
            LoadConfig();
            Setting = LoadSetting();

            Kernel = new StandardKernel();
            Kernel.Bind<SystemSetting>().ToConstant(Setting);
            Updater = gameObject.AddComponent<UpdaterManager>();
            Kernel.Bind<UpdaterManager, ICoroutineRunner>().ToConstant(Updater);

            // The platform is the root object's own when it has one, else the local build's.
            var platform = GetComponent<IPlatform>() ?? gameObject.AddComponent<StandalonePlatform>();
            Kernel.Bind<IPlatform>().ToConstant(platform);
            Platform = Kernel.Get<IPlatform>();
            if (!Platform.Initialize())
            {
                Logger.LogError("The platform " + Platform.GetType().Name + " refused to start the game.");
                Application.Quit();
                return;
            }

            Kernel.Bind<IModManager>().To<ModManager>().InSingletonScope();
            Kernel.Bind<IResourceProvider, ResourceManager>().To<ResourceManager>().InSingletonScope();
            Kernel.Bind<IDataProvider>().To<AsyncDataManager>().InSingletonScope();
            Mod = Kernel.Get<IModManager>();
            Resource = Kernel.Get<IResourceProvider>();
            Data = Kernel.Get<IDataProvider>();
            MoonSharp.Interpreter.Script.DefaultOptions.ScriptLoader = new LuaScriptLoader(Resource);
            Logger.Log("Mod " + Mod.GetCurrentModInfo().Id + ", data loaded", Logger.LogLevel.INFO);

            PlayData = NewGameData();
            Kernel.Bind<GameData>().ToMethod(() => PlayData);
            Kernel.Bind<EventRouter, IEventRouter>().To<EventRouter>().InSingletonScope();
            Event = Kernel.Get<EventRouter>();
            Blackboard = new BlackBoard();
            Kernel.Bind<BlackBoard>().ToConstant(Blackboard);

            world = new EntityWorld();
            world.InitializeAll(typeof(Game).Assembly);
            Kernel.Bind<EntityWorld>().ToConstant(world);
            Kernel.Bind<IEntityManager, Features.EntityManager>().To<Features.EntityManager>().InSingletonScope();
            Kernel.Bind<ITimeSystem, TimeSystem>().To<TimeSystem>().InSingletonScope();
            Kernel.Bind<ICullingManager, CullingManager>().To<CullingManager>().InSingletonScope();
            Kernel.Bind<IWorldPreLoader>().To<WorldPreLoader>().InSingletonScope();
            Kernel.Bind<CharacterManager>().ToSelf().InSingletonScope();
            Kernel.Bind<ITeammate, Teammate>().To<Teammate>().InSingletonScope();
            EntityManager = Kernel.Get<IEntityManager>();
            Time = Kernel.Get<ITimeSystem>();
            Time.SetTimeProvider(new TimeProvider());
            // The day's flags (robbed or ambushed today) go back to 0 for every NPC when the day changes.
            Time.OnDay += () =>
            {
                foreach (var npc in Data.Get<NpcItem>().Values)
                {
                    foreach (var flag in new[] { "f_TodayDontSteal", "f_TodayDontAmbush" })
                    {
                        if (npc.Flag.ContainsKey(flag))
                            npc.Flag[flag] = 0;
                    }
                }
            };
            Culler = Kernel.Get<ICullingManager>();
            WorldPreLoader = Kernel.Get<IWorldPreLoader>();
            Character = Kernel.Get<CharacterManager>();
            Teammates = Kernel.Get<ITeammate>();

            Kernel.Bind<UIManager>().ToConstant(CreateUI());
            UI = Kernel.Get<UIManager>();
            CameraController = CreateCamera();
            Kernel.Bind<CameraController>().ToConstant(CameraController);
            CreateMainScene();

            var audioController = new GameObject("Audio").AddComponent<AudioController>();
            audioController.transform.SetParent(transform, false);
            Kernel.Bind<AudioController>().ToConstant(audioController);
            Kernel.Bind<IAudioManager, AudioManager>().To<AudioManager>().InSingletonScope();
            Audio = Kernel.Get<IAudioManager>();

            Kernel.Bind<InputManager>().ToSelf().InSingletonScope();
            Input = Kernel.Get<InputManager>();
            Kernel.Bind<FenratroSceneManager>().ToSelf().InSingletonScope();
            Map = Kernel.Get<FenratroSceneManager>();
            if (!(GameConfig.IsAssetBundleLoadScene && GameConfig.IsResourcesLoadFromAssetBundle))
            {
                CreateGround();
            }
            Kernel.Bind<AchievementManager>().ToSelf().InSingletonScope();
            Achievement = Kernel.Get<AchievementManager>();
            Kernel.Bind<NormalEventController>().ToSelf().InSingletonScope();
            // Made anew when asked for, so that each takes the party of the game being played.
            Kernel.Bind<NpcExpEventHandler>().ToSelf();
            Kernel.Bind<IBattleFactory>().To<BattleFactory>();

            AnimatorEventPlayer.Initial(Resource);

            FSM = MainStateMachineBuilder.Build(gameObject);
            Kernel.Bind<MainStateMachine>().ToConstant(FSM);
            Kernel.Inject(FSM);
            FSM.gameObject.SetActive(true);
        }

        private void Update()
        {
            if (FSM == null)
                return;
            Input.Update();
            if (FSM.enabledState is InGame)
                PlayData.TotalTime += TimeSpan.FromSeconds(UnityEngine.Time.unscaledDeltaTime);
            world.Update();
            Culler.Update();
            Time.Update();
            Map.Update();
        }

        /// <summary>
        /// A new game: the player's start from GameConfig, the current mod.
        /// </summary>
        private static GameData NewGameData()
        {
            var info = Mod.GetCurrentModInfo();
            return new GameData { ModId = info.Id, ModName = info.Name };
        }

        /// <summary>
        /// The UI root: a canvas with the event system, where UIManager puts its forms.
        /// </summary>
        private UIManager CreateUI()
        {
            var root = new GameObject("UI", typeof(RectTransform));
            root.AddComponent<Canvas>();
            root.AddComponent<EventSystem>();
            root.transform.SetParent(transform, false);
            return root.AddComponent<UIManager>();
        }

        /// <summary>
        /// Without scenes from bundles, Loading builds no terrain: the world is the open scene's.
        /// Its terrain colliders stand here in their plainest form: for each enabled scene a box on
        /// the Ground layer as wide as the scene, its top at the scene's height.
        /// </summary>
        private void CreateGround()
        {
            var root = new GameObject("Terrain Collider Root");
            root.transform.SetParent(transform, false);
            foreach (var scene in Data.Get<SceneItem>().Values.Where(s => s.Enabled))
            {
                var ground = new GameObject(scene.Id) { layer = LayerMask.NameToLayer("Ground") };
                ground.transform.SetParent(root.transform, false);
                ground.transform.position = scene.Position + Vector3.down * (scene.Extend.y * 0.5f);
                ground.AddComponent<BoxCollider>().size = scene.Extend;
            }
        }

        /// <summary>
        /// The main camera with its controller, input source and post-processing, as the scene held them.
        /// </summary>
        private CameraController CreateCamera()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.AddComponent<com.ootii.Input.UnityInputSource>();
            camera.AddComponent<ThreeEyedGames.DecaliciousRenderer>();
            camera.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessLayer>();
            camera.AddComponent<UnityEngine.Rendering.PostProcessing.PostProcessVolume>();
            camera.AddComponent<UmbraEvolution.PerLayerCulling>();
            camera.transform.SetParent(transform, false);
            return camera.AddComponent<CameraController>();
        }

        /// <summary>
        /// The scene "Main" the game starts in, with the roots the graphics settings look for in
        /// it: the sky and the vegetation.
        /// </summary>
        private static void CreateMainScene()
        {
            var scene = UnityEngine.SceneManagement.SceneManager.CreateScene("Main");
            foreach (var type in new[] { typeof(EnviroSky), typeof(AwesomeTechnologies.VegetationSystem.VegetationSystemPro) })
            {
                UnityEngine.SceneManagement.SceneManager.MoveGameObjectToScene(new GameObject(type.Name, type), scene);
            }
        }

        /// <summary>
        /// Writes the current game into the save slot and gives its header.
        /// </summary>
        public static async Task<TitleSave> Save(int number, SaveType type)
        {
            CollectPlayData();
            await Platform.SaveFileAsync(PlayData, GameConfig.GetSaveFilePath(type, number));
            return new TitleSave(PlayData);
        }

        /// <summary>
        /// Saves without a slot choice: a quick save has one slot, auto saves take the first free
        /// or else the oldest of their slots. notify shows the saving notice.
        /// </summary>
        public static async void AutoSave(SaveType type, bool notify, bool screenShot)
        {
            if (notify)
                UI.Open<UINotice>();
            int slot = 1;
            if (type == SaveType.Auto)
            {
                slot = Enumerable.Range(1, GameConfig.AutoSaveFileMaxCount)
                    .OrderBy(i => Platform.IsSaveFileExist(GameConfig.GetSaveFilePath(type, i)) ? Platform.GetFileTimeStamp(GameConfig.GetSaveFilePath(type, i)) : DateTime.MinValue)
                    .First();
            }
            if (screenShot)
                PlayData.ScreenShotSize = new Vector2(Screen.width, Screen.height);
            await Save(slot, type);
            Logger.Log("Saved " + GameConfig.GetSaveFilePath(type, slot) + ", game time " + PlayData.GameWorldTime.ToString("yyyy-MM-dd HH:mm"), Logger.LogLevel.INFO);
        }

        /// <summary>
        /// Loads the save of the slot and goes through Loading with it.
        /// </summary>
        public static void Load(int number, SaveType type)
        {
            var data = Platform.LoadFile(GameConfig.GetSaveFilePath(type, number));
            if (data == null)
            {
                Logger.LogError("No save " + GameConfig.GetSaveFilePath(type, number));
                return;
            }
            // From the world, the world is left first; on the title there is none to leave.
            FSM.QuitGame();
            SetPlayData(data);
            FSM.SendEvent(MainStateMachine.LOADING);
        }

        /// <summary>
        /// Leaves the world (the main machine's Empty state): its NPCs, event boxes and battle
        /// units are deleted (the player's entity and machine stay, as Loading expects), the rows
        /// go back to how they were read, the blackboard's flags are cleared, and a new game's
        /// play data and an empty party take the place of the old.
        /// </summary>
        internal static void LeaveWorld()
        {
            foreach (var npc in EntityManager.GetComponents<NpcObjectComponent>(EntityType.NPC))
            {
                Time.NpcUnregister(npc.Npc?.Id);
            }
            foreach (var type in new[] { EntityType.NPC, EntityType.EVENT_CUBE, EntityType.BATTLEUNIT })
            {
                EntityManager.DeleteEntities(type);
            }
            // The area triggers go with the world, so the next world builds them again and is entered.
            Destroy(GameObject.Find("AreaItem"));
            Data.Reset();
            foreach (var key in Blackboard.EntryList().Keys.ToArray())
            {
                Blackboard.RemoveEntry(key);
            }
            SetPlayData(NewGameData());
        }

        /// <summary>
        /// The states and the party were given the play data when they were made: they get this one.
        /// </summary>
        private static void SetPlayData(GameData data)
        {
            PlayData = data;
            Teammates = new Teammate(EntityManager, Event, PlayData);
            Kernel.Unbind<ITeammate>();
            Kernel.Unbind<Teammate>();
            Kernel.Bind<ITeammate, Teammate>().ToConstant((Teammate)Teammates);
            Kernel.Inject(FSM);
            FSM.ReSetEvent();
        }

        /// <summary>
        /// Lets go of the resources nothing uses any more.
        /// </summary>
        public static void UnloadInternal()
        {
            Resource.Unload();
            UnityEngine.Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        /// <summary>
        /// Puts the world's state into the play data before it is saved.
        /// </summary>
        private static void CollectPlayData()
        {
            var player = PlayerFSM?.Player;
            if (player != null)
            {
                PlayData.PlayerPostioion = player.transform.position;
                PlayData.PlayerDirection = player.transform.eulerAngles.y;
            }
            PlayData.GameWorldTime = Time.CurrentTime;
            PlayData.Flag = Blackboard.EntryList().ToDictionary(e => e.Key, e => e.Value);
            PlayData.Teammates = Teammates.GetAllEntities()?.Select(EntityId).ToList() ?? PlayData.Teammates;
            PlayData.NpcEntitiesSaveData = EntityManager.GetEntities(EntityType.NPC)
                .GroupBy(EntityId).ToDictionary(g => g.Key, g => g.Select(e => e.Save(PlayData)).ToList());
            PlayData.EventCubeEntitiesSaveData = EntityManager.GetEntities(EntityType.EVENT_CUBE)
                .GroupBy(EntityId).ToDictionary(g => g.Key, g => g.Select(e => e.Save(PlayData)).ToList());
        }

        /// <summary>
        /// The id an entity is made and found by: its NPC's or event box's id, or the player's tag.
        /// </summary>
        private static string EntityId(Entity entity)
        {
            return entity.GetComponent<NpcObjectComponent>()?.Npc.Id
                ?? entity.GetComponent<EventCubeObjectComponent>()?.EventCube.Id
                ?? GameConfig.PlayerTag;
        }

        /// <summary>
        /// The game folder's GameConfig.ConfigName, when present, overwrites the GameConfig statics
        /// it names.
        /// </summary>
        private static void LoadConfig()
        {
            if (File.Exists(GameConfig.ConfigName))
            {
                JsonConvert.DeserializeObject<GameConfig>(File.ReadAllText(GameConfig.ConfigName));
                Logger.Log("Config loaded from " + GameConfig.ConfigName, Logger.LogLevel.INFO);
            }
        }

        /// <summary>
        /// Reads System.setting from the working folder; the first start writes the defaults.
        /// </summary>
        private static SystemSetting LoadSetting()
        {
            SystemSetting setting = null;
            if (File.Exists(SystemSetting.FileName))
            {
                setting = JsonConvert.DeserializeObject<SystemSetting>(File.ReadAllText(SystemSetting.FileName));
            }
            // An empty file reads as nothing: it is taken as missing.
            if (setting == null)
            {
                Logger.Log("No " + SystemSetting.FileName + ", the defaults are written", Logger.LogLevel.INFO);
                setting = SystemSetting.CreateFile();
            }
            Logger.Log("System setting: " + JsonConvert.SerializeObject(setting), Logger.LogLevel.INFO);
            return setting;
        }
    }
}
