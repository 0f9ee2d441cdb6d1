/*
 * Moves a drone between its dock and a target through a six-step state machine that UpdaterUpdate
 * advances once per tick while the component is enabled. SetTarget and Dock are the public entry
 * points. The private Set* methods switch parenting, the nav agent and obstacle, and the animator
 * triggers, then call SetState, which toggles enabled and raises isDockedChanged on entering or
 * leaving Docked. The nav agent only plans paths: the script reads navAgent.nextPosition and
 * writes the transform itself. Init, which runs Awake, and InitOwner must supply the navigation
 * manager, animator and dock before any flight.
 */
using System;
using System.Collections.Generic;
using UnityEngine.AI;
using ch.sycoforge.Decal;
using UnityEngine;

/// <summary>
/// UpdaterUpdate only runs while the updater element is enabled, and OnEnable and OnDisable mirror
/// the component's enabled flag into that element state.
/// </summary>
public class DroneMover : MonoBehaviour, IColliderTriggerComponent, Updater.IElement, ITerrainNavigator, ISaveLoad
{
    #region Constants

    #region States
    /// <summary>
    /// These are flight phases in their normal order. Lift and Land are animation phases at the
    /// dock; Lifting and Landing are vertical moves between the dock and flying height.
    /// </summary>
    private enum State
    {
        Docked,
        Lift,
        Lifting,
        Flying,
        Landing,
        Land
    }
    #endregion

    #region States(Animator)
    /// <summary>
    /// The hashes are computed once and compared against AnimatorStateInfo.shortNameHash on layer
    /// 0.
    /// </summary>
    private static readonly int animStateIdleID = Animator.StringToHash(ANIM_STATE_IDLE_NAME);
    private static readonly int animStateFlyID = Animator.StringToHash(ANIM_STATE_FLY_NAME);
    private static readonly int animStateLandID = Animator.StringToHash(ANIM_STATE_LAND_NAME);
    private static readonly int animStateLiftID = Animator.StringToHash(ANIM_STATE_LIFT_NAME);

    /// <summary>
    /// The trigger hashes are used with SetTrigger and ResetTrigger so that a pending lift and a
    /// pending land never coexist.
    /// </summary>
    private static readonly int animLiftID = Animator.StringToHash(ANIM_LIFT_NAME);
    private static readonly int animLandID = Animator.StringToHash(ANIM_LAND_NAME);
    #endregion

    /// <summary>
    /// This is the horizontal distance from the dock at which Flying snaps onto the dock and starts
    /// Landing. It also sets the speed of the final nudge and is the tolerance given to the
    /// vertical interpolation.
    /// </summary>
    private const float DISTANCE_FROM_DOCK_TOLERANCE = 0.1f;
    /// <summary>
    /// Flying re-paths when the dock's nav-mesh point drifts this far from the current destination,
    /// and applies the nudge inside this horizontal radius.
    /// </summary>
    private const float DISTANCE_FROM_DOCK_MOVE_HELP = 2f;

    private const string ANIM_STATE_IDLE_NAME = "Idle";
    private const string ANIM_STATE_FLY_NAME = "Fly";
    private const string ANIM_STATE_LAND_NAME = "Land";
    private const string ANIM_STATE_LIFT_NAME = "Lift";

    /// <summary>
    /// Animator trigger for taking off
    /// </summary>
    private const string ANIM_LIFT_NAME = "lift";

    /// <summary>
    /// Animator trigger for landing
    /// </summary>
    private const string ANIM_LAND_NAME = "land";
    #endregion

    /// <summary>
    /// Subscribing is lock-free: the code reads the current delegate, builds the combined one, and
    /// swaps it in only if the field is still unchanged, retrying otherwise.
    /// </summary>
    public event Action<bool> isDockedChanged
    {
        add
        {
            Action<bool> oldEvent;
            Action<bool> currEvent = isDockedChangedEvent;
            do
            {
                oldEvent = currEvent;
                Action<bool> newEvent = (Action<bool>)Delegate.Combine(oldEvent, value);
                currEvent = System.Threading.Interlocked.CompareExchange(ref isDockedChangedEvent, newEvent, oldEvent);
            } while (currEvent != oldEvent);
        }
        remove
        {
            Action<bool> oldEvent;
            Action<bool> currEvent = isDockedChangedEvent;
            do
            {
                oldEvent = currEvent;
                Action<bool> newEvent = (Action<bool>)Delegate.Remove(oldEvent, value);
                currEvent = System.Threading.Interlocked.CompareExchange(ref isDockedChangedEvent, newEvent, oldEvent);
            } while (currEvent != oldEvent);
        }
    }

