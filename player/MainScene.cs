using System;
using System.Collections.Generic;
using System.Linq;
using AL.SoundManager;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// Scene_Main, the first scene: MainLogic with its profile, input, save and loading parts, the main menu with its
/// four windows, the sound manager and its mixer, the achievements, and the prefabs the menu instantiates. Only what
/// a scene file would hold is made here (objects, serialized references, tuning values, blank art); what happens
/// when it starts is the game's own code.
/// </summary>
public static class MainScene
{
    // The mixer snapshots the game transitions to by name.
    static readonly string[] snapshots =
    {
        "MainMenu", "IntroScene", "OutroScene", "InGameNormal", "InGameAction", "InGameFinalBattle", "InGameIHed",
        "EnterAtmosphere", "MothershipDeploy", "Silence",
    };

    // The mixer groups; each has its exposed "<group>Volume" parameter, which the options window and the profile set.
    static readonly string[] mixerGroups = { "Master", "Music", "SFX", "Ambient", "Voice", "UI" };

    // The sound effects the game plays by name: the menu's and the click sounds (UI, heard while the game is paused
    // behind the menu), the game's named effects and those the other scenes' data name. Their clips are blank.
    static readonly string[] uiSounds =
    {
        "pop_up", "popup_warning", "small_button_click", "big_button_click", "checkbox", "selection", "research_started",
        "research_tree", "engage_stellar_gate", "map_zoom",
    };
    static readonly string[] gameSounds = { "flood", "meteor", "place_building", "voice.comments.printed.1", "voice.comments.trapper.1" };

    // The cinematics' clips, with their lengths in seconds (the scenes that play them wait for them).
    static readonly Dictionary<string, float> cinematicSounds = new Dictionary<string, float>
    {
        { IntroScene.VoiceOverClip, IntroScene.VoiceOverLength },
        { OutroScene.MusicClip, 60f },
        { OutroScene.VoiceOutroClip, 20f },
        { OutroScene.CreditsSongClip, 120f },
    };

    // The goal of each Steam achievement (the stat reaches it); the rest unlock at their first count.
    static readonly Dictionary<EAchievement, int> achievementGoals = new Dictionary<EAchievement, int>
    {
        { EAchievement.ForScience, 20 },
        { EAchievement.GoFixycoilGo, 5 },
        { EAchievement.StillHere, 10 },
        { EAchievement.TheCleaner, 10 },
        { EAchievement.Miner, 10 },
        { EAchievement.What, 10 },
        { EAchievement.ItsATrapper, 10 },
        { EAchievement.StandingYourGround, 1000 },
        { EAchievement.DontTreadOnMe, 10000 },
        { EAchievement.SpreadOut, 20 },
        { EAchievement.PopulationGrowth, 50000 },
        { EAchievement.PopulationStability, 100000 },
        { EAchievement.ZappsWhereItsAt, 1000 },
        { EAchievement.OhNo, 1000 },
        { EAchievement.ManifestColony, 100 },
        { EAchievement.ThePeoplesChampion, 5 },
        { EAchievement.TheBestDefenseIsAGoodDefense, 5 },
        { EAchievement.HotNCold, 100 },
    };

