using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game UI of the game scene: the UIManager object (tag UIManager) with every panel it finds in its children,
/// the terminal (input field and output text) and the debug spawner beside the UI root, and the HQ deploy panel. The
/// panels' widgets are filled as a designer laid them out (GameScene.Fill); what the game reads off a widget besides
/// its own fields (tooltips on the action bar's toggles...) is added here.
/// </summary>
public static class GameSceneUI
{
    static readonly Type[] panels =
    {
        typeof(UINotifications), typeof(UIUnitControlManager), typeof(UIUnitHover), typeof(UIResourcesManager),
        typeof(UIWarStatus), typeof(UIMiniMapManager), typeof(UIFlyingStructuresManager), typeof(UIInfluencesManager),
        typeof(UIControlGroupManager), typeof(UIActionBarManager), typeof(UIMessageAlert), typeof(UIMessageLog),
        typeof(UIResearchWindow), typeof(UIProgressWindow), typeof(UIIHeadWindow), typeof(UIHQDeploy),
        typeof(GameUISlideManager), typeof(UIMessageBox), typeof(UIWarningBox), typeof(TooltipManager),
        typeof(UIGameOver), typeof(UIOutroCountdown), typeof(RadialMenuPC), typeof(UIDragSelect),
        typeof(UIGuide),
    };

    public static UIManager Build(GameScenePrefabs prefabs)
    {
        // The UI sits under a root of its own, beside which the scene input puts its pointer effects.
        GameObject gameUI = SceneKit.UI("GameUI");
        GameObject root = SceneKit.UI("UIManager", gameUI.transform);
        root.tag = UIManager.SINGLETON_GAME_OBJECT_TAG;
        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        var raycaster = root.AddComponent<GraphicRaycaster>();

        GameObject uiRoot = SceneKit.UI("UIRoot", root.transform);
        // The terminal and the spawner first: they wake before any panel can wake the manager, which hides them.
        // They stand beside the UI root, not in it: `ui hide` switches the root off, and `ui show` is typed after.
        Terminal terminal = Terminal(root.transform);
        Spawner(root.transform);
        foreach (Type type in panels)
        {
            var panel = (Component)SceneKit.UI(type.Name, uiRoot.transform).AddComponent(type);
            GameScene.Fill(panel);
        }
        GameSceneUnitControl.Build(uiRoot.GetComponentInChildren<UIUnitControlManager>());
        // The screenshot mode sits beside the UI root, not in it: it hides the root and stays up.
        GameScene.Fill(SceneKit.UI("ScreenshotMode", root.transform).AddComponent<ScreenshotMode>());
        Tooltips(uiRoot);
        ControlGroups(uiRoot.GetComponentInChildren<UIControlGroupManager>());
        MessageLog(uiRoot.GetComponentInChildren<UIMessageLog>());
        Influences(uiRoot.GetComponentInChildren<UIInfluencesManager>());
        ProgressWindow(uiRoot.GetComponentInChildren<UIProgressWindow>(), prefabs);
        IHedWindow(uiRoot.GetComponentInChildren<UIIHeadWindow>(), prefabs);
        ResearchTree(uiRoot.GetComponentInChildren<UIResearchWindow>());
        ResearchQueue(uiRoot.GetComponentInChildren<UIResearchWindow>());
        Tipson();
        TooltipPanel(uiRoot.GetComponentInChildren<TooltipManager>());
        ActionBarGroups(uiRoot.GetComponentInChildren<UIActionBarManager>());
        uiRoot.GetComponentInChildren<UIHiveWaveStatusManager>().hiveWaveStatusPrefab = prefabs.hiveWaveStatus;

        var controllers = SceneKit.Add<ControllerManager>("ControllerManager", root.transform);

        // The manager comes last, as its panels wake before it (it hides the spawner and the terminal as it wakes).
        var ui = root.AddComponent<UIManager>();
        root.AddComponent<UserInterfaceTerminalCommands>();
        SceneKit.Set(ui, "_GraphicRaycaster", raycaster);
        SceneKit.Set(ui, "uiRoot", uiRoot);
        SceneKit.Set(ui, "_controllerManager", controllers);
        SceneKit.Set(ui, "terminalSceneOverlay", terminal.transform.parent.Find("TerminalSceneOverlay").GetComponent<RectTransform>());
        SceneKit.Widgets(ui);
        return ui;
    }

