/*
 * Holds the game's tunable settings as static fields on GameConfig, most of them tagged with
 * Json.NET attributes, along with path format strings that callers fill through string.Format.
 * Logger wraps UnityEngine.Debug and reads GameConfig.LogLevel on every call to decide whether a
 * message is printed. SystemSetting is a per-user settings object. It can be built from defaults,
 * reset one group at a time, and written as JSON to a fixed file name. Because GameConfig is all
 * static, every reader in the process shares one copy, and a change made anywhere is seen
 * everywhere.
 */
using System;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Fenratro.Data;
using Fenratro.Data.Converter;
using Fenratro.Features;

namespace Fenratro
{
    /// <summary>
    /// Groups named integer thresholds whose defaults rise from Closest (4) to TerrainVisible
    /// (768). A single shared instance is reachable through GameConfig.LodLevelValue. The
    /// SceneLoad64 to SceneLoad512 fields carry the same numbers that prefix most names in
    /// GameConfig's SceneLoad string arrays, for example 64 and "64AFS_Bush".
    /// </summary>
    public class CullingLevelValue
    {
        [JsonProperty]
        public int Closest = 4;

        [JsonProperty]
        public int Near = 8;

        [JsonProperty]
        public int Mid = 16;

        [JsonProperty]
        public int Far = 32;

        /// <summary>
        /// NpcVisible (40) is set below NpcPool (60).
        /// </summary>
        [JsonProperty]
        public int NpcVisible = 40;

        [JsonProperty]
        public int NpcPool = 60;

        [JsonProperty]
        public int SceneLoad64 = 64;

        [JsonProperty]
        public int SceneLoad96 = 96;

        [JsonProperty]
        public int SceneLoad128 = 128;

        [JsonProperty]
        public int SceneLoad256 = 256;

        [JsonProperty]
        public int SceneLoad512 = 512;

        [JsonProperty]
        public int TerrainVisible = 768;
    }

    /// <summary>
    /// Every member here is static, so there is one process-wide value per setting and no instance
    /// state.
    /// </summary>
    [Serializable]
    public sealed class GameConfig
    {

        [JsonProperty]
        public static float NpcMoveSpeed = 1.25f;

        [JsonProperty]
        public static string ConfigName = "Config.json";

        /// <summary>
        /// The {0} slot is filled by formatting, so a value of 3 gives
        /// "ScreenShot/ScreenShot3.png".
        /// </summary>
        [JsonIgnore]
        public static string ScreenShotPath = "ScreenShot/ScreenShot{0}.png";
        /// <summary>
        /// This counter carries no Json attribute, unlike most of its neighbours.
        /// </summary>
        public static int ScreenShotCount = 0;

        //AssetBundle
        [JsonProperty]
        public static string AssetBundlePath = "AssetBundles/";

        /// <summary>
        /// Static field initializers run in textual order, so AssetBundlePath must stay declared
        /// above this line. The concatenation happens once, which means reassigning AssetBundlePath
        /// later does not change this value.
        /// </summary>
        [JsonProperty]
        public static string AssetBundleSheet = AssetBundlePath + "AssetBundle.sheet";

        [JsonProperty]
        public static int AssetBundlePreloadSizeMB = 50;

        [JsonProperty]
        public static int AssetBundleMaxCount = 100;

        //AsyncLoadTaskQueue
        [JsonProperty]
        public static int AsyncTaskQueueCount = 4;

        [JsonProperty]
        public static bool CancelAsyncLoadingTaskWhenCullout = true;

        [JsonProperty]
        public static float InvisibleObjectTaskWeight = 100.0f;

        //在開啟場景 & 離開場景前預先載入的AppearancePrefab列表
        [JsonProperty]
        public static string[] PreloadAppearance = new string[]{ };