    public static void Build()
    {
        GameObject messageBoxPrefab = null, dropdownPrefab = null;
        StandInPlayer.BuildPrefabs(() =>
        {
            messageBoxPrefab = MessageBoxPrefab();
            dropdownPrefab = DropdownPopupPrefab();
        });

        BuildSoundManager();
        BuildAchievements();
        SceneKit.Object("EventSystem").AddComponent<EventSystem>();

        // MainLogic and the parts it owns.
        GameObject logicObject = SceneKit.Object("MainLogic");
        MainLogic mainLogic = logicObject.AddComponent<MainLogic>();
        mainLogic.introSceneName = IntroScene.Name;
        mainLogic.gameSceneName = GameScene.Name;
        mainLogic.outroSceneName = OutroScene.Name;
        SceneKit.Set(mainLogic, "_KeyBindings", logicObject.AddComponent<KeyBindings>());
        // Saves carry the scene's save version: the game's loaders read data up to version 9, the save list refuses
        // saves below version 7.
        SaveLoadManager saveLoadManager = logicObject.AddComponent<SaveLoadManager>();
        saveLoadManager.contextVersion = 9;
        SceneKit.Set(mainLogic, "_SaveLoadManager", saveLoadManager);
        SceneKit.Set(mainLogic, "cursorManager", SceneKit.On<CursorManager>(logicObject));

        GameObject loadingCamera = SceneKit.Object("LoadingCamera");
        loadingCamera.AddComponent<Camera>();
        mainLogic.loadingRoot = loadingCamera;

        // The loading screen, the saving box and the FPS readout, over every scene.
        GameObject overlay = CanvasObject("OverlayCanvas", null);
        SceneKit.Set(mainLogic, "_LoadingScreen", LoadingScreen(overlay.transform));
        SceneKit.Set(mainLogic, "_SavingScreen", SavingScreen(overlay.transform));
        SceneKit.Set(mainLogic, "_FPSCounter", SceneKit.Add<FPSCounter>("FPSCounter", overlay.transform));

        // The main menu.
        GameObject menuCanvas = CanvasObject("MainMenuCanvas", null);
        SceneKit.Set(mainLogic, "_MainMenuGraphicRaycaster", menuCanvas.GetComponent<GraphicRaycaster>());
        SceneKit.Set(mainLogic, "_mainMenuLogic", MainMenu(menuCanvas.transform, messageBoxPrefab, dropdownPrefab));

        var sceneController = SceneKit.Object("SceneController").AddComponent<MainSceneController>();
        sceneController.mainLogic = mainLogic;
    }

    // ---------------------------------------------------------------- main menu

    static MainMenuLogic MainMenu(Transform canvas, GameObject messageBoxPrefab, GameObject dropdownPrefab)
    {
        GameObject menu = SceneKit.UI("MainMenu", canvas);
        MainMenuLogic logic = menu.AddComponent<MainMenuLogic>();
        MainMenuUIManager ui = menu.AddComponent<MainMenuUIManager>();
        SceneKit.Set(logic, "_UIManager", ui);

        // The post-processing profile the game's camera renders with; the options window switches its effects.
        PostProcessingProfile ppp = ScriptableObject.CreateInstance<PostProcessingProfile>();
        ppp.name = "PostProcessingProfile";
        ppp.antialiasing.enabled = true;
        ppp.bloom.enabled = true;
        SceneKit.Set(logic, "_PPP", ppp);

        SceneKit.Set(ui, "_Version", menu.AddComponent<GameVersion>());
        GameObject blocker = Panel(ui, "_RaycastBlocker", menu.transform);
        blocker.AddComponent<Image>();
        blocker.SetActive(false);

        // The window toggles: one window open at a time, none when all are off.
        ToggleGroup windowToggles = menu.AddComponent<ToggleGroup>();
        windowToggles.allowSwitchOff = true;
        Widget<Toggle>(ui, "_TglContinue", menu.transform);
        foreach (string field in new[] { "_TglNewGame", "_TglSaveLoad", "_TglOptions", "_TglCredits" })
            Widget<Toggle>(ui, field, menu.transform).group = windowToggles;
        SceneKit.Widgets(ui);

        SceneKit.Set(ui, "_NewGameWindow", NewGameWindow(menu.transform));
        SceneKit.Set(ui, "_SaveLoadWindow", SaveLoadWindow(menu.transform, dropdownPrefab));
        SceneKit.Set(ui, "_OptionsWindow", OptionsWindow(menu.transform, dropdownPrefab));
        SceneKit.Set(ui, "_CreditsWindow", CreditsWindow(menu.transform));
        SceneKit.Set(ui, "_MessageBoxInstantiator", Instantiator("MessageBoxInstantiator", menu.transform, messageBoxPrefab));
        return logic;
    }

