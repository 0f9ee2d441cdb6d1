/*
 * Runs the main-menu save and load window, which lists an autosave slot, a quicksave slot and
 * regular saves cloned from an inactive template under one parent. While saving is allowed, an
 * extra empty slot in that list stands for a new save. Init hooks up the buttons and the
 * autosave-interval dropdown, then builds items from the SaveManager headers, newest first.
 * Turning an item's toggle on stores it in _SelectedSaveGame and sets which buttons are usable.
 * The save, load, delete and rename buttons open dialogs whose callbacks call SaveManager, then
 * refresh the sprites and the save count. OpenWindow and CloseWindow drive the Animator and
 * register the cancel-key handler, and OnCloseWindowExit finishes the hide.
 */
using System;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


/// <summary>
/// Powered by GameLogic
/// Deps: MainMenuUIManager
/// </summary>
[RequireComponent(typeof(Animator))]
public class SaveLoadWindowManager : MainMenuUIWindow
{
	#region Structs

	/// <summary>
	/// One sprite pair per difficulty. _DifSpriteArray is indexed by the difficulty cast to int.
	/// Items show normal while their toggle is off and selected while it is on.
	/// </summary>
	[Serializable]
	private struct DifficultySprite
	{
		public Sprite normal;
		public Sprite selected;
	}

	#endregion



	#region Variables

	/// <summary>
	/// Limit on regular saves. The parent's childCount also includes the inactive template and,
	/// when present, the empty slot, so checks take one or two off childCount.
	/// </summary>
	private const int MAX_SAVES = 30;

	/// <summary>
	/// Clicking it turns off every toggle in _ToggleGroup. For items in that group, this runs the
	/// selection handler with isOn false and clears the selection.
	/// </summary>
	[SerializeField]
	private Button _Window;

	[SerializeField]
	private ToggleGroup _ToggleGroup;

	[SerializeField]
	private GameObject _ClosedWindow;

	[SerializeField]
	private Button _BtnClose;

	[SerializeField]
	private Button _BtnSave;

	[SerializeField]
	private Button _BtnLoad;

	[SerializeField]
	private Button _BtnDelete;

	[SerializeField]
	private Button _BtnRename;

	[Header("Save Games")]

	[SerializeField]
	private AutoSaveItem _AutoSave;

	[SerializeField]
	private QuickSaveItem _QuickSave;

	[SerializeField]
	private SaveGameItem _SaveTemplate;

	[SerializeField]
	private TextMeshProUGUI _TxtSaveGameCount;
 
	[SerializeField]
	private DifficultySprite[] _DifSpriteArray;

	[SerializeField]
	private Sprite _EmptySprite;

	[Header("Popups")]

	[SerializeField]
	private PrefabInstantiator _AutoSaveInstantiator;

	[SerializeField]
	[Tooltip("Toggle where the dropdown popup will be shown.")]
	private Toggle _TglAutoSaveDropdown;

	[SerializeField]
	[Tooltip("Time in minutes. Use negative value if you want to disable auto save.")]
	private int[] _AutoSaveIntervals = { 5, 10, 20, 30, -1 };

	[SerializeField]
	private TextMeshProUGUI _AutoSaveDropdownLable;

	/// <summary>
	/// Replaces a profile interval of 0, which Init treats as not yet set.
	/// </summary>
	[SerializeField]
	private int _defaultSaveInterval = 10;



	private Animator _Animator;

	private MainMenuUIManager _UIManager;

	/// <summary>
	/// Item whose toggle is on. It is null when nothing is chosen or only the empty slot is, and
	/// then a save creates a new entry.
	/// </summary>
	private SaveGameItem _SelectedSaveGame;

	/// <summary>
	/// Set while the close animation plays, so a second CloseWindow call does not restart it.
	/// </summary>
	private bool _windowClosing;

	private DropdownPopup _AutoSaveDropdown;

	#endregion



	#region Properties

	private string NoBinding
	{
		get
		{
			return ScriptLocalization.Get("MainMenu/NoBinding");
		}
	}

	/// <summary>
	/// Set at the start of Init. Before that, SaveGameExists returns false and OnEnable does
	/// nothing.
	/// </summary>
	private bool isInitialized;

	SaveManager _SaveManager;

	public bool SaveGameExists
	{
		get
		{
			if (!isInitialized)
			{
				return false;
			}

			if (_QuickSave.Header.isUsed || _AutoSave.Header.isUsed)
			{
				return true;
			}

			// Counts children of the list parent, including the inactive template.
			int count = _SaveTemplate.transform.parent.childCount;

			// One child means only the template, and two with an empty slot means the template
			// plus that slot. With 3 children, at least one real save exists.
			if (count == 1 || (count == 2 && _EmptyTemplate))
			{
				return false;
			}

			return true;
		}
	}