        [JsonProperty]
        public static bool IsLoadAll = true;
        [JsonProperty]
        public static bool IsLoadNpc = true;
        [JsonProperty]
        public static bool IsLoadEventCube = true;
        [JsonProperty]
        public static bool IsLoadNavMesh = true;
        [JsonProperty]
        public static bool IsLockCursor = true;
        [JsonProperty]
        public static bool IsLoadTriggerCubeOnStart = false;
        //開啟場景時需要生成的Object無法初始化Gizmos，需額外開啟功能
        [JsonProperty]
        public static bool IsDrawGizmos = false;

        [JsonProperty]
        public static bool IsOpenAllTeleporters = false;

        [JsonProperty]
        public static bool IsAssetBundleLoadScene = true;
        [JsonProperty]
        public static bool IsResourcesLoadFromAssetBundle = true;

        [JsonProperty]
        public static bool UsePerspectiveCamera = true;

        [JsonProperty]
        public static bool AutoCloseRoomInObject = true;

        [JsonProperty]
        public static bool ReloadJson = true;

        [JsonProperty]
        public static bool OpenDebugTools = false;

        //存讀檔相關設定
        [JsonProperty]
        public static int SaveFileMaxCount = 20;

        [JsonProperty]
        public static int AutoSaveFileMaxCount = 3;

        [JsonProperty]
        public static string SaveDataVersion = "FENRATRO_1_1";

        /// <summary>
        /// This is private and is only read by GetSaveFilePath, which puts the save type name in
        /// {0} and a zero-padded index in {1}.
        /// </summary>
        [JsonIgnore]
        private static string SaveFilePath = "SaveData/{0}{1}.save";

        /// <summary>
        /// 讀檔時隨機選取的loading畫面
        /// </summary>
        [JsonProperty]
        public static string[] LoadingImage = new string[] {
            "UI/Sprite/Loading/loading_00.png",
            "UI/Sprite/Loading/loading_01.png",
            "UI/Sprite/Loading/loading_02.png",
            "UI/Sprite/Loading/loading_03.png",
            "UI/Sprite/Loading/loading_04.png"
        };

        //開場影片
        //檔名相關設定
        [JsonProperty]
        public static string LogoVideo = "Logo.mp4";

        [JsonProperty]
        public static string OpeiningVideo = "Opening.mp4";

        [JsonProperty]
        public static string EndingVideo = "Ending.mp4";
        //動態結局影片播放配置
        [JsonProperty]
        public static string EndingMoviePathFormat = "UI/Final/{0}.prefab";
        /// <summary>
        /// This fills EndingMoviePathFormat to give "UI/Final/Ending00.prefab".
        /// </summary>
        [JsonProperty]
        public static string DefaultEndingMovieId = "Ending00";

        //開場與結局背景音樂
        [JsonProperty]
        public static string TitleBGM = "J2010.wav";

        [JsonProperty]
        public static bool CanSkipFirstOpening = true;

        //主場景相關設定
        [JsonProperty]
        public static string MainGameObjectName = "Game";

        //主角相關設定
        [JsonProperty]
        public static string PlayerAppearanceId = "ma99998";

        [JsonProperty]
        public static string PlayerTag = "Player";

        [JsonProperty]
        public static string PlayerSurname = "小";

        [JsonProperty]
        public static string PlayerName = "虾米";

        [JsonProperty]
        public static float PlayerThrustConsumeRate = 1f;

        [JsonProperty]
        public static Gender Gender = Gender.Male;

        /// <summary>
        /// The JSON form of this vector comes from ShortVector3Converter rather than Json.NET's
        /// default handling of Vector3.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(ShortVector3Converter))]
        public static Vector3 PlayerPosition = new Vector3(-4.69f, 150.119f, -1319.702f);

        //Global相關設定
        [JsonProperty]
        public static float NpcCapsuleHeight = 1.8f;

        /// <summary>
        /// Unlike NpcCapsuleHeight just above, this field has no [JsonProperty] attribute.
        /// </summary>
        public static float NpcCapsuleRadius = 0.35f;

