/*
 * Builds a browsable in-game database: a home panel whose buttons open group panels (buildings,
 * towers, enemies and others), each group listing item entries, plus a detail entry panel filled
 * from a settings object. The home panel's Init calls Init on each group it holds and wires every
 * button to the window's swap methods. Each group's Init collects its entries, resolves their
 * settings and links clicks to the window's detail panel. On each enable, game state decides which
 * entries, or which of their unlocked/locked buttons, are active. Controller input goes through a
 * grid navigator whose index counts only active entries; the groups map that index back to an
 * array slot by skipping inactive ones.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;

public class UIIHedBuildings : UIIHedGroupDB
{
	private GameObject _PrisonItem;

	private GameObject _MaintainerItem;

	/// <summary>
	/// OnEnable does nothing until Init has run, since _ItemDBArray and the special items are only
	/// assigned there.
	/// </summary>
	private bool _isInitialized;

	protected override void OnEnable()
	{
		if (_isInitialized)
		{
			base.OnEnable();
			if (_PrisonItem != null)
			{
				// The prison and maintainer entries toggle the whole entry object. The loop below
				// only toggles the buttons inside each entry, so it leaves these two settings in
				// place.
				_PrisonItem.SetActive(GameLogic.instance.player.CreatureCapture.IsCaptureActive);
			}
			if (_MaintainerItem != null)
			{
				_MaintainerItem.SetActive(GameLogic.instance.maintenanceManager.EventStarted);
			}
			for (int i = 0; i < _ItemDBArray.Length; i++)
			{
				// The template sits under the same parent, so it is in the array. It is skipped
				// because its settings were never resolved.
				if (_ItemDBArray[i] != _Template)
				{
					bool unlocked = GameLogic.instance.player.structures.IsStructureUnlocked((BuildingSettings)_ItemDBArray[i].Settings);
					_ItemDBArray[i].BtnItem.gameObject.SetActive(unlocked);
					_ItemDBArray[i].BtnLockedItem.gameObject.SetActive(!unlocked);
				}
			}
		}
	}

	public override void Init(UIIHeadWindow IHedWindow)
	{
		base.Init(IHedWindow);
		// These are compared with == against each entry's Settings, which base.Init has already
		// replaced with the gameSettings.Resolve result. If neither is found, the fields stay null
		// and OnEnable's null checks skip them.
		UnitSettings prisonSettings = GameLogic.instance.gameSettings.Building(EStructure.Prison);
		UnitSettings maintainerSettings = GameLogic.instance.gameSettings.Building(EStructure.Maintainer);
		for (int i = 0; i < _ItemDBArray.Length; i++)
		{
			UIIHedItemDB uIIHedItemDB = _ItemDBArray[i];
			if (uIIHedItemDB.Settings == prisonSettings)
			{
				_PrisonItem = uIIHedItemDB.gameObject;
			}
			else if (uIIHedItemDB.Settings == maintainerSettings)
			{
				_MaintainerItem = uIIHedItemDB.gameObject;
			}
		}
		// Set last so OnEnable refreshes only once the special entries are mapped.
		_isInitialized = true;
	}
}
public class UIIHedDBEntry : UIIHedDatabase
{
	[SerializeField]
	private TextMeshProUGUI _TxtDescription;

	[SerializeField]
	private TextMeshProUGUI _TxtStatNames;

	[SerializeField]
	private TextMeshProUGUI _TxtStatValues;

	[SerializeField]
	private TextMeshProUGUI _TxtStatDescr;

	[SerializeField]
	private Image _ImgIcon;

	[SerializeField]
	private GameObject pnlRequirements;

	[SerializeField]
	private TextMeshProUGUI txtOmnifoam;

	[SerializeField]
	private TextMeshProUGUI txtMulticrete;

	[SerializeField]
	private TextMeshProUGUI txtTime;

	[SerializeField]
	private TextMeshProUGUI txtCapacity;

	[SerializeField]
	private TextMeshProUGUI txtPrintamp;

	[SerializeField]
	private Image imgPrintamp;

	[SerializeField]
	private Sprite sprNone;

	/// <summary>
	/// Type is set from the hologram so readers of Type can match it. The stat texts are optional
	/// per prefab. The requirements panel is shown only for StructureSettings, and its fields are
	/// filled only in that case.
	/// </summary>
	public void SetContent(UnitSettings Settings)
	{
		base.Type = Settings.Hologram;
		if (_ImgIcon != null)
		{
			_ImgIcon.sprite = Settings.DatabaseIcon;
		}
		if (_TxtDescription != null)
		{
			_TxtDescription.text = I2.Loc.ScriptLocalization.Get("Descriptions/" + Settings.localizationKey);
		}
		if (_TxtStatNames != null)
		{
			_TxtStatNames.text = Settings.GetStatNames();
		}
		if (_TxtStatValues != null)
		{
			_TxtStatValues.text = Settings.GetStatValues();
		}
		if (_TxtStatDescr != null)
		{
			_TxtStatDescr.text = Settings.GetStatDescr();
		}
		pnlRequirements.SetActive(Settings is StructureSettings);
		if (Settings is StructureSettings)
		{
			StructureSettings structureSettings = Settings as StructureSettings;
			// "N0" gives group separators and no decimals, so 12500 becomes "12,500" under an
			// English culture.
			txtOmnifoam.text = structureSettings.printCost.resourceA.ToString("N0");
			txtMulticrete.text = structureSettings.printCost.resourceB.ToString("N0");
			txtTime.text = ExtensionMethods.SecondsToDigitime(structureSettings.printTimeInSeconds);
			txtCapacity.text = structureSettings.structureCapacity.ToString("N0");
			// The Printamp structure's tech-center subsettings map RequireAmplification to display
			// data. A null result means no amplification is needed, so the none sprite and the
			// localized "Common/NotRequired" text are shown.
			TechCenterAmplificationData amplificationData = GameLogic.instance.gameSettings.Structure(EStructure.Printamp).GetSubsettings<TechCenterSubsettings>().GetAmplificationData(structureSettings.RequireAmplification);
			if (amplificationData == null)
			{
				imgPrintamp.sprite = sprNone;
				txtPrintamp.text = I2.Loc.ScriptLocalization.Get("Common/NotRequired");
			}
			else
			{
				imgPrintamp.sprite = amplificationData.smallIcon;
				txtPrintamp.text = amplificationData.localizedName;
			}
		}
	}
}
public class UIIHedDatabase : MonoBehaviour
{
	[SerializeField]
	private EIHedHologram _Type;

	public EIHedHologram Type
	{
		get
		{
			return _Type;
		}
		protected set
		{
			_Type = value;
		}
	}

	public UIIHedDatabase Parent { get; set; }

	/// <summary>
	/// Every panel starts hidden and is shown only when the window swaps to it.
	/// </summary>
	public virtual void Init(UIIHeadWindow IHedWindow)
	{
		base.gameObject.SetActive(false);
	}
}
public class UIIHedEnemies : UIIHedGroupDB
{
	private bool _isInitialized;

	protected override void OnEnable()
	{
		if (_isInitialized)
		{
			base.OnEnable();
			for (int i = 0; i < _ItemDBArray.Length; i++)
			{
				UnitSettings settings = _ItemDBArray[i].Settings;
				// Unlike buildings and towers, enemies hide the whole entry. A hidden enemy
				// therefore drops out of the navigator's element count and index mapping.
				_ItemDBArray[i].gameObject.SetActive(GameLogic.instance.enemyManager.IsEnemyUnlocked((EnemySettings)settings));
			}
		}
	}

	public override void Init(UIIHeadWindow IHedWindow)
	{
		base.Init(IHedWindow);
		_isInitialized = true;
	}
}
public class UIIHedGroupDB : UIIHedDatabase
{
	[SerializeField]
	protected UIIHedItemDB _Template;

	/// <summary>
	/// This is filled by Init and read by every controller mapping below. Inactive entries stay in
	/// it, which is why the mapping code skips them.
	/// </summary>
	protected UIIHedItemDB[] _ItemDBArray;

	public UIConsoleGridNavigator uiConsoleGridNavigator;

	public override void Init(UIIHeadWindow IHedWindow)
	{
		base.Init(IHedWindow);
		if (_Template != null && IHedWindow != null)
		{
			_ItemDBArray = _Template.transform.parent.GetComponentsInChildren<UIIHedItemDB>();
			for (int i = 0; i < _ItemDBArray.Length; i++)
			{
				// The copy gives each lambda its own index. The shared loop variable would be
				// Length by click time and would point past the array.
				int idx = i;
				if (_ItemDBArray[i] != _Template)
				{
					_ItemDBArray[i].BtnItem.onClick.AddListener(delegate
					{
						IHedWindow.SwapToDatabaseItemPanel(_ItemDBArray[idx].Settings, true);
					});
					if (_ItemDBArray[i].BtnLockedItem != null)
					{
						_ItemDBArray[i].BtnLockedItem.onClick.AddListener(delegate
						{
							IHedWindow.SwapToDatabaseItemPanel(_ItemDBArray[idx].Settings, true);
						});
					}
					// Assigning through the setter also refreshes the entry's name and icons.
					_ItemDBArray[i].Settings = GameLogic.instance.gameSettings.Resolve(_ItemDBArray[i].Settings);
				}
			}
		}
		// This runs even when the template or window is null, so uiConsoleGridNavigator must be
		// assigned.
		uiConsoleGridNavigator.BeforeSelectedChanged += Controller_BeforeSelectedChanged;
		uiConsoleGridNavigator.OnSelectedChanged += Controller_RefreshSelected;
	}

	protected virtual void OnEnable()
	{
		if (!MainLogic.KeyboardInput)
		{
			StartCoroutine(Controller_SelectWithDelay());
		}
	}

	protected virtual void OnDisable()
	{
		StopCoroutine(Controller_SelectWithDelay());
	}

	public IEnumerator Controller_SelectWithDelay()
	{
		// Waiting one frame lets a derived OnEnable finish its activity changes after
		// base.OnEnable, so the index mapping sees the final active set.
		yield return null;
		Controller_RefreshSelected(uiConsoleGridNavigator.Selected);
	}

	/// <summary>
	/// The navigator is told how many entries are currently active, so its index ranges over
	/// visible items only.
	/// </summary>
	private void Controller_BeforeSelectedChanged(UIConsoleGridNavigator uicgn)
	{
		int activeCount = 0;
		for (int i = 0; i < _ItemDBArray.Length; i++)
		{
			if (_ItemDBArray[i].gameObject.activeSelf)
			{
				activeCount++;
			}
		}
		uicgn.ElementCount = activeCount;
	}

	/// <summary>
	/// Each inactive entry met before the target pushes the target one slot further. For example,
	/// with [A active, B inactive, C active] and selected 1, B raises it to 2, and the loop breaks
	/// at i=2, selecting C.
	/// </summary>
	private void Controller_RefreshSelected(int selected)
	{
		for (int i = 0; i < _ItemDBArray.Length; i++)
		{
			if (!_ItemDBArray[i].gameObject.activeSelf)
			{
				selected++;
			}
			if (i >= selected)
			{
				break;
			}
		}
		_ItemDBArray[selected].BtnItem.interactable = false;
		_ItemDBArray[selected].BtnItem.interactable = true;
		_ItemDBArray[selected].BtnItem.Select();
	}

	private void Update()
	{
		// The A button maps the navigator index with the same skip rule and fires that entry's
		// click, which opens its detail panel through the listener from Init.
		if (!MainLogic.KeyboardInput && InputManager.GetControllerButtonDown("ButtonA"))
		{
			int itemIndex = uiConsoleGridNavigator.Selected;
			for (int i = 0; i < _ItemDBArray.Length; i++)
			{
				if (!_ItemDBArray[i].gameObject.activeSelf)
				{
					itemIndex++;
				}
				if (i >= itemIndex)
				{
					break;
				}
			}
			_ItemDBArray[itemIndex].BtnItem.onClick.Invoke();
		}
	}
}
public class UIIHedHologram : MonoBehaviour
{
	[SerializeField]
	private EIHedHologram _Type;

	public EIHedHologram Type
	{
		get
		{
			return _Type;
		}
	}
}
public class UIIHedHomeDB : UIIHedDatabase
{
	[SerializeField]
	private Button _BtnBuildings;

	[SerializeField]
	private UIIHedDatabase _Buildings;

	[SerializeField]
	private Button _BtnTowers;

	[SerializeField]
	private UIIHedDatabase _Towers;

	[SerializeField]
	private Button _BtnEnemies;

	[SerializeField]
	private UIIHedDatabase _Enemies;

	[SerializeField]
	private Button _BtnResources;

	[SerializeField]
	private UIIHedDatabase _Resources;

	[SerializeField]
	private Button _BtnTutorial;

	[SerializeField]
	private UIIHedDatabase _Tutorial;

	/// <summary>
	/// This is the controller-focused button. Init sets it to the buildings button.
	/// </summary>
	private Button _selected;

	private float _timer;

	/// <summary>
	/// This holds the repeat rate for held up or down. It starts at 3, rises by one per move up to
	/// maxSpeedStep, and resets to 3 when nothing is held.
	/// </summary>
	private int speedStep = 3;

	private int maxSpeedStep = 15;

	public UIIHedDatabase Tutorial
	{
		get
		{
			return _Tutorial;
		}
	}

	public override void Init(UIIHeadWindow IHedWindow)
	{
		base.Init(IHedWindow);
		if (IHedWindow != null)
		{
			if (_BtnBuildings != null && _Buildings != null)
			{
				_BtnBuildings.onClick.AddListener(delegate
				{
					IHedWindow.SwapDatabasePanel(_Buildings, true);
				});
				_Buildings.Init(IHedWindow);
			}
			if (_BtnTowers != null && _Towers != null)
			{
				_BtnTowers.onClick.AddListener(delegate
				{
					IHedWindow.SwapDatabasePanel(_Towers, true);
				});
				_Towers.Init(IHedWindow);
			}
			if (_BtnEnemies != null && _Enemies != null)
			{
				_BtnEnemies.onClick.AddListener(delegate
				{
					IHedWindow.SwapDatabasePanel(_Enemies, true);
				});
				_Enemies.Init(IHedWindow);
			}
			if (_BtnResources != null && _Resources != null)
			{
				_BtnResources.onClick.AddListener(delegate
				{
					IHedWindow.SwapDatabasePanel(_Resources, true);
				});
				_Resources.Init(IHedWindow);
			}
			if (_BtnTutorial != null && _Tutorial != null)
			{
				_BtnTutorial.onClick.AddListener(delegate
				{
					IHedWindow.SwapDatabasePanel(_Tutorial, true);
				});
				_Tutorial.Init(IHedWindow);
			}
		}
		_selected = _BtnBuildings;
	}

	private void OnEnable()
	{
		if (!MainLogic.KeyboardInput)
		{
			StartCoroutine(SelectWithDelay());
		}
	}

	private void OnDisable()
	{
		StopCoroutine(SelectWithDelay());
	}

	public IEnumerator SelectWithDelay()
	{
		yield return null;
		_selected.interactable = false;
		_selected.interactable = true;
		_selected.Select();
	}

	private void Update()
	{
		if (!MainLogic.KeyboardInput)
		{
			if (InputManager.GetControllerButtonDown("ButtonA"))
			{
				_selected.onClick.Invoke();
				// Returning here means an A press wins over any direction held in the same frame.
				return;
			}
			// The timer is 0 when a hold starts, so the first move happens at once. The following
			// intervals are 1/4 s, 1/5 s and so on, settling at 1/15 s once speedStep reaches 15.
			if (DPadController.downBtnHeld || ThumbstickController.downThumbstickHeld)
			{
				_timer -= Time.deltaTime;
				if (_timer <= 0f)
				{
					IncreaseSpeedStep();
					SelectNext();
				}
				return;
			}
			if (DPadController.upBtnHeld || ThumbstickController.upThumbstickHeld)
			{
				_timer -= Time.deltaTime;
				if (_timer <= 0f)
				{
					IncreaseSpeedStep();
					SelectPrevious();
				}
				return;
			}
			// Releasing both directions clears the timer, so the next hold moves on its first
			// frame.
			_timer = 0f;
			speedStep = 3;
		}
	}

	private void IncreaseSpeedStep()
	{
		if (speedStep < maxSpeedStep)
		{
			speedStep++;
		}
		_timer = 1f / (float)speedStep;
	}

	/// <summary>
	/// The cycle is Buildings, Towers, Enemies, Resources, Tutorial, then back to Buildings. If
	/// _selected matches none of these, it stays unchanged and is selected again.
	/// </summary>
	private void SelectNext()
	{
		if (_selected == _BtnBuildings)
		{
			_selected = _BtnTowers;
		}
		else if (_selected == _BtnTowers)
		{
			_selected = _BtnEnemies;
		}
		else if (_selected == _BtnEnemies)
		{
			_selected = _BtnResources;
		}
		else if (_selected == _BtnResources)
		{
			_selected = _BtnTutorial;
		}
		else if (_selected == _BtnTutorial)
		{
			_selected = _BtnBuildings;
		}
		_selected.Select();
	}

	/// <summary>
	/// This walks the same cycle as SelectNext in reverse, so Buildings wraps to Tutorial.
	/// </summary>
	private void SelectPrevious()
	{
		if (_selected == _BtnBuildings)
		{
			_selected = _BtnTutorial;
		}
		else if (_selected == _BtnTowers)
		{
			_selected = _BtnBuildings;
		}
		else if (_selected == _BtnEnemies)
		{
			_selected = _BtnTowers;
		}
		else if (_selected == _BtnResources)
		{
			_selected = _BtnEnemies;
		}
		else if (_selected == _BtnTutorial)
		{
			_selected = _BtnResources;
		}
		_selected.Select();
	}
}
public class UIIHedItemDB : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI _TxtName;

	[SerializeField]
	private Image _ImgIcon;

	[SerializeField]
	private Button _BtnItem;

	[SerializeField]
	private TextMeshProUGUI _TxtLockedName;

	[SerializeField]
	private Image _ImgLockedIcon;

	[SerializeField]
	private Button _BtnLockedItem;

	/// <summary>
	/// This is serialized but hidden in the inspector. It is set at runtime by the group's Init
	/// through the setter below.
	/// </summary>
	[HideInInspector]
	[SerializeField]
	private UnitSettings _Settings;

	/// <summary>
	/// The setter refreshes the upper-cased names and the icons. PortalSettings use DatabaseIcon
	/// and disabled4StageIcon, while other settings use icon and disabledSmallIcon. Each widget is
	/// updated only if it is assigned.
	/// </summary>
	public UnitSettings Settings
	{
		get
		{
			return _Settings;
		}
		set
		{
			_Settings = value;
			if (_TxtName != null)
			{
				_TxtName.text = _Settings.localizedName.ToUpper();
			}
			if (_ImgIcon != null)
			{
				if (_Settings is PortalSettings)
				{
					_ImgIcon.sprite = _Settings.DatabaseIcon;
				}
				else
				{
					_ImgIcon.sprite = _Settings.icon;
				}
			}
			if (_TxtLockedName != null)
			{
				_TxtLockedName.text = _Settings.localizedName.ToUpper();
			}
			if (!(_ImgLockedIcon != null))
			{
				return;
			}
			if (_Settings is PortalSettings)
			{
				PortalSettings portalSettings = (PortalSettings)_Settings;
				_ImgLockedIcon.sprite = portalSettings.disabled4StageIcon;
			}
			else
			{
				_ImgLockedIcon.sprite = _Settings.disabledSmallIcon;
			}
		}
	}

	public Button BtnItem
	{
		get
		{
			return _BtnItem;
		}
	}

	public Button BtnLockedItem
	{
		get
		{
			return _BtnLockedItem;
		}
	}
}
public class UIIHedTowers : UIIHedGroupDB
{
	private GameObject _DronerItem;

	private bool _isInitialized;

	protected override void OnEnable()
	{
		if (_isInitialized)
		{
			base.OnEnable();
			// The Droner entry is shown only when enemyManager.IsSpring. The loop below toggles
			// only the buttons inside entries, so this visibility is kept.
			_DronerItem.SetActive(GameLogic.instance.enemyManager.IsSpring);
			for (int i = 0; i < _ItemDBArray.Length; i++)
			{
				if (_ItemDBArray[i] != _Template)
				{
					bool unlocked = GameLogic.instance.player.structures.IsStructureUnlocked((TowerSettings)_ItemDBArray[i].Settings);
					_ItemDBArray[i].BtnItem.gameObject.SetActive(unlocked);
					_ItemDBArray[i].BtnLockedItem.gameObject.SetActive(!unlocked);
				}
			}
		}
	}

	public override void Init(UIIHeadWindow IHedWindow)
	{
		base.Init(IHedWindow);
		for (int i = 0; i < _ItemDBArray.Length; i++)
		{
			// This matches by == against the resolved settings that base.Init stored on each
			// entry.
			if (_ItemDBArray[i].Settings == GameLogic.instance.gameSettings.Tower(EStructure.Droner))
			{
				_DronerItem = _ItemDBArray[i].gameObject;
			}
		}
		_isInitialized = true;
	}
}