	/// <summary>
	/// Returns the newest used header across quicksave, autosave and the listed items, or null if
	/// none is used. Because the test is &gt;= 0, a tie goes to the header checked later: list
	/// items over autosave over quicksave.
	/// </summary>
	public SaveGameHeader GetLastSaveGameHeader
	{
		get
		{
			SaveGameHeader lastHeader = null;

			if (_QuickSave.Header.isUsed)
			{
				if (lastHeader == null || DateTime.Compare(_QuickSave.Header.Date, lastHeader.Date) >= 0)
				{
					lastHeader = _QuickSave.Header;
				}
			}

			if (_AutoSave.Header.isUsed)
			{
				if (lastHeader == null || DateTime.Compare(_AutoSave.Header.Date, lastHeader.Date) >= 0)
				{
					lastHeader = _AutoSave.Header;
				}
			}

			int count = _SaveTemplate.transform.parent.childCount;

			for (int i = 0; i < count; i++)
			{
				Transform t = _SaveTemplate.transform.parent.GetChild(i);

				// Skips the inactive template and the empty slot, neither of which holds a save.
				if (t.gameObject.activeSelf)
				{
					SaveGameItem item = t.GetComponent<SaveGameItem>();

					if (item != null && item != _EmptyTemplate && item.Header.isUsed)
					{
						if (lastHeader == null || DateTime.Compare(item.Header.Date, lastHeader.Date) >= 0)
						{
							lastHeader = item.Header;
						}
					}
				}
			}

			return lastHeader;
		}
	}

	#endregion

	/// <summary>
	/// Blank slot appended to the list for creating a new save. It is null when saving is not
	/// allowed or the list is full.
	/// </summary>
	SaveGameItem _EmptyTemplate;

