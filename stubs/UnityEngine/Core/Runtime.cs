// Stand-in for Unity's runtime services: Debug (Log/LogWarning to stdout, errors/asserts/exceptions to stderr),
// Time (fixed 1/60 step, scaled by timeScale), Application (paths set by EngineHost.Reset), Random (seedable),
// SystemInfo (a device = a persistent data folder), Screen,
// LayerMask.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        static string Str(object m) { return m == null ? "Null" : m.ToString(); }
        static void Out(LogType type, string text)
        {
            if (type == LogType.Log) Console.Out.WriteLine(text);
            else if (type == LogType.Warning) Console.Out.WriteLine("Warning: " + text);
            else
            {
                EngineHost.ErrorLog.Add(text);
                Console.Error.WriteLine((type == LogType.Exception ? "" : "Error: ") + text);
            }
        }

        public static void Log(object message) { Out(LogType.Log, Str(message)); }
        public static void Log(object message, Object context) { Out(LogType.Log, Str(message)); }
        public static void LogFormat(string format, params object[] args) { Out(LogType.Log, string.Format(format, args)); }
        public static void LogFormat(Object context, string format, params object[] args) { Out(LogType.Log, string.Format(format, args)); }
        public static void LogWarning(object message) { Out(LogType.Warning, Str(message)); }
        public static void LogWarning(object message, Object context) { Out(LogType.Warning, Str(message)); }
        public static void LogWarningFormat(string format, params object[] args) { Out(LogType.Warning, string.Format(format, args)); }
        public static void LogWarningFormat(Object context, string format, params object[] args) { Out(LogType.Warning, string.Format(format, args)); }
        public static void LogError(object message) { Out(LogType.Error, Str(message)); }
        public static void LogError(object message, Object context) { Out(LogType.Error, Str(message)); }
        public static void LogErrorFormat(string format, params object[] args) { Out(LogType.Error, string.Format(format, args)); }
        public static void LogErrorFormat(Object context, string format, params object[] args) { Out(LogType.Error, string.Format(format, args)); }
        public static void LogException(Exception exception) { Out(LogType.Exception, exception.ToString()); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }
    }

    public static class Time
    {
        public const float Step = 1f / 60f;
        internal static float _time;
        internal static Stopwatch _clock = Stopwatch.StartNew();
        static float _timeScale = 1f;

        /// <summary>
        /// deltaTime never reflects wall-clock frame length here. Unity measures the real time the
        /// last frame took.
        /// </summary>
        public static float deltaTime { get { return Step * _timeScale; } }
        public static float time { get { return _time; } }
        /// <summary>Wall-clock seconds since EngineHost.Reset.</summary>
        public static float realtimeSinceStartup { get { return (float)_clock.Elapsed.TotalSeconds; } }
        public static float timeScale
        {
            get { return _timeScale; }
            set { if (value < 0f) throw new ArgumentException("timeScale must be >= 0"); _timeScale = value; }
        }

        internal static void Reset() { _time = 0f; _timeScale = 1f; _clock = Stopwatch.StartNew(); }
        internal static void Advance() { _time += deltaTime; }
    }

    public enum RuntimePlatform { OSXPlayer = 1, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
    public enum SystemLanguage { English = 10, Unknown = 42 }

    public static class Application
    {
        internal static string _dataPath = "", _persistentDataPath = "";

        public static string dataPath { get { return _dataPath; } }
        public static string streamingAssetsPath { get { return Path.Combine(_dataPath, "StreamingAssets"); } }
        public static string persistentDataPath { get { return _persistentDataPath; } }
        /// <summary>
        /// platform, version and systemLanguage are fixed values here. Unity reports the running
        /// platform, the version in the project's settings and the device's language.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static string version { get { return "1.0.0"; } }
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        /// <summary>Set by Quit: the host stops running frames when it sees it.</summary>
        public static bool quitRequested { get; internal set; }
        /// <summary>
        /// Quit only sets the flag and logs. Unity ends the player, and the call is ignored in the
        /// editor.
        /// </summary>
        public static void Quit() { quitRequested = true; Debug.Log("Application.Quit"); }
        /// <summary>
        /// OpenURL only logs the address. Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL " + url); }
    }

    /// <summary>Seedable: setting state makes a run repeat.</summary>
    public static class Random
    {
        public struct State { internal int seed; internal long calls; }
        static System.Random _rng = new System.Random();
        static State _state = new State { seed = Environment.TickCount };

        public static State state
        {
            get { return _state; }
            set { _state = value; _rng = new System.Random(value.seed); for (long i = 0; i < value.calls; i++) _rng.NextDouble(); _state.calls = value.calls; }
        }
        static double Next() { _state.calls++; return _rng.NextDouble(); }

        /// <summary>min inclusive, max exclusive (returns min when max &lt;= min).</summary>
        public static int Range(int min, int max) { return max <= min ? min : min + (int)(Next() * (max - min)); }
        /// <summary>min and max inclusive.</summary>
        public static float Range(float min, float max) { return min + (float)Next() * (max - min); }
        public static float value { get { return (float)Next(); } }
    }

    public static class SystemInfo
    {
        /// <summary>One id per install: made once and kept in persistentDataPath.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "device-id.txt");
                if (File.Exists(path)) return File.ReadAllText(path).Trim();
                string id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(Application.persistentDataPath);
                File.WriteAllText(path, id);
                return id;
            }
        }
        /// <summary>
        /// deviceModel is always "PC" here. Unity reports the real device's model.
        /// </summary>
        public static string deviceModel { get { return "PC"; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Width and height start at a fixed portrait 1080 by 1920 and change only through the
        /// internal setters. Unity reports the real screen size.
        /// </summary>
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
    }

    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        public int value { get { return m_Mask; } set { m_Mask = value; } }
        public static implicit operator int(LayerMask m) { return m.m_Mask; }
        public static implicit operator LayerMask(int i) { return new LayerMask { m_Mask = i }; }
        /// <summary>Unity's built-in layers; other names are unknown (-1).</summary>
        static readonly string[] Builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>
        /// Unity also resolves layer names added in the project's settings; every such name gives
        /// -1 here.
        /// </summary>
        public static int NameToLayer(string layerName) { return Array.IndexOf(Builtin, layerName); }
    }
}