        [JsonProperty]
        public static float TerrainRadiusScale = 1.5f;

        [JsonProperty]
        public static string TerrainSceneNameSuffix = "_HMT";

        [JsonProperty]
        public static string TerrainNameKeyword = "MeshTerrain";

        [JsonProperty]
        public static int TeammatesMaxCount = 4;

        [JsonProperty]
        public static float DayLengthInMinutes = 108f;
        /// <summary>
        /// IsoDateTimeConverter makes this value appear in JSON as an ISO 8601 date-time string.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(IsoDateTimeConverter))]
        public static System.DateTime DefaultWorldTime = new System.DateTime(2018, 7, 10, 7, 0, 0);

        //產生假屬性值時的Range，依9:1進行Min:Max取隨機
        [JsonProperty]
        public static int CreatePlayerSkillPropertyMin = 25;

        [JsonProperty]
        public static int CreatePlayerSkillPropertyMax = 40;
        //友好度在商人那邊可以轉換成的銀兩數
        [JsonProperty]
        public static int SellMoneyPerFriendly = 100;

        [JsonProperty]
        public static string DefaultQuiver = "ac6e0047";

        //預設角色模型路徑
        [JsonProperty]
        public static string DefaultBaseModelPath = "Character/ma00000/Prefab/ma00000.prefab";

        //角色內衣模型路徑
        [JsonProperty]
        public static string ManUnderWear = "Character/ma20000/Prefab/ma20000.prefab";

        [JsonProperty]
        public static string WomanUnderWear = "Character/wa20000/Prefab/wa20000.prefab";

        [JsonProperty]
        public static string KidUnderWear = "Character/ka20000/Prefab/ka20000.prefab";

        /// <summary>
        /// The {0} slot appears twice, so "ma00000" yields
        /// "Character/ma00000/Prefab/ma00000.prefab", which is the same string as
        /// DefaultBaseModelPath.
        /// </summary>
        [JsonProperty]
        public static string HumanModelPathFormat = "Character/{0}/Prefab/{0}.prefab";

        [JsonProperty]
        public static string AnimalModelPathFormat = "Character/Animal/{0}/Prefab/{0}.prefab";

        [JsonProperty]
        public static string StaticModelPathFormat = "Character/Ateam/{0}/Prefab/{0}.prefab";


        [JsonProperty]
        public static string AnimalModelPath = "Character/Animal/";


        /// <summary>
        /// Returns an unfilled format string and not a path, so the caller still has to
        /// string.Format it with the model name. The choice depends only on the name's prefix: "al"
        /// selects AnimalModelPathFormat, "at" selects StaticModelPathFormat, and any other name
        /// selects HumanModelPathFormat. A null modelName throws a NullReferenceException at the
        /// first StartsWith.
        /// </summary>
        public static string GetModelPathFormat(string modelName)
        {
            // Since the "al" test runs first, a name such as "al123" is treated as animal and is
            // never tested against "at".
            if (modelName.StartsWith("al"))
            {
                return AnimalModelPathFormat;
            }
            else if(modelName.StartsWith("at"))
            {
                return StaticModelPathFormat;
            }
            else
            {
                return HumanModelPathFormat;
            }
        }

        [JsonProperty]
        public static string BGMPath = "Resources_Audio/BGM/";

        /// <summary>
        /// This is a format string, unlike BGMPath and FootstepAudioPath, which are plain directory
        /// prefixes.
        /// </summary>
        [JsonProperty]
        public static string TalkAudioPath = "Resources_Audio/Talk/{0}";

        [JsonProperty]
        public static string FootstepAudioPath = "Resources_Audio/SoundEffect/Footsteps_Sound/";

        //UI相關聲效
        [JsonProperty]
        public static string UIConfirmSoundID = "Confirm";

        [JsonProperty]
        public static string UICancelSoundID = "Cancel";

