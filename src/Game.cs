using System.IO;
using Fenratro.Audio;
using Fenratro.Data;
using Fenratro.Mod;
using Fenratro.Platform;
using Fenratro.Resource;
using Newtonsoft.Json;
using Ninject;
using UnityEngine;

namespace Fenratro
{
    /// <summary>
    /// The boot: the component on the root object (GameConfig.MainGameObjectName) that starts the
    /// game, and the service locator whose static members the scripts read.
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

        public static IAudioManager Audio { get; private set; }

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
            Kernel.Bind<IResourceProvider>().To<ResourceManager>().InSingletonScope();
            Kernel.Bind<IDataProvider>().To<AsyncDataManager>().InSingletonScope();
            Mod = Kernel.Get<IModManager>();
            Resource = Kernel.Get<IResourceProvider>();
            Data = Kernel.Get<IDataProvider>();
            Logger.Log("Mod " + Mod.GetCurrentModInfo().Id + ", data loaded", Logger.LogLevel.INFO);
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
            SystemSetting setting;
            if (File.Exists(SystemSetting.FileName))
            {
                setting = JsonConvert.DeserializeObject<SystemSetting>(File.ReadAllText(SystemSetting.FileName));
            }
            else
            {
                Logger.Log("No " + SystemSetting.FileName + ", the defaults are written", Logger.LogLevel.INFO);
                setting = SystemSetting.CreateFile();
            }
            Logger.Log("System setting: " + JsonConvert.SerializeObject(setting), Logger.LogLevel.INFO);
            return setting;
        }
    }
}