    /// <summary>A menu window: its animated object with the closed placeholder shown in its place while hidden.</summary>
    static T Window<T>(string name, Transform parent) where T : MainMenuUIWindow
    {
        GameObject closed = SceneKit.UI(name + "Closed", parent);
        GameObject go = SceneKit.UI(name, parent);
        T window = go.AddComponent<T>();
        SceneKit.Set(window, "_ClosedWindow", closed);
        Animator animator = go.GetComponent<Animator>();
        animator.runtimeAnimatorController = WindowController();
        // The menu runs with the game paused (time scale 0).
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        return window;
    }

    static CreditsWindowManager CreditsWindow(Transform parent)
    {
        CreditsWindowManager window = Window<CreditsWindowManager>("CreditsWindow", parent);
        SceneKit.Widgets(window);
        return window;
    }

    static NewGameWindowManager NewGameWindow(Transform parent)
    {
        NewGameWindowManager window = Window<NewGameWindowManager>("NewGameWindow", parent);
        Transform t = window.transform;
        ToggleGroup difficulties = window.gameObject.AddComponent<ToggleGroup>();
        Widget<Toggle>(window, "_tglEasy", t).group = difficulties;
        Widget<Toggle>(window, "_tglNormal", t).group = difficulties;
        Widget<Toggle>(window, "_tglHard", t).group = difficulties;
        // Legendary is offered once unlocked: the window shows or hides its row.
        GameObject legendary = Panel(window, "_LegendaryDifficulty", t);
        Widget<Toggle>(window, "_tglLegendary", legendary.transform).group = difficulties;
        SceneKit.Widgets(window);
        ((Toggle)Get(window, "_tglNormal")).isOn = true;
        return window;
    }

    static SaveLoadWindowManager SaveLoadWindow(Transform parent, GameObject dropdownPrefab)
    {
        SaveLoadWindowManager window = Window<SaveLoadWindowManager>("SaveLoadWindow", parent);
        Transform t = window.transform;
        ToggleGroup slots = window.gameObject.AddComponent<ToggleGroup>();
        slots.allowSwitchOff = true;
        SceneKit.Set(window, "_ToggleGroup", slots);

        // The auto and quick slots, then the list of saves: the template's parent holds only the saves.
        GameObject fixedSlots = SceneKit.UI("FixedSaves", t);
        SceneKit.Set(window, "_AutoSave", SaveSlot<AutoSaveItem>("AutoSave", fixedSlots.transform, slots, "Auto Save"));
        SceneKit.Set(window, "_QuickSave", SaveSlot<QuickSaveItem>("QuickSave", fixedSlots.transform, slots, "Quick Save"));
        GameObject saves = SceneKit.UI("SaveGames", t);
        saves.AddComponent<VerticalLayoutGroup>();
        SceneKit.Set(window, "_SaveTemplate", SaveSlot<SaveGameItem>("SaveTemplate", saves.transform, slots, ""));

        // One pair of difficulty icons per GamePlayerSettings.EDifficulty value, in its order.
        Type pairType = typeof(SaveLoadWindowManager).GetNestedType("DifficultySprite", System.Reflection.BindingFlags.NonPublic);
        string[] difficulties = Enum.GetNames(typeof(GamePlayerSettings.EDifficulty));
        Array pairs = Array.CreateInstance(pairType, difficulties.Length);
        for (int i = 0; i < difficulties.Length; i++)
        {
            object pair = System.Activator.CreateInstance(pairType);
            pairType.GetField("normal").SetValue(pair, BlankSprite(difficulties[i]));
            pairType.GetField("selected").SetValue(pair, BlankSprite(difficulties[i] + "Selected"));
            pairs.SetValue(pair, i);
        }
        SceneKit.Set(window, "_DifSpriteArray", pairs);
        SceneKit.Set(window, "_EmptySprite", BlankSprite("Empty"));

        SceneKit.Set(window, "_AutoSaveInstantiator", Instantiator("AutoSaveInstantiator", t, dropdownPrefab));
        SceneKit.Set(window, "_AutoSaveIntervals", new[] { 5, 10, 20, 30, -1 });
        SceneKit.Set(window, "_defaultSaveInterval", 10);
        SceneKit.Widgets(window);
        // Nothing is selected at first: the buttons that act on the selected save wait for one.
        foreach (string button in new[] { "_BtnLoad", "_BtnDelete", "_BtnRename" })
            ((Button)Get(window, button)).interactable = false;
        return window;
    }