    /// <summary>The debug spawner: a list of toggles a kind of unit (cloned from each list's template toggle).</summary>
    static void Spawner(Transform parent)
    {
        var spawner = SceneKit.UI("UISpawner", parent).AddComponent<UISpawner>();
        foreach (string[] list in new[] { new[] { "Building", "Buildings" }, new[] { "Tower", "Towers" }, new[] { "Enemy", "Enemies" } })
        {
            var root = SceneKit.UI("rct" + list[1], spawner.transform).GetComponent<RectTransform>();
            SceneKit.Set(spawner, "rct" + list[1], root);
            GameObject template = SceneKit.UI("tglTemplate" + list[0], root);
            template.AddComponent<Image>();
            template.AddComponent<Toggle>();
            var toggle = template.AddComponent<UISpawnerUnitToggle>();
            GameScene.Fill(toggle);
            SceneKit.Set(spawner, "tglTemplate" + list[0], toggle);
        }
        GameScene.Fill(spawner);
    }

    /// <summary>The tooltip: its first child is the background panel, with the text below it.</summary>
    static void TooltipPanel(TooltipManager tooltips)
    {
        GameObject background = SceneKit.UI("BackgroundPanel", tooltips.transform);
        background.transform.SetAsFirstSibling();
        background.AddComponent<CanvasGroup>();
        background.AddComponent<HorizontalLayoutGroup>();
        background.AddComponent<Image>();
        SceneKit.UI("TxtTooltip", background.transform).AddComponent<TextMeshProUGUI>();
    }

    /// <summary>
    /// The action bar's toggle groups: the windows (statistics, research, help; the message log joins them) and the
    /// stellar bridge panels (resources, stages, creature capture).
    /// </summary>
    static void ActionBarGroups(UIActionBarManager actionBar)
    {
        var windows = SceneKit.UI("WindowToggles", actionBar.transform).AddComponent<ToggleGroup>();
        windows.allowSwitchOff = true;
        actionBar.tglStatistics.group = windows;
        actionBar.tglResearch.group = windows;
        actionBar.tglHelp.group = windows;
        var portal = SceneKit.UI("PortalToggles", actionBar.transform).AddComponent<ToggleGroup>();
        portal.allowSwitchOff = false;
        actionBar.tglPortalResources.group = portal;
        actionBar.tglPortalStages.group = portal;
        actionBar.tglCreatureCapture.group = portal;
    }

    /// <summary>The ten control group slots (SelectUnit0..9).</summary>
    static void ControlGroups(UIControlGroupManager manager)
    {
        manager.groups = new UIControlGroup[10];
        for (int i = 0; i < manager.groups.Length; i++)
        {
            manager.groups[i] = SceneKit.UI("ControlGroup" + i, manager.transform).AddComponent<UIControlGroup>();
            GameScene.Fill(manager.groups[i]);
        }
    }

    /// <summary>The message log's row template holds the row's parts (title, text, time, icon, focus button).</summary>
    static void MessageLog(UIMessageLog log)
    {
        var template = (GameObject)Field(log, "_RowTemplate");
        foreach (string part in new[] { "_TxtTitle", "_TxtDescription", "_TxtTime", "_ImgIcon", "_BtnFocus" })
            ((Component)Field(log, part)).transform.SetParent(template.transform, false);
    }

    /// <summary>The influence panel: a toggle a kind of influence (in the enum's order), and its size states.</summary>
    static void Influences(UIInfluencesManager manager)
    {
        var container = (RectTransform)Field(manager, "rctContainer");
        var types = Enum.GetNames(typeof(StructureInfluenceType));
        var toggles = new UIInfluenceDisplayToggle[types.Length];
        for (int i = 0; i < types.Length; i++)
        {
            GameObject go = SceneKit.UI("Tgl" + types[i], container);
            go.AddComponent<Image>();
            go.AddComponent<Toggle>();
            toggles[i] = go.AddComponent<UIInfluenceDisplayToggle>();
            GameScene.Fill(toggles[i]);
        }
        SceneKit.Set(manager, "influenceToggles", toggles);
        SceneKit.Set(manager, "padding", 40f);
        SizeStates((UISizeAnimator)Field(manager, "uiSizeAnimator"));
    }

