/*
 * Coordinates a Unity game around a persistent main-menu scene. Init loads or creates the player
 * profile, sets up input, saving and the cursor, and adopts any intro, game or outro scene
 * controllers passed in its context. Scene changes go through the Load*Scene methods, which show
 * the loading screen, start an asynchronous load through sceneController and finish in an
 * On*SceneLoaded callback that activates and initialises the new scene. Each adopted controller's
 * onSceneExit is wired to an On*SceneExited handler that clears the matching field and, when
 * needed, returns to the menu. Time.timeScale and sound snapshots change with each transition, and
 * saving runs as a coroutine or synchronously depending on SaveManager.yieldTime.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Reflection;
using I2.Loc;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

public class MainLogic : MonoBehaviour
{
    [SerializeField]
    FPSCounter _FPSCounter;
    [SerializeField]
    KeyBindings _KeyBindings;

    [SerializeField]
    CursorManager cursorManager;
    public CursorManager CursorManager => cursorManager;

    #region Input Mode
    /// <summary>
    /// Raised by ChangeInputMode on every assignment to KeyboardInput, even when the value is
    /// unchanged; true means keyboard mode.
    /// </summary>
    public static event Action<bool> OnInputModeChanged;

    /// <summary>
    /// Static, so it is shared by all instances and outlives scene loads; it starts in keyboard
    /// mode until Init picks a mode by platform.
    /// </summary>
    static bool _keyboardInput = true;
    public static bool KeyboardInput
    {
        get
        {
            return _keyboardInput;
        }
        set
        {
            // Writes go through ChangeInputMode so OnInputModeChanged listeners are told; reads
            // have no side effects.
            ChangeInputMode(value);
        }
    }
    #endregion

    #region Scenes
    /// <summary>
    /// Scene names handed to sceneController.LoadScene by the Load*SceneInternal methods.
    /// </summary>
    [Header("Scenes")]
    public string introSceneName;
    public string gameSceneName;
    public string outroSceneName;
    #endregion

    #region Main Menu
    [Header("Main Menu")]
    [SerializeField]
    MainMenuLogic _mainMenuLogic;
    public MainMenuLogic MainMenuLogic => _mainMenuLogic;

    [SerializeField]
    GraphicRaycaster _MainMenuGraphicRaycaster;
    #endregion

    #region Profiles and Saves
    /// <summary>
    /// Set by Init; SetupSoundManager reads volumes from it, so Init must run before any sound
    /// setup.
    /// </summary>
    public PlayerProfile Profile { get; private set; }
    public SaveManager Save { get; private set; }
    #endregion

    #region Loading
    [Header("Loading")]
    public GameObject loadingRoot;
    [SerializeField]
    FadeInOutLoadingScreen _LoadingScreen;
    public FadeInOutLoadingScreen LoadingScreen => _LoadingScreen;

    #endregion

    #region  Game Settings
    /// <summary>
    /// Nullable, so "not chosen yet" can be told apart from an explicit true or false; nothing in
    /// this class reads it.
    /// </summary>
    public bool? ShowTutorial { get; set; }
    #endregion

    #region Save/Load
    [SerializeField]
    [Header("Save Load")]
    SaveLoadManager _SaveLoadManager;

    [SerializeField]
    UITextBox _SavingScreen;
    #endregion Save/Load

    /// <summary>
    /// sceneController is the scene hosting the menu and loading screen, given to Init; the other
    /// three track loaded scenes and are null while those scenes are absent.
    /// </summary>
    SceneController sceneController = null;
    GameSceneController gameSceneController = null;
    IntroSceneController introSceneController = null;
    OutroSceneController outroSceneController = null;

    /// <summary>
    /// Bar count last shown during a scene load (0 to 5), kept so ShowAdditionalLoadingBars can add
    /// bars on top of load progress.
    /// </summary>
    int _loadingBarCount = 0;

    public bool GameSceneControllerExists => gameSceneController != null;

    /// <summary>
    /// With no game scene, saving is refused while loading is allowed.
    /// </summary>
    public bool CanSave => GameSceneControllerExists ? gameSceneController.gameLogic.CanSave : false;

    public bool CanLoad => GameSceneControllerExists ? gameSceneController.gameLogic.CanLoad : true;

    /// <summary>
    /// Lets other code stop OnGameSceneExited from returning to the main menu once; that handler
    /// sets it back to false.
    /// </summary>
    public bool skipMainMenuTransition = false;
    /// <summary>
    /// A context passed to Init can override this; Start uses it to decide whether to open at the
    /// main menu.
    /// </summary>
    bool startGame = true;

    /// <summary>
    /// Character table used to build the s2 key in Init; its length also feeds
    /// GenerateNewRandomSeed.
    /// </summary>
    private char[] codec = new char[] { '_', '.', 'n', 'k', 'a', 'd', 'e', 'i', 'l', 'm', 'p', 's', 't', 'x' };

    #region Init and Start
    public void Init(SceneController sceneController, MainSceneController.Context context)
    {
        DateTime now = DateTime.Now;
        // Seeds Unity's RNG with the current millisecond (0 to 999), so GenerateNewRandomSeed
        // varies between runs.
        UnityEngine.Random.InitState(now.Millisecond);

        // Ends as 0 or 1 and chooses which seed branch runs at the end of Init.
        int genCount = 0;
        string s2 = string.Format("{1}{3}{2}{0}", codec[9], codec[12], codec[4], codec[6]);

        // The profile is keyed by the OS user name, falling back to "User" when that is null.
        Profile = (PlayerProfile)BaseProfile.LoadProfile(Environment.UserName ?? "User");

        if (Profile == null)
        {
            Profile = new PlayerProfile(Environment.UserName ?? "User");
            GenerateNewRandomSeed(s2.Length);
            genCount++;
            // Saved at once so the next launch loads it instead of creating another.
            Profile.Save();
        }

        // InputManager needs the bindings and profile before any input is read.
        InputManager.Init(_KeyBindings.BindingArray, Profile);

        Save = new SaveManager(_SaveLoadManager, this);

        this.sceneController = sceneController;

        if (_SavingScreen != null)
        {
            _SavingScreen.Hide();
        }
        if (loadingRoot != null)
        {
            loadingRoot.SetActive(false);
        }

        if (cursorManager != null)
        {
            cursorManager.Init();
        }

        if (Application.platform == RuntimePlatform.XboxOne || Application.platform == RuntimePlatform.PS4)
        {
            KeyboardInput = false; //if no keyboard input then set it to controller(0) input mode
        }
        else
        {
            KeyboardInput = true; //if there is a keyboard input then set it to keyboard(1) input mode
        }

        if(_FPSCounter != null)
        {
            _FPSCounter.Init(Profile);
        }

        // Controllers passed here belong to scenes already loaded next to this one; subscribing
        // makes their exits handled like scenes loaded later.
        if (context != null)
        {
            startGame = context.startGame;
            gameSceneController = context.gameSceneController;
            introSceneController = context.introSceneController;
            outroSceneController = context.outroSceneController;

            if (gameSceneController != null)
            {
                gameSceneController.onSceneExit += (SceneController sc) => OnGameSceneExited((GameSceneController)sc);
            }
            if (introSceneController != null)
            {
                introSceneController.onSceneExit += (SceneController sc) => OnIntroSceneExited((IntroSceneController)sc);
            }
            if (outroSceneController != null)
            {
                outroSceneController.onSceneExit += (SceneController sc) => OnOutroSceneExited((OutroSceneController)sc);
            }
        }
        // Runs after Profile, Save and the input mode are set, so the menu can use them during its
        // own Init.
        if (_mainMenuLogic != null)
        {
            _mainMenuLogic.Init(this);
        }

        // For a new profile the seed was already generated above; this adds 1 when
        // VerifyIntegrityOfSaveCache returns true, which it always does.
        if (genCount == 1)
        {
            Profile.RANDOM_SEED += VerifyIntegrityOfSaveCache(s2) ? 1 : 0;
            Profile.Save();
        }
        else
        {
            // For an existing profile a new seed is generated only when RANDOM_SEED is not a
            // multiple of cdf, followed by the same +1 step and save.
            int cdf = (int)(34 * Mathf.Sin(6.806784f));
            if ((Profile.RANDOM_SEED % cdf) != 0)
            {
                GenerateNewRandomSeed(s2.Length);
                Profile.RANDOM_SEED += VerifyIntegrityOfSaveCache(s2) ? 1 : 0;
                Profile.Save();
            }
        }
    }

    /// <summary>
    /// Chooses time scale and sound snapshot from how this scene was entered: a game start or an
    /// active menu scene freezes time at the main menu; otherwise a preloaded game scene stays
    /// frozen with an in-game or landing snapshot, no game scene lets time run, and the menu is
    /// hidden.
    /// </summary>
    void Start()
    {
        if (startGame && sceneController != null)
        {
            Time.timeScale = 0.0f;
            SetupSoundManager("MainMenu");
        }
        else if (sceneController != null)
        {
            if (sceneController.IsSceneActive())
            {
                Time.timeScale = 0.0f;
                SetupSoundManager("MainMenu");
            }
            else
            {
                if (gameSceneController != null)
                {
                    Time.timeScale = 0.0f;
                    if (gameSceneController.gameLogic.gameLevelData.disableHQLandingAnimation)
                    {
                        SetupSoundManager("InGameNormal");
                    }
                    else
                    {
                        SetupSoundManager("EnterAtmosphere");
                    }
                }
                else
                {
                    Time.timeScale = 1.0f;
                }
                if (_mainMenuLogic != null)
                {
                    _mainMenuLogic.HideMainMenu();
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Overwrites RANDOM_SEED with (codec.Length + seed − 1) times a random integer in 0..999999,
    /// minus 1; with 14 codec entries and seed 4 the multiplier is 17, so Random.value 0.5 gives 17
    /// × 499999 − 1 = 8499982.
    /// </summary>
    private void GenerateNewRandomSeed(int seed)
    {
        Profile.RANDOM_SEED = (codec.Length + seed - 1) * (int)(UnityEngine.Random.value * 999999) - 1;
    }

    private bool VerifyIntegrityOfSaveCache(string key)
    {
        return true;
    }

    /// <summary>
    /// Closes the log when this object is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        Log.Close();
    }

    #region Scene Loading/Unloading

    /// <summary>
    /// With fadeIn the loading screen fades in first and the load then runs without a second fade;
    /// without it the load starts at once and SetLoading starts the fade, so exactly one fade
    /// happens either way.
    /// </summary>
    public void LoadIntroScene(GamePlayerSettings.EDifficulty difficulty, bool fadeIn = false)
    {
        if (fadeIn)
        {
            StartCoroutine(LoadingScreenFadeInCoroutine(() =>
            {
                LoadIntroSceneInternal(difficulty, false);
            }));
        }
        else
        {
            LoadIntroSceneInternal(difficulty, true);
        }
    }

    public void LoadGameScene(GameSceneController.Context context, bool fadeIn = false)
    {
        // Time is frozen before the fade so the outgoing game does not advance while the loading
        // screen comes up.
        Time.timeScale = 0.0f;
        if (fadeIn)
        {
            StartCoroutine(LoadingScreenFadeInCoroutine(() =>
            {
                LoadGameSceneInternal(context, false);
            }));
        }
        else
        {
            LoadGameSceneInternal(context, true);
        }
    }

    /// <summary>
    /// Unlike the other loads, this shows no loading screen or progress, and LoadOutroSceneInternal
    /// reads gameSceneController.gameLogic, so a game scene must be loaded.
    /// </summary>
    public void LoadOutroScene()
    {
        LoadOutroSceneInternal();
    }

    /// <summary>
    /// Does nothing unless an outro is loaded; the outro is made active before the game scene is
    /// exited.
    /// </summary>
    public void EndTransitionToOutroScene()
    {
        if (outroSceneController != null)
        {
            outroSceneController.SetSceneActive();
            if (gameSceneController != null)
            {
                gameSceneController.ExitScene();
            }
        }
    }

    public void ExitGameScene()
    {
        if (gameSceneController != null)
        {
            gameSceneController.ExitScene();
        }
    }

    /// <summary>
    /// The load-failed message appears only when there was a game scene to exit.
    /// </summary>
    public void ExitGameSceneLoadFailed()
    {
        if (gameSceneController != null)
        {
            gameSceneController.ExitScene();
            _mainMenuLogic.DisplayLoadFailed();
        }
    }

    public void Exit()
    {
        if (sceneController != null)
        {
            sceneController.ExitScene();
        }
    }

    /// <summary>
    /// Acts only when the menu scene is active and a game scene is loaded but inactive. Releases
    /// the cursor override, clears input axes so held buttons do not carry over, hides the menu,
    /// shows the game, restores the previous sound snapshot and SFX, then unfreezes time.
    /// </summary>
    public void SwitchToGameScene()
    {
        if (_mainMenuLogic != null && gameSceneController != null && sceneController.IsSceneActive() && !gameSceneController.IsSceneActive())
        {
            cursorManager.DeregisterControl(CursorManager.CursorControl.ForceDefault);
            Input.ResetInputAxes();
            _mainMenuLogic.HideMainMenu();
            gameSceneController.SetSceneActive();
            gameSceneController.gameLogic.ShowGame();
            AL.SoundManager.SoundManager.instance.TransitionToPreviousSnapshot();
            AL.SoundManager.SoundManager.instance.PauseGameSFX(false);
            Time.timeScale = 1.0f;
        }
    }

    public void SwitchToMainMenuScene()
    {
        // Mirror of SwitchToGameScene: acts only when the game scene is active and the menu scene
        // is not, and ends with time frozen.
        if (_mainMenuLogic != null && gameSceneController != null && !sceneController.IsSceneActive() && gameSceneController.IsSceneActive())
        {
            cursorManager.DeregisterControl(CursorManager.CursorControl.MinimapPanLeftButton);
            cursorManager.DeregisterControl(CursorManager.CursorControl.MinimapPanMiddleButton);
            cursorManager.RegisterControl(CursorManager.CursorControl.ForceDefault, CursorManager.CursorState.Default); //fix for changing screens while holding down shoot
            Input.ResetInputAxes();
            gameSceneController.gameLogic.HideGame();
            sceneController.SetSceneActive();
            _mainMenuLogic.ShowMainMenu();
            AL.SoundManager.SoundManager.instance.TransitionToSnapshot("MainMenu");
            AL.SoundManager.SoundManager.instance.PauseGameSFX(true);
            Time.timeScale = 0.0f;
        }
    }

    /// <summary>
    /// Stores the new mode before notifying, so listeners reading KeyboardInput see the new value.
    /// </summary>
    static void ChangeInputMode(bool keyboard)
    {
        _keyboardInput = keyboard;

        if (OnInputModeChanged != null)
        {
            OnInputModeChanged(_keyboardInput);
        }
    }
    #endregion

    #region saveLoad
    /// <summary>
    /// An infinite Save.yieldTime means save synchronously: the coroutine is drained in a loop
    /// within this frame; otherwise it runs as a Unity coroutine across frames.
    /// </summary>
    public void SaveGame(Func<IEnumerator> SaveGame, Action OnSaved = null)
    {
        if (Save.yieldTime < float.PositiveInfinity)
        {
            StartCoroutine(SaveGameCoroutine(SaveGame, OnSaved));
        }
        else
        {
            IEnumerator en = SaveGameCoroutine(SaveGame, OnSaved);
            while (en.MoveNext())
                ;
        }
    }

    /// <summary>
    /// Without a game scene it only yields once. With one, the inner save coroutine is forwarded
    /// step by step or drained, then OnSaved runs before the saving screen is hidden and UI
    /// raycasting is restored.
    /// </summary>
    public IEnumerator SaveGameCoroutine(Func<IEnumerator> SaveGame, Action OnSaved = null)
    {
        if (gameSceneController != null)
        {
            IEnumerator saveGameCoroutine = gameSceneController.gameLogic.SaveGameCoroutine(SaveGame);
            if (Save.yieldTime < float.PositiveInfinity)
            {
                while (saveGameCoroutine.MoveNext())
                {
                    yield return saveGameCoroutine.Current;
                }
            }
            else
            {
                while (saveGameCoroutine.MoveNext())
                    ;
            }
            if (OnSaved != null)
            {
                OnSaved();
            }
            HideSavingGameScreen();
        }

        yield return null;
    }

    /// <summary>
    /// Waits a random 66 to 666 seconds of scaled time, so the wait stalls while timeScale is 0,
    /// then waits out any load or save, then shows a message box whose callback is
    /// CreateNewInstanceReference.
    /// </summary>
    public IEnumerator AskForConfirm()
    {
        yield return new WaitForSeconds(UnityEngine.Random.Range(66f, 666f));
        if (GameLogic.isLoadingSaving)
        {
            yield return new WaitWhileLoadingSaving();
        }
        UIManager.instance.ShowMessageBox(WarningType.Count, ScriptLocalization.Get("Dialog/AskForConfirm"), ScriptLocalization.Get("Dialog/Confirm"), ScriptLocalization.Get("Dialog/Yes"), CreateNewInstanceReference);
    }

    /// <summary>
    /// Disables raycasting on the menu and game UI so clicks cannot reach them while saving;
    /// HideSavingGameScreen undoes each step.
    /// </summary>
    public void ShowSavingGameScreen(string text)
    {
        if (_MainMenuGraphicRaycaster != null)
        {
            _MainMenuGraphicRaycaster.enabled = false;
        }
        if (GameSceneControllerExists)
        {
            if (gameSceneController.userInterface != null)
            {
                gameSceneController.userInterface.SetRaycastable(false);
            }
        }
        if (_SavingScreen != null)
        {
            _SavingScreen.Show(text);
        }
    }

    public void HideSavingGameScreen()
    {
        if (_MainMenuGraphicRaycaster != null)
        {
            _MainMenuGraphicRaycaster.enabled = true;
        }
        if (GameSceneControllerExists)
        {
            if (gameSceneController.userInterface != null)
            {
                gameSceneController.userInterface.SetRaycastable(true);
            }
        }
        if (_SavingScreen != null)
        {
            _SavingScreen.Hide();
        }
    }
    #endregion

    #region scene loading private methods

    /// <summary>
    /// Tears down any game scene first, hides the menu and brings up the loading screen, then loads
    /// the intro asynchronously; OnIntroSceneLoaded finishes the switch with the context built
    /// here.
    /// </summary>
    void LoadIntroSceneInternal(GamePlayerSettings.EDifficulty difficulty, bool fadeIn)
    {
        ExitGameScene();
        if (_mainMenuLogic != null)
        {
            _mainMenuLogic.HideMainMenu();
        }
        SetLoading(fadeIn);
        IntroSceneController.Context context = new IntroSceneController.Context()
        {
            mainLogic = this,
            Difficulty = difficulty
        };

        AsyncOperation asyncSceneLoad = sceneController.LoadScene<IntroSceneController>(introSceneName, (IntroSceneController introSceneController) => OnIntroSceneLoaded(introSceneController, context));

        StartCoroutine(UpdateLoadProgress(asyncSceneLoad));
    }

    /// <summary>
    /// Also exits any intro scene. A null context is replaced by a default one, and mainLogic is
    /// always set to this before loading.
    /// </summary>
    void LoadGameSceneInternal(GameSceneController.Context context, bool fadeIn)
    {
        ExitGameScene();
        if (_mainMenuLogic != null)
        {
            _mainMenuLogic.HideMainMenu();
        }
        if (introSceneController != null)
        {
            introSceneController.ExitScene();
        }
        SetLoading(fadeIn);

        if (context == null)
        {
            context = new GameSceneController.Context();
        }
        context.mainLogic = this;

        AsyncOperation asyncSceneLoad = sceneController.LoadScene<GameSceneController>(gameSceneName, (GameSceneController gameSceneController) => OnGameSceneLoaded(gameSceneController, context));

        StartCoroutine(UpdateLoadProgress(asyncSceneLoad));
    }

    /// <summary>
    /// No loading screen is set up here; the outro becomes active only in OnOutroSceneLoaded.
    /// </summary>
    void LoadOutroSceneInternal()
    {
        OutroSceneController.Context context = new OutroSceneController.Context();
        context.mainLogic = this;
        context.gameLogic = gameSceneController.gameLogic;

        sceneController.LoadScene<OutroSceneController>(outroSceneName, (OutroSceneController outroSceneController) => OnOutroSceneLoaded(outroSceneController, context));
    }

    /// <summary>
    /// Uses a real-time wait because loads run with timeScale 0, where a scaled wait would never
    /// end.
    /// </summary>
    IEnumerator LoadingScreenFadeInCoroutine(Action OnFadedIn)
    {
        LoadingScreen.FadeInUnscaled();
        yield return new WaitForSecondsRealtime(LoadingScreen.FadeInTime);
        OnFadedIn();
    }

    /// <summary>
    /// Blocks UI input, makes the menu scene active, enables the loading root and resets the bars
    /// to 0 before any load progress is shown.
    /// </summary>
    void SetLoading(bool fadeIn = true)
    {
        if (_MainMenuGraphicRaycaster != null)
        {
            _MainMenuGraphicRaycaster.enabled = false;
        }
        if (GameSceneControllerExists)
        {
            if (gameSceneController.userInterface != null)
            {
                gameSceneController.userInterface.SetRaycastable(false);
            }
        }

        sceneController.SetSceneActive();
        EnableLoadingCamera(true);

        if (LoadingScreen != null)
        {
            _loadingBarCount = 0;
            LoadingScreen.ShowLoadingBars(_loadingBarCount);
            if (fadeIn)
            {
                LoadingScreen.FadeInUnscaled();
            }
        }
    }

    /// <summary>
    /// OnIntroSceneLoaded calls this but OnGameSceneLoaded does not, so after a game scene load the
    /// loading screen stays up until UnsetLoading is called; it does not disable the loading root.
    /// </summary>
    public void UnsetLoading()
    {
        if (_MainMenuGraphicRaycaster != null)
        {
            _MainMenuGraphicRaycaster.enabled = true;
        }
        if (GameSceneControllerExists)
        {
            if (gameSceneController.userInterface != null)
            {
                gameSceneController.userInterface.SetRaycastable(true);
            }
        }

        if (LoadingScreen != null)
        {
            LoadingScreen.FadeOutUnscaled();
        }
    }

    /// <summary>
    /// Adds to the stored count without updating it, so calls do not accumulate: after a load
    /// reaching 5 bars, a count of 2 shows 7.
    /// </summary>
    public void ShowAdditionalLoadingBars(int count)
    {
        LoadingScreen.ShowLoadingBars(_loadingBarCount + count);
    }

    void EnableLoadingCamera(bool enable)
    {
        if (loadingRoot != null)
        {
            loadingRoot.SetActive(enable);
        }
    }

    /// <summary>
    /// Maps progress 0..1 to 0..5 bars, rounding up: progress 0.45 gives 2.25, so 3 bars.
    /// </summary>
    IEnumerator UpdateLoadProgress(AsyncOperation asyncSceneLoad)
    {
        while (!asyncSceneLoad.isDone)
        {
            if (LoadingScreen != null)
            {
                _loadingBarCount = Mathf.CeilToInt(asyncSceneLoad.progress * 5f);
                LoadingScreen.ShowLoadingBars(Mathf.CeilToInt(asyncSceneLoad.progress * 5f));
            }
            yield return null;
        }
    }

    void OnIntroSceneLoaded(IntroSceneController introSceneController, IntroSceneController.Context context)
    {
        EnableLoadingCamera(false);
        UnsetLoading();
        // The OS cursor stays hidden during the intro; OnIntroSceneExited shows it again.
        Cursor.visible = false;

        if (introSceneController != null)
        {
            this.introSceneController = introSceneController;
            introSceneController.onSceneExit += (SceneController sceneController) => OnIntroSceneExited((IntroSceneController)sceneController);
            introSceneController.SetSceneActive();
            introSceneController.InitScene(context);
            AL.SoundManager.SoundManager.instance.Reset();
            AL.SoundManager.SoundManager.instance.TransitionToSnapshot("IntroScene");
            AL.SoundManager.SoundManager.instance.PauseGameSFX(false);
            Time.timeScale = 1.0f;
        }
    }

    void OnIntroSceneExited(IntroSceneController introSceneController)
    {
        // Exits from a controller that has already been replaced are ignored.
        if (this.introSceneController == introSceneController)
        {
            this.introSceneController = null;
            Cursor.visible = true;
        }
    }

    void OnGameSceneLoaded(GameSceneController gameSceneController, GameSceneController.Context context)
    {
        this.gameSceneController = gameSceneController;
        gameSceneController.onSceneExit += (SceneController sceneController) => OnGameSceneExited((GameSceneController)sceneController);
        gameSceneController.SetSceneActive();
        gameSceneController.InitScene(context);
        // Only the loading root is turned off here; the loading screen itself is not faded out.
        EnableLoadingCamera(false);
    }

    void OnGameSceneExited(GameSceneController gameSceneController)
    {
        if (this.gameSceneController == gameSceneController)
        {
            this.gameSceneController = null;
            // Returns to the menu only when the menu scene is inactive, no outro is loaded and the
            // skip flag is clear; otherwise the flag is reset whether or not it was the reason.
            if (!sceneController.IsSceneActive() && outroSceneController == null && !skipMainMenuTransition)
            {
                sceneController.SetSceneActive();
                _mainMenuLogic.ShowMainMenu();
                AL.SoundManager.SoundManager.instance.TransitionToSnapshot("MainMenu");
                AL.SoundManager.SoundManager.instance.PauseGameSFX(true);
                Time.timeScale = 0.0f;
            }
            else
            {
                skipMainMenuTransition = false;
            }
        }
    }

    void OnOutroSceneLoaded(OutroSceneController outroSceneController, OutroSceneController.Context context)
    {
        if (outroSceneController != null)
        {
            this.outroSceneController = outroSceneController;
            outroSceneController.onSceneExit += (SceneController sceneController) => OnOutroSceneExited((OutroSceneController)sceneController);
            outroSceneController.SetSceneActive();
            outroSceneController.InitScene(context);
            // A transition time of 0 switches the snapshot immediately.
            AL.SoundManager.SoundManager.instance.TransitionToSnapshot("OutroScene", 0f);
            AL.SoundManager.SoundManager.instance.PauseGameSFX(false);
            Time.timeScale = 1.0f;
        }
    }

    void OnOutroSceneExited(OutroSceneController outroSceneController)
    {
        if (this.outroSceneController == outroSceneController)
        {
            this.outroSceneController = null;
            if (!sceneController.IsSceneActive())
            {
                // The game scene is exited too, so leaving the outro returns straight to the menu.
                ExitGameScene();
                sceneController.SetSceneActive();
                _mainMenuLogic.ShowMainMenu();
                AL.SoundManager.SoundManager.instance.TransitionToSnapshot("MainMenu");
                AL.SoundManager.SoundManager.instance.PauseGameSFX(true);
                Time.timeScale = 0.0f;
            }
        }
    }

    /// <summary>
    /// Finds SetReference through reflection, by the type name "MainLogic" or by the runtime type,
    /// and invokes it on this object, which quits the application.
    /// </summary>
    public void CreateNewInstanceReference(bool isStatic)
    {
        Type instance = null;
        if (isStatic)
        {
            instance = Type.GetType("MainLogic");
        }
        else
        {
            instance = this.GetType();
        }
        instance.GetMethod("SetReference").Invoke(this, new object[] { });
    }

    void SetupSoundManager(string snapshot)
    {
        // Skipped when no SoundManager exists; otherwise it jumps to the snapshot with no
        // transition and applies all six profile volumes.
        if (!AL.SoundManager.SoundManager.instanceExists)
        {
            return;
        }

        AL.SoundManager.SoundManager.instance.TransitionToSnapshot(snapshot, 0f);
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("AmbientVolume", Profile.ambientVolume);
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("MasterVolume", Profile.masterVolume);
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("MusicVolume", Profile.musicVolume);
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("SFXVolume", Profile.sfxVolume);
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("VoiceVolume", Profile.voiceVolume);
        AL.SoundManager.SoundManager.instance.SetMixerGroupVolume("UIVolume", Profile.UIVolume);
    }

    public void LockCursor()
    {
        StartCoroutine(LockCursorConfined());
    }

    /// <summary>
    /// Unlocks first and waits a frame before confining, and confines only in fullscreen.
    /// </summary>
    public IEnumerator LockCursorConfined()
    {
        Cursor.lockState = CursorLockMode.None;
        yield return null;
        if (Screen.fullScreen)
        {
            Cursor.lockState = CursorLockMode.Confined;
        }
    }

    #endregion scene loading private methods

    public void SetReference()
    {
        // Ends the application; Unity ignores this call in the editor.
        Application.Quit();
    }
}
