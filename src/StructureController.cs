using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Base of every building and tower of the player. It ties together the structure's components:
/// Health (hit points), StructureMover (printing, lifting, flying, landing), StructureInfluences
/// (influences sent and received) and the model renderers, and keeps the player's bookkeeping
/// (PlayerStructures, PlayerEnergy, the maintenance manager) in step with them. Subclasses hook in
/// through the protected virtual methods; the member groups live in the StructureController.*.cs
/// partial files.
/// </summary>
[DisallowMultipleComponent]
public abstract partial class StructureController : MonoBehaviour, IUnit, IHealth, ITargetable, IMover, IColliderTriggerComponent, ISaveLoad
{
    #region Nested types

    /// <summary>
    /// State of one action button of the structure.
    /// </summary>
    public enum ActState
    {
        Hidden,
        Enabled,
        Disabled,
        Active,
        Count
    }

    /// <summary>
    /// Why a structure can't be lifted. Flags combine; Yes (0) means nothing blocks the lift.
    /// </summary>
    [Flags]
    public enum ECanLiftReason
    {
        Yes = 0,
        IsHQ = 1 << 0,
        StructureDamaged = 1 << 1,
        IsPrinting = 1 << 2,
        MaxFlyingStructuresLimitReached = 1 << 3,
        MissingResources = 1 << 4,
        IsDeploying = 1 << 5,
        PortalConstructionStarted = 1 << 6,
        IsRecycling = 1 << 7,
        IsUpgrading = 1 << 8,
    }

    /// <summary>
    /// Slots of actionStates, in the order of the action buttons of UIStructureActions.
    /// </summary>
    public enum EAction
    {
        Relocate,
        Repair,
        Upgrade,
        RepairAll,
        StopRepairAll,
        FocusOnMeteor,
        FocusOnTrap,
        DockPrisonTrap,
        Pause,
        Resume,
        SetRallyPoint,
        GoToRallyPoint,
        SelfDestruct,
        Count
    }

    /// <summary>
    /// Action slots as building subclasses name them (repair and research buildings).
    /// </summary>
    public enum BuildingAction
    {
        Fix = EAction.RepairAll,
        Remove = EAction.StopRepairAll,
        Pause = EAction.Pause,
        Resume = EAction.Resume,
    }

    /// <summary>
    /// Action slots as mines name them: Mine is the button shown while mining runs (pause it),
    /// MineDisable the one shown while it is switched off (resume it).
    /// </summary>
    public enum Action
    {
        Mine = EAction.Pause,
        MineDisable = EAction.Resume,
    }

    /// <summary>
    /// Why a structure can't be repaired. Flags combine; Yes (0) means it can.
    /// </summary>
    [Flags]
    public enum ECanBeRepairedReason
    {
        Yes = 0,
        /// <summary>Set when the structure is not damaged (it is at full health).</summary>
        IsDamaged = 1 << 0,
        /// <summary>Set when the structure is not on the ground.</summary>
        IsOnGround = 1 << 1,
        /// <summary>Set when no operational repair building reaches the structure.</summary>
        IsInRangeOfRepair = 1 << 2,
        MissingResources = 1 << 3,
    }

    /// <summary>
    /// What ended the structure. Set from the last damage source when it dies.
    /// </summary>
    public enum ReasonOfDeath
    {
        None,
        Enemy,
        Environment,
        Maintenance,
        SelfDestruct,
        Recycled,
        RemovedFromGame,
    }

    /// <summary>
    /// Movement state of the structure, from its StructureMover.
    /// </summary>
    public enum State
    {
        Print,
        Ground,
        Lifting,
        Flying,
        Landing,
    }

    #endregion

    #region Serialized fields

    [Header("Model")]
    [SerializeField]
    ModelRenderers _renderers;
    [SerializeField]
    List<Renderer> _renderersNoLowHealthMaterial;
    [SerializeField]
    List<Renderer> _renderersNoMidHealthMaterial;
    [Tooltip("Point that shooters aim at; the structure itself when unset.")]
    [SerializeField]
    GameObject _aimTarget;
    [Tooltip("Footprint radius used when the StructureMover has no placement obstacle.")]
    [SerializeField]
    float _radius;