    /// <summary>A column of the statistics window, in its tab's panel: the template, and beside it a panel a kind of
    /// the settings (its settings and its name's localization set, as the editor makes them).</summary>
    static void Column<TSettings, TPanel>(UIProgressWindow window, GameScenePrefabs prefabs, string tab, string template, string name,
        string kinds) where TSettings : UnitSettings where TPanel : MonoBehaviour
    {
        Transform column = SceneKit.UI("Column", ((GameObject)Field(window, tab)).transform).transform;
        ((GameObject)Field(window, template)).transform.SetParent(column, false);
        var settings = new List<TSettings>();
        foreach (BaseSettings unit in prefabs.settings.byPath.Values)
        {
            if (unit is TSettings)
                settings.Add((TSettings)unit);
        }
        foreach (TSettings unit in settings)
        {
            var panel = SceneKit.UI("pnl" + unit.name, column).AddComponent<TPanel>();
            GameScene.Fill(panel);
            SceneKit.Set(panel, "_Settings", unit);
            SceneKit.Set(panel, name, SceneKit.UI(name.TrimStart('_'), panel.transform).AddComponent<I2.Loc.Localize>());
        }
        SceneKit.Set(window, kinds, settings.ToArray());
    }

    /// <summary>
    /// The statistics window's tower and creature columns, each in its tab's panel: a template, and beside it one panel
    /// a tower type and a creature type; the capacity panel's row templates; the population panel's graph.
    /// </summary>
    static void ProgressWindow(UIProgressWindow window, GameScenePrefabs prefabs)
    {
        Column<TowerSettings, UITowerPanel>(window, prefabs, "_pnlTowers", "_TowerTemplate", "_locTowerName", "_TowerArray");
        Column<EnemySettings, UIEnemyPanel>(window, prefabs, "_pnlEnemies", "_EnemyTemplate", "_locEnemyName", "_EnemyArray");
        // The capacity panel's columns: each holds one row, the template of the rows the window clones.
        foreach (string group in new[] { "grpTowers", "grpBuildings" })
            GameScene.Fill(SceneKit.UI("CapacityRow", ((Transform)Field(window, group))).AddComponent<UICapacityRow>());
        // The population panel's graph: population and structures over play time, a series each, ten minutes wide
        // at the start, ten points at most (one a minute at the start).
        var graph = SceneKit.UI("StatisticsGraph", ((GameObject)Field(window, "_pnlPopulation")).transform).AddComponent<WMG_Axis_Graph>();
        var graphController = graph.gameObject.AddComponent<StatisticsGraphController>();
        SceneKit.Set(graphController, "PopulationAxisGraph", graph);
        foreach (string series in new[] { "PopulationSeries", "BuildingsSeries" })
        {
            var line = SceneKit.UI(series, graph.transform).AddComponent<WMG_Series>();
            line.theGraph = graph;
            graph.lineSeries.Add(line.gameObject);
            SceneKit.Set(graphController, series, line);
        }
        SceneKit.Set(graphController, "defaultTimeScale", 10);
        SceneKit.Set(graphController, "numberOfPoints", 10);
        // The population bar counts in hundredths of the population target.
        ((Slider)Field(window, "_sliPopulation")).maxValue = 100f;
        // The five tabs are one toggle group: one is always on, and turning another on turns it off.
        var tabs = SceneKit.UI("Tabs", window.transform).AddComponent<ToggleGroup>();
        foreach (string tab in new[] { "_TglPopulation", "_TglCapacity", "_TglTowers", "_TglStellarBridge", "_TglEnemies" })
            ((Toggle)Field(window, tab)).group = tabs;
    }