    static T SaveSlot<T>(string name, Transform parent, ToggleGroup group, string label) where T : SaveGameItem
    {
        GameObject go = SceneKit.UI(name, parent);
        T slot = go.AddComponent<T>();
        Toggle toggle = go.GetComponent<Toggle>();
        toggle.targetGraphic = go.AddComponent<Image>();
        toggle.group = group;
        SceneKit.Set(slot, "_tglSaveGame", toggle);
        SceneKit.Widgets(slot);
        ((TMP_Text)Get(slot, "_txtName")).text = label;
        return slot;
    }

    static OptionsWindowManager OptionsWindow(Transform parent, GameObject dropdownPrefab)
    {
        OptionsWindowManager window = Window<OptionsWindowManager>("OptionsWindow", parent);
        Transform t = window.transform;

        // The tabs and their contents.
        ToggleGroup tabs = window.gameObject.AddComponent<ToggleGroup>();
        foreach (string tab in new[] { "Video", "Audio", "Controls", "Hotkeys" })
            Widget<Toggle>(window, "_Tgl" + tab, t).group = tabs;
        Transform video = Panel(window, "_VideoContent", t).transform;
        Transform audio = Panel(window, "_AudioContent", t).transform;
        Transform controls = Panel(window, "_ControlsContent", t).transform;
        Transform hotkeys = Panel(window, "_HotkeysContent", t).transform;
        Widget<Button>(window, "_BtnApply", Panel(window, "_ApplyButtonGO", t).transform);

        // Video: the basic and advanced pages.
        ToggleGroup pages = video.gameObject.AddComponent<ToggleGroup>();
        Widget<Toggle>(window, "_TglVideoBasic", video).group = pages;
        Widget<Toggle>(window, "_TglVideoAdvanced", video).group = pages;
        Transform basic = Panel(window, "_BasicContent", video).transform;
        Transform advanced = Panel(window, "_AdvancedContent", video).transform;
        DropdownRow(window, "AspectRatio", "_AspectRatioInstatiator", "_AspectRatioDropdownLable", basic, dropdownPrefab);
        DropdownRow(window, "ScreenResolution", "_ScreenResolutionInstatiator", "_ScreenResolutionDropdownLable", basic, dropdownPrefab);
        // Made in the editor, the full-screen toggle starts on, its label reading On.
        Widget<Toggle>(window, "_TglFullScreen", basic).isOn = true;
        Widget<TextMeshProUGUI>(window, "_TxtFullScreenState", basic).text = I2.Loc.ScriptLocalization.Get("MainMenu/On");
        DropdownRow(window, "Displays", "_DisplaysInstatiator", "_DisplaysDropdownLable", basic, dropdownPrefab);

        DropdownRow(window, "Quality", "_QualityInstatiator", "_QualityDropdownLable", advanced, dropdownPrefab);
        DropdownRow(window, "VSync", "_VSyncInstatiator", "_TxtVSyncLable", advanced, dropdownPrefab);
        foreach (string setting in new[] { "Shadows", "Antialising", "Bloom", "TerrainBasemapDistance", "FPSCounter" })
        {
            Widget<Toggle>(window, "_Tgl" + setting, advanced);
            Widget<TextMeshProUGUI>(window, "_Txt" + setting + "State", advanced);
        }
        DropdownRow(window, "TerrainPixelError", "_TerrainPixelErrorInstantiator", "_TerrainPixelErrorDropdownLable", advanced, dropdownPrefab);
        // Terrain detail, from the fastest (largest pixel error) up; index 2 is the profile's default.
        SceneKit.Set(window, "_TerrainPixelErrorTextArray", new[] { "MainMenu/Low", "MainMenu/Medium", "MainMenu/High", "MainMenu/Ultra" });
        SceneKit.Set(window, "_TerrainPixelErrorValueArray", new[] { 20f, 10f, 5f, 1f });
        // The terrain's base map distance with the option off (x) and on (y).
        SceneKit.Set(window, "_TerrainBasemapDistanceOnOffValue", new Vector2(500f, 1500f));
        SceneKit.Set(window, "_PresetArray", QualityPresets());

        // Audio and controls: sliders from 0 to 100, as the profile keeps them.
        foreach (string volume in new[] { "Master", "Music", "SFX", "Ambient", "Voice", "UI" })
            Percent(Widget<Slider>(window, "_Sli" + volume + "Volume", audio));
        foreach (string speed in new[] { "MouseCameraDragSpeed", "MouseCameraRotateSpeed", "MouseCameraZoomSpeed", "EdgeScrollSpeed", "KeysCameraDragSpeed" })
            Percent(Widget<Slider>(window, "_Sli" + speed, controls));
        Widget<Toggle>(window, "_TglEdgeScrollEnabled", controls);
        Widget<TextMeshProUGUI>(window, "_TxtEdgeScrollEnabledState", controls);

        // Hotkeys: the window clones the template into the grid once per rebindable binding.
        GridLayoutGroup grid = Widget<GridLayoutGroup>(window, "_KeybindingContent", hotkeys);
        grid.cellSize = new Vector2(600f, 40f);
        SceneKit.Set(window, "_KeybindingTemplate", KeyBindingTemplate(grid.transform));
        Widget<TextMeshProUGUI>(window, "_TxtSaveUnityBinding", hotkeys);
        Widget<TextMeshProUGUI>(window, "_TxtSaveMapPositionBinding", hotkeys);

        SceneKit.Widgets(window);
        return window;
    }