    [Header("Printing")]
    [SerializeField]
    GameObject _printCollidersRoot;
    [Tooltip("x: depth of the pivot below the spawn point when printed, y: depth when the print starts. Zero takes 0 and the model height.")]
    [SerializeField]
    Vector2 _minMaxPrintHeight;

    [Header("Actions")]
    [Tooltip("Anchor of the action menu and alerts; created above the model when unset.")]
    [SerializeField]
    Transform _actionsPosition;

    [Header("Health")]
    [SerializeField]
    UnitHealthBar _healthBar;

    #endregion

    #region Core references

    /// <summary>
    /// Guards Awake, which runs once from Unity and may be forced earlier by Init.
    /// </summary>
    protected bool awaked;

    /// <summary>
    /// True from an Init made for a game load until OnLoadFinished.
    /// </summary>
    protected bool _gameLoading { get; private set; }

    public Player player { get; private set; }

    protected NavigationManager navigationManager { get; private set; }

    protected SectorManager sectorManager { get; private set; }

    public StructureSettings structureSettings { get; private set; }

    public UnitSettings settings { get { return structureSettings; } }

    protected CommonStructureSettings commonStructureSettings
    {
        get { return structureSettings != null ? structureSettings.commonStructureSettings : null; }
    }

    public StructureMover structureMover { get; private set; }

    protected StructureInfluences structureInfluences { get; private set; }

    protected Animator animator { get; private set; }

    /// <summary>
    /// True once the structure was registered with the player's structures (spawned ready or
    /// printed).
    /// </summary>
    bool _registeredInGame;

    /// <summary>
    /// Set while the structure is removed without the destruction effect (recycled, cancelled
    /// print, removed from the game).
    /// </summary>
    bool _silentRemoval;

    bool _destroyedRaised;

    #endregion

    #region Lifecycle

    protected virtual void Awake()
    {
        if (awaked)
            return;
        awaked = true;

        structureMover = GetComponent<StructureMover>();
        structureInfluences = GetComponent<StructureInfluences>();
        animator = GetComponent<Animator>();

        if (_onPrinted == null)
            _onPrinted = new UnityEvent();
        actionStates = new ActState[(int)EAction.Count];

        AwakeHealth();
        AwakeRendering();
        AwakeFlight();
        AwakeInfluences();
        AwakeActionsPosition();
    }

    protected virtual void Start()
    {
        // The state of the model may have changed between Init and the first frame (visibility,
        // operational state), so the animator speed and the health bar are brought in line once.
        UpdateShowingIsOperational();
        _healthBar.RefreshDisplay();
    }

    protected virtual void OnDestroy()
    {
        if (player != null && player.structures != null)
        {
            player.structures.OnFasterFlyingEnabled -= PlayerStructures_OnFasterFlyingEnabled;
        }

        HideOnMiniMap();
        HideMinimapInfluence();
        ClearDestinationController();
        ClearAlerts();
        HideRecycleTargetEffect();

        RaiseDestroyed();
    }

    /// <summary>
    /// Sets the structure up after it was spawned (or remade by a game load). Subclasses call it
    /// from their Init. When gameLoading is set, state that comes from the save is left alone and
    /// finished in OnLoadFinished.
    /// </summary>
    protected void InitStructure(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
    {
        // Init can come before Unity's Awake (the object is spawned inactive).
        Awake();

        _gameLoading = gameLoading;
        this.player = player;
        this.navigationManager = navigationManager;
        this.sectorManager = sectorManager;
        this.structureSettings = settings;
        this.isBeingPrinted = isBeingPrinted;
        _dead = false;
        reasonOfDeath = ReasonOfDeath.None;

        InitInfluences(gameLoading);
        InitFlight(gameLoading);
        InitSelection();
        InitHealth();

        if (!gameLoading)
        {
            if (isBeingPrinted)
            {
                // The printer raises the structure out of its floor; the model waits in its
                // birth pose until the print is done.
                ShowBirthPose();
            }
            else
            {
                DestroyPrintColliders();
                RegisterInGame(false);
            }

            UpdateInteractive();
            UpdateOperational();
            UpdateMiniMapIcon();
            RefreshActionStates();
        }

        // Spawned structures come inactive from the StructureManager; they join the scene here.
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);
    }

