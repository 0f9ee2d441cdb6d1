/*
 * A Unity window that shows the player's progress in a header and five tabbed panels: population,
 * capacity, towers, stellar bridge and enemies. Init must run once before the window is enabled.
 * It caches the player, collects the tower and enemy panels and the capacity rows, and wires the
 * toggles. Each panel's refresh method subscribes its own live-update handlers, removing each one
 * before adding it so repeats do not stack. OnDisable strips all of them again, and OnEnable
 * re-runs the handler of whichever panel is visible. Update drives gamepad use: the triggers cycle
 * tabs, and on the capacity tab the D-pad walks a selection through the rows with an accelerating
 * repeat.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIProgressWindow : MonoBehaviour
{
	[SerializeField]
	[Header("Header")]
	private TMPro.TextMeshProUGUI _txtTimeHeader;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtPopulationHeader;

	/// <summary>
	/// Enabled only while population has reached its target; RefreshTimePopulationPortal switches
	/// it on and off together with the text material.
	/// </summary>
	[SerializeField]
	private UIBlink _PopulationHeaderBlink;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtStellarBridgeHeader;

	[SerializeField]
	private UIBlink _StellarBridgeHeaderBlink;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtCaptureHeader;

	[SerializeField]
	private UIBlink _CaptureHeaderBlink;

	/// <summary>
	/// Shown while a creature capture event is running; RefreshHeaderOnEnable hides it, and
	/// OnStartCaptureEvent_Handler shows it.
	/// </summary>
	[SerializeField]
	private GameObject _pnlHeaderTrap;

	[Header("Buttons")]
	public Button btnClose;

	[SerializeField]
	private Toggle _TglPopulation;

	[SerializeField]
	private Toggle _TglCapacity;

	[SerializeField]
	private Toggle _TglTowers;

	[SerializeField]
	private Toggle _TglStellarBridge;

	[SerializeField]
	private Toggle _TglEnemies;

	[SerializeField]
	[Header("Population Panel")]
	private GameObject _pnlPopulation;

	[SerializeField]
	private Slider _sliPopulation;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtBuildingsCount;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtBuildingsTotalCount;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtOmnifoamCount;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtMulticreteCount;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtZappCount;

	[SerializeField]
	[Header("Capacity Panel")]
	private GameObject _pnlCapacity;

	[SerializeField]
	private ScrollRect scrBuildingCapacity;

	[SerializeField]
	private ScrollRect scrTowerCapacity;

	[SerializeField]
	private Transform grpBuildings;

	[SerializeField]
	private Transform grpTowers;

	[SerializeField]
	private GameObject pnlTowerPlaceholder;

	[SerializeField]
	private GameObject pnlTowerBackground;

	[SerializeField]
	private TMPro.TextMeshProUGUI txtBuildingTotalDrain;

	[SerializeField]
	private TMPro.TextMeshProUGUI txtTowerTotalDrain;

	[SerializeField]
	private TMPro.TextMeshProUGUI txtTotalDrain;

	[SerializeField]
	private Slider sliDrain;

	/// <summary>
	/// Index into selectedRowList of the row the gamepad has selected. It wraps at both ends in
	/// Controller_ChangeSelected and is clamped whenever the list is switched or refreshed.
	/// </summary>
	private int selected;

	/// <summary>
	/// Seconds left before the next auto-repeat step while up or down is held.
	/// Controller_ResetTimer sets it to 0, so the first step happens at once.
	/// </summary>
	private float _timer;

	/// <summary>
	/// Repeat speed level, from 0 to 6. Each repeat raises it by one, and the timer is reloaded
	/// with 0.5 divided by this level.
	/// </summary>
	private int _increment;

	/// <summary>
	/// The capacity column the gamepad is navigating, either the building list or the tower list.
	/// Left or right flips both this field and selectedRowList together.
	/// </summary>
	private ScrollRect selectedScrollRect;

	private List<UICapacityRow> selectedRowList;

	[SerializeField]
	[Header("StellarBridge Panel")]
	private GameObject _pnlStellarBridge;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtStage4State;

	[SerializeField]
	private Image _imgStage4Check;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtStage3State;

	[SerializeField]
	private Image _imgStage3Check;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtStage2State;

	[SerializeField]
	private Image _imgStage2Check;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtStage1State;

	[SerializeField]
	private Image _imgStage1Check;

	[SerializeField]
	[Header("Axine (StellarBridge)")]
	private TMPro.TextMeshProUGUI _txtAxineState;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtAxineCount;

	[SerializeField]
	private Slider _sliAxineCount;

	[SerializeField]
	private Image _imgAxineCheck;

	[SerializeField]
	[Header("VDTP (StellarBridge)")]
	private TMPro.TextMeshProUGUI _txtVDTPState;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtVDTPCount;

	[SerializeField]
	private Slider _sliVDTPCount;

	[SerializeField]
	private Image _imgVDTPCheck;

	[SerializeField]
	[Header("Raqal (StellarBridge)")]
	private TMPro.TextMeshProUGUI _txtRaqalState;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtRaqalCount;

	[SerializeField]
	private Slider _sliRaqalCount;

	[SerializeField]
	private Image _imgRaqalCheck;

	[SerializeField]
	[Header("Izagite (StellarBridge)")]
	private TMPro.TextMeshProUGUI _txtIzagiteState;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtIzagiteCount;

	[SerializeField]
	private Slider _sliIzagiteCount;

	[SerializeField]
	private Image _imgIzagiteCheck;

	[Header("Towers Panel")]
	[SerializeField]
	private GameObject _pnlTowers;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtTowersCount;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtTowersDestroyed;

	[SerializeField]
	private GameObject _TowerTemplate;

	/// <summary>
	/// Read only by Editor_GenerateTowerPanels, which builds one panel per entry. At runtime the
	/// panels are collected from the hierarchy instead.
	/// </summary>
	[SerializeField]
	private TowerSettings[] _TowerArray;

	/// <summary>
	/// Filled by InitTowersPanel from the siblings of the tower template, in hierarchy order.
	/// </summary>
	private UITowerPanel[] _TowerPanelArray;

	[SerializeField]
	[Header("Enemies Panel")]
	private GameObject _pnlEnemies;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtTotalEnemiesKilled;

	[SerializeField]
	private TMPro.TextMeshProUGUI _txtHivesDestroyed;

	[SerializeField]
	private GameObject _EnemyTemplate;

	[SerializeField]
	private EnemySettings[] _EnemyArray;

	private UIEnemyPanel[] _EnemyPanelArray;

	[SerializeField]
	[Header("Text Materials")]
	private Material _OrangeGlowThinMaterial;

	[SerializeField]
	private Material _BlueGlowMaterial;

	[SerializeField]
	private Material _VividGreenGlowMaterial;

	[SerializeField]
	private Material _BlueStandarMaterial;

	[SerializeField]
	private Material _BlueFadedMaterial;

	/// <summary>
	/// Pool of capacity rows for buildings, reused across refreshes. The first buildingDict.Count
	/// entries are the visible rows, and the rest are hidden.
	/// </summary>
	private List<UICapacityRow> buildingRowList = new List<UICapacityRow>();

	private List<UICapacityRow> towerRowList = new List<UICapacityRow>();

	/// <summary>
	/// Maps each distinct tower settings asset to the row that counts it. It is rebuilt from
	/// scratch on every RefreshCapacityPanel.
	/// </summary>
	private Dictionary<StructureSettings, UICapacityRow> towerDict = new Dictionary<StructureSettings, UICapacityRow>();

	private Dictionary<StructureSettings, UICapacityRow> buildingDict = new Dictionary<StructureSettings, UICapacityRow>();

	/// <summary>
	/// Starts at -1 in every field, so the compare-before-write checks in RefreshUsableResources
	/// see a difference on the first call with real amounts.
	/// </summary>
	private UsableResources _CurrentUsableResources = new UsableResources(-1f, -1f, -1f);

	/// <summary>
	/// Baseline for RefreshCollectableResources. It starts at -1 so the first real amounts rewrite
	/// the count texts, and after that it holds the last amounts shown.
	/// </summary>
	private CollectableResources _CurrentCollectableResources = new CollectableResources(-1f, -1f, -1f, -1f);

	private Player _Player;

	/// <summary>
	/// Last stellar gate state written to the header. Starting at Count makes the first header
	/// refresh write the text unless the queried state is Count itself.
	/// </summary>
	private PortalController.EStellarGateState stellarGateState = PortalController.EStellarGateState.Count;

	/// <summary>
	/// Looked up through the localization table on every access, so the text follows a language
	/// change.
	/// </summary>
	private string NotMining => I2.Loc.ScriptLocalization.Get("Stats/NotMining");

	private string Collected => I2.Loc.ScriptLocalization.Get("Stats/Collected").ToUpper();

	private string Mining => I2.Loc.ScriptLocalization.Get("Common/Mining");

	/// <summary>
	/// Sets up the window; OnEnable does nothing until this has set _Player. The three panel inits
	/// run before the toggles because the toggle handlers refresh panels that read the arrays and
	/// row lists built here. For each toggle, setting isOn fires the listener only when the value
	/// changes, so the handler is also called directly to make the panel match the toggle either
	/// way.
	/// </summary>
	public void Init()
	{
		_Player = GameLogic.instance.player;
		InitTowersPanel();
		InitEnemiesPanel();
		InitCapacityPanel();
		if (_TglPopulation != null)
		{
			_TglPopulation.onValueChanged.AddListener(tglPopulation_OnValueChanged);
			_TglPopulation.isOn = true;
			tglPopulation_OnValueChanged(isOn: true);
		}
		if (_TglCapacity != null)
		{
			_TglCapacity.onValueChanged.AddListener(tglCapacity_OnValueChanged);
			_TglCapacity.isOn = false;
			tglCapacity_OnValueChanged(isOn: false);
		}
		if (_TglStellarBridge != null)
		{
			_TglStellarBridge.onValueChanged.AddListener(tglStellarBridge_OnValueChanged);
			_TglStellarBridge.isOn = false;
			tglStellarBridge_OnValueChanged(isOn: false);
		}
		if (_TglTowers != null)
		{
			_TglTowers.onValueChanged.AddListener(tglTowers_OnValueChanged);
			_TglTowers.isOn = false;
			tglTowers_OnValueChanged(isOn: false);
		}
		if (_TglEnemies != null)
		{
			_TglEnemies.onValueChanged.AddListener(tglEnemies_OnValueChanged);
			_TglEnemies.isOn = false;
			tglEnemies_OnValueChanged(isOn: false);
		}
		// Gamepad navigation starts in the building column.
		selectedRowList = buildingRowList;
		selectedScrollRect = scrBuildingCapacity;
		// Subscribed once for the life of the object and removed in OnDestroy, unlike the
		// per-panel events, which follow enable and disable.
		MainLogic.OnInputModeChanged += OnInputModeChanged;
	}

	private void OnDestroy()
	{
		MainLogic.OnInputModeChanged -= OnInputModeChanged;
	}

	/// <summary>
	/// Skips everything until Init has run. It re-runs the handler of the panel left active,
	/// checking in this order: stellar bridge, towers, enemies, capacity, then population as the
	/// fallback. That restores the event handlers OnDisable removed and redraws the panel with
	/// current data.
	/// </summary>
	private void OnEnable()
	{
		if (!(_Player == null))
		{
			RefreshHeaderOnEnable();
			if (_pnlStellarBridge.activeSelf)
			{
				tglStellarBridge_OnValueChanged(isOn: true);
			}
			else if (_pnlTowers.activeSelf)
			{
				tglTowers_OnValueChanged(isOn: true);
			}
			else if (_pnlEnemies.activeSelf)
			{
				tglEnemies_OnValueChanged(isOn: true);
			}
			else if (_pnlCapacity.activeSelf)
			{
				tglCapacity_OnValueChanged(isOn: true);
			}
			else
			{
				tglPopulation_OnValueChanged(isOn: true);
			}
			// These subscriptions live here rather than in a panel refresh. The header, the
			// capture count and the capacity rows are therefore kept current whenever the window
			// is open, whichever tab is shown.
			GameLogic.instance.OnPlayTimeSecondsChanged += RefreshHeader;
			_Player.CreatureCapture.OnCreatureCaptured += RefreshCreatureCaptureHeader;
			_Player.structures.OnStructuresCapacityLimitChanged += RefreshCapacityPanel;
			_Player.structures.OnStructurePrinted += RefreshCapacityPanel;
			_Player.structures.OnStructureLost += RefreshCapacityPanel;
			GameLogic.instance.IHeadManager.ProgressWindowOpened();
			// Unity cannot start a coroutine on an inactive object, so the reselect is only queued
			// when the object is active in the hierarchy.
			if (base.gameObject.activeInHierarchy)
			{
				StartCoroutine(Controller_RefreshSelected());
			}
		}
	}

	/// <summary>
	/// Removes every handler that OnEnable or any panel refresh may have added. Removing a handler
	/// that was never added has no effect, so all of them are removed regardless of which panels
	/// were opened.
	/// </summary>
	private void OnDisable()
	{
		if (!(_Player == null))
		{
			GameLogic.instance.OnPlayTimeSecondsChanged -= RefreshHeader;
			_Player.resources.OnTotalUsableResourcesChanged -= RefreshUsableResources;
			_Player.resources.populationChanged -= RefreshPopulationSlider;
			_Player.structures.OnStructurePrinted -= OnBuildingCountChanged;
			_Player.structures.OnStructureLost -= OnBuildingCountChanged;
			_Player.structures.OnStructureLost -= RefreshBuildingsTotalCount;
			_Player.structures.OnStructurePrinted -= RefreshBuildingsTotalCount;
			_Player.resources.collectableResourcesChanged -= RefreshCollectableResources;
			GameLogic.instance.ResearchManager.OnStellarBridgeStageUnlocked -= OnStellarBridgeStageUnlocked_Handler;
			GameLogic.instance.ResearchManager.OnResearchStarted -= OnStellarBridgeStageResearchStarted_Handler;
			_Player.structures.OnStellarBridgeLost -= RefreshStages;
			_Player.structures.OnStellarBridgePrinted -= OnStellarBridgePrinted_Handler;
			// Portal is null when no stellar bridge structure exists, and then no stage handler
			// was attached to it.
			PortalController portal = _Player.structures.Portal;
			if (portal != null)
			{
				portal.OnStageStateChanged -= OnStageStateChanged_Handler;
			}
			_Player.Enemies.OnEnemyKilled -= OnEnemyKilled_Handler;
			_Player.Enemies.OnHiveDestroyed -= RefreshHivesDestroyed;
			_Player.CreatureCapture.OnCreatureCaptured -= OnCreatureCaptured_Handler;
			_Player.CreatureCapture.OnStartCaptureEvent -= RefreshEnemies;
			GameLogic.instance.enemyManager.OnEnemyTypeUnlocked -= OnEnemyTypeUnlocked_Handler;
			_Player.structures.OnStructuresCapacityLimitChanged -= RefreshCapacityPanel;
			_Player.structures.OnStructurePrinted -= RefreshCapacityPanel;
			_Player.structures.OnStructureLost -= RefreshCapacityPanel;
			_Player.structures.OnStructurePrinted -= OnTowerPrinted_Handler;
			_Player.structures.OnStructureLost -= OnTowerLost_Handler;
			GameLogic.instance.player.structures.OnStructureUnlocked -= OnTowerUnlock_Handler;
			GameLogic.instance.player.structures.OnTowerUpgradeUnlocked -= OnTowerUpgrade_Handler;
			GameLogic.instance.enemyManager.OnEnemyTypeUnlocked -= OnSpitflyUnlocked_Handler;
			_Player.CreatureCapture.OnStartCaptureEvent -= OnStartCaptureEvent_Handler;
			_Player.CreatureCapture.OnCreatureCaptured -= RefreshCreatureCaptureHeader;
			StopCoroutine(Controller_RefreshSelected());
		}
	}

	private void Update()
	{
		// Gamepad handling is skipped while a save is loading or writing, and while keyboard input
		// is active.
		if (GameLogic.isLoadingSaving || MainLogic.KeyboardInput)
		{
			return;
		}
		if (InputManager.GetControllerButtonDown("LeftTrigger"))
		{
			Controller_SwitchTab(next: false);
		}
		if (InputManager.GetControllerButtonDown("RightTrigger"))
		{
			Controller_SwitchTab(next: true);
		}
		// Capacity tab only. Left or right jumps to the other column and keeps the row index as
		// close as the new list allows. Up and down step through rows with a key repeat.
		if (_TglCapacity.isOn)
		{
			if (DPadController.rightBtnDown || ThumbstickController.rightThumbstickDown || DPadController.leftBtnDown || ThumbstickController.leftThumbstickDown)
			{
				if (selectedRowList == buildingRowList)
				{
					selectedRowList = towerRowList;
					selectedScrollRect = scrTowerCapacity;
				}
				else
				{
					selectedRowList = buildingRowList;
					selectedScrollRect = scrBuildingCapacity;
				}
				// Clamping keeps the index valid when the other column has fewer rows. The Select
				// below is guarded because the new list may be empty.
				selected = Mathf.Clamp(selected, 0, selectedRowList.Count - 1);
				Controller_RefreshScrollRectPosition();
				if (selectedRowList.Count > 0)
				{
					selectedRowList[selected].BtnStructure.Select();
				}
			}
			// A fresh press zeroes the timer and the speed level, so the held branch steps as soon
			// as the timer runs out. Example: press and hold. There is one step, then 0.5 s, then
			// 0.25 s, then about 0.17 s, until the level caps at 6 and steps come every 0.5/6,
			// about 0.083 s.
			if (DPadController.upBtnDown || ThumbstickController.upThumbstickDown || DPadController.downBtnDown || ThumbstickController.downThumbstickDown)
			{
				Controller_ResetTimer();
			}
			if (DPadController.upBtnHeld || ThumbstickController.upThumbstickHeld)
			{
				_timer -= Time.deltaTime;
				if (_timer <= 0f)
				{
					Controller_IncreaseIncrement();
					Controller_ChangeSelected(next: false);
				}
			}
			else if (DPadController.downBtnHeld || ThumbstickController.downThumbstickHeld)
			{
				_timer -= Time.deltaTime;
				if (_timer <= 0f)
				{
					Controller_IncreaseIncrement();
					Controller_ChangeSelected(next: true);
				}
			}
			// A clicks the selected row's structure button, the same as a pointer click.
			if (InputManager.GetControllerButtonDown("ButtonA") && selectedRowList.Count > 0)
			{
				selectedRowList[selected].BtnStructure.onClick.Invoke();
			}
		}
	}

	/// <summary>
	/// Re-highlights the selected row after the input mode changes, so a gamepad user sees a
	/// selection again.
	/// </summary>
	private void OnInputModeChanged(bool keyboardInput)
	{
		if (base.gameObject.activeSelf)
		{
			StartCoroutine(Controller_RefreshSelected());
		}
		else
		{
			Controller_RefreshSelected();
		}
	}

	/// <summary>
	/// Waits one frame so panel and row activation done this frame has taken effect, and only acts
	/// in gamepad mode with at least one row.
	/// </summary>
	private IEnumerator Controller_RefreshSelected()
	{
		yield return null;
		if (!MainLogic.KeyboardInput && selectedRowList.Count > 0)
		{
			selected = Mathf.Clamp(selected, 0, selectedRowList.Count - 1);
			// Turning interactable off clears the event system's selection if this button held it.
			// The following Select is then a real change of selection rather than a repeat of the
			// current one.
			selectedRowList[selected].BtnStructure.interactable = false;
			selectedRowList[selected].BtnStructure.interactable = true;
			selectedRowList[selected].BtnStructure.Select();
		}
	}

	/// <summary>
	/// Raises the speed level up to 6 and reloads the timer. Example: level 1 gives 0.5 s, level 2
	/// gives 0.25 s, level 5 gives 0.1 s.
	/// </summary>
	private void Controller_IncreaseIncrement()
	{
		if (_increment < 6)
		{
			_increment++;
		}
		_timer = 0.5f / (float)_increment;
	}

	private void Controller_ResetTimer()
	{
		_increment = 0;
		_timer = 0f;
	}

	/// <summary>
	/// Moves the selection one row and wraps at the ends. Example: with 4 rows, next from index 3
	/// gives 0 and previous from 0 gives 3. The view then scrolls to keep the row in sight. An
	/// empty list leaves everything unchanged.
	/// </summary>
	private void Controller_ChangeSelected(bool next)
	{
		if (selectedRowList.Count != 0)
		{
			if (next)
			{
				selected++;
				if (selected >= selectedRowList.Count)
				{
					selected = 0;
				}
			}
			else
			{
				selected--;
				if (selected < 0)
				{
					selected = selectedRowList.Count - 1;
				}
			}
			selectedRowList[selected].BtnStructure.Select();
			Controller_RefreshScrollRectPosition();
		}
	}

	private void Controller_RefreshScrollRectPosition()
	{
		// A scrollbar size of 1 or more means every row fits in the view, so the list is pinned to
		// the top (normalized position 1).
		if (selectedScrollRect.verticalScrollbar.size < 1f)
		{
			// This grows as more of the list is visible. A scrollbar size of 0.75 gives 1 / 0.25 =
			// 4, and a size of 0.2 gives 1.25.
			float elementViewCount = 1f / (1f - selectedScrollRect.verticalScrollbar.size);
			// Maps the selected row index to a scroll position. With scrollbar size 0.5, elementViewCount is 2:
			// row 0 of 5 gives -0.5 + 2 * 1 = 1.5, clamped to 1 (top); the last row gives -0.5,
			// clamped to 0 (bottom); the middle row gives 0.5. The result is always clamped to the
			// 0..1 range.
			selectedScrollRect.verticalNormalizedPosition = Mathf.Clamp(-0.5f * (elementViewCount - 1f) + elementViewCount * (1f - (float)selected / ((float)selectedRowList.Count - 1f)), 0f, 1f);
		}
		else
		{
			selectedScrollRect.verticalNormalizedPosition = 1f;
		}
	}

	/// <summary>
	/// Cycles tabs in the order population, capacity, towers, stellar bridge, enemies, wrapping in
	/// both directions. Setting isOn fires the toggle's listener, which shows and refreshes the new
	/// panel.
	/// </summary>
	private void Controller_SwitchTab(bool next)
	{
		if (_TglPopulation.isOn)
		{
			if (next)
			{
				_TglCapacity.isOn = true;
			}
			else
			{
				_TglEnemies.isOn = true;
			}
		}
		else if (_TglCapacity.isOn)
		{
			if (next)
			{
				_TglTowers.isOn = true;
			}
			else
			{
				_TglPopulation.isOn = true;
			}
		}
		else if (_TglTowers.isOn)
		{
			if (next)
			{
				_TglStellarBridge.isOn = true;
			}
			else
			{
				_TglCapacity.isOn = true;
			}
		}
		else if (_TglStellarBridge.isOn)
		{
			if (next)
			{
				_TglEnemies.isOn = true;
			}
			else
			{
				_TglTowers.isOn = true;
			}
		}
		else if (_TglEnemies.isOn)
		{
			if (next)
			{
				_TglPopulation.isOn = true;
			}
			else
			{
				_TglStellarBridge.isOn = true;
			}
		}
	}

	/// <summary>
	/// True while the enemies tab is on, since that tab holds the creature capture view.
	/// </summary>
	public bool IsCreatureCaptureShown => _TglEnemies.isOn;

	/// <summary>
	/// The other four toggles are turned off first, each firing its handler to hide its panel.
	/// Enemies is turned on last, so its panel is the one left visible and refreshed.
	/// </summary>
	public void ShowCreatureCapturePanel()
	{
		_TglPopulation.isOn = false;
		_TglCapacity.isOn = false;
		_TglStellarBridge.isOn = false;
		_TglTowers.isOn = false;
		_TglEnemies.isOn = true;
	}

	/// <summary>
	/// Shows or hides the panel. Turning it on also subscribes the panel's live-update handlers.
	/// Turning it off leaves them subscribed until OnDisable.
	/// </summary>
	private void tglPopulation_OnValueChanged(bool isOn)
	{
		_pnlPopulation.SetActive(isOn);
		if (isOn)
		{
			RefreshPopulationPanel();
		}
	}

	private void tglCapacity_OnValueChanged(bool isOn)
	{
		_pnlCapacity.SetActive(isOn);
		if (isOn)
		{
			RefreshCapacityPanel();
			// Entering the capacity tab also re-highlights the selected row for gamepad use, once
			// the object is active.
			if (base.gameObject.activeSelf)
			{
				StartCoroutine(Controller_RefreshSelected());
			}
		}
	}

	private void tglStellarBridge_OnValueChanged(bool isOn)
	{
		_pnlStellarBridge.SetActive(isOn);
		if (isOn)
		{
			RefreshStellarBridgePanel();
		}
	}

	private void tglTowers_OnValueChanged(bool isOn)
	{
		_pnlTowers.SetActive(isOn);
		if (isOn)
		{
			RefreshTowersPanel();
		}
	}

	private void tglEnemies_OnValueChanged(bool isOn)
	{
		_pnlEnemies.SetActive(isOn);
		if (isOn)
		{
			RefreshEnemiesPanel();
		}
	}

	/// <summary>
	/// If a capture is already running, the trap panel is shown now. Otherwise the window waits for
	/// the start event, and its handler removes itself after the first time it fires.
	/// </summary>
	private void RefreshHeaderOnEnable()
	{
		if (_Player.CreatureCapture.IsCaptureActive)
		{
			OnStartCaptureEvent_Handler();
		}
		else
		{
			_pnlHeaderTrap.SetActive(value: false);
			_Player.CreatureCapture.OnStartCaptureEvent += OnStartCaptureEvent_Handler;
		}
		RefreshHeader();
	}

	/// <summary>
	/// Shows the trap panel and fills in the capture count. The enemy argument is there only to
	/// satisfy the method's signature; RefreshCreatureCaptureHeader does not read it.
	/// </summary>
	private void OnStartCaptureEvent_Handler()
	{
		_pnlHeaderTrap.SetActive(value: true);
		RefreshCreatureCaptureHeader(EEnemy.Boney);
		_Player.CreatureCapture.OnStartCaptureEvent -= OnStartCaptureEvent_Handler;
	}

	private void RefreshHeader()
	{
		RefreshTimePopulationPortal(_txtTimeHeader, _txtPopulationHeader, _txtStellarBridgeHeader);
	}

	/// <summary>
	/// Writes play time, population and stellar gate state into the three given texts. Below
	/// target, population shows value/max. At or above target it shows target/target in green and
	/// starts the blink, so 120 of 100 reads 100/100.
	/// </summary>
	private void RefreshTimePopulationPortal(TMPro.TextMeshProUGUI TimeText, TMPro.TextMeshProUGUI PopulationText, TMPro.TextMeshProUGUI StellarGateText)
	{
		TimeText.text = FormatTextUtils.FormatTime_HHmmss(GameLogic.instance.playTime);
		if (_Player.resources.population < _Player.resources.populationTarget)
		{
			PopulationText.text = FormatTextUtils.FormatTextValueOutOfMax(_Player.resources.population, _Player.resources.populationTarget, "/", _OrangeGlowThinMaterial, _BlueGlowMaterial);
			PopulationText.SetFontMaterial(_BlueFadedMaterial);
			_PopulationHeaderBlink.enabled = false;
		}
		else
		{
			PopulationText.text = FormatTextUtils.FormatNumber(_Player.resources.populationTarget) + "/" + FormatTextUtils.FormatNumber(_Player.resources.populationTarget);
			PopulationText.SetFontMaterial(_VividGreenGlowMaterial);
			_PopulationHeaderBlink.enabled = true;
		}
		PortalController.EStellarGateState eStellarGateState = new PortalController.EStellarGateState();
		PortalController portal = _Player.structures.Portal;
		// With no portal structure, the state comes from the static query instead of an instance.
		eStellarGateState = ((!(portal == null)) ? portal.GetStellarGateState() : PortalController.GetStaticStellarGateState());
		// The gate text is rewritten only when the state differs from the one last shown, which
		// stellarGateState caches.
		if (stellarGateState != eStellarGateState)
		{
			stellarGateState = eStellarGateState;
			switch (stellarGateState)
			{
			case PortalController.EStellarGateState.Activated:
				StellarGateText.text = I2.Loc.ScriptLocalization.Get("Stats/Activated").ToUpper();
				StellarGateText.fontMaterial = _VividGreenGlowMaterial;
				_StellarBridgeHeaderBlink.enabled = true;
				break;
			case PortalController.EStellarGateState.Ready:
				StellarGateText.text = I2.Loc.ScriptLocalization.Get("Stats/Ready");
				StellarGateText.fontMaterial = _BlueGlowMaterial;
				_StellarBridgeHeaderBlink.enabled = false;
				break;
			case PortalController.EStellarGateState.CreatureCapture:
				StellarGateText.text = I2.Loc.ScriptLocalization.Get("Stats/CapturingCreatures");
				StellarGateText.fontMaterial = _OrangeGlowThinMaterial;
				_StellarBridgeHeaderBlink.enabled = false;
				break;
			case PortalController.EStellarGateState.PopulationGrowth:
				StellarGateText.text = I2.Loc.ScriptLocalization.Get("Stats/GrowingPopulation");
				StellarGateText.fontMaterial = _OrangeGlowThinMaterial;
				_StellarBridgeHeaderBlink.enabled = false;
				break;
			case PortalController.EStellarGateState.MiningResources:
				StellarGateText.text = I2.Loc.ScriptLocalization.Get("Stats/MiningResources");
				StellarGateText.fontMaterial = _OrangeGlowThinMaterial;
				_StellarBridgeHeaderBlink.enabled = false;
				break;
			case PortalController.EStellarGateState.Constructing:
				StellarGateText.text = I2.Loc.ScriptLocalization.Get("Stats/Constructing");
				StellarGateText.fontMaterial = _OrangeGlowThinMaterial;
				_StellarBridgeHeaderBlink.enabled = false;
				break;
			// The three research states set only text and material and leave the blink as it was.
			case PortalController.EStellarGateState.NotResearched:
				StellarGateText.text = I2.Loc.ScriptLocalization.Get("Stats/NotResearched");
				StellarGateText.fontMaterial = _BlueFadedMaterial;
				break;
			case PortalController.EStellarGateState.Researching:
				StellarGateText.text = I2.Loc.ScriptLocalization.Get("Stats/Researching");
				StellarGateText.fontMaterial = _BlueStandarMaterial;
				break;
			case PortalController.EStellarGateState.Researched:
				StellarGateText.text = I2.Loc.ScriptLocalization.Get("Stats/Researched");
				StellarGateText.fontMaterial = _BlueStandarMaterial;
				break;
			}
		}
	}

	/// <summary>
	/// The enemy argument is not read; the header always shows the total over all creature types.
	/// Example: 3 of 5 gives the value/max format, while 5 or more shows 5/5 in green with the
	/// blink on.
	/// </summary>
	private void RefreshCreatureCaptureHeader(EEnemy Enemy)
	{
		if (_Player.CreatureCapture.TotalCreatureCaptureCount < _Player.CreatureCapture.TotalCreatureCaptureGoal)
		{
			_txtCaptureHeader.text = FormatTextUtils.FormatTextValueOutOfMax(_Player.CreatureCapture.TotalCreatureCaptureCount, _Player.CreatureCapture.TotalCreatureCaptureGoal, "/", _OrangeGlowThinMaterial, _BlueGlowMaterial);
			_txtCaptureHeader.SetFontMaterial(_BlueFadedMaterial);
			_CaptureHeaderBlink.enabled = false;
		}
		else
		{
			_txtCaptureHeader.text = FormatTextUtils.FormatNumber(_Player.CreatureCapture.TotalCreatureCaptureGoal) + "/" + FormatTextUtils.FormatNumber(_Player.CreatureCapture.TotalCreatureCaptureGoal);
			_txtCaptureHeader.SetFontMaterial(_VividGreenGlowMaterial);
			_CaptureHeaderBlink.enabled = true;
		}
	}

	/// <summary>
	/// Each handler is removed before it is added, so toggling this tab repeatedly keeps a single
	/// subscription. With no portal yet, stage events are attached later by
	/// OnStellarBridgePrinted_Handler. It finishes by redrawing resources and stages from current
	/// data.
	/// </summary>
	private void RefreshStellarBridgePanel()
	{
		_Player.resources.collectableResourcesChanged -= RefreshCollectableResources;
		_Player.resources.collectableResourcesChanged += RefreshCollectableResources;
		GameLogic.instance.ResearchManager.OnStellarBridgeStageUnlocked -= OnStellarBridgeStageUnlocked_Handler;
		GameLogic.instance.ResearchManager.OnStellarBridgeStageUnlocked += OnStellarBridgeStageUnlocked_Handler;
		GameLogic.instance.ResearchManager.OnResearchStarted -= OnStellarBridgeStageResearchStarted_Handler;
		GameLogic.instance.ResearchManager.OnResearchStarted += OnStellarBridgeStageResearchStarted_Handler;
		_Player.structures.OnStellarBridgeLost -= RefreshStages;
		_Player.structures.OnStellarBridgeLost += RefreshStages;
		_Player.structures.OnStellarBridgePrinted -= OnStellarBridgePrinted_Handler;
		_Player.structures.OnStellarBridgePrinted += OnStellarBridgePrinted_Handler;
		PortalController portal = _Player.structures.Portal;
		if (portal != null)
		{
			portal.OnStageStateChanged -= OnStageStateChanged_Handler;
			portal.OnStageStateChanged += OnStageStateChanged_Handler;
		}
		// The first argument is not read by RefreshCollectableResources, so null is passed.
		RefreshCollectableResources(null, _Player.resources.collectableResources);
		RefreshStages();
	}

	/// <summary>
	/// Runs once the bridge has been printed, so Portal now exists. It attaches the stage handler
	/// with the same remove-then-add pattern and redraws all four stages.
	/// </summary>
	private void OnStellarBridgePrinted_Handler()
	{
		_Player.structures.Portal.OnStageStateChanged -= OnStageStateChanged_Handler;
		_Player.structures.Portal.OnStageStateChanged += OnStageStateChanged_Handler;
		RefreshStages();
	}

	/// <summary>
	/// Stage numbers 1 to 4 go to GetStageState. A live portal is used when one exists, otherwise
	/// the static query.
	/// </summary>
	private void RefreshStages()
	{
		PortalController portal = _Player.structures.Portal;
		if (portal != null)
		{
			RefreshStageStateText(_txtStage4State, portal.GetStageState(4), _imgStage4Check);
			RefreshStageStateText(_txtStage3State, portal.GetStageState(3), _imgStage3Check);
			RefreshStageStateText(_txtStage2State, portal.GetStageState(2), _imgStage2Check);
			RefreshStageStateText(_txtStage1State, portal.GetStageState(1), _imgStage1Check);
			return;
		}
		RefreshStageStateText(_txtStage4State, PortalController.GetStaticStageState(4), _imgStage4Check);
		RefreshStageStateText(_txtStage3State, PortalController.GetStaticStageState(3), _imgStage3Check);
		RefreshStageStateText(_txtStage2State, PortalController.GetStaticStageState(2), _imgStage2Check);
		RefreshStageStateText(_txtStage1State, PortalController.GetStaticStageState(1), _imgStage1Check);
	}

	/// <summary>
	/// Sets the text and material for one stage state. The check mark shows only for Activated.
	/// States outside these six cases leave the label untouched.
	/// </summary>
	private void RefreshStageStateText(TMPro.TextMeshProUGUI Text, PortalController.EStageState State, Image Check)
	{
		switch (State)
		{
		case PortalController.EStageState.Activated:
			Text.text = I2.Loc.ScriptLocalization.Get("Stats/Activated").ToUpper();
			Text.fontMaterial = _VividGreenGlowMaterial;
			Check.gameObject.SetActive(value: true);
			break;
		case PortalController.EStageState.MiningResources:
			Text.text = I2.Loc.ScriptLocalization.Get("Stats/MiningResources");
			Text.fontMaterial = _BlueGlowMaterial;
			Check.gameObject.SetActive(value: false);
			break;
		case PortalController.EStageState.Constructing:
			Text.text = I2.Loc.ScriptLocalization.Get("Stats/Constructing");
			Check.gameObject.SetActive(value: false);
			Text.fontMaterial = _OrangeGlowThinMaterial;
			break;
		case PortalController.EStageState.Researched:
			Text.text = I2.Loc.ScriptLocalization.Get("Stats/Researched");
			Check.gameObject.SetActive(value: false);
			Text.fontMaterial = _BlueStandarMaterial;
			break;
		case PortalController.EStageState.Researching:
			Text.text = I2.Loc.ScriptLocalization.Get("Stats/Researching");
			Check.gameObject.SetActive(value: false);
			Text.fontMaterial = _BlueStandarMaterial;
			break;
		case PortalController.EStageState.NotResearched:
			Text.text = I2.Loc.ScriptLocalization.Get("Stats/NotResearched");
			Check.gameObject.SetActive(value: false);
			Text.fontMaterial = _BlueFadedMaterial;
			break;
		}
	}

	/// <summary>
	/// Maps research to stage rows: WarpRing to 4, ParticleReactor to 3, AntimatterBattery to 2,
	/// MassTransferUnit to 1. Any other research is ignored.
	/// </summary>
	private void OnStellarBridgeStageUnlocked_Handler(EResearch Research)
	{
		switch (Research)
		{
		case EResearch.WarpRing:
			RefreshStageStateText(_txtStage4State, PortalController.EStageState.Researched, _imgStage4Check);
			break;
		case EResearch.ParticleReactor:
			RefreshStageStateText(_txtStage3State, PortalController.EStageState.Researched, _imgStage3Check);
			break;
		case EResearch.AntimatterBattery:
			RefreshStageStateText(_txtStage2State, PortalController.EStageState.Researched, _imgStage2Check);
			break;
		case EResearch.MassTransferUnit:
			RefreshStageStateText(_txtStage1State, PortalController.EStageState.Researched, _imgStage1Check);
			break;
		}
	}

	/// <summary>
	/// Uses the same research-to-stage mapping as the unlock handler and marks that stage as
	/// Researching.
	/// </summary>
	private void OnStellarBridgeStageResearchStarted_Handler(ResearchNode Node)
	{
		switch (Node.Research)
		{
		case EResearch.WarpRing:
			RefreshStageStateText(_txtStage4State, PortalController.EStageState.Researching, _imgStage4Check);
			break;
		case EResearch.ParticleReactor:
			RefreshStageStateText(_txtStage3State, PortalController.EStageState.Researching, _imgStage3Check);
			break;
		case EResearch.AntimatterBattery:
			RefreshStageStateText(_txtStage2State, PortalController.EStageState.Researching, _imgStage2Check);
			break;
		case EResearch.MassTransferUnit:
			RefreshStageStateText(_txtStage1State, PortalController.EStageState.Researching, _imgStage1Check);
			break;
		}
	}

	/// <summary>
	/// The event's stage number is one less than the stage label: 0 updates stage 1 and 3 updates
	/// stage 4. Any other number is ignored.
	/// </summary>
	private void OnStageStateChanged_Handler(int stageNumber, PortalController.EStageState State)
	{
		switch (stageNumber + 1)
		{
		case 1:
			RefreshStageStateText(_txtStage1State, State, _imgStage1Check);
			break;
		case 2:
			RefreshStageStateText(_txtStage2State, State, _imgStage2Check);
			break;
		case 3:
			RefreshStageStateText(_txtStage3State, State, _imgStage3Check);
			break;
		case 4:
			RefreshStageStateText(_txtStage4State, State, _imgStage4Check);
			break;
		}
	}

	/// <summary>
	/// Maps resource D to Axine, C to VDTP, B to Raqal and A to Izagite, each against its target
	/// amount. The previously shown amount is passed in so a count text is rewritten only when it
	/// changed, and the new amounts then become the baseline.
	/// </summary>
	private void RefreshCollectableResources(PlayerResources Player, CollectableResources Resources)
	{
		CollectableResources collectableResourcesTarget = _Player.resources.collectableResourcesTarget;
		RefreshCollectable(_CurrentCollectableResources.resourceD, Resources.resourceD, collectableResourcesTarget.resourceD, _txtAxineCount, _txtAxineState, _sliAxineCount, _imgAxineCheck);
		RefreshCollectable(_CurrentCollectableResources.resourceC, Resources.resourceC, collectableResourcesTarget.resourceC, _txtVDTPCount, _txtVDTPState, _sliVDTPCount, _imgVDTPCheck);
		RefreshCollectable(_CurrentCollectableResources.resourceB, Resources.resourceB, collectableResourcesTarget.resourceB, _txtRaqalCount, _txtRaqalState, _sliRaqalCount, _imgRaqalCheck);
		RefreshCollectable(_CurrentCollectableResources.resourceA, Resources.resourceA, collectableResourcesTarget.resourceA, _txtIzagiteCount, _txtIzagiteState, _sliIzagiteCount, _imgIzagiteCheck);
		_CurrentCollectableResources = Resources;
	}

	/// <summary>
	/// Count text is rewritten only on change, with amounts truncated to int. The slider and state
	/// are always updated. The state is read back from the slider, which clamps to its max. Example
	/// with max 50: 0 gives not mining with the fill hidden, 20 gives mining, and 50 or more gives
	/// collected with the check shown. A max of 0 with an amount of 0 counts as not mining.
	/// </summary>
	private void RefreshCollectable(float currentResource, float newResource, float maxResource, TMPro.TextMeshProUGUI CountText, TMPro.TextMeshProUGUI StateText, Slider ResourceSlider, Image CheckMark)
	{
		if (currentResource != newResource)
		{
			CountText.text = FormatTextUtils.FormatTextValueOutOfMax((int)newResource, (int)maxResource, "/", _OrangeGlowThinMaterial, _BlueGlowMaterial);
		}
		ResourceSlider.maxValue = maxResource;
		ResourceSlider.value = newResource;
		if (ResourceSlider.value == 0f)
		{
			ResourceSlider.fillRect.gameObject.SetActive(value: false);
			StateText.text = NotMining;
			StateText.fontMaterial = _BlueFadedMaterial;
			CheckMark.gameObject.SetActive(value: false);
		}
		else if (ResourceSlider.value >= maxResource)
		{
			ResourceSlider.fillRect.gameObject.SetActive(value: true);
			StateText.text = Collected;
			StateText.fontMaterial = _BlueGlowMaterial;
			CheckMark.gameObject.SetActive(value: true);
		}
		else
		{
			ResourceSlider.fillRect.gameObject.SetActive(value: true);
			StateText.text = Mining;
			StateText.fontMaterial = _OrangeGlowThinMaterial;
			CheckMark.gameObject.SetActive(value: false);
		}
	}

	/// <summary>
	/// Hides the template and treats every other child of its parent as a tower panel, in hierarchy
	/// order. The array size is childCount - 1 because the template is skipped, so every other
	/// child must carry a UITowerPanel.
	/// </summary>
	private void InitTowersPanel()
	{
		_TowerTemplate.SetActive(value: false);
		Transform parent = _TowerTemplate.transform.parent;
		_TowerPanelArray = new UITowerPanel[parent.childCount - 1];
		int childIndex = 0;
		int panelIndex = 0;
		while (childIndex < parent.childCount)
		{
			Transform child = parent.GetChild(childIndex);
			if (child != _TowerTemplate.transform)
			{
				_TowerPanelArray[panelIndex++] = child.GetComponent<UITowerPanel>();
			}
			childIndex++;
		}
		for (int i = 0; i < _TowerPanelArray.Length; i++)
		{
			_TowerPanelArray[i].UpdateSettings();
		}
	}

	/// <summary>
	/// Subscribes to tower print, loss, unlock, upgrade and enemy unlock events with the
	/// remove-then-add pattern. It then redraws the totals and every tower panel.
	/// </summary>
	private void RefreshTowersPanel()
	{
		_Player.structures.OnStructurePrinted -= OnTowerPrinted_Handler;
		_Player.structures.OnStructurePrinted += OnTowerPrinted_Handler;
		_Player.structures.OnStructureLost -= OnTowerLost_Handler;
		_Player.structures.OnStructureLost += OnTowerLost_Handler;
		GameLogic.instance.player.structures.OnStructureUnlocked -= OnTowerUnlock_Handler;
		GameLogic.instance.player.structures.OnStructureUnlocked += OnTowerUnlock_Handler;
		GameLogic.instance.player.structures.OnTowerUpgradeUnlocked -= OnTowerUpgrade_Handler;
		GameLogic.instance.player.structures.OnTowerUpgradeUnlocked += OnTowerUpgrade_Handler;
		GameLogic.instance.enemyManager.OnEnemyTypeUnlocked -= OnSpitflyUnlocked_Handler;
		GameLogic.instance.enemyManager.OnEnemyTypeUnlocked += OnSpitflyUnlocked_Handler;
		RefreshTotalTowersCount();
		RefreshTotalTowersLost();
		for (int i = 0; i < _TowerPanelArray.Length; i++)
		{
			_TowerPanelArray[i].UpdateTowerPanel();
		}
	}

	private void RefreshTotalTowersCount()
	{
		_txtTowersCount.text = FormatTextUtils.FormatNumber(_Player.structures.towersCount);
	}

	private void RefreshTotalTowersLost()
	{
		// Shown as towers lost / towers printed.
		_txtTowersDestroyed.text = FormatTextUtils.FormatNumber(_Player.structures.TowersLostCount) + "/" + FormatTextUtils.FormatNumber(_Player.structures.PrintedTowersCount);
	}

	/// <summary>
	/// Updates only the first panel whose settings match, then stops.
	/// </summary>
	private void RefreshTowersCount(TowerSettings Tower)
	{
		for (int i = 0; i < _TowerPanelArray.Length; i++)
		{
			if (Tower == _TowerPanelArray[i].Settings)
			{
				_TowerPanelArray[i].UpdateTowerPanel();
				break;
			}
		}
	}

	/// <summary>
	/// Non-tower structures are ignored. A lost tower changes its own panel, the lost count and the
	/// current count.
	/// </summary>
	private void OnTowerLost_Handler(PlayerStructures Player, StructureController Structure)
	{
		if (Structure.structureSettings is TowerSettings)
		{
			RefreshTowersCount((TowerSettings)Structure.structureSettings);
			RefreshTotalTowersLost();
			RefreshTotalTowersCount();
		}
	}

	private void OnTowerPrinted_Handler(PlayerStructures Player, StructureController Structure)
	{
		if (Structure.structureSettings is TowerSettings)
		{
			RefreshTowersCount((TowerSettings)Structure.structureSettings);
			RefreshTotalTowersLost();
			RefreshTotalTowersCount();
		}
	}

	/// <summary>
	/// The as-cast drops non-tower unlocks. Every panel with matching settings is updated; there is
	/// no break here.
	/// </summary>
	private void OnTowerUnlock_Handler(PlayerStructures Structures, StructureSettings Tower)
	{
		TowerSettings towerSettings = Tower as TowerSettings;
		if (towerSettings != null)
		{
			for (int i = 0; i < _TowerPanelArray.Length; i++)
			{
				if (_TowerPanelArray[i].Settings == towerSettings)
				{
					_TowerPanelArray[i].UpdateTowerPanel();
				}
			}
		}
	}

	private void OnTowerUpgrade_Handler(PlayerStructures Structures, TowerSettings Tower)
	{
		for (int i = 0; i < _TowerPanelArray.Length; i++)
		{
			if (_TowerPanelArray[i].Settings == Tower)
			{
				_TowerPanelArray[i].UpdateTowerPanel();
			}
		}
	}

	/// <summary>
	/// Any enemy type unlock refreshes each Droner tower panel, whichever enemy was unlocked.
	/// </summary>
	private void OnSpitflyUnlocked_Handler(EnemyManager Manager, EnemySettings Enemy)
	{
		for (int i = 0; i < _TowerPanelArray.Length; i++)
		{
			if (_TowerPanelArray[i].Settings.StructureType == EStructure.Droner)
			{
				_TowerPanelArray[i].UpdateTowerPanel();
			}
		}
	}

	/// <summary>
	/// Collects enemy panels the same way InitTowersPanel collects tower panels: every child of the
	/// template's parent except the template must carry a UIEnemyPanel.
	/// </summary>
	private void InitEnemiesPanel()
	{
		_EnemyTemplate.SetActive(value: false);
		Transform parent = _EnemyTemplate.transform.parent;
		_EnemyPanelArray = new UIEnemyPanel[parent.childCount - 1];
		int childIndex = 0;
		int panelIndex = 0;
		while (childIndex < parent.childCount)
		{
			Transform child = parent.GetChild(childIndex);
			if (child != _EnemyTemplate.transform)
			{
				_EnemyPanelArray[panelIndex++] = child.GetComponent<UIEnemyPanel>();
			}
			childIndex++;
		}
		for (int i = 0; i < _EnemyPanelArray.Length; i++)
		{
			_EnemyPanelArray[i].UpdateSettings();
		}
	}

	/// <summary>
	/// Also hooks capture start to RefreshEnemies, so every enemy panel redraws when a capture
	/// event begins.
	/// </summary>
	private void RefreshEnemiesPanel()
	{
		_Player.Enemies.OnEnemyKilled -= OnEnemyKilled_Handler;
		_Player.Enemies.OnEnemyKilled += OnEnemyKilled_Handler;
		_Player.Enemies.OnHiveDestroyed -= RefreshHivesDestroyed;
		_Player.Enemies.OnHiveDestroyed += RefreshHivesDestroyed;
		_Player.CreatureCapture.OnCreatureCaptured -= OnCreatureCaptured_Handler;
		_Player.CreatureCapture.OnCreatureCaptured += OnCreatureCaptured_Handler;
		_Player.CreatureCapture.OnStartCaptureEvent -= RefreshEnemies;
		_Player.CreatureCapture.OnStartCaptureEvent += RefreshEnemies;
		GameLogic.instance.enemyManager.OnEnemyTypeUnlocked -= OnEnemyTypeUnlocked_Handler;
		GameLogic.instance.enemyManager.OnEnemyTypeUnlocked += OnEnemyTypeUnlocked_Handler;
		RefreshTotalEnemiesKilled();
		RefreshHivesDestroyed();
		RefreshEnemies();
	}

	/// <summary>
	/// Updates every panel of the captured type, whereas RefreshEnemy stops at the first match.
	/// </summary>
	private void OnCreatureCaptured_Handler(EEnemy Enemy)
	{
		for (int i = 0; i < _EnemyPanelArray.Length; i++)
		{
			if (_EnemyPanelArray[i].Settings.EnemyType == Enemy)
			{
				_EnemyPanelArray[i].UpdateEnemyPanel();
			}
		}
	}

	private void RefreshTotalEnemiesKilled()
	{
		_txtTotalEnemiesKilled.text = FormatTextUtils.FormatNumber(_Player.Enemies.TotalEnemiesKilledCount);
	}

	private void RefreshHivesDestroyed()
	{
		_txtHivesDestroyed.text = FormatTextUtils.FormatNumber(_Player.Enemies.HivesDestroyedCount);
	}

	private void OnEnemyKilled_Handler(EEnemy Enemy)
	{
		RefreshEnemy(Enemy);
		RefreshTotalEnemiesKilled();
	}

	private void OnEnemyTypeUnlocked_Handler(EnemyManager Manager, EnemySettings Enemy)
	{
		RefreshEnemy(Enemy.EnemyType);
	}

	private void RefreshEnemy(EEnemy Enemy)
	{
		for (int i = 0; i < _EnemyPanelArray.Length; i++)
		{
			if (_EnemyPanelArray[i].Settings.EnemyType == Enemy)
			{
				_EnemyPanelArray[i].UpdateEnemyPanel();
				break;
			}
		}
	}

	private void RefreshEnemies()
	{
		for (int i = 0; i < _EnemyPanelArray.Length; i++)
		{
			_EnemyPanelArray[i].UpdateEnemyPanel();
		}
	}

	/// <summary>
	/// Subscribes the population panel's handlers. Printed and lost events each feed both the owned
	/// count and the lost/printed total. It then draws everything once from current data.
	/// </summary>
	private void RefreshPopulationPanel()
	{
		_Player.resources.OnTotalUsableResourcesChanged -= RefreshUsableResources;
		_Player.resources.OnTotalUsableResourcesChanged += RefreshUsableResources;
		_Player.resources.populationChanged -= RefreshPopulationSlider;
		_Player.resources.populationChanged += RefreshPopulationSlider;
		_Player.structures.OnStructurePrinted -= OnBuildingCountChanged;
		_Player.structures.OnStructurePrinted += OnBuildingCountChanged;
		_Player.structures.OnStructureLost -= OnBuildingCountChanged;
		_Player.structures.OnStructureLost += OnBuildingCountChanged;
		_Player.structures.OnStructureLost -= RefreshBuildingsTotalCount;
		_Player.structures.OnStructureLost += RefreshBuildingsTotalCount;
		_Player.structures.OnStructurePrinted -= RefreshBuildingsTotalCount;
		_Player.structures.OnStructurePrinted += RefreshBuildingsTotalCount;
		RefreshBuildingsOwned();
		// A null structure takes the unconditional branch in RefreshBuildingsTotalCount, so the
		// total is always written here.
		RefreshBuildingsTotalCount(null, null);
		RefreshPopulationSlider(null, _Player.resources.population);
		RefreshUsableResources(_Player.resources.TotalUsableResources);
	}

	/// <summary>
	/// Each amount is truncated to int and written only when it differs from the stored baseline.
	/// </summary>
	private void RefreshUsableResources(UsableResources Resources)
	{
		if (Resources.resourceA != _CurrentUsableResources.resourceA)
		{
			_txtOmnifoamCount.text = FormatTextUtils.FormatNumber((int)Resources.resourceA);
		}
		if (Resources.resourceB != _CurrentUsableResources.resourceB)
		{
			_txtMulticreteCount.text = FormatTextUtils.FormatNumber((int)Resources.resourceB);
		}
		if (Resources.resourceC != _CurrentUsableResources.resourceC)
		{
			_txtZappCount.text = FormatTextUtils.FormatNumber((int)Resources.resourceC);
		}
	}

	/// <summary>
	/// Scales population onto the slider's range and rounds. Example: slider max 10, population 47
	/// and target 100 give 4.7, which rounds to 5.
	/// </summary>
	private void RefreshPopulationSlider(PlayerResources Resources, int population)
	{
		_sliPopulation.value = Mathf.RoundToInt(_sliPopulation.maxValue * (float)population / (float)_Player.resources.populationTarget);
	}

	/// <summary>
	/// Anything that is not a TowerController counts as a building change.
	/// </summary>
	private void OnBuildingCountChanged(PlayerStructures Player, StructureController Structure)
	{
		if (!(Structure is TowerController))
		{
			RefreshBuildingsOwned();
		}
	}

	private void RefreshBuildingsOwned()
	{
		_txtBuildingsCount.text = FormatTextUtils.FormatNumber(_Player.structures.buildingsCount);
	}

	/// <summary>
	/// Only BuildingController events, or a null structure from the initial draw, rewrite the
	/// lost/printed text.
	/// </summary>
	private void RefreshBuildingsTotalCount(PlayerStructures Player, StructureController Structure)
	{
		if (Structure == null || Structure is BuildingController)
		{
			_txtBuildingsTotalCount.text = FormatTextUtils.FormatNumber(_Player.structures.BuildingsLostCount) + "/" + FormatTextUtils.FormatNumber(_Player.structures.PrintedBuildingsCount);
		}
	}

	/// <summary>
	/// The rows already under each group become the starting pool, inactive ones included.
	/// AddStructureEntry clones row 0 when more are needed, so each group must start with at least
	/// one row.
	/// </summary>
	private void InitCapacityPanel()
	{
		towerRowList.AddRange(grpTowers.GetComponentsInChildren<UICapacityRow>(includeInactive: true));
		buildingRowList.AddRange(grpBuildings.GetComponentsInChildren<UICapacityRow>(includeInactive: true));
		RefreshCapacityPanel();
	}

	/// <summary>
	/// Matches the signature of the print and loss events so they can call the full refresh.
	/// </summary>
	private void RefreshCapacityPanel(PlayerStructures ps, StructureController sc)
	{
		RefreshCapacityPanel();
	}

	/// <summary>
	/// Matches the signature of the capacity limit event.
	/// </summary>
	private void RefreshCapacityPanel(PlayerStructures ps, int i)
	{
		RefreshCapacityPanel();
	}

	/// <summary>
	/// Rebuilds the capacity view from every structure the player owns. Structures are split into
	/// towers and other structures and grouped by settings, so three of the same tower make one row
	/// with a count of 3. The slider shows total drain against the limit, rounded up. Example:
	/// drain 7, limit 20 and slider max 100 give 35.
	/// </summary>
	private void RefreshCapacityPanel()
	{
		towerDict.Clear();
		buildingDict.Clear();
		foreach (StructureController structure in GameLogic.instance.player.structures.structures)
		{
			if (structure is TowerController)
			{
				AddStructureEntry(structure, grpTowers, towerRowList, towerDict);
			}
			else
			{
				AddStructureEntry(structure, grpBuildings, buildingRowList, buildingDict);
			}
		}
		// The placeholder shows only when no tower is owned, and the background only when at least
		// one is.
		pnlTowerPlaceholder.SetActive(towerDict.Count == 0);
		pnlTowerBackground.SetActive(towerDict.Count != 0);
		int towerDrain = RefreshRows(towerRowList, towerDict);
		txtTowerTotalDrain.text = towerDrain.ToString();
		int buildingDrain = RefreshRows(buildingRowList, buildingDict);
		txtBuildingTotalDrain.text = buildingDrain.ToString();
		int totalDrain = towerDrain + buildingDrain;
		sliDrain.value = Mathf.Ceil((float)totalDrain * sliDrain.maxValue / (float)_Player.structures.StructuresCapacityLimit);
		// Rich-text material tags colour the used drain and the limit separately.
		txtTotalDrain.text = $"<material=\"Gidole Red Standard\">{totalDrain}</material>/<material=\"Gidole Yellow Standard\">{_Player.structures.StructuresCapacityLimit}</material>";
		if (base.gameObject.activeSelf)
		{
			StartCoroutine(ClampScrollRects());
		}
	}

	/// <summary>
	/// Runs after this frame's row changes are drawn, and pulls both lists' scroll positions back
	/// into the 0 to 1 range.
	/// </summary>
	private IEnumerator ClampScrollRects()
	{
		yield return new WaitForEndOfFrame();
		scrTowerCapacity.verticalNormalizedPosition = Mathf.Clamp(scrTowerCapacity.verticalNormalizedPosition, 0f, 1f);
		scrBuildingCapacity.verticalNormalizedPosition = Mathf.Clamp(scrBuildingCapacity.verticalNormalizedPosition, 0f, 1f);
	}

	/// <summary>
	/// Counts one structure into its settings' row. Rows are handed out in index order, using the
	/// next unused pooled row or cloning row 0 under the group when the pool runs out. Example:
	/// with 3 pooled rows, a fourth distinct settings clones one. The row keeps the first structure
	/// seen for that settings.
	/// </summary>
	private void AddStructureEntry(StructureController structure, Transform parent, List<UICapacityRow> rows, Dictionary<StructureSettings, UICapacityRow> structDict)
	{
		if (structDict.ContainsKey(structure.structureSettings))
		{
			structDict[structure.structureSettings].Count++;
			return;
		}
		UICapacityRow uICapacityRow = null;
		if (structDict.Count < rows.Count)
		{
			uICapacityRow = rows[structDict.Count];
		}
		else
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(rows[0].gameObject);
			gameObject.transform.SetParent(parent, worldPositionStays: false);
			uICapacityRow = gameObject.GetComponent<UICapacityRow>();
			rows.Add(uICapacityRow);
		}
		uICapacityRow.Count = 1;
		uICapacityRow.Structure = structure;
		structDict.Add(structure.structureSettings, uICapacityRow);
	}

	/// <summary>
	/// Relies on rows being assigned in index order, so the first structDict.Count rows are the
	/// ones in use. It shows those rows and sums the drain from RefreshRow. The rest are reset to
	/// zero and null and hidden.
	/// </summary>
	private int RefreshRows(List<UICapacityRow> rows, Dictionary<StructureSettings, UICapacityRow> structDict)
	{
		int totalDrain = 0;
		for (int i = 0; i < rows.Count; i++)
		{
			if (i < structDict.Count)
			{
				rows[i].gameObject.SetActive(value: true);
				totalDrain += rows[i].RefreshRow();
				continue;
			}
			rows[i].Count = 0;
			rows[i].Structure = null;
			rows[i].gameObject.SetActive(value: false);
		}
		return totalDrain;
	}

	/// <summary>
	/// Builds the tower panels at edit time. It deletes every sibling of the template, iterating
	/// backwards so the child indices stay valid while deleting. It then clones the template once
	/// per _TowerArray entry, named "pnl" plus the localized name. A null array leaves only the
	/// template.
	/// </summary>
	public void Editor_GenerateTowerPanels()
	{
		Transform parent = _TowerTemplate.transform.parent;
		for (int num = parent.childCount - 1; num >= 0; num--)
		{
			Transform child = parent.GetChild(num);
			if (child != _TowerTemplate.transform)
			{
				UnityEngine.Object.DestroyImmediate(child.gameObject);
			}
		}
		if (_TowerArray == null)
		{
			return;
		}
		_TowerPanelArray = new UITowerPanel[_TowerArray.Length];
		for (int i = 0; i < _TowerArray.Length; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(_TowerTemplate, parent);
			gameObject.SetActive(value: true);
			gameObject.name = "pnl" + _TowerArray[i].localizedName;
			UITowerPanel component = gameObject.GetComponent<UITowerPanel>();
			component.Init(_TowerArray[i]);
			_TowerPanelArray[i] = component;
		}
	}

	/// <summary>
	/// Does the same for enemy panels: it removes all siblings except the template, then creates
	/// and initializes one panel per _EnemyArray entry.
	/// </summary>
	public void Editor_GenerateEnemyPanels()
	{
		Transform parent = _EnemyTemplate.transform.parent;
		for (int num = parent.childCount - 1; num >= 0; num--)
		{
			Transform child = parent.GetChild(num);
			if (child != _EnemyTemplate.transform)
			{
				UnityEngine.Object.DestroyImmediate(child.gameObject);
			}
		}
		if (_EnemyArray == null)
		{
			return;
		}
		_EnemyPanelArray = new UIEnemyPanel[_EnemyArray.Length];
		for (int i = 0; i < _EnemyArray.Length; i++)
		{
			GameObject gameObject = UnityEngine.Object.Instantiate(_EnemyTemplate, parent);
			gameObject.SetActive(value: true);
			gameObject.name = "pnl" + _EnemyArray[i].localizedName;
			UIEnemyPanel component = gameObject.GetComponent<UIEnemyPanel>();
			component.Init(_EnemyArray[i]);
			_EnemyPanelArray[i] = component;
		}
	}
}