    /// <summary>
    /// The IHed window: its animator (open, fade the content in and out, close; each state tells the window when it
    /// comes on and when it ends, in unscaled time, as the game is paused under it), and the tutorial's pages, one
    /// IHed a topic with its page.
    /// </summary>
    static void IHedWindow(UIIHeadWindow window, GameScenePrefabs prefabs)
    {
        var controller = new RuntimeAnimatorController { name = "IHeadWindow" };
        // The window opens as it is shown: the open animation is the default state.
        controller.AddState("OpenIHeadAnimation", Clip("OpenIHeadAnimation", 0.3f, "OnOpenIHeadAnimationEnter", "OnOpenIHeadAnimationExit"), 0, "FadeInContent");
        controller.AddState("Idle", new AnimationClip { name = "Idle", length = 1f, isLooping = true });
        controller.AddState("FadeInContent", Clip("FadeIHeadAnimation", 0.3f, "FadeInContentEnter", null));
        controller.AddState("FadeOutOnClose", Clip("FadeOutOnClose", 0.3f, "OnFadeOutOnCloseEnter", null), 0, "CloseIHeadAnimation");
        controller.AddState("CloseIHeadAnimation", Clip("CloseIHeadAnimation", 0.3f, "OnCloseIHeadAnimationEnter", "OnCloseIHeadAnimationExit"));
        controller.AddState("FadeOutContent", Clip("FadeOutContent", 0.3f, "OnFadeOutContentEnter", "OnFadeOutContentExit"), 0, "FadeInContent");
        controller.AddState("FadeOutContentPrevious", Clip("FadeOutContentPrevious", 0.3f, "OnFadeOutContentPreviousEnter", "OnFadeOutContentPreviousExit"), 0, "FadeInContent");
        var animator = window.gameObject.AddComponent<Animator>();
        animator.runtimeAnimatorController = controller;
        animator.updateMode = AnimatorUpdateMode.UnscaledTime;
        SceneKit.Set(window, "_IHeadSound", AudioClip.Create("ihed_open", 22050, 1, 44100, false));

        // The tutorial's topics: the first child of the tutorial panels holds one IHed a topic, its pages beneath.
        var panels = (GameObject)Field(window, "_TutorialPanels");
        GameObject topics = SceneKit.UI("IHeds", panels.transform);
        topics.transform.SetAsFirstSibling();
        foreach (EIHeadType type in Enum.GetValues(typeof(EIHeadType)))
        {
            GameObject topic = SceneKit.UI(type.ToString(), topics.transform);
            // Pages without voice-over.
            var data = new IHedData(type);
            SceneKit.Set(data, "_VoiceOverArray", new AudioClip[0]);
            SceneKit.Set(topic.AddComponent<IHed>(), "_Data", data);
            SceneKit.UI("Page1", topic.transform).AddComponent<TextMeshProUGUI>().text = "Tutorial/" + type;
        }
        Database(window, prefabs);
    }

    /// <summary>
    /// The help database: in the database panel, the home panel (the Database) and beside it its categories (a row a
    /// building, tower, creature and resource; the tutorial's pages in groups), the entry panel and the minimap legend.
    /// </summary>
    static void Database(UIIHeadWindow window, GameScenePrefabs prefabs)
    {
        Transform database = ((GameObject)Field(window, "_DatabasePanel")).transform;
        var home = (UIIHedHomeDB)Field(window, "_HomeDBPanel");
        SceneKit.Set(home, "_Type", EIHedHologram.Database);
        home.transform.SetParent(database, false);
        ((Component)Field(window, "_DBEntryPanel")).transform.SetParent(database, false);
        var legend = Panel<UIIHeadMinimapLenged>(window, "_MinimapLegendDB", EIHedHologram.Tutorial, database);
        SceneKit.Set(window, "_MinimapLegendDB", legend);
        Rows(Panel<UIIHedBuildings>(home, "_Buildings", EIHedHologram.Buildings, database), prefabs, typeof(BuildingSettings));
        Rows(Panel<UIIHedTowers>(home, "_Towers", EIHedHologram.Towers, database), prefabs, typeof(TowerSettings));
        Rows(Panel<UIIHedEnemies>(home, "_Enemies", EIHedHologram.Enemies, database), prefabs, typeof(EnemySettings));
        Rows(Panel<UIIHedGroupDB>(home, "_Resources", EIHedHologram.Resources, database), prefabs, typeof(GameResourceSettings));
        var tutorial = (UIIHedTutorial)Field(window, "_UIIHedTutorial");
        SceneKit.Set(tutorial, "_Type", EIHedHologram.Tutorial);
        tutorial.transform.SetParent(database, false);
        UnityEngine.Object.DestroyImmediate(((Component)Field(home, "_Tutorial")).gameObject);
        SceneKit.Set(home, "_Tutorial", tutorial);
        TutorialGroups(tutorial, (GameObject)Field(window, "_TutorialPanels"));
    }