	#region Init
	public override void Init(MainMenuUIManager Manager)
	{
		isInitialized = true;

		_UIManager = Manager;
		_SaveManager = _UIManager.Logic.LogicMain.Save;
		_Animator = GetComponent<Animator>();

		if (_Window != null && _ToggleGroup != null)
		{
			_Window.onClick.AddListener(_ToggleGroup.SetAllTogglesOff);
		}

		// The template only serves as a clone source, so it stays inactive. Loops skip it through
		// activeSelf.
		if (_SaveTemplate != null)
		{
			_SaveTemplate.gameObject.SetActive(false);
		}

		if (_AutoSaveInstantiator != null)
		{
			_AutoSaveDropdown = _AutoSaveInstantiator.InstantiatePrefab().GetComponent<DropdownPopup>();
		}

		if (_BtnClose != null)
		{
			_BtnClose.onClick.AddListener(OnCloseClick_Handler);
		}

		if (_BtnSave != null)
		{
			_BtnSave.onClick.AddListener(OnSaveClick_Handler);
		}

		if (_BtnLoad != null)
		{
			_BtnLoad.onClick.AddListener(OnLoadClick_Handler);
		}

		if (_BtnDelete != null)
		{
			_BtnDelete.onClick.AddListener(OnDeleteClick_Handler);
		}

		if (_BtnRename != null)
		{
			_BtnRename.onClick.AddListener(OnRenameClick_Handler);
		}

		if (_AutoSaveDropdown != null && _AutoSaveIntervals != null)
		{
			_AutoSaveDropdown.Init(_TglAutoSaveDropdown, _AutoSaveDropdownLable,0.0f, 10.0f);
			if (_AutoSaveIntervals.Length > 0)
			{
				string[] intervals = new string[_AutoSaveIntervals.Length];

				// A stored interval of 0 counts as unset and is replaced by _defaultSaveInterval
				// before the lookup.
				if (_UIManager.Logic.Profile.autoSaveInterval == 0)
				{
					_UIManager.Logic.Profile.autoSaveInterval = _defaultSaveInterval;
				}
				int profileValueIndex = 0;
				bool valueFound = false;
				// Finds the entry that matches the profile. With { 5, 10, 20, 30, -1 } and a
				// profile of 10, profileValueIndex becomes 1. Positive entries get a minute label
				// and negative ones get the disabled label.
				for (int i = 0; i < _AutoSaveIntervals.Length; i++)
				{
					if (_AutoSaveIntervals[i] == _UIManager.Logic.Profile.autoSaveInterval)
					{
						profileValueIndex = i;
						valueFound = true;
					}
					
					if (_AutoSaveIntervals[i] >= 1)
					{
						intervals[i] = string.Format("{0} {1}", _AutoSaveIntervals[i].ToString(), ScriptLocalization.Get("Common/MinuteShort"));
					}
					else
					if (_AutoSaveIntervals[i] < 0)
					{
						intervals[i] = ScriptLocalization.Get("MainMenu/Disabled");
					}
				}

				// If the profile holds a value that is not in the list, it is reset to the first
				// entry, which matches the index 0 the dropdown starts on.
				if (valueFound == false)
				{
					_UIManager.Logic.Profile.autoSaveInterval = _AutoSaveIntervals[0];
				}

				_AutoSaveDropdown.GenerateDropdownItems(intervals, profileValueIndex);
				_AutoSaveDropdown.OnDropdownValueChanged += OnDropdownValueChanged_Handler;
			}
			else
			{
				Log.LogWarning("Auto save interval list shouldn't be empty.");
			}
		}

		if (_AutoSave != null)
		{
			_AutoSave.GetComponent<Toggle>().onValueChanged.AddListener(delegate (bool isOn)
			{
				OnSaveGameValueChanged_Handler(_AutoSave, isOn);
			});
		}

		if (_QuickSave != null)
		{
			_QuickSave.GetComponent<Toggle>().onValueChanged.AddListener(delegate (bool isOn)
			{
				OnSaveGameValueChanged_Handler(_QuickSave, isOn);
			});
		}

		// Iniciar los GameObject.
		SaveGameHeader[] saveGameInfoArray = _SaveManager.GetSaveGameHeaderArray();

		// The negated comparison sorts newest first. Each CreateSaveGameItem call appends at the
		// end of the parent, so the list shows the newest save at the top.
		Array.Sort(saveGameInfoArray, delegate (SaveGameHeader Header1, SaveGameHeader Header2)
		{
			return -Header1.Date.CompareTo(Header2.Date);
		});

		// The autosave and quicksave files fill their fixed slots by filename, and every other
		// header becomes a listed item.
		for (int i = 0; i < saveGameInfoArray.Length; i++)
		{
			if (saveGameInfoArray[i].filename == SaveManager.AUTO_SAVE_FILENAME)
			{
				_AutoSave.Header = saveGameInfoArray[i];
			}
			else
			if (saveGameInfoArray[i].filename == SaveManager.QUICK_SAVE_FILENAME)
			{
				_QuickSave.Header = saveGameInfoArray[i];
			}
			else
			{
				CreateSaveGameItem(saveGameInfoArray[i], true, true);
			}
		}

		UpdateDifficultySprites();

		_UIManager.Logic.OnShowMainMenu += UpdateAutoQuickSave;

		// Init leaves the window hidden with the closed placeholder shown. OnDisable has nothing
		// to remove yet, because no empty slot exists at this point.
		gameObject.SetActive(false);
		_ClosedWindow.SetActive(true);
	}
	#endregion

	void OnEnable()
	{
		if (!isInitialized)
		{
			return;
		}

		// Clears any selection left over from the last time the window was open.
		if (_SelectedSaveGame != null)
		{
			_SelectedSaveGame.GetComponentInChildren<Toggle>().isOn = false;
		}

		if (_BtnSave != null)
		{
			_BtnSave.interactable = _UIManager.Logic.CanSave;

			// childCount <= MAX_SAVES means fewer than MAX_SAVES saves. For example, 29 saves plus
			// the template give 30 children, so an empty slot is added, preselected, and becomes
			// the 31st child.
			if (_BtnSave.interactable && _SaveTemplate.transform.parent.childCount <= MAX_SAVES)
			{
				_EmptyTemplate = CreateSaveGameItem(null, false, true);
				_EmptyTemplate.GetComponentInChildren<Toggle>().isOn = true;
				UpdateDifficultySprites();
			}
		}
	}

	void OnDisable()
	{
		// Removes the empty slot on hide so the next OnEnable can build a fresh one based on
		// whether saving is allowed then.
		if (_EmptyTemplate != null)
		{
			DestroySaveGameItem(_EmptyTemplate, false);
			_EmptyTemplate = null;
		}
	}

