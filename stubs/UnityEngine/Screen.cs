// Stand-in for the Unity engine: Screen, Resolution, Display and QualitySettings. One 1920x1080 display; the
// screen starts full screen at that size, then, as in Unity, at the size and mode the last run left (kept in
// PlayerPrefs under Unity's keys). Set values are kept and read back; nothing changes on a real display.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FullScreenMode { ExclusiveFullScreen = 0, FullScreenWindow = 1, MaximizedWindow = 2, Windowed = 3 }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public sealed class Screen
    {
        const string WidthKey = "Screenmanager Resolution Width";
        const string HeightKey = "Screenmanager Resolution Height";
        const string ModeKey = "Screenmanager Fullscreen mode";

        static bool loaded;
        static int w, h;
        static FullScreenMode mode;

        // Read from PlayerPrefs on first use in a run.
        static int _width { get { Load(); return w; } }
        static int _height { get { Load(); return h; } }
        static FullScreenMode _fullScreenMode { get { Load(); return mode; } }

        static void Load()
        {
            if (loaded) return;
            loaded = true;
            w = PlayerPrefs.GetInt(WidthKey, 1920);
            h = PlayerPrefs.GetInt(HeightKey, 1080);
            mode = (FullScreenMode)PlayerPrefs.GetInt(ModeKey, (int)FullScreenMode.FullScreenWindow);
        }

        static void Store(int width, int height, FullScreenMode fullScreenMode)
        {
            Load();
            w = width;
            h = height;
            mode = fullScreenMode;
            PlayerPrefs.SetInt(WidthKey, width);
            PlayerPrefs.SetInt(HeightKey, height);
            PlayerPrefs.SetInt(ModeKey, (int)fullScreenMode);
        }

        // A new run reads the kept size and mode again.
        internal static void Reset() { loaded = false; }

        static readonly int[] sizes =
        {
            640, 480, 800, 600, 1024, 768, 1280, 720, 1280, 800, 1280, 1024, 1360, 768, 1366, 768,
            1440, 900, 1600, 900, 1680, 1050, 1920, 1080, 2560, 1440, 3840, 2160,
        };

        public static int width { get { return _width; } }
        public static int height { get { return _height; } }
        public static float dpi { get { return 96f; } }

        public static bool fullScreen
        {
            get { return _fullScreenMode != FullScreenMode.Windowed; }
            set { Store(_width, _height, value ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed); }
        }

        public static FullScreenMode fullScreenMode { get { return _fullScreenMode; } set { Store(_width, _height, value); } }

        /// <summary>The sizes the display supports, smallest first.</summary>
        public static Resolution[] resolutions
        {
            get
            {
                Display d = Display.main;
                List<Resolution> list = new List<Resolution>();
                for (int i = 0; i < sizes.Length; i += 2)
                {
                    if (sizes[i] <= d.systemWidth && sizes[i + 1] <= d.systemHeight)
                        list.Add(new Resolution { width = sizes[i], height = sizes[i + 1], refreshRate = 60 });
                }
                return list.ToArray();
            }
        }

        /// <summary>The screen's size in full screen, else the desktop's.</summary>
        public static Resolution currentResolution
        {
            get
            {
                if (fullScreen)
                    return new Resolution { width = _width, height = _height, refreshRate = 60 };
                return new Resolution { width = Display.main.systemWidth, height = Display.main.systemHeight, refreshRate = 60 };
            }
        }

        /// <summary>Takes effect at once (Unity applies it at the end of the frame).</summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Store(width, height, fullscreenMode);
        }
    }

    public class Display
    {
        public static Display[] displays = { new Display() };

        bool _active = true;

        Display() { }

        public static Display main { get { return displays[0]; } }

        public int systemWidth { get { return 1920; } }
        public int systemHeight { get { return 1080; } }
        public int renderingWidth { get { return this == displays[0] ? Screen.width : systemWidth; } }
        public int renderingHeight { get { return this == displays[0] ? Screen.height : systemHeight; } }
        public bool active { get { return _active; } }

        public void Activate() { _active = true; }
    }

    public enum ShadowQuality { Disable = 0, HardOnly = 1, All = 2 }

    /// <summary>
    /// Six levels with Unity's default names. Setting a level applies its presets (shadows, vSyncCount,
    /// antiAliasing), which can then be changed one by one. The highest level is the current one at start.
    /// </summary>
    public sealed class QualitySettings : Object
    {
        static readonly string[] levelNames = { "Fastest", "Fast", "Simple", "Good", "Beautiful", "Fantastic" };
        static readonly ShadowQuality[] levelShadows = { ShadowQuality.Disable, ShadowQuality.Disable, ShadowQuality.HardOnly, ShadowQuality.All, ShadowQuality.All, ShadowQuality.All };
        static readonly int[] levelVSync = { 0, 0, 1, 1, 1, 1 };
        static readonly int[] levelAntiAliasing = { 0, 0, 0, 0, 2, 2 };

        static int level = -1;
        static ShadowQuality _shadows;
        static int _vSyncCount;
        static int _antiAliasing;

        QualitySettings() { }

        public static string[] names { get { return (string[])levelNames.Clone(); } }

        static void EnsureLevel()
        {
            if (level < 0)
                SetQualityLevel(levelNames.Length - 1);
        }

        public static int GetQualityLevel()
        {
            EnsureLevel();
            return level;
        }

        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }

        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            level = Mathf.Clamp(index, 0, levelNames.Length - 1);
            _shadows = levelShadows[level];
            _vSyncCount = levelVSync[level];
            _antiAliasing = levelAntiAliasing[level];
        }

        // A new run starts at the project's default level.
        internal static void Reset() { level = -1; }

        public static ShadowQuality shadows { get { EnsureLevel(); return _shadows; } set { EnsureLevel(); _shadows = value; } }
        public static int vSyncCount { get { EnsureLevel(); return _vSyncCount; } set { EnsureLevel(); _vSyncCount = Mathf.Clamp(value, 0, 4); } }
        public static int antiAliasing { get { EnsureLevel(); return _antiAliasing; } set { EnsureLevel(); _antiAliasing = value; } }
    }
}