    /// <summary>
    /// Registers the structure with the player: the structure lists, energy sources, attack
    /// warnings and the maintenance protection (not the HQ's: it takes no air in, so the maintenance
    /// would hold it in the fog). printed is true when the structure came out of a
    /// printer (its capacity was reserved when it was queued).
    /// </summary>
    void RegisterInGame(bool printed)
    {
        if (_registeredInGame || player == null || player.structures == null)
            return;
        _registeredInGame = true;

        player.structures.RegisterStructure(this, printed);
        // The HQ becomes the main energy source through RegisterHQ; registering it here first would
        // keep it from being the main one.
        if (!(this is HQController))
            player.structures.RegisterEnergySource(this);
        player.structures.RegisterAttackWarningManager(this);

        if (!(this is HQController) && GameLogic.instanceExists && GameLogic.instance.maintenanceManager != null)
            GameLogic.instance.maintenanceManager.AddStructure(this);

        if (IsDamaged())
            player.structures.RegisterDamagedStructure(this);
        if (rendererEvents != null && rendererEvents.isVisible)
            player.structures.RegisterVisibleStructure(this);
    }

    /// <summary>
    /// Removes the structure from the player's bookkeeping; the inverse of RegisterInGame.
    /// </summary>
    void DeregisterFromGame()
    {
        if (player == null || player.structures == null)
            return;

        player.structures.DeregisterDamagedStructure(this);
        player.structures.DeregisterVisibleStructure(this);

        if (_registeredInGame)
        {
            _registeredInGame = false;
            player.structures.DeregisterAttackWarningManager(this);
            if (!(this is HQController))
                player.structures.DeregisterEnergySource(this);
            player.structures.DeregisterStructure(this);
        }
    }

    /// <summary>
    /// Takes the structure out of the scene: listeners of destroyed let it go, the mover leaves its
    /// sector and the object is destroyed once nothing refers to it any more.
    /// </summary>
    public virtual void Destroy()
    {
        RaiseDestroyed();

        if (structureMover != null)
            structureMover.StructureDestroyed();

        HideOnMiniMap();
        HideMinimapInfluence();
        ClearDestinationController();
        ClearAlerts();

        if (gameObject.activeInHierarchy)
            WorldUtils.DestroyGameObject(this);
        else
            UnityEngine.Object.Destroy(gameObject);
    }

    void RaiseDestroyed()
    {
        if (_destroyedRaised)
            return;
        _destroyedRaised = true;
        if (destroyed != null)
            destroyed(this);
    }

    /// <summary>
    /// Removes every structure kind for good, without a destruction effect (the player's structures
    /// are cleared, for example before the final battle).
    /// </summary>
    public void RemoveFromTheGame()
    {
        RemoveSilently(ReasonOfDeath.RemovedFromGame);
    }

    /// <summary>
    /// Kills the structure without the destruction effect and removes it at once.
    /// </summary>
    void RemoveSilently(ReasonOfDeath reason)
    {
        if (_dead)
            return;
        _silentRemoval = true;
        reasonOfDeath = reason;
        Kill();
    }

    #endregion

    #region Type queries

    public bool IsBuilding()
    {
        return this is BuildingController;
    }

    public bool IsTower()
    {
        return this is TowerController;
    }

    #endregion

    #region Save / Load

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Prefab(structureSettings.name, true);