    /// <summary>A panel of the database of its own kind in place of the plain one the layout gave the field.</summary>
    static T Panel<T>(Component owner, string field, EIHedHologram type, Transform database) where T : UIIHedDatabase
    {
        UnityEngine.Object.DestroyImmediate(((Component)Field(owner, field)).gameObject);
        var panel = SceneKit.UI(field.TrimStart('_'), database).AddComponent<T>();
        GameScene.Fill(panel);
        SceneKit.Set(panel, "_Type", type);
        SceneKit.Set(owner, field, panel);
        return panel;
    }

    /// <summary>A category's rows beside its template, a row a unit of the kind (its name, icon and button, and their
    /// locked look).</summary>
    static void Rows(UIIHedGroupDB panel, GameScenePrefabs prefabs, Type kind)
    {
        var template = (UIIHedItemDB)Field(panel, "_Template");
        Transform items = SceneKit.UI("Items", panel.transform).transform;
        template.transform.SetParent(items, false);
        foreach (BaseSettings settings in prefabs.settings.byPath.Values)
        {
            if (!kind.IsInstanceOfType(settings))
                continue;
            var row = SceneKit.UI(settings.name, items).AddComponent<UIIHedItemDB>();
            SceneKit.Widgets(row);
            SceneKit.Set(row, "_Settings", settings);
        }
    }

    /// <summary>
    /// The tutorial's pages in the database: a button a page in one grid, and a toggle a group of pages (as the
    /// IHed types are grouped: the starting structures, the windows and panels, the terrain areas), one open at a time.
    /// </summary>
    static void TutorialGroups(UIIHedTutorial tutorial, GameObject tutorialPanels)
    {
        UnityEngine.Object.DestroyImmediate((GameObject)Field(tutorial, "_TutorialPanelInstantiator"));
        SceneKit.Set(tutorial, "_TutorialPanelInstantiator", tutorialPanels);
        var buttons = (UIConsoleGridNavigator)Field(tutorial, "tutorialNavigator");
        var grid = buttons.gameObject.AddComponent<GridLayoutGroup>();
        var template = (UIIHedTutorialItemDB)Field(tutorial, "_Template");
        template.transform.SetParent(buttons.transform, false);
        var items = new Dictionary<EIHeadType, UIIHedTutorialItemDB>();
        foreach (EIHeadType type in Enum.GetValues(typeof(EIHeadType)))
        {
            items[type] = SceneKit.UI(type.ToString(), buttons.transform).AddComponent<UIIHedTutorialItemDB>();
            SceneKit.Widgets(items[type]);
            items[type].Type = type;
        }
        var groupLists = new[]
        {
            new[] { EIHeadType.PurifierGuide, EIHeadType.DrillerGuide, EIHeadType.Residential, EIHeadType.Armory,
                EIHeadType.Research, EIHeadType.MissionObjectives },
            new[] { EIHeadType.Database, EIHeadType.InfluencePanel, EIHeadType.MessagePanel, EIHeadType.StellarBridgePanel,
                EIHeadType.ProgressWindow, EIHeadType.ResearchCenter, EIHeadType.RallyPoint, EIHeadType.MinimapLegend },
            new[] { EIHeadType.Volcano, EIHeadType.Swamp, EIHeadType.Drylands, EIHeadType.Hills, EIHeadType.Gardens,
                EIHeadType.Islands, EIHeadType.Floodplain, EIHeadType.Static },
        };
        var groupNavigator = (UIConsoleGridNavigator)Field(tutorial, "tutorialGroupNavigator");
        var exclusive = groupNavigator.gameObject.AddComponent<ToggleGroup>();
        Type entryType = typeof(UIIHedTutorial).GetNestedType("TutorialGroup", System.Reflection.BindingFlags.NonPublic);
        Array groups = Array.CreateInstance(entryType, groupLists.Length);
        var toggles = new Toggle[groupLists.Length];
        for (int i = 0; i < groupLists.Length; i++)
        {
            var group = SceneKit.UI("TutorialGroup" + i, groupNavigator.transform).AddComponent<UIIHedTutorialGroup>();
            SceneKit.Set(group, "rctTutorialButtons", tutorial.GetComponent<RectTransform>());
            SceneKit.Set(group, "glgTutorialButtons", grid);
            SceneKit.Set(group, "scbTutorialButtons", Field(tutorial, "verticalScrollbar"));
            GameScene.Fill(group);
            toggles[i] = (Toggle)Field(group, "_tglTutorialGroup");
            toggles[i].group = exclusive;
            object entry = System.Activator.CreateInstance(entryType);
            SceneKit.Set(entry, "Group", group);
            SceneKit.Set(entry, "TypeArray", groupLists[i]);
            SceneKit.Set(entry, "TutorialArray", Array.ConvertAll(groupLists[i], type => items[type]));
            groups.SetValue(entry, i);
        }
        SceneKit.Set(tutorial, "_TutorialGroupArray", groups);
        SceneKit.Set(tutorial, "_TutorialGroupToggleArray", toggles);
    }

