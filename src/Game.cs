using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Fenratro
{
    /// <summary>
    /// The boot: the component on the root object (GameConfig.MainGameObjectName) that starts the
    /// game, and the service locator whose static members the scripts read.
    /// </summary>
    public class Game : MonoBehaviour
    {
        public static SystemSetting Setting { get; private set; }

        public static GameObject MainObject { get; private set; }

        private void Awake()
        {
            MainObject = gameObject;
            DontDestroyOnLoad(gameObject);
            LoadConfig();
            Setting = LoadSetting();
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
