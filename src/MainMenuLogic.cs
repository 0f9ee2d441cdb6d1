/*
 * Drives the main menu on top of a MainLogic instance. Init stores the profile, creates graphics
 * settings, shows the menu and initializes the UI manager, after which callers use the methods
 * here to start, continue, switch to or exit a game. Starting or continuing sets an
 * unsaved-progress flag that counts only while MainLogic reports saving is possible, and
 * UnsetUnsavedProgress clears it. Init must run first, since most methods reach MainLogic through
 * the stored reference.
 */
using UnityEngine;
using UnityEngine.PostProcessing;
using System;

public class MainMenuLogic : MonoBehaviour {

    [Header("Main menu")]
    [SerializeField]
    private MainMenuUIManager _UIManager;

    [SerializeField]
    private PostProcessingProfile _PPP;

    // ================================
    private MainLogic mainLogic;
    private GraphicsSettings _GraphicsSettings;

    [HideInInspector]
    public bool _unsavedProgress;

    // ================================
    public MainMenuUIManager MainMenuUIManager { get { return _UIManager; } }

    public bool GameExist { get { return mainLogic.GameSceneControllerExists; } }
    public bool CanSave { get { return mainLogic.CanSave; } }
    /// <summary>
    /// True only when MainLogic allows saving and a start or continue has set the flag; with
    /// CanSave false it reads false even if the flag is set.
    /// </summary>
    public bool UnsavedProgress { get { return CanSave && _unsavedProgress; } }

    // ================================
    public PlayerProfile Profile { get; private set; }
    public KeyBindings Bindings { get; private set; }
    public GraphicsSettings Graphics { get { return _GraphicsSettings; } private set { _GraphicsSettings = value; } }
    public PostProcessingProfile PPP { get { return _PPP; } }
    public MainLogic LogicMain { get { return this.mainLogic; } }

    public event Action OnShowMainMenu;

    private bool awaked;

    void Awake()
    {
        // Guard so repeated calls, including the one from Init, return without doing anything
        // further.
        if (awaked)
        {
            return;
        }
        awaked = true;
    }

    public void Init(MainLogic mainLogic)
    {
        Awake();
        this.mainLogic = mainLogic;

        if (mainLogic != null)
        {
            Profile = mainLogic.Profile;
        }
        else
        {
            Log.LogError("Missing MainLogic script");
            // Returning here leaves Graphics unset, the menu not shown and the UI manager never
            // initialized.
            return;
        }

        Graphics = new GraphicsSettings();
        Graphics.Init(mainLogic);

        // The menu is shown, and OnShowMainMenu raised, before the UI manager receives its Init
        // call.
        ShowMainMenu();

        if (_UIManager != null)
        {
            _UIManager.Init(this, Profile, Graphics);
        }

        if (!SteamManager.IsDisabled)
        {
            if (PiracyCheck())
            {
                MainMenuUIManager.ShowMessageBox(I2.Loc.ScriptLocalization.Get("Dialog/AskForConfirm"), I2.Loc.ScriptLocalization.Get("Dialog/Confirm"), I2.Loc.ScriptLocalization.Get("Dialog/Yes"), PiracyQuit);
            }
        }
    }

    bool PiracyCheck()
    {
        return false;
    }

    void PiracyQuit(bool ok)
    {
        Application.Quit();
    }


    public void StartNewGame(GamePlayerSettings.EDifficulty difficulty)
    {
        if (mainLogic != null)
        {
            // Set before the scene load so the new game counts as unsaved from the start.
            _unsavedProgress = true;
            mainLogic.LoadIntroScene(difficulty);
        }
        else
        {
            Debug.Log("Load game scene.");
        }
    }

    public void ShowMainMenu()
    {
        gameObject.SetActive(true);
        if (OnShowMainMenu != null)
        {
            OnShowMainMenu();
        }
    }

    public void HideMainMenu()
    {
        gameObject.SetActive(false);
    }

    public void SwitchToGame()
    {
        if (mainLogic != null)
        {
            mainLogic.SwitchToGameScene();
        }
    }

    public void Exit() { mainLogic.Exit(); }

    /// <summary>
    /// Continue game after returning to main menu.
    /// </summary>
    public void Continue()
    {
        if (GameExist)
        {
            _unsavedProgress = true;
            SwitchToGame();
        }
        else
        {
            // With no running game, fall back to the last save header the UI manager provides and
            // load it through LogicMain.Save.LoadGame.
            SaveGameHeader LastSaveGameHeader = _UIManager.GetLastSaveGameHeader;
            if (LastSaveGameHeader != null)
            {
                _unsavedProgress = true;
                LogicMain.Save.LoadGame(LastSaveGameHeader);
            }
            else
            {
                Log.Warning("Trying to continue playing when there is no current game or any save games to load from.");
            }
        }

    }

    public void UnsetUnsavedProgress()
    {
        _unsavedProgress = false;
    }

    public void DisplayLoadFailed()
    {
        MainMenuUIManager.ShowMessageBox(I2.Loc.ScriptLocalization.Get("Dialog/LoadFailed"), I2.Loc.ScriptLocalization.Get("Common/Close"));
    }

}
