/*
 * Runs one wandering ambient character as a small state machine. It waits in Initialized, enters
 * the world through Spawn or a timed TeleportIn, wanders while Navigating, and on TeleportOut
 * plays the effect, hides, disables itself and reports to its TipsonArea. A static updater group
 * ticks it through UpdaterUpdate, and OnEnable and OnDisable switch its element, so ticking
 * follows the component's enabled flag. Spawn and TeleportIn only act from Initialized, which only
 * Init and InitInArea restore. Wandering picks random NavMesh points near the character that lie
 * inside the area's radius, and renderer visibility events switch the Animator on and off.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Animator))]
[RequireComponent(typeof(GroundCharacterMover))]
public class TipsonController : MonoBehaviour, IIdentifiable, IUnit, Updater.IElement
{
    /// <summary>
    /// UpdaterUpdate switches on this each tick. Spawn and TeleportIn act only when it is
    /// Initialized.
    /// </summary>
    private enum State
    {
        Initialized,
        TeleportingIn,
        Navigating,
        TeleportingOut,
    }

    #region Constants

    protected const string ANIM_STATE_IDLE_NAME = "Idle";

    protected const string ANIM_STATE_WALK_NAME = "Walk";

    #endregion

    /// <summary>
    /// Showing and hiding the character means toggling this renderer, and it also hosts the
    /// RendererEvents that drive animator culling; it may be null.
    /// </summary>
    [SerializeField]
    [Header("Model")]
    private Renderer _lod0;

    /// <summary>
    /// Enabled only while the character is placed in the world, and disabled again on every path
    /// that takes it out.
    /// </summary>
    [SerializeField]
    private Collider _terrainNavigator;

    #region Teleporting

    [Header("Teleporting")]

    [SerializeField]
    private GameObject teleportEffect;

    /// <summary>
    /// Seconds into a teleport at which the model is shown (teleporting in) or hidden (teleporting
    /// out); Awake clamps it to at least 0.
    /// </summary>
    [SerializeField]
    private float teleportSwitchTime = 1.5f;

    /// <summary>
    /// Seconds until the effect hides and the teleport ends; Awake raises it to at least
    /// teleportSwitchTime.
    /// </summary>
    [SerializeField]
    private float teleportEffectTime = 3f;

    #endregion

    private State state;

    private TipsonSettings tipsonSettings;

    private NavigationManager navigationManager;

    private TipsonArea tipsonArea;

    /// <summary>
    /// Lets Init call Awake without running the setup a second time.
    /// </summary>
    private bool awaked;

    private Animator animator;

    private GroundCharacterMover mover;

    private RendererEvents rendererEvents;
    
    /// <summary>
    /// Seconds elapsed in the current teleport; UpdaterUpdate advances it and each teleport start
    /// resets it to 0.
    /// </summary>
    private float teleportTime;
    /// <summary>
    /// Set when TeleportOut arrives during teleport-in, and replayed once teleport-in ends.
    /// </summary>
    private bool teleportOutQueued;
    /// <summary>
    /// During teleport-in, whether the model has been shown yet; wandering only starts after that.
    /// </summary>
    private bool teleportSwitchDone;

    private TipsonSettings.NavigationType navigationType;

    /// <summary>
    /// Set after a Path-mode destination is requested, so that the computed path's corners are
    /// checked exactly once.
    /// </summary>
    private bool checkPath;

    #region IUnit

    /// <summary>
    /// The unit events have empty accessors, so subscribing stores nothing and none of them ever
    /// fire.
    /// </summary>
    public event Action<IUnit> destroyed
    {
        add { }
        remove { }
    }

    public event Action<IUnit> isInteractiveChanged
    {
        add { }
        remove { }
    }

    public float radius { get; private set; }

    public UnitSettings settings
    {
        get { return tipsonSettings; }
    }

    public event Action<IUnit, bool> isSelectedChanged
    {
        add { }
        remove { }
    }

    public event Action<IUnit, bool> isHighlightedChanged
    {
        add { }
        remove { }
    }

    public event Action<IUnit, Color?> highlightColorChanged
    {
        add { }
        remove { }
    }

    public virtual Vector3 actionsPosition
    {
        get { return transform.position; }
    }

    /// <summary>
    /// The character is never interactive, selected or highlighted, which matches the empty Select
    /// and Highlight methods.
    /// </summary>
    public bool isInteractive
    {
        get { return false; }
    }

    public bool isSelected
    {
        get { return false; }
    }

    public bool isHighlighted
    {
        get { return false; }
    }

    public Color? highlightColor
    {
        get; set;
    }

    public void Select()
    {
        
    }

    public void Deselect()
    {
        
    }

    public void Highlight()
    {
        // Don't highlight
    }

    public void Dehighlight()
    {
        // Don't highlight
    }

    #endregion

    /// <summary>
    /// These explicit interface members forward to the Unity object's own name and gameObject.
    /// </summary>
    string IIdentifiable.name
    {
        get
        {
            return name;
        }
    }

    GameObject IIdentifiable.gameObject
    {
        get
        {
            return gameObject;
        }
    }

    /// <summary>
    /// Also true while a teleport-out waits for teleport-in to finish. It stays true after
    /// TeleportedOut, until InitInArea resets the state.
    /// </summary>
    public bool isTeleportingOut
    {
        get
        {
            return state == State.TeleportingOut || teleportOutQueued;
        }
    }

    new private void Awake()
    {
        if (awaked)
            return;

        awaked = true;

        // The group is static and shared by every instance; the first Awake creates it.
        if (_UpdaterGroup == null)
        {
            _UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<TipsonController>();
        }

        // OnEnable and OnDisable toggle this element, so ticks follow the component's enabled
        // flag.
        _UpdaterElementState = _UpdaterGroup.CreateElementState(this);

        animator = GetComponent<Animator>();
        mover = GetComponent<GroundCharacterMover>();

        if (animator != null)
        {
            // Visibility callbacks further down also switch the animator off entirely while the
            // character is unseen.
            animator.cullingMode = AnimatorCullingMode.CullUpdateTransforms;
        }

        // The clamps keep 0 <= switch <= effect time. For example, switch 4 and effect 3 makes
        // effect 4, so the model switch happens no later than the teleport end.
        teleportSwitchTime = Mathf.Max(0, teleportSwitchTime);
        teleportEffectTime = Mathf.Max(teleportSwitchTime, teleportEffectTime);

        // The character starts outside the world, with no terrain collider and no mover, until
        // Spawn or TeleportIn.
        _terrainNavigator.enabled = false;
        mover.enabled = false;

        // This must run after the animator is fetched, because it may disable it.
        CreateRendererEvents();

        state = State.Initialized;
    }

    public void Init(NavigationManager navigationManager, TipsonSettings settings)
    {
        // Pooled instances arrive inactive, so Awake may not have run yet; the awaked guard keeps
        // it from running twice.
        Awake();

        this.navigationManager = navigationManager;
        tipsonSettings = settings;

        mover.Init(false, false, navigationManager, GetComponent<Animator>(), settings.walkingSpeedVariance);

        _terrainNavigator.enabled = false;
        mover.enabled = false;

        navigationType = settings.navigationType;

        state = State.Initialized;

        // The component stays disabled, and so is not ticked, until Spawn or TeleportIn.
        enabled = false;
    }

    void OnEnable()
    {
        _UpdaterElementState.Enabled = true;
    }

    void OnDisable()
    {
        _UpdaterElementState.Enabled = false;

        // Any disable, including TeleportedOut or the object being deactivated, also takes the
        // character out of the world.
        _terrainNavigator.enabled = false;
        mover.CollidersDisabled(WorldUtils.TerrainNavigatorLayer);
        mover.enabled = false;
    }

    public void InitInArea(TipsonArea area)
    {
        tipsonArea = area;

        _terrainNavigator.enabled = false;
        mover.CollidersDisabled(WorldUtils.TerrainNavigatorLayer);
        mover.enabled = false;

        // This clears leftover teleport bookkeeping so a reused instance starts fresh. Besides
        // Init, this is the only way back to Initialized.
        teleportTime = 0;
        teleportOutQueued = false;
        teleportSwitchDone = false;

        state = State.Initialized;

        enabled = false;
    }

    void Start()
    {
    }

    public void UpdaterUpdate(Updater.Time time)
    {
        switch (state)
        {
            // There is nothing to do here, so the component turns itself off and stops being
            // ticked.
            case State.Initialized:
                enabled = false;
                break;

            case State.TeleportingIn:
                teleportTime += time.deltaTime;

                // Before the switch time only the effect plays. After it, the model shows and
                // wanders while the effect finishes.
                if (!teleportSwitchDone)
                {
                    if (teleportSwitchTime <= teleportTime)
                    {
                        teleportSwitchDone = true;
                        ShowTipson();
                    }
                }
                else
                {
                    UpdateNavigating();
                }

                // With times 1.5 and 3, the model appears and starts walking at 1.5 s. At 3 s the
                // effect hides and the state becomes Navigating.
                if (teleportEffectTime <= teleportTime)
                {
                    HideTeleportEffect();

                    state = State.Navigating;

                    // A TeleportOut that arrived mid teleport-in now starts for real, because the
                    // state is no longer TeleportingIn.
                    if (teleportOutQueued)
                    {
                        teleportOutQueued = false;
                        TeleportOut();
                    }
                }

                break;

            case State.Navigating:
                UpdateNavigating();

                break;

            case State.TeleportingOut:
                teleportTime += time.deltaTime;

                // The hide is repeated on every tick after the switch time; it only sets the
                // renderer flag.
                if (teleportSwitchTime <= teleportTime)
                {
                    HideTipson();
                }

                if (teleportEffectTime <= teleportTime)
                {
                    HideTeleportEffect();

                    // TeleportedOut disables the component, so this case is not ticked again.
                    TeleportedOut();
                }

                break;
        }
    }

    public void UpdaterLateUpdate(Updater.Time time)
    {
        
    }

    public void Spawn(Vector3 position)
    {
        // Calls from any other state are ignored.
        if (state == State.Initialized)
        {
            enabled = true;

            state = State.Navigating;

            transform.position = position;

            _terrainNavigator.enabled = true;
            mover.enabled = true;

            bool applyMover = false;

            // In about 90% of spawns the character starts walking right away, facing its
            // destination.
            if (UnityEngine.Random.value <= 0.9f)
            {
                UpdateNavigating();

                // UpdateNavigating returns without a destination when the random point falls
                // outside the area, so this check decides which branch runs.
                if (mover.hasPath || mover.pathPending)
                {
                    Vector3 direction = mover.destination - mover.transform.position;
                    // The direction is flattened to the ground plane so the character only turns
                    // around its vertical axis.
                    direction.y = 0;
                    direction.Normalize();

                    transform.forward = direction;
                    mover.ApplyVelocity(transform.forward * mover.speed);
                    applyMover = true;
                }
            }

            if (!applyMover)
            {
                // Without a path, the character stands facing a random yaw between 0 and 359
                // degrees.
                transform.rotation = Quaternion.Euler(0, UnityEngine.Random.value * 359f, 0);
            }

            // Spawn skips the teleport entirely: the model is shown and the effect hidden at once.
            ShowTipson();
            HideTeleportEffect();
        }
    }

    public void Despawn()
    {
        // The state is left as it is, so Spawn and TeleportIn stay ignored until InitInArea runs.
        // Unlike TeleportedOut, the area is not notified.
        enabled = false;

        HideTeleportEffect();

        _terrainNavigator.enabled = false;
        mover.CollidersDisabled(WorldUtils.TerrainNavigatorLayer);
        mover.enabled = false;

        tipsonArea = null;
    }

    public void TeleportIn(Vector3 position)
    {
        if (state == State.Initialized)
        {
            enabled = true;

            state = State.TeleportingIn;

            transform.position = position;
            transform.rotation = Quaternion.Euler(0, UnityEngine.Random.value * 359f, 0);

            _terrainNavigator.enabled = true;
            mover.enabled = true;

            // The model stays hidden until teleportSwitchTime has elapsed in UpdaterUpdate.
            HideTipson();
            ShowTeleportEffect();

            teleportTime = 0;
            teleportSwitchDone = false;
        }
    }

    public void TeleportOut()
    {
        // Repeat calls during teleport-out are ignored, and a call during teleport-in is queued.
        // From any other state the teleport-out starts immediately.
        if (state != State.TeleportingOut)
        {
            if (state != State.TeleportingIn)
            {
                state = State.TeleportingOut;

                mover.Stop();
                ShowTeleportEffect();

                teleportTime = 0;
                teleportSwitchDone = false;
                teleportOutQueued = false;
            }
            else
            {
                teleportOutQueued = true;
            }
        }
    }

    private void TeleportedOut()
    {
        enabled = false;

        HideTeleportEffect();

        _terrainNavigator.enabled = false;
        mover.CollidersDisabled(WorldUtils.TerrainNavigatorLayer);
        mover.enabled = false;

        // The area is told before the reference is dropped, so tipsonArea must still be set at
        // this point.
        tipsonArea.TipsonTeleportedOut(this);
        tipsonArea = null;
    }

    private void CreateRendererEvents()
    {
        if (_lod0 != null)
        {
            // Visibility callbacks exist only with a LOD0 renderer. Without one, the component is
            // still added but nothing subscribes to it.
            rendererEvents = _lod0.gameObject.AddComponent<RendererEvents>();
            rendererEvents.becameVisible += OnRendererBecameVisible;
            rendererEvents.becameInvisible += OnRendererBecameInvisible;
        }
        else
        {
            rendererEvents = gameObject.AddComponent<RendererEvents>();
        }

        // The animator starts off if the character is not yet visible; OnRendererBecameVisible
        // turns it back on.
        if (!rendererEvents.isVisible)
        {
            animator.enabled = false;
        }
    }

    private void UpdateNavigating()
    {
        switch (navigationType)
        {
            case TipsonSettings.NavigationType.Line:
                UpdateLineWalking();
                break;

            case TipsonSettings.NavigationType.Path:
                UpdatePathWalking();
                break;
        }
    }
    
    private void UpdateLineWalking()
    {
        // A new target is picked only when no path is held and none is being computed.
        if (!mover.hasPath && !mover.pathPending)
        {
            Vector3 position = navigationManager.GetGroundNavMeshPoint(transform.position);
            Vector3 randomDestination = GetRandomPositionInArea(position, tipsonSettings.pathTargetRadius);

            // A target outside the area is dropped, and a later tick tries another random point.
            if (!IsInsideTipsonsArea(randomDestination))
                return;

            UnityEngine.AI.NavMeshHit hit;
            // NavMesh.Raycast follows the surface toward the target. If an edge blocks the
            // straight line, the character walks only as far as the hit point.
            UnityEngine.AI.NavMesh.Raycast(position, randomDestination, out hit, mover.areaMask);

            if (!hit.hit)
            {
                mover.SetDestination(randomDestination);
            }
            else
            {
                mover.SetDestination(hit.position);
            }
        }
    }

    private void UpdatePathWalking()
    {
        if (!mover.hasPath && !mover.pathPending)
        {
            Vector3 position = navigationManager.GetGroundNavMeshPoint(transform.position);
            Vector3 randomDestination = GetRandomPositionInArea(position, tipsonSettings.pathTargetRadius);

            if (!IsInsideTipsonsArea(randomDestination))
                return;
            
            mover.SetDestination(randomDestination);

            checkPath = true;
        }
        else if (checkPath && mover.hasPath && !mover.pathPending)
        {
            // This runs once per destination, after the path is computed. If any corner lies
            // outside the area the walk is stopped, and a later tick picks a new target.
            checkPath = false;

            foreach (Vector3 corner in mover.path.corners)
            {
                if (!IsInsideTipsonsArea(corner))
                {
                    mover.Stop();
                    return;
                }
            }
        }
    }

    private Vector3 GetPosition(Vector3 position)
    {
        return navigationManager.GetGroundNavMeshPoint(position);
    }

    private Vector3 GetRandomPositionInArea(Vector3 source, float radius)
    {
        // The random offset lies in a sphere, so radius 50 moves the point up to 50 units in any
        // direction, vertical included, before GetPosition.
        return GetPosition(source + UnityEngine.Random.insideUnitSphere * radius);
    }

    private bool IsInsideTipsonsArea(Vector3 position)
    {
        // This needs tipsonArea to be set, so navigating is only valid after InitInArea.
        return UnitLocator.Distance(tipsonArea.transform.position, position) <= tipsonArea.areaRadius;
    }

    private void ShowTipson()
    {
        // Only the LOD0 renderer is toggled; no other renderer is touched.
        if (_lod0 != null)
        {
            _lod0.enabled = true;
        }
    }

    private void HideTipson()
    {
        if (_lod0 != null)
        {
            _lod0.enabled = false;
        }
    }

    private void ShowTeleportEffect()
    {
        if (teleportEffect != null)
        {
            teleportEffect.SetActive(true);
        }
    }

    private void HideTeleportEffect()
    {
        if (teleportEffect != null)
        {
            teleportEffect.SetActive(false);
        }
    }

    protected virtual void OnRendererBecameVisible()
    {
        animator.enabled = true;

        // The animator resumes at a random point in the walk or idle clip, and Update(0) applies
        // that pose at once.
        if (mover.hasPath || mover.pathPending)
        {
            // For better NavMesh movement when going from invisible to visible
            animator.Play(animStateWalkID, 0, UnityEngine.Random.Range(0f, 1f));
            animator.Update(0);
        }
        else
        {
            animator.Play(animStateIdleID, 0, UnityEngine.Random.Range(0f, 1f));
            animator.Update(0);
        }
    }

    protected virtual void OnRendererBecameInvisible()
    {
        // The mover is not touched here, so the character keeps moving while unseen, just without
        // animation.
        animator.Stop();
        animator.enabled = false;
    }

    #region Static

    /// <summary>
    /// These hashes are computed once for all instances and used with Animator.Play.
    /// </summary>
    protected static int animStateIdleID = Animator.StringToHash(ANIM_STATE_IDLE_NAME);
    protected static int animStateWalkID = Animator.StringToHash(ANIM_STATE_WALK_NAME);

    #endregion



    #region UpdaterElement

    /// <summary>
    /// Shared by every TipsonController and created by the first Awake.
    /// </summary>
    private static Updater.IGroup<TipsonController> _UpdaterGroup = null;

    private Updater.IElementState<TipsonController> _UpdaterElementState;

    #endregion
}