        [JsonProperty]
        public static string UISlideSoundID = "Slide";

        //靜音用
        [JsonProperty]
        public static string MuteSoundID = "Mute";

        [JsonProperty]
        public static string HeadImagePath = "UI/Sprite/HeadImage/{0}.png";

        [JsonProperty]
        public static string IconPath = "UI/Sprite/Icon/{0}.png";

        //成就
        public static string AchievementIconPath = "UI/Sprite/Achievement/Node/{0}.png";

        //修習
        public static string SkillIconPath = "UI/Sprite/SkillTree/Node/{0}.png";

        //天賦
        public static string TalentIconPath = "UI/Sprite/TalentTree/Node/{0}.png";

        //狀態
        public static string BufferIconPath = "UI/Sprite/Buffer/{0}.png";

        [JsonProperty]
        public static string EffectPath = "Config/Effect/";

        /// <summary>
        /// This literal repeats EffectPath's text instead of being built from it, so editing one
        /// does not update the other. The same holds for the EffectPrefab, AudioClip, MovieEvent
        /// and BattleConfig path and format pairs.
        /// </summary>
        [JsonProperty]
        public static string EffectPathFormat = "Config/Effect/{0}.json";

        [JsonProperty]
        public static string EffectPrefabPath = "Resources_Art/Art3D/Effects";

        [JsonProperty]
        public static string EffectPrefabPathFormat = "Resources_Art/Art3D/Effects/{0}.prefab";

        [JsonProperty]
        public static string NickNameScriptPath = "Config/NickName/";

        [JsonProperty]
        public static string AudioClipPath = "Resources_Art";

        [JsonProperty]
        public static string AudioClipPathFormat = "Resources_Art/{0}.wav";

        //觸發事件
        [JsonProperty]
        public static string MovieEventPath = "Config/MovieEvent";

        [JsonProperty]
        public static string MovieEventPathFormat = "Config/MovieEvent/{0}.json";

        [JsonProperty]
        public static bool PlayTalkAudio = true;


        [JsonProperty]
        public static string PublicArea = "ar00000";

        //秘境相關設定
        [JsonProperty]
        public static string SecretForgeFlag = "SecretForge_";

        [JsonProperty]
        public static string HelpImagePath = "UI/Sprite/Help/{0}.png";

        /// <summary>
        /// These short strings are prefixes, and the other Title fields below follow the same
        /// pattern.
        /// </summary>
        [JsonProperty]
        public static string AchievementTitle = "A_"; //成就用

        [JsonProperty]
        public static string TotalAchievementTitle = "AA_";

        [JsonProperty]
        public static string TimedAchievementTitle = "TA_";

        [JsonProperty]
        public static string AchievementRewardTitle = "Reward_";

        //戰場相關設定
        [JsonProperty]
        public static string BossId = "n07001";

        [JsonProperty]
        public static string BossSetFlag = "BossSet";

        /// <summary>
        /// The array holds two ids that differ only by a trailing "a".
        /// </summary>
        [JsonProperty]
        public static string[] InvulnerableNpcId = new string[] { "n88887", "n88887a" };

        [JsonProperty]
        public static string NpcMaleAnimatorPath = "Characters/Animator/NPCMaleOverride.overrideController";

        [JsonProperty]
        public static string NpcFemaleAnimatorPath = "Characters/Animator/NPCFemaleOverride.overrideController";

        [JsonProperty]
        public static string NpcChildAnimatorPath = "Characters/Animator/NPCChildOverride.overrideController";


        [JsonProperty]
        public static string NpcAnimalAnimatorPath = "Characters/Animator/Animal/";

        [JsonProperty]
        public static string NpcAnimationPath = "Character/All_action/Animation/";

        [JsonProperty]
        public static string BattleAnimatorPath = "Characters/Animator/BattleOverride.overrideController";

        [JsonProperty]
        public static float BattleMoveSpeed = 0.15f;

