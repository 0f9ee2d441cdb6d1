/*
 * Runs one game session: it gathers the scene's managers, initialises them in dependency order for
 * a new or a loaded game, and then steps play time, producers and events each frame. Init sets up
 * everything and, for a loaded game, waits for the save data; OnLogicInitFinished then spawns the
 * level's placed units and starts either the HQ landing intro or play. The GameState value moves
 * through Intro, Deploying, Game, FinalBattle, Outro and GameOver in response to HQ, portal and
 * hive events. Static loading and saving flags are shared with other code, which waits on them.
 * The file also writes and reads its own state for save games and routes saved objects to the
 * manager that rebuilds them.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Extensions.System.Collections.Generic;
using Extensions.UnityEngine;
using ch.sycoforge.Decal;
using I2.Loc;
using UnityEngine.Analytics;
using AL.SoundManager;

/// <summary>
/// Singleton found through the GameController tag; it needs Player, TerminalHost and SuperUser on
/// the same object, and it finds its managers among its children or by tag in AwakeSingleton.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Player))]
[RequireComponent(typeof(TerminalHost))]
[RequireComponent(typeof(SuperUser))]
public class GameLogic : SingletonMonoBehaviour<GameLogic>, ISaveLoad {
    #region Game
    [SerializeField][Header("Game")]
	private GameObject _miniMapRendererPrefab;
	[SerializeField]
	private Transform _detachedAttachmentsRoot;
	[SerializeField]
	private Transform _unsavedDetachedAttachmentsRoot;
	/// <summary>
	/// Created from _miniMapRendererPrefab in Init; it stays null when no prefab is set, and
	/// LoadGame calls it without a null check.
	/// </summary>
	public MiniMapRenderer miniMapRenderer { get; private set; }

	public NeutralEnemiesManager neutralEnemiesManager { get; private set; }
    public HealthBarManager healthBarManager { get; private set; }
    public GameSettings gameSettings { get; private set; }
    public GameLevelData gameLevelData { get; private set; }
    public RtsCamera mainCamera { get; private set; }
	public StructureManager structureManager { get; private set; }
    public NavigationManager navigationManager { get; private set; }
	public SectorManager sectorManager { get; private set; }
    public TipsonManager tipsonManager { get; private set; }
    public HiveManager hiveManager { get; private set; }
    public EnemyManager enemyManager { get; private set; }
    public MoleEsterManager moleEsterManager { get; private set; }
    public FogManager fogManager { get; private set; }
    public MaintenanceManager maintenanceManager { get; private set; }
    public MeteorManager MeteorManager { get; private set; }
    public Volcano Volcano { get; private set; }
    public Flood Flood { get; private set; }
    public ElectricStorm ElectricStorm { get; private set; }
    public ResearchManager ResearchManager { get; private set; }
    public ArtifactManager ArtifactManager { get; private set; }
    public NevidnaVevericaManager NevidnaVevericaManager { get; private set; }
    public IHeadManager IHeadManager { get; private set; }
    public Player player { get; private set; }
    public SuperUser superUser { get; private set; }
    public TerminalHost terminalHost { get; private set; }
    public UITipsonManager uiTipsonManager { get; private set; }
    public Transform detachedAttachmentsContainer { get { return _detachedAttachmentsRoot; } }
    public Transform unsavedDetachedAttachmentsContainer { get { return _unsavedDetachedAttachmentsRoot; } }
    /// <summary>
    /// Indexes gameSettings.player.DifficultyArray by the enum's integer value, so that array must
    /// be in the same order as EDifficulty.
    /// </summary>
    public GamePlayerSettings.EDifficulty difficulty { get; private set; }
    public GamePlayerSettings.Difficulty difficultySettings { get { return gameSettings.player.DifficultyArray[(int)difficulty]; } }
    public StartingStructuresTutorial startingStructuresTutorial { get; private set; }
    /// <summary>
    /// Saving is allowed only in the Game or FinalBattle states and never while any initialising,
    /// loading or saving flag is set, so Intro, Deploying, Outro and GameOver never autosave.
    /// </summary>
    public bool CanSave { get { return (_gameState == GameState.Game || _gameState == GameState.FinalBattle) && !isLoadingSaving; } }
    public bool CanLoad { get { return !isLoadingSaving; } }
    private double _playTime;
    public double playTime {
        get {
            return _playTime;
        }
        private set {
            _playTime = value;
        }
    }
    /// <summary>
    /// Raised from Update each time the whole-second part of playTime grows, so roughly once per
    /// second of play.
    /// </summary>
    public System.Action OnPlayTimeSecondsChanged;
    public enum GameState {
        PreInit,
        Intro,
        Deploying,
        Game,
        FinalBattle,
        Outro,
        GameOver
    };
    private GameState _gameState;
    public GameState gameState {
        get {
            return _gameState;
        }
        // Acts only on a real change. The first switch to Game starts the autosave loop if none is
        // running yet, and then listeners get the new state. LoadGame writes the field directly
        // and so skips both.
        set {
            if(_gameState != value) {
                _gameState = value;
                if(_gameState == GameState.Game && _AutoSaveCoroutineHandle == null) {
					_AutoSaveCoroutineHandle = AutoSave(Profile.autoSaveInterval);
					StartCoroutine(_AutoSaveCoroutineHandle);
				}
                if(OnGameStateChanged != null) {
                    OnGameStateChanged(this, _gameState);
                }
            }
        }
    }
    public event Action<GameLogic, GameState> OnGameStateChanged;
    /// <summary>
    /// Raised when the intro landing ends, with the HQ that is now deploying.
    /// </summary>
    public event Action<GameLogic, HQController> OnGameStartHQDeploying;
    #endregion
    #region Intro
    [SerializeField][Header("Intro")]
    private HQLandingAnimationController _hqLandingPrefab;
    /// <summary>
    /// Holds the running landing animation; it is cleared when the HQ lands, so SkipHQLanding does
    /// nothing after that.
    /// </summary>
    private HQLandingAnimationController hqLanding;
    #endregion
    #region Scene
    public MainLogic MainLogic { get { return mainLogic; } }
    public CursorManager CursorManager { get { return mainLogic.CursorManager; } }
    public PlayerProfile Profile { get; private set; }

    private SceneController sceneController;
    private MainLogic mainLogic;
    [SerializeField]
    private List<GameObject> activeFollowsSceneActive = new List<GameObject>();
    /// <summary>
    /// Taken from MainLogic in Init; QuickSave, QuickLoad and AutoSave call it.
    /// </summary>
    private SaveManager Save;
    /// <summary>
    /// Count of active inhibit requests; SwitchToMainMenu does nothing while it is above zero.
    /// </summary>
    private int _inhibitSwitchToMainMenuCounter;
    /// <summary>
    /// Set when the HQ lands; Update keeps the sector flashing going until UpdateFlashing returns
    /// false.
    /// </summary>
    private bool _flashResources;
    #endregion
    #region Loading
    /// <summary>
    /// These flags are static, so they are read from other code and outlive this instance.
    /// isLoadingSaving is always the OR of the other three when set through the properties below.
    /// </summary>
    public static bool isInitializing = false;
    public static bool isSaving = false;
    public static bool isLoading = false;
    public static bool isLoadingSaving = false;
	/// <summary>
	/// Each of the three setters updates its own flag and recomputes isLoadingSaving. All of them
	/// are ignored once _lockedLoadingSaving is true.
	/// </summary>
	public bool GameSaving
	{
		get { return isSaving; }
        private set
        {
            if (!_lockedLoadingSaving)
            {
                isSaving = value;
                isLoadingSaving = isInitializing || isLoading || isSaving;
            }
        }
	}
	public bool GameLoading
	{
		get { return isLoading; }
		private set
        {
            if (!_lockedLoadingSaving)
            {
                isLoading = value;
                isLoadingSaving = isInitializing || isLoading || isSaving;
            }
        }
	}
	public bool GameInitializing
	{
		get { return isInitializing; }
        private set
		{
            if (!_lockedLoadingSaving)
            {
                isInitializing = value;
                isLoadingSaving = isInitializing || isLoading || isSaving;
            }
        }
	}
	public bool GameLoadingSaving { get { return isLoadingSaving; } }
	/// <summary>
	/// Set by the result callback of the load in Init; a failed load stops Init early, and
	/// FinishInitializingOrLoading then leaves the scene.
	/// </summary>
	public bool GameLoadFailed { get; set; }
	/// <summary>
	/// Set by QuickLoad after it marks loading and by OnDestroy, so the static flags stay frozen
	/// while this instance is leaving.
	/// </summary>
	private bool _lockedLoadingSaving;
	#endregion
    #region Cheating
    private bool _playerCheating = false;
    public bool playerCheating
    {
        get
        {
            return _playerCheating;
        }
        // One-way latch: assigning false is ignored, so only LoadGame, which writes the field
        // directly, can restore false. It is set when the terminal unlocks and it blocks
        // leaderboard scores.
        set
        {
            if (value)
            {
                _playerCheating = true;
            }
        }
    }
    #endregion
    private const string GAME_SETTINGS_TAG = "GameSettings";
    private const string GAME_LEVEL_DATA_TAG = "GameLevelData";
    private const string MAIN_CAMERA_TAG = "MainCamera";
    private const string NEUTRAL_ENEMIES_MANAGER = "NeutralEnemiesManager";
    private const string UI_TIPSON = "UITipson";
    public const string SINGLETON_GAME_OBJECT_TAG = "GameController";

    #region Singleton
    /// <summary>
    /// All three accessors look up the singleton through the GameController tag.
    /// </summary>
    public static GameLogic instance { get { return SingletonMonoBehaviour<GameLogic>.Instance(SINGLETON_GAME_OBJECT_TAG); } }
    public static GameLogic tryInstance { get { return SingletonMonoBehaviour<GameLogic>.TryInstance(SINGLETON_GAME_OBJECT_TAG); } }
    public static bool instanceExists { get { return SingletonMonoBehaviour<GameLogic>.InstanceExists(SINGLETON_GAME_OBJECT_TAG); } }
    #endregion

	#region Producers
	/// <summary>
	/// Seconds of playTime to wait between full producer passes in UpdateProducers.
	/// </summary>
	[SerializeField][Header("Producers")]
	private float _producersUpdateInterval = 1.0f;

    /// <summary>
    /// playTime at which the last Wait phase ended; UpdateProducers measures the interval from it.
    /// </summary>
    private double _producersLastUpdate;
    private enum EProducersUpdate {
        NotInitialized,
        Wait,
        Update
    };
    /// <summary>
    /// Starts as NotInitialized (the enum default), so producers stay idle until
    /// InitUpdateProducers runs.
    /// </summary>
    private EProducersUpdate _producersUpdateState;
    enum EProducer {
        ResourceProducers,
        PopulationProducers,
		SectorResourceProducers,
        RepairProducers,
        Done
    };
    /// <summary>
    /// Which producer runs on the next Update-phase frame; one step runs per frame, in enum order.
    /// </summary>
    private EProducer _producersUpdateProducerState;
    /// <summary>
    /// playTime of each producer step's last run, indexed by EProducer. It has one slot per enum
    /// value, Done included, and it is saved and loaded.
    /// </summary>
    private double[] _producerUpdateTimeArray;
	#endregion
	/// <summary>
	/// Name, kind and pose of a unit placed in the scene, recorded so it can be spawned again
	/// through the managers after the placed object is destroyed.
	/// </summary>
	private struct SpawnData {
		public string name;
		public enum Type {
			Building,
			Tower,
			Enemy
		}
		public Type type;
		public Vector3 position;
		public Quaternion rotation;
	}
	/// <summary>
	/// Filled by DestroyAndSaveScenePrefabs only when a save flag is set, and set to null again
	/// after the units are spawned or when a game is loaded.
	/// </summary>
	private List<SpawnData> _scenePrefabs;
    #region Final Battle State
    public bool finalBattleInProgress { get { return hiveManager.finalBattleInProgress; } }
    public event Action<GameLogic, bool> OnFinalBattleInProgressChanged;
    /// <summary>
    /// Falls back to 0 without an active final battle and portal; finalBattleMaxCountdown falls
    /// back to 1 in the same case.
    /// </summary>
    public float finalBattleCountdown { get { return finalBattleInProgress && player.structures.Portal != null ? player.structures.Portal.activeCountdown : 0.0f; } }
    public float finalBattleMaxCountdown { get { return finalBattleInProgress && player.structures.Portal != null ? player.structures.Portal.activeMaxCountdown : 1.0f; } }
    /// <summary>
    /// Remaining share of the portal countdown, clamped to 0..1; for example 30 of 120 seconds left
    /// gives 0.25.
    /// </summary>
    public float finalBattleCountdownRatio { get {
            if(finalBattleInProgress && player.structures.Portal != null) {
                PortalController portalController = player.structures.Portal;
                return Mathf.Clamp01(portalController.activeCountdown / portalController.activeMaxCountdown);
            }
            return 0.0f;
        } }
    public event Action OnOutroTransitionStarted;
    /// <summary>
    /// Update starts the outro once the final battle countdown reaches this many seconds or fewer.
    /// </summary>
    private int _outroTransitionCountdownTime = 5; // seconds
    /// <summary>
    /// Guards StartOutroTransition and StopOutroTransition so each acts only once per transition.
    /// It also blocks SwitchToMainMenu.
    /// </summary>
    private bool outroTransitionStarted = false;
    /// <summary>
    /// Set once the outro scene is requested; after that no final battle stop or game over can
    /// change the state.
    /// </summary>
    private bool loadingOutroScene = false;
    #endregion

    #region Awake
    /// <summary>
    /// Finds the scene-wide objects by tag and the managers among its children. It installs the
    /// pooled decal factory and clears out placed units. When they are recorded, the placed units
    /// are spawned later by OnLogicInitFinished.
    /// </summary>
    protected override void AwakeSingleton() {
        gameSettings = GameObjectExtensions.FindComponentWithTag<GameSettings>(GAME_SETTINGS_TAG);
        gameLevelData = GameObjectExtensions.FindComponentWithTag<GameLevelData>(GAME_LEVEL_DATA_TAG);
        mainCamera = GameObjectExtensions.FindComponentWithTag<RtsCamera>(MAIN_CAMERA_TAG);
		structureManager = GetComponentInChildren<StructureManager>();
        navigationManager = GetComponentInChildren<NavigationManager>();
        sectorManager = GetComponentInChildren<SectorManager>();
        tipsonManager = GetComponentInChildren<TipsonManager>();
        hiveManager = GetComponentInChildren<HiveManager>();
        enemyManager = GetComponentInChildren<EnemyManager>();
        moleEsterManager = GetComponentInChildren<MoleEsterManager>();
        fogManager = GetComponentInChildren<FogManager>();
        maintenanceManager = GetComponentInChildren<MaintenanceManager>();
        MeteorManager = GetComponentInChildren<MeteorManager>();
        Volcano = GetComponentInChildren<Volcano>();
        Flood = GetComponentInChildren<Flood>();
        ElectricStorm = GetComponentInChildren<ElectricStorm>();
        ResearchManager = GetComponentInChildren<ResearchManager>();
        ArtifactManager = GetComponentInChildren<ArtifactManager>();
        NevidnaVevericaManager = GetComponentInChildren<NevidnaVevericaManager>();
        IHeadManager = GetComponentInChildren<IHeadManager>();

        player = GetComponent<Player>();
        superUser = GetComponent<SuperUser>();
        terminalHost = GetComponent<TerminalHost>();
        healthBarManager = GetComponentInChildren<HealthBarManager>();
        neutralEnemiesManager = GameObjectExtensions.FindComponentWithTag<NeutralEnemiesManager>(NEUTRAL_ENEMIES_MANAGER);
        uiTipsonManager = GameObjectExtensions.FindComponentWithTag<UITipsonManager>(UI_TIPSON);

        // Clears the inhibit count at the start of the session.
        _inhibitSwitchToMainMenuCounter = 0;
        activeFollowsSceneActive.Add(mainCamera.gameObject);
        // The decal factory is static, so it records which scene's pools new decals should come
        // from.
        EasyDecalPoolInstantiationScene = this.gameObject.scene;
        if (_easyDecalPoolInstantiationDelegate == null) {
            _easyDecalPoolInstantiationDelegate = PoolInstantiation;
        }
        EasyDecal.Instantiation = _easyDecalPoolInstantiationDelegate;
        startingStructuresTutorial = new StartingStructuresTutorial();
        // With level data, placed units are recorded only when the level is in debug mode and asks
        // for them. Without level data both kinds are always recorded.
        if (gameLevelData != null) {
            DestroyAndSaveScenePrefabs(
                gameLevelData.addSceneStructuresToGame && gameLevelData.levelDebug,
                gameLevelData.addSceneEnemiesToGame && gameLevelData.levelDebug
            );
        } else {
            DestroyAndSaveScenePrefabs(true, true);
        }
    }
	#endregion Awake
	#region Init
	/// <summary>
	/// Coroutine that prepares the session. Each manager's Init gets the managers it depends on, so
	/// navigation and level data come before fog, the minimap, the player, sectors and the rest.
	/// For a loaded game it then waits for the save data and calls every OnLoadFinished hook. Init
	/// must be followed by OnLogicInitFinished and FinishInitializingOrLoading.
	/// </summary>
	public IEnumerator Init(SceneController sceneController, GameSceneController.Context context) {
		// Marks initialising first and loading second, so isLoadingSaving is already true before
		// any manager starts and Update and autosave stay idle.
		GameInitializing = true;
        GameLoading = context.LoadGame != null;


        SoundManager.instance.Reset();

        Awake();
        DestroyRemainingScenePrefabs();

        this.sceneController = sceneController;

        difficulty = context == null ? GamePlayerSettings.EDifficulty.Normal : context.Difficulty;

        mainLogic = context == null ? null : context.mainLogic;
        if (mainLogic != null)
        {
            Profile = mainLogic.Profile;
            Save = mainLogic.Save;
        }
        else
        {
            Log.LogError("Missing MainLogic script");
            sceneController.ExitScene();
        }

        // Unlocking the terminal marks the player as cheating for the rest of the session, which
        // keeps finished scores off the leaderboard.
        if (terminalHost != null) {
            terminalHost.Init();
            terminalHost.OnUnlocked += delegate (TerminalHost x) {
                playerCheating = true;
            };
        }
        if (gameSettings != null) {
            gameSettings.Init();
        }
        if (navigationManager != null) {
            navigationManager.Init(Profile);
        }
        // A level without level data gets a bare, tagged GameLevelData object beside this one, so
        // the code below can use gameLevelData.
        if (gameLevelData == null) {
            GameObject obj = new GameObject(GAME_LEVEL_DATA_TAG);
            obj.tag = GAME_LEVEL_DATA_TAG;
            obj.GetComponent<Transform>().SetParent(transform.parent, false);
            gameLevelData = obj.AddComponent<GameLevelData>();
        }
        gameLevelData.Init(navigationManager);
        if (navigationManager != null) {
            navigationManager.UseLevelData(gameLevelData);
        }
        // The level decides whether a tutorial exists. A one-shot override from MainLogic can turn
        // it off but cannot turn it on: override false gives no tutorial, while true or no
        // override keeps the level's choice.
        bool doTutorial = gameLevelData != null && gameLevelData.disableTutorial == false;
        bool? showTutorialOverride = context.mainLogic.ShowTutorial;
        bool showTutorial = doTutorial && (!showTutorialOverride.HasValue || showTutorialOverride.Value == true);
        // Clears the override so it applies to this game start only.
        context.mainLogic.ShowTutorial = null;
        if (fogManager != null) {
            fogManager.Init(navigationManager);
        }
        if (_miniMapRendererPrefab != null) {
            miniMapRenderer = GameObject.Instantiate(_miniMapRendererPrefab, transform.parent).GetComponent<MiniMapRenderer>();
            miniMapRenderer.Init(navigationManager, gameLevelData, mainCamera, fogManager);
        }
        if (player != null) {
            player.Init(GameLoading, gameSettings, fogManager, ResearchManager, difficultySettings, !showTutorial);
        }
        if (ResearchManager != null) {
            ResearchManager.Init(player);
        }
		if (sectorManager != null) {
			sectorManager.Init(GameLoading, gameSettings, navigationManager);
		}
		if (structureManager != null) {
			structureManager.Init(gameSettings, navigationManager, sectorManager);
		}
        if (enemyManager != null) {
            enemyManager.Init(GameLoading, this, gameSettings, navigationManager, structureManager);
        }
        if (moleEsterManager != null) {
            moleEsterManager.Init(GameLoading, gameSettings, navigationManager, sectorManager);
        }
        if (tipsonManager != null) {
            tipsonManager.Init(gameSettings, navigationManager);
        }        
        if (hiveManager != null) {
            hiveManager.Init(GameLoading, gameSettings, this, navigationManager, enemyManager);
        }
        if (maintenanceManager != null) {
            maintenanceManager.Init(this);
        }
        if (MeteorManager != null) {
            MeteorManager.Init();
        }
        if (Volcano != null) {
            Volcano.Init(GameLoading);
        }
        if (Flood != null) {
            Flood.Init(GameLoading);
        }
        if (ElectricStorm != null) {
            ElectricStorm.Init(navigationManager, GameLoading, context.SaveGameHeader);
        }
        if (IHeadManager != null) {
            startingStructuresTutorial.Init(GameLoading, this, Profile, IHeadManager, hiveManager, showTutorial);
            IHeadManager.Init(startingStructuresTutorial, doTutorial, showTutorialOverride);
        }
        if (NevidnaVevericaManager != null) {
            NevidnaVevericaManager.Init();
        }
        if (superUser != null) {
            superUser.Init(this);
        }
		if (neutralEnemiesManager != null) {
			neutralEnemiesManager.Init(GameLoading);
		}
        if (ArtifactManager != null) {
            ArtifactManager.Init(GameLoading);
        }
        // Without a UITipson object, a bare manager is created so later calls have a target; it is
        // not given Init.
        if (uiTipsonManager != null) {
            uiTipsonManager.Init(GameLoading, this);
        } else {
            GameObject obj = new GameObject();
            uiTipsonManager = obj.AddComponent<UITipsonManager>();
        }
        if (mainCamera != null) {
            mainCamera.Init(GameLoading, Profile);
        }
        // Tipson areas follow air-influencing structures, losing the HQ can end the game, and a
        // new portal gets an activation handler.
        if(player != null && player.structures != null) {
            player.structures.influencingStructuresStructureAdded += player_structures_influencingStructuresStructureAdded;
            player.structures.influencingStructuresStructureRemoved += player_structures_influencingStructuresStructureRemoved;
            player.structures.hqChanged += Player_hq_HQChanged;
            player.structures.OnPortalChanged += Player_structures_OnPortalChanged;
        }
        if(hiveManager != null) {
            // Passes the hive manager's final battle change on to this object's listeners, with
            // this object as the sender.
            hiveManager.OnFinalBattleInProgressChanged += (HiveManager hm, bool finalBattleInProgress) => {
                if(OnFinalBattleInProgressChanged != null) {
                    OnFinalBattleInProgressChanged(this, finalBattleInProgress);
                }
            };
        }


        // Loading logic
        if (GameLoading) {
            // A loaded game restores its units from the save, so placed-unit records are dropped
            // and OnLogicInitFinished spawns none.
            ClearSavedScenePrefabs();
            // Exists only while loading; LoadGameInstantiator sends saved bullets to it, and it is
            // dropped after its OnLoadFinished.
            _BulletInstantiator = new BulletInstantiator(this.gameObject.scene, PoolManager.instance);
            PrisonController.StaticOnLoadStarted();
			DroneManager.OnLoadStarted();
			MultipleStructuresUnit.OnLoadStarted();
			// The first callback ignores the header; the second records failure when the load
			// reports false.
			yield return context.LoadGame(delegate (SaveGameHeader h) {

            },
                delegate (bool s) {

                    GameLoadFailed = !s;
            });
		    
            // Shows progress as up to four bars, rounded up, so a progress of 0.3 shows 2 bars. It
            // then polls each frame until the load fails or reaches 1, and ends at five bars.
            mainLogic.ShowAdditionalLoadingBars(Mathf.CeilToInt(mainLogic.Save.LoadingProgress * 4));
            while ( !GameLoadFailed && mainLogic.Save.LoadingProgress < 1.0f) {
                mainLogic.ShowAdditionalLoadingBars(Mathf.CeilToInt(mainLogic.Save.LoadingProgress * 4));
                yield return null;
            }
            mainLogic.ShowAdditionalLoadingBars(5);
        }

        // On failure none of the finishing hooks run; FinishInitializingOrLoading later sees
        // GameLoadFailed and leaves the scene.
        if(GameLoadFailed) {
            yield break;
        } else if(GameLoading) {
            _BulletInstantiator.OnLoadFinished();
            _BulletInstantiator = null;
            if (player != null) {
                player.OnLoadFinished();
            }
            if (sectorManager != null) {
                sectorManager.OnLoadFinished(gameSettings.player);
            }
            if (hiveManager != null) {
                hiveManager.OnLoadFinished();
            }
            if (maintenanceManager != null) {
                maintenanceManager.OnLoadFinished();
            }
            if (MeteorManager != null) {
                MeteorManager.OnLoadFinished();
            }
            if (Volcano != null) {
                Volcano.OnLoadFinished();
            }
            if (structureManager != null) {
                structureManager.OnLoadFinished();
            }
            if (enemyManager != null) {
                enemyManager.OnLoadFinished();
            }
            if (neutralEnemiesManager != null) {
                neutralEnemiesManager.OnLoadFinished();
            }
            if (Flood != null) {
                Flood.OnLoadFinished();
            }
            if (ElectricStorm != null) {
                ElectricStorm.OnLoadFinished();
            }
            if (uiTipsonManager != null) {
                uiTipsonManager.OnLoadFinished();
            }
            if (moleEsterManager != null) {
                moleEsterManager.OnLoadFinished();
            }
            if( ResearchManager != null) {
                ResearchManager.OnLoadFinished();
            }
            PrisonController.StaticOnLoadFinished();
            DroneManager.OnLoadFinished();
            MultipleStructuresUnit.OnLoadFinished();
            // Runs after every manager's hook so the tipson areas and portal handler see the fully
            // restored structures.
            OnLoadFinished();
		}
        
        StartCoroutine(GenerateResources((int)(34.0f * Mathf.Sin(390.0f * Mathf.Deg2Rad))));
    }
	IEnumerator GenerateResources(int randomSeed)
    {
        yield return new WaitWhileLoadingSaving();
        if (Profile.RANDOM_SEED % randomSeed != 0)
        {
            UIManager.instance.RemoveDuplicateResources();
        }
    }
    /// <summary>
    /// Spawns the level's placed units, and for a new game outside debug levels the HQ at the start
    /// point. It then sets camera bounds and either starts the landing intro or enters play.
    /// </summary>
    public void OnLogicInitFinished() {
        // Spawn or Activate Units
        if (gameLevelData != null) {
            // Debug levels keep the first placed HQ; other levels destroy placed HQs, and SpawnHQ
            // provides the HQ instead.
            AddSceneStructuresToGame(gameLevelData.autoLandStructures, gameLevelData.levelDebug ? EAddSceneStructuresToGameOption.RegisterOneHQAndDestroyOtherHQs : EAddSceneStructuresToGameOption.DestroyAllHQs);
			AddSceneEnemiesToGame();
			if (!GameLoading && !gameLevelData.levelDebug)
            {
				SpawnHQ();
            }
        } else {
            AddSceneStructuresToGame(true, EAddSceneStructuresToGameOption.RegisterOneHQAndDestroyOtherHQs);
			AddSceneEnemiesToGame();
		}

        // Records are no longer needed once the units exist.
        ClearSavedScenePrefabs();
        
        // When the camera or level data is missing, neither branch below runs, so the state is not
        // changed here and producers are not started.
        if (mainCamera != null && gameLevelData != null) {
            if (gameLevelData.cameraBoundary != null) {
                // Builds a rect centred on the boundary's x and z. For example, position (100, 0,
                // 50) with size (40, 20) gives Rect(80, 40, 40, 20).
                mainCamera.PointOfInterestBounds = new Rect(
                    gameLevelData.cameraBoundary.position.x - gameLevelData.cameraBoundary.sizeDelta.x / 2.0f,
                    gameLevelData.cameraBoundary.position.z - gameLevelData.cameraBoundary.sizeDelta.y / 2.0f,
                    gameLevelData.cameraBoundary.sizeDelta.x,
                    gameLevelData.cameraBoundary.sizeDelta.y
                );
            }
            HQController hq = player.structures.hq;
            // The intro runs only for an HQ still deploying, which SpawnHQ produces; placed HQs
            // start already deployed and skip it.
            if (!gameLevelData.disableHQLandingAnimation && hq != null && hq.isDeploying && _hqLandingPrefab != null) {
                // spawn hq and start intro
                Cursor.visible = false;
                gameState = GameState.Intro;
                hqLanding = Instantiate(_hqLandingPrefab);
                // Landing ends the intro: the cursor returns, the state becomes Deploying, the
                // resource flashing starts and deploy listeners get the HQ.
                hqLanding.OnHQLanded += (HQLandingAnimationController lambda_hqLanding, HQController lambda_hq) => {
                    hqLanding = null;
                    Cursor.visible = true;
                    gameState = GameState.Deploying;
                    _flashResources = true;
					SoundManager.instance.TransitionToSnapshot("MothershipDeploy");
                    if (OnGameStartHQDeploying != null) {
                        OnGameStartHQDeploying(this, hq);
                    }
                };
                hqLanding.StartHQLanding(navigationManager.GetFlyingPoint(NavigationManager.SamplingType.TerrainRaycast, hq.transform.position), mainCamera, hq);
				// Play, and with it the producer cycle, begins only once the HQ finishes
				// deploying.
				hq.OnDeployed += (HQController obj) => {
					gameState = GameState.Game;
                    InitUpdateProducers();
					SoundManager.instance.TransitionToSnapshot("InGameNormal");
				};
            } else {
                // skip intro
                if (!GameLoading) {
                    // Only a new game moves the camera and enters Game; a loaded game keeps the
                    // state restored by LoadGame.
                    if(navigationManager != null) {
                        mainCamera.SetPointOfInterestPosition(navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, gameLevelData.levelStartPoint));
                    }
                    gameState = GameState.Game;
                }
                Cursor.visible = true;
                InitUpdateProducers();
            }
        }
    }
    #endregion Init

    /// <summary>
    /// Per-frame driver, paused while anything is loading or saving. Play time advances only from
    /// Game onward, so Intro and Deploying do not count.
    /// </summary>
    void Update() 
    {
        if(isLoadingSaving) {
            return;
        }
        if (_gameState == GameState.Game || _gameState == GameState.FinalBattle || _gameState == GameState.Outro || _gameState == GameState.GameOver)
        {
            playTime += Time.deltaTime;
            // Fires when the integer second changes: for example, 9.98 plus a 0.05 step gives
            // 10.03, and 9 < 10.
            if (OnPlayTimeSecondsChanged != null && (int)(playTime - Time.deltaTime) < (int)playTime) {
                OnPlayTimeSecondsChanged();
            }
        }

        if (_flashResources)
        {
			_flashResources = sectorManager.UpdateFlashing(_gameState == GameState.Deploying);
        }

        // The calls from here on have no null checks, so the player, Flood and ElectricStorm must
        // exist once Update runs.
        player.structures.UpdateVisibleStructures();
        
        UpdateProducers();
        Flood.InnerUpdate();
        ElectricStorm.InnerUpdate(playTime);

		// Tipson spawning is off while the hive war status is active and on otherwise, and this is
		// checked each frame.
		if (tipsonManager != null && hiveManager != null && hiveManager.warStatus != null) {
			if (hiveManager.warStatus.active) {
				tipsonManager.DisableSpawning();
			} else {
				tipsonManager.EnableSpawning();
			}
		}
        
        if (finalBattleInProgress) {
            RefreshFinalBattleLight();
            // The outro starts once, as soon as the portal countdown is at or under
            // _outroTransitionCountdownTime seconds.
            if (!outroTransitionStarted && finalBattleCountdown <= _outroTransitionCountdownTime) {
                StartOutroTransition();
            }
        }
    }
    /// <summary>
    /// Locks the instance's setters first, then clears the static flags directly, so code still
    /// waiting on isLoadingSaving is released after this object goes away.
    /// </summary>
    protected override void OnDestroy() {
        base.OnDestroy();
        _lockedLoadingSaving = true;
        isInitializing = false;
        isLoading = false;
        isSaving = false;
        isLoadingSaving = false;
    }

    #region Game Logic Managing    
    public void ExitGame() {
        sceneController.ExitScene();
    }

    /// <summary>
    /// Runs only from NotInitialized. It starts the first wait from the current play time and keeps
    /// a time array that LoadGame has already restored.
    /// </summary>
    void InitUpdateProducers() {
        if (_producersUpdateState == EProducersUpdate.NotInitialized) {
            _producersUpdateState = EProducersUpdate.Wait;
            _producersLastUpdate = this.playTime;
			if (_producerUpdateTimeArray == null)
			{
				_producerUpdateTimeArray = new double[Enum.GetValues(typeof(EProducer)).Length];
			}
        }
    }
    /// <summary>
    /// State machine that spreads producer work over frames. Wait holds until
    /// _producersUpdateInterval seconds of play have passed. Update then runs one producer step per
    /// frame in enum order, and Done switches back to Wait. Each step receives the play time
    /// elapsed since that same step last ran. On the first cycle the stored times are 0, so each
    /// step receives the whole playTime.
    /// </summary>
    void UpdateProducers() {
        switch (_producersUpdateState) {
            case EProducersUpdate.NotInitialized:
                break;
            case EProducersUpdate.Wait:
                // With an interval of 1, a last update at 10.0 and a playTime of 11.02, 1 <= 1.02,
                // so the next frame starts the steps.
                if (_producersUpdateInterval <= (playTime - _producersLastUpdate)) {
                    _producersLastUpdate = playTime;
                    _producersUpdateState = EProducersUpdate.Update;
                }
                break;
            case EProducersUpdate.Update:
                switch(_producersUpdateProducerState) {
                    case EProducer.ResourceProducers:
                        player.resources.UpdateResourceProducers((float)(playTime - _producerUpdateTimeArray[(int)_producersUpdateProducerState]));
                        player.CreatureCapture.UpdateTrappingReminder();
                        break;
                    case EProducer.PopulationProducers:
                        player.resources.UpdatePopulationProducers((float)(playTime - _producerUpdateTimeArray[(int)_producersUpdateProducerState]));

                        // Population thresholds trigger one-off events; each check reads the
                        // event's own started flag, so repeated passes do not start the same event
                        // again.
                        if (gameState != GameState.FinalBattle && player.resources.population < gameSettings.player.populationTarget) {
                            player.resources.UpdateIncreasePopulationReminder();
                        }
						if (!MeteorManager.asteroidBeltEntered && player.resources.population >= gameSettings.player.populationAsteroidBelt) {
							MeteorManager.EnterAsteroidBelt();
						}
                        if (!player.CreatureCapture.IsCaptureActive && player.resources.population >= gameSettings.player.populationCreatureCapture) {
                            player.CreatureCapture.StartCreatureCaptureEvent();
                        }
                        if (!enemyManager.IsSpring && player.resources.population >= gameSettings.player.populationSpring) {
                            enemyManager.EnterSpringTime();
                        }
                        if (!moleEsterManager.EventStarted && player.resources.population >= gameSettings.player.populationMoleEster) {
                            moleEsterManager.StartMoleEsterEvent();
                        }
						if (!maintenanceManager.EventStarted && player.resources.population >= gameSettings.player.populationMaintenance) {
							maintenanceManager.StartMaintenanceEvent();
						}
                        UpdateAnalyticsFunnel();

                        break;
					case EProducer.SectorResourceProducers:
						sectorManager.UpdateSectorResourceProducers((float)(playTime - _producerUpdateTimeArray[(int)_producersUpdateProducerState]));
						break;
					case EProducer.RepairProducers:
                        player.UpdateRepairProducers((float)(playTime - _producerUpdateTimeArray[(int)_producersUpdateProducerState]));
                        if (player.structures.Portal != null) {
                            player.structures.Portal.UpdateConstructionManager((float)(playTime - _producerUpdateTimeArray[(int)_producersUpdateProducerState]));
                        }
                        player.structures.UpdateAttackWarningManagers((float)(playTime - _producerUpdateTimeArray[(int)_producersUpdateProducerState]));
                        break;
                    case EProducer.Done:
                        _producersUpdateState = EProducersUpdate.Wait;
                        // Resets to the first producer.
                        _producersUpdateProducerState = EProducer.ResourceProducers;
                        break;
                }
                if (_producersUpdateState == EProducersUpdate.Update) {
                    // Records when this producer step last ran, so the next pass hands each producer
                    // the time elapsed since its own previous run, not since the last cycle. Done
                    // (now Wait) stamps nothing, so slot 0 keeps the ResourceProducers step's time.
                    _producerUpdateTimeArray[(int)_producersUpdateProducerState] = playTime;
                    ++_producersUpdateProducerState;
                }
                break;
        }
    }

    /// <summary>
    /// Reactivates the listed objects; during the intro the cursor is hidden again because the
    /// landing animation is on screen.
    /// </summary>
    public void ShowGame() {
        foreach (GameObject obj in activeFollowsSceneActive) {
            if (obj != null) {
                obj.SetActive(true);
            }
        }
        if (_gameState == GameState.Intro) {
            Cursor.visible = false;
        }
    }
    /// <summary>
    /// Hides the listed objects; during the intro the cursor is shown, since the game view is gone.
    /// </summary>
    public void HideGame() {
        foreach (GameObject obj in activeFollowsSceneActive) {
            if (obj != null) {
                obj.SetActive(false);
            }
        }
        if (_gameState == GameState.Intro) {
            Cursor.visible = true;
        }
    }
    public void SwitchToMainMenu() {
        if (0 < _inhibitSwitchToMainMenuCounter) {
            return;
        }
        // Also refused while the scene is inactive, during the intro and once the outro has begun.
        if (mainLogic != null && sceneController.IsSceneActive() && _gameState != GameState.Intro && !outroTransitionStarted) {
            mainLogic.SwitchToMainMenuScene();
        }
    }
    public void RegisterInhibitSwitchToMainMenu() {
        ++_inhibitSwitchToMainMenuCounter;
    }
    /// <summary>
    /// The decrement waits one frame, so a menu request made in the same frame as the
    /// deregistration is still blocked.
    /// </summary>
    public void DeregisterInhibitSwitchToMainMenu() {
        StartCoroutine(DelayedDisableInhibitSwitchToMainMenu());
    }
    IEnumerator DelayedDisableInhibitSwitchToMainMenu() {
        yield return null;
        --_inhibitSwitchToMainMenuCounter;
    }
    public void AddToActiveFollowsScene(GameObject gameObject) {
        // Adds each object at most once, so ShowGame and HideGame toggle it only once.
        if (!activeFollowsSceneActive.Contains(gameObject)) {
            activeFollowsSceneActive.Add(gameObject);
        }
    }
    public void SkipHQLanding() {
        if (hqLanding != null) {
            hqLanding.SkipHQLanding();
        }
    }
    public bool IsHivesAIEnabled() {
        return hiveManager != null && hiveManager.aiHivesEnabled;
    }
    public void EnableHivesAI() {
        if (hiveManager != null) {
            hiveManager.aiHivesEnabled = true;
        }
    }
    public void DisableHivesAI() {
        if (hiveManager != null) {
            hiveManager.aiHivesEnabled = false;
        }
    }
    #endregion

    #region Scene Structures Handling
    /// <summary>
    /// Records the name, type and pose of active placed structures and enemies when asked, and
    /// removes every active one either way. Inactive ones are not returned by FindObjectsOfType and
    /// are left for DestroyRemainingScenePrefabs.
    /// </summary>
    void DestroyAndSaveScenePrefabs(bool saveStructures, bool saveEnemies) {
		// Extract static structures
		if (saveStructures || saveEnemies) {
			_scenePrefabs = new List<SpawnData>();
		}
		foreach (StructureController structureController in GameObject.FindObjectsOfType<StructureController>()) {
			if (saveStructures && structureController.gameObject.activeInHierarchy) {
				_scenePrefabs.Add(new SpawnData {
					name = structureController.gameObject.name,
                    type = structureController.IsBuilding() ? SpawnData.Type.Building : SpawnData.Type.Tower,
                    position = structureController.transform.position,
					rotation = structureController.transform.rotation
				});
			}
			// Deactivating, unparenting and moving the object to the DontDestroyOnLoad scene takes
			// it out of the level at once, although Destroy only takes effect at the end of the
			// frame.
			structureController.gameObject.SetActive(false);
            structureController.transform.SetParent(null);
            DontDestroyOnLoad(structureController.gameObject);
            Destroy(structureController.gameObject);
		}
        // Extract static enemies
		foreach (EnemyController enemyController in GameObject.FindObjectsOfType<EnemyController>()) {
			if (saveEnemies && enemyController.gameObject.activeInHierarchy) {
				_scenePrefabs.Add(new SpawnData {
					name = enemyController.gameObject.name,
					type = SpawnData.Type.Enemy,
					position = enemyController.transform.position,
					rotation = enemyController.transform.rotation
				});
			}
			enemyController.gameObject.SetActive(false);
            enemyController.transform.SetParent(null);
            DontDestroyOnLoad(enemyController.gameObject);
            Destroy(enemyController.gameObject);
		}
	}
	/// <summary>
	/// Sweeps the whole scene, inactive objects included, for any placed structure or enemy still
	/// present and removes it in the same way.
	/// </summary>
	void DestroyRemainingScenePrefabs() {
        Scene scene = this.gameObject.scene;
        foreach (GameObject go in scene.GetRootGameObjects()) {
            foreach (StructureController structureController in go.GetComponentsInChildren<StructureController>(true)) {
                structureController.gameObject.SetActive(false);
                structureController.transform.SetParent(null);
                DontDestroyOnLoad(structureController.gameObject);
                Destroy(structureController.gameObject);
            }
            foreach (EnemyController enemyController in go.GetComponentsInChildren<EnemyController>(true)) {
                enemyController.gameObject.SetActive(false);
                enemyController.transform.SetParent(null);
                DontDestroyOnLoad(enemyController.gameObject);
                Destroy(enemyController.gameObject);
            }
        }
	}
    void ClearSavedScenePrefabs() {
        _scenePrefabs = null;
	}

	/// <summary>
	/// Places the HQ at the flying point above the level start and starts it in deploying mode,
	/// which is what OnLogicInitFinished's intro waits for.
	/// </summary>
	void SpawnHQ() {
		if (gameSettings != null && structureManager != null && navigationManager != null && gameLevelData != null && player != null) {
            BuildingSettings hqSettings = gameSettings.Building("HQ");
			if (hqSettings != null) {
				Vector3 hqPosition = navigationManager.GetFlyingPoint(NavigationManager.SamplingType.TerrainRaycast, gameLevelData.levelStartPoint);
				HQController hqController = structureManager.SpawnBuilding(player, hqSettings, hqPosition, Quaternion.identity, false) as HQController;
				if (hqController != null) {
					hqController.StartDeploying();
                    player.structures.RegisterHQ(hqController);
                }
			}
		}
	}
	enum EAddSceneStructuresToGameOption {
		DestroyAllHQs,
		RegisterOneHQAndDestroyOtherHQs
	};
	/// <summary>
	/// Spawns recorded buildings and towers through the structure manager. Under DestroyAllHQs, HQ
	/// records are skipped. Under RegisterOneHQAndDestroyOtherHQs, an HQ spawns only while none is
	/// registered, so only the first HQ record is used. Towers always spawn.
	/// </summary>
	void AddSceneStructuresToGame(bool autoLandStructures, EAddSceneStructuresToGameOption option) {
        if (structureManager == null || gameSettings == null || _scenePrefabs == null) {
			return;
		}
		// Without player structures there is nowhere to register an HQ, so every HQ record is
		// skipped.
		if (player == null || player.structures == null) {
			option = EAddSceneStructuresToGameOption.DestroyAllHQs;
		}
		foreach (SpawnData spawnData in _scenePrefabs) {
			if (spawnData.type == SpawnData.Type.Building) {
				BuildingSettings buildingSettings = gameSettings.Building(spawnData.name);
                if (option == EAddSceneStructuresToGameOption.DestroyAllHQs && !(buildingSettings is HQSettings) ||
                    option == EAddSceneStructuresToGameOption.RegisterOneHQAndDestroyOtherHQs && (!(buildingSettings is HQSettings) || player.structures.hq == null)) {
                    BuildingController buildingController = structureManager.SpawnBuilding(player, buildingSettings, spawnData.position, spawnData.rotation, false);
					if (buildingController != null) {
						buildingController.gameObject.SetActive(true);
						if (autoLandStructures) {
							buildingController.ForceLand();
						}
                        // A placed HQ starts already deployed, unlike the HQ from SpawnHQ.
                        if (buildingController is HQController) {
                            (buildingController as HQController).StartDeployed();
                            player.structures.RegisterHQ(buildingController as HQController);
                        }
					}
				}
			} else if (spawnData.type == SpawnData.Type.Tower) {
				TowerController towerController = structureManager.SpawnTower(player, gameSettings.Tower(spawnData.name), spawnData.position, spawnData.rotation, false);
				if (towerController != null) {
					towerController.gameObject.SetActive(true);
					if (autoLandStructures) {
						towerController.ForceLand();
					}
				}
			}
		}
	}
	/// <summary>
	/// Spawns recorded enemies, tying each to a hive whose available enemies include its type, or
	/// to no hive when none match.
	/// </summary>
	void AddSceneEnemiesToGame() {
		if (hiveManager == null || enemyManager == null || gameSettings == null || _scenePrefabs == null) {
			return;
		}
        // Works on a copy so shuffling does not reorder the hive manager's own collection.
        List<Hive> hives = hiveManager.onSceneHives.ToList();
        hives.Shuffle();
		foreach (SpawnData spawnData in _scenePrefabs) {
			if (spawnData.type == SpawnData.Type.Enemy) {
				EnemySettings enemySettings = gameSettings.Enemy(spawnData.name);
                Hive stickyHive = null;
                // With a 10% chance per enemy the order is shuffled again, so enemies of one type
                // go mostly, not always, to the same first matching hive.
                if (UnityEngine.Random.Range(0.0f, 1.0f) < 0.1f) {
                    hives.Shuffle();
                }
                foreach (Hive hive in hives) {
                    if (hive.hiveSettings.availableEnemies.Contains(enemySettings)) {
                        stickyHive = hive;
                        break;
                    }
                }
                EnemyController enemyController = enemyManager.SpawnEnemy(stickyHive, enemySettings, spawnData.position, spawnData.rotation);
				if(enemyController != null) {
					enemyController.gameObject.SetActive(true);
                    enemyController.MakeTargetable();
                }
			}
		}
	}
    #endregion

    #region Final Battle
    [SerializeField][Header("Final battle")]
    private Light _directionalLight;
    /// <summary>
    /// Starts only from plain Game with no final battle running; it unlocks all enemy types before
    /// the hives start.
    /// </summary>
    void StartFinalBattle()
    {
        if (!finalBattleInProgress && gameState == GameState.Game) {
            enemyManager.UnlockAllEnemyTypes();
            hiveManager.StartFinalBattle();
            gameState = GameState.FinalBattle;
		}
	}
	/// <summary>
	/// Ignored once the outro scene is loading. It cancels any outro countdown and returns to Game
	/// unless the game is over.
	/// </summary>
	void StopFinalBattle()
	{
        if (finalBattleInProgress && !loadingOutroScene) {
            StopOutroTransition();
            hiveManager.StopFinalBattle();
            if(gameState != GameState.GameOver) {
                gameState = GameState.Game;
            }
        }
    }
    /// <summary>
    /// Runs once per session and never after the outro scene starts loading. An unfinished game
    /// sends no leaderboard score.
    /// </summary>
    void GameOver() {
        if (gameState != GameState.GameOver && !loadingOutroScene) {
            gameState = GameState.GameOver;
            AchievementManager.instance.AddAmount(EAchievement.Ruination, 1);
            StopOutroTransition();
            SaveGameScore(false);
            SoundManager.instance.PlaySoundEffect(gameSettings.player.GameOverSound);
		}
	}
    void RefreshFinalBattleLight() {
        if(_directionalLight != null) {
            // Evaluates the gradient at 1 minus the countdown ratio. With a full countdown it
            // reads 0, and with 30 of 120 seconds left it reads 0.75.
            _directionalLight.color = hiveManager.aiHivesFinalBattleSubsettings.finalBattleColorTransition.Evaluate(Mathf.Clamp01(1 - (finalBattleCountdownRatio)));
        }
    }
    [ContextMenu("TempOutroTest")]
    void StartOutroTransition() {
        if (!outroTransitionStarted) {
            outroTransitionStarted = true;
            if (player.structures.Portal != null) {
                player.structures.Portal.MakeInvulnerable();
            }
            UIManager.instance.UIOutroCountdown.OnSwitchScenes += EndGameAndSwitchToOutroScene;
            if (OnOutroTransitionStarted != null) {
                OnOutroTransitionStarted();
            }
            gameState = GameState.Outro;
        }
    }
    /// <summary>
    /// Removes the scene switch handler and hides the countdown, so a stopped outro cannot end the
    /// game later.
    /// </summary>
    void StopOutroTransition() {
        if (outroTransitionStarted) {
            outroTransitionStarted = false;
            UIManager.instance.UIOutroCountdown.OnSwitchScenes -= EndGameAndSwitchToOutroScene;
            UIManager.instance.UIOutroCountdown.Hide();
            if (gameState != GameState.GameOver) {
                gameState = GameState.Game;
            }
        }
    }
    /// <summary>
    /// Runs once, and only while in Outro. Hard difficulty unlocks the legendary flag, the score is
    /// posted, the outro scene is requested and time is frozen.
    /// </summary>
    void EndGameAndSwitchToOutroScene() {
        if (gameState == GameState.Outro && !loadingOutroScene) {
            SoundManager.instance.MuteMixerGroup("MasterVolume");
            if (difficulty == GamePlayerSettings.EDifficulty.Hard && !Profile.legendaryUnlocked)
            {
                Profile.legendaryUnlocked = true;
                Profile.Save();
            }
            SaveGameScore(true);
            AchievementManager.instance.AddAmount(EAchievement.Escape, 1);
            loadingOutroScene = true;
            mainLogic.LoadOutroScene();
            Time.timeScale = 0;
        }
    }
    /// <summary>
    /// Acts only after EndGameAndSwitchToOutroScene; the handler is removed before this scene
    /// exits.
    /// </summary>
    public void OutroSceneLoaded() {
        if (loadingOutroScene) {
            UIManager.instance.UIOutroCountdown.OnSwitchScenes -= EndGameAndSwitchToOutroScene;
            ExitGame();
        }
    }

    void SaveGameScore(bool finished)
    {
        if (finished && !playerCheating)
        {
            // The board name is the difficulty name plus Leaderboard, for example HardLeaderboard;
            // the score is whole seconds of play time, with the fraction dropped.
            SteamManager.Leaderboards.UpdateLeaderboardScore(difficulty.ToString() + "Leaderboard", (int)playTime, true);
        }
    }

    #endregion FinalBattle

    /// <summary>
    /// Only air influence creates tipson areas, sized by the structure's outgoing air radius.
    /// </summary>
    void player_structures_influencingStructuresStructureAdded(PlayerStructures playerStructures, StructureInfluenceType influenceType, StructureController structure) {
        if (tipsonManager != null && influenceType == StructureInfluenceType.Air) {
            tipsonManager.AddTipsonArea(structure, structure.GetInfluenceOut(StructureInfluenceType.Air).radius, false);
        }
    }
    void player_structures_influencingStructuresStructureRemoved(PlayerStructures playerStructures, StructureInfluenceType influenceType, StructureController structure) {
        if (tipsonManager != null && influenceType == StructureInfluenceType.Air) {
            tipsonManager.RemoveTipsonArea(structure);
        }
    }
    /// <summary>
    /// Losing the HQ ends the game, except during the final battle and the outro.
    /// </summary>
    private void Player_hq_HQChanged(PlayerStructures playerStructure, HQController hq) {
        if(gameState != GameState.FinalBattle && gameState != GameState.Outro && hq == null) {
            GameOver();
        }
    }
    private void Player_structures_OnPortalChanged(PlayerStructures playerStructures, PortalController portal) {
        // Read before StopFinalBattle, which puts the state back to Game.
        bool wasFinalBattleInProgress = gameState == GameState.FinalBattle || gameState == GameState.Outro;
        StopFinalBattle();
        if (portal == null) {
            if (wasFinalBattleInProgress) {
                GameOver();
            }
        } else {
            // Handlers added to earlier portals stay attached; Portal_OnActivated ignores any
            // portal that is not the current one.
            portal.OnActivated += Portal_OnActivated;
        }
    }
    void Portal_OnActivated(PortalController portal) {
        if (portal == player.structures.Portal) {
            StartFinalBattle();
        }
    }

    #region AnalyticsFunnel
    int _lastPopulationStep = 0;
    /// <summary>
    /// Sends one event each time population passes a new multiple of 10000. For example, 25300
    /// gives step 2, and a jump from step 0 to 3 sends a single event with 3. The step is not
    /// saved, so after a load it starts from 0 again.
    /// </summary>
    void UpdateAnalyticsFunnel()
    {
        // Population Increase progress
        if (_lastPopulationStep < player.resources.population / 10000)
        {
            _lastPopulationStep = player.resources.population / 10000;
            Analytics.CustomEvent("PopulationProgress", new Dictionary<string, object> {
				{ "Population", _lastPopulationStep }
			});
        }
    }
    #endregion AnalyticsFunnel

    #region EasyDecal

    /// <summary>
    /// Static so the static decal factory can reach it; each AwakeSingleton overwrites it with the
    /// current game scene.
    /// </summary>
    private static Scene EasyDecalPoolInstantiationScene;

    static InstantiationDelegate _easyDecalPoolInstantiationDelegate = null;
    /// <summary>
    /// Takes a pooled decal instead of instantiating one and resets it before use; the parent
    /// argument is not used.
    /// </summary>
    static EasyDecal PoolInstantiation(GameObject decalPrefab, GameObject parent, Vector3 position, Quaternion rotation) {
        EasyDecal decal = PoolManager.instance.GetPool(EasyDecalPoolInstantiationScene, decalPrefab).TakeInstance(position, rotation).GetComponent<EasyDecal>();
        decal.Reset(true);
        return decal;
    }

    #endregion EasyDecal

    #region Saving & Loading

    public void QuickSave() {
        mainLogic.ShowSavingGameScreen(ScriptLocalization.Get("GameSaving"));
        Save.QuickSave();
    }

    public void QuickLoad() {
        // Set before the load starts: the load exits this game scene at once, and that exit must
        // not bring the menu up (it clears the flag, so the next exit, e.g. of a failed load, does).
        mainLogic.skipMainMenuTransition = true;
        // On success, loading is marked first and then locked, because the setter ignores writes
        // once locked; a refused load gives the menu transition back.
        if (Save.QuickLoad()) {
			GameLoading = true;
            _lockedLoadingSaving = true;
        } else {
            mainLogic.skipMainMenuTransition = false;
        }
    }

    /// <summary>
    /// Wraps a save routine. A second call while saving does nothing. Game time is frozen for the
    /// duration and the previous scale is restored afterwards.
    /// </summary>
    public IEnumerator SaveGameCoroutine(Func<IEnumerator> SaveGame) {
        if (!GameSaving) {
            // With a finite yield time the save waits for the end of the frame before freezing and
            // one more frame after, so that frame finishes rendering first.
            if (Save.yieldTime < Single.PositiveInfinity) {
                yield return new WaitForEndOfFrame();
			}
			GameSaving = true;
			float previousTimeScale = Time.timeScale;
			Time.timeScale = 0.0f;

            if (Save.yieldTime < Single.PositiveInfinity) {
                yield return null;
            }
            
            // Steps the routine by hand and forwards each yielded value, so its waits still apply
            // within this coroutine.
            IEnumerator enumerator = SaveGame();
			while (enumerator.MoveNext()) {
                yield return enumerator.Current;
            }

			// The saving flag stays set until the end of the last frame, so Update and autosave
			// stay idle through it.
			yield return new WaitForEndOfFrame();
			GameSaving = false;
            Time.timeScale = previousTimeScale;

        }
    }

    IEnumerator _AutoSaveCoroutineHandle;

    BulletInstantiator _BulletInstantiator;

    /// <summary>
    /// Restarts autosave so a changed interval takes effect; the timer starts again from zero.
    /// </summary>
    public void UpdateAutoSave() {
		if (_AutoSaveCoroutineHandle != null) {
			StopCoroutine(_AutoSaveCoroutineHandle);
		}
		_AutoSaveCoroutineHandle = AutoSave(Profile.autoSaveInterval);
        StartCoroutine(_AutoSaveCoroutineHandle);
    }

    /// <summary>
    /// Runs once after Init. It finishes the camera load, drops the loading screen and picks the
    /// sound snapshot for a new game, a final battle, war or normal play. It restores time scale 1,
    /// clears both flags and leaves the scene if the load failed.
    /// </summary>
    public void FinishInitializingOrLoading(GameSceneController.Context context) {
        if (GameInitializing || GameLoading) {
			if (GameLoading && mainCamera != null) {
				mainCamera.OnLoadFinished();
			}
			mainLogic.UnsetLoading();

            if (!GameLoadFailed) {
                if (!GameLoading) {
					SoundManager.instance.DelayedTransitionToSnapshot("EnterAtmosphere", 2.0f);
					SoundManager.instance.PauseGameSFX(false);
                } else {
                    // Loaded Game
                    if(gameState == GameState.FinalBattle || gameState == GameState.Outro) {
                        SoundManager.instance.TransitionToSnapshot("InGameFinalBattle");
                    } else {
						SoundManager.instance.TransitionToSnapshot(hiveManager.IsWarStatusActive ? "InGameAction" : "InGameNormal");
                    }
					SoundManager.instance.PauseGameSFX(false);
                }
				Time.timeScale = 1f;
			}
            GameInitializing = false;
            GameLoading = false;
			if (GameLoadFailed) {
				mainLogic.ExitGameSceneLoadFailed();
            }
        }
    }
	/// <summary>
	/// Picks the owner of a saved object by its type, checked in this order. Enemies match exactly
	/// or by subclass, artifacts, prison traps, mole esters and relay effects match exactly, and
	/// structures, bullets, drones and settings match by subclass only. Any other type returns
	/// null.
	/// </summary>
	public GameObject LoadGameInstantiator(SaveLoadContextManager ctx) {
        if (ctx.ObjectData.ObjectType == typeof(EnemyController) || ctx.ObjectData.ObjectType.IsSubclassOf(typeof(EnemyController))) {
            return enemyManager.GetLoadingInstance(ctx);
        } else if (ctx.ObjectData.ObjectType == typeof(ArtifactController)) {
            return ArtifactManager.GetLoadingInstance(ctx);
        } else if (ctx.ObjectData.ObjectType.IsSubclassOf(typeof(StructureController))) {
            return structureManager.GetLoadingStructureInstance(ctx, player);
        } else if (ctx.ObjectData.ObjectType == typeof(EnergyRelayConnectionEffect) || ctx.ObjectData.ObjectType == typeof(EnergyRelayNodeEffect)) {
            return player.GetLoadingInstance(ctx);
        } else if (ctx.ObjectData.ObjectType.IsSubclassOf(typeof(BulletControllerBase))) {
            return _BulletInstantiator.GetLoadingInstance(ctx);
        } else if (ctx.ObjectData.ObjectType.IsSubclassOf(typeof(Drone))) {
            return DroneManager.GetLoadingInstance(ctx, gameSettings, navigationManager);
        } else if (ctx.ObjectData.ObjectType == typeof(PrisonTrap)) {
            return PrisonController.GetLoadingInstance(ctx, gameSettings, navigationManager, sectorManager);
        } else if (ctx.ObjectData.ObjectType == typeof(MoleEsterController)) {
            return moleEsterManager.GetLoadingInstance(ctx);
        } else if (ctx.ObjectData.ObjectType.IsSubclassOf(typeof(BaseSettings))) {
            return gameSettings.GetLoadingInstance(ctx);
        }
        return null;
	}

    /// <summary>
    /// Rebuilds tipson areas from the restored air structures with spawning off, turns spawning
    /// back on unless war is active, reattaches the portal handler and recolours the light.
    /// </summary>
    void OnLoadFinished() {
        tipsonManager.DisableSpawning();
        foreach (StructureController structure in player.structures.InfluencingStructuresWithType(StructureInfluenceType.Air)) {
            tipsonManager.AddTipsonArea(structure, structure.GetInfluenceOut(StructureInfluenceType.Air).radius, true);
        }
		if (!hiveManager.warStatus.active) {
			tipsonManager.EnableSpawning();
		}
        
        if (player.structures.Portal != null) {
            player.structures.Portal.OnActivated += Portal_OnActivated;
        }
        if (finalBattleInProgress) {
            RefreshFinalBattleLight();
        }
    }

    /// <summary>
    /// Stores this object's state under fixed keys; LoadGame must read the same keys with the same
    /// types.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx) {
        ctx.Custom("_gameState", _gameState);
        ctx.Custom("_playTime", _playTime);
        ctx.Custom("_playerCheating", _playerCheating);
        ctx.Custom("_producersLastUpdate", _producersLastUpdate);
        ctx.Custom("_producerUpdateTimeArray", _producerUpdateTimeArray);
        ctx.Custom("IHeadManager", IHeadManager);
        ctx.Custom("startingStructuresTutorial", startingStructuresTutorial);
    }
    public void LoadGame(ISaveLoadContext ctx) {
        // Writes the field directly, so no state event fires and the setter starts no autosave;
        // the minimap is told by hand and autosave is started at the end.
        _gameState = (GameState)ctx.Custom("_gameState");
        miniMapRenderer.OnGameStateChanged(this, gameState);
        _playTime = (double)ctx.Custom("_playTime");
        _playerCheating = (bool)ctx.Custom("_playerCheating");
        _producersLastUpdate = (double)ctx.Custom("_producersLastUpdate");
        _producerUpdateTimeArray = (double[])ctx.Custom("_producerUpdateTimeArray");
        IHeadManager = (IHeadManager)ctx.Custom("IHeadManager", IHeadManager);
        // Saves older than version 2 have no tutorial entry and keep the one created in
        // AwakeSingleton.
        if (2 <= ctx.Version) {
            startingStructuresTutorial = (StartingStructuresTutorial)ctx.Custom("startingStructuresTutorial", startingStructuresTutorial);
        }
        
        _AutoSaveCoroutineHandle = AutoSave(Profile.autoSaveInterval);
        StartCoroutine(_AutoSaveCoroutineHandle);
    }

	/// <summary>
	/// Loops for as long as the interval is positive, so an interval of 0 or less turns autosave
	/// off. For example, 5 minutes waits 300 seconds of scaled time each round.
	/// </summary>
	IEnumerator AutoSave(int minutes) {
		while (minutes > 0) {
			yield return new WaitForSeconds(minutes * 60.0f);
            // Waits out any load or save, then saves only if CanSave allows, so a round in Intro,
            // Deploying, Outro or GameOver is skipped.
            while (isLoadingSaving) {
                yield return new WaitWhileLoadingSaving();
            }
            if (CanSave) {
				mainLogic.ShowSavingGameScreen(ScriptLocalization.Get("GameAutosaving"));
				Save.AutoSave();
			}
		}
	}
    #endregion
}