    /// <summary>One preset per quality level (QualitySettings.names), from the fastest up.</summary>
    static Array QualityPresets()
    {
        Type presetType = typeof(OptionsWindowManager).GetNestedType("QualityPreset", System.Reflection.BindingFlags.NonPublic);
        bool[] shadows = { false, false, true, true, true, true };
        bool[] antialiasing = { false, false, false, false, true, true };
        int[] terrainQuality = { 0, 0, 1, 2, 2, 3 };
        bool[] basemapDistance = { false, false, false, true, true, true };
        Array presets = Array.CreateInstance(presetType, QualitySettings.names.Length);
        for (int i = 0; i < presets.Length; i++)
        {
            object preset = System.Activator.CreateInstance(presetType);
            int level = Mathf.Min(i, shadows.Length - 1);
            presetType.GetField("shadows").SetValue(preset, shadows[level]);
            presetType.GetField("antialising").SetValue(preset, antialiasing[level]);
            presetType.GetField("terrainQuality").SetValue(preset, terrainQuality[level]);
            presetType.GetField("terrainParallaxMapping").SetValue(preset, basemapDistance[level]);
            presets.SetValue(preset, i);
        }
        return presets;
    }

    /// <summary>A dropdown of the options window: its toggle, its label and the instantiator of its popup.</summary>
    static void DropdownRow(OptionsWindowManager window, string name, string instantiatorField, string labelField, Transform parent, GameObject prefab)
    {
        Transform row = SceneKit.UI(name, parent).transform;
        Widget<Toggle>(window, "_Tgl" + name + "Dropdown", row);
        Widget<TextMeshProUGUI>(window, labelField, row);
        SceneKit.Set(window, instantiatorField, Instantiator(instantiatorField.TrimStart('_'), row, prefab));
    }