        [JsonProperty]
        public static float ZoneOfControlRadius = 0.6f;

        [JsonProperty]
        public static bool ShowEventCubeWhenBattle = true;

        [JsonProperty]
        public static string BattleConfigPath = "Config/BattleConfig/";

        [JsonProperty]
        public static string BattleBuffScriptPath = "Config/BattleConfig/Buffer/";

        [JsonProperty]
        public static string NormalBuffScriptPath = "Config/BattleConfig/NormalBuffer/";

        [JsonProperty]
        public static string BattleAIScriptPath = "Config/BattleConfig/AI/";

        [JsonProperty]
        public static string BattleConfigPathFormat = "Config/BattleConfig/{0}.json";
    
        [JsonProperty]
        public static string SkillScriptPath = "Config/SkillTree/Skill/";

        [JsonProperty]
        public static string BattleBGM = "J2009.wav";

        [JsonProperty]
        public static string BattleSummaryBGM = "J2021.wav";

        [JsonProperty]
        public static int MaxSkillShortcutCount = 16;
        
        [JsonProperty]
        public static int UseItemAp = 3;

        [JsonProperty]
        public static int ChangeWeaponAp = 1;
        
        [JsonProperty]
        public static int ChangeNeigongAp = 4;

        [JsonProperty]
        public static float UICompassQuestMax = 1000000.0f;
        
        [JsonProperty]
        public static float UICompassAreaMax = 200.0f;

        [JsonProperty]
        public static float UICompassAngle = 120f;

        [JsonProperty]
        public static string EscapeFlag = "StuckEscape";

        /// <summary>
        /// Each name here starts with 64, which matches CullingLevelValue.SceneLoad64. The arrays
        /// for 96, 128 and 256 below follow the same numbering, apart from the two Village entries.
        /// </summary>
        [JsonProperty]
        public static string[] SceneLoad64 = new string[] { "64AFS_Bush", "64ENV_Animals", "64SpDetailThing" };

        [JsonProperty]
        public static string[] SceneLoad96 = new string[] { "96Vegetation" };

        [JsonProperty]
        public static string[] SceneLoad128 = new string[] { "128BigMap_IOC", "128Cave", "128RockNoVS" };

        [JsonProperty]
        public static string[] SceneLoad256 = new string[] { "256Tree", "Villagebding", "VillageBding" };

        /// <summary>
        /// This list is empty by default, so no scene names are grouped under 512 unless
        /// configuration supplies some.
        /// </summary>
        [JsonProperty]
        public static string[] SceneLoad512 = new string[] { };

        /// <summary>
        /// Level of detial
        /// </summary>
        [JsonProperty]
        public static CullingLevelValue LodLevelValue = new CullingLevelValue();

        /// <summary>
        /// This field has no initializer, so it holds the default value of CullingLevel until
        /// something assigns it.
        /// </summary>
        [JsonProperty]
        public static CullingLevel DefaultVillageItemLoadValue;

        //NavMesh
        [JsonProperty]
        public static bool NevMeshEnabled = true;

        /// <summary>
        /// {0} and {1} take the x and z values, so 3 and -2 give
        /// "Resources_Art/NavMesh/Nav_x3_z-2.asset".
        /// </summary>
        [JsonProperty]
        public static string NavMeshPathFormat = "Resources_Art/NavMesh/Nav_x{0}_z{1}.asset";
        
        //DLC相關
        [JsonProperty]
        public static string ModDirectory = "Mod";
        [JsonProperty]
        public static bool IsMovieWaitNpc = true;
        [JsonProperty]
        public static string DefaultModName = "河洛群俠傳";

        #region Loader

        [JsonProperty]
        public static int IOC_Lod1_Distance = 96;

        /// <summary>
        /// The default is twice IOC_Lod1_Distance (96 versus 192).
        /// </summary>
        [JsonProperty]
        public static int IOC_Lod2_Distance = 192;