	/// <summary>
	/// Called each time the main menu is shown. Refreshes the fixed slots from SaveManager's
	/// current headers and reruns the selection handler for a slot that is on, so its sprite and
	/// buttons follow the new header.
	/// </summary>
	private void UpdateAutoQuickSave()
	{
		if (_AutoSave != null)
		{
			var loadedAutosave = _SaveManager.AutoSaveHeader;
			if (loadedAutosave != null)
			{
				_AutoSave.Header = loadedAutosave;
				if (_AutoSave.GetComponent<Toggle>().isOn)
				{
					OnSaveGameValueChanged_Handler(_AutoSave, true);
				}
			}
		}

		if (_QuickSave != null)
		{
			var loadedQuicksave = _SaveManager.QuickSaveHeader;
			if (loadedQuicksave != null)
			{
				_QuickSave.Header = loadedQuicksave;
				if (_QuickSave.GetComponent<Toggle>().isOn)
				{
					OnSaveGameValueChanged_Handler(_QuickSave, true);
				}
			}
		}
	}

	public override void OpenWindow()
	{
		_windowClosing = false;

		gameObject.SetActive(true);
		_ClosedWindow.SetActive(false);

		// Evaluates the animator at once after activation, so the first drawn frame already
		// reflects its current state.
		_Animator.Update(0.0f);

		MainMenuUIManager.KeyDownControlAdd(InputControl);

		if (InputManager.IsInitialized)
		{
			// Builds the quicksave shortcut text by joining key names with "+". For example,
			// LeftControl then F5 gives "(LeftControl+F5)". A KeyCode.None anywhere replaces the
			// whole text with the no-binding label.
			KeyCode[] QuickSaveKeyBindings = InputManager.LookupBinding(EKeyBinding.QuickSave).KeyCodeArray;
			if (QuickSaveKeyBindings.Length == 0)
			{
				_QuickSave.TxtShortcut = "(" + NoBinding + ")";
			}
			else
			{
				string CompleteBinding = string.Empty;

				for (int i = 0; i < QuickSaveKeyBindings.Length; i++)
				{
					if (QuickSaveKeyBindings[i] == KeyCode.None)
					{
						CompleteBinding = NoBinding;
						break;
					}

					if (!string.IsNullOrEmpty(CompleteBinding))
					{
						CompleteBinding += "+";
					}
					CompleteBinding += QuickSaveKeyBindings[i].ToString();
				}

				_QuickSave.TxtShortcut = "(" + CompleteBinding + ")";
			}
		}
	}

	public override void ResetWindow()
	{
		_windowClosing = false;

		MainMenuUIManager.KeyDownControlRemove(InputControl);

		_ClosedWindow.SetActive(true);
		gameObject.SetActive(false);
	}

	public override void CloseWindow()
	{
		if (_windowClosing)
		{
			return;
		}

		_windowClosing = true;

		MainMenuUIManager.KeyDownControlRemove(InputControl);

		float normalizedTime;
		AnimatorStateInfo state = _Animator.GetCurrentAnimatorStateInfo(0);
		normalizedTime = state.normalizedTime;

		// Starts the reverse clip at the mirrored point. If opening reached 0.3 of its length,
		// closing starts at 0.7, so the window tweens back from where it is. Values past 1 clamp
		// to 0.
		float tweenBackTime = Mathf.Max(1.0f - normalizedTime, 0.0f);
		int currentClipHash = _Animator.GetCurrentAnimatorStateInfo(0).shortNameHash;

		// Only the open and fade-in states have a reverse clip here. In any other state nothing is
		// played, and _windowClosing stays set until OnCloseWindowExit, OpenWindow or ResetWindow
		// clears it.
		if (currentClipHash == openWindowClip)
		{
			_Animator.Play(closeWindowClip, 0, tweenBackTime);
		}
		else
		if (currentClipHash == fadeInContent)
		{
			_Animator.Play(fadeOutContent, 0, tweenBackTime);
		}
	}

	private SaveGameItem CreateSaveGameItem(SaveGameHeader Header, bool connectValueChanged, bool connectMouseButtonDown)
	{
		//Save game item instantiation:
		if (_SaveTemplate != null)
		{
			// Clones the template into the same parent. The clone becomes the last child, and
			// callers move it with SetSiblingIndex when it must appear first.
			SaveGameItem Item = Instantiate<SaveGameItem>(_SaveTemplate, _SaveTemplate.transform.parent);
			Item.gameObject.SetActive(true);

			if (Header != null)
			{
				Item.Header = Header;

				if (Header.isUsed)
				{
					// A used header gets its difficulty sprite, and a null or unused header gets
					// _EmptySprite. The empty slot is created without a value-changed listener, so
					// selecting it only clears _SelectedSaveGame when the previously selected
					// item's toggle turns off.
					Item.DifficultySprite = !Item.SaveGameToggle.isOn ? _DifSpriteArray[(int)Item.Header.Difficulty].normal : _DifSpriteArray[(int)Item.Header.Difficulty].selected;
				}
				else
				{
					Item.DifficultySprite = _EmptySprite;
				}
			}
			else
			{
				Item.DifficultySprite = _EmptySprite;
			}

			if (connectValueChanged)
			{
				Item.SaveGameToggle.onValueChanged.AddListener(delegate (bool isOn)
				{
					OnSaveGameValueChanged_Handler(Item, isOn);
				});
			}

			if (connectMouseButtonDown)
			{
				Item.OnMouseButtonDown += SaveGameItem_OnMouseButtonDown_Handler;
			}

			return Item;
		}

		return null;
	}