    /// <summary>
    /// The research tree in the research window (tag ResearchTreeRoot): branches of nodes, each with its leaf; a
    /// node's children open once it is researched. Costs and times grow along a branch.
    /// </summary>
    static void ResearchTree(UIResearchWindow window)
    {
        // The pop-up's population row, which a research needing no population hides; its number blinks while the
        // population is short.
        Transform populationRow = SceneKit.UI("PopulationRequired", window.transform.Find("pnlPopUp")).transform;
        Transform populationRequired = window.transform.Find("txtPopulationRequired");
        populationRequired.SetParent(populationRow, false);
        populationRequired.gameObject.AddComponent<UIBlink>();
        GameObject treeRoot = SceneKit.UI("ResearchTree", window.transform);
        treeRoot.tag = "ResearchTreeRoot";
        Transform root = SceneKit.UI("Root", treeRoot.transform).AddComponent<ResearchRoot>().transform;
        var up = EResearchEvent.BuildingUpgrade;
        var unlock = EResearchEvent.StructureUnlock;
        var bridge = EResearchEvent.StellarBridgeStageUnlocked;
        Branch(root, EResearchEvent.None, EResearch.Capacity1, EResearch.Capacity2, EResearch.Capacity3, EResearch.Capacity4, EResearch.Capacity5);
        Branch(root, up, EResearch.DrillerUpgrade);
        Branch(root, up, EResearch.FlightLogistics1, EResearch.FlightLogistics2, EResearch.FasterFlying);
        // The researches the population events reveal (ResearchManager.ShowHiddenResearch) start hidden.
        Transform radarbot = Hidden(Branch(root, unlock, EResearch.Radarbot));
        Hidden(Node(radarbot, EResearch.RadarbotUpgrade, EResearchEvent.RadarbotUpgrade, 2));
        Transform trapper = Hidden(Branch(root, unlock, EResearch.Trapper));
        Hidden(Node(trapper, EResearch.TrapperUpgrade, up, 2));
        Transform droner = Hidden(Branch(root, unlock, EResearch.Droner));
        Hidden(Node(droner, EResearch.DronerUpgrade, EResearchEvent.TowerUpgrade, 2));
        Hidden(Branch(root, unlock, EResearch.Maintainer));
        Branch(root, up, EResearch.VigilantUpgrade);
        Branch(root, up, EResearch.FixycoilUpgrade);
        Branch(root, up, EResearch.GunkVatUpgrade);
        Branch(root, bridge, EResearch.WarpRing, EResearch.ParticleReactor, EResearch.AntimatterBattery, EResearch.MassTransferUnit);
    }

