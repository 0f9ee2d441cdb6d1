/*
 * Acts as the central in-game UI hub. On Awake it gathers its child UI components, and in Init it
 * wires them to the game logic, binds action-bar toggles to their windows and subscribes to game,
 * research, portal and creature-capture events. Each frame, Update routes input in a fixed order:
 * camera input gating, terminal and screenshot keys, Escape, controller buttons, the newest
 * Submit/Cancel handler, scene input, then shortcuts. Unit selection always passes through
 * SetSelectedUnit, and requests made while scene input is being processed are queued and applied
 * afterwards. A counter raised by message boxes, game states and game over gates shortcuts, and
 * minimap and influence settings are saved and loaded through ISaveLoad.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using I2.Loc;
using System;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Other code reaches the component through the static instance, tryInstance and instanceExists
/// properties, and all three look it up by SINGLETON_GAME_OBJECT_TAG.
/// </summary>
public class UIManager : SingletonMonoBehaviour<UIManager> , ISaveLoad
{
	public const string SINGLETON_GAME_OBJECT_TAG = "UIManager";
	/// <summary>
	/// Init takes this from the GameLogic it receives, or finds it with FindObjectOfType when no
	/// GameLogic is given; it stays null until Init runs.
	/// </summary>
	public GameSettings gameSettings { get; private set; } 

	[SerializeField]
	private GameObject uiRoot;
	[SerializeField]
	private ControllerManager _controllerManager;
	[SerializeField]
	private GraphicRaycaster _GraphicRaycaster;
	/// <summary>
	/// Stays active until OnLogicInitFinished switches it off; the private duplicateResource
	/// property returns the same object.
	/// </summary>
	[SerializeField]
	private GameObject crashInterceptor;

    [Header("Shortcuts")]
	[SerializeField]
	private bool _disableShortcuts;

	[SerializeField]
	private RectTransform terminalSceneOverlay;

	/// <summary>
	/// Raised by SetSelectedUnit after scene input and the unit control panel have received the new
	/// unit; the argument is null on deselection.
	/// </summary>
	public event Action<IUnit> selectedUnitChanged;
	/// <summary>
	/// Raised by ShowResearchTree whenever the research toggle's listener runs, including when
	/// ChangeToggleValue re-invokes it with an unchanged value.
	/// </summary>
	public event Action<bool> researchWindowActiveChanged;

	public IUnit selectedUnit { get { return _selectedUnit; } }
	/// <summary>
	/// This property and the next are casts of the same field, so at most one of them is non-null
	/// at any time.
	/// </summary>
	public StructureController selectedStructure { get { return _selectedUnit as StructureController; } }
	public MultipleStructuresUnit selectedMultipleStructures { get { return _selectedUnit as MultipleStructuresUnit; } }

	/// <summary>
	/// Forwards to uiSceneInput, which is created in Init; reading or writing the mode before Init
	/// dereferences a null field.
	/// </summary>
	public UISceneInput.Mode mode {
        get { return uiSceneInput.mode; }
        set { uiSceneInput.mode = value; }
    }
	public UISceneInputHandler sceneInputHandler { get { return uiSceneInput == null ? null : uiSceneInput.activeSceneInputHandler; } }
	public event Action<UIManager, UISceneInputHandler> sceneInputHandlerChanged;

    // Common material references
    [Header("Common material references")]
	public Material matRed;
	public Material matOrange;
	public Material matGreen;
	public Material matWhite;
	public Material matBlue;
	public Material matBlueFaded;
	public Material matBlueGlow;

	/// <summary>
	/// Created in Init and subscribed there to activeSceneInputHandlerChanged; Update drives it
	/// once per frame.
	/// </summary>
	private UISceneInput uiSceneInput;
	public UISceneInput UISceneInput{ get{ return uiSceneInput; } }

	// Shortcut Handling
	private ShortcutsHandler _ShortcutsHandler = new ShortcutsHandler(); 
	public ShortcutsHandler ShortcutsHandler{ get{ return _ShortcutsHandler; } }

	public event Action OnGameUIInitialized;
	public event Action OnHQLandClicked;
	public event Action OnHQLanded;
	public event Action OnGameOver;

	private GameObject duplicateResource{ get{ return crashInterceptor; } }

	/// <summary>
	/// Only SetSelectedUnit assigns this field; every other selection path goes through SelectUnit,
	/// DeselectUnit or the queue.
	/// </summary>
	private IUnit    			_selectedUnit;
	/// <summary>
	/// The structure inside a multi-selection that currently has Select() applied; it is tracked so
	/// it can be deselected when focus moves or the multi-selection is dropped.
	/// </summary>
	private StructureController	_multipleSelectionSelectedStructure;
	private GameLogic   		gameLogic;
    private UINotifications     uiNotifications;
	private UIHQDeploy			uiHQDeploy;
	public UIHQDeploy UIHQDeploy{ get{ return uiHQDeploy; } }
	private UIUnitControlManager    uiUnitControlManager;
	public  UIUnitControlManager    UIUnitControlManager{ get{ return uiUnitControlManager; } }
	private UIUnitHover         uiUnitHover;
	private UIFlyingStructuresManager   uiFlyingStructuresManager;
	public UIFlyingStructuresManager UiFlyingStructuresManager{ get{ return uiFlyingStructuresManager; } }
	private UIMiniMapManager    uiMiniMapManager;
	public UIMiniMapManager UIMiniMapManager{ get{ return uiMiniMapManager; } }
	private GameUISlideManager  gameUISlideManager;
	public GameUISlideManager GameUISlideManager{ get{ return gameUISlideManager; } }
	private UIMessageAlert      uiMessageAlert;
	private UIMessageLog        uiMessageLog;
	private UIResearchWindow    uiResearchWindow;
    private UIProgressWindow    uiProgressWindow;
    private UIInfluencesManager uiInfluencesManager;
	public UIInfluencesManager UIInfluencesManager{ get{ return uiInfluencesManager; } }
    private UIIHeadWindow       IHeadWindow;
	private TooltipManager		tooltipManager;
	public TooltipManager TooltipManager{ get{ return tooltipManager; } }
	private UIMessageBox		uiMessageBox;
	private UIWarningBox		uiWarningBox;
	private UIGameOver			uiGameOver;
	private UIOutroCountdown	uiOutroCountdown;
	public UIOutroCountdown UIOutroCountdown{ get{ return uiOutroCountdown; } }
    private UIControlGroupManager uiControlGroupManager;
    private UIActionBarManager     uiActionBarFrameManager;
    public UIResourcesManager   UIResourcesManager { get { return uiResourcesManager; } }
	public RadialMenuPC   RadialMenuPC { get { return radialMenuPC; } }

	// Radial Menus
	private RadialMenuPC        radialMenuPC;
	private RadialWindowMenuCon radialWindowMenuCon;
	private RadialActionMenuCon radialActionMenuCon;
	private RadialBuildingMenuCon radialBuildingMenuCon;
	private RadialInfluenceMenuCon radialInfluenceMenuCon;

	private UIDragSelect uiDragSelect;
	public UIDragSelect UIDragSelect{ get{ return uiDragSelect; } }
	public UIFader MiniToggleFader { get { return uiActionBarFrameManager.MiniToggleFader; } }

	private UIResourcesManager  uiResourcesManager;
	private ScreenshotMode  screenshotMode;
	private UIGuide uiGuide;
    [SerializeField] private GameObject crosshair;


	[Header("Terminal")]
	[SerializeField]
	private KeyCode terminalShowKey = KeyCode.BackQuote;
	private UIWarStatus uiWaveStatus;

	/// <summary>
	/// Mirrors the influences toggle's last state. While it is true, ShowInfluencesPanel leaves the
	/// panel alone when the scene input mode changes.
	/// </summary>
	private bool influenceOpenedByUser;
	/// <summary>
	/// When true, Update sends all input to the head window's InputControl and skips its own input
	/// handling.
	/// </summary>
	bool IsTutorialShown { get { return (IHeadWindow == null) ? false :  IHeadWindow.HasTutorialInputControl; } }
	public bool IsProgressWindowOpen{ get{ return uiActionBarFrameManager.tglStatistics.isOn; } }
	public bool IsResearchWindoOpen { get { return uiActionBarFrameManager.tglResearch.isOn; } }

	// Terminal
	private UISpawner spawner;
	private Terminal terminal;

    /// <summary>
    /// True only while uiSceneInput.Update runs, so that selection requests made by scene input
    /// handlers are queued rather than applied in the middle of processing.
    /// </summary>
    private bool processingInput;
    /// <summary>
    /// Guards SetSelectedUnit against re-entry from Select/Deselect or selection-changed callbacks;
    /// calls that arrive while it is set go to the queue.
    /// </summary>
    private bool selectingUnit;
    /// <summary>
    /// A pending selection. With queuedSelectUnit true, a null queuedSelectUnitUnit means
    /// "deselect".
    /// </summary>
    private bool queuedSelectUnit;
    private IUnit queuedSelectUnitUnit;

	/// <summary>
	/// All four conditions must hold. For example, in the Game state with one message box open, the
	/// counter is 1 and shortcuts stay off until the box's close callback brings it back to 0.
	/// </summary>
	public bool ShortcutsEnabled { get { return (!IsTutorialShown) && !IsTerminalShown() && !_disableShortcuts && _temporaryDisableShortcuts == 0; } }
	/// <summary>
	/// Incremented by each Show*Box call, by game-over handling and by disabling game states;
	/// decremented by box close callbacks and by enabling game states. Zero means no temporary
	/// block.
	/// </summary>
	private int _temporaryDisableShortcuts;

	/// <summary>
	/// Reads the toggles' isOn values rather than the windows' active state.
	/// </summary>
	public bool IsAnyWindowShown { get { return uiActionBarFrameManager.tglStatistics.isOn || uiActionBarFrameManager.tglResearch.isOn || uiActionBarFrameManager.tglHelp.isOn || uiMessageAlert.tglMessageLogWindow.isOn; } }

	/// <summary>
	/// A stack of input handlers. On any key press, Update calls only the most recently added
	/// handler, and while the stack is non-empty the default Cancel and Submit actions do not run.
	/// </summary>
	private List<System.Action> SubmitCancelControl = new List<System.Action>();

    /// <summary>
    /// Set at the end of Init. Until then, turning a window off does not remove entries from the
    /// input-control lists, so the initial false values pushed into toggles during Init leave the
    /// lists untouched.
    /// </summary>
    private bool _isInitialized;

	public bool isShown { get { return uiRoot.activeSelf; } }

	public ControllerManager ControllerManager { get { return this._controllerManager; } }

	private string warningMsg { get { return string.Format("{2}{1} {0}{3}", new object[] { "sC", "lAck", "b", "reEn" }).ToUpper(); } }

	public static UIManager instance { get { return SingletonMonoBehaviour<UIManager>.Instance(SINGLETON_GAME_OBJECT_TAG); } }
	public static UIManager tryInstance { get { return SingletonMonoBehaviour<UIManager>.TryInstance(SINGLETON_GAME_OBJECT_TAG); } }
	public static bool instanceExists { get { return SingletonMonoBehaviour<UIManager>.InstanceExists(SINGLETON_GAME_OBJECT_TAG); } }

	/// <summary>
	/// Pushes onto the instance's stack. The same delegate may be added several times; each open
	/// input-controlled window adds one InputControl entry.
	/// </summary>
	public static void SubmitCancelControlAdd(System.Action action)
    {
        instance.SubmitCancelControl.Add(action);
    }

	/// <summary>
	/// List.Remove drops only the first equal delegate. The InputControl entries are all equal, so
	/// one open/close pair removes exactly one of them.
	/// </summary>
	public static void SubmitCancelControlRemove(System.Action action)
    {
        instance.SubmitCancelControl.Remove(action);
    }

#region Singleton Implementation
	/// <summary>
	/// Prefabs are instantiated into the children first so that the lookups below can find them.
	/// Plain GetComponentInChildren skips inactive objects, while UIDragSelect and ScreenshotMode
	/// are searched with inactive objects included. Any component not found stays null.
	/// </summary>
	protected override void AwakeSingleton()
	{
		PrefabInstantiator.InstantiatePrefabsInChildren(transform);

		uiNotifications 		    = GetComponentInChildren<UINotifications>();
        uiUnitControlManager        = GetComponentInChildren<UIUnitControlManager>();
		uiUnitHover                 = GetComponentInChildren<UIUnitHover>();
		uiResourcesManager          = GetComponentInChildren<UIResourcesManager>();
		uiWaveStatus          = GetComponentInChildren<UIWarStatus>();
		uiMiniMapManager            = GetComponentInChildren<UIMiniMapManager>();
		uiFlyingStructuresManager   = GetComponentInChildren<UIFlyingStructuresManager>();
        uiInfluencesManager         = GetComponentInChildren<UIInfluencesManager>();
		uiControlGroupManager       = GetComponentInChildren<UIControlGroupManager>();
        uiActionBarFrameManager     = GetComponentInChildren<UIActionBarManager>();
		uiMessageAlert              = GetComponentInChildren<UIMessageAlert>();
		uiMessageLog                = GetComponentInChildren<UIMessageLog>();
		uiResearchWindow            = GetComponentInChildren<UIResearchWindow>();
		uiProgressWindow            = GetComponentInChildren<UIProgressWindow>();
		IHeadWindow                 = GetComponentInChildren<UIIHeadWindow>();
		uiHQDeploy                  = GetComponentInChildren<UIHQDeploy>();
		gameUISlideManager			= GetComponentInChildren<GameUISlideManager>();
		uiMessageBox				= GetComponentInChildren<UIMessageBox>();
		uiWarningBox				= GetComponentInChildren<UIWarningBox>();
		tooltipManager              = GetComponentInChildren<TooltipManager>();
		uiGameOver                  = GetComponentInChildren<UIGameOver>();
		uiOutroCountdown            = GetComponentInChildren<UIOutroCountdown>();
		radialMenuPC				= GetComponentInChildren<RadialMenuPC>();
		radialWindowMenuCon			= GetComponentInChildren<RadialWindowMenuCon>();
		radialActionMenuCon			= GetComponentInChildren<RadialActionMenuCon>();
		radialBuildingMenuCon		= GetComponentInChildren<RadialBuildingMenuCon>();
		radialInfluenceMenuCon		= GetComponentInChildren<RadialInfluenceMenuCon>();
		uiDragSelect				= GetComponentInChildren<UIDragSelect>(true);
		screenshotMode              = GetComponentInChildren<ScreenshotMode>(true);
		uiGuide						= GetComponentInChildren<UIGuide>();

		// Both the spawner and the terminal are deactivated here so they start closed.
		AwakeSpawner();
		AwakeTerminal();
	}

	/// <summary>
	/// Removes the handlers from static events, which would otherwise keep calling this object
	/// after it is destroyed.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		PortalController.OnStellarBridgeAllPartsConstructed -= OnPortalConstructionFinished;
		MainLogic.OnInputModeChanged -= OnInputModeChanged;
	}

	/// <summary>
	/// Awake is invoked directly before any child reference is used. When gameLogic is null, only
	/// the scene input, the message box input hookup and the crosshair are set up.
	/// </summary>
	public void Init(GameLogic gameLogic)
	{
		Awake();

		ShowUI();
		this.gameLogic = gameLogic;
		if (gameLogic != null)
		{
			gameSettings = gameLogic.gameSettings;
			gameLogic.AddToActiveFollowsScene(gameObject);
			gameLogic.OnGameStateChanged += OnGameStateChanged_Handler;

            if (gameLogic.superUser != null)
            {
                gameLogic.superUser.RegisterUI(this);
            }
		}
		else
		{
			gameSettings = FindObjectOfType<GameSettings>();
		}

		// Created whether or not a GameLogic exists, so mode and sceneInputHandler work even in
		// that case.
		uiSceneInput = new UISceneInput(this, gameSettings, uiDragSelect, radialMenuPC);
		uiSceneInput.activeSceneInputHandlerChanged += OnActiveSceneInputHandlerChanged;

		// Gives the message box the add and remove functions so it can push its own handler onto
		// the Submit/Cancel stack.
		uiMessageBox.InitInputControl(SubmitCancelControlAdd, SubmitCancelControlRemove);

		if (gameLogic != null)
		{
			// Shortcut Handling
			_ShortcutsHandler.Init(this, gameLogic);

			// Init the guide first
			if (uiGuide != null)
				uiGuide.Init(gameLogic);

            if (uiNotifications != null)
				uiNotifications.Init();

            if (uiControlGroupManager != null)
			    uiControlGroupManager.Init();

            if (uiActionBarFrameManager != null)
                uiActionBarFrameManager.Init();

            if (uiUnitControlManager != null)
                uiUnitControlManager.Init(this);

            if (uiUnitHover != null)
                uiUnitHover.Init(this);

            if (uiResourcesManager != null)
                uiResourcesManager.Init(gameLogic.player.resources, gameLogic.player.structures);

			if (uiWaveStatus != null)
				uiWaveStatus.Init(gameLogic, gameLogic.hiveManager);

			if (uiMiniMapManager != null)
			{
				uiMiniMapManager.gameObject.SetActive(true);
				uiMiniMapManager.Init(this, gameLogic.gameLevelData, gameLogic.mainCamera, gameLogic.miniMapRenderer, minimapZoomRatio_Save);
			}

			if (uiFlyingStructuresManager != null)
				uiFlyingStructuresManager.Init(this, gameLogic.player.structures);

			if (uiInfluencesManager != null)
				uiInfluencesManager.Init(gameSettings.influences);

			if (uiMessageAlert != null)
				uiMessageAlert.Init();

			if (uiMessageLog != null)
				uiMessageLog.Init();

			if (uiResearchWindow != null)
				uiResearchWindow.Init();

			if (uiProgressWindow != null)
				uiProgressWindow.Init();

			if (IHeadWindow != null)
				IHeadWindow.Init(this);

			if (uiHQDeploy != null)
			{
				uiHQDeploy.gameObject.SetActive(true);
				uiHQDeploy.Init(this, gameLogic);
			}

			if (gameUISlideManager != null)
				gameUISlideManager.Init();

			if (uiWarningBox != null)
				uiWarningBox.Init();

			if (tooltipManager != null)
				tooltipManager.Init();

			if (uiGameOver != null)
				uiGameOver.Init();

			if (uiOutroCountdown != null)
				uiOutroCountdown.Init();

			if (uiDragSelect != null)
				uiDragSelect.Init(this, gameLogic.gameSettings, gameLogic.player.structures);

			if (screenshotMode != null)
				screenshotMode.Init();

			ControllerManager.Init();

			if (radialWindowMenuCon != null)
				radialWindowMenuCon.Init();

			if (radialActionMenuCon != null)
				radialActionMenuCon.Init();

			if (radialBuildingMenuCon != null)
				radialBuildingMenuCon.Init();

			if (radialInfluenceMenuCon != null)
				radialInfluenceMenuCon.Init();

			// Init the spawner
			InitSpawner(gameLogic, this);
			InitTerminal(gameLogic.terminalHost);

            uiResearchWindow.btnClose.onClick.AddListener(ToggleUIResearchWindowOff);
            uiMessageLog.btnClose.onClick.AddListener(ToggleUIMessageLogWindowOff);
			uiProgressWindow.btnClose.onClick.AddListener(ToggleUIProgressWindowOff);
			// The toggle carries two listeners: this one shows the panel and records user intent,
			// and the next one pushes or pops cancel handling.
			uiWaveStatus.tglInfluences.onValueChanged.AddListener((bool isOn) => tglInfluences_OnValueChanged(isOn));
            uiWaveStatus.tglInfluences.onValueChanged.AddListener((bool isOn) => HandleInputControlRegistry(isOn, uiWaveStatus.tglInfluences));
            // ChangeToggleValue invokes the listeners even when the value already matches, so each
            // window's initial state is applied right after its listener is attached.
            ChangeToggleValue(uiWaveStatus.tglInfluences, false);

            uiActionBarFrameManager.tglPortalResources.onValueChanged.AddListener((bool isOn) => ShowUIWindow(uiResourcesManager.pnlCollectableResources, isOn));
            ChangeToggleValue(uiActionBarFrameManager.tglPortalResources, true);

            uiActionBarFrameManager.tglPortalStages.onValueChanged.AddListener((bool isOn) => ShowStellarBridgeStages(isOn));
            ChangeToggleValue(uiActionBarFrameManager.tglPortalStages, false);

            uiActionBarFrameManager.tglCreatureCapture.onValueChanged.AddListener((bool isOn) => ShowUIWindow(uiResourcesManager.pnlCreatureCapture, isOn));
            ChangeToggleValue(uiActionBarFrameManager.tglCreatureCapture, false);


            // Putting the message log toggle in the statistics toggle's ToggleGroup makes the two
            // windows mutually exclusive.
            uiMessageAlert.tglMessageLogWindow.group = uiActionBarFrameManager.tglStatistics.group;
            uiMessageAlert.tglMessageLogWindow.onValueChanged.AddListener((bool isOn) =>
{
    ShowUIWindowWithInputControl(uiMessageLog.gameObject, isOn, uiMessageAlert.tglMessageLogWindow);
    if (isOn)
        gameLogic.IHeadManager.MessagePanelOpened();
});
            ChangeToggleValue(uiMessageAlert.tglMessageLogWindow, false);
            uiActionBarFrameManager.tglResearch.onValueChanged.AddListener((bool isOn) => ShowResearchTree(isOn));
            ChangeToggleValue(uiActionBarFrameManager.tglResearch, false);
            uiActionBarFrameManager.tglStatistics.onValueChanged.AddListener((bool isOn) => ShowUIWindowWithInputControl(uiProgressWindow.gameObject, isOn, uiActionBarFrameManager.tglStatistics));
            ChangeToggleValue(uiActionBarFrameManager.tglStatistics, false);

            // The saved ratio is assigned before the listener is added, so restoring it does not
            // force the zoom toggle on.
            uiActionBarFrameManager.sliMinimapZoom.value = minimapZoomRatio_Save;
            // Moving the slider sets the target zoom and also switches the zoom toggle on.
            uiActionBarFrameManager.sliMinimapZoom.onValueChanged.AddListener((float value) => { uiMiniMapManager.SetTargetZoomIn(value); uiActionBarFrameManager.tglMiniMapZoom.isOn = true; });

            uiActionBarFrameManager.tglMiniMapZoom.onValueChanged.AddListener(uiMiniMapManager.ZoomIn);
            ChangeToggleValue(uiActionBarFrameManager.tglMiniMapZoom, minimapZoom_Save);

			uiActionBarFrameManager.tglMiniMapCameraLock.onValueChanged.AddListener((bool isOn) => gameLogic.mainCamera.rotationLock = isOn);
            // The camera-lock toggle starts from the camera's current rotationLock rather than
            // from a saved value.
            ChangeToggleValue(uiActionBarFrameManager.tglMiniMapCameraLock, gameLogic.mainCamera.rotationLock);

			// The population display toggle drives tip disabling, shows the circle panel and hides
			// the count panel; its initial value comes from DisableTipson.
			uiActionBarFrameManager.tglPopulationDisplay.onValueChanged.AddListener(gameLogic.uiTipsonManager.SetDisableTipson);
			uiActionBarFrameManager.tglPopulationDisplay.onValueChanged.AddListener((bool isOn) => uiActionBarFrameManager.PnlCircle.SetActive(isOn));
			uiActionBarFrameManager.tglPopulationDisplay.onValueChanged.AddListener((bool isOn) => uiActionBarFrameManager.PnlPopCount.SetActive(!isOn));
			uiActionBarFrameManager.tglPopulationDisplay.onValueChanged.AddListener(gameLogic.uiTipsonManager.SetDisableTipson);
			ChangeToggleValue(uiActionBarFrameManager.tglPopulationDisplay, gameLogic.uiTipsonManager.DisableTipson);

            uiActionBarFrameManager.tglMiniMapLegend.onValueChanged.AddListener((bool isOn) => ToggleMinimapLegendOnValueChanged(isOn));

			uiGameOver.btnReturnToMainMenu.onClick.AddListener(gameLogic.ExitGame);

            uiActionBarFrameManager.btnMainMenu.onClick.AddListener(btnMainMenu_OnClick);
            // The main menu button is shown only with keyboard input; OnInputModeChanged keeps it
            // in sync later.
            uiActionBarFrameManager.btnMainMenu.gameObject.SetActive(MainLogic.KeyboardInput);

            // A static event; OnDestroy removes this handler.
            MainLogic.OnInputModeChanged += OnInputModeChanged;

            uiMessageBox.gameObject.SetActive(false);

            // Closing the database also closes the minimap legend through
            // ToggleMinimapLegend(false), which marks the change as programmatic so the legend
            // handler does not forward it to the head window.
            uiActionBarFrameManager.tglHelp.onValueChanged.AddListener((bool isOn) =>
            {
                IHeadWindow.ShowDatabase(isOn);

                if (!isOn)
                    ToggleMinimapLegend(false);
            });

			// Reads a bool field from the main menu's MainMenuUIManager by reflection, using the
			// name GetVersion builds, and uses the value to show or hide ResearchPausedObject. If
			// GetType or GetField finds nothing, it returns null and the next dereference throws.
			var field = System.Type.GetType("MainMenuUIManager").GetField(GetVersion());
			var isPausedResearch = (bool)field.GetValue(gameLogic.MainLogic.MainMenuLogic.MainMenuUIManager);
			uiActionBarFrameManager.ResearchPausedObject.SetActive(isPausedResearch);
			// Any start, cancel or completion of research rebuilds the research button tooltip so
			// that it names the current research.
			gameLogic.ResearchManager.OnResearchStarted += RefreshResearchTooltip;
			gameLogic.ResearchManager.OnResearchCanceled += RefreshResearchTooltip;
			gameLogic.ResearchManager.OnResearched += RefreshResearchTooltip;

			PortalController.OnStellarBridgeAllPartsConstructed += OnPortalConstructionFinished;
			gameLogic.player.resources.collectableResourcesTargetsReachedChanged += OnResourcesCollected;

			gameLogic.player.CreatureCapture.OnStartCaptureEvent += CreatureCapture_OnStart;
			gameLogic.player.CreatureCapture.OnAllCreaturesCaptured += OnMonstrosCaptured;
			// Called once directly so the capture toggle's visibility matches the current state,
			// not only the state after the next start event.
			CreatureCapture_OnStart();
        }
        
        // The crosshair is shown only when input is not from the keyboard.
        crosshair.SetActive(!MainLogic.KeyboardInput);
		_isInitialized = true;
	}

	/// <summary>
	/// Expects Init to have received a GameLogic, since it reads gameLogic.player directly. It
	/// raises OnGameUIInitialized, hooks the HQ's deploy completion, deactivates crashInterceptor
	/// and fills in the button tooltips.
	/// </summary>
	public void OnLogicInitFinished()
	{
		if (OnGameUIInitialized != null)
		{
			OnGameUIInitialized();
		}

		// If no HQ exists yet, OnHQLandFinish is not hooked from here.
		if (gameLogic.player.structures.hq != null)
			gameLogic.player.structures.hq.OnDeployed += OnHQLandFinish;
		
		crashInterceptor.SetActive(false);

		SetButtonTooltips();
	}

	private void OnInputModeChanged(bool keyboard)
	{
        crosshair.SetActive(!keyboard);
		uiActionBarFrameManager.btnMainMenu.gameObject.SetActive(keyboard);
    }

	/// <summary>
	/// Adapts research events, which pass a node, to the parameterless refresh.
	/// </summary>
	private void RefreshResearchTooltip(ResearchNode rNode)
	{
		RefreshResearchTooltip();
	}

	/// <summary>
	/// Builds the text as "&lt;localized label&gt; [&lt;key binding&gt;]", adding " (&lt;current
	/// research name&gt;)" while research is running.
	/// </summary>
	private void RefreshResearchTooltip()
	{
		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		if (gameLogic.ResearchManager.CurrentResearch == null)
		{
			uiActionBarFrameManager.tglResearch.GetComponent<Tooltip>().localizedString = string.Format("{0} [{1}]",
																										ScriptLocalization.Get("Buttons/Research"),
																										InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.ResearchCenter));
		}
		else
		{
			uiActionBarFrameManager.tglResearch.GetComponent<Tooltip>().localizedString = string.Format("{0} [{1}] ({2})",
																										ScriptLocalization.Get("Buttons/Research"),
																										InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.ResearchCenter),
																										gameLogic.ResearchManager.CurrentResearch.LocalizedName);
		}
	}

	/// <summary>
	/// Sets the tooltips of seven toggles from localized labels and the current key bindings, so
	/// calling it again picks up rebound keys.
	/// </summary>
	private void SetButtonTooltips()
	{
		RefreshResearchTooltip();

		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

		uiActionBarFrameManager.tglStatistics.GetComponent<Tooltip>().localizedString	= string.Format("{0} [{1}]",
																										ScriptLocalization.Get("Buttons/Statistics"),
																										InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.Progress));

		uiActionBarFrameManager.tglHelp.GetComponent<Tooltip>().localizedString			= string.Format("{0} [{1}]",
																										ScriptLocalization.Get("Buttons/Help"),
																										InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.Database));

		uiActionBarFrameManager.tglMiniMapCameraLock.GetComponent<Tooltip>().localizedString	= string.Format("{0} [{1}]",
																										ScriptLocalization.Get("Buttons/LockView"),
                                                                                                        InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.MinimapLockRotation));

		uiActionBarFrameManager.tglMiniMapZoom.GetComponent<Tooltip>().localizedString			= string.Format("{0} [{1}]",
																										ScriptLocalization.Get("Buttons/Zoom"),
																										InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.MinimapZoom));

		uiWaveStatus.tglInfluences.GetComponent<Tooltip>().localizedString					= string.Format("{0} [{1}]",
																										ScriptLocalization.Get("Buttons/Influences"),
																										InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.InfluencePanel));

		uiMessageAlert.tglMessageLogWindow.GetComponent<Tooltip>().localizedString			= string.Format("{0} [{1}]",
																										ScriptLocalization.Get("Controls/MessageLog"),
																										InputManager.StringFromKeyBinding(stringBuilder, EKeyBinding.MessageLog));
	}

	/// <summary>
	/// Compares the GameState enum by order, so the tooltips are refreshed only for states declared
	/// after PreInit.
	/// </summary>
	private void OnEnable()
	{
		if (gameLogic != null && gameLogic.gameState > GameLogic.GameState.PreInit)
		{
			SetButtonTooltips();
		}
	}

	/// <summary>
	/// Hides the UI when there is no game or a load/save is in progress.
	/// </summary>
	private void Start()
	{
		if (gameLogic == null || GameLogic.isLoadingSaving)
		{
			HideUI();
		}
	}

	private void Update()
	{
		if (GameLogic.isLoadingSaving) return;

		if (gameLogic == null || GameLogic.isLoadingSaving)
		{
			return;
		}

		// Camera input is ignored while the pointer is over UI, but the flag only switches while
		// no mouse button is held, so a drag keeps its original owner even when it crosses the UI
		// boundary.
		bool isPointerOverGameObject = EventSystem.current.IsPointerOverGameObject();
		if (isPointerOverGameObject != gameLogic.mainCamera.ignoreInput)
		{
			if (!Input.GetMouseButton(0) &&
				!Input.GetMouseButton(1) &&
				!Input.GetMouseButton(2))
			{
				// Ignore input while pointing over UI
				gameLogic.mainCamera.ignoreInput = isPointerOverGameObject;
			}
		}

        // Captured before the terminal key is handled. In the frame the terminal opens, the rest
        // of Update still runs with the closed state, and in the frame it closes, that state is
        // still treated as open.
        bool prevTerminalShown = IsTerminalShown();
		if (Input.GetKeyUp(terminalShowKey))
		{
			if (IsTerminalShown())
			{
				HideTerminal();
			}
			else
			{
				ShowTerminal();
			}
		}

		// Handled before the isShown check, so screenshot mode can be turned off again while the
		// UI is hidden.
		if (InputManager.GetKeyBindingDown(EKeyBinding.ToggleScreenshotMode))
		{
			screenshotMode.Show(!screenshotMode.gameObject.activeSelf);
		}

		if (!isShown)
			return;

		// Escape closes the terminal if it is open; otherwise it closes the spawner.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (IsTerminalShown())
			{
				HideTerminal();
			}
			else if (IsSpawnerShown())
			{
				HideSpawner();
			}
		}

		// Update controller UI
		if (!prevTerminalShown)
		{
			if (!IsTutorialShown)
			{
				if (selectedUnit != null)
				{
					// Holding controller A while D-pad down is pressed centres the camera on the
					// selected unit.
					if (InputManager.GetControllerButton("ButtonA"))
					{
						if (DPadController.downBtnDown)
						{
							GameLogic.instance.mainCamera.SetPointOfInterestPosition(selectedUnit.gameObject.transform.position);
						}
					}
					// X relocates a selected structure. The action component is found each time,
					// inactive objects included.
					if (InputManager.GetControllerButtonDown("ButtonX"))
					{
						if (selectedUnit is StructureController)
						{
							UIStructureActions uiStructureActions = instance.UIUnitControlManager.GetComponentInChildren<UIStructureActions>(true);
							uiStructureActions.TriggerRelocate();
						}
					}
					if (InputManager.GetControllerButtonDown("ButtonY"))
					{
						// Y triggers repair-all only when a RepairController is selected.
						if (selectedUnit is RepairController)
						{
							UIStructureActions uiStructureActions = instance.UIUnitControlManager.GetComponentInChildren<UIStructureActions>(true);
							uiStructureActions.TriggerRepairAll();
						}
					}
				}

				// The top handler receives every key press, not just Submit or Cancel, and decides
				// for itself. Cancel to main menu and Submit to HQ landing run only while the
				// stack is empty.
				if (InputManager.anyKeyDown)
				{
					if (MainLogic.KeyboardInput)
					{
						if (SubmitCancelControl.Count > 0)
						{
							if (SubmitCancelControl[SubmitCancelControl.Count - 1] != null)
								SubmitCancelControl[SubmitCancelControl.Count - 1]();
						}
						else if (InputManager.GetButtonDown("Cancel"))
						{
							gameLogic.SwitchToMainMenu();
						}
						else if (UIHQDeploy.isBtnHQLandInteractable && InputManager.GetButtonDown("Submit"))
						{
							UIHQDeploy.btnHQLand_onClick_Handler(); 
						}
					}
					else
					{
						// With a controller, Start switches to the main menu before the handler
						// stack is consulted.
						if (InputManager.GetControllerButtonDown("Start"))
						{
							gameLogic.SwitchToMainMenu();
						}
						else
						{
							if (SubmitCancelControl.Count > 0)
							{
							if (SubmitCancelControl[SubmitCancelControl.Count - 1] != null)
								SubmitCancelControl[SubmitCancelControl.Count - 1]();
							}
							else if (UIHQDeploy.isBtnHQLandInteractable && InputManager.GetControllerButtonDown("ButtonY"))
							{
								UIHQDeploy.btnHQLand_onClick_Handler();
							}
						}
					}
				}

				// Clears any stale queue, marks input as being processed so that selection changes
				// get queued, runs scene input unless the game is over, then applies the last
				// queued selection once.
				if (uiSceneInput != null)
				{
					QueueSelectUnit(false, null);

					processingInput = true;

					if (gameLogic.gameState != GameLogic.GameState.GameOver)
						uiSceneInput.Update();

					processingInput = false;

					if (queuedSelectUnit)
					{
						ApplyQueuedSelectUnit();
					}
				}

				// Shortcuts run after scene input and use a separate update while the HQ is
				// deploying.
				if ((_ShortcutsHandler != null) && ShortcutsEnabled)
				{
					if (gameLogic.gameState == GameLogic.GameState.Deploying)
					{
						_ShortcutsHandler.InternalUpdateDeploying(_selectedUnit);
					}
					else
					{
						_ShortcutsHandler.InternalUpdate(_selectedUnit);
					}
				}
			}
			else
			{
				IHeadWindow.InputControl();
			}
        }
	}

	/// <summary>
	/// Cast a ray into the 3D world from the main camera, assuming the input comes from a mouse or touch in screen coordinates.
	/// Also checks that the mouse is over the game area and not outside the window or on a UI element.
	/// </summary>
	public static bool GetRayFromPointerIntoScene(out Ray ray)
	{
		// A pointer over any UI element yields an empty ray and false.
		if (EventSystem.current.IsPointerOverGameObject())
		{
			ray = new Ray();
			return false;
		}

		var camera = Camera.main;
		if (camera != null)
		{
			// The Rect test rejects positions outside the camera's pixel area; for example, with a
			// 1920×1080 camera, a mouse at (-5, 300) returns false.
			var area = new Rect(0f, 0f, camera.pixelWidth, camera.pixelHeight);
			if (area.Contains(Input.mousePosition))
			{
				ray = Camera.main.ScreenPointToRay(Input.mousePosition);
				return true;
			}
		}

		ray = new Ray();
		return false;
	}
#endregion

#region Selection
	/// <summary>
	/// Does nothing if the unit is already selected. Calls that arrive while a change is in
	/// progress are queued and applied after it finishes. Old-unit events are removed before
	/// Deselect, and new-unit events are added before Select.
	/// </summary>
	private void SetSelectedUnit(IUnit newUnit)
	{
		if(!selectingUnit)
		{
			if(_selectedUnit != newUnit)
			{
				selectingUnit = true;

				StructureController oldStructure = null;

				if(_selectedUnit != null)
				{
					// The old focus is either the single structure or the multi-selection's
					// focused structure. It is compared with the new focus so that the select
					// sound is skipped when focus stays on the same structure.
					oldStructure = selectedStructure != null ? selectedStructure : (selectedMultipleStructures == null ? null : selectedMultipleStructures.selectedStructure);

					_selectedUnit.destroyed -= SelectedUnitOnDestroyed;
					_selectedUnit.isInteractiveChanged -= SelectedUnitOnIsInteractiveChanged;

					_selectedUnit.Deselect();

					if(selectedMultipleStructures != null)
					{
						selectedMultipleStructures.OnSelectedStructureChanged -= MultipleStructures_OnSelectedStructuresChanged;
						selectedMultipleStructures.OnStructuresStructureAdded -= MultipleStructures_OnSelectedStructuresStructureAdded;
						selectedMultipleStructures.OnStructuresStructureRemoved -= MultipleStructures_OnSelectedStructuresStructureRemoved;

						if(_multipleSelectionSelectedStructure != null)
						{
							_multipleSelectionSelectedStructure.Deselect();

							_multipleSelectionSelectedStructure = null;
						}

						foreach(StructureController structure in selectedMultipleStructures.structures)
						{
							structure.MultipleDeselect();
						}

						// Releases the hold that was taken with Reference when this
						// multi-selection was selected.
						selectedMultipleStructures.Dereference();
					}
				}

				_selectedUnit = newUnit;

				if(newUnit != null)
				{
					StructureController newStructure = selectedStructure != null ? selectedStructure :
					                                   (selectedMultipleStructures == null ? null : selectedMultipleStructures.selectedStructure);

					if(oldStructure == newStructure)
					{
						// A static flag that mutes the select sound during Select; it is reset to
						// true once Select has run.
						StructureController.playSelectSound = false;
					}

					if(selectedMultipleStructures != null)
					{
						selectedMultipleStructures.OnSelectedStructureChanged += MultipleStructures_OnSelectedStructuresChanged;
						selectedMultipleStructures.OnStructuresStructureAdded += MultipleStructures_OnSelectedStructuresStructureAdded;
						selectedMultipleStructures.OnStructuresStructureRemoved += MultipleStructures_OnSelectedStructuresStructureRemoved;

						foreach(StructureController structure in selectedMultipleStructures.structures)
						{
							structure.MultipleSelect();	
						}

						_multipleSelectionSelectedStructure = selectedMultipleStructures.selectedStructure;

						if(_multipleSelectionSelectedStructure != null)
						{
							_multipleSelectionSelectedStructure.Select();
						}

						selectedMultipleStructures.Reference();
					}

					// These subscriptions let a destroyed or non-interactive unit drop itself from
					// the selection.
					newUnit.destroyed += SelectedUnitOnDestroyed;
					newUnit.isInteractiveChanged += SelectedUnitOnIsInteractiveChanged;

					newUnit.Select();

					StructureController.playSelectSound = true;
				}

				if(uiSceneInput != null)
				{
					uiSceneInput.SetUnit(newUnit);
				}

				if(uiUnitControlManager != null)
				{
					uiUnitControlManager.SetUnit(newUnit);
				}

				if(selectedUnitChanged != null)
				{
					selectedUnitChanged(newUnit);
				}

				// Cleared before the queue is applied, so the queued selection goes straight
				// through SetSelectedUnit instead of being queued again.
				selectingUnit = false;

				if(queuedSelectUnit)
				{
					ApplyQueuedSelectUnit();
				}
			}
		}
		else
		{
			QueueSelectUnit(true, newUnit);
		}
	}

	/// <summary>
	/// Null is accepted and means deselect; non-interactive units are ignored. While the selected
	/// HQ is deploying, the selection is locked. During scene input processing, the request is
	/// queued.
	/// </summary>
	public void SelectUnit(IUnit unit)
	{
		if(unit == null || unit.isInteractive)
		{
			if(selectedStructure != null && selectedStructure == gameLogic.player.structures.hq && gameLogic.player.structures.hq.isDeploying )
			{
				return;
			}
			
			if(!processingInput)
			{
				SetSelectedUnit(unit);
			}
			else
			{
				QueueSelectUnit(true, unit);
			}
		}
	}

	/// <summary>
	/// Uses the same HQ-deploying lock and input-processing queue as SelectUnit; it does nothing
	/// when nothing is selected.
	/// </summary>
	public void DeselectUnit()
	{
		if(selectedUnit != null)
		{
			if(selectedStructure != null && selectedStructure == gameLogic.player.structures.hq && gameLogic.player.structures.hq.isDeploying )
			{
				return;
			}

			if(!processingInput)
			{
				SetSelectedUnit(null);
			}
			else
			{
				QueueSelectUnit(true, null);
			}
		}
	}

	/// <summary>
	/// Passing false clears the pending unit. A queued multi-selection holds a Reference for as
	/// long as it is pending, and replacing or clearing it releases that hold.
	/// </summary>
	private void QueueSelectUnit(bool queue, IUnit unit)
	{
		if(!queue)
		{
			unit = null;
		}

		queuedSelectUnit = queue;

		if(unit != queuedSelectUnitUnit)
		{
			if(queuedSelectUnitUnit is MultipleStructuresUnit)
			{
				(queuedSelectUnitUnit as MultipleStructuresUnit).Dereference();
			}

			queuedSelectUnitUnit = unit;

			if(queuedSelectUnitUnit is MultipleStructuresUnit)
			{
				(queuedSelectUnitUnit as MultipleStructuresUnit).Reference();
			}
		}
	}

	/// <summary>
	/// An extra Reference is taken before the queue is cleared, which would release the queue's own
	/// hold, so the multi-selection survives until SelectUnit has run; afterwards the extra hold is
	/// dropped. Going through SelectUnit/DeselectUnit means interactivity and the HQ lock are
	/// checked again.
	/// </summary>
	private void ApplyQueuedSelectUnit()
	{
		if (queuedSelectUnit)
		{
			IUnit unit = queuedSelectUnitUnit;

			if (unit is MultipleStructuresUnit)
			{
				(unit as MultipleStructuresUnit).Reference();
			}

			QueueSelectUnit(false, null);

			if (unit != null)
			{
				SelectUnit(unit);
			}
			else
			{
				DeselectUnit();
			}

			if (unit is MultipleStructuresUnit)
			{
				(unit as MultipleStructuresUnit).Dereference();
			}
		}
	}

	/// <summary>
	/// If another single structure is selected, a new multi-selection of both is created; if a
	/// multi-selection exists, the structure is added to it; otherwise the structure is selected
	/// alone. The Reference/Dereference pair keeps the new multi-selection alive during SelectUnit,
	/// and if the selection is rejected, the final Dereference releases it.
	/// </summary>
	public void AddToSelectedStructures(StructureController structure)
	{
		if(structure != null && structure.isInteractive)
		{
			if (selectedStructure != null && selectedStructure != structure)
			{
				MultipleStructuresUnit newSelection = new MultipleStructuresUnit();
				newSelection.Reference();

				newSelection.AddStructures(new StructureController[] { selectedStructure, structure });
				SelectUnit(newSelection);

				newSelection.Dereference();
			}
			else if (selectedMultipleStructures != null)
			{
				selectedMultipleStructures.AddStructure(structure);
			}
			else
			{
				SelectUnit(structure);
			}
		}
	}

	/// <summary>
	/// After a removal leaves one structure or none, the selection collapses to the focused
	/// structure, or to a deselect if that is null. The property is checked again because
	/// RemoveStructure raises events that may change the selection.
	/// </summary>
	public void RemoveFromSelectedStructures(StructureController structure)
	{
		if(structure != null)
		{
			if(selectedMultipleStructures != null)
			{
				selectedMultipleStructures.RemoveStructure(structure);

				if (selectedMultipleStructures != null && selectedMultipleStructures.structures.Count <= 1)
				{
					SelectUnit(selectedMultipleStructures.selectedStructure);
				}
			}
			else if(selectedStructure == structure)
			{
				DeselectUnit();
			}
		}
	}

	/// <summary>
	/// Adds the structure if it is not part of the current selection and removes it if it is.
	/// </summary>
	public void ToggleFromSelectedStructures(StructureController structure)
	{
		if(selectedMultipleStructures != null)
		{
			if(!selectedMultipleStructures.structures.Contains(structure))
			{
				AddToSelectedStructures(structure);
			}
			else
			{
				RemoveFromSelectedStructures(structure);
			}
		}
		else
		if(structure != selectedStructure)
		{
			AddToSelectedStructures(structure);
		}
		else
		{
			RemoveFromSelectedStructures(structure);
		}
	}

	/// <summary>
	/// The indicator is shown for whatever is selected after the call; if SelectUnit was queued,
	/// that is still the previous unit.
	/// </summary>
	public void SelectPreviousUnitOfSameType()
	{
		if(selectedUnit is StructureController)
		{
			SelectUnit(gameLogic.player.structures.GetPreviousStructure((selectedUnit as StructureController)));
            ShortcutsHandler.ShowUnitIndicator(selectedUnit);
		}
	}

	public void SelectNextUnitOfSameType()
	{
		if(selectedUnit is StructureController)
		{
			SelectUnit(gameLogic.player.structures.GetNextStructure((selectedUnit as StructureController)));
            ShortcutsHandler.ShowUnitIndicator(selectedUnit);
        }
	}
#endregion

	public void ShowUI()
	{
		if(uiRoot != null) 
			uiRoot.SetActive(true);
	}

	public void HideUI()
	{
		// Hiding the UI also closes the spawner.
		if(uiRoot != null) 
			uiRoot.SetActive(false);

		HideSpawner();
	}

	public void ShowResourceTooltip(Transform target, string resourceName, int resourceCount)
	{
		// With keyboard input, the tooltip is shown without a target; with a controller, it is
		// anchored to the target. "N0" adds group separators, for example 12345 becomes "12,345"
		// in an en-US culture.
		if (MainLogic.KeyboardInput)
		{
			tooltipManager.ShowTooltip(resourceName + ": " + resourceCount.ToString("N0"));
		}
		else
		{
			tooltipManager.ShowTooltip(resourceName + ": " + resourceCount.ToString("N0"), target);
		}
	}

	public void HideResourceTooltip()
	{
		tooltipManager.HideTooltip();
	}

	public void ShowWarningBox(WarningType type, string body)
	{
		// Research warnings appear at the research window, meteor warnings at the notifications
		// offset, and all others at the unit control panel's centre.
		switch (type)
		{
			case WarningType.Research:
				uiWarningBox.Show(type, uiResearchWindow.transform.position, body);
				break;
			case WarningType.Meteor:
				uiWarningBox.Show(type, uiNotifications.PnlMeteorOffsetPos, body);
				break;
			default:
				uiWarningBox.Show(type, uiUnitControlManager.CenterPos, body);
				break;
		}
	}

	public void ShowMessageBox(WarningType type, string body, string confirm, string cancel, ConfirmDelegate confirmDelegate)
	{
		// Each box raises the shortcut block by one, and the close callback added to the delegate
		// lowers it again, so a box that never calls back leaves shortcuts disabled.
		_temporaryDisableShortcuts++;
		confirmDelegate += OnMessageBoxClosed;
		uiMessageBox.Show(type, body, confirm, cancel, confirmDelegate);
	}

	public void ShowInfoBox(string body, string ok)
	{
		_temporaryDisableShortcuts++;
		uiMessageBox.Show(body, ok, OnMessageBoxClosed);
	}

	public void ShowInputBox(string body, string confirm, string cancel, RenameDelegate renameDelegate)
	{
		_temporaryDisableShortcuts++;
		renameDelegate += OnInputBoxClosed;
		uiMessageBox.Show(body, confirm, cancel, renameDelegate);
	}

	public void ShowPrintWarning(BuildingPrintControllerBase.ECanAddToPrintQueueReason reason)
	{
		// The flags are checked in a fixed priority and only the first match is shown; for
		// example, QueueFull|MissingResources shows the queue-full message. With no matching flag,
		// nothing is shown.
		if ((reason & BuildingPrintControllerBase.ECanAddToPrintQueueReason.MissingAmplification) == BuildingPrintControllerBase.ECanAddToPrintQueueReason.MissingAmplification)
		{
			ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/MissingPrintamp"));
		}
		else if ((reason & BuildingPrintControllerBase.ECanAddToPrintQueueReason.PrinterNotOnGround) == BuildingPrintControllerBase.ECanAddToPrintQueueReason.PrinterNotOnGround)
		{
			ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/PrinterInoperative"));
		}
		else if ((reason & BuildingPrintControllerBase.ECanAddToPrintQueueReason.QueueFull) == BuildingPrintControllerBase.ECanAddToPrintQueueReason.QueueFull)
		{
			ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/PrintingQueueFull"));
		}
		else if ((reason & BuildingPrintControllerBase.ECanAddToPrintQueueReason.StructureTypeLimitReached) == BuildingPrintControllerBase.ECanAddToPrintQueueReason.StructureTypeLimitReached)
		{
			ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/UniqueBuilding"));
		}
		else if ((reason & BuildingPrintControllerBase.ECanAddToPrintQueueReason.StructuresCapacityLimitReached) == BuildingPrintControllerBase.ECanAddToPrintQueueReason.StructuresCapacityLimitReached)
		{
			ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/AtMaxCapacity"));
		}
		else if ((reason & BuildingPrintControllerBase.ECanAddToPrintQueueReason.MissingResources) == BuildingPrintControllerBase.ECanAddToPrintQueueReason.MissingResources)
		{
			ShowWarningBox(WarningType.UnitControl, ScriptLocalization.Get("Dialog/MissingResources"));
		}
	}

	public void SetRaycastable(bool raycast)
	{
		if (_GraphicRaycaster != null)
		{
			_GraphicRaycaster.enabled = raycast;
		}
	}


    /// <summary>
    /// Toggles of open input-controlled windows, in the order they were opened.
    /// </summary>
    List<Toggle> _tglOpenedWindowWithInputControlList = new List<Toggle>();

    void InputControl()
    {
        // Cancel or controller B turns off the most recently opened window's toggle; that toggle's
        // listener then closes the window and pops its entries.
        if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB"))
        {
            _tglOpenedWindowWithInputControlList[_tglOpenedWindowWithInputControlList.Count - 1].isOn = false;
        }
    }

    #region Terminal

    private void AwakeSpawner() 
	{ 
		spawner = GetComponentInChildren<UISpawner>();
		if (spawner != null)
		{
			spawner.gameObject.SetActive(false);
		}
	}

	private void InitSpawner(GameLogic gameLogic, UIManager ui) 
	{ 
		if (spawner != null)
		{
			spawner.Init(gameLogic, ui);
		}
	}

	public void ShowSpawner()
	{ 
		if (spawner != null)
		{
			if (!spawner.gameObject.activeSelf)
			{
				// Showing registers a main-menu inhibit and hiding deregisters it; the activeSelf
				// checks keep each registration paired with one deregistration.
				spawner.gameObject.SetActive(true);

				if (gameLogic != null)
				{
					gameLogic.RegisterInhibitSwitchToMainMenu();
				}
			}
		}
	}

	public void HideSpawner()
	{ 
		if (spawner != null)
		{
			if (spawner.gameObject.activeSelf)
			{
				spawner.gameObject.SetActive(false);

				if (gameLogic != null)
				{
					gameLogic.DeregisterInhibitSwitchToMainMenu();
				}
			}
		}
	}

	private bool IsSpawnerShown()
	{
		return (spawner != null && spawner.gameObject.activeSelf);
	}

	private void AwakeTerminal()
	{
		terminal = GetComponentInChildren<Terminal>();
		if (terminal != null)
		{
			terminal.gameObject.SetActive(false);
		}

		if (terminalSceneOverlay != null)
		{
			terminalSceneOverlay.gameObject.SetActive(false);
		}
	}

	private void InitTerminal(TerminalHost terminalHost)
	{
		if (terminal != null)
		{
			terminal.Init(terminalHost);
		}
	}

	private bool IsTerminalShown()
	{
		return (terminal != null && terminal.gameObject.activeSelf);
	}

	private void ShowTerminal()
	{
		if (terminal != null)
		{
			if (!terminal.gameObject.activeSelf)
			{
				// The overlay is activated first, then the terminal is activated and focused; the
				// same main-menu inhibit pairing as for the spawner applies.
				if (terminalSceneOverlay != null)
				{
					terminalSceneOverlay.gameObject.SetActive(true);
				}

				terminal.gameObject.SetActive(true);
				terminal.Focus();

				if (gameLogic != null)
				{
					gameLogic.RegisterInhibitSwitchToMainMenu();
				}
			}
		}
	}

	private void HideTerminal()
	{
		if (terminal != null)
		{
			if (terminal.gameObject.activeSelf)
			{
				terminal.gameObject.SetActive(false);

				if (terminalSceneOverlay != null)
				{
					terminalSceneOverlay.gameObject.SetActive(false);
				}

				if (gameLogic != null)
				{
					gameLogic.DeregisterInhibitSwitchToMainMenu();
				}
			}
		}
	}
	#endregion

	
    /// <summary>
    /// Forwards the handler change. With auto-show on, the influences panel opens in Relocating
    /// mode and closes in any other mode.
    /// </summary>
    private void OnActiveSceneInputHandlerChanged(UISceneInput uiSceneInput, UISceneInputHandler sceneInputHandler)
	{
        if (sceneInputHandlerChanged != null)
        {
            sceneInputHandlerChanged(this, sceneInputHandler);
        }

		if(uiInfluencesManager.AutoShow)
		{
			ShowInfluencesPanel(uiSceneInput.mode == UISceneInput.Mode.Relocating);
		}
	}

    /// <summary>
    /// Completing the portal, reaching all resource targets or capturing all creatures forces the
    /// matching panel's toggle on.
    /// </summary>
    void OnPortalConstructionFinished()
    {
        uiActionBarFrameManager.tglPortalStages.isOn = true;
    }

    void OnResourcesCollected(PlayerResources plRes)
    {
        if (plRes.AreAllCollectableResourcesTargetsReached())
        {
            uiActionBarFrameManager.tglPortalResources.isOn = true;
        }
    }

    void OnMonstrosCaptured()
    {
        uiActionBarFrameManager.tglCreatureCapture.isOn = true;
    }

	void CreatureCapture_OnStart()
	{
		// The capture toggle is visible only while capture is active.
		if (gameLogic.player.CreatureCapture.IsCaptureActive)
		{
			uiActionBarFrameManager.tglCreatureCapture.gameObject.SetActive(true);
		}
		else
		{
			uiActionBarFrameManager.tglCreatureCapture.gameObject.SetActive(false);
		}
	}

	private string GetVersion()
	{
		// Builds the field name read by reflection in Init through a chain of string replacements,
		// followed by a fixed suffix.
		var version = "_Version";
		version = version.Replace("si", "tPan");
		version = version.Replace("on", "elDup");
		version = version.Replace("_Ver", "isRoo");

		return string.Format("{0}licated", version);
	}

#region Signal Handlers
	private void GameOver()
	{
		DeselectUnit();

		// Iterates backwards because turning each toggle off removes its entry from this same
		// list.
		for (int i = _tglOpenedWindowWithInputControlList.Count - 1; i >= 0; i -- )
		{
			_tglOpenedWindowWithInputControlList[i].isOn = false;
		}

		IHeadWindow.gameObject.SetActive(false);

		if(OnGameOver != null)
		{
			OnGameOver();
		}

		uiGameOver.Show();

		// This increment has no matching decrement in this class, so shortcuts stay off after game
		// over.
		_temporaryDisableShortcuts++;
	}

	private void OnMessageBoxClosed(bool b)
	{
		// Lowers the block whether the box was confirmed or cancelled.
		_temporaryDisableShortcuts--;
	}

	private void OnInputBoxClosed(bool b, string s)
	{
		_temporaryDisableShortcuts--;
	}

	/// <summary>
	/// Makes all disabling game states together count as at most one toward the block; for example,
	/// PreInit followed by Intro adds 1, not 2.
	/// </summary>
	private bool _gameStateDisabledShortcuts;

	private void OnGameStateChangedEnableShortcuts()
	{
		if (_gameStateDisabledShortcuts)
		{
			_gameStateDisabledShortcuts = false;
			_temporaryDisableShortcuts--;
		}
	}

	private void OnGameStateChangedDisableShortcuts()
	{
		if (!_gameStateDisabledShortcuts)
		{
			_gameStateDisabledShortcuts = true;
			_temporaryDisableShortcuts++;
		}
	}

	private void OnGameStateChanged_Handler(GameLogic gameLogic, GameLogic.GameState gameState)
	{
		// PreInit, Intro, Outro and GameOver disable shortcuts; Game, FinalBattle and Deploying
		// enable them.
		switch (gameState)
		{
			case GameLogic.GameState.PreInit:
				OnGameStateChangedDisableShortcuts();
				break;
			case GameLogic.GameState.Intro:
				OnGameStateChangedDisableShortcuts();
				break;
			case GameLogic.GameState.Game:
				OnGameStateChangedEnableShortcuts();
				break;
			case GameLogic.GameState.FinalBattle:
				OnGameStateChangedEnableShortcuts();
				break;
			case GameLogic.GameState.Outro:
				OnGameStateChangedDisableShortcuts();
				break;
			case GameLogic.GameState.Deploying:
				OnGameStateChangedEnableShortcuts();
				break;
			case GameLogic.GameState.GameOver:
				OnGameStateChangedDisableShortcuts();
				GameOver();
				break;
		}
	}

	public void RemoveDuplicateResources()
	{
	}

	public void OnHQLandStart()
	{
		if (OnHQLandClicked != null)
		{
			OnHQLandClicked();
		}
	}

	public void OnHQLandFinish(HQController hq)
	{
		// A one-shot handler. It deselects the HQ, which could not be deselected while it was
		// deploying, posts a landing message at the HQ and raises OnHQLanded.
		hq.OnDeployed -= OnHQLandFinish;

		if (selectedStructure != null && selectedStructure == gameLogic.player.structures.hq)
		{
			DeselectUnit();
		}

		MessageManager.instance.AddMessage(ScriptLocalization.Get("Alerts/HQLandHeader"),
										   ScriptLocalization.Get("Alerts/HQLandBody"),
										   gameLogic.player.structures.hq.transform.position,
										   gameLogic.player.structures.hq.settings.icon);

		if (OnHQLanded != null)
		{
			OnHQLanded();
		}
	}

    private void SelectedUnitOnDestroyed(IUnit unit)
    {
        DeselectUnit();
    }

    private void SelectedUnitOnIsInteractiveChanged(IUnit unit)
    {
        // A selected unit that becomes non-interactive is dropped from the selection.
        if(!unit.isInteractive)
        {
            DeselectUnit();
        }
    }

    private void MultipleStructures_OnSelectedStructuresChanged(MultipleStructuresUnit multipleStructures, StructureController structure, int index)
    {
        // Moves the Select()/Deselect() pair to the newly focused structure inside the
        // multi-selection.
        if (structure != _multipleSelectionSelectedStructure)
        {
            if (_multipleSelectionSelectedStructure != null)
            {
                _multipleSelectionSelectedStructure.Deselect();
            }

            _multipleSelectionSelectedStructure = structure;

            if (_multipleSelectionSelectedStructure != null)
            {
                _multipleSelectionSelectedStructure.Select();
            }
        }
    }

    private void MultipleStructures_OnSelectedStructuresStructureAdded(MultipleStructuresUnit multipleStructures, IList<StructureController> structures, StructureController structure, int index)
    {
        // Structures added to or removed from the selected multi-selection get their multi-select
        // state updated.
        structure.MultipleSelect();
    }

    private void MultipleStructures_OnSelectedStructuresStructureRemoved(MultipleStructuresUnit multipleStructures, IList<StructureController> structures, StructureController structure, int index)
    {
        structure.MultipleDeselect();
    }
#endregion

	public void MoveMinimapElementsToOffsetPosition(Vector3 position)
	{
		// Each layout pairs the minimap position with fixed anchored positions for the camera-lock
		// and zoom toggles.
		uiMiniMapManager.MoveToPosition(position);
		(uiActionBarFrameManager.tglMiniMapCameraLock.transform as RectTransform).anchoredPosition = new Vector2(-894f, 618f);
		(uiActionBarFrameManager.tglMiniMapZoom.transform as RectTransform).anchoredPosition = new Vector2(-859f, 618f);

	}

	public void MoveMinimapElementsToGamePosition(Vector2 position)
	{
		uiMiniMapManager.MoveToAnchoredPosition(position);
		(uiActionBarFrameManager.tglMiniMapCameraLock.transform as RectTransform).anchoredPosition = new Vector2(-908f, 265.5f);
		(uiActionBarFrameManager.tglMiniMapZoom.transform as RectTransform).anchoredPosition = new Vector2(-861f, 265.5f);
	}

    private void ShowInfluencesPanel(bool show)
    {
        // Setting isOn fires tglInfluences_OnValueChanged, which copies the new state into
        // influenceOpenedByUser; the flag is reset afterwards so that an automatic open is not
        // taken for a user action.
        if(!influenceOpenedByUser)
        {
            uiWaveStatus.tglInfluences.isOn = show;
            influenceOpenedByUser = false;
        }
    }

	private void tglInfluences_OnValueChanged(bool isOn)
	{
		// Records the state so that automatic mode changes do not close a panel the user opened.
		influenceOpenedByUser = isOn;
        uiInfluencesManager.Show(isOn);
        if (isOn)
        {
            gameLogic.IHeadManager.InfluencePanelOpened();
        }
	}

	private void uiHQDeployMinimapZoom_OnValueChanged(bool isOn)
	{
		// Applies the zoom directly and also pushes the value through the toggle, whose listener
		// calls ZoomIn again.
		uiMiniMapManager.ZoomIn(isOn);
		ChangeToggleValue(uiActionBarFrameManager.tglMiniMapZoom, isOn);
    }

    private void uiHQLockCamera_OnValueChanged(bool isOn)
	{
		gameLogic.mainCamera.rotationLock = isOn;
        ChangeToggleValue(uiActionBarFrameManager.tglMiniMapCameraLock, isOn);
    }

	/// <summary>
	/// Set just before a programmatic legend change so that the listener consumes one change
	/// without forwarding it to the head window.
	/// </summary>
	public bool minimapLegendToggledProgramatically { get; set; }

	private void btnMainMenu_OnClick()
	{
		// Stores the current database panel before leaving for the main menu.
		IHeadWindow.SaveCurrentDatabasePanel(true);
		gameLogic.SwitchToMainMenu();
	}
	
	/// <summary>
	/// used for simple windows switch by just changing active state, e.g.	portal resources toggle
	/// </summary>
    private void ShowUIWindow(GameObject window, bool show)
    {
        // Only changes the active state when it differs, so listeners re-invoked with an unchanged
        // value do nothing.
        if (window.activeSelf != show)
        {
            window.SetActive(show);
        }
    }

	private void ShowStellarBridgeStages(bool isOn)
	{
		ShowUIWindow(uiResourcesManager.pnlStellarBridgeStages, isOn);
		
		if (isOn)
			gameLogic.IHeadManager.OnStellarBridgePanelOpened();
	}

	private void ShowUIWindowWithInputControl(GameObject window, bool show, Toggle windowsToggle)
    {
        // The active-state check keeps registration to one entry per real open. For example,
        // ChangeToggleValue(tgl, false) on an already closed window neither removes entries nor
        // pushes a handler.
        if (window.activeSelf != show)
        {
            if (show)
            {
                _tglOpenedWindowWithInputControlList.Add(windowsToggle);
                SubmitCancelControlAdd(InputControl);
            }
            else
            {
                if (_isInitialized)
                {
                    _tglOpenedWindowWithInputControlList.Remove(windowsToggle);
                    SubmitCancelControlRemove(InputControl);
                }
            }
            window.SetActive(show);
        }
    }

    private void ShowResearchTree(bool isOn)
    {
        // The window is opened first, then listeners are told, and the head window is notified
        // only on open.
        ShowUIWindowWithInputControl(uiResearchWindow.gameObject, isOn, uiActionBarFrameManager.tglResearch);
		if (researchWindowActiveChanged != null)
		{
			researchWindowActiveChanged(isOn);
		}

        if (isOn)
            gameLogic.IHeadManager.ResearchCenterOpened();
    }

    /// <summary>
    /// Registers on every true call and, once initialized, deregisters on every false call, without
    /// checking a window's active state.
    /// </summary>
    public void HandleInputControlRegistry(bool register, Toggle tglRegistrate)
    {
        if (register)
        {
            _tglOpenedWindowWithInputControlList.Add(tglRegistrate);
            SubmitCancelControlAdd(InputControl);
        }
        else 
        {
            if (_isInitialized)
            {
                _tglOpenedWindowWithInputControlList.Remove(tglRegistrate);
                SubmitCancelControlRemove(InputControl);
            }
        }
    }

    /// <summary>
    /// Unity only raises onValueChanged when isOn changes, so an equal value invokes the listeners
    /// by hand. For example, an off toggle set to false still runs its handlers once, while setting
    /// it to true fires through isOn.
    /// </summary>
    public void ChangeToggleValue(Toggle tgl, bool isOn)
    {
		if (tgl.isOn == isOn)
		{
			tgl.onValueChanged.Invoke(isOn);
		}
		else
		{
			tgl.isOn = isOn;
		}

	}

    //internal switchers

    public void ToggleUIMessageLogWindowOff()
    {
        ChangeToggleValue(uiMessageAlert.tglMessageLogWindow, false);
    }

    public void ToggleUIMessageLogWindow()
    {
        ChangeToggleValue(uiMessageAlert.tglMessageLogWindow, !uiMessageAlert.tglMessageLogWindow.isOn);
    }

    public void ToggleUIResearchWindow()
    {
        // Uses the window's active state rather than the toggle to decide the new value.
        ToggleUIResearchWindow(!uiResearchWindow.gameObject.activeSelf);
    }

    public void ToggleUIResearchWindowOff()
    {
        ChangeToggleValue(uiActionBarFrameManager.tglResearch, false);
    }

    public void ToggleUIResearchWindow(bool active)
    {
        ChangeToggleValue(uiActionBarFrameManager.tglResearch, active);
    }

    public void ToggleUIProgressWindowOff()
    {
        ChangeToggleValue(uiActionBarFrameManager.tglStatistics, false);
    }

    public void ToggleUIProgressWindow()
    {
        ChangeToggleValue(uiActionBarFrameManager.tglStatistics, !uiActionBarFrameManager.tglStatistics.isOn);
    }

	public void ShowUIProgressWindowWithCreatureCapture()
	{
		// Statistics open with the capture panel shown: close. Statistics open on another panel:
		// switch to capture. Statistics closed: select the capture panel first, then open.
		if(uiActionBarFrameManager.tglStatistics.isOn)
		{
			if(uiProgressWindow.IsCreatureCaptureShown)
			{
				ChangeToggleValue(uiActionBarFrameManager.tglStatistics, false);
			}
			else
			{
				uiProgressWindow.ShowCreatureCapturePanel();
			}
		}
		else
		{
			uiProgressWindow.ShowCreatureCapturePanel();
			ChangeToggleValue(uiActionBarFrameManager.tglStatistics, true);
		}
	}

    public void SetToggleUIDatabaseWindow(bool isOn)
    {
        // Assigns isOn directly, so the help listener runs only if the value changes.
        uiActionBarFrameManager.tglHelp.isOn = isOn;
    }

    public void ToggleUIDatabaseWindow()
    {
        ChangeToggleValue(uiActionBarFrameManager.tglHelp, !uiActionBarFrameManager.tglHelp.isOn);
    }

    public void ToggleUIDatabaseWindow(bool active)
    {
        ChangeToggleValue(uiActionBarFrameManager.tglHelp, active);
    }

	private void ToggleMinimapLegendOnValueChanged(bool isOn)
	{
		if (minimapLegendToggledProgramatically)
		{
			minimapLegendToggledProgramatically = false;
		}
		else
		{
			IHeadWindow.OpenMinimapLegend(isOn);
		}
	}

	public void ToggleMinimapLegend(bool isOn)
	{
		// The flag is set only when the value will actually change, because otherwise no listener
		// would run to clear it.
		if (uiActionBarFrameManager.tglMiniMapLegend.isOn != isOn)
		{
			minimapLegendToggledProgramatically = true;
			uiActionBarFrameManager.tglMiniMapLegend.isOn = isOn;
		}
	}

	public void ToggleMinimapLegend()
    {
        ChangeToggleValue(uiActionBarFrameManager.tglMiniMapLegend, !uiActionBarFrameManager.tglMiniMapLegend.isOn);
    }

    public void ToggleUIInfluencePanel()
    {
        ChangeToggleValue(uiWaveStatus.tglInfluences, !uiWaveStatus.tglInfluences.isOn);
    }

    public void ToggleUIPortalResourcesOn()
    {
        ChangeToggleValue(uiActionBarFrameManager.tglPortalResources, true);
    }

    public void ToggleUIPortalStagesOn()
    {
        ChangeToggleValue(uiActionBarFrameManager.tglPortalStages, true);
    }

    public void ToggleUIMiniMapCameraLock()
    {
		ChangeToggleValue(uiActionBarFrameManager.tglMiniMapCameraLock, !uiActionBarFrameManager.tglMiniMapCameraLock.isOn);
    }

    public void ToggleUIMiniMapZoom()
    {
        ChangeToggleValue(uiActionBarFrameManager.tglMiniMapZoom, !uiActionBarFrameManager.tglMiniMapZoom.isOn);
    }

    [HideInInspector]
    public bool minimapZoom_Save;
    [HideInInspector]
    public float minimapZoomRatio_Save = 1.0f;
    public void SaveGame(ISaveLoadContext ctx)
    {
        // ShownInfluenceType is written only when an influence is shown, and LoadGame reads it
        // under the same condition.
        ctx.Custom("minimapZoom_Save", minimapZoom_Save);

        ctx.Custom("minimapZoomRatio_Save", minimapZoomRatio_Save);

        ctx.Custom("_ShortcutsHandler", _ShortcutsHandler);

        // save influence state
        ctx.Custom("AutoShow", uiInfluencesManager.AutoShow);

        ctx.Custom("IsAnyInfluenceShown", uiInfluencesManager.IsAnyInfluenceShown);

        if(uiInfluencesManager.IsAnyInfluenceShown)
        {
            ctx.Custom ("ShownInfluenceType", uiInfluencesManager.ShownInfluenceType);
        }
    }

	public void LoadGame(ISaveLoadContext ctx)
	{
		// The zoom flag is read for every save version. The ratio is read from version 7 and the
		// influence state from version 9, so older saves keep the ratio at 1.0 and start with
		// auto-show and influences off.
		minimapZoom_Save = (bool)ctx.Custom("minimapZoom_Save");
		_ShortcutsHandler = (ShortcutsHandler)ctx.Custom("_ShortcutsHandler", _ShortcutsHandler);

        if(ctx.Version >= 7)
        {
            minimapZoomRatio_Save = (float)ctx.Custom("minimapZoomRatio_Save");
        }

        if(ctx.Version >= 9)
        {
            uiInfluencesManager.SetAutoShow((bool)ctx.Custom("AutoShow"));

            uiInfluencesManager.IsAnyInfluenceShown = (bool)ctx.Custom("IsAnyInfluenceShown");

            if(uiInfluencesManager.IsAnyInfluenceShown)
            {
                uiInfluencesManager.ShownInfluenceType = (StructureInfluenceType)ctx.Custom("ShownInfluenceType");
            }
        }
        else
        {
            uiInfluencesManager.SetAutoShow(false);
            uiInfluencesManager.IsAnyInfluenceShown = false;
        }
	}

	public void OnLoadStarted(SaveGameHeader Header)
    {
        // For saves older than version 4, the drag-select parent is moved to the last sibling
        // (drawn on top) while loading and back to the first sibling afterwards.
        if(Header.saveVersion < 4)
        {
            uiDragSelect.transform.parent.SetAsLastSibling();
        }
    }

	public void OnLoadFinished(SaveGameHeader Header)
	{
		if (Header.saveVersion < 4)
		{
			uiDragSelect.transform.parent.SetAsFirstSibling();
		}

        ShortcutsHandler.OnLoadFinished();
	}
}