        [JsonProperty]
        public static int IOC_Hide_Delay = 30;

        #endregion

        #region Logger
        /// <summary>
        /// With NONE, Logger.Log drops every message whose level is above 0, and LogFormat and
        /// LogWarning return early. LogError, LogException and the params overload of Log still
        /// print.
        /// </summary>
        [JsonProperty]
        public static Logger.LogLevel LogLevel = Logger.LogLevel.NONE;
        #endregion

        #region MixedProcessor

        [JsonProperty]
        public static bool PreLoadScene = true;

        [JsonProperty]
        public static bool PreLoadNPC = true;

        [JsonProperty]
        public static bool PreloadEventCube = true;

        #endregion

        /// <summary>
        /// Joins the enum member's name with the index formatted as "000". Index 7 gives
        /// "SaveData/&lt;type&gt;007.save", and 1234 gives "...1234.save" because "000" pads the
        /// number without truncating it. The logging call uses the default MESSAGE level, so it is
        /// silent while LogLevel is NONE.
        /// </summary>
        public static string GetSaveFilePath(SaveType type, int index, string rootPath = null)
        {
            var result = string.Format(SaveFilePath, type.ToString(), index.ToString("000"));
            Logger.Log("================Save : " + result);
            return result;
        }

        public static string GamePlatform = " stc";

        public static string GameVersion = "J2 1.33";

        [JsonProperty]
        public static bool DynamicLoadDll = true;
    }

    /// <summary>
    /// Thin static front over UnityEngine.Debug. Each method applies its own rule against
    /// GameConfig.LogLevel, so the methods do not filter alike.
    /// </summary>
    public static class Logger
    {

        /// <summary>
        /// Log keeps a message only when its level is less than or equal to the configured level.
        /// With WARNING (5) configured, MESSAGE (1) through WARNING print and ERROR (6) is dropped,
        /// so a higher setting lets more through.
        /// </summary>
        public enum LogLevel
        {
            NONE = 0,
            MESSAGE = 1,
            INFO = 2,
            NOTICE = 3,

            DEBUG = 4,
            WARNING = 5,

            ERROR = 6,
            
            MAX = 7,
        }
        

        /// <summary>
        /// The caller-info attributes fill memberName, sourceFilePath and sourceLineNumber
        /// automatically at each call site, so callers normally pass only message, level and color.
        /// The color is placed inside a rich-text tag as given.
        /// </summary>
        public static void Log(object message, LogLevel level = LogLevel.MESSAGE, string color = "white",
           [System.Runtime.CompilerServices.CallerMemberNameAttribute] string memberName = "",
           [System.Runtime.CompilerServices.CallerFilePathAttribute] string sourceFilePath = "",
           [System.Runtime.CompilerServices.CallerLineNumberAttribute] int sourceLineNumber = 0
           )
        {
            // This is the only method that compares levels. Raising a message's level therefore
            // makes it less likely to print, not more.
            if (level > GameConfig.LogLevel)
                return;

            var content = "[" + Path.GetFileName(sourceFilePath) + "][" + memberName + "][" + sourceLineNumber + "] " + message;

            // The level name is wrapped in a yellow tag and the body in the caller's color. The
            // Unity console renders these tags rather than printing them.
            Debug.Log(string.Format("<color=yellow>[{0}]</color><color={1}>{2}</color>", level.ToString(), color, content));
        }

        /// <summary>
        /// This one builder is reused by every call of the params overload. It is cleared at the
        /// start of each call instead of being allocated anew.
        /// </summary>
        private static System.Text.StringBuilder sb = new System.Text.StringBuilder();

        /// <summary>
        /// Prints regardless of GameConfig.LogLevel, putting each argument on its own line. A null
        /// element throws at its ToString call. A lone object argument binds to the level-filtered
        /// overload above, because that one applies in normal form.
        /// </summary>
        public static void Log(params object[] message)
        {
            sb.Clear();

            for (int i = 0; i < message.Length; ++i)
                sb.AppendLine(message[i].ToString());

            Debug.Log(sb);
        }