    /// <summary>
    /// The research queue beside the research in progress: a slot a research the queue holds (three), showing its
    /// place's number while empty, else the queued research's icon, and a button taking it out of the queue.
    /// </summary>
    static void ResearchQueue(UIResearchWindow window)
    {
        Transform queue = SceneKit.UI("Queue", window.transform).transform;
        window.queueNumberObjectList = new List<GameObject>();
        window.queueIconObjectList = new List<GameObject>();
        window.queueButtonList = new List<Button>();
        for (int i = 0; i < 3; i++)
        {
            GameObject slot = SceneKit.UI("QueueSlot" + i, queue);
            slot.AddComponent<Image>();
            window.queueButtonList.Add(slot.AddComponent<Button>());
            GameObject number = SceneKit.UI("Number", slot.transform);
            number.AddComponent<TextMeshProUGUI>().text = (i + 2).ToString();
            window.queueNumberObjectList.Add(number);
            GameObject icon = SceneKit.UI("Icon", slot.transform);
            icon.AddComponent<Image>();
            window.queueIconObjectList.Add(icon);
        }
    }

    /// <summary>A branch from the root: each research beneath the one before it; the first is open from the start.</summary>
    static Transform Branch(Transform root, EResearchEvent researchEvent, params EResearch[] researches)
    {
        Transform parent = root, first = null;
        for (int i = 0; i < researches.Length; i++)
        {
            parent = Node(parent, researches[i], researchEvent, i + 1);
            if (i == 0)
            {
                first = parent;
                SceneKit.Set(parent.GetComponent<ResearchNode>(), "_State", EResearchState.Unlocked);
            }
        }
        return first;
    }

    /// <summary>A node kept out of the tree until an event shows it: open or not, as it would be shown.</summary>
    static Transform Hidden(Transform node)
    {
        var research = node.GetComponent<ResearchNode>();
        SceneKit.Set(research, "_State", research.State == EResearchState.Unlocked ? EResearchState.HiddenUnlocked : EResearchState.HiddenLocked);
        return node;
    }