    public ITargetable target { get; private set; }
    /// <summary>
    /// The setter raises isTargetLockedChanged only when the value actually changes. LoadGame
    /// writes _isTargetLocked directly, so a load raises no event.
    /// </summary>
    public bool isTargetLocked
    {
        get { return _isTargetLocked; }
        private set
        {
            if (value != _isTargetLocked)
            {
                _isTargetLocked = value;
                if (isTargetLockedChangedEvent != null)
                {
                    isTargetLockedChangedEvent(value);
                }
            }
        }
    }
    /// <summary>
    /// Uses the same compare-and-swap loop as isDockedChanged, on its own backing field.
    /// </summary>
    public event Action<bool> isTargetLockedChanged
    {
        add
        {
            Action<bool> oldEvent;
            Action<bool> currEvent = isTargetLockedChangedEvent;
            do
            {
                oldEvent = currEvent;
                Action<bool> newEvent = (Action<bool>)Delegate.Combine(oldEvent, value);
                currEvent = System.Threading.Interlocked.CompareExchange(ref isTargetLockedChangedEvent, newEvent, oldEvent);
            } while (currEvent != oldEvent);
        }
        remove
        {
            Action<bool> oldEvent;
            Action<bool> currEvent = isTargetLockedChangedEvent;
            do
            {
                oldEvent = currEvent;
                Action<bool> newEvent = (Action<bool>)Delegate.Remove(oldEvent, value);
                currEvent = System.Threading.Interlocked.CompareExchange(ref isTargetLockedChangedEvent, newEvent, oldEvent);
            } while (currEvent != oldEvent);
        }
    }
    /// <summary>
    /// This is the target's IUnit radius, or 0 for non-unit targets. It widens both the move-closer
    /// and the lock distances.
    /// </summary>
    public float targetRadius { get; private set; }
    public Transform dock { get; private set; }
    public bool isDocked { get { return state == State.Docked; } }

    /// <summary>
    /// Seconds between random re-picks of a destination while the drone already hovers near its
    /// target. Awake clamps it to at least 0.
    /// </summary>
    [SerializeField]
    private float stoppedMoveInterval;

    [SerializeField]
    [Header("Reparenting")]
    private ReparentData[] _reparenting;

    /// <summary>
    /// Passed to FlyUtils.RotateGameObjectToRotation as the turning speed for every rotation step.
    /// </summary>
    [SerializeField]
    private float rotationAngularSpeed = 180f;

    private bool _isTargetLocked;

    private Action<bool> isDockedChangedEvent;
    private Action<bool> isTargetLockedChangedEvent;

    private Drone drone;
    /// <summary>
    /// Parent used while airborne. It starts as the parent at Awake time and is replaced by
    /// InitOwner.
    /// </summary>
    private Transform flyParent;

    private State state;
    private NavMeshAgent navAgent;
    private NavMeshObstacle navObstacle;
    private FlyUtils.GetFlyingPointData GetFlyingPointData;
    /// <summary>
    /// Carried between frames by ref through UpdateDronePosition. It is reset to 0 on landing and
    /// in Init.
    /// </summary>
    private float currentVerticalSpeed;
    /// <summary>
    /// Countdown toward the next random re-pick near the target. It is reloaded with
    /// stoppedMoveInterval each time it reaches 0.
    /// </summary>
    private float timeToNextStoppedMove;
    
    private NavigationManager navigationManager;
    private Animator animator;
    /// <summary>
    /// Recorded in Awake so that UnstretchNavObstacle can restore the obstacle after
    /// StretchNavObstacle.
    /// </summary>
    private Vector3 navObstacleDefaultSize;
    private Vector3 navObstacleDefaultCenter;

    /// <summary>
    /// Both distances are read from drone.settings on every access rather than cached.
    /// </summary>
    private float distanceFromTargetRadiusToMoveCloser { get { return drone.settings.distanceFromTargetRadiusToMoveCloser; } }
    private float distanceFromTargetRadiusToLock { get { return drone.settings.distanceFromTargetRadiusToLock; } }

    /// <summary>
    /// Guards Awake so it runs once, because Init calls it explicitly as well.
    /// </summary>
    private bool awaked;

    #region Awake, Init
    private void Awake()
    {
        if (awaked)
        {
            return;
        }
        awaked = true;

        // The updater group is static and shared by all DroneMover instances. The first instance
        // to wake creates it.
        if (_UpdaterGroup == null)
        {
            _UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<DroneMover>();
        }
        if (_UpdaterGroup != null)
        {
            _UpdaterElementState = _UpdaterGroup.CreateElementState(this);
        }

        if (stoppedMoveInterval < 0f)
        {
            stoppedMoveInterval = 0f;
        }

        drone = GetComponent<Drone>();
        navAgent = GetComponentInChildren<NavMeshAgent>();
        navObstacle = GetComponentInChildren<NavMeshObstacle>();
        flyParent = transform.parent;

        // With updatePosition and updateRotation off, the agent never moves the transform.
        // UpdaterUpdate copies nextPosition into it instead.
        navAgent.enabled = false;
        navAgent.updatePosition = false;
        navAgent.updateRotation = false;

        navObstacle.enabled = false;
        if (navObstacle != null)
        {
            FlyUtils.InitAirNavObstacle(navObstacle, out navObstacleDefaultSize, out navObstacleDefaultCenter);
        }

        AwakeReparenting();

        // Every drone starts Docked and disabled, so it gets no updates until SetTarget lifts it.
        state = State.Docked;
        enabled = false;
    }