        /// <summary>
        /// Checks only for NONE. Any other configured level lets every formatted message through,
        /// with no comparison against a message level.
        /// </summary>
        public static void LogFormat(string message, params object[] args)
        {
            if (GameConfig.LogLevel == LogLevel.NONE)
                return;

            Debug.LogFormat(message ,args);
        }

        /// <summary>
        /// Always prints, whatever GameConfig.LogLevel is, using the same file, member and line
        /// prefix as Log but without the color tags.
        /// </summary>
        public static void LogError(object message, [System.Runtime.CompilerServices.CallerMemberNameAttribute] string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePathAttribute] string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumberAttribute] int sourceLineNumber = 0)
        {
            Debug.LogError("[" + Path.GetFileName(sourceFilePath) + "]" + "[" + memberName + "]" + "[" + sourceLineNumber + "] " + message);
        }

        /// <summary>
        /// Passes the exception straight to Unity with no level check.
        /// </summary>
        public static void LogException(Exception e)
        {
            Debug.LogException(e);
        }

        /// <summary>
        /// Like LogError, but it returns early when LogLevel is NONE. Any other setting prints it.
        /// </summary>
        public static void LogWarning(object message, [System.Runtime.CompilerServices.CallerMemberNameAttribute] string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePathAttribute] string sourceFilePath = "",
            [System.Runtime.CompilerServices.CallerLineNumberAttribute] int sourceLineNumber = 0)
        {
            if (GameConfig.LogLevel == LogLevel.NONE)
                return;

            Debug.LogWarning("[" + Path.GetFileName(sourceFilePath) + "]" + "[" + memberName + "]" + "["  + sourceLineNumber + "] "  + message);
        }
    }

    /// <summary>
    /// Per-user settings stored as JSON in FileName. Field initializers give the base defaults,
    /// Default() and Default(group) rebuild or reset them, and SaveToFile writes the current state.
    /// </summary>
    [Serializable]
    public class SystemSetting
    {
        public static string FileName = "System.setting";

        /// <summary>
        /// Beyond the field initializers, this sets fresh nested sky dome, post-processing and
        /// vegetation objects on Graphics, and copies TalkVoiceOpen from GameConfig.PlayTalkAudio
        /// at the moment of the call.
        /// </summary>
        public static SystemSetting Default()
        {
            var setting = new SystemSetting()
            {
                Graphics = new GraphicsSetting()
                {
                    SkyDome = new GraphicsSetting.SkyDomeSetting(),
                    PostProcessing = new GraphicsSetting.PostProcessingSetting(),
                    Vegetation = new GraphicsSetting.VegetationSetting()
                },
                TalkVoiceOpen = GameConfig.PlayTalkAudio,
            };
            return setting;
        }

        /// <summary>
        /// Writes the defaults out, and File.WriteAllText replaces any existing file of that name.
        /// </summary>
        public static SystemSetting CreateFile()
        {
            var setting = Default();
            return SaveToFile(setting);
        }

        /// <summary>
        /// Does the same as the instance SaveToFile and hands back the same reference it received,
        /// so callers can chain on the result.
        /// </summary>
        public static SystemSetting SaveToFile(SystemSetting systemSetting)
        {

            SystemSetting setting = systemSetting;

            string json = JsonConvert.SerializeObject(setting);
            // FileName is a bare name, so it resolves against the process's current directory and
            // not a fixed folder.
            File.WriteAllText(FileName, json);

            return setting;
        }

        public SystemSetting SaveToFile()
        {
            string json = JsonConvert.SerializeObject(this);
            File.WriteAllText(FileName, json);
            return this;
        }

        /// <summary>
        /// Resets only the fields belonging to the chosen group, in place, and returns this for
        /// chaining. Vision3D and any value not listed change nothing, and CurrentMod and
        /// IsRemoteMod belong to no group.
        /// </summary>
        public SystemSetting Default(SettingGroup group)
        {
            switch (group)
            {
                case SettingGroup.Screen:
                    FullScreen = true;
                    WindowSizeX = 1600;
                    WindowSizeY = 900;
                    // A fresh GraphicsSetting replaces the old one, so every graphics sub-setting
                    // returns to its own defaults together with the window fields.
                    Graphics = new GraphicsSetting()
                    {
                        SkyDome = new GraphicsSetting.SkyDomeSetting(),
                        PostProcessing = new GraphicsSetting.PostProcessingSetting(),
                        Vegetation = new GraphicsSetting.VegetationSetting()
                    };
                    break;
                case SettingGroup.Audio:
                    AmbientVolume = 80.0f;
                    BGMVolume = 80.0f;
                    SoundEffectVolume = 80.0f;
                    // VoiceVolume is set to 60 here, while a newly constructed instance starts at
                    // 80. FootstepVolume and IsFootstepOpen are not touched by this case.
                    VoiceVolume = 60.0f;
                    TalkVoiceOpen = GameConfig.PlayTalkAudio;
                    break;
                case SettingGroup.Operation:
                    CameraSpeed = 1f;
                    HorizontalReaction = false;
                    VerticalReaction = false;
                    CameraFollowCursor = true;
                    break;
                case SettingGroup.Game:
                    UseMinimap = true;
                    UseCompass = false;
                    MapPlayerPosition = false;
                    MapQuestIcon = true;
                    UseDelayLoading = false;
                    break;
                case SettingGroup.Vision3D:
                    break;
            }
            return this;
        }

        /// <summary>
        /// The values here match what the Screen case of Default(group) assigns.
        /// </summary>
        public bool FullScreen = true;

        public float WindowSizeX = 1600;

        public float WindowSizeY = 900;
        
        /// <summary>
        /// 背景音量
        /// </summary>
        public float BGMVolume = 80.0f;
        /// <summary>
        /// 環境音量
        /// </summary>
        public float AmbientVolume = 80.0f;
        /// <summary>
        /// 音效音量
        /// </summary>
        public float SoundEffectVolume = 80.0f;
        /// <summary>
        /// 語音音量
        /// </summary>
        public float VoiceVolume = 80.0f;
        /// <summary>
        /// 開關語音
        /// </summary>
        public bool TalkVoiceOpen = true;
        /// <summary>
        /// 腳步聲音量
        /// </summary>
        public float FootstepVolume = 80.0f;
        /// <summary>
        /// 開啟腳步聲
        /// </summary>
        public bool IsFootstepOpen = true;

        /// <summary>
        /// 使用小地圖
        /// </summary>
        public bool UseMinimap = true;
        /// <summary>
        /// 顯示Quest指示
        /// </summary>
        public bool MapQuestIcon = true;

        public bool UseCompass = false;

        public bool MapPlayerPosition = false;

        public bool UseDelayLoading = false;

        public bool HorizontalReaction = false;

        public bool VerticalReaction = false;

        /// <summary>
        /// The property initializer gives a newly constructed instance a GraphicsSetting. Default()
        /// and the Screen reset replace it with one whose nested settings are filled in explicitly.
        /// </summary>
        public GraphicsSetting Graphics { get; set; } = new GraphicsSetting();

        /// <summary>
        /// 移動速度
        /// </summary>
        public float CameraSpeed = 1.0f;
        /// <summary>
        /// 鏡頭依游標移動
        /// </summary>
        public bool CameraFollowCursor = true;
        /// <summary>
        /// No case of Default(group) resets this field or IsRemoteMod, so they keep whatever value
        /// was last saved or assigned.
        /// </summary>
        public string CurrentMod = "J2";

        public bool IsRemoteMod = false;
    }

}
