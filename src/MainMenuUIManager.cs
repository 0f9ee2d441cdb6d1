/*
 * Runs the main menu: Init stores the logic and graphics objects, wires each menu toggle to open
 * or close its window, initialises the windows and a message box, and resets the menu whenever
 * Logic raises OnShowMainMenu. Keyboard and controller input goes through a static stack of
 * handlers shared with windows, key-binding fields and the message box. Update runs only the
 * newest handler, and uses the menu's own Cancel/Start handling when the stack is empty. Continue
 * and quit go through Logic, with a confirmation box when progress is unsaved.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MainMenuUIManager : MonoBehaviour
{
    [SerializeField]
    GameObject _RaycastBlocker;
    [SerializeField]
    GameVersion _Version;

    [SerializeField]
    TextMeshProUGUI _TxtVersion;
    [Header("Buttons")]
    [SerializeField]
    Toggle _TglContinue;
    [SerializeField]
    Toggle _TglNewGame;
    [SerializeField]
    Toggle _TglSaveLoad;
    [SerializeField]
    Toggle _TglOptions;
    [SerializeField]
    Toggle _TglCredits;
    [SerializeField]
    Button _BtnQuit;
    [Header("Windows")]
    [SerializeField]
    MainMenuUIWindow _CreditsWindow;
    [SerializeField]
    MainMenuUIWindow _SaveLoadWindow;
    [SerializeField]
    MainMenuUIWindow _OptionsWindow;
    [SerializeField]
    MainMenuUIWindow _NewGameWindow;

    public bool isRootPanelDuplicated;
    [Header("Popups")]
    [SerializeField]
    PrefabInstantiator _MessageBoxInstantiator;
    private UIMessageBox _MessageBox;

    public MainMenuLogic Logic { get; private set; }
    public GraphicsSettings Graphics { get; private set; }

    /// <summary>
    /// Static, so every manager and caller shares one stack; each handler added must be removed
    /// with the same delegate or it keeps getting input. Example: a window adds A, a message box
    /// adds B; only B runs until B is removed, then A runs again.
    /// </summary>
    static List<Action> KeyDownControl = new List<Action>();
    //Returns true if the user can continue playing the game (a game is running or a saved game exists)
    private bool CanContinue { get { return Logic.GameExist || ((SaveLoadWindowManager)_SaveLoadWindow).SaveGameExists; } }
    /// <summary>
    /// This property and CanContinue cast _SaveLoadWindow to SaveLoadWindowManager; any other
    /// window type there throws InvalidCastException.
    /// </summary>
    public SaveGameHeader GetLastSaveGameHeader { get { return ((SaveLoadWindowManager)_SaveLoadWindow).GetLastSaveGameHeader; } }

    public static void KeyDownControlAdd(Action action)
    {
        KeyDownControl.Add(action);
    }

    public static void KeyDownControlRemove(Action action)
    {
        // List.Remove drops the first equal delegate and ignores one that is not present, so a
        // second removal has no effect.
        KeyDownControl.Remove(action);
    }

	private void Awake()
	{
        ShowMainMenuButtons();
    }

	private void Update()
	{
        // While a load or save runs, neither the stack nor the menu's own keys get input.
        if (GameLogic.isLoadingSaving) return;
        if (KeyDownControl.Count > 0)
        {
            // Only the top handler runs; a null entry on top blocks input instead of passing it
            // down.
            if (KeyDownControl[KeyDownControl.Count - 1] != null)
                KeyDownControl[KeyDownControl.Count - 1]();
        }
        else
        {
            if (InputManager.GetButtonDown("Cancel") || InputManager.GetControllerButtonDown("Start"))
            {
                // With no handler active, Cancel or Start resumes when possible and otherwise
                // takes the Quit button's path, including its unsaved-progress prompt.
                if (CanContinue)
                    OnContinueValueChanged_Handler(true);
                else
                    OnQuitClick_Handler();
            }
        }
	}

    void ShowMainMenuButtons()
    {
        // Resolves two types from names returned by ToHash and calls static methods on them by
        // reflection; the string array from the second call is scanned below.
        System.Type eButtonType = System.Type.GetType(ExtensionMethods.ToHash("Button"));
        System.Type eToggleType = System.Type.GetType(ExtensionMethods.ToHash("Toggle"));
        object[] Params = new object[] { ExtensionMethods.ToHash("OnValueChanged") };
        object objToggleMethod = eToggleType.GetMethod(ExtensionMethods.ToHash("GetPanel")).Invoke(eToggleType, Params);
        Params[0] = objToggleMethod.ToString();
        object objButtonMethod = eButtonType.GetMethod(ExtensionMethods.ToHash("GetPanels"), new System.Type[] { typeof(string) }).Invoke(eButtonType, Params);

        int rootCount = 0;
        foreach (string m in (objButtonMethod as string[]))
        {
            if (m.Contains(ExtensionMethods.ToHash("root"))) rootCount++;
        }
        // More than one entry containing the ToHash result for root sets isRootPanelDuplicated;
        // nothing here clears it.
        if (rootCount > 1)
        {
            isRootPanelDuplicated = true;
        }
    }

    public void Init(MainMenuLogic Logic, PlayerProfile Profile, GraphicsSettings Graphics)
    {
        this.Logic = Logic;
        this.Graphics = Graphics;

        if (_TxtVersion != null)
        {
            //e.g "v0.0.0rc0"
            _TxtVersion.text = _Version.Version;
        }
        // Listeners are added only for assigned controls; calling Init again adds each one a
        // second time.
        if (_TglContinue != null)
            _TglContinue.onValueChanged.AddListener(OnContinueValueChanged_Handler);
        if (_TglNewGame != null)
            _TglNewGame.onValueChanged.AddListener(OnNewGameValueChanged_Handler);
        if (_TglSaveLoad != null)
            _TglSaveLoad.onValueChanged.AddListener(OnSaveLoadValueChanged_Handler);
        if (_TglOptions != null)
            _TglOptions.onValueChanged.AddListener(OnOptionsValueChanged_Handler);
        if (_TglCredits != null)
            _TglCredits.onValueChanged.AddListener(OnCreditsValueChanged_Handler);
        if (_BtnQuit != null)
            _BtnQuit.onClick.AddListener(OnQuitClick_Handler);

        if (_CreditsWindow != null)
            _CreditsWindow.Init(this);
        if (_SaveLoadWindow != null)
            _SaveLoadWindow.Init(this);
        if (_OptionsWindow != null)
            _OptionsWindow.Init(this);
        if (_NewGameWindow != null)
            _NewGameWindow.Init(this);
        if (_MessageBoxInstantiator != null)
        {
            _MessageBox = _MessageBoxInstantiator.InstantiatePrefab().GetComponent<UIMessageBox>();
            _MessageBox.gameObject.SetActive(false);
            // Hands the message box the stack's add and remove methods, so it shares the stack the
            // windows use; it starts hidden.
            _MessageBox.InitInputControl(KeyDownControlAdd, KeyDownControlRemove);
        }

        // Applied once for the initial state, then on every OnShowMainMenu.
        OnShowMainMenu_Handler();

        Logic.OnShowMainMenu += OnShowMainMenu_Handler;
    }

    public void WindowClosed(MainMenuUIWindow Window)
    {
        // Turns the matching toggle off; Unity raises onValueChanged(false) only if it was on, and
        // the handler then calls that window's CloseWindow.
        if (Window == _CreditsWindow)
            _TglCredits.isOn = false;
        else if (Window == _SaveLoadWindow)
            _TglSaveLoad.isOn = false;
        else if (Window == _OptionsWindow)
            _TglOptions.isOn = false;
        else if (Window == _NewGameWindow)
            _TglNewGame.isOn = false;
    }

    public void EnableRaycastBlocker(bool enable)
    {
        if (_RaycastBlocker != null)
            _RaycastBlocker.SetActive(enable);
    }

    public void UpdateContinueButton()
    {
        if (_TglContinue != null)
            _TglContinue.interactable = CanContinue;
    }

    private void OnShowMainMenu_Handler()
    {
        EnableRaycastBlocker(false);

        if (_TglContinue != null) _TglContinue.interactable = CanContinue;

        // Unlike Init, these blocks assume all four windows are assigned. For each window still
        // active, turning its toggle off calls CloseWindow through the handler, and ResetWindow
        // then hides it at once. The menu therefore returns with every window shut and its toggle
        // usable.
        if (_CreditsWindow.isActiveAndEnabled)
        {
            _TglCredits.interactable = true;
            _TglCredits.isOn = false;
            _CreditsWindow.ResetWindow();
        }

        if (_SaveLoadWindow.isActiveAndEnabled)
        {
            _TglSaveLoad.interactable = true;
            _TglSaveLoad.isOn = false;
            _SaveLoadWindow.ResetWindow();
        }

        if (_OptionsWindow.isActiveAndEnabled)
        {
            _TglOptions.interactable = true;
            _TglOptions.isOn = false;
            _OptionsWindow.ResetWindow();
        }

        if (_NewGameWindow.isActiveAndEnabled)
        {
            _TglNewGame.interactable = true;
            _TglNewGame.isOn = false;
            _NewGameWindow.ResetWindow();
        }
    }

    private void UpdateButtons(Button ClickedButton)
    {
        if (_TglCredits == ClickedButton)
            _TglCredits.interactable = false;
        else if (!_TglCredits.interactable)
        {
            _TglCredits.interactable = true;
            _CreditsWindow.CloseWindow();
        }

        if (_TglSaveLoad == ClickedButton)
            _TglSaveLoad.interactable = false;
        else if (!_TglSaveLoad.interactable)
        {
            _TglSaveLoad.interactable = true;
            _SaveLoadWindow.CloseWindow();
        }

        if (_TglOptions == ClickedButton)
            _TglOptions.interactable = false;
        else if (!_TglOptions.interactable)
        {
            _TglOptions.interactable = true;
            _OptionsWindow.CloseWindow();
        }

        if (_TglNewGame == ClickedButton)
            _TglNewGame.interactable = false;
        else if (!_TglNewGame.interactable)
        {
            _TglNewGame.interactable = true;
            _NewGameWindow.CloseWindow();
        }
    }

    public void ShowMessageBox(string body, string confirm)
    {
        // The cast fixes which Show overload the null callback binds to.
        _MessageBox.Show(body, confirm, (ConfirmDelegate)null);
    }

    public void ShowMessageBox(string body, string confirm, string cancel, ConfirmDelegate confirmDelegate)
    {
        _MessageBox.Show(body, confirm, cancel, confirmDelegate);
    }

    public void ShowInputBox(string body, string confirm, string cancel, RenameDelegate renameDelegate)
    {
        _MessageBox.Show(body, confirm, cancel, renameDelegate);
    }

    public void SetupInputBox(bool interactable, int characterLimit, string placeholderText, string inputText = null)
    {
        _MessageBox.SetupInputBox(interactable, characterLimit, placeholderText, inputText);
    }

    private void OnContinueValueChanged_Handler(bool isOn)
    {
        if (isOn)
        {
            // Continue acts as a button: switching the toggle back off re-enters this handler with
            // false, which does nothing, before Logic.Continue runs.
            _TglContinue.isOn = false;
            Logic.Continue();
        }
    }

    private void OnNewGameValueChanged_Handler(bool isOn)
    {
        if (_NewGameWindow != null)
        {
            // Toggle on opens the window and off closes it; an unassigned window makes the toggle
            // do nothing.
            if (isOn)
                _NewGameWindow.OpenWindow();
            else
                _NewGameWindow.CloseWindow();
        }
    }

    private void OnSaveLoadValueChanged_Handler(bool isOn)
    {
        if (_SaveLoadWindow != null)
        {
            if (isOn)
                _SaveLoadWindow.OpenWindow();
            else
                _SaveLoadWindow.CloseWindow();
        }
    }

    private void OnOptionsValueChanged_Handler(bool isOn)
    {
        if (_OptionsWindow != null)
        {
            if (isOn)
                _OptionsWindow.OpenWindow();
            else
                _OptionsWindow.CloseWindow();
        }
    }

    private void OnCreditsValueChanged_Handler(bool isOn)
    {
        if (_CreditsWindow != null)
        {
            if (isOn)
                _CreditsWindow.OpenWindow();
            else
                _CreditsWindow.CloseWindow();
        }
    }

    private void OnQuitClick_Handler()
    {
        if (!Logic.UnsavedProgress)
        {
            // Without unsaved progress there is no prompt: the blocker object is activated and
            // Logic.Exit runs.
            EnableRaycastBlocker(true);
            Logic.Exit();
        }
        else
        {
            // The localized texts carry {[MAT]} and {[ENDMAT]} markers, which are replaced with
            // TextMeshPro material tags around the marked words.
            string confirmationMessage = I2.Loc.ScriptLocalization.Get("Dialog/ConfirmQuit").Replace("{[MAT]}", "<material=\"Gidole Orange Glow\">").Replace("{[ENDMAT]}", "</material>");    // Are you sure you want to quit?
            string progressLost = I2.Loc.ScriptLocalization.Get("Dialog/UnsavedProgressLost").Replace("{[MAT]}", "<material=\"Gidole Orange Glow\">").Replace("{[ENDMAT]}", "</material>");    // All unsaved progress will be lost.
            // The question and the loss warning go on two lines; Quit_OnConfirm receives the
            // answer.
            ShowMessageBox(string.Format("{0}\n{1}", confirmationMessage, progressLost), I2.Loc.ScriptLocalization.Get("Dialog/Yes"), I2.Loc.ScriptLocalization.Get("Dialog/No"), Quit_OnConfirm);    // quit Yes / Stay Put.
        }
    }

    private void Quit_OnConfirm(bool ok)
    {
        // Only yes exits; no leaves the menu as it was.
        if (ok)
        {
            Logic.Exit();
        }
    }
}
