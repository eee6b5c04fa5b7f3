// Stand-in for UnityEngine's small services: Debug (logs to the console), Application, Random
// (deterministic, seedable), Screen, Cursor, Resources, PlayerPrefs and the legacy Input.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }
    public interface ILogger { void Log(LogType logType, object message); void LogException(Exception exception); }

    public static class Debug
    {
        /// <summary>Stand-in: every message logged, newest last (a host or test may read or clear it).</summary>
        public static readonly List<(LogType type, string message)> Messages = new List<(LogType, string)>();
        public static bool isDebugBuild => true;
        public static bool developerConsoleVisible { get; set; }
        static void Write(LogType t, object m)
        {
            var s = m?.ToString() ?? "Null";
            lock (Messages) Messages.Add((t, s));
            var w = t == LogType.Log ? Console.Out : Console.Error;
            w.WriteLine("[Unity " + t + "] " + s);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// DrawLine, DrawRay and Break do nothing in this stub, while in Unity the lines appear in
        /// the Scene view and Break pauses the editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0f, bool depthTest = true) { }
        public static void Break() { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum SystemLanguage { English = 10, Unknown = 42 }
    public static class Application
    {
        public static string dataPath { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Game_Data");
        public static string persistentDataPath { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "unity-persistent");
        public static string streamingAssetsPath => System.IO.Path.Combine(dataPath, "StreamingAssets");
        public static string temporaryCachePath => System.IO.Path.GetTempPath();
        public static string version { get; set; } = "1.0";
        public static string unityVersion => "2022.3.9f1";
        public static string productName { get; set; } = "Lethal Company";
        public static string companyName { get; set; } = "Zeekerss";
        public static string identifier => "com." + companyName + "." + productName;
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isFocused { get; set; } = true;
        public static bool isBatchMode => true;
        public static bool runInBackground { get; set; } = true;
        public static int targetFrameRate { get; set; } = -1;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        /// <summary>
        /// Quit does nothing here and the quitting event is never raised, while a Unity player
        /// shuts down on Quit.
        /// </summary>
        public static void Quit() { }
        public static void Quit(int exitCode) { }
        public static void OpenURL(string url) { }
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
#pragma warning disable CS0067
        /// <summary>
        /// Never raised in this stub, because Write does not invoke it; Unity raises it for every
        /// logged message.
        /// </summary>
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
#pragma warning restore CS0067
    }

    public static class Random
    {
        public struct State { internal uint s; }
        static uint s_State = 0x2545F491u;
        public static State state { get => new State { s = s_State }; set => s_State = value.s == 0 ? 1u : value.s; }
        public static void InitState(int seed) { s_State = (uint)seed; if (s_State == 0) s_State = 1; }
        /// <summary>
        /// A single 32-bit xorshift step, unlike Unity's 128-bit Xorshift state, so the same seed
        /// gives different numbers here than in Unity.
        /// </summary>
        static uint Next() { uint x = s_State; x ^= x << 13; x ^= x >> 17; x ^= x << 5; s_State = x; return x; }
        public static float value => (Next() & 0xFFFFFF) / 16777215f;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive) => maxExclusive <= minInclusive ? minInclusive : minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
        public static Vector3 insideUnitSphere { get { Vector3 v; do v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; } }
        public static Vector3 onUnitSphere { get { Vector3 v; do v = insideUnitSphere; while (v.sqrMagnitude < 1e-6f); return v.normalized; } }
        public static Vector2 insideUnitCircle { get { Vector2 v; do v = new Vector2(Range(-1f, 1f), Range(-1f, 1f)); while (v.sqrMagnitude > 1f); return v; } }
        public static Quaternion rotation => Quaternion.Normalize(new Quaternion(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f)));
        /// <summary>
        /// Same as rotation here: a normalized random point of the 4D cube, which is not spread
        /// evenly over rotations the way Unity's rotationUniform is.
        /// </summary>
        public static Quaternion rotationUniform => rotation;
        public static Color ColorHSV() => Color.HSVToRGB(value, value, value);
    }

    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }
    public struct Resolution { public int width { get; set; } public int height { get; set; } public int refreshRate { get; set; } }
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 96f;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;
        public static Resolution currentResolution => new Resolution { width = width, height = height, refreshRate = 60 };
        /// <summary>
        /// Both overloads change width and height at once, whereas Unity applies a resolution
        /// switch only after the current frame.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
        public static void SetResolution(int w, int h, FullScreenMode mode) { width = w; height = h; fullScreenMode = mode; }
    }
    public enum CursorLockMode { None = 0, Locked = 1, Confined = 2 }
    public enum CursorMode { Auto = 0, ForceSoftware = 1 }
    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class Resources
    {
        /// <summary>Stand-in: assets a host registers under a path, for Load and GetBuiltinResource.</summary>
        public static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type) => Registered.TryGetValue(path, out var o) && type.IsInstanceOfType(o) ? o : null;
        /// <summary>
        /// Matches every key that merely starts with path, so "a" also takes "ab/x", whereas Unity
        /// loads only the folder or file at path.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => Registered.Where(kv => kv.Key.StartsWith(path)).Select(kv => kv.Value).OfType<T>().ToArray();
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.FindObjectsOfType(typeof(T), true).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType(type, true);
        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            if (Registered.TryGetValue(path, out var o) && o is T t) return t;
            if (typeof(T) == typeof(Font)) { var f = new Font(System.IO.Path.GetFileNameWithoutExtension(path)); Registered[path] = f; return f as T; }
            return null;
        }
        public static void UnloadAsset(Object assetToUnload) { }
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Prefs live only in this dictionary for the life of the process, and Save does nothing;
        /// Unity writes them to persistent storage.
        /// </summary>
        static readonly Dictionary<string, object> s = new Dictionary<string, object>();
        public static void SetInt(string k, int v) => s[k] = v;
        public static void SetFloat(string k, float v) => s[k] = v;
        public static void SetString(string k, string v) => s[k] = v;
        public static int GetInt(string k, int d = 0) => s.TryGetValue(k, out var v) && v is int i ? i : d;
        public static float GetFloat(string k, float d = 0f) => s.TryGetValue(k, out var v) && v is float f ? f : d;
        public static string GetString(string k, string d = "") => s.TryGetValue(k, out var v) && v is string x ? x : d;
        public static bool HasKey(string k) => s.ContainsKey(k);
        public static void DeleteKey(string k) => s.Remove(k);
        public static void DeleteAll() => s.Clear();
        public static void Save() { }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "stand-in";
        public static string operatingSystem => Environment.OSVersion.ToString();
        public static int processorCount => Environment.ProcessorCount;
        public static int systemMemorySize => 24576;
        public static string graphicsDeviceName => "Null Device";
    }

    public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt, Mouse0 = 323, Mouse1, Mouse2 }
    public static class Input
    {
        /// <summary>Stand-in: keys a host holds down.</summary>
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static bool GetKey(KeyCode k) => Held.Contains(k);
        /// <summary>
        /// Always false, even when a key has just been added to Held; Unity reports true on the
        /// frame the key goes down. The other Down and Up queries, the axes and the buttons
        /// likewise give only false or 0 here.
        /// </summary>
        public static bool GetKeyDown(KeyCode k) => false;
        public static bool GetKeyUp(KeyCode k) => false;
        public static bool GetMouseButton(int b) => Held.Contains(KeyCode.Mouse0 + b);
        public static bool GetMouseButtonDown(int b) => false;
        public static bool GetMouseButtonUp(int b) => false;
        public static float GetAxis(string name) => 0f;
        public static float GetAxisRaw(string name) => 0f;
        public static bool GetButton(string name) => false;
        public static bool GetButtonDown(string name) => false;
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; set; }
        public static bool anyKey => Held.Count > 0;
        public static bool anyKeyDown => false;
    }

    public class TextAsset : Object
    {
        readonly string m_Text; readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Text = text ?? ""; m_Bytes = System.Text.Encoding.UTF8.GetBytes(m_Text); }
        public string text => m_Text;
        public byte[] bytes => m_Bytes;
        public override string ToString() => m_Text;
    }

    public sealed class AssetBundle : Object
    {
        readonly Dictionary<string, Object> m_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>Stand-in: bundles a host registers by file path, for LoadFromFile.</summary>
        public static readonly Dictionary<string, AssetBundle> Registered = new Dictionary<string, AssetBundle>();
        public static AssetBundle LoadFromFile(string path) => Registered.TryGetValue(path, out var b) ? b : null;
        /// <summary>
        /// Always null here, whereas Unity builds a bundle from the bytes.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary) => null;
        public void Add(string name, Object asset) => m_Assets[name] = asset;
        public T LoadAsset<T>(string name) where T : Object => m_Assets.TryGetValue(name, out var o) ? o as T : null;
        public Object LoadAsset(string name) => m_Assets.TryGetValue(name, out var o) ? o : null;
        public Object LoadAsset(string name, Type type) => m_Assets.TryGetValue(name, out var o) && type.IsInstanceOfType(o) ? o : null;
        public T[] LoadAllAssets<T>() where T : Object => m_Assets.Values.OfType<T>().ToArray();
        public Object[] LoadAllAssets() => m_Assets.Values.ToArray();
        public string[] GetAllAssetNames() => m_Assets.Keys.ToArray();
        public bool Contains(string name) => m_Assets.ContainsKey(name);
        public void Unload(bool unloadAllLoadedObjects) { }
    }
}