    static Transform Node(Transform parent, EResearch research, EResearchEvent researchEvent, int depth)
    {
        GameObject go = SceneKit.UI(research.ToString(), parent);
        var node = go.AddComponent<ResearchNode>();
        SceneKit.Set(node, "_Research", research);
        SceneKit.Set(node, "_ResearchEvent", researchEvent);
        SceneKit.Set(node, "_researchTime", 60 * depth);
        SceneKit.Set(node, "_researchCost", 100 * depth);
        SceneKit.Set(node, "_populationRequired", 2000 * (depth - 1));
        foreach (string icon in new[] { "normalIcon", "disabledIcon", "smallIcon" })
            SceneKit.Set(node, icon, Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), Vector2.zero));
        var leaf = SceneKit.UI("Leaf", go.transform).AddComponent<UIResearchLeaf>();
        GameScene.Fill(leaf);
        return go.transform;
    }

    /// <summary>A clip of a window's animator, calling its enter event as it starts and its exit event as it ends.</summary>
    static AnimationClip Clip(string name, float length, string enter, string exit)
    {
        var clip = new AnimationClip { name = name, length = length };
        if (enter != null)
            clip.AddEvent(new AnimationEvent { functionName = enter, time = 0f });
        if (exit != null)
            clip.AddEvent(new AnimationEvent { functionName = exit, time = length });
        return clip;
    }

    /// <summary>A panel that animates between no size, its normal size and its big size.</summary>
    static void SizeStates(UISizeAnimator animator)
    {
        animator.stateList.Clear();
        foreach (UISizeAnimator.SizeStateName name in Enum.GetValues(typeof(UISizeAnimator.SizeStateName)))
            animator.stateList.Add(new SizeState { stateName = name, transitionTime = 0.3f });
    }

    static object Field(object owner, string name)
    {
        for (Type t = owner.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null)
                return f.GetValue(owner);
        }
        return null;
    }

    /// <summary>
    /// The tipson mascot in the corner (tag UITipson): its animator idles, plays an action on its trigger and goes
    /// back to idle; the idle and bored states tell the manager when they come on.
    /// </summary>
    static void Tipson()
    {
        GameObject canvas = SceneKit.UI("TipsonCanvas");
        canvas.AddComponent<Canvas>();
        GameObject go = SceneKit.UI("UITipson", canvas.transform);
        go.tag = "UITipson";
        var controller = new RuntimeAnimatorController { name = "UITipson" };
        controller.AddState("Idle_on", EnterClip("Idle_on", "OnIdleEnter", true));
        controller.AddState("Wartime_on", new AnimationClip { name = "Wartime_on", length = 2f, isLooping = true });
        controller.AddParameter("CancelAction", AnimatorControllerParameterType.Trigger);
        foreach (string action in Enum.GetNames(typeof(UITipsonManager.ETipsonAction)))
        {
            if (action == "Wartime")
            {
                controller.AddParameter(action, AnimatorControllerParameterType.Bool);
                controller.AddTransition(null, "Wartime_on", action);
                continue;
            }
            controller.AddParameter(action, AnimatorControllerParameterType.Trigger);
            AnimationClip clip = action == "Bored" ? EnterClip(action, "OnBoredEnter", false) : new AnimationClip { name = action, length = 2f };
            controller.AddState(action, clip, 0, "Idle_on");
            controller.AddTransition(null, action, action);
        }
        go.AddComponent<Animator>().runtimeAnimatorController = controller;
        go.AddComponent<Image>();
        go.AddComponent<UITipsonManager>();
    }

    static AnimationClip EnterClip(string name, string enterEvent, bool loop)
    {
        var clip = new AnimationClip { name = name, length = 2f, isLooping = loop };
        clip.AddEvent(new AnimationEvent { functionName = enterEvent, time = 0f });
        return clip;
    }

    /// <summary>The UI's toggles and buttons carry the tooltips the UI fills with their names and key bindings.</summary>
    static void Tooltips(GameObject uiRoot)
    {
        foreach (Toggle toggle in uiRoot.GetComponentsInChildren<Toggle>(true))
        {
            if (toggle.GetComponent<Tooltip>() == null)
                toggle.gameObject.AddComponent<Tooltip>();
        }
        foreach (Button button in uiRoot.GetComponentsInChildren<Button>(true))
        {
            if (button.GetComponent<Tooltip>() == null)
                button.gameObject.AddComponent<Tooltip>();
        }
    }

    /// <summary>The terminal: an input line (submitted with Enter) and the output text above it, in a scroll view.</summary>
    static Terminal Terminal(Transform parent)
    {
        GameObject overlay = SceneKit.UI("TerminalSceneOverlay", parent);
        overlay.AddComponent<Image>();

        GameObject go = SceneKit.UI("Terminal", parent);
        go.AddComponent<Image>();
        var terminal = go.AddComponent<Terminal>();

        GameObject output = SceneKit.UI("Output", go.transform);
        var scroll = output.AddComponent<ScrollRect>();
        GameObject outputText = SceneKit.UI("Text", output.transform);
        var text = outputText.AddComponent<TextMeshProUGUI>();
        scroll.content = outputText.GetComponent<RectTransform>();
        var display = output.AddComponent<TerminalOutputText>();
        SceneKit.Set(display, "_tmpText", text);
        SceneKit.Set(display, "_scrollRect", scroll);

        GameObject input = SceneKit.UI("Input", go.transform);
        input.AddComponent<Image>();
        var field = input.AddComponent<InputField>();
        GameObject inputText = SceneKit.UI("Text", input.transform);
        field.textComponent = inputText.AddComponent<Text>();
        SceneKit.Set(input.AddComponent<TerminalInputField>(), "_inputField", field);
        return terminal;
    }
}
