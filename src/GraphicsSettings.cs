/*
 * Groups the screen resolutions into 4:3, 16:10, 16:9 and a catch-all group, and exposes quality,
 * VSync, shadow, anti-aliasing and monitor settings. Init builds the default ratios and calls
 * InitResolutions, which buckets Screen.resolutions, drops empty groups and fills the name arrays.
 * The aspect-ratio and resolution indices used by GetResolutionArray, SetResolution and the
 * Current properties all refer to those compacted groups. SwitchMonitor runs a coroutine on a
 * caller's MonoBehaviour. That coroutine stores the monitor in PlayerPrefs, applies its native
 * resolution, rebuilds the groups and raises OnMonitorChanged.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GraphicsSettings
{
    /// <summary>
    /// Candidate ratios; the last entry has ratio 0 and takes any resolution that no other entry
    /// matches.
    /// </summary>
    AspectRatio[] _DefaultAspectRatioArray;
    /// <summary>
    /// Ratios that still have resolutions after InitResolutions; entry i here describes
    /// _ResolutionArray[i].
    /// </summary>
    AspectRatio[] _AspectRatioArray;
    string[] _AspectRatioNameArray;
    List<ResolutionExtension>[] _ResolutionArray;
    /// <summary>
    /// "W x H" names per group, parallel to _ResolutionArray.
    /// </summary>
    string[][] _ResolutionNameArray;
    string[] _DisplayNameArray;

    public string[] AspectRatioNameArray
    {
        get
        {
            // Built on demand only if InitResolutions has not already filled it.
            if (_AspectRatioNameArray == null)
            {
                _AspectRatioNameArray = new string[_AspectRatioArray.Length];
                for (int i = 0; i < _AspectRatioNameArray.Length; i++)
                {
                    _AspectRatioNameArray[i] = _AspectRatioArray[i].Name;
                }
            }
            return _AspectRatioNameArray;
        }
    }
    public int CurrentAspectRatio { get; private set; }
    public int CurrentResolution { get; private set; }
    public bool IsFullScreen { get { return Screen.fullScreen; } }

    public string[] DisplayNameArray
    {
        get
        {
            // Rebuilt when the display count changes; numbering is 1-based, so displays[0] gets
            // the localized word followed by 1.
            if (_DisplayNameArray == null || _DisplayNameArray.Length != Display.displays.Length)
            {
                _DisplayNameArray = new string[Display.displays.Length];
                for (int i = 0; i < _DisplayNameArray.Length; i++)
                {
                    _DisplayNameArray[i] = string.Format("{0} {1}", I2.Loc.ScriptLocalization.Get("MainMenu/Display"), (i + 1));
                }
            }
            return _DisplayNameArray;
        }
    }

    /// <summary>
    /// PlayerPrefs.GetInt returns 0 when the key is absent, so the first display is used until
    /// ResetResolutionInNextFrame stores a choice.
    /// </summary>
    public int ActiveDisplayNumber { get { return PlayerPrefs.GetInt("UnitySelectMonitor"); } }

    public int NativeAspetcRatio
    {
        get
        {
            // Compares truncated ratios as InitResolutions does; a 1920 × 1080 native size gives
            // 17 and matches 16:9. With no match it returns the last remaining group, which is the
            // catch-all only when that group has entries.
            int width = Display.displays[ActiveDisplayNumber].systemWidth;
            int height = Display.displays[ActiveDisplayNumber].systemHeight;
            float ratio = PrepareRatioFloat(((float)width) / (float)height);
            for (int i = 0; i < _AspectRatioArray.Length; i++)
            {
                if (ratio == PrepareRatioFloat(_AspectRatioArray[i].Ratio))
                    return i;
            }
            return _AspectRatioArray.Length - 1;
        }
    }

    public int NativeResolution
    {
        get
        {
            int width = Display.displays[ActiveDisplayNumber].systemWidth;
            int height = Display.displays[ActiveDisplayNumber].systemHeight;
            // Searches only the group chosen by NativeAspetcRatio for an exact width and height;
            // -1 means the native size is not listed there.
            int i = NativeAspetcRatio;
            for (int j = 0; j < _ResolutionArray[i].Count; j++)
            {
                if (width == _ResolutionArray[i][j].Resolution.width)
                {
                    if (height == _ResolutionArray[i][j].Resolution.height)
                    {
                        return j;
                    }
                }
            }

            return -1;
        }
    }

    public int Quality
    {
        get { return QualitySettings.GetQualityLevel(); }
        set { QualitySettings.SetQualityLevel(value); }
    }

    public string[] QualityNameArray
    {
        get
        {
            // Rebuilt on every read, using the localized text under "MainMenu/" plus each quality
            // level name.
            string[] QualityNames = new string[QualitySettings.names.Length];
            for (int i = 0; i < QualityNames.Length; i++)
            {
                QualityNames[i] = I2.Loc.ScriptLocalization.Get($"MainMenu/{QualitySettings.names[i]}");
            }
            return QualityNames;
        }
    }

    public int VSync
    {
        get { return QualitySettings.vSyncCount; }
        set { QualitySettings.vSyncCount = value; }
    }
    public ShadowQuality Shadows
    {
        get { return QualitySettings.shadows; }
        set { QualitySettings.shadows = value;}
    }
    public int Antialising
    {
        get { return QualitySettings.antiAliasing; }
        set { QualitySettings.antiAliasing = value; }
    }
    public event Action OnMonitorChanged;

    bool initilitzed = false;
    MainLogic mainLogic;

    public void Init(MainLogic mainLogic)
    {
        // Runs once; later calls keep the first MainLogic and the existing groups.
        if (initilitzed)
            return;
        this.mainLogic = mainLogic;
        _DefaultAspectRatioArray = new AspectRatio[] { new AspectRatio(4, 3), new AspectRatio(16, 10), new AspectRatio(16, 9), new AspectRatio(I2.Loc.ScriptLocalization.Get("Common/Other")) };
        InitResolutions();
        initilitzed = true;
    }

    void InitResolutions()
    {
        // Each resolution joins the first default ratio whose truncated value matches, or else the
        // last group. For example, 1366 × 768 gives 17.78 → 17 and joins 16:9, while 1280 × 1024
        // gives 12, matches none and goes to the catch-all.
        Resolution[] resolutions = Screen.resolutions;
        List<List<ResolutionExtension>> Resolution2DList = new List<List<ResolutionExtension>>(_DefaultAspectRatioArray.Length);
        for (int j = 0; j < _DefaultAspectRatioArray.Length; j++)
        {
            Resolution2DList.Add(new List<ResolutionExtension>());
        }
        for (int i = 0; i < resolutions.Length; i++)
        {
            float ratio = PrepareRatioFloat(((float)resolutions[i].width) / (float)resolutions[i].height);
            bool addedToNoRatioList = false;
            for (int j = 0; j < _DefaultAspectRatioArray.Length; j++)
            {
                if (ratio == PrepareRatioFloat(_DefaultAspectRatioArray[j].Ratio))
                {
                    Resolution2DList[j].Add(new ResolutionExtension(resolutions[i]));
                    addedToNoRatioList = true;
                    // The entry equal to the current screen size sets the current indices, as the
                    // position just added; if none matches, they keep their earlier values.
                    if (Screen.height == resolutions[i].height && Screen.width == resolutions[i].width)
                    {
                        CurrentAspectRatio = j;
                        CurrentResolution = Resolution2DList[j].Count - 1;
                    }
                    break;
                }
            }
            if (!addedToNoRatioList)
            {
                Resolution2DList[_DefaultAspectRatioArray.Length - 1].Add(new ResolutionExtension(resolutions[i]));
                if (Screen.height == resolutions[i].height && Screen.width == resolutions[i].width)
                {
                    CurrentAspectRatio = _DefaultAspectRatioArray.Length - 1;
                    CurrentResolution = Resolution2DList[_DefaultAspectRatioArray.Length - 1].Count - 1;
                }
            }
        }

        List<AspectRatio> aspectRatioList = new List<AspectRatio>();
        // Empty groups are dropped. Walking backwards keeps the remaining indices valid and keeps
        // the two arrays aligned. CurrentAspectRatio was set before this removal and is shifted
        // down for each group removed before it.
        for (int j = _DefaultAspectRatioArray.Length - 1; j >= 0; j--)
        {
            if (Resolution2DList[j].Count == 0)
            {
                Resolution2DList.RemoveAt(j);
                if (j < CurrentAspectRatio)
                    CurrentAspectRatio--;
            }
            else
            {
                aspectRatioList.Insert(0, _DefaultAspectRatioArray[j]);
            }
        }

        _ResolutionArray = Resolution2DList.ToArray();
        _AspectRatioArray = aspectRatioList.ToArray();

        _AspectRatioNameArray = new string[_AspectRatioArray.Length];
        for (int j = 0; j < _AspectRatioNameArray.Length; j++)
        {
            _AspectRatioNameArray[j] = _AspectRatioArray[j].Name;
        }

        _ResolutionNameArray = new string[_ResolutionArray.Length][];
        for (int i = 0; i < _ResolutionNameArray.Length; i++)
        {
            _ResolutionNameArray[i] = new string[_ResolutionArray[i].Count];
            for (int j = 0; j < _ResolutionNameArray[i].Length; j++)
            {
                _ResolutionNameArray[i][j] = _ResolutionArray[i][j].Name;
            }
        }
    }

    /// <summary>
    /// Truncates to one decimal step, so 16:9 → 1.777… → 17, 16:10 → 16 and 4:3 → 13, and sizes
    /// with nearby ratios share a bucket; the catch-all ratio 0 stays 0.
    /// </summary>
    float PrepareRatioFloat(float ratio)
    {
        return (float)Math.Truncate(10 * ratio);
    }

    public string[] GetResolutionArray(int aspectRatio)
    {
        // Returns null before Init; aspectRatio indexes the compacted groups.
        if (!initilitzed)
            return null;
        return _ResolutionNameArray[aspectRatio];
    }

    public void SetResolution(int aspectRatio, int resolution, bool fullScreen)
    {
        if (!initilitzed)
            return;

        // The cursor is unlocked before the change and locked again through MainLogic only for
        // full screen.
        Cursor.lockState = CursorLockMode.None;
        Screen.SetResolution(_ResolutionArray[aspectRatio][resolution].Resolution.width, _ResolutionArray[aspectRatio][resolution].Resolution.height, fullScreen);
        if (fullScreen)
        {
            mainLogic.LockCursor();
        }
        // The stored indices refer to the groups built by the last InitResolutions.
        CurrentAspectRatio = aspectRatio;
        CurrentResolution = resolution;
    }

    public bool SwitchMonitor(int monitorNumber, MonoBehaviour Caller)
    {
        if(!IsFullScreen)
        {
            Log.LogWarning("Trying to switch monitors while not in full screen mode.");
            return false;
        }
        // This class is not a MonoBehaviour, so the coroutine runs on the caller, which must be
        // active for StartCoroutine to run it.
        if (Caller == null || !Caller.gameObject.activeInHierarchy)
        {
            Log.Warning("Caller of SwitchMonitor mustn't be null and must be active in hierarchy.");
            return false;
        }
        if (monitorNumber >= Display.displays.Length)
        {
            Log.Warning("Display " + monitorNumber + " doesn't exist.");
            return false;
        }
        // True only means the switch was started; it completes over the next frames.
        Caller.StartCoroutine(ResetResolutionInNextFrame(monitorNumber));

        return true;
    }

    System.Collections.IEnumerator ResetResolutionInNextFrame(int monitorNumber)
    {
        // Reads the target's native size before anything changes; if the window already has that
        // size, it first switches to 800 × 600 full screen.
        int width = Display.displays[monitorNumber].systemWidth;
        int height = Display.displays[monitorNumber].systemHeight;
        if (width == Screen.width && height == Screen.height)
            Screen.SetResolution(800, 600, true);
        yield return null;
        // Written before NativeResolution runs, because that getter reads the active display from
        // this preference.
        PlayerPrefs.SetInt("UnitySelectMonitor", monitorNumber);
        yield return null;
        // NativeResolution searches the groups from the previous InitResolutions; when it finds
        // nothing, the raw native size is applied and the current indices are left unchanged.
        int nativeResolution = NativeResolution;
        if (nativeResolution >= 0)
            SetResolution(NativeAspetcRatio, nativeResolution, true);
        else
            Screen.SetResolution(width, height, true);
        yield return null;
        // Groups are rebuilt only after the resolution change has had a frame, and
        // OnMonitorChanged then lets listeners refresh their lists.
        InitResolutions();
        if (OnMonitorChanged != null)
            OnMonitorChanged();
    }

    /// <summary>
    /// Ratio is x divided by y and Name is "x:y"; the name-only form has ratio 0 and serves as the
    /// catch-all.
    /// </summary>
    class AspectRatio
    {
        public float Ratio { get; private set; }
        public string Name { get; private set; }

        public AspectRatio(float x, float y)
        {
            Ratio = x / y;
            Name = x + ":" + y;
        }

        public AspectRatio(string name)
        {
            Name = name;
            Ratio = 0;
        }
    }

    /// <summary>
    /// Pairs a Resolution with its "W x H" display name.
    /// </summary>
    class ResolutionExtension
    {
        public Resolution Resolution { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Only width and height are set; other Resolution fields keep their defaults.
        /// </summary>
        public ResolutionExtension(int width, int height)
        {
            Resolution = new Resolution() { width = width, height = height };
            Name = width + " x " + height;
        }

        public ResolutionExtension(Resolution Resolution)
        {
            this.Resolution = Resolution;
            Name = Resolution.width + " x " + Resolution.height;
        }
    }
}
