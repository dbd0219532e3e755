// Stand-in for the Unity engine: time, the application, logging, resources and the serialization attributes.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>A fixed step of 1/30 s a frame, so that runs repeat exactly.</summary>
    public static class Time
    {
        public const float FrameStep = 1f / 30f;

        public static int frameCount { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static float deltaTime => FrameStep * timeScale;
        public static float unscaledDeltaTime => FrameStep;
        public static float fixedDeltaTime { get; set; } = FrameStep;
        /// <summary>
        /// fixedTime equals the frame time here, and fixedDeltaTime is never used in Advance,
        /// unlike Unity, where fixed updates step time by fixedDeltaTime.
        /// </summary>
        public static float fixedTime => time;
        /// <summary>
        /// This follows the fixed frame steps rather than the wall clock. Unity reports real
        /// elapsed seconds.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeSinceLevelLoad => time;

        internal static void Advance()
        {
            frameCount++;
            time += deltaTime;
            unscaledTime += FrameStep;
        }

        internal static void Reset()
        {
            frameCount = 0;
            time = 0f;
            unscaledTime = 0f;
            timeScale = 1f;
        }
    }

    public enum RuntimePlatform { WindowsPlayer, WindowsEditor, LinuxPlayer, OSXPlayer }

    public static class Application
    {
        /// <summary>
        /// These are fixed values: the stub always reports a playing Linux player outside the
        /// editor, whereas Unity reports the actual runtime.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isQuitting { get; internal set; }
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        /// <summary>The player's data folder, as in a built game: a folder inside the game folder.</summary>
        public static string dataPath => Path.Combine(Directory.GetCurrentDirectory(), "Game_Data");
        /// <summary>
        /// Both paths are the working folder, unlike Unity, which uses a per-user data folder and
        /// the StreamingAssets folder inside the data folder.
        /// </summary>
        public static string persistentDataPath => Directory.GetCurrentDirectory();
        public static string streamingAssetsPath => Directory.GetCurrentDirectory();
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        public static event Action quitting;

        /// <summary>Sends OnApplicationQuit to the active behaviours and ends the host's frame loop after the current frame.</summary>
        public static void Quit()
        {
            if (isQuitting) return;
            isQuitting = true;
            Engine.Each("OnApplicationQuit");
            quitting?.Invoke();
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    /// <summary>Writes to standard output; the console's rich-text colour tags are dropped.</summary>
    public static class Debug
    {
        private static readonly Regex RichText = new Regex("</?color[^>]*>");

        public static int ErrorCount { get; internal set; }

        private static void Write(string prefix, object message)
        {
            Console.Out.WriteLine(prefix + RichText.Replace(message?.ToString() ?? "Null", ""));
        }

        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogFormat(string format, params object[] args) => Write("", string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogWarningFormat(string format, params object[] args) => Write("Warning: ", string.Format(format, args));

        public static void LogError(object message)
        {
            ErrorCount++;
            Write("Error: ", message);
        }

        public static void LogError(object message, Object context) => LogError(message);
        public static void LogErrorFormat(string format, params object[] args) => LogError(string.Format(format, args));

        public static void LogException(Exception exception)
        {
            ErrorCount++;
            Write("Exception: ", exception);
        }

        public static void LogException(Exception exception, Object context) => LogException(exception);
        /// <summary>
        /// These are empty, so nothing is drawn, unlike Unity, which draws the line or ray in the
        /// Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this("") { }
        public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }
        public TextAsset(byte[] bytes) { data = bytes; }

        public string text => System.Text.Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    public static partial class Resources
    {
        private static readonly string[] TextExtensions = { ".txt", ".json", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml", ".fnt" };

        /// <summary>TextAssets from files under Resources/ in the working folder; other asset types are absent here.</summary>
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            if (!type.IsAssignableFrom(typeof(TextAsset))) return null;
            var basePath = Path.Combine("Resources", path);
            foreach (var ext in TextExtensions)
                if (File.Exists(basePath + ext)) return new TextAsset(File.ReadAllBytes(basePath + ext)) { name = Path.GetFileName(path) };
            return null;
        }
    }

    /// <summary>As in the engine, allowed on any member (it serializes fields only).</summary>
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : PropertyAttribute
    {
        public readonly string header;
        public HeaderAttribute(string header) { this.header = header; }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class SpaceAttribute : PropertyAttribute
    {
        public SpaceAttribute() { }
        /// <summary>
        /// The height is discarded, unlike Unity, whose attribute keeps it in a height field.
        /// </summary>
        public SpaceAttribute(float height) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : PropertyAttribute
    {
        public readonly float min, max;
        public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
    }

    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) : this(requiredComponent) { m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) : this(requiredComponent, requiredComponent2) { m_Type2 = requiredComponent3; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class ContextMenu : Attribute
    {
        /// <summary>
        /// The item name is discarded, unlike Unity, which keeps it as the menu entry.
        /// </summary>
        public ContextMenu(string itemName) { }
    }
}

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        /// <summary>
        /// The old name is discarded, unlike Unity, which keeps it and uses it to read data
        /// serialized under that name.
        /// </summary>
        public FormerlySerializedAsAttribute(string oldName) { }
    }
}