    static GameObject KeyBindingTemplate(Transform content)
    {
        GameObject template = SceneKit.UI("KeybindingTemplate", content);
        KeyBindingInputField field = template.AddComponent<KeyBindingInputField>();
        // Shown only while a key is being captured: a click on it cancels the capture.
        GameObject blocker = SceneKit.UI("RaycastBlocker", template.transform);
        blocker.AddComponent<Image>();
        SceneKit.Set(field, "_RaycastBlocker", blocker.AddComponent<Button>());
        blocker.SetActive(false);
        SceneKit.Widgets(field);
        return template;
    }

    static void Percent(Slider slider)
    {
        slider.minValue = 0f;
        slider.maxValue = 100f;
        slider.wholeNumbers = true;
    }

    // ---------------------------------------------------------------- loading, saving, overlay

    static FadeInOutLoadingScreen LoadingScreen(Transform parent)
    {
        GameObject go = SceneKit.UI("LoadingScreen", parent);
        FadeInOutLoadingScreen screen = go.AddComponent<FadeInOutLoadingScreen>();
        SceneKit.Set(screen, "_CanvasGroup", go.AddComponent<CanvasGroup>());
        SceneKit.Set(screen, "_LoadingBars", Bars(go.transform, 5));
        SceneKit.Set(screen, "_fadeIn", 0.5f);
        SceneKit.Set(screen, "_fadeOut", 0.5f);
        SceneKit.Widgets(screen);
        // Hidden until a load fades it in.
        go.SetActive(false);
        return screen;
    }

    static UITextBox SavingScreen(Transform parent)
    {
        UITextBox box = SceneKit.UI("SavingScreen", parent).AddComponent<UITextBox>();
        SceneKit.Set(box, "_LoadingBars", Bars(box.transform, 3));
        SceneKit.Widgets(box);
        return box;
    }

    static LoadingBars Bars(Transform parent, int count)
    {
        LoadingBars bars = SceneKit.UI("LoadingBars", parent).AddComponent<LoadingBars>();
        for (int i = 0; i < count; i++)
            SceneKit.UI("Bar" + (i + 1), bars.transform).AddComponent<Image>();
        return bars;
    }

    static GameObject CanvasObject(string name, Transform parent)
    {
        GameObject go = SceneKit.UI(name, parent);
        go.AddComponent<Canvas>().renderMode = RenderMode.ScreenSpaceOverlay;
        go.AddComponent<CanvasScaler>();
        go.AddComponent<GraphicRaycaster>();
        return go;
    }

    static PrefabInstantiator Instantiator(string name, Transform parent, GameObject prefab)
    {
        PrefabInstantiator instantiator = SceneKit.UI(name, parent).AddComponent<PrefabInstantiator>();
        instantiator.prefab = prefab;
        return instantiator;
    }

    // ---------------------------------------------------------------- sound and achievements

    static void BuildSoundManager()
    {
        var mixer = new AudioMixer { name = "Mixer" };
        var groups = new Dictionary<string, AudioMixerGroup>();
        foreach (string group in mixerGroups)
        {
            groups[group] = mixer.AddGroup(group);
            mixer.ExposeParameter(group + "Volume", 0f);
        }
        foreach (string snapshot in snapshots)
            mixer.AddSnapshot(snapshot);

        GameObject go = SceneKit.Object("SoundManager");
        go.tag = SoundManager.SINGLETON_GAME_OBJECT_TAG;
        // The music and ambience playlists (each plays into the mixer group it is named after).
        go.AddComponent<Playlists>().List = new[]
        {
            MusicPlaylist(groups["Music"], "music_main_theme", "music_exploration", "music_tension"),
            MusicPlaylist(groups["Ambient"], "ambience_wind", "ambience_planet"),
        };
        // Voices ("voice." and the cinematics' voice-overs) play into the Voice group, the cinematics' songs into
        // Music, the rest of the game's into SFX.
        var sfx = new List<string>();
        var voice = new List<string>();
        foreach (string sound in gameSounds.Concat(GameSceneSettings.SoundEffects).Distinct())
            (sound.StartsWith("voice.") ? voice : sfx).Add(sound);
        go.AddComponent<SoundEffectsGroups>().Groups = new[]
        {
            EffectsGroup("UI", groups["UI"], true, uiSounds),
            EffectsGroup("SFX", groups["SFX"], false, sfx.ToArray()),
            EffectsGroup("Voice", groups["Voice"], false, voice.ToArray()),
            EffectsGroup("CinematicVoice", groups["Voice"], false, IntroScene.VoiceOverClip, OutroScene.VoiceOutroClip),
            EffectsGroup("CinematicMusic", groups["Music"], false, OutroScene.MusicClip, OutroScene.CreditsSongClip),
        };
        go.AddComponent<OverloadSoundEffects>().Overloads = new OverloadSoundEffect[0];
        SoundManager manager = go.AddComponent<SoundManager>();
        SceneKit.Set(manager, "_Mixer", mixer);
    }

