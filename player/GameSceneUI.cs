using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The game UI of the game scene: the UIManager object (tag UIManager) with every panel it finds in its children,
/// the terminal (input field and output text), the debug spawner and the HQ deploy panel. The panels' widgets are
/// filled as a designer laid them out (GameScene.Fill); what the game reads off a widget besides its own fields
/// (tooltips on the action bar's toggles...) is added here.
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
        typeof(UIGameOver), typeof(UIOutroCountdown), typeof(RadialMenuPC), typeof(UIDragSelect), typeof(ScreenshotMode),
        typeof(UIGuide),
    };

    public static UIManager Build(GameScenePrefabs prefabs)
    {
        GameObject root = SceneKit.UI("UIManager");
        root.tag = UIManager.SINGLETON_GAME_OBJECT_TAG;
        var canvas = root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        var raycaster = root.AddComponent<GraphicRaycaster>();
        var ui = root.AddComponent<UIManager>();
        root.AddComponent<UserInterfaceTerminalCommands>();
        SceneKit.Set(ui, "_GraphicRaycaster", raycaster);

        GameObject uiRoot = SceneKit.UI("UIRoot", root.transform);
        SceneKit.Set(ui, "uiRoot", uiRoot);
        foreach (Type type in panels)
        {
            var panel = (Component)SceneKit.UI(type.Name, uiRoot.transform).AddComponent(type);
            GameScene.Fill(panel);
        }
        ActionBarTooltips(uiRoot.GetComponentInChildren<UIActionBarManager>());
        ControlGroups(uiRoot.GetComponentInChildren<UIControlGroupManager>());
        Influences(uiRoot.GetComponentInChildren<UIInfluencesManager>());
        ProgressWindow(uiRoot.GetComponentInChildren<UIProgressWindow>(), prefabs);
        Tipson(uiRoot.transform);

        Terminal(uiRoot.transform, ui);
        GameScene.Fill(SceneKit.UI("UISpawner", uiRoot.transform).AddComponent<UISpawner>());

        SceneKit.Set(ui, "_controllerManager", SceneKit.Add<ControllerManager>("ControllerManager", root.transform));
        SceneKit.Widgets(ui);
        return ui;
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

    /// <summary>
    /// The statistics window's tower and creature columns: a template, and beside it one panel a tower type (none
    /// yet) and a creature type.
    /// </summary>
    static void ProgressWindow(UIProgressWindow window, GameScenePrefabs prefabs)
    {
        Transform towers = SceneKit.UI("Towers", window.transform).transform;
        ((GameObject)Field(window, "_TowerTemplate")).transform.SetParent(towers, false);
        Transform enemies = SceneKit.UI("Enemies", window.transform).transform;
        ((GameObject)Field(window, "_EnemyTemplate")).transform.SetParent(enemies, false);
        var creatures = new List<EnemySettings>();
        foreach (BaseSettings settings in prefabs.settings.byPath.Values)
        {
            if (settings is EnemySettings)
                creatures.Add((EnemySettings)settings);
        }
        foreach (EnemySettings creature in creatures)
        {
            var panel = SceneKit.UI("pnl" + creature.name, enemies).AddComponent<UIEnemyPanel>();
            GameScene.Fill(panel);
            SceneKit.Set(panel, "_Settings", creature);
            SceneKit.Set(panel, "_locEnemyName", SceneKit.UI("locEnemyName", panel.transform).AddComponent<I2.Loc.Localize>());
        }
        SceneKit.Set(window, "_EnemyArray", creatures.ToArray());
        SceneKit.Set(window, "_TowerArray", new TowerSettings[0]);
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
    static void Tipson(Transform parent)
    {
        GameObject go = SceneKit.UI("UITipson", parent);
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

    /// <summary>The action bar's toggles carry the tooltips the UI fills with their names and key bindings.</summary>
    static void ActionBarTooltips(UIActionBarManager actionBar)
    {
        foreach (Toggle toggle in actionBar.GetComponentsInChildren<Toggle>(true))
        {
            if (toggle.GetComponent<Tooltip>() == null)
                toggle.gameObject.AddComponent<Tooltip>();
        }
        foreach (Button button in actionBar.GetComponentsInChildren<Button>(true))
        {
            if (button.GetComponent<Tooltip>() == null)
                button.gameObject.AddComponent<Tooltip>();
        }
    }

    /// <summary>The terminal: an input line (submitted with Enter) and the output text above it, in a scroll view.</summary>
    static void Terminal(Transform parent, UIManager ui)
    {
        GameObject overlay = SceneKit.UI("TerminalSceneOverlay", parent);
        overlay.AddComponent<Image>();
        SceneKit.Set(ui, "terminalSceneOverlay", overlay.GetComponent<RectTransform>());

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
    }
}