    /// <summary>
    /// Calling Awake first makes sure navAgent and navObstacle are fetched before their radius and
    /// speed are read below.
    /// </summary>
    public void Init(bool gameLoading, NavigationManager navigationManager, Animator animator)
    {
        Awake();

        this.navigationManager = navigationManager;
        this.animator = animator;

        // This resets the nested terrain-raycast-area count used by the ITerrainNavigator
        // handlers.
        _terrainRaycastAreasCounter = 0;
        GetFlyingPointData = FlyUtils.CreateFlyingPointData(navAgent.radius, navAgent.speed);

        // When a game is loading, the runtime state is left for LoadGame and OnLoadFinished to
        // restore.
        if (!gameLoading)
        {
            navAgent.enabled = false;
            navObstacle.enabled = false;

            _isTargetLocked = false;

            ReparentingReparent(ReparentData.EReparentingTarget.Ground);

            currentVerticalSpeed = 0f;
            timeToNextStoppedMove = stoppedMoveInterval;
            state = State.Docked;
            enabled = false;
        }
    }

    /// <summary>
    /// Must be called before the drone lifts, because every flying state reads dock. A null
    /// flyParent falls back to the detached attachments container.
    /// </summary>
    public void InitOwner(bool gameLoading, Transform flyParent, Transform dock)
    {
        this.dock = dock;
        if (flyParent != null)
        {
            this.flyParent = flyParent;
        }
        else
        {
            this.flyParent = GameLogic.instance.detachedAttachmentsContainer;
        }

        // Outside a load, the drone is attached to the dock and its local rotation is zeroed to
        // match the dock.
        if (!gameLoading)
        {
            SetDockParent();
            transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Because enabled is mirrored here, SetState's toggle of enabled decides whether UpdaterUpdate
    /// runs.
    /// </summary>
    private void OnEnable()
    {
        _UpdaterElementState.Enabled = true;
    }

    private void OnDisable()
    {
        _UpdaterElementState.Enabled = false;
    }

    private void Start()
    {

    }
    #endregion

    #region Updates
    public void UpdaterUpdate(Updater.Time time)
    {
        switch (state)
        {
            case State.Docked:
                break;
            // Lift waits until layer 0 reaches the Fly state, turning toward the dock's Y-up
            // heading meanwhile. An uninitialized animator skips the wait and goes straight to
            // SetLifting.
            case State.Lift:
                if (animator.isInitialized)
                {
                    AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
                    if (stateInfo.shortNameHash != animStateFlyID)
                    {
                        Quaternion liftYUpRotation = GetYUpRotation(dock.rotation);
                        UpdateDroneRotation(liftYUpRotation, false);
                        break;
                    }
                }

                SetLifting();
                break;
            // Lifting climbs toward the flying point above the dock. For example, with a target
            // height of 12 and a current height of 11.2, the gap 0.8 is at most 1, so Flying
            // starts.
            case State.Lifting:
                {
                    Vector3 currentPosition = transform.position;
                    Vector3 targetPosition = GetFlyingPoint(dock.position);

                    UpdateDronePosition(ref currentPosition, targetPosition);
                    transform.position = currentPosition;

                    Quaternion targetYUpRotation = GetYUpRotation(dock.rotation);
                    UpdateDroneRotation(targetYUpRotation);

                    if (targetPosition.y - currentPosition.y <= 1f)
                    {
                        SetFlying();
                    }
                }
                break;
            case State.Flying:
                {
                    Vector3 currentPosition = transform.position;
                    Quaternion currentRotation = transform.rotation;
                    Vector3 currentDestination = navAgent.destination;

                    Vector3 targetPosition;
                    Quaternion targetRotation;

                    // With a target, a new path is picked only when the current destination drifts
                    // too far. For example, radius 2 and move-closer 3 give a limit of 5, so a
                    // destination 6 away horizontally triggers a re-path.
                    if (target != null)
                    {
                        targetPosition = target.gameObject.transform.position;

                        float horizontalDistanceFromCurrentDestinationToTarget = Vector2.Distance(new Vector2(currentDestination.x, currentDestination.z), new Vector2(targetPosition.x, targetPosition.z));
                        if (targetRadius + distanceFromTargetRadiusToMoveCloser < horizontalDistanceFromCurrentDestinationToTarget)
                        {
                            navAgent.SetDestination(navigationManager.GetFlyingNavMeshPoint(GetRandomNearbyDestination(targetPosition)));
                            navAgent.Resume();
                        }
                        else
                        {
                            // Near the target, the countdown still re-picks a random nearby point
                            // every stoppedMoveInterval seconds.
                            timeToNextStoppedMove -= time.deltaTime;
                            if (timeToNextStoppedMove <= 0.0f)
                            {
                                timeToNextStoppedMove = stoppedMoveInterval;
                                navAgent.SetDestination(navigationManager.GetFlyingNavMeshPoint(GetRandomNearbyDestination(targetPosition)));
                                navAgent.Resume();
                            }
                        }

                        // The drone faces the target in full 3D, pitch included.
                        targetRotation = Quaternion.LookRotation(targetPosition - currentPosition);
                    }
                    else
                    {
                        // Without a target, the drone heads back to the dock's nearest flying
                        // nav-mesh point.
                        targetPosition = dock.position;

                        Vector3 navMeshClosestDestination = navigationManager.GetFlyingNavMeshPoint(targetPosition);

                        // It re-paths if that point moved at least 2 units from the current
                        // destination, or if the agent is idle with no path and none pending.
                        if (Vector3.Distance(navMeshClosestDestination, currentDestination) >= DISTANCE_FROM_DOCK_MOVE_HELP
                            || (!navAgent.pathPending && !navAgent.hasPath))
                        {
                            navAgent.SetDestination(navMeshClosestDestination);
                            navAgent.Resume();
                            currentDestination = navAgent.destination;
                        }

                        float curHorizontalDistance = Vector2.Distance(new Vector2(currentPosition.x, currentPosition.z), new Vector2(targetPosition.x, targetPosition.z));
                        // Within 2 units horizontally of the dock, a small Move of 0.1 units per
                        // second toward the destination helps close the last gap. The position is
                        // then re-read from the transform.
                        if (curHorizontalDistance < DISTANCE_FROM_DOCK_MOVE_HELP)
                        {
                            navAgent.Move((currentDestination - navigationManager.GetFlyingNavMeshPoint(currentPosition)).normalized * DISTANCE_FROM_DOCK_TOLERANCE * time.deltaTime);
                            currentPosition = transform.position;
                        }

                        {
                            // The drone faces a point 5 units ahead of the dock along its Y-up
                            // heading, at the drone's own height, so it arrives aligned with the
                            // dock.
                            Quaternion targetDirection = this.GetYUpRotation(dock.rotation);
                            Vector3 forward = targetPosition + targetDirection * Vector3.forward * 5f;
                            forward.y = currentPosition.y;
                            targetRotation = Quaternion.LookRotation(forward - currentPosition);
                        }
                    }

                    {
                        // Horizontal position follows the agent's nextPosition, raised to flying
                        // height by GetFlyingPoint.
                        Vector3 flyingPoint = GetFlyingPoint(navAgent.nextPosition);

                        UpdateDronePosition(ref currentPosition, flyingPoint);
                        transform.position = currentPosition;

                        UpdateDroneRotation(targetRotation);
                    }

                    if (target != null)
                    {
                        float horizontalDistance = Vector2.Distance(new Vector2(currentPosition.x, currentPosition.z), new Vector2(targetPosition.x, targetPosition.z));
                        // Lock holds while the horizontal distance stays under targetRadius plus
                        // the lock distance, and is released otherwise.
                        if (horizontalDistance < (targetRadius + distanceFromTargetRadiusToLock))
                        {
                            isTargetLocked = true;
                        }
                        else
                        {
                            isTargetLocked = false;
                        }
                    }
                    else
                    {
                        float horizontalDistance = Vector2.Distance(new Vector2(currentPosition.x, currentPosition.z), new Vector2(targetPosition.x, targetPosition.z));
                        // Within 0.1 horizontally, the drone snaps its XZ onto the dock, stops the
                        // agent, takes one vertical step and begins Landing.
                        if (horizontalDistance <= DISTANCE_FROM_DOCK_TOLERANCE)
                        {
                            transform.position = new Vector3(targetPosition.x, currentPosition.y, targetPosition.z);
                            navAgent.Stop();

                            UpdateDronePosition(ref currentPosition, GetFlyingPoint(targetPosition));
                            transform.position = currentPosition;

                            SetLanding();
                        }
                    }
                }
                break;
            // Landing descends straight to dock.position. Once the heights are approximately
            // equal, it snaps fully onto the dock and zeroes the vertical speed before Land.
            case State.Landing:
                {
                    Vector3 currentPosition = transform.position;
                    Vector3 targetPosition = dock.position;

                    UpdateDronePosition(ref currentPosition, targetPosition);
                    transform.position = currentPosition;

                    Quaternion targetYUpRotation = GetYUpRotation(dock.rotation);
                    UpdateDroneRotation(targetYUpRotation);

                    if (Mathf.Approximately(currentPosition.y, targetPosition.y))
                    {
                        transform.position = dock.position;
                        currentVerticalSpeed = 0f;
                        SetLand();
                    }
                }
                break;
            // Docking finishes when the animator is uninitialized or layer 0 is back in Idle.
            // Until then the drone rotates to the dock's full orientation without the agent's
            // rotation.
            case State.Land:
                if (!animator.isInitialized || animator.GetCurrentAnimatorStateInfo(0).shortNameHash == animStateIdleID)
                {
                    SetDocked();
                }
                else
                {
                    Quaternion dockRotation = Quaternion.LookRotation(dock.forward, dock.up);
                    UpdateDroneRotation(dockRotation, false);
                }
                break;
        }
    }

    public void UpdaterLateUpdate(Updater.Time time)
    {

    }
    #endregion

    /// <summary>
    /// Draws the target or dock, and the agent's complete path with its corners projected to the
    /// ground. This relies on navigationManager having been set by Init.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        if (target != null)
        {
            Gizmos.DrawSphere(target.gameObject.transform.position, 0.5f);
        }
        else if (dock != null)
        {
            Gizmos.DrawSphere(dock.position, 0.5f);
        }

        if (navAgent != null && navAgent.pathStatus == NavMeshPathStatus.PathComplete)
        {
            for (int i = 0; i < navAgent.path.corners.Length - 1; ++i)
            {
                Vector3 point1 = navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, navAgent.path.corners[i]);
                Vector3 point2 = navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, navAgent.path.corners[i + 1]);

                Gizmos.DrawLine(point1, point2);
            }

            for (int i = 0; i < navAgent.path.corners.Length; ++i)
            {
                Gizmos.DrawSphere(navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, navAgent.path.corners[i]), 0.5f);
            }
        }

        if(navAgent != null)
        {
            Gizmos.DrawLine(transform.position, transform.position + transform.forward * navAgent.radius * 2f);
        }
    }

    /// <summary>
    /// Assigning the same target is a no-op. Any change clears the lock and recomputes
    /// targetRadius.
    /// </summary>
    public void SetTarget(ITargetable newTarget)
    {
        if (newTarget != target)
        {
            target = newTarget;
            isTargetLocked = false;

            IUnit targetUnit = target as IUnit;
            if (targetUnit != null)
            {
                targetRadius = targetUnit.radius;
            }
            else
            {
                targetRadius = 0f;
            }

            if (target != null)
            {
                // From Docked or Land the lift animation starts. From Landing the descent reverses
                // into Lifting. Lift, Lifting and Flying simply continue with the new target.
                if (state == State.Docked || state == State.Land)
                {
                    SetLift();
                }
                else if (state == State.Landing)
                {
                    SetLifting();
                }
            }
            else
            {
                Dock();
            }
        }
        
    }

    /// <summary>
    /// Lifting reverses into Landing and Lift goes straight to Land. Flying is left to
    /// UpdaterUpdate, which steers back to the dock once target is null.
    /// </summary>
    public void Dock()
    {
        target = null;
        isTargetLocked = false;
        targetRadius = 0f;

        if (state == State.Lifting)
        {
            SetLanding();
        }
        else if (state == State.Lift)
        {
            SetLand();
        }
    }

    /// <summary>
    /// Disabling the component also disables its updater element through OnDisable.
    /// </summary>
    public void Destroyed()
    {
        transform.SetParent(GameLogic.instance.detachedAttachmentsContainer);
        StopFlyingSound();
        navAgent.enabled = false;
        navObstacle.enabled = false;
        enabled = false;
    }

    private void OnDestroy()
    {
        StopFlyingSound();
    }

    /// <summary>
    /// enabled changes only on transitions into or out of Docked. For example, Land to Docked
    /// disables the component and raises isDockedChanged(true), while Lift to Lifting changes
    /// nothing.
    /// </summary>
    private void SetState(State newState)
    {
        if (newState != state)
        {
            State prevState = state;
            state = newState;
            if(newState == State.Docked || prevState == State.Docked)
            {
                enabled = newState != State.Docked;
                if (isDockedChangedEvent != null)
                {
                    isDockedChangedEvent(newState == State.Docked);
                }
            }
        }
    }

    /// <summary>
    /// Updates position and currentVerticalSpeed by ref using the agent's speed and acceleration.
    /// The caller must write the result back to the transform.
    /// </summary>
    private void UpdateDronePosition(ref Vector3 position, Vector3 targetPosition)
    {
        FlyUtils.MoveGameObjectToPositionInterpolateY(ref position, targetPosition, 
            navAgent.speed, navAgent.acceleration, ref currentVerticalSpeed,
            0.5f, DISTANCE_FROM_DOCK_TOLERANCE);
    }

    /// <summary>
    /// Lift and Land pass false so that the agent's rotation is not kept while the drone rests at
    /// the dock.
    /// </summary>
    private void UpdateDroneRotation(Quaternion targetRotation, bool keepNavAgentRotation = true)
    {
        FlyUtils.RotateGameObjectToRotation(transform, navAgent, targetRotation, rotationAngularSpeed, keepNavAgentRotation);
    }

    private Vector3 GetFlyingPoint(Vector3 position)
    {
        return FlyUtils.GetFlyingPoint(navigationManager, terrainSamplingType, GetFlyingPointData, position);
    }

    private Vector3 GetRandomNearbyDestination(Vector3 destination)
    {
        // For example, radius 2 plus move-closer 3 gives 5; a unit-circle point of (0.4, -0.6)
        // offsets x by 2 and z by -3, and y is left unchanged.
        Vector2 circlePoint = UnityEngine.Random.insideUnitCircle * (targetRadius + distanceFromTargetRadiusToMoveCloser);

        destination.x += circlePoint.x;
        destination.z += circlePoint.y;

        return destination;
    }

    private Quaternion GetYUpRotation(Quaternion sourceRotation)
    {
        return FlyUtils.GetYUpRotation(sourceRotation);
    }

    private void SetNavAgentEnabled(bool navAgentEnabled)
    {
        FlyUtils.SetNavAgentEnabled(navAgent, navObstacle, navAgentEnabled);
    }

    private void SetNavObstacleEnabled(bool navObstacleEnabled)
    {
        FlyUtils.SetAirNavObstacleEnabled(navAgent, navObstacle, navObstacleEnabled);
    }

    private void KeepNavAgentAndObstacleRotationYUp()
    {
        FlyUtils.KeepRotationYUp(navAgent.transform);
    }

    private float GetDeltaHeightForNavObstacle()
    {
        return FlyUtils.GetDeltaHeightForNavObstacle(navigationManager, terrainSamplingType, transform.position);
    }

    /// <summary>
    /// This always samples by terrain raycast, regardless of terrainSamplingType.
    /// </summary>
    private void StretchNavObstacle()
    {
        FlyUtils.StretchNavObstacle(navigationManager, NavigationManager.SamplingType.TerrainRaycast, 
            transform.position, navObstacle, navObstacleDefaultSize, navObstacleDefaultCenter);
    }

    private void UnstretchNavObstacle()
    {
        FlyUtils.UnstretchNavObstacle(navObstacle, navObstacleDefaultSize, navObstacleDefaultCenter);
    }

    private void MoveNavAgentToFlyPlane()
    {
        FlyUtils.MoveNavAgentToFlyPlane(navigationManager, navAgent);
    }

    private void SetDockParent()
    {
        FlyUtils.SetDockParent(transform, dock, navAgent);
    }

    private void SetFlyParent()
    {
        FlyUtils.SetFlyParent(transform, flyParent, navAgent);
    }

    /// <summary>
    /// Local pose is zeroed relative to the dock, which SetLand's SetDockParent made the parent.
    /// Both triggers are cleared so no stale lift or land fires later.
    /// </summary>
    private void SetDocked()
    {
        transform.localPosition = Vector3.zero;
        transform.localRotation = Quaternion.identity;
        navAgent.transform.localRotation = Quaternion.identity;

        StopFlyingSound();
        if (animator.isInitialized)
        {
            animator.ResetTrigger(animLandID);
            animator.ResetTrigger(animLiftID);
        }
        ReparentingReparent(ReparentData.EReparentingTarget.Ground);

        SetState(State.Docked);
    }

    /// <summary>
    /// The stretched obstacle is removed and the agent is placed on the fly plane before it is
    /// enabled.
    /// </summary>
    private void SetFlying()
    {
        SetNavObstacleEnabled(false);
        UnstretchNavObstacle();
        MoveNavAgentToFlyPlane();
        SetNavAgentEnabled(true);

        SetState(State.Flying);
    }

    /// <summary>
    /// Coming from Lift, the drone detaches to flyParent and gets a stretched obstacle. Coming from
    /// Landing, both are already in place, so only the state changes.
    /// </summary>
    private void SetLifting()
    {
        KeepNavAgentAndObstacleRotationYUp();
        if (state == State.Lift)
        {
            SetFlyParent();
            StretchNavObstacle();
            SetNavObstacleEnabled(true);
        }
        SetState(State.Lifting);
    }

    /// <summary>
    /// Coming from Flying, the agent is swapped for the stretched obstacle. Coming from Lifting,
    /// the obstacle is already active.
    /// </summary>
    private void SetLanding()
    {
        if (state == State.Flying)
        {
            KeepNavAgentAndObstacleRotationYUp();
            SetNavAgentEnabled(false);
            StretchNavObstacle();
            SetNavObstacleEnabled(true);
        }

        SetState(State.Landing);
    }

    /// <summary>
    /// The animator is enabled before the trigger is set. Resetting the land trigger stops a
    /// pending land from overriding the lift.
    /// </summary>
    private void SetLift()
    {
        if (!animator.enabled)
        {
            animator.enabled = true;
        }
        PlayFlyingSound();
        if (animator.isInitialized)
        {
            animator.ResetTrigger(animLandID);
            animator.SetTrigger(animLiftID);
        }
        ReparentingReparent(ReparentData.EReparentingTarget.Air);

        SetState(State.Lift);
    }

    /// <summary>
    /// Coming from Landing, the drone reattaches to the dock and drops the obstacle. Coming from
    /// Lift, it never left the dock.
    /// </summary>
    private void SetLand()
    {
        if (state == State.Landing)
        {
            SetDockParent();
            SetNavObstacleEnabled(false);
            UnstretchNavObstacle();
        }

        if (animator.isInitialized)
        {
            animator.ResetTrigger(animLiftID);
            animator.SetTrigger(animLandID);
        }

        SetState(State.Land);
    }

    private void AwakeReparenting()
    {

    }

    private void ReparentingReparent(ReparentData.EReparentingTarget reparentTarget)
    {
        ReparentData.ReparentAll(_reparenting, reparentTarget);
    }

    /// <summary>
    /// A sound starts only when none is held, so repeated lifts do not stack looping sources.
    /// </summary>
    private void PlayFlyingSound()
    {
        if (AL.SoundManager.SoundManager.instanceExists 
            && _FlyingAudioSource == null)
        {
            _FlyingAudioSource = AL.SoundManager.SoundManager.instance.PlaySoundEffectReference(drone.settings.flyingSound, transform, true);
        }
    }

    /// <summary>
    /// Clearing the reference allows PlayFlyingSound to start a new source on the next lift.
    /// </summary>
    private void StopFlyingSound()
    {
        if (AL.SoundManager.SoundManager.instanceExists 
            && _FlyingAudioSource != null)
        {
            AL.SoundManager.SoundManager.instance.StopSoundEffect(_FlyingAudioSource);
            _FlyingAudioSource = null;
        }
    }

    #region Sound
    private AudioSource _FlyingAudioSource;
    #endregion

    #region ITerrainNavigator interface
    #region View
    TerrainNavigatorType ITerrainNavigator.terrainNavigatorType { get { return TerrainNavigatorType.Air; } }
    #endregion

    #region Terrain Raycast
    /// <summary>
    /// Read by GetFlyingPoint and GetDeltaHeightForNavObstacle to choose how terrain height is
    /// sampled.
    /// </summary>
    protected NavigationManager.SamplingType terrainSamplingType;
    /// <summary>
    /// Counts overlapping raycast areas. For example, entering A and B gives 2, and leaving A gives
    /// 1, so raycasting stays on until the count reaches 0. The count never goes below 0 and is
    /// capped at int.MaxValue.
    /// </summary>
    private int _terrainRaycastAreasCounter;

    void ITerrainNavigator.EnteredTerrainRaycastArea()
    {
        if (_terrainRaycastAreasCounter < int.MaxValue)
        {
            ++_terrainRaycastAreasCounter;
            if (_terrainRaycastAreasCounter == 1)
            {
                terrainSamplingType = NavigationManager.SamplingType.TerrainRaycast;
            }
        }
    }

    void ITerrainNavigator.ExitedTerrainRaycastArea()
    {
        if (0 < _terrainRaycastAreasCounter)
        {
            --_terrainRaycastAreasCounter;
            if (_terrainRaycastAreasCounter == 0)
            {
                terrainSamplingType = NavigationManager.SamplingType.TerrainData;
            }
        }
    }
    #endregion
    #endregion

    #region IColliderTriggerComponent interface
    public event Action<IColliderTriggerComponent, int> OnCollidersDisabled;

    /// <summary>
    /// Is called when colliders are disabled.
    /// </summary>
    public void CollidersDisabled(int layer)
    {
        if (OnCollidersDisabled != null)
        {
            OnCollidersDisabled(this, layer);
        }
    }
    #endregion

    #region Animator callbacks
    /// <summary>
    /// Entering Fly is an alternative to polling in UpdaterUpdate. The state check makes whichever
    /// path comes second a no-op.
    /// </summary>
    private void OnAnimatorStateEnterFly()
    {
        if (state == State.Lift)
        {
            SetLifting();
        }
    }

    private void OnAnimatorStateExitFly()
    {

    }

    /// <summary>
    /// Entering Idle docks the drone, with the same Land guard as the polling path.
    /// </summary>
    private void OnAnimatorStateEnterIdle()
    {
        if (state == State.Land)
        {
            SetDocked();
        }
    }
    #endregion

    #region ISaveLoad interface
    /// <summary>
    /// Only the alive flag is written for a dead drone. Agent destination and velocity are written
    /// only in Flying, matching the conditions under which LoadGame reads them.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        bool wasAlive = drone.isAlive;

        ctx.Custom("drone.IsAlive", drone.isAlive);
        if (wasAlive)
        {
            ctx.Custom("enabled", enabled);

            ctx.Custom("target", target);
            ctx.Custom("_isTargetLocked", _isTargetLocked);

            ctx.Custom("state", state);
            ctx.Custom("currentVerticalSpeed", currentVerticalSpeed);
            ctx.Custom("timeToNextStoppedMove", timeToNextStoppedMove);

            if (state == State.Flying)
            {
                ctx.Custom("navAgent.destination", navAgent.destination);
                ctx.Custom("navAgent.velocity", navAgent.velocity);
            }
        }
    }

    /// <summary>
    /// Fields are assigned directly, bypassing SetState and the isTargetLocked setter, so loading
    /// raises no events. Agent values are staged because the agent is only set up in
    /// OnLoadFinished.
    /// </summary>
    public void LoadGame(ISaveLoadContext ctx)
    {
        bool drone_isAlive = (bool)ctx.Custom("drone.IsAlive");
        if (drone_isAlive)
        {
            enabled = (bool)ctx.Custom("enabled");

            target = (ITargetable)ctx.Custom("target", target);
            _isTargetLocked = (bool)ctx.Custom("_isTargetLocked");

            state = (State)ctx.Custom("state", state);
            currentVerticalSpeed = (float)ctx.Custom("currentVerticalSpeed");
            timeToNextStoppedMove = (float)ctx.Custom("timeToNextStoppedMove");

            if (state == State.Flying)
            {
                _loadedNavAgentDestination = (Vector3)ctx.Custom("navAgent.destination");
                _loadedNavAgentVelocity = (Vector3)ctx.Custom("navAgent.velocity");
            }
        }
    }

    /// <summary>
    /// Rebuilds parenting, nav components, reparenting and sound from the loaded state, since
    /// LoadGame restored only the raw fields.
    /// </summary>
    public void OnLoadFinished(bool ignoreAnimator)
    {
        if (drone.isAlive)
        {
            IUnit targetUnit = target as IUnit;
            if (targetUnit != null)
            {
                targetRadius = targetUnit.radius;
            }
            else
            {
                targetRadius = 0f;
            }

            switch (state)
            {
                // Docked is disabled and sits at the dock with no agent or obstacle.
                case State.Docked:
                    enabled = false;
                    
                    SetDockParent();
                    SetNavObstacleEnabled(false);
                    UnstretchNavObstacle();
                    SetNavAgentEnabled(false);
                    transform.localPosition = Vector3.zero;
                    transform.localRotation = Quaternion.identity;
                    navAgent.transform.localRotation = Quaternion.identity;
                    ReparentingReparent(ReparentData.EReparentingTarget.Ground);
                    break;
                // Flying is airborne under flyParent with the agent enabled and no obstacle.
                case State.Flying:
                    enabled = true;
                    
                    SetFlyParent();
                    SetNavObstacleEnabled(false);
                    UnstretchNavObstacle();
                    MoveNavAgentToFlyPlane();
                    SetNavAgentEnabled(true);
                    ReparentingReparent(ReparentData.EReparentingTarget.Air);
                    PlayFlyingSound();
                    break;
                // Lifting and Landing are airborne without the agent, using a stretched obstacle.
                case State.Lifting:
                case State.Landing:
                    enabled = true;

                    SetFlyParent();
                    SetNavAgentEnabled(false);
                    StretchNavObstacle();
                    SetNavObstacleEnabled(true);
                    ReparentingReparent(ReparentData.EReparentingTarget.Air);
                    PlayFlyingSound();
                    break;
                // Lift and Land stay parented to the dock but count as airborne for reparenting
                // and sound.
                case State.Lift:
                case State.Land:
                    enabled = true;

                    SetDockParent();
                    SetNavObstacleEnabled(false);
                    UnstretchNavObstacle();
                    SetNavAgentEnabled(false);
                    ReparentingReparent(ReparentData.EReparentingTarget.Air);
                    PlayFlyingSound();
                    break;
            }

            if (!ignoreAnimator)
            {
                switch (state)
                {
                    case State.Lifting:
                    case State.Flying:
                    case State.Landing:
                        animator.enabled = true;
                        // Airborne states start Fly at a random normalized time. Update(0) applies
                        // the pose immediately instead of on the next frame.
                        animator.Play(animStateFlyID, 0, UnityEngine.Random.Range(0f, 1f));
                        animator.Update(0.0f);
                        break;
                    case State.Land:
                        animator.enabled = true;
                        animator.Play(animStateLandID, 0, 0f);
                        animator.Update(0.0f);
                        break;
                    case State.Lift:
                        animator.enabled = true;
                        animator.Play(animStateLiftID, 0, 0f);
                        animator.Update(0.0f);
                        break;
                    case State.Docked:
                        break;
                }
            }

            // The staged destination and velocity are applied only after the agent was enabled
            // above.
            if (state == State.Flying)
            {
                navAgent.destination = _loadedNavAgentDestination;
                navAgent.velocity = _loadedNavAgentVelocity;
            }
        }

        // This runs even for a dead drone.
        KeepNavAgentAndObstacleRotationYUp();
    }
    #endregion

    #region Loaded values
    /// <summary>
    /// Meaningful only when the loaded state was Flying.
    /// </summary>
    private Vector3 _loadedNavAgentDestination;
    private Vector3 _loadedNavAgentVelocity;
    #endregion

    #region Updater
    /// <summary>
    /// Shared by all instances and created lazily by the first Awake.
    /// </summary>
    private static Updater.IGroup<DroneMover> _UpdaterGroup = null;
    private Updater.IElementState<DroneMover> _UpdaterElementState;
    #endregion
}