    static Playlist MusicPlaylist(AudioMixerGroup group, params string[] clips)
    {
        var playlist = new Playlist { MixerGroup = group, AudioClips = new AudioClip[clips.Length] };
        for (int i = 0; i < clips.Length; i++)
            playlist.AudioClips[i] = AudioClip.Create(clips[i], 44100 * 180, 2, 44100, true);
        return playlist;
    }

    static SoundEffectsGroup EffectsGroup(string name, AudioMixerGroup group, bool ignoreListenerPause, params string[] clips)
    {
        var effects = new SoundEffectsGroup();
        SceneKit.Set(effects, "_groupName", name);
        SceneKit.Set(effects, "_MixerGroup", group);
        SceneKit.Set(effects, "_ignoreListenerPause", ignoreListenerPause);
        var clipArray = new SoundEffectsClip[clips.Length];
        for (int i = 0; i < clips.Length; i++)
        {
            float seconds;
            if (!cinematicSounds.TryGetValue(clips[i], out seconds))
                seconds = 0.5f;
            clipArray[i] = new SoundEffectsClip { Clip = AudioClip.Create(clips[i], (int)(seconds * 44100), 1, 44100, false) };
        }
        SceneKit.Set(effects, "_ClipArray", clipArray);
        return effects;
    }

    static void BuildAchievements()
    {
        GameObject go = SceneKit.Object("SteamManager");
        go.tag = AchievementManager.SINGLETON_GAME_OBJECT_TAG;
        go.AddComponent<SteamManager>();
        var achievements = new List<Achievement>();
        foreach (EAchievement type in Enum.GetValues(typeof(EAchievement)))
        {
            var achievement = new Achievement(type);
            int goal;
            SceneKit.Set(achievement, "_goalAmount", achievementGoals.TryGetValue(type, out goal) ? goal : 1);
            achievements.Add(achievement);
        }
        SceneKit.Set(go.AddComponent<AchievementManager>(), "_AchievementArray", achievements.ToArray());
    }

    // ---------------------------------------------------------------- prefabs

    static GameObject MessageBoxPrefab()
    {
        GameObject go = SceneKit.UI("UIMessageBox");
        UIMessageBox box = go.AddComponent<UIMessageBox>();
        Transform main = Widget<RectTransform>(box, "rtMain", go.transform);
        Widget<TextMeshProUGUI>(box, "txtBody", main);
        Transform input = Widget<RectTransform>(box, "rtInput", main);
        Widget<TMP_InputField>(box, "inpName", input);
        Widget<TextMeshProUGUI>(box, "txtInputPlaceholder", input);
        Widget<TextMeshProUGUI>(box, "txtConfirm", Widget<Button>(box, "btnConfirm", main).transform);
        Widget<TextMeshProUGUI>(box, "txtCancel", Widget<Button>(box, "btnCancel", main).transform);
        return go;
    }

