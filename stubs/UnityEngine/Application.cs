// Stand-in for the Unity engine: Application (Quit ends the frame loop; paths under HOME), RuntimePlatform,
// PlayerPrefs (kept in a file under persistentDataPath) and Resources (objects the start registered by path).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32
    }

    public class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static bool quitRequested;

        static Application() { Reset(); }

        public static bool isPlaying { get { return true; } }
        public static bool isEditor { get { return false; } }
        public static bool isFocused { get; internal set; }
        public static bool isMobilePlatform { get { return false; } }
        public static bool isConsolePlatform { get { return false; } }
        public static bool runInBackground { get; set; }
        public static int targetFrameRate { get; set; }
        /// <summary>
        /// These names are fixed here; Unity takes them from the project's player settings.
        /// </summary>
        public static string companyName { get { return "DefaultCompany"; } }
        public static string productName { get { return "Game"; } }
        public static string version { get { return "1.0"; } }
        public static string unityVersion { get { return "2018.4.0f1"; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        static string Home
        {
            get { return Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile); }
        }

        /// <summary>
        /// Built the same way on every system; Unity uses this folder layout only on Linux and
        /// other folders on Windows and macOS.
        /// </summary>
        public static string persistentDataPath { get { return Path.Combine(Home, ".config", "unity3d", companyName, productName); } }
        public static string temporaryCachePath { get { return Path.Combine(Path.GetTempPath(), companyName, productName); } }
        public static string dataPath { get { return Path.Combine(AppContext.BaseDirectory, "Data"); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        // The frame loop stops at the end of the current frame, after OnApplicationQuit.
        public static void Quit() { quitRequested = true; }
        /// <summary>
        /// The exit code is ignored here; Unity's player ends its process with it.
        /// </summary>
        public static void Quit(int exitCode) { quitRequested = true; }

        // Nothing is rendered here, so there is no picture to write.
        public static void CaptureScreenshot(string filename) { }
        public static void CaptureScreenshot(string filename, int superSize) { }

        /// <summary>
        /// The link is only logged here; Unity opens it with the system's default handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        internal static bool HasLogListeners { get { return logMessageReceived != null; } }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            var handler = logMessageReceived;
            if (handler != null) handler(condition, stackTrace, type);
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            quitRequested = false;
            isFocused = true;
            runInBackground = false;
            targetFrameRate = -1;
        }
    }

    public sealed class PlayerPrefs
    {
        static Dictionary<string, object> values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        // One entry a line: kind (i/f/s), tab, key, tab, value; tabs, newlines and backslashes escaped.
        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                foreach (var line in File.ReadAllLines(FilePath))
                {
                    var parts = line.Split('\t');
                    if (parts.Length != 3) continue;
                    var key = Unescape(parts[1]);
                    var v = Unescape(parts[2]);
                    if (parts[0] == "i") values[key] = int.Parse(v, CultureInfo.InvariantCulture);
                    else if (parts[0] == "f") values[key] = float.Parse(v, CultureInfo.InvariantCulture);
                    else values[key] = v;
                }
                return values;
            }
        }

        static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

        static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
                char c = s[++i];
                sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Every change rewrites the whole file at once, while Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }

        static T Get<T>(string key, T defaultValue)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is T ? (T)v : defaultValue;
        }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value ?? ""); }
        public static int GetInt(string key) { return Get(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public static float GetFloat(string key) { return Get(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public static string GetString(string key) { return Get(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Values)
            {
                string kind = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
                var text = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(kind).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(text)).Append('\n');
            }
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, sb.ToString());
        }

        // Forgets what was read, so the next access reads the file again (its folder may have changed).
        internal static void Reset() { values = null; }
    }

    public sealed class Resources
    {
        static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        internal static void Register(string path, Object asset) { registered[path] = asset; }
        internal static void Reset() { registered.Clear(); }

        static Object Match(Object o, Type type)
        {
            if (o == null) return null;
            if (type.IsInstanceOfType(o)) return o;
            var go = o as GameObject;
            return go != null && typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o;
            return registered.TryGetValue(path, out o) ? Match(o, systemTypeInstance) : null;
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var list = new List<Object>();
            var prefix = path.TrimEnd('/');
            foreach (var kv in registered)
            {
                if (prefix.Length > 0 && kv.Key != prefix && !kv.Key.StartsWith(prefix + "/", StringComparison.Ordinal)) continue;
                var m = Match(kv.Value, systemTypeInstance);
                if (m != null) list.Add(m);
            }
            return list.ToArray();
        }

        public static T[] LoadAll<T>(string path) where T : Object { return Array.ConvertAll(LoadAll(path, typeof(T)), o => (T)o); }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            // Finished before it is returned, and nothing is freed. Unity's operation completes
            // later, after unloading assets that nothing references.
            op.Finish();
            return op;
        }
    }
}