	private void DestroySaveGameItem(SaveGameItem SaveGame, bool dontDestroyOnLoad)
	{
		if (SaveGame != null)
		{
			// SetParent(null) removes the item from the parent's childCount at once, while Destroy
			// only takes effect later in the frame. This lets UpdateDifficultySprites count
			// correctly right after a delete. Without detaching, the count must be adjusted by
			// hand, as is done for the empty slot.
			if (dontDestroyOnLoad)
			{
				// Move child to scene before destroying parent:
				SaveGame.transform.SetParent(null);
				DontDestroyOnLoad(SaveGame.gameObject);
			}

			SaveGame.OnMouseButtonDown -= SaveGameItem_OnMouseButtonDown_Handler;
			Destroy(SaveGame.gameObject);
		}
	}

	private void InputControl()
	{
		if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("ButtonB"))
		{
			CloseWindow();
		}
	}

	/// <summary>
	/// Refreshes every sprite and then keeps the empty slot consistent with the limit. The empty
	/// slot is dropped when there are more than MAX_SAVES children besides the template, and one is
	/// added when saving is allowed and there is room.
	/// </summary>
	private void UpdateDifficultySprites()
	{
		//Sprites:
		if (_AutoSave.Header.isUsed)
		{
			_AutoSave.DifficultySprite = !_AutoSave.SaveGameToggle.isOn ? _DifSpriteArray[(int)_AutoSave.Header.Difficulty].normal : _DifSpriteArray[(int)_AutoSave.Header.Difficulty].selected;
		}
		else
		{
			_AutoSave.DifficultySprite = _EmptySprite;
		}
		if (_QuickSave.Header.isUsed)
		{
			_QuickSave.DifficultySprite = !_QuickSave.SaveGameToggle.isOn ? _DifSpriteArray[(int)_QuickSave.Header.Difficulty].normal : _DifSpriteArray[(int)_QuickSave.Header.Difficulty].selected;
		}
		else
		{
			_QuickSave.DifficultySprite = _EmptySprite;
		}
		if (_SaveTemplate != null)
		{
			Transform Parent = _SaveTemplate.transform.parent;
			int numberOfSaveSlots = Parent.childCount;
			for (int i = 0; i < numberOfSaveSlots; i++)
			{
				Transform t = Parent.GetChild(i);

				if (t.gameObject.activeSelf)
				{
					SaveGameItem item = t.GetComponent<SaveGameItem>();

					if (item != null && item.Header.isUsed)
					{
						item.DifficultySprite = !item.SaveGameToggle.isOn ? _DifSpriteArray[(int)item.Header.Difficulty].normal : _DifSpriteArray[(int)item.Header.Difficulty].selected;
					}
					else
					{
						item.DifficultySprite = _EmptySprite;
					}
				}
			}
			
			if (_EmptyTemplate != null)
			{
				// Here the empty slot is still a child, so one is taken off the local count by
				// hand. For example, 30 saves plus the template and the empty slot give 32
				// children, and since 31 > 30 the slot goes.
				if (numberOfSaveSlots - 1 > MAX_SAVES)
				{
					DestroySaveGameItem(_EmptyTemplate, false);
					numberOfSaveSlots--;
					_EmptyTemplate = null;
				}
			}
			else
			if (_BtnSave.interactable && numberOfSaveSlots - 1 < MAX_SAVES)
			{
				_EmptyTemplate = CreateSaveGameItem(null, false, true);
				numberOfSaveSlots++;
			}

			if (_TxtSaveGameCount != null)
			{
				// Shows the number of real saves. With an empty slot, the template and that slot
				// are subtracted, so 31 children shows (29/30). Without one, only the template is
				// subtracted.
				_TxtSaveGameCount.text = string.Format("({0}/{1})", _EmptyTemplate != null ? numberOfSaveSlots - 2 : numberOfSaveSlots - 1, MAX_SAVES);
			}
		}
	}

	private void SaveGameOnSelectedSaveGameItem(string saveName = "", bool showDialog = true)
	{
		if (!_UIManager.Logic.CanSave)
		{
			return;
		}

		// Nothing is selected and there is no empty slot, while the children (template included)
		// exceed MAX_SAVES. In that case the list is full and no new entry can be made.
		if (_SelectedSaveGame == null && _EmptyTemplate == null && _SaveTemplate.transform.parent.childCount > MAX_SAVES)
		{
			_UIManager.ShowMessageBox(ScriptLocalization.Get("Dialog/SaveSlotsFull"), ScriptLocalization.Get("Dialog/Confirm"));
			return;
		}

		bool isAutoSave = _SelectedSaveGame == _AutoSave;
		bool isQuickSave = _SelectedSaveGame == _QuickSave;

		if (_SelectedSaveGame != null)
		{
			// Fixed slots always save under their displayed name. A regular item keeps a
			// caller-given name, or otherwise prefills its existing name.
			if (isAutoSave || isQuickSave)
			{
				saveName = _SelectedSaveGame.DisplayedName;
			}
			else
			if (string.IsNullOrEmpty(saveName))
			{
				saveName = _SelectedSaveGame.Header.isUsed ? _SelectedSaveGame.Header.saveName : string.Empty;
			}
		}
		
		// Asks for overwrite confirmation for a used fixed slot or any selected regular item. A
		// null selection means a new save.
		bool canOverWrite = (_SelectedSaveGame != null) &&
							((isAutoSave && _AutoSave.Header.isUsed) || (isQuickSave && _QuickSave.Header.isUsed) || (!isQuickSave && !isAutoSave));

		if (showDialog)
		{
			_UIManager.SetupInputBox(!isAutoSave && !isQuickSave, 24, ScriptLocalization.Get("Dialog/EnterNamePlaceholder"), saveName);
			// The {[MAT]} and {[ENDMAT]} placeholders in the localized text are swapped for
			// TextMeshPro material tags around the highlighted part. The dialog result goes to
			// OnGameSaved_Handler.
			_UIManager.ShowInputBox(canOverWrite ? ScriptLocalization.Get("Dialog/ConfirmOverwrite").Replace("{[MAT]}", "<material=\"Gidole Orange Glow\">").Replace("{[ENDMAT]}", "</material>") : ScriptLocalization.Get("Dialog/SaveName"), ScriptLocalization.Get("Dialog/Save"), ScriptLocalization.Get("Dialog/Cancel"), OnGameSaved_Handler);
		}
		else
		{
			OnGameSaved_Handler(true, saveName);
		}
	}

	#region Event Handlers
	private void OnCloseClick_Handler()
	{
		CloseWindow();
	}

	private void OnSaveClick_Handler()
	{
		SaveGameOnSelectedSaveGameItem("", true);
	}

	/// <summary>
	/// Loading is only enabled for a used selection. With unsaved progress, the load waits for the
	/// yes/no box to call OnContinue_Handler.
	/// </summary>
	private void OnLoadClick_Handler()
	{
		//Load save?
		if (_UIManager.Logic.UnsavedProgress)
		{
			string confirmLoad = ScriptLocalization.Get("Dialog/ConfirmLoad");
			string unsavedProgressLost = ScriptLocalization.Get("Dialog/UnsavedProgressLost").Replace("{[MAT]}", "<material=\"Gidole Orange Glow\">").Replace("{[ENDMAT]}", "</material>");

			_UIManager.ShowMessageBox(string.Format("{0} {1}", unsavedProgressLost, confirmLoad), ScriptLocalization.Get("Dialog/Yes"), ScriptLocalization.Get("Dialog/No"), OnContinue_Handler);
		}
		else
		{
			CloseWindow();
			_SaveManager.LoadGame(_SelectedSaveGame.Header);
		}
	}

	private void OnDeleteClick_Handler()
	{
		//Delete save?
		string name;

		if (_SelectedSaveGame == _AutoSave || _SelectedSaveGame == _QuickSave)
		{
			name = _SelectedSaveGame.DisplayedName;
		}
		else
		{
			name = _SelectedSaveGame.Header.saveName;
		}
		// Reuses the input box as a delete confirmation that shows the save's name. The first
		// argument is false here, and only a confirmed result reaches OnGameDeleted_Handler.
		_UIManager.SetupInputBox(false, 24, "", name);
		_UIManager.ShowInputBox(ScriptLocalization.Get("Dialog/ConfirmSaveDelete").Replace("{[MAT]}", "<material=\"Gidole Orange Glow\">").Replace("{[ENDMAT]}", "</material>"), ScriptLocalization.Get("Dialog/Yes"), ScriptLocalization.Get("Dialog/No"), OnGameDeleted_Handler);
	}

	private void OnRenameClick_Handler()
	{
		_UIManager.SetupInputBox(true, 24, ScriptLocalization.Get("Dialog/EnterNamePlaceholder"), _SelectedSaveGame.Header.saveName);
		_UIManager.ShowInputBox(ScriptLocalization.Get("Dialog/EnterName"), ScriptLocalization.Get("Dialog/Confirm"), ScriptLocalization.Get("Dialog/Cancel"), OnGameRenamed_Handler);
	}

	private void OnDropdownValueChanged_Handler(int i)
	{
		// The dropdown index matches the label array built in Init, so it maps straight back to
		// _AutoSaveIntervals. The choice is stored in the profile, and the running game, if there
		// is one, applies it.
		_UIManager.Logic.Profile.autoSaveInterval = _AutoSaveIntervals[i];
		_UIManager.Logic.Profile.Save();
		if (GameLogic.instanceExists)
		{
			GameLogic.instance.UpdateAutoSave();
		}
	}

	private void OnSaveGameValueChanged_Handler(SaveGameItem SaveGame, bool isOn)
	{
		// A null item, passed after a regular save is deleted, disables every item-based button
		// and clears the selection.
		if (SaveGame == null)
		{
			_BtnDelete.interactable = false;
			_BtnLoad.interactable = false;
			_BtnRename.interactable = false;

			_SelectedSaveGame = null;

			return;
		}

		if (isOn)
		{
			if (SaveGame.Header != null && SaveGame.Header.isUsed)
			{
				SaveGame.DifficultySprite = _DifSpriteArray[(int)SaveGame.Header.Difficulty].selected;
			}
			else
			{
				SaveGame.DifficultySprite = _EmptySprite;
			}

			// Only used saves can be loaded or deleted. Renaming is refused for the fixed autosave
			// and quicksave slots.
			_BtnDelete.interactable = SaveGame.Header.isUsed;
			_BtnLoad.interactable = SaveGame.Header.isUsed;
			_BtnRename.interactable = SaveGame != _QuickSave && SaveGame != _AutoSave;

			_SelectedSaveGame = SaveGame;
		}
		else
		{
			if (SaveGame.Header != null && SaveGame.Header.isUsed)
			{
				SaveGame.DifficultySprite = _DifSpriteArray[(int)SaveGame.Header.Difficulty].normal;
			}
			else
			{
				SaveGame.DifficultySprite = _EmptySprite;
			}

			_BtnDelete.interactable = false;
			_BtnLoad.interactable = false;
			_BtnRename.interactable = false;

			_SelectedSaveGame = null;
		}
	}

	/// <summary>
	/// State of the last single click, kept so that a second click on the same item can be tested
	/// as a double click.
	/// </summary>
	private SaveGameItem mouseButtonDownSaveGame = null;
	private float mouseButtonDownTime = 0.0f;
	private Vector3 mouseButtonDownPosition = Vector3.zero;

	private void SaveGameItem_OnMouseButtonDown_Handler(SaveGameItem saveGame, PointerEventData eventData)
	{
		if (_UIManager.Logic.CanSave)
		{
			Vector2 mousePos = eventData.position;
			// This local shadows the field. The this-qualified field holds the previous click's
			// time for the comparison below.
			float mouseButtonDownTime = Time.unscaledTime;

			if (saveGame == mouseButtonDownSaveGame && InputManager.IsMouseButtonDoubleClick(mouseButtonDownPosition, this.mouseButtonDownTime, mousePos, mouseButtonDownTime))
			{
				// The stored click is cleared so that a third click starts a new pair instead of
				// counting as another double click.
				mouseButtonDownSaveGame = null;
				mouseButtonDownPosition = Vector3.zero;
				this.mouseButtonDownTime = 0.0f;

				saveGame.GetComponent<Toggle>().isOn = true;

				// Double-clicking an unused slot saves at once under a generated name. The
				// population part is in thousands: 12,345 becomes 12 through the int cast, giving
				// "...12K". A used slot opens the overwrite dialog instead.
				if (!saveGame.Header.isUsed)
				{
					string name = string.Format("{0} {1}K", ExtensionMethods.SecondsToDigitime(GameLogic.instance.playTime / 60.0d), (int)(GameLogic.instance.player.resources.population / 1000f));
					SaveGameOnSelectedSaveGameItem(name, false);
				}
				else
				{
					SaveGameOnSelectedSaveGameItem("", true);
				}
			}
			else
			{
				mouseButtonDownSaveGame = saveGame;
				mouseButtonDownPosition = mousePos;
				this.mouseButtonDownTime = mouseButtonDownTime;
			}
		}
	}

	private void OnGameSaved_Handler(bool confirmed, string name)
	{
		if (confirmed)
		{
			// No selection means the empty slot was chosen, so a new item with a blank header is
			// made and selected before data is written into it.
			bool isNew = _SelectedSaveGame == null;

			if (isNew)
			{
				//It means that it's a new save.
				SaveGameItem newItem = CreateSaveGameItem(new SaveGameHeader(), true, true);
				newItem.GetComponent<Toggle>().isOn = true;
				_SelectedSaveGame = newItem;
			}

			// Guardar datos:
			_SelectedSaveGame.SaveGame(!string.IsNullOrEmpty(name) ? name : ScriptLocalization.Get("MainMenu/SaveGame"), (int)GameLogic.instance.playTime, GameLogic.instance.difficulty);

			OnSaveGameValueChanged_Handler(_SelectedSaveGame, true);

			_UIManager.Logic.LogicMain.ShowSavingGameScreen(ScriptLocalization.Get("GameSaving"));

			// Guardar archivo:
			if (isNew)
			{
				//It's a new save.
				//Generate a unique file name
				_SelectedSaveGame.Header = _SaveManager.NewSaveGame(_SelectedSaveGame.Header);

				// Moves the saved item to the top to keep the newest-first order, then recounts,
				// which may remove the empty slot once the limit is reached.
				_SelectedSaveGame.transform.SetSiblingIndex(0);
				UpdateDifficultySprites();
			}
			else
			{
				// The fixed slots use SaveManager's autosave and quicksave calls, and their
				// returned headers replace the items' headers.
				if (_SelectedSaveGame == _AutoSave)
				{
					_AutoSave.Header = _SaveManager.AutoSave();
				}
				else
				if (_SelectedSaveGame == _QuickSave)
				{
					_QuickSave.Header = _SaveManager.QuickSave();
				}
				else
				{
					//Load and rewrite save...
					_SelectedSaveGame.Header = _SaveManager.RewriteSaveGame(_SelectedSaveGame.Header);
					_SelectedSaveGame.transform.SetSiblingIndex(0);
					UpdateDifficultySprites();
				}
			}

			// Runs after every confirmed save path, so a later load no longer warns about lost
			// progress.
			_UIManager.Logic.UnsetUnsavedProgress();
		}
	}

	private void OnGameRenamed_Handler(bool confirmed, string name)
	{
		if (confirmed)
		{
			// An empty name falls back to the localized default save name. The item is renamed
			// first, and its header is then passed to SaveManager to store the change.
			_SelectedSaveGame.Rename(!string.IsNullOrEmpty(name) ? name : ScriptLocalization.Get("MainMenu/SaveGame"));

			_SaveManager.RenameSaveGame(_SelectedSaveGame.Header);
		}
	}

	private void OnGameDeleted_Handler(bool confirmed, string name)
	{
		if (confirmed)
		{
			// Borrar archivo:
			_SaveManager.DeleteSaveGame(_SelectedSaveGame.Header);

			// Borrar datos:
			if (_SelectedSaveGame == _AutoSave || _SelectedSaveGame == _QuickSave)
			{
				// The fixed slots stay in place and are only cleared. Regular items are removed
				// from the list and the selection is dropped.
				_SelectedSaveGame.DeleteGame();
			}
			else
			{
				DestroySaveGameItem(_SelectedSaveGame, true);
				_SelectedSaveGame = null;
			}

			// Recomputes the buttons for what remains selected: a null selection disables them,
			// and a cleared fixed slot follows its header's isUsed state. The recount and the
			// manager's continue-button refresh follow.
			OnSaveGameValueChanged_Handler(_SelectedSaveGame, true);
			UpdateDifficultySprites();
			_UIManager.UpdateContinueButton();
		}
	}

	/// <summary>
	/// Callback of the unsaved-progress box. Loading goes ahead only on yes.
	/// </summary>
	private void OnContinue_Handler(bool confirmed)
	{
		if (confirmed)
		{
			CloseWindow();
			_SaveManager.LoadGame(_SelectedSaveGame.Header);
		}
	}
	#endregion

	/// <summary>
	/// Last step of a close. It hides the window, shows the closed placeholder, tells the manager,
	/// and clears _windowClosing so the next CloseWindow is accepted.
	/// </summary>
	private void OnCloseWindowExit()
	{
		gameObject.SetActive(false);
		_ClosedWindow.SetActive(true);

		_UIManager.WindowClosed(this);
		_windowClosing = false;
	}
}