    static GameObject DropdownPopupPrefab()
    {
        GameObject go = SceneKit.UI("DropdownPopup");
        DropdownPopup popup = go.AddComponent<DropdownPopup>();
        Animator animator = go.GetComponent<Animator>();
        animator.runtimeAnimatorController = PopupController();
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;

        Widget<Image>(null, null, go.transform);
        Widget<Button>(popup, "_Interceptor", go.transform);
        ScrollRect scroll = Widget<ScrollRect>(popup, "_ScrollRect", go.transform);
        Transform content = Widget<RectTransform>(popup, "_Content", scroll.transform);
        VerticalLayoutGroup items = Widget<VerticalLayoutGroup>(popup, "_ItemParent", content);
        ToggleGroup itemGroup = items.gameObject.AddComponent<ToggleGroup>();
        // The item template is the parent's first child: a label with its toggle.
        TextMeshProUGUI template = Widget<TextMeshProUGUI>(popup, "_ItemTemplate", items.transform);
        template.name = "ItemTemplate";
        GameObject toggle = SceneKit.UI("Toggle", template.transform);
        toggle.AddComponent<Toggle>().targetGraphic = toggle.AddComponent<Image>();
        toggle.GetComponent<Toggle>().group = itemGroup;
        Widget<Scrollbar>(popup, "_Scrollbar", scroll.transform);
        return go;
    }

    // ---------------------------------------------------------------- animator controllers

    /// <summary>The menu windows: open, then the content fades in; closing fades the content out, then closes the
    /// window, whose clip ends with the OnCloseWindowExit event.</summary>
    static RuntimeAnimatorController WindowController()
    {
        var controller = new RuntimeAnimatorController { name = "MainMenuWindow" };
        return controller
            .AddState("OpenWindow", Clip("OpenWindow", 0.25f, null), 0, "FadeInContent")
            .AddState("FadeInContent", Clip("FadeInContent", 0.25f, null))
            .AddState("FadeOutContent", Clip("FadeOutContent", 0.25f, null), 0, "CloseWindow")
            .AddState("CloseWindow", Clip("CloseWindow", 0.25f, "OnCloseWindowExit"));
    }

    /// <summary>The dropdown popups: open; the ClosePopup trigger closes, and the clip ends with OnClosePopupExit.</summary>
    static RuntimeAnimatorController PopupController()
    {
        var controller = new RuntimeAnimatorController { name = "DropdownPopup" };
        return controller
            .AddParameter("ClosePopup", AnimatorControllerParameterType.Trigger)
            .AddState("OpenPopup", Clip("OpenPopup", 0.15f, null))
            .AddState("ClosePopup", Clip("ClosePopup", 0.15f, "OnClosePopupExit"))
            .AddTransition(null, "ClosePopup", "ClosePopup");
    }

    static AnimationClip Clip(string name, float length, string endEvent)
    {
        var clip = new AnimationClip { name = name, length = length };
        if (endEvent != null)
            clip.AddEvent(new AnimationEvent { functionName = endEvent, time = length });
        return clip;
    }

    // ---------------------------------------------------------------- helpers

    /// <summary>A widget child named after the field it fills (the owner's field is set when one is given).</summary>
    static T Widget<T>(object owner, string field, Transform parent) where T : Component
    {
        GameObject go = SceneKit.UI(field != null ? field.TrimStart('_') : typeof(T).Name, parent);
        T widget = go.GetComponent<T>() ?? go.AddComponent<T>();
        var selectable = widget as Selectable;
        if (selectable != null && selectable.targetGraphic == null)
            selectable.targetGraphic = go.AddComponent<Image>();
        if (owner != null)
            SceneKit.Set(owner, field, widget);
        return widget;
    }

    /// <summary>A plain UI object filling a GameObject field.</summary>
    static GameObject Panel(object owner, string field, Transform parent)
    {
        GameObject go = SceneKit.UI(field.TrimStart('_'), parent);
        SceneKit.Set(owner, field, go);
        return go;
    }

    static object Get(object owner, string field)
    {
        for (Type t = owner.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                                      System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null)
                return f.GetValue(owner);
        }
        throw new ArgumentException("No field '" + field + "' on " + owner.GetType().FullName);
    }

    static Sprite BlankSprite(string name)
    {
        Sprite sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
        sprite.name = name;
        return sprite;
    }
}
