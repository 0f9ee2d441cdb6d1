/*
 * Runs a deployable trap that flies between its dock and a ground point, opens to lure one enemy
 * at a time, closes on it and carries the capture back to the dock. Deploy and Dock store a
 * desired destination, and TryToGoToDesiredDestination asks PrisonTrapMover to fly only once the
 * trap is Closed. The mover's docked and on-ground events then open the trap or record the
 * capture. Opening and closing pass back and forth between the openState field, the animator-state
 * handlers and the nav obstacle's min-size and max-size events. RefreshTrapState folds the alive,
 * docked, on-ground, trapping and cargo flags into EState, and SaveGame, LoadGame and
 * OnLoadFinished rebuild all of this after a load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

using AL;
using System;
using AL.SoundManager;
using SoundManager = AL.SoundManager.SoundManager;

/// <summary>
/// Pooled component that is usable only after Init, which supplies settings, effects and the lure
/// range. InitOwner then supplies the prison, which most event handlers, trapping checks and effect
/// updates dereference.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(PrisonTrapMover))]
[RequireComponent(typeof(PrisonTrapNavMeshObstacle))]
public class PrisonTrap : PooledMonoBehaviour, IIdentifiable, IMover, IUnitProxy, ISaveLoad
{
    /// <summary>
    /// Public state, derived only in RefreshTrapState. The three Moving values split in-flight
    /// traps by whether the mover holds a ground destination and whether an enemy is carried.
    /// </summary>
    public enum EState
    {
        Docked,
        Deployed,
        Trapping,
        MovingToDock,
        MovingToDeploy,
        MovingToDockWithTrappedEnemy,
        Destroyed,
    }

    /// <summary>
    /// Opening and Closing are the transitions handed between the animator and the nav obstacle.
    /// Colliders are switched only on entering Closed or Open.
    /// </summary>
    private enum EOpenState
    {
        Closed,
        Opening,
        Open,
        Closing,
    }

    // Vista
    [Header("Model")]
    [SerializeField]
    private ModelRenderers _renderers;

    /// <summary>
    /// Renderers left out of the low-health material swap. Awake turns an empty list into null.
    /// </summary>
    [SerializeField]
    private List<Renderer> _renderersNoLowHealthMaterial;

    /// <summary>
    /// Renderers left out of the mid-health material swap. Awake turns an empty list into null.
    /// </summary>
    [SerializeField]
    private List<Renderer> _renderersNoMidHealthMaterial;

    /// <summary>
    /// Root toggled by the print-collider methods. When unassigned, ArePrintCollidersActive reports
    /// true.
    /// </summary>
    [SerializeField]
    private GameObject _printCollidersRoot;

    /// <summary>
    /// Enabled only in the closed collider set. Disabling it also tells the mover which layer lost
    /// its colliders.
    /// </summary>
    [SerializeField]
    private Collider _hitCollider;

    /// <summary>
    /// Active only in the open collider set.
    /// </summary>
    [SerializeField]
    private GameObject _uiOpenCollidersRoot;

    /// <summary>
    /// Active in the closed collider set, but only after Printed has been called.
    /// </summary>
    [SerializeField]
    private GameObject _uiClosedCollidersRoot;

    /// <summary>
    /// Walk colliders, active only in the open collider set.
    /// </summary>
    [SerializeField]
    private GameObject _walkRoot;

    /// <summary>
    /// Parent of the pooled hologram instance. Awake falls back to the trap's own transform when it
    /// is unset.
    /// </summary>
    [Header("Holograms")]
    [SerializeField]
    private Transform _hologramsSpawnPoint;

    /// <summary>
    /// Shown only in flight while carrying a trapped enemy. RefreshLights chooses between this root
    /// and the next one.
    /// </summary>
    [Header("Lights")]
    [SerializeField]
    private GameObject _trappedLightsRoot;

    [SerializeField]
    private GameObject _notTrappedLightsRoot;

    /// <summary>
    /// Seconds between Destroy and the pooled release. Awake clamps it to zero or more, and zero
    /// releases at once.
    /// </summary>
    [Header("Destruction")]
    [SerializeField]
    private float destroyTime = 5;

    /// <summary>
    /// Point that lured enemies are sent to, exposed as enemyDestination. Awake defaults it to the
    /// trap's transform.
    /// </summary>
    [Header("Navigation")]
    [SerializeField]
    private Transform _enemyTrapDestination;

    // Events
    [Header("Events")]
    [SerializeField]
    private UnityEvent OnSpawned;
    /// <summary>
    /// Invoked near the end of Destroy, before the delayed or immediate release.
    /// </summary>
    [SerializeField]
    private UnityEvent OnDied;
    /// <summary>
    /// Paired with the close sound when the obstacle starts growing to close the trap. The next
    /// event hides it once full size is reached, the close reverses or the open state settles.
    /// </summary>
    [SerializeField]
    private UnityEvent OnShowCloseEffect;
    [SerializeField]
    private UnityEvent OnHideCloseEffect;

    // Core
    private EnemySettings _trappedEnemy;
    /// <summary>
    /// Backing field for state. LoadGame writes it directly, so no OnStateChanged fires while
    /// loading.
    /// </summary>
    private EState _state;
    public event Action<PrisonTrap, EState> OnStateChanged;
    private NavigationManager navigationManager;
    /// <summary>
    /// Set once by Printed and cleared by Destroy. It gates the closed UI colliders.
    /// </summary>
    private Boolean _printed = false;
    /// <summary>
    /// Null means the trap wants to be docked. Otherwise it holds the ground point the trap should
    /// fly to and stay on.
    /// </summary>
    private Vector3? desiredDestination = null;
    /// <summary>
    /// Only a deploy overwrites it; a dock request leaves the last rotation in place.
    /// </summary>
    private Quaternion desiredRotation;
    /// <summary>
    /// Pooled marker, shown only while a ground destination is set and not yet reached.
    /// </summary>
    private MoveDestination destinationController;
    private EOpenState openState;
    /// <summary>
    /// Set when the lured enemy reaches the open trap and closing begins. While it is true,
    /// StopTrapping keeps the lure and TryToGoToDesiredDestination refuses to move.
    /// </summary>
    private bool isLuredEnemyOnTrap = false;
    /// <summary>
    /// Eligible enemies still to be let through before the next lure attempt. It is rolled in Init
    /// and on target changes, and re-rolled after each attempt in OnLureRangeEnter_Handler.
    /// </summary>
    private Int32 numberOfEnemiesToMiss = 0;
    /// <summary>
    /// Pool that activeHologram was taken from; the instance must be returned to this same pool.
    /// </summary>
    private Pool activeHologramPool;
    private GameObject activeHologram;
    public PrisonController prison { get; private set; }
    public Boolean isAlive { get; private set; }
    /// <summary>
    /// Visibility events of the model, used to switch the whole animator on and off.
    /// </summary>
    public new IRendererEvents rendererEvents { get { return _renderers.rendererEventsGroup; } }
    /// <summary>
    /// Local model bounds shifted by the trap's world position. Rotation and scale are not applied.
    /// </summary>
    public new Bounds bounds { get { Bounds boundsCpy = _renderers.localBounds; boundsCpy.center += transform.position; return boundsCpy; } }
    // IMover
    public event Action<PrisonTrap, bool> isDockedChanged;
    public event Action<PrisonTrap, bool> isOnGroundChanged;
    public event Action<PrisonTrap, Vector3?> OnDestinationChanged;
    public event Action<PrisonTrap, EnemySettings> OnTrappedEnemyChanged;
    public PrisonTrapSettings settings { get; private set; }
    /** It will be equal to dockTransform when the trap is docked in the plane. */
    public Transform dock { get { return prisonTrapMover.dock; } }
    public Boolean isDocked { get { return prisonTrapMover.isDocked; } }
    public Boolean isOnGround { get { return prisonTrapMover.isOnGround; } }
    /// <summary>
    /// True only on the ground inside a sector the mover reports as enemy-reachable. Trapping and
    /// the range effect both require it.
    /// </summary>
    public Boolean isReachable { get { return isOnGround && prisonTrapMover.sector != null && prisonTrapMover.sector.enemyReachable; } }
    public Boolean isMovingToDock { get { return state == EState.MovingToDock || state == EState.MovingToDockWithTrappedEnemy; } }
    public Vector3? destination { get { return desiredDestination; } }
    // End IMover

    protected Animator animator { get; private set; }
    /// <summary>
    /// State names hashed once below. TryEnableAnimator and OnLoadFinished play these states
    /// directly by hash.
    /// </summary>
    protected const string ANIM_STATE_IDLE_NAME = "Idle";
    protected const string ANIM_STATE_DOCKED_NAME = "Docked";
    protected const string ANIM_STATE_IDLE_OPEN_NAME = "IdleOpen";
    protected const string ANIM_STATE_OPEN_NAME = "Open";
    protected const string ANIM_STATE_CLOSE_NAME = "Close";
    const string ANIM_OPEN_NAME = "open";
    const string ANIM_DOCK_NAME = "dock";
    protected static int animStateIdleID = Animator.StringToHash(ANIM_STATE_IDLE_NAME);
    protected static int animStateDockedID = Animator.StringToHash(ANIM_STATE_DOCKED_NAME);
    protected static int animStateIdleOpenID = Animator.StringToHash(ANIM_STATE_IDLE_OPEN_NAME);
    protected static int animStateOpenID = Animator.StringToHash(ANIM_STATE_OPEN_NAME);
    protected static int animStateCloseID = Animator.StringToHash(ANIM_STATE_CLOSE_NAME);
    static int animOpenID = Animator.StringToHash(ANIM_OPEN_NAME);
    static int animDockID = Animator.StringToHash(ANIM_DOCK_NAME);

    /// <summary>
    /// Guards Awake, which Init also calls. A pooled instance is therefore wired up even if Init
    /// runs before Unity's Awake, and never twice.
    /// </summary>
    protected bool awaked;

    protected PrisonTrapMover prisonTrapMover { get; private set; }
    protected PrisonTrapNavMeshObstacle prisonTrapNavObstacle { get; private set; }

    // Trapping
    public Boolean isTrapping { get; private set; }
    public Vector3 enemyDestination { get { return _enemyTrapDestination.position; } }
    public EnemyController luredEnemy { get; private set; }
    public Boolean isEnemyLured { get { return luredEnemy != null; } }
    /// <summary>
    /// Settings of the enemy the trap carries. Assigning a different value raises
    /// OnTrappedEnemyChanged and recomputes the state; assigning an equal value does nothing.
    /// </summary>
    public EnemySettings trappedEnemy
    {
        get { return _trappedEnemy; }
        private set
        {
            if (_trappedEnemy != value)
            {
                _trappedEnemy = value;

                if (OnTrappedEnemyChanged != null)
                    OnTrappedEnemyChanged(this, _trappedEnemy);

                RefreshTrapState();
            }
        }
    }
    public Boolean containsTrappedEnemy { get { return trappedEnemy != null; } }
    /// <summary>
    /// The setter refreshes the minimap icon even when the value is unchanged. OnStateChanged is
    /// raised by RefreshTrapState, not here.
    /// </summary>
    public EState state
    {
        get { return _state; }
        private set
        {
            if (_state != value)
            {
                _state = value;
            }
            UpdateMiniMapIcon();
        }
    }

    /// <summary>
    /// When docked, this is true only if docking is wanted. On the ground the trap must be within
    /// 0.1 units of the desired point: 0.05 away passes and 0.2 fails. In flight it is always
    /// false.
    /// </summary>
    private Boolean isAtDesiredDockOrDestination
    {
        get
        {
            if (isDocked)
            {
                return desiredDock;
            }
            else if (isOnGround)
            {
                return desiredDestination != null && UnitLocator.Distance(transform.position, (Vector3)desiredDestination) <= 0.1f;
            }
            return false;
        }
    }

    /// <summary>
    /// The dock is wanted exactly when no ground destination is stored.
    /// </summary>
    private Boolean desiredDock { get { return desiredDestination == null; } }

    /// <summary>
    /// The owning prison as an IUnit; it is null until InitOwner.
    /// </summary>
    public IUnit unit { get { return prison; } }

    /// <summary>
    /// Caches sibling components, starts with every collider set off and subscribes once to the
    /// mover and obstacle events.
    /// </summary>
    protected virtual void Awake()
    {
        if (awaked)
            return;
        awaked = true;

        _renderers.Init(this, transform.position, ModelRenderers.InitFlags.NoRendererShadow);

        _renderers.rendererEventsGroup.becameVisible += OnRendererBecameVisible;
        _renderers.rendererEventsGroup.becameInvisible += OnRendererBecameInvisible;

        // An empty exclusion list is replaced by null, so the health-effect calls receive null
        // rather than an empty list.
        if (_renderersNoLowHealthMaterial != null && _renderersNoLowHealthMaterial.Count == 0)
            _renderersNoLowHealthMaterial = null;

        if (_renderersNoMidHealthMaterial != null && _renderersNoMidHealthMaterial.Count == 0)
            _renderersNoMidHealthMaterial = null;

        destroyTime = Mathf.Max(0, destroyTime);

        prisonTrapMover = GetComponent<PrisonTrapMover>();
        prisonTrapNavObstacle = GetComponent<PrisonTrapNavMeshObstacle>();
        animator = GetComponent<Animator>();

        if (_hologramsSpawnPoint == null)
            _hologramsSpawnPoint = transform;

        if (_enemyTrapDestination == null)
            _enemyTrapDestination = transform;

        DisableOpenUIColliders();
        DisableClosedUIColliders();
        DisableHitColliders();

        DisableWalkColliders();

        // AlwaysAnimate stops Unity's own culling. Off-screen pausing is done instead by enabling
        // and disabling the animator in TryEnableAnimator and TryDisableAnimator.
        if (animator != null)
            animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;

        if (prisonTrapMover != null)
        {
            prisonTrapMover.isDockedChanged += PrisonTrapMover_isDockedChanged;
            prisonTrapMover.isOnGroundChanged += PrisonTrapMover_isOnGroundChanged;
            prisonTrapMover.destinationChanged += PrisonTrapMover_destinationChanged;
            prisonTrapMover.startedLifting += PrisonTrapMover_startedLifting;
        }

        if (prisonTrapNavObstacle != null)
        {
            prisonTrapNavObstacle.OnMinSizeReached += PrisonTrapNavObstacle_OnMinSizeReached;
            prisonTrapNavObstacle.OnMaxSizeReached += PrisonTrapNavObstacle_OnMaxSizeReached;
        }
    }

    /// <summary>
    /// Resets a pooled trap for a new life. With gameLoading, the open state, colliders, lure and
    /// state are left for LoadGame and OnLoadFinished. Otherwise the trap starts Docked and Closed,
    /// with a fresh miss count.
    /// </summary>
    public virtual void Init(bool gameLoading, PrisonTrapSettings settings, NavigationManager navigationManager, SectorManager sectorManager)
    {
        Awake();

        this.navigationManager = navigationManager;
        this.settings = settings;

        // Listeners from a previous life are dropped.
        isDockedChanged = null;
        isOnGroundChanged = null;

        isAlive = true;

        desiredDestination = null;

        openState = EOpenState.Closed;

        _renderers.EnableRenderers();
        ResetHealthEffects();

        // Area controllers are built once per instance, while the range controller below is
        // rebuilt on every Init.
        if (!areaEffectsInitialized)
        {
            areaEffectsInitialized = true;
            areaEffectController = new EffectController(gameObject, settings.areaEffect);
            areaOverlapEffectController = new EffectController(gameObject, settings.areaOverlapEffect);
        }

        prisonTrapMover.Init(gameLoading, navigationManager, sectorManager, animator);
        // radius is read from the mover, so the obstacle is sized only after the mover has been
        // initialised on the line above.
        prisonTrapNavObstacle.Init(radius);
        rangeEffectController = new EffectController(gameObject, settings.prisonTrapRangeEffect);

        // Needs settings, which was assigned above, because the capsule uses settings.trapRange.
        CreateOrUpdateLureRange();

        HideCloseEffect();

        if (!gameLoading)
        {
            UseClosedColliders();

            if (rendererEvents.isVisible)
                TryEnableAnimator();
            else
                TryDisableAnimator();

            isLuredEnemyOnTrap = false;
            // With trapping off, this only clears any leftover flag. luredEnemy is then dropped
            // directly, without telling the enemy.
            StopTrapping();

            luredEnemy = null;
            trappedEnemy = null;

            ShowTrappedLights(false);
            ShowNotTrappedLights(false);

            RefreshHologram();

            state = EState.Docked;
            RefreshTrapState();

            // The int overload of Random.Range excludes its maximum, hence the +1. A CaptureRange
            // of (2, 4) yields 2, 3 or 4 enemies to skip.
            numberOfEnemiesToMiss = UnityEngine.Random.Range((int)settings.CaptureRange.x, (int)settings.CaptureRange.y + 1);
        }

        if (OnSpawned != null)
            OnSpawned.Invoke();
    }

    private Boolean areaEffectsInitialized = false;

    /// <summary>
    /// Binds the trap to its prison. Destroy removes every handler subscribed here.
    /// </summary>
    public virtual void InitOwner(bool gameLoading, PrisonController prison, Transform flyParent, Transform dock)
    {
        this.prison = prison;

        if (prison != null)
        {
            prison.isOperationalChanged += Prison_isOperationalChanged;
            prison.OnIsUpgradedChanged += Prison_OnIsUpgradedChanged;
            prison.OnTargetedEnemyTypeChanged += Prison_OnTargetedEnemyTypeChanged;
            prison.isHighlightedChanged += Prison_isHighlightedChanged;
            prison.isSelectedChanged += Prison_isSelectedChanged;
        }

        prisonTrapMover.InitOwner(gameLoading, flyParent, dock);

        CreateHighlighter();
    }

    /// <summary>
    /// Turns the component off as soon as Unity starts it. Destroy re-enables it before starting
    /// the delayed release.
    /// </summary>
    protected virtual void Start()
    {
        this.enabled = false;
    }

    /// <summary>
    /// Only the first call enables the closed UI colliders. Later switches to the closed set check
    /// _printed for the same purpose.
    /// </summary>
    public void Printed()
    {
        if (!_printed)
        {
            _printed = true;
            EnableClosedUIColliders();
        }
    }

    public Boolean CanDeploy(Vector3 desiredDestination, out Vector3 destination)
    {
        return prisonTrapMover.CanDeploy(desiredDestination, out destination);
    }

    /// <summary>
    /// Extended query that also reports overlapping movers and landing markers, optionally filling
    /// the given lists.
    /// </summary>
    public Boolean CanDeploy(Vector3 position, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers = null, System.Collections.Generic.IList<MoveDestination> overlappingLandDestinations = null)
    {
        return prisonTrapMover.CanDeploy(position, out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
    }

    /// <summary>
    /// A null rotation becomes identity, and the landing point from CanDeploy replaces the
    /// requested point before it is stored. If the mover refuses, the method returns false and
    /// changes nothing.
    /// </summary>
    public Boolean Deploy(Vector3 destination, Quaternion? rotation)
    {
        Quaternion realRotation = rotation == null ? Quaternion.identity : (Quaternion)rotation;

        Vector3 raycastDestination;
        if (CanDeploy(destination, out raycastDestination))
        {
            SetDesiredDestination(false, raycastDestination, realRotation);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks only that the trap is not already docked, so a trap already flying home can be told
    /// to dock again.
    /// </summary>
    public Boolean CanDock()
    {
        return !isDocked;
    }

    public Boolean Dock()
    {
        if (CanDock())
        {
            SetDesiredDestination(true, Vector3.zero, Quaternion.identity);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Tears the trap down for the pool. isAlive is cleared first, so UpdateDestinationController
    /// returns the marker and the collider helpers become no-ops. UpdateAreaEffect and
    /// UpdateRangeEffect run while prison is still set, because they read it and it is cleared
    /// further down.
    /// </summary>
    public override void Destroy()
    {
        isDockedChanged = null;
        isOnGroundChanged = null;
        _printed = false;
        isAlive = false;

        desiredDestination = null;

        openState = EOpenState.Closed;

        _renderers.DisableRenderers();
        ResetHealthEffects();

        // A growing obstacle means the close effect is showing, so it is hidden before the resize
        // is stopped.
        if (prisonTrapNavObstacle.isResizing)
        {
            if (prisonTrapNavObstacle.isGrowing)
                HideCloseEffect();
            prisonTrapNavObstacle.StopResizing();
        }
        prisonTrapNavObstacle.DisableNavObstacle();

        UpdateDestinationController();

        TryDisableAnimator();

        prisonTrapMover.Destroyed();

        isLuredEnemyOnTrap = false;
        StopTrapping();
        DestroyLureRange();
        // StopTrapping unlures only when trapping was on. A trap closing on its enemy is not
        // trapping, so this call covers that case; the move retry inside UnlureEnemy returns at
        // once because isAlive is false.
        if (isEnemyLured)
            UnlureEnemy();

        luredEnemy = null;
        trappedEnemy = null;

        UpdateAreaEffect();
        UpdateRangeEffect();
        RefreshHologram();
        RefreshTrapState();
        ShowTrappedLights(false);
        ShowNotTrappedLights(false);

        DeactivatePrintColliders();
        DisableOpenUIColliders();
        DisableClosedUIColliders();
        DisableHitColliders();
        DisableWalkColliders();

        if (prison != null)
        {
            prison.isOperationalChanged -= Prison_isOperationalChanged;
            prison.OnIsUpgradedChanged -= Prison_OnIsUpgradedChanged;
            prison.OnTargetedEnemyTypeChanged -= Prison_OnTargetedEnemyTypeChanged;
            prison.isSelectedChanged -= Prison_isSelectedChanged;
            prison.isHighlightedChanged -= Prison_isHighlightedChanged;
            prison = null;
        }

        if (OnDied != null)
            OnDied.Invoke();

        // Zero releases immediately. A positive delay goes through DestroyAfterTime.
        if (0 < destroyTime)
        {
            this.enabled = true;
            StartCoroutine(DestroyAfterTime(destroyTime));
        }
        else
        {
            base.Destroy();
        }
    }

    /// <summary>
    /// Shared entry point for Deploy, Dock and the dock fallback in TryToGoToDesiredDestination.
    /// The marker is refreshed before the move attempt, and state is recomputed last, after
    /// listeners hear of the new destination.
    /// </summary>
    private void SetDesiredDestination(Boolean dock, Vector3 destination, Quaternion rotation)
    {
        if (dock)
        {
            desiredDestination = null;
        }
        else
        {
            desiredDestination = destination;
            desiredRotation = rotation;
        }

        UpdateDestinationController();
        TryToGoToDesiredDestination();

        if (OnDestinationChanged != null)
            OnDestinationChanged(this, destination);

        RefreshTrapState();
    }

    /// <summary>
    /// Acts on the stored wish. A trap that is carrying an enemy, closing on one, or already where
    /// it should be does not fly; in the last case, if it is on the ground, it opens instead.
    /// Otherwise flight is requested only once Closed, so an open trap is closed first.
    /// OnAnimatorStateEnterIdle calls back here when Closed is reached, and UnlureEnemy and the
    /// dock handler call back here when a blocking condition ends.
    /// </summary>
    private void TryToGoToDesiredDestination()
    {
        if (!isAlive)
            return;

        // Trap was lured or needs to be closed to take off
        if (containsTrappedEnemy || isLuredEnemyOnTrap || isAtDesiredDockOrDestination)
        {
            if (isAtDesiredDockOrDestination && isOnGround)
                OpenTrap();
            return;
        }

        // Clears any queued deploy point before a new choice is made.
        prisonTrapMover.UnsetDeployDestination();

        if (desiredDock)
        {
            // Flying is allowed only when Closed. Any other open state is steered toward Closed,
            // and the move resumes from OnAnimatorStateEnterIdle.
            if (openState == EOpenState.Closed)
            {
                prisonTrapMover.Dock();
            }
            else
            {
                CloseTrap();
            }
        }
        else
        {
            if (openState == EOpenState.Closed)
            {
                prisonTrapMover.Deploy((Vector3)desiredDestination, desiredRotation);
            }
            else
            {
                // While not Closed, the new point is queued on the mover and the trap closes. If
                // the mover rejects the point, the request becomes a dock, which recurses once
                // with desiredDestination null.
                if (prisonTrapMover.SetDeployDestination((Vector3)desiredDestination, desiredRotation))
                    CloseTrap();
                else
                    SetDesiredDestination(true, Vector3.zero, Quaternion.identity);
            }
        }
    }

    /// <summary>
    /// After the delay, the release also waits until no load or save is running.
    /// </summary>
    private IEnumerator DestroyAfterTime(float time)
    {
        yield return new WaitForSeconds(time);

        while (GameLogic.isLoadingSaving)
            yield return new WaitWhileLoadingSaving();

        base.Destroy();
    }

    /// <summary>
    /// Checks run in priority order. Example: a trap in flight with a mover destination is
    /// MovingToDeploy even while carrying an enemy, because the destination check comes before the
    /// cargo check. OnStateChanged fires only when the result differs.
    /// </summary>
    private void RefreshTrapState()
    {
        EState oldState = state;

        if (!isAlive)
            state = EState.Destroyed;
        else if (isDocked)
            state = EState.Docked;
        else if (isOnGround)
            if (isTrapping)
                state = EState.Trapping;
            else
                state = EState.Deployed;
        else if (prisonTrapMover.destination != null)
            state = EState.MovingToDeploy;
        else if (containsTrappedEnemy)
            state = EState.MovingToDockWithTrappedEnemy;
        else
            state = EState.MovingToDock;

        if (oldState != state && OnStateChanged != null)
            OnStateChanged(this, state);
    }

    /// <summary>
    /// During Opening and Closing the previous collider set stays active. RefreshTrapping then
    /// starts trapping only in Open, so every other state stops it.
    /// </summary>
    private void SetOpenState(EOpenState newOpenState)
    {
        if (newOpenState == EOpenState.Closed)
        {
            UseClosedColliders();
            HideCloseEffect();
        }
        else if (newOpenState == EOpenState.Open)
        {
            UseOpenColliders();
            HideCloseEffect();
        }
        openState = newOpenState;

        RefreshTrapping(); // try to lure
    }

    /// <summary>
    /// From Closed, the open animation starts. From Closing, the close is reversed at whichever
    /// stage it has reached. Opening and Open are left as they are.
    /// </summary>
    private void OpenTrap()
    {
        if (openState == EOpenState.Closed)
        {
            TryEnableAnimator();

            AnimatorSetTrapOpen();
            SetOpenState(EOpenState.Opening);
        }
        else if (openState == EOpenState.Closing)
        {
            // A close that is still growing the obstacle has not animated yet, so shrinking undoes
            // it.
            if (prisonTrapNavObstacle.isResizing)
            {
                if (!prisonTrapNavObstacle.isShrinking)
                {
                    prisonTrapNavObstacle.Shrink();
                    HideCloseEffect();
                }
            }
            else
            {
                // The obstacle has finished growing and the close animation is running, so the
                // open bool is set again to reverse it.
                TryEnableAnimator();

                AnimatorSetTrapOpen();
            }
            SetOpenState(EOpenState.Opening);
        }
    }

    /// <summary>
    /// From Open, the obstacle grows first, and the close animation waits for OnMaxSizeReached.
    /// From Opening, a running shrink is turned into growth; if the animation is still opening, its
    /// bool is cleared instead. Closed and Closing are ignored.
    /// </summary>
    private void CloseTrap()
    {
        if (openState == EOpenState.Open)
        {
            prisonTrapNavObstacle.EnableNavObstacle();

            if (!prisonTrapNavObstacle.isGrowing)
            {
                prisonTrapNavObstacle.Grow();
                ShowCloseEffect();
            }
            
            TryEnableAnimator();
            SetOpenState(EOpenState.Closing);
        }
        else if (openState == EOpenState.Opening)
        {
            if (prisonTrapNavObstacle.isResizing)
            {
                if (!prisonTrapNavObstacle.isGrowing)
                {
                    prisonTrapNavObstacle.Grow();
                    ShowCloseEffect();
                }
            }
            else
            {
                TryEnableAnimator();

                AnimatorSetTrapClosed();
            }
            SetOpenState(EOpenState.Closing);
        }
    }

    /// <summary>
    /// Reads settings, so it needs Init to have run.
    /// </summary>
    private void ShowCloseEffect()
    {
        if (OnShowCloseEffect != null)
            OnShowCloseEffect.Invoke();

        SoundManager.instance.PlaySoundEffect(settings.TrapClearBeforeCloseSound, transform.position);
    }

    private void HideCloseEffect()
    {
        if (OnHideCloseEffect != null)
            OnHideCloseEffect.Invoke();
    }

    /// <summary>
    /// Does nothing once dead, so handlers firing after Destroy leave the colliders off.
    /// </summary>
    private void UseOpenColliders()
    {
        if (isAlive) {
            DisableClosedUIColliders();
            DisableHitColliders();
            EnableOpenUIColliders();
            EnableWalkColliders();
        }
    }

    /// <summary>
    /// The closed UI colliders come back only after Printed. The hit collider is enabled either
    /// way.
    /// </summary>
    private void UseClosedColliders()
    {
        if (isAlive) {
            DisableOpenUIColliders();
            DisableWalkColliders();
            if (_printed)
                EnableClosedUIColliders();

            EnableHitColliders();
        }
    }

    private void AnimatorSetTrapOpen()
    {
        animator.SetBool(animOpenID, true);
    }

    private void AnimatorSetTrapClosed()
    {
        animator.SetBool(animOpenID, false);
    }

    /// <summary>
    /// Runs only for a living trap that is grounded or docked and whose animator is off. It jumps
    /// to the Docked or IdleOpen state at a random point of the clip, and Update(0) applies that
    /// pose at once; traps enabled together therefore do not move in step.
    /// </summary>
    private void TryEnableAnimator()
    {
        if ((isOnGround || isDocked) && isAlive && !animator.enabled)
        {
            animator.enabled = true;

            if (isDocked)
            {
                animator.Play(animStateDockedID, 0, UnityEngine.Random.Range(0f, 1f));
                animator.Update(0);
            }
            else if (isOnGround)
            {
                animator.Play(animStateIdleOpenID, 0, UnityEngine.Random.Range(0f, 1f));
                animator.Update(0);
            }
        }
    }

    /// <summary>
    /// Switches the animator off only while the open state is settled and the model is invisible.
    /// Opening and Closing advance through the animator-state handlers below, so the animator keeps
    /// running during them.
    /// </summary>
    private void TryDisableAnimator()
    {
        if ((isOnGround || isDocked || !isAlive) && (openState == EOpenState.Closed || openState == EOpenState.Open))
        {
            if (!rendererEvents.isVisible && animator.enabled)
            {
                animator.Stop();

                animator.enabled = false;
            }
        }
    }

    /// <summary>
    /// Shows the pooled marker while a living trap has an unreached ground destination, and
    /// otherwise returns it to settings.destinationPool. The selection flag is copied from the
    /// prison on every refresh.
    /// </summary>
    private void UpdateDestinationController()
    {
        if (isAlive && desiredDestination != null && !isAtDesiredDockOrDestination)
        {
            if (destinationController == null)
            {
                if (settings != null && settings.destinationPool != null)
                {
                    GameObject destinationGo = settings.destinationPool.TakeInstance();
                    destinationController = destinationGo.GetComponent<MoveDestination>();
                    destinationController.Init(navigationManager, this);
                }
            }

            destinationController.SetDestination((Vector3)desiredDestination, desiredRotation);
            destinationController.SetSelected(prison.isSelected);
            destinationController.SetLandAtDestination(true);
        }
        else if (destinationController != null)
        {
            destinationController.Clear();
            settings.destinationPool.ReturnInstance(destinationController.gameObject);
            destinationController = null;
        }
    }

    private void EnableOpenUIColliders()
    {
        if (_uiOpenCollidersRoot != null)
            _uiOpenCollidersRoot.SetActive(true);
    }

    private void DisableOpenUIColliders()
    {
        if (_uiOpenCollidersRoot != null)
            _uiOpenCollidersRoot.SetActive(false);
    }

    private void EnableClosedUIColliders()
    {
        if (_uiClosedCollidersRoot != null)
            _uiClosedCollidersRoot.SetActive(true);
    }

    private void DisableClosedUIColliders()
    {
        if (_uiClosedCollidersRoot != null)
            _uiClosedCollidersRoot.SetActive(false);
    }

    private void EnableHitColliders()
    {
        if (_hitCollider != null)
            _hitCollider.enabled = true;
    }

    /// <summary>
    /// Also notifies the mover with the terrain-navigator layer whenever the hit collider goes off,
    /// including in Awake.
    /// </summary>
    private void DisableHitColliders()
    {
        if (_hitCollider != null)
            _hitCollider.enabled = false;

        if (prisonTrapMover != null)
            prisonTrapMover.CollidersDisabled(WorldUtils.TerrainNavigatorLayer);
    }

    private void EnableWalkColliders()
    {
        if (_walkRoot != null)
            _walkRoot.SetActive(true);
    }

    private void DisableWalkColliders()
    {
        if (_walkRoot != null)
            _walkRoot.SetActive(false);
    }

    #region EffectRange
    /// <summary>
    /// Starts as the dummy, so Show and Hide can be called before Init; Init replaces it with a new
    /// controller.
    /// </summary>
    EffectController rangeEffectController = EffectController.dummy;

    public void ShowRange()
    {
        rangeEffectController.Show();
    }

    public void HideRange()
    {
        rangeEffectController.Hide();
    }

    void RefreshRange()
    {
        rangeEffectController.Refresh();
    }

    #endregion

    #region EffectArea

    /// <summary>
    /// Built once per instance in Init, guarded by areaEffectsInitialized. Until then the dummies
    /// stand in.
    /// </summary>
    private EffectController areaEffectController = EffectController.dummy;
    private EffectController areaOverlapEffectController = EffectController.dummy;

    /// <summary>
    /// Last value applied by UpdateAreaEffect, so Show and Hide run only on changes.
    /// </summary>
    Boolean _localAreaShown;

    /// <summary>
    /// Shows the area while the prison is alive and the trap is grounded, and the prison is either
    /// selected or highlighted.
    /// </summary>
    private void UpdateAreaEffect()
    {
        bool showLocalArea = prison.IsAlive() && IsOnGround() && (prison.isSelected || prison.isHighlighted);

        if (showLocalArea != _localAreaShown)
        {
            if (showLocalArea)
                ShowArea();
            else
                HideArea();

            _localAreaShown = showLocalArea;
        }
    }

    Boolean _localRangeShown;

    /// <summary>
    /// Unlike the area, the range needs a reachable sector and selection alone; highlighting does
    /// not count. _localRangeShown stops repeated Show and Hide calls.
    /// </summary>
    private void UpdateRangeEffect()
    {
        bool showLocalRange = prison.IsAlive() && isReachable && prison.isSelected;

        if (showLocalRange != _localRangeShown)
        {
            if (showLocalRange)
                ShowRange();
            else
                HideRange();

            _localRangeShown = showLocalRange;
        }
    }

    /// <summary>
    /// The lights are used only in flight. Docked and grounded traps show neither set.
    /// </summary>
    private void RefreshLights()
    {
        if (isDocked || isOnGround)
        {
            ShowTrappedLights(false);
            ShowNotTrappedLights(false);
        }
        else
        {
            ShowTrappedLights(containsTrappedEnemy);
            ShowNotTrappedLights(!containsTrappedEnemy);
        }
    }

    private void ShowTrappedLights(bool show)
    {
        if (_trappedLightsRoot != null)
            _trappedLightsRoot.SetActive(show);
    }

    private void ShowNotTrappedLights(bool show)
    {
        if (_notTrappedLightsRoot != null)
            _notTrappedLightsRoot.SetActive(show);
    }

    #endregion

    #region LureRange
    GameObject lureRangeContainer;
    const String PRISON_TRAP_LURE_RANGE_NAME = "Lure_Range";

    /// <summary>
    /// Builds the lure trigger once as an inactive child on the attack-range layer, filtered to
    /// enemies and sized by settings.trapRange. Destroy removes it, so the next Init rebuilds it
    /// with the settings of that time. Each call also drops any list of enemies recorded after a
    /// load.
    /// </summary>
    void CreateOrUpdateLureRange()
    {
        if (lureRangeContainer == null)
        {
            lureRangeContainer = new GameObject(PRISON_TRAP_LURE_RANGE_NAME);
            lureRangeContainer.SetActive(false);
            lureRangeContainer.layer = WorldUtils.StructureAttackRangeLayer;
            lureRangeContainer.transform.SetParent(transform, false);

            // The events responsible for engage an enemy that has just entered in the lures range.
            PrisonTrapLureRangeEvents lureRangeEnter = lureRangeContainer.AddComponent<PrisonTrapLureRangeEvents>();
            lureRangeEnter.layerMask = WorldUtils.EnemyLayerMask;
            lureRangeEnter.entered += OnLureRangeEnter_Handler;

            new CapsuleRange(lureRangeContainer, settings.trapRange);
        }
        _existingEnemiesInLureRange = null;
    }

    void DestroyLureRange()
    {
        if (lureRangeContainer != null)
        {
            GameObject.Destroy(lureRangeContainer);
            lureRangeContainer = null;
        }
    }

    void DisableLureRange()
    {
        if (lureRangeContainer != null)
        {
            lureRangeContainer.SetActive(false);
        }
    }

    void EnableLureRange()
    {
        if (lureRangeContainer != null)
        {
            lureRangeContainer.SetActive(true);
        }
    }

    /// <summary>
    /// Enemies found inside the range right after a load. Null at all other times.
    /// </summary>
    HashSet<EnemyController> _existingEnemiesInLureRange;
    /// <summary>
    /// Seconds before that list is discarded.
    /// </summary>
    Single EXISTING_ENEMIES_IN_LURE_RANGE_CLEAR_TIME = 10;

    /// <summary>
    /// Records the enemies that sit inside the range while trapping after a load.
    /// OnLureRangeEnter_Handler then ignores the first entry of each, and the list is dropped after
    /// the clear time.
    /// </summary>
    void LoadScanLureRange()
    {
        if (isTrapping)
        {
            _existingEnemiesInLureRange = new HashSet<EnemyController>();

            // pega os inimigos que estiverem no range no momento do save
            IEnumerable<EnemyController> enemiesInLureRange = UnitLocator.ComponentsInArea<EnemyController>(transform.position, settings.trapRange, WorldUtils.EnemyLayerMask);

            foreach (EnemyController enemyInLureRange in enemiesInLureRange)
                _existingEnemiesInLureRange.Add(enemyInLureRange);

            StartCoroutine(ClearExistingEnemiesInLureRange());
        }
    }

    IEnumerator ClearExistingEnemiesInLureRange()
    {
        // After a while clear the HashSet so it doesn't keep dead enemies
        yield return new WaitForSeconds(EXISTING_ENEMIES_IN_LURE_RANGE_CLEAR_TIME);

        // This is checked once, unlike the loop in DestroyAfterTime.
        if (GameLogic.isLoadingSaving)
            yield return new WaitWhileLoadingSaving();

        _existingEnemiesInLureRange = null;
    }

    #endregion

    /// <summary>
    /// While trapping with a targeted type, the hologram for that type is kept under the spawn
    /// point, and the instance is swapped only when the pool for the type changes. In every other
    /// case the instance goes back to its pool. This runs after changes to trapping, the target
    /// type and the upgrade flag.
    /// </summary>
    private void RefreshHologram()
    {
        if (isTrapping && prison.targetedEnemyType != null)
        {
            Pool hologramPool = settings.GetEnemyHologramPool(prison.targetedEnemyType);

            if (hologramPool != activeHologramPool)
            {
                if (activeHologram != null)
                    activeHologramPool.ReturnInstance(activeHologram);
                activeHologram = null;

                activeHologramPool = hologramPool;
                if (hologramPool != null)
                    activeHologram = hologramPool.TakeInstance((inactiveInstance) =>
                    {
                        inactiveInstance.transform.SetParent(_hologramsSpawnPoint, false);
                    });
            }

            if (activeHologram != null)
                activeHologram.SetActive(isTrapping);
        }
        else
        {
            if (activeHologram != null)
            {
                activeHologramPool.ReturnInstance(activeHologram);
                activeHologram = null;
                activeHologramPool = null;
            }
        }

        //play hologram sound 
        if(SoundManager.instanceExists)
        {
            // One sound reference is kept while the hologram is active, so it starts only once and
            // can be stopped when the hologram goes away.
            if(activeHologram != null && activeHologram.activeSelf)
            {
                if (_HologramAudioSource == null)
                    _HologramAudioSource = SoundManager.instance.PlaySoundEffectReference(settings.TrapHologramSound, transform.position, true);  
            }
            else
            {
                if (_HologramAudioSource != null)
                {
                    SoundManager.instance.StopSoundEffect(_HologramAudioSource);
                    _HologramAudioSource = null;
                }
            }
        }
    }

    /// <summary>
    /// Called when an enemy reaches the trap. The lured enemy triggers a close only if the trap is
    /// alive and open and the prison is operational; otherwise it is released. Any other enemy is
    /// told to stop heading here.
    /// </summary>
    public void EnemyOnTrap(EnemyController enemy)
    {
        if (isAlive && openState == EOpenState.Open && prison.isOperational && enemy == luredEnemy)
        {
            if (enemy.IsAlive())
            {
                isLuredEnemyOnTrap = true;
                CloseTrap();
            }
            else
            {
                UnlureEnemy();
            }
        }
        else if (enemy == luredEnemy)
        {
            UnlureEnemy();
        }
        else
        {
            enemy.UnlureFromTrap();
        }
    }

    /// <summary>
    /// Starts only when fully Open. It enables the lure trigger, shows the hologram and moves the
    /// state to Trapping.
    /// </summary>
    void StartTrapping()
    {
        if (!isTrapping && isAlive && openState == EOpenState.Open)
        {
            isTrapping = true;
            EnableLureRange();
            RefreshHologram();
            RefreshTrapState();
        }
    }

    /// <summary>
    /// Keeps a lured enemy that is already on the trap, so the close can finish and TrapLuredEnemy
    /// can take it.
    /// </summary>
    void StopTrapping()
    {
        if (isTrapping)
        {
            isTrapping = false;
            DisableLureRange();
            RefreshHologram();
            RefreshTrapState();

            if (luredEnemy != null && !isLuredEnemyOnTrap)
                UnlureEnemy();
        }
    }

    /// <summary>
    /// Operational prison, Open state and a reachable sector are all required. Losing any one of
    /// them stops trapping.
    /// </summary>
    void RefreshTrapping()
    {
        if (prison.isOperational && openState == EOpenState.Open && isReachable)
            StartTrapping();
        else
            StopTrapping();
    }

    /// <summary>
    /// Only one enemy can be lured at a time, and none while an enemy is being carried. The enemy
    /// may refuse through LureIntoTrap. On success, its died event is watched.
    /// </summary>
    bool LureEnemy(EnemyController enemy)
    {
        if (enemy != null && luredEnemy == null && trappedEnemy == null && enemy.LureIntoTrap(this))
        {
            luredEnemy = enemy;
            luredEnemy.died += LuredEnemy_died;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Releases the lure and any recorded cargo, then retries the stored move, since the lure may
    /// have been what held the trap in place.
    /// </summary>
    void UnlureEnemy()
    {
        if (luredEnemy != null)
        {
            isLuredEnemyOnTrap = false;
            luredEnemy.UnlureFromTrap();
            luredEnemy.died -= LuredEnemy_died;
            luredEnemy = null;

            if (trappedEnemy != null)
            {
                trappedEnemy = null;
                RefreshLights();
            }

            TryToGoToDesiredDestination();
        }
    }

    /// <summary>
    /// Turns the lured enemy into cargo. The trappedEnemy setter refreshes the state, and
    /// KillByTrap removes the enemy after its died handler has been detached, so the death does not
    /// unlure it.
    /// </summary>
    void TrapLuredEnemy()
    {
        if (luredEnemy != null)
        {
            isLuredEnemyOnTrap = false;
            trappedEnemy = luredEnemy.enemySettings;
            RefreshLights();

            luredEnemy.died -= LuredEnemy_died;
            luredEnemy.KillByTrap();
            luredEnemy = null;
            // The capture alert is skipped once every creature has been captured.
            if (!prison.player.CreatureCapture.AllCreaturesCaptured)
            {
                MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/CreatureCapturedHeader"),
                    I2.Loc.ScriptLocalization.Get("Alerts/CreatureCapturedBody").Replace("{[MONSTRO]}", trappedEnemy.localizedName), gameObject, trappedEnemy.icon);
                SoundManager.instance.PlaySoundEffect("voice.comments.trapper.1");
            }
        }
    }

    /// <summary>
    /// Entries by enemies recorded after a load are consumed first. Other entries count only when
    /// the trap is trapping, free and alive and the enemy can be trapped and is alive. With a
    /// targeted type, only enemies of that type count.
    /// </summary>
    void OnLureRangeEnter_Handler(EnemyController enemy)
    {
        if (_existingEnemiesInLureRange != null && _existingEnemiesInLureRange.Contains(enemy))
        {
            // Enemy already inside of the lure range when the game is loaded
            _existingEnemiesInLureRange.Remove(enemy);
        }
        else if (isTrapping && !isEnemyLured && !containsTrappedEnemy && enemy.enemySettings.canBeTrapped && isAlive && enemy.IsAlive())
        {
            if (prison.targetedEnemyType != null)
            {
                if (prison.targetedEnemyType == enemy.enemySettings)
                {
                    // Post-decrement: with a count of 2, the first two eligible enemies take it to
                    // 1 and 0, and the third sees 0, re-rolls and is lured. The count is re-rolled
                    // even when LureEnemy fails.
                    if (numberOfEnemiesToMiss-- <= 0)
                    {
                        numberOfEnemiesToMiss = UnityEngine.Random.Range((int)settings.TargetedCaptureRange.x, (int)settings.TargetedCaptureRange.y + 1);
                        LureEnemy(enemy);
                    }
                }
            }
            else
            {
                if (numberOfEnemiesToMiss-- <= 0)
                {
                    numberOfEnemiesToMiss = UnityEngine.Random.Range((int)settings.CaptureRange.x, (int)settings.CaptureRange.y + 1);
                    LureEnemy(enemy);
                }
            }
        }
    }

    /// <summary>
    /// Watches every enemy it was subscribed to. A death that is not the current lure only
    /// unsubscribes.
    /// </summary>
    void LuredEnemy_died(IHealth enemy)
    {
        if ((EnemyController)enemy == luredEnemy)
        {
            UnlureEnemy();
        }
        else
        {
            enemy.died -= LuredEnemy_died;
        }
    }

    #region Print Effect

    public Boolean ArePrintCollidersActive()
    {
        return _printCollidersRoot != null ? _printCollidersRoot.gameObject.activeSelf : true;
    }

    public virtual void ActivatePrintColliders()
    {
        if (_printCollidersRoot != null)
            _printCollidersRoot.gameObject.SetActive(true);
    }

    public virtual void DeactivatePrintColliders()
    {
        if (_printCollidersRoot != null)
            _printCollidersRoot.gameObject.SetActive(false);
    }

    #endregion

    #region Health Effects

    public bool lowHealthEffectShown { get { return _healthEffect.lowHealthEffectShown; } }
    public bool midHealthEffectShown { get { return _healthEffect.midHealthEffectShown; } }
    public bool anyHealthEffectShown { get { return lowHealthEffectShown || midHealthEffectShown; } }

    ModelHealthEffect _healthEffect = new ModelHealthEffect();

    /// <summary>
    /// Needs the prison, since the materials come from its shared structure settings.
    /// </summary>
    public void ShowLowHealth()
    {
        _healthEffect.ShowLowHealth(_renderers,
            prison.structureSettings.commonStructureSettings.lowHealthEffectMaterial,
            prison.structureSettings.commonStructureSettings.lowHealthEffectMaterialAnimation,
            _renderersNoLowHealthMaterial);
    }

    public void HideLowHealth()
    {
        _healthEffect.HideLowHealth(_renderers, _renderersNoLowHealthMaterial);
    }

    public void ShowMidHealth()
    {
        _healthEffect.ShowMidHealth(_renderers, prison.structureSettings.commonStructureSettings.midHealthEffectMaterial, _renderersNoMidHealthMaterial);
    }

    public void HideMidHealth()
    {
        _healthEffect.HideMidHealth(_renderers, _renderersNoMidHealthMaterial);
    }

    /// <summary>
    /// Called on Init and Destroy, so a reused trap starts without health materials.
    /// </summary>
    public void ResetHealthEffects()
    {
        HideLowHealth();
        HideMidHealth();
    }

    #endregion

    #region Highlighting

    /// <summary>
    /// Created only when a prison is set.
    /// </summary>
    void CreateHighlighter()
    {
        if (unit!=null)
            new UnitHighlightingSwitchController(unit, gameObject);
    }

    #endregion 

    #region IMover
    public float radius { get { return prisonTrapMover.radius; } }

    public Boolean IsOnGround()
    {
        return isOnGround;
    }

    public void ShowArea()
    {
        areaEffectController.Show();
    }

    public void HideArea()
    {
        areaEffectController.Hide();
    }

    /// <summary>
    /// Show and Hide report whether the overlap changed. The plain area is deactivated while the
    /// overlap shows and reactivated when it hides.
    /// </summary>
    public void ShowAreaOverlap()
    {
        Boolean showingOverlap = areaOverlapEffectController.Show();
        if (showingOverlap)
            areaEffectController.Deactivate();
    }

    public void HideAreaOverlap()
    {
        Boolean hidingOverlap = areaOverlapEffectController.Hide();
        if (hidingOverlap)
            areaEffectController.Activate();
    }
    #endregion

    #region Events

    private void Prison_isOperationalChanged(StructureController prison, bool isOperationl)
    {
        RefreshTrapping();
    }

    private void Prison_OnIsUpgradedChanged(PrisonController prison, Boolean isUpgraded)
    {
        RefreshHologram();
    }

    /// <summary>
    /// The counter is re-rolled from the range of the new mode even when no lure is active.
    /// </summary>
    private void Prison_OnTargetedEnemyTypeChanged(PrisonController prison, EnemySettings enemyType)
    {
        // If the lured enemy isn't the targeted one anymore and the enemy is still outside of the trap, unlure him
        if (isEnemyLured && !isLuredEnemyOnTrap && enemyType != null && luredEnemy.enemySettings != enemyType)
            UnlureEnemy();

        if (enemyType == null)
            numberOfEnemiesToMiss = UnityEngine.Random.Range((int)settings.CaptureRange.x, (int)settings.CaptureRange.y + 1);
        else
            numberOfEnemiesToMiss = UnityEngine.Random.Range((int)settings.TargetedCaptureRange.x, (int)settings.TargetedCaptureRange.y + 1);

        RefreshHologram();
        RefreshRange();
    }

    private void Prison_isHighlightedChanged(IUnit prison, Boolean isHighlighted)
    {
        UpdateAreaEffect();
    }

    private void Prison_isSelectedChanged(IUnit prison, Boolean isSelected)
    {
        UpdateDestinationController();
        UpdateRangeEffect();
        UpdateAreaEffect();
    }

    /// <summary>
    /// Records the cargo on any docking change and alerts on quota milestones. It then resumes the
    /// stored move, refreshes the lights, notifies listeners and recomputes the state.
    /// </summary>
    private void PrisonTrapMover_isDockedChanged(Boolean isDocked)
    {
        if (isDocked)
        {
            TryDisableAnimator();

            //playing audio when trap is attached on plane
            SoundManager.instance.PlaySoundEffect(settings.TrapAttachSound, transform.position);
        }
        else
        {
            //playing audio when trap is detached from plane
            SoundManager.instance.PlaySoundEffect(settings.TrapDetachSound, transform.position);
        }

        // With a goal of 5: going from 4 to 5 shows the last-creature alert; staying at 5 means
        // the count did not grow and shows the over-quota alert. Once all creatures are captured,
        // no alert is shown.
        if (containsTrappedEnemy)
        {
            Int32 creatureCaptureCount = prison.player.CreatureCapture.GetCreatureCaptureCount(trappedEnemy.EnemyType);
            prison.player.CreatureCapture.AddCreatureCaptured(trappedEnemy.EnemyType);
            Int32 newCreatureCaptureCount = prison.player.CreatureCapture.GetCreatureCaptureCount(trappedEnemy.EnemyType);

            if (prison.player.CreatureCapture.AllCreaturesCaptured)
            {
            }
            else if (creatureCaptureCount < newCreatureCaptureCount && newCreatureCaptureCount == prison.player.CreatureCapture.GetCreatureCaptureGoal(trappedEnemy.EnemyType))
            {
                MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/LastCreatureCapturedHeader"), 
                    I2.Loc.ScriptLocalization.Get("Alerts/LastCreatureCapturedBody").Replace("{[MONSTRO]}", trappedEnemy.localizedName), gameObject, trappedEnemy.icon);
            }
            else if (creatureCaptureCount == newCreatureCaptureCount && newCreatureCaptureCount == prison.player.CreatureCapture.GetCreatureCaptureGoal(trappedEnemy.EnemyType))
            {
                MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/CreatureCaptureOverQuotaHeader")
                    ,I2.Loc.ScriptLocalization.Get("Alerts/CreatureCaptureOverQuotaBody").Replace("{[MONSTRO]}", trappedEnemy.localizedName), gameObject, trappedEnemy.icon);
            }

            // Clearing it through the setter raises OnTrappedEnemyChanged, which lets a deploy
            // requested during the return proceed on the retry below.
            trappedEnemy = null;
        }

        TryToGoToDesiredDestination();
        RefreshLights();

        if (isDockedChanged != null)
            isDockedChanged(this, isDocked);

        RefreshTrapState();
    }

    /// <summary>
    /// On landing, opens the trap and switches on its obstacle. Effects, lights, marker and state
    /// are refreshed on both landing and take-off.
    /// </summary>
    private void PrisonTrapMover_isOnGroundChanged(Boolean isOnGround)
    {
        if (isOnGround)
        {
            // Snapping the stored point to the actual landing spot makes
            // isAtDesiredDockOrDestination true, so the marker is removed and retries open the
            // trap rather than fly.
            if (desiredDestination != null)
                desiredDestination = transform.position;

            prisonTrapNavObstacle.EnableNavObstacle();

            OpenTrap();

            // An unreachable landing never starts trapping, because RefreshTrapping requires
            // isReachable.
            if (!isReachable)
                UIManager.instance.ShowInfoBox(I2.Loc.ScriptLocalization.Get("Dialog/TrapNotReachable"), I2.Loc.ScriptLocalization.Get("Dialog/Confirm"));
        }
        
        RefreshLights();
        UpdateDestinationController();
        UpdateRangeEffect();
        UpdateAreaEffect();

        if (isOnGroundChanged != null)
            isOnGroundChanged(this, isOnGround);

        RefreshTrapState();
    }

    private void PrisonTrapMover_startedLifting()
    {
        prisonTrapNavObstacle.DisableNavObstacle();
    }

    private void PrisonTrapMover_destinationChanged(Vector3? destination)
    {
    }

    /// <summary>
    /// The open finishes here: the obstacle has shrunk fully, so the trap becomes Open and trapping
    /// can start.
    /// </summary>
    private void PrisonTrapNavObstacle_OnMinSizeReached(PrisonTrapNavMeshObstacle obstacle)
    {
        SetOpenState(EOpenState.Open);
        prisonTrapNavObstacle.DisableNavObstacle();
        TryDisableAnimator();
    }

    /// <summary>
    /// The close animation starts only once the obstacle has grown fully.
    /// </summary>
    private void PrisonTrapNavObstacle_OnMaxSizeReached(PrisonTrapNavMeshObstacle obstacle)
    {
        TryEnableAnimator();

        AnimatorSetTrapClosed();

        HideCloseEffect();
    }

    /// <summary>
    /// Reaching the open pose switches to open colliders. It then drives the obstacle: shrinking to
    /// finish an open, or growing to carry on a close that is already pending. The close effect is
    /// shown only if the obstacle is not already at full size.
    /// </summary>
    private void OnAnimatorStateEnterIdleOpen()
    {
        UseOpenColliders();

        if (openState == EOpenState.Opening)
        {
            if (!prisonTrapNavObstacle.isShrinking)
            {
                prisonTrapNavObstacle.Shrink();
                HideCloseEffect();
            }
        }
        else if (openState == EOpenState.Closing)
        {
            if (!prisonTrapNavObstacle.isGrowing)
            {
                prisonTrapNavObstacle.Grow();
                if (!prisonTrapNavObstacle.isMaxSize)
                    ShowCloseEffect();
            }
        }
    }

    private void OnAnimatorStateExitIdleOpen()
    {
        UseClosedColliders();
    }

    private void OnAnimatorStateEnterOpen()
    {
        SoundManager.instance.PlaySoundEffect(settings.TrapOpenSound, transform.position);
    }

    private void OnAnimatorStateEnterClose()
    {
        SoundManager.instance.PlaySoundEffect(settings.TrapCloseSound, transform.position);
    }

    /// <summary>
    /// Reaching the closed pose completes a close. The lured enemy on the trap is captured, then
    /// the trap flies to the dock with cargo or resumes the stored move. If the trap is still
    /// Opening, the open bool is re-applied.
    /// </summary>
    private void OnAnimatorStateEnterIdle()
    {
        if (openState == EOpenState.Opening)
        {
            TryEnableAnimator();

            AnimatorSetTrapOpen();
        }
        else if (openState == EOpenState.Closing)
        {
            SetOpenState(EOpenState.Closed);

            TryDisableAnimator();

            if (isLuredEnemyOnTrap)
                TrapLuredEnemy();

            if (containsTrappedEnemy)
                prisonTrapMover.Dock();
            else
                TryToGoToDesiredDestination();
        }
    }

    /// <summary>
    /// Reads prison settings, so it needs a prison.
    /// </summary>
    private void LiftStart()
    {
        SoundManager.instance.PlaySoundEffect(prison.structureSettings.commonStructureSettings.takeOffSound, transform.position);
    }

    private void LandStart()
    {
        SoundManager.instance.PlaySoundEffect(prison.structureSettings.commonStructureSettings.landingSound, transform.position);
    }

    protected virtual void OnRendererBecameVisible()
    {
        TryEnableAnimator();
    }

    protected virtual void OnRendererBecameInvisible()
    {
        TryDisableAnimator();
    }
    #endregion

    /// <summary>
    /// Flying states get a dynamic flying icon, and grounded states get a static tower icon. Docked
    /// and Destroyed remove the icon. An existing icon is updated in place rather than recreated.
    /// </summary>
    private void UpdateMiniMapIcon()
    {
        switch (state)
        {
            case EState.MovingToDock:
            case EState.MovingToDeploy:
            case EState.MovingToDockWithTrappedEnemy:
                if(_MiniMapObjectRef == null)
                {
                    _MiniMapObjectRef = GameLogic.instance.miniMapRenderer.ShowIcon(transform, radius, MiniMapRenderer.EMiniMapIcon.FLYING_STRUCTURE, MiniMapRenderer.EArrayOffset.FLYING_STRUCTURE, true, settings.MiniMapIconColor);
                }
                else
                {
                    GameLogic.instance.miniMapRenderer.SetDynamic(_MiniMapObjectRef, true);
                    GameLogic.instance.miniMapRenderer.SetArrayOffset(_MiniMapObjectRef, MiniMapRenderer.EArrayOffset.FLYING_STRUCTURE);
                    GameLogic.instance.miniMapRenderer.SetIcon(_MiniMapObjectRef, MiniMapRenderer.EMiniMapIcon.FLYING_STRUCTURE);
                }
                break;
            case EState.Deployed:
            case EState.Trapping:
                if(_MiniMapObjectRef == null)
                {
                    _MiniMapObjectRef = GameLogic.instance.miniMapRenderer.ShowIcon(transform, radius, MiniMapRenderer.EMiniMapIcon.STRUCTURE, MiniMapRenderer.EArrayOffset.TOWER, false, settings.MiniMapIconColor);
                }
                else
                {
                    GameLogic.instance.miniMapRenderer.SetDynamic(_MiniMapObjectRef, false);
                    GameLogic.instance.miniMapRenderer.SetArrayOffset(_MiniMapObjectRef, MiniMapRenderer.EArrayOffset.TOWER);
                    GameLogic.instance.miniMapRenderer.SetIcon(_MiniMapObjectRef, MiniMapRenderer.EMiniMapIcon.STRUCTURE);
                }
                break;
            default:
                HideOnMiniMap();
                break;
        }
    }
    object _MiniMapObjectRef = null;

    /// <summary>
    /// The icon is removed only while GameLogic exists; otherwise the reference is kept.
    /// </summary>
    private void HideOnMiniMap()
    {
        if ( _MiniMapObjectRef != null && GameLogic.instanceExists)
        {
            GameLogic.instance.miniMapRenderer.RemoveIcon(_MiniMapObjectRef);
            _MiniMapObjectRef = null;
        }
    }

    #region Loading/Saving

    /// <summary>
    /// A dead trap saves only its prefab and is skipped on load. A living one saves its flags,
    /// references, states and miss counter.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Prefab(settings.name, true);

        if (isAlive)
        {
            ctx.Custom("isAlive", isAlive);
            ctx.Custom("_printed", _printed);
            ctx.Custom("prison", prison);
            ctx.Custom("isTrapping", isTrapping);
            ctx.Custom("luredEnemy", luredEnemy);
            ctx.Custom("_trappedEnemy", _trappedEnemy);
            ctx.Custom("_state", _state);
            ctx.Custom("openState", openState);
            ctx.Custom("isLuredEnemyOnTrap", isLuredEnemyOnTrap);
            ctx.Custom("numberOfEnemiesToMiss", numberOfEnemiesToMiss);
            // The presence flag is written first, so LoadGame knows whether a destination follows.
            if (SaveLoadUtils.SaveMaybe(desiredDestination != null, ctx, "desiredDestination"))
            {
                ctx.Custom("desiredDestination", (Vector3)desiredDestination);
            }
            ctx.Custom("desiredRotation", desiredRotation);
        }
        else
        {
            ctx.SkipOnLoad(true, false);
        }
    }

    /// <summary>
    /// Mirrors SaveGame key by key. Fields are set directly, bypassing the setters, so no events
    /// fire; OnLoadFinished rebuilds what depends on them.
    /// </summary>
    public void LoadGame(ISaveLoadContext ctx)
    {
        isAlive = (Boolean)ctx.Custom("isAlive");
        if (isAlive)
        {
            gameObject.SetActive(true);
            _printed = (Boolean)ctx.Custom("_printed");
            prison = (PrisonController)ctx.Custom("prison", prison);
            isTrapping = (Boolean)ctx.Custom("isTrapping");
            luredEnemy = (EnemyController)ctx.Custom("luredEnemy", luredEnemy);
            _trappedEnemy = (EnemySettings)ctx.Custom("_trappedEnemy", _trappedEnemy);
            _state = (EState)ctx.Custom("_state");
            openState = (EOpenState)ctx.Custom("openState");
            isLuredEnemyOnTrap = (Boolean)ctx.Custom("isLuredEnemyOnTrap");
            numberOfEnemiesToMiss = (Int32)ctx.Custom("numberOfEnemiesToMiss");

            if (SaveLoadUtils.LoadMaybe(ctx, "desiredDestination"))
            {
                desiredDestination = (Vector3)ctx.Custom("desiredDestination");
            }
            desiredRotation = (Quaternion)ctx.Custom("desiredRotation");
        }
    }

    /// <summary>
    /// Runs after all objects are loaded. It restores event links, the lure range, and the
    /// collider, obstacle and animator setup for the saved open state. A dead trap is released
    /// instead.
    /// </summary>
    public void OnLoadFinished()
    {
        prisonTrapMover.OnLoadFinished(!isAlive);

        if (isAlive)
        {
            // The died subscription is not saved, so it is restored here.
            if (isEnemyLured)
                luredEnemy.died += LuredEnemy_died;

            // Print colliders stay on only while the prison is still being printed.
            if (!prison.isBeingPrinted)
                DeactivatePrintColliders();

            // Lure entries from enemies already inside the range are ignored, after
            // LoadScanLureRange records them.
            if (isTrapping)
            {
                LoadScanLureRange();
                EnableLureRange();
            }
            else
            {
                DisableLureRange();
            }

            switch (openState)
            {
                // Closed: full-size obstacle, switched off.
                case EOpenState.Closed:
                    UseClosedColliders();

                    prisonTrapNavObstacle.DisableNavObstacle();
                    prisonTrapNavObstacle.SetMaxSize();

                    // The animator is enabled just long enough to apply the docked pose, then kept
                    // on only if the model is visible.
                    if (isDocked)
                    {
                        animator.enabled = true;
                        animator.SetBool(animDockID, true);
                        animator.Play(animStateDockedID, 0, UnityEngine.Random.Range(0f, 1f));
                        animator.Update(0);

                        animator.enabled = rendererEvents.isVisible;
                    }
                    else if (isOnGround)
                    {
                        animator.enabled = true;
                        AnimatorSetTrapOpen();
                        animator.Play(animStateIdleID, 0, UnityEngine.Random.Range(0f, 1f));
                        animator.Update(0);
                    }
                    break;

                // Open: minimum-size obstacle, switched off, and the open idle pose.
                case EOpenState.Open:
                    UseOpenColliders();

                    animator.enabled = true;
                    prisonTrapNavObstacle.DisableNavObstacle();
                    prisonTrapNavObstacle.SetMinSize();
                    AnimatorSetTrapOpen();
                    animator.Play(animStateIdleOpenID, 0, UnityEngine.Random.Range(0f, 1f));
                    animator.Update(0);
                    animator.enabled = rendererEvents.isVisible;
                    break;

                // Opening restarts from the closed idle pose with the open bool set, so the
                // animation carries on to open.
                case EOpenState.Opening:
                    UseClosedColliders();

                    prisonTrapNavObstacle.SetMaxSize();
                    prisonTrapNavObstacle.EnableNavObstacle();
                    animator.enabled = true;
                    AnimatorSetTrapOpen();
                    animator.Play(animStateIdleID, 0, UnityEngine.Random.Range(0f, 1f));
                    animator.Update(0);
                    break;

                // Closing restarts from the growth stage with the close effect shown.
                // OnMaxSizeReached then runs the close animation.
                case EOpenState.Closing:
                    UseOpenColliders();

                    prisonTrapNavObstacle.SetMinSize();
                    prisonTrapNavObstacle.EnableNavObstacle();
                    prisonTrapNavObstacle.Grow();

                    animator.enabled = true;
                    AnimatorSetTrapOpen();
                    animator.Play(animStateIdleOpenID, 0, UnityEngine.Random.Range(0f, 1f));
                    animator.Update(0);

                    ShowCloseEffect();
                    break;
            }

            RefreshHologram();
            UpdateDestinationController();
            RefreshLights();
            UpdateMiniMapIcon();
        }
        else
        {
            base.Destroy();
        }
    }

    /// <summary>
    /// Sound playing for the active hologram; null when none is playing.
    /// </summary>
    private AudioSource _HologramAudioSource;

    #endregion

    /// <summary>
    /// Explicit IIdentifiable members forward to the GameObject's name and the component's
    /// gameObject.
    /// </summary>
    string IIdentifiable.name
    {
        get { return name; }
    }

    GameObject IIdentifiable.gameObject
    {
        get { return gameObject; }
    }
}