        bool alive = IsAlive();
        ctx.Custom("IsAlive", alive);
        ctx.Custom("reasonOfDeath", reasonOfDeath);
        // Dead structures keep only their wreck state; they are removed when the load finishes.
        if (alive)
            DoSaveGame(ctx);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        bool alive = (bool)ctx.Custom("IsAlive");
        reasonOfDeath = (ReasonOfDeath)ctx.Custom("reasonOfDeath");
        if (alive)
        {
            DoLoadGame(ctx);
        }
        else
        {
            // Health is not touched, so loading a wreck raises no death a second time.
            _dead = true;
        }
    }

    /// <summary>
    /// Called by the StructureManager once every saved object is loaded: restores what the save
    /// does not hold (event hookups, effects, animator pose) and lets subclasses finish theirs.
    /// </summary>
    public void OnLoadFinished()
    {
        if (_dead)
        {
            // A wreck saved mid-destruction is taken away without replaying its death.
            isBeingRemovedOnLoad = true;
            _gameLoading = false;
            _renderers.DisableRenderers();
            DisableGameColliders();
            Destroy();
            return;
        }

        if (isBeingPrinted)
            ActivatePrintColliders();
        else
            DestroyPrintColliders();

        // Health effects first: subclasses mirror them onto their parts in DoOnLoadFinished.
        UpdateHealthEffects();
        UpdateInteractive();
        UpdateMiniMapIcon();
        UpdateDestinationController();
        FixActionsPosition();
        _healthBar.moving = !IsOnGround();
        _healthBar.RefreshDisplay();

        if (isMarkedForRecycling && !isBeingRecycled)
            ShowRecycleTargetEffect();

        // The attack warning manager is not part of the save.
        if (_registeredInGame && player != null)
            player.structures.RegisterAttackWarningManager(this);

        DoOnLoadFinished();

        _gameLoading = false;
        RefreshActionStates();
    }

    /// <summary>
    /// Writes the state of a live structure; subclasses add theirs after calling the base.
    /// </summary>
    protected virtual void DoSaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("maxHealth", MaxHealthValue());
        ctx.Custom("health", HealthValue());
        ctx.Custom("isBeingPrinted", isBeingPrinted);
        ctx.Custom("_registeredInGame", _registeredInGame);
        ctx.Custom("isOperational", isOperational);
        ctx.Custom("_forcedNotSendingInfluences", _forcedNotSendingInfluences);
        ctx.Custom("isBeingRecycled", isBeingRecycled);
        ctx.Custom("markerRecycleBuilding", markerRecycleBuilding);
        ctx.Custom("_beingRepairedBy", _beingRepairedBy);
        ctx.Custom("_attackWarningTimeLeft", _attackWarningTimeLeft);
        ctx.Custom("actionsPositionLocalY", actionsPositionLocalY);
    }

    /// <summary>
    /// Reads what DoSaveGame wrote, in the same order. Subclasses read theirs after calling the
    /// base, so isOperational and the printing state are already restored for them.
    /// </summary>
    protected virtual void DoLoadGame(ISaveLoadContext ctx)
    {
        SetMaxHealthValue((float)ctx.Custom("maxHealth"));
        SetHealthValue((float)ctx.Custom("health"));
        isBeingPrinted = (bool)ctx.Custom("isBeingPrinted");
        _registeredInGame = (bool)ctx.Custom("_registeredInGame");
        isOperational = (bool)ctx.Custom("isOperational");
        _forcedNotSendingInfluences = (bool)ctx.Custom("_forcedNotSendingInfluences");
        isBeingRecycled = (bool)ctx.Custom("isBeingRecycled");
        markerRecycleBuilding = (RecycleController)ctx.Custom("markerRecycleBuilding", markerRecycleBuilding);
        _beingRepairedBy = (List<RepairController>)ctx.Custom("_beingRepairedBy", _beingRepairedBy);
        if (_beingRepairedBy == null)
            _beingRepairedBy = new List<RepairController>();
        _attackWarningTimeLeft = (float)ctx.Custom("_attackWarningTimeLeft");
        actionsPositionLocalY = (float)ctx.Custom("actionsPositionLocalY");
    }

    /// <summary>
    /// Last step of a load: the animator pose and the operational look are set from the loaded
    /// state.
    /// </summary>
    protected virtual void DoOnLoadFinished()
    {
        DoLoadGameAnimator();
        UpdateShowingIsOperational();
    }

    #endregion
}
