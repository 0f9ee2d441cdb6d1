/*
 * Moves a placed structure through printing, standing on the ground, taking off, flying along a
 * NavMeshAgent path and landing again. Update runs a seven-value internal state machine. Public
 * commands (Lift, Land, SetDestination, WarpPosition, Printed) and animator callbacks move it
 * between states through the Set* transition methods. Each transition switches the agent, the
 * carving air obstacle, the ground obstacles, reparenting, the hover sound, and the player's
 * landed/flying lists and the sector's mover lists. Listeners see a coarser five-value State and
 * are told only when that coarse value changes. Init must run before Update can do anything; on a
 * game load, LoadGame restores fields and component setup instead of the first-Update setup used
 * for fresh spawns.
 */
using System;
using System.Collections.Generic;
using AL.SoundManager;
using UnityEngine;
using UnityEngine.AI;
using static GameLogic;
using static UIManager;

[DisallowMultipleComponent]
public class StructureMover : MonoBehaviour, IColliderTriggerComponent, ITerrainNavigator, ISaveLoad {

    /// <summary>
    /// Coarse state reported to listeners. GetState maps both Lift and Lifting to Lifting, and both
    /// Landing and Land to Landing.
    /// </summary>
    public enum State {
        Print,
        Grounded,
        Lifting,
        Landing,
        Flying
    }

    /// <summary>
    /// Raised with (old, new) coarse states by NotifyStateChange, and only when those two differ.
    /// For example, the internal step Lift to Lifting raises nothing, while Grounded to Lift raises
    /// (Grounded, Lifting).
    /// </summary>
    public event Action<State, State> stateChanged;
    /// <summary>
    /// Raised by the destination setter only on a real change, including a change to null. Code
    /// that writes _destination directly, as LoadGame does, raises nothing.
    /// </summary>
    public event Action<Vector3?> destinationChanged;
    public event Action<bool> landAtDestinationChanged;

    /// <summary>
    /// Drives Update. Lift and Land wait on the animator to reach Fly or Idle. Lifting and Landing
    /// move the structure vertically between ground and flying height. Flying follows the nav
    /// agent. Grounded and Print leave the component disabled.
    /// </summary>
    private enum InternalState {
        Print,
        Grounded,
        Lift,
        Lifting,
        Flying,
        Landing,
        Land
    }

    private Vector3? _destination;
    private bool _landAtDestination;

    [Header("Air")]
    [SerializeField] private NavMeshAgent navAgent;
    /// <summary>
    /// Carving obstacle that is stretched toward the ground while lifting or landing. Its radius is
    /// also the placement radius used for landing checks and resource distances.
    /// </summary>
    [SerializeField] private NavMeshObstacle navObstacle;

    [Header("Ground")]
    [SerializeField] private Transform groundNavMeshObstaclesRoot;

    [Header("Reparenting")]
    [SerializeField] private ReparentData[] _reparenting;

    /// <summary>
    /// Horizontal distance within which Flying adds a direct step toward the destination. It is
    /// also the tolerance for IsAtDestination. The lifting height check caps it at 1.
    /// </summary>
    private const float DESTINATION_DISTANCE_TOLERANCE = 2f;

    /// <summary>
    /// Compared with the layer-0 shortNameHash (Fly while in Lift, Idle while in Land) and passed
    /// to Animator.Play when a state is restored or resumed.
    /// </summary>
    private static readonly int animStateIdleID = Animator.StringToHash(ANIM_STATE_IDLE_NAME);
    private static readonly int animStateFlyID = Animator.StringToHash(ANIM_STATE_FLY_NAME);
    private static readonly int animStateLandID = Animator.StringToHash(ANIM_STATE_LAND_NAME);
    private static readonly int animStateLiftID = Animator.StringToHash(ANIM_STATE_LIFT_NAME);

    private const string ANIM_STATE_IDLE_NAME = "Idle";
    private const string ANIM_STATE_FLY_NAME = "Fly";
    private const string ANIM_STATE_LAND_NAME = "Land";
    private const string ANIM_STATE_LIFT_NAME = "Lift";

    private const string ANIM_LIFT_NAME = "lift";
    private const string ANIM_LAND_NAME = "land";
    /// <summary>
    /// Trigger parameters. Each transition resets one and sets the other, so a stale trigger cannot
    /// carry the animator the opposite way.
    /// </summary>
    private static readonly int animLiftID = Animator.StringToHash(ANIM_LIFT_NAME);
    private static readonly int animLandID = Animator.StringToHash(ANIM_LAND_NAME);

    public StructureController structure { get; private set; }

    public Sector sector { get; private set; }

    /// <summary>
    /// The setter compares the Vector3? values, so null to null or an unchanged point does not
    /// raise destinationChanged.
    /// </summary>
    public Vector3? destination {
        get => _destination;

        private set {
            if (_destination != value) {
                _destination = value;
                destinationChanged?.Invoke(value);
            }
        }
    }

    /// <summary>
    /// Target yaw applied during Landing. While it is set, CanRotate refuses manual rotation during
    /// Landing.
    /// </summary>
    public Quaternion? destinationRotation { get; private set; }

    public bool landAtDestination {
        get => _landAtDestination;

        private set {
            if (_landAtDestination != value) {
                _landAtDestination = value;
                landAtDestinationChanged?.Invoke(value);
            }
        }
    }

    /// <summary>
    /// Lets the arrival logic land even when CanLand fails. LandAtDestination keeps it false
    /// whenever landAtDestination is false.
    /// </summary>
    public bool forceLandAtDestination { get; private set; }

    private InternalState internalState;

    private Animator animator;
    private NavigationManager navigationManager;
    private SectorManager sectorManager;

    /// <summary>
    /// Built in Init from the agent radius and the flying speed, then handed to
    /// FlyUtils.GetFlyingPoint on every lifting or flying frame.
    /// </summary>
    private FlyUtils.GetFlyingPointData GetFlyingPointData;

    /// <summary>
    /// Passed by ref to the vertical interpolation, so vertical motion carries over between frames.
    /// Set to 0 on touch-down and on a fresh spawn.
    /// </summary>
    private float currentVerticalSpeed;

    /// <summary>
    /// Captured in Awake so that unstretching restores the obstacle's default size and center after
    /// stretching.
    /// </summary>
    private Vector3 navObstacleDefaultSize;
    private Vector3 navObstacleDefaultCenter;

    /// <summary>
    /// False means the first Update must still set up the obstacles for the starting state. Init
    /// sets it true on a game load because LoadGame does that setup.
    /// </summary>
    private bool initStartingState;
    /// <summary>
    /// Asks the Flying update to (re)issue the path request. It stays set each frame until the
    /// agent reports a path or a pending path.
    /// </summary>
    private bool setDestination;
    /// <summary>
    /// Set only in the Flying arrival block, after the destination has been swapped for the ground
    /// point below, and consumed in the same block to start Landing.
    /// </summary>
    private bool landingPending;

    /// <summary>
    /// Allows one manual rotation per frame. Lifting and Flying clear it each Update. Landing sets
    /// it when it applies destinationRotation, so the rotate calls are refused for that frame.
    /// </summary>
    private bool rotatedThisUpdate;

    /// <summary>
    /// Init calls Awake explicitly, so this flag keeps the setup from running twice whichever call
    /// comes first.
    /// </summary>
    private bool awaked;

    /// <summary>
    /// Sector the structure was on when it died grounded. It is kept until StructureDestroyed
    /// removes the dead-mover registration from it.
    /// </summary>
    private Sector deadOnSector;
    /// <summary>
    /// Degrees per second. RotateTowardsY and the manual rotate calls scale it by Time.deltaTime.
    /// Init overwrites it through SetFlyingSpeed.
    /// </summary>
    private float rotationAngularSpeed = 90f;

    private void Awake() {
        if (awaked)
            return;

        awaked = true;

        structure = GetComponent<StructureController>();

        // The agent and the air obstacle both start disabled. Transitions and LoadGame enable them
        // per state.
        navAgent.enabled = false;
        navAgent.updatePosition = false;
        navAgent.updateRotation = true;

        navObstacle.enabled = false;
        navObstacle.carving = true;

        if (groundNavMeshObstaclesRoot != null) {
            FlyUtils.InitGroundNavObstacles(groundNavMeshObstaclesRoot, this);
        }

        if (navObstacle != null) {
            FlyUtils.InitAirNavObstacle(navObstacle, out navObstacleDefaultSize, out navObstacleDefaultCenter);
        }

        // Applies the Air target and then the Ground target, so the Ground target is the last one
        // applied after Awake.
        AwakeReparenting();

        // The component starts disabled. It is enabled only by Init on a fresh non-printing spawn,
        // by SetState, by ResumeMoving or by LoadGame.
        internalState = InternalState.Lifting;
        enabled = false;
    }

    /// <summary>
    /// When gameLoading is true, this only wires dependencies and defers the state setup to
    /// LoadGame. Otherwise a structure still being printed waits in Print while disabled, and any
    /// other structure starts directly in Lifting with the hover sound playing and a flying
    /// registration.
    /// </summary>
    public void Init(bool gameLoading, NavigationManager navigationManager, SectorManager sectorManager, Animator animator, float speed, float rotationAngularSpeed) {
        Awake();

        this.navigationManager = navigationManager;
        this.sectorManager = sectorManager;
        this.animator = animator;

        GetFlyingPointData = FlyUtils.CreateFlyingPointData(navAgent.radius, speed);

        // Visibility events switch the animator off while an airborne structure is out of view and
        // restart it when it reappears.
        if (structure.rendererEvents != null) {
            structure.rendererEvents.becameVisible += OnRendererBecameVisible;
            structure.rendererEvents.becameInvisible += OnRendererBecameInvisible;
        }

        // Restarts the count of overlapping terrain-raycast areas. terrainSamplingType changes
        // only on the next enter or exit that crosses the 0/1 boundary.
        _terrainRaycastAreasCounter = 0;
        FlyUtils.CreatePlacementObstacle(navigationManager, transform, GetPlacementRadius());

        SetFlyingSpeed(speed, rotationAngularSpeed);

        if (!gameLoading) {
            currentVerticalSpeed = 0f;

            // if the structure has been placed, but isn't printed, it should be printing
            if (structure.isBeingPrinted) {
                // reparent to air while printing / flying
                ReparentingReparent(ReparentData.EReparentingTarget.Air);

                internalState = InternalState.Print;
            }
            else {
                // reparent to air while printing / flying
                ReparentingReparent(ReparentData.EReparentingTarget.Air);

                // Skips the Lift animation phase and climbs at once. Because initStartingState is
                // still false, the first Update stretches and enables the air obstacle.
                internalState = InternalState.Lifting;

                StartHoverSound();
                RegisterFlying();

                enabled = true;
            }

            if (!IsOnGround() && internalState != InternalState.Print) {
                // Starts the Fly clip at a random point of its cycle, and Update(0) applies that
                // pose at once.
                if (structure.rendererEvents.isVisible) {
                    if (!animator.enabled) {
                        animator.enabled = true;
                        animator.Play(animStateFlyID, 0, UnityEngine.Random.Range(0f, 1f));
                        animator.Update(0f);
                    }
                }
                else if (internalState == InternalState.Flying) {
                    animator.Stop();
                    animator.enabled = false;
                }
            }
        }
        else {
            // Prevents the first Update from redoing the obstacle setup that LoadGame already did.
            initStartingState = true;
        }
    }

    private void Start() {

    }

    private void Update() {
        // Nothing moves while a save or load is in progress, so the saved state matches the
        // restored one.
        if (GameLogic.isLoadingSaving)
            return;

        // One-time setup for fresh spawns. Print turns every obstacle and the agent off and
        // disables the component until Printed is called. Lifting gets the stretched air obstacle.
        if (!initStartingState) {
            initStartingState = true;

            if (internalState == InternalState.Print) {
                SetGroundNavObstaclesEnabled(false);
                UnstretchNavObstacle();
                SetNavObstacleEnabled(false);

                SetNavAgentEnabled(false);

                enabled = false;

                return;
            }
            else {
                SetGroundNavObstaclesEnabled(false);
                StretchNavObstacle();
                SetNavObstacleEnabled(true);
            }
        }

        switch (internalState) {
            case InternalState.Print:
                break;
            case InternalState.Grounded:
                break;
            case InternalState.Lift:
                // Polls for the Fly state as a fallback to OnAnimatorStateEnterFly. Whichever
                // comes first switches to Lifting, after which this case no longer runs.
                var stateInfo = animator.GetCurrentAnimatorStateInfo(0);

                if (stateInfo.shortNameHash == animStateFlyID) {
                    SetLifting();
                }
                else {
                    structure.FixActionsPosition();
                }
                break;
            case InternalState.Lifting:
                // rotation is done in the update manually, don't rotate below
                rotatedThisUpdate = false;

                // Climbs toward the flying point above the current position. Example: a flying
                // point at y=12 and a structure at y=11.2 give 0.8, which is within min(2, 1)=1,
                // so the state switches to Flying.
                var liftPoint = GetFlyingPoint(transform.position);
                UpdateStructurePositionAndRotation(liftPoint);

                if (liftPoint.y - structure.transform.position.y <= Mathf.Min(DESTINATION_DISTANCE_TOLERANCE, 1f))
                    SetFlying();

                structure.FixActionsPosition();
                break;

            case InternalState.Flying:
                // rotation is done in the update manually, don't rotate below
                rotatedThisUpdate = false;

                // The agent does not move the transform (updatePosition is off), so its simulated
                // nextPosition gives the horizontal target and GetFlyingPoint supplies the height.
                var flyingPoint = GetFlyingPoint(navAgent.nextPosition);
                UpdateStructurePositionAndRotation(flyingPoint);

                if (setDestination && destination != null) {
                    // Projects the ground-level destination onto the flying navmesh. A request
                    // that yields no path and no pending path is retried on the next frame.
                    navAgent.SetDestination(navigationManager.GetFlyingNavMeshPoint((Vector3)destination));
                    navAgent.Resume();

                    if (navAgent.hasPath || navAgent.pathPending)
                        setDestination = false;
                }

                if (destination != null) {
                    var pos = transform.position;
                    var distDestination = UnitLocator.Distance(pos, (Vector3) destination);

                    // Within 2 units, adds a direct horizontal step of (destination −
                    // pos)·deltaTime to the agent's own motion. Example: 1.5 units away at 60 fps
                    // adds 0.025 units that frame.
                    if (distDestination <= DESTINATION_DISTANCE_TOLERANCE) {
                        // move straight towards target; prevent drifting before reaching the target
                        var travel = (Vector3) destination - pos;
                        travel.y = 0f; // there is no change on y-axis
                        travel *= Time.deltaTime;
                        navAgent.Move(travel);
                    }

                    // Arrival. The agent stops and drops its path, and the transform snaps to the
                    // destination's X and Z while keeping its current height.
                    if (distDestination <= 0.2f) {
                        navAgent.Stop();
                        navAgent.ResetPath();
                        setDestination = false;

                        transform.position = new Vector3(((Vector3) destination).x, pos.y, ((Vector3) destination).z);

                        // Landing is queued only when landAtDestination is set, landing is forced
                        // or CanLand passes, and IsAtDestination holds. The destination then
                        // becomes the ground point below. In every other case the destination is
                        // cleared and the structure keeps hovering.
                        if (landAtDestination) {
                            if (forceLandAtDestination || CanLand()) {
                                if (IsAtDestination()) {
                                    destination = navigationManager.GetGroundPoint(terrainSamplingType, transform.position);
                                    landingPending = true;
                                }
                                else {
                                    destination = null;
                                }
                            }
                            else {
                                destination = null;
                            }
                        }
                        else {
                            destination = null;
                        }

                        // Checks CanLand again before descending, so a spot that became blocked
                        // leaves the structure hovering with its ground-point destination still
                        // set.
                        if (landingPending) {
                            landingPending = false;
                            if (forceLandAtDestination || CanLand())
                                SetLanding();
                        }
                    }
                }

                structure.FixActionsPosition();
                break;

            case InternalState.Landing:
                // Descends toward the ground directly below. Mathf.Approximately on the height
                // decides touch-down, and the position then snaps to the ground point before the
                // Land phase starts.
                var landPosition = navigationManager.GetGroundPoint(terrainSamplingType, transform.position);
                if (destinationRotation != null) {
                    rotatedThisUpdate = true;
                    FlyUtils.RotateTowardsY(structure.transform, ((Quaternion)destinationRotation).eulerAngles.y, rotationAngularSpeed);
                }
                else {
                    rotatedThisUpdate = false;
                }

                UpdateStructurePositionAndRotation(landPosition);

                if (Mathf.Approximately(structure.transform.position.y, landPosition.y)) {
                    structure.transform.position = landPosition;
                    currentVerticalSpeed = 0f;

                    SetLand();
                }

                structure.FixActionsPosition();
                break;
            case InternalState.Land:
                // Polls for Idle as a fallback to OnAnimatorStateEnterIdle. Either one leads to
                // SetGrounded.
                var curStateInfo = animator.GetCurrentAnimatorStateInfo(0);
                if (curStateInfo.shortNameHash == animStateIdleID) {
                    SetGrounded();
                }
                else {
                    structure.FixActionsPosition();
                }
                break;
        }
    }

    /// <summary>
    /// Clears any old registration first, so the structure is registered in at most one sector. If
    /// the position maps to no sector, it stays unregistered.
    /// </summary>
    private void RegisterOnSector() {
        if (sector != null)
            DeregisterOnSector();

        sector = sectorManager.GetSector(transform.position);

        if (sector != null)
            sector.RegisterMover(structure);
    }

    private void DeregisterOnSector() {
        if (sector != null) {
            sector.DeregisterMover(structure);
            sector = null;
        }
    }

    private void RegisterLanded() {
        // Structures without a player are kept in neither the landed list nor the flying list.
        if (structure.player != null) {
            structure.player.structures.RegisterLandedStructure(structure);
        }
    }

    private void DeregisterLanded() {
        if (structure.player != null) {
            structure.player.structures.DeregisterLandedStructure(structure);
        }
    }

    private void RegisterFlying() {
        if (structure.player != null) {
            structure.player.structures.RegisterFlyingStructure(structure);
        }
    }

    private void DeregisterFlying() {
        if (structure.player != null) {
            structure.player.structures.DeregisterFlyingStructure(structure);
        }
    }

    private bool IsAtDestination() {
        // False when there is no destination. Otherwise FlyUtils checks the agent against the
        // destination with the 2-unit tolerance.
        return destination != null && FlyUtils.IsAtPosition(navigationManager, navAgent, (Vector3) destination, DESTINATION_DISTANCE_TOLERANCE);
    }

    /// <summary>
    /// The enabled flag follows the state: Grounded and Print stop Update, and every other state
    /// runs it. Setting the current state again does nothing, so no event is raised and enabled is
    /// not touched.
    /// </summary>
    private void SetState(InternalState newInternalState, bool notify = true) {
        if (newInternalState != internalState) {
            var oldInternalState = internalState;
            internalState = newInternalState;

            if (newInternalState == InternalState.Grounded || newInternalState == InternalState.Print) {
                enabled = false;
            }
            else {
                enabled = true;
            }

            if (notify)
                NotifyStateChange(oldInternalState, newInternalState);
        }
    }

    private void NotifyStateChange(InternalState oldInternalState, InternalState newInternalState) {
        // Converts both states to the coarse State first. For example, Land to Grounded raises
        // (Landing, Grounded), while Landing to Land raises nothing.
        if (stateChanged != null) {
            var oldState = GetState(oldInternalState);
            var newState = GetState(newInternalState);

            if (oldState != newState)
                stateChanged(oldState, newState);
        }
    }

    private void SetNavAgentEnabled(bool navAgentEnabled) {
        FlyUtils.SetNavAgentEnabled(navAgent, navObstacle, groundNavMeshObstaclesRoot, navAgentEnabled);
    }

    private void SetNavObstacleEnabled(bool navObstacleEnabled) {
        FlyUtils.SetAirNavObstacleEnabled(navAgent, navObstacle, navObstacleEnabled);
    }

    private bool GetGroundNavObstaclesEnabled() {
        return groundNavMeshObstaclesRoot != null && FlyUtils.AreGroundNavObstaclesEnabled(groundNavMeshObstaclesRoot);
    }

    private void SetGroundNavObstaclesEnabled(bool navObstaclesEnabled) {
        FlyUtils.SetGroundNavObstaclesEnabled(navAgent, groundNavMeshObstaclesRoot, navObstaclesEnabled);
    }

    private void MoveNavAgentToFlyPlane() {
        FlyUtils.MoveNavAgentToFlyPlane(navigationManager, navAgent);
    }

    /// <summary>
    /// Ends any movement: all destination and landing flags are cleared before the state changes.
    /// After SetState disables Update, the flying registration is swapped for the landed one.
    /// </summary>
    private void SetGrounded() {
        destinationRotation = null;
        destination = null;
        setDestination = false;
        landAtDestination = false;
        forceLandAtDestination = false;
        landingPending = false;

        animator.ResetTrigger(animLandID);
        animator.ResetTrigger(animLiftID);

        if (!structure.rendererEvents.isVisible) {
            animator.Stop();
            animator.enabled = false;
        }

        ReparentingReparent(ReparentData.EReparentingTarget.Ground);

        RegisterOnSector();

        SetState(InternalState.Grounded);

        DeregisterFlying();

        RegisterLanded();
    }

    /// <summary>
    /// Switches the air obstacle off and to its default size before placing the agent on the fly
    /// plane and enabling it.
    /// </summary>
    private void SetFlying() {
        SetNavObstacleEnabled(false);
        UnstretchNavObstacle();

        MoveNavAgentToFlyPlane();
        SetNavAgentEnabled(true);

        SetState(InternalState.Flying);
    }

    /// <summary>
    /// Reached from Print (Printed), from Lift (the animator reaching Fly) and from Landing (Lift
    /// reversing a descent). Only Print and Lift swap ground obstacles for the stretched air
    /// obstacle, because Landing already has that setup. Only Print needs a flying registration,
    /// since SetLift already added one for Lift.
    /// </summary>
    private void SetLifting() {
        bool registerAsFlying = internalState == InternalState.Print;

        if (internalState == InternalState.Lift || internalState == InternalState.Print) {
            SetGroundNavObstaclesEnabled(false);
            MoveGroundNavObstaclesToDefaultPosition();
            StretchNavObstacle();
            SetNavObstacleEnabled(true);
        }

        StartHoverSound();

        if (registerAsFlying)
            RegisterFlying();

        SetState(InternalState.Lifting);

        // When not visible, poses the animator in Fly and then stops it, so the clip does not run
        // off-screen.
        if (!structure.rendererEvents.isVisible) {
            animator.Play(animStateFlyID, 0, UnityEngine.Random.Range(0f, 1f));
            animator.Update(0f);
            animator.Stop();
            animator.enabled = false;
        }
    }

    private void SetLanding() {
        // Coming from Lifting (a Land command), the stretched obstacle is already active and the
        // agent already off, so only Flying needs the swap.
        if (internalState == InternalState.Flying) {
            SetNavAgentEnabled(false);
            StretchNavObstacle();
            SetNavObstacleEnabled(true);
        }

        if (!structure.rendererEvents.isVisible) {
            animator.Stop();
            animator.enabled = false;
        }

        setDestination = false;
        landingPending = false;
        SetState(InternalState.Landing);
    }

    private void SetLift() {
        // Clears any queued landing so a lift cannot be followed by an immediate descent.
        landingPending = false;

        if (!animator.enabled)
            animator.enabled = true;

        animator.ResetTrigger(animLandID);
        animator.SetTrigger(animLiftID);

        // From Grounded, the structure leaves its sector and landed list and joins the flying
        // list. From Land it was never deregistered from flying, so only the state changes.
        if (IsOnGround()) {
            ReparentingReparent(ReparentData.EReparentingTarget.Air);

            SetState(InternalState.Lift);

            DeregisterOnSector();
            DeregisterLanded();
            RegisterFlying();
        }
        else {
            SetState(InternalState.Lift);
        }
    }

    private void SetLand() {
        // Only a completed descent swaps the air obstacle for ground obstacles. Coming from Lift,
        // the ground obstacles were never moved.
        if (internalState == InternalState.Landing) {
            SetNavObstacleEnabled(false);
            UnstretchNavObstacle();

            MoveGroundNavObstaclesToGroundPlane();
            SetGroundNavObstaclesEnabled(true);
        }

        landingPending = false;

        // The animator may have been stopped while out of view. It is restarted in Fly before the
        // land trigger fires, because the Land phase waits for it to reach Idle.
        if (!animator.enabled) {
            animator.enabled = true;
            animator.Play(animStateFlyID, 0, UnityEngine.Random.Range(0f, 1f));
            animator.Update(0f);
        }

        animator.ResetTrigger(animLiftID);
        animator.SetTrigger(animLandID);

        StopHoverSound();

        SetState(InternalState.Land);
    }

    private float GetDeltaHeightForNavObstacle() {
        return FlyUtils.GetDeltaHeightForNavObstacle(navigationManager, terrainSamplingType, transform.position);
    }

    private void StretchNavObstacle() {
        // Always samples with TerrainRaycast, whatever terrainSamplingType currently is.
        FlyUtils.StretchNavObstacle(navigationManager, NavigationManager.SamplingType.TerrainRaycast, transform.position, navObstacle, navObstacleDefaultSize, navObstacleDefaultCenter);
    }

    private void UnstretchNavObstacle() {
        FlyUtils.UnstretchNavObstacle(navObstacle, navObstacleDefaultSize, navObstacleDefaultCenter);
    }

    private void MoveGroundNavObstaclesToGroundPlane() {
        // The grounded scale is applied to the game colliders only when FlyUtils reports that the
        // obstacles actually changed.
        float moveRatio = GetNavMeshObstaclesGroundedScale();
        FlyUtils.MoveGroundNavObstaclesToGroundPlane(navigationManager, NavigationManager.SamplingType.TerrainRaycast, transform.position, groundNavMeshObstaclesRoot, GetPlacementRadius(), moveRatio, out var changed);

        if (changed)
            structure.ScaleGameColliders(moveRatio);
    }

    private void MoveGroundNavObstaclesToDefaultPosition() {
        FlyUtils.MoveGroundNavObstaclesToDefaultPosition(groundNavMeshObstaclesRoot);
        // Resets the game colliders to their unscaled size whenever the ground obstacles return to
        // their default position.
        structure.ScaleGameColliders(1f);
    }

    private Vector3 GetFlyingPoint(Vector3 position) {
        return FlyUtils.GetFlyingPoint(navigationManager, terrainSamplingType, GetFlyingPointData, position);
    }

    private void UpdateStructurePositionAndRotation(Vector3 targetPosition) {
        // Speed and acceleration come from the agent, so vertical motion keeps pace with the
        // configured flying speed.
        FlyUtils.MoveGameObjectToPositionInterpolateY(structure.transform, navAgent, targetPosition, navAgent.speed, navAgent.acceleration, ref currentVerticalSpeed, 0.3f, 0.1f);
        FlyUtils.RotateGameObjectToNavAgentRotation(structure.transform, navAgent);
    }

    private void PlacementObstacleCast(Vector3 position, float radius, bool ignoreFlyingMovers, out bool overObstacle, out bool overMover, out bool overLandDestination, IList<IMover> overMovers, IList<MoveDestination> overLandDestinations) {
        FlyUtils.PlacementObstacleCast(navigationManager, NavigationManager.SamplingType.TerrainRaycast, structure, position, radius, ignoreFlyingMovers, out overObstacle, out overMover, out overLandDestination, overMovers, overLandDestinations);
    }

    private bool NavMeshEdgeDetectionCast(Vector3 position, float radius) {
        return FlyUtils.NavMeshEdgeDetectionCast(navigationManager, NavigationManager.SamplingType.TerrainRaycast, position, radius);
    }

    private State GetState(InternalState internalState) {
        // Every declared value is handled. The trailing Grounded only covers values outside the
        // enum, such as a bad cast from loaded data.
        switch (internalState) {
            case InternalState.Print:
                return State.Print;
            case InternalState.Lift:
                return State.Lifting;
            case InternalState.Lifting:
                return State.Lifting;
            case InternalState.Flying:
                return State.Flying;
            case InternalState.Landing:
                return State.Landing;
            case InternalState.Land:
                return State.Landing;
            case InternalState.Grounded:
                return State.Grounded;
        }

        return State.Grounded;
    }

    private float GetNavMeshObstaclesGroundedScale() {
        // A negative setting means not yet computed. The first call computes the scale from the
        // placement radius and stores it in structureSettings, and later calls return the stored
        // value. Without a ground root or settings the scale is 1.
        if (groundNavMeshObstaclesRoot != null && structure.structureSettings != null) {
            if (structure.structureSettings.navMeshObstaclesGroundedScale >= 0f) {
                return structure.structureSettings.navMeshObstaclesGroundedScale;
            }
            else {
                var value = FlyUtils.GetGroundNavObstaclesGroundedScale(navigationManager, GetPlacementRadius());

                structure.structureSettings.navMeshObstaclesGroundedScale = value;

                return value;
            }
        }
        else {
            return 1f;
        }
    }

    private void AwakeReparenting() {
        ReparentingReparent(ReparentData.EReparentingTarget.Air);
        ReparentingReparent(ReparentData.EReparentingTarget.Ground);
    }

    private void ReparentingReparent(ReparentData.EReparentingTarget reparentTarget) {
        ReparentData.ReparentAll(_reparenting, reparentTarget);
    }
    public State GetState() {
        return GetState(this.internalState);
    }

    /// <summary>
    /// Ignored outside Print. It goes straight to Lifting without a Lift animation phase.
    /// </summary>
    public void Printed() {
        if (internalState == InternalState.Print) {
            SetLifting();
        }
    }

    public bool IsOnGround() {
        return internalState == InternalState.Grounded;
    }

    public bool IsLanding() {
        return internalState == InternalState.Land || internalState == InternalState.Landing;
    }

    public bool IsLifting() {
        return internalState == InternalState.Lift || internalState == InternalState.Lifting;
    }

    public bool IsFlying() {
        return internalState == InternalState.Flying;
    }

    public bool CanLift() {
        return internalState != InternalState.Print;
    }

    public bool CanLand() {
        return CanLand(transform.position, out _, out _, out _);
    }

    public bool CanLand(Vector3 position, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers = null, IList<MoveDestination> overlappingLandDestinations = null) {
        // The ground point is returned in landPosition even when landing is refused. Flying movers
        // are ignored. The overlap outputs are reported but do not affect the result, which needs
        // no obstacle, a position inside the moving boundary, and a state other than Print.
        position = navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, position);
        PlacementObstacleCast(position, GetPlacementRadius(), true, out var overObstacle, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);

        landPosition = position;

        return !overObstacle && CanSetDestination(position, out _) && internalState != InternalState.Print;
    }

    public bool IsToCloseToResource() {
        return IsToCloseToResource(transform.position);
    }

    public bool IsToCloseToResource(Vector3 position) {
        // Only the resource of the sector that contains the position counts, and the distance is
        // measured on the horizontal plane. Example: a Driller radius of 10 and a placement radius
        // of 3 make any point within 13 units too close while usable resources remain; once they
        // are used up, the Excavator radius is used instead.
        var sector = sectorManager.GetSector(position);

        if (sector != null && sector.hasAnyResources) {
            var v = position - sector.sectorResource.transform.position;
            v.y = 0f;

            var distance = v.magnitude;

            if (sector.hasUsableResources) {
                //if any collector range is added here, make sure to update restrictions at mouseInteractions CanStructureBePlaced()
                return distance <= GameLogic.instance.gameSettings.Structure(EStructure.Driller).radius + GetPlacementRadius();
            }
            else {
                return distance <= GameLogic.instance.gameSettings.Structure(EStructure.Excavator).radius + GetPlacementRadius();
            }
        }

        return false;
    }

    public bool Lift(bool force = false) {
        // Returns true at once when the structure is already airborne or lifting. Print is never
        // in the handled states, so it returns false even when forced.
        if (internalState == InternalState.Flying || internalState == InternalState.Lift || internalState == InternalState.Lifting) {
            return true;
        }
        else if (force || CanLift()) {
            // Grounded or Land starts the lift animation. Landing reverses directly into the
            // climb.
            if (internalState == InternalState.Grounded || internalState == InternalState.Land || internalState == InternalState.Landing) {
                if (internalState == InternalState.Grounded || internalState == InternalState.Land) {
                    SetLift();
                }
                else if (internalState == InternalState.Landing) {
                    SetLifting();
                }

                return true;
            }
        }

        return false;
    }

    public bool Land(bool force = false) {
        // Returns true at once when the structure is already down or descending. From Flying, it
        // targets the current position with landing requested, and the Flying arrival logic then
        // performs the descent.
        if (internalState == InternalState.Grounded || internalState == InternalState.Land || internalState == InternalState.Landing) {
            return true;
        }
        else if (force || CanLand()) {
            if (internalState == InternalState.Flying || internalState == InternalState.Lift || internalState == InternalState.Lifting) {
                if (internalState == InternalState.Flying) {
                    if (SetDestination(transform.position, destinationRotation != null ? destinationRotation : transform.rotation, force)) {
                        LandAtDestination(true, force);
                    }
                }
                else if (internalState == InternalState.Lifting) {
                    // From Lifting, the descent starts at once. SetLanding runs before the
                    // destination is filled in, and the destination is set after it.
                    SetLanding();
                    destination = navigationManager.GetGroundPoint(terrainSamplingType, transform.position);
                    destinationRotation = transform.rotation;
                    landAtDestination = true;
                }
                else if (internalState == InternalState.Lift) {
                    // From Lift, the structure has not left the ground, so it goes straight to the
                    // Land animation.
                    SetLand();
                    destination = navigationManager.GetGroundPoint(terrainSamplingType, transform.position);
                    destinationRotation = transform.rotation;
                    landAtDestination = true;
                }

                return true;
            }
        }

        return false;
    }

    public bool CanSetDestination(Vector3 desiredDestination, out Vector3 destination, Quaternion? destinationRotation = null) {
        // Print always refuses. The out destination is whatever FlyUtils produced, whether the
        // check passed or failed.
        var ret = FlyUtils.IsDestinationInsideMovingBoundary(navigationManager, navAgent, desiredDestination, out destination);

        return ret && internalState != InternalState.Print;
    }

    public bool SetDestination(Vector3 destination, Quaternion? destinationRotation, bool force) {
        // The force/CanSetDestination check guards every state that accepts a destination:
        // Flying, Lifting, Lift and Grounded.
        if ((force || CanSetDestination(destination, out _, destinationRotation)) && (internalState == InternalState.Flying || internalState == InternalState.Lifting || internalState == InternalState.Lift || internalState == InternalState.Grounded)) {
            // Clears any landing request, so a caller that wants to land must call
            // LandAtDestination afterwards, as Land does. A destination accepted while Grounded
            // survives the lift, and the Flying update picks it up through setDestination.
            this.destinationRotation = destinationRotation;
            this.destination = navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, destination);
            setDestination = true;
            landingPending = false;
            landAtDestination = false;
            forceLandAtDestination = false;

            return true;
        }

        return false;
    }

    public void WarpPosition(Vector3 destination, Quaternion destinationRotation) {

        // Moves the agent only horizontally, keeping its own height. Grounded and Print keep their
        // position and only take the new rotation.
        if (internalState == InternalState.Flying) {
            var agentDestination = navAgent.transform.position;
            transform.position = destination;
            agentDestination.x = destination.x;
            agentDestination.z = destination.z;
            navAgent.Warp(agentDestination);
        }
        else if (internalState != InternalState.Grounded && internalState != InternalState.Print) {
            transform.position = destination;
        }

        // Clears the destination before the new rotation is applied. While Flying, this re-targets
        // the warped position itself.
        UnsetDestination();

        this.destinationRotation = null;
        transform.rotation = destinationRotation;
    }

    public void UnsetDestination() {
        if (internalState == InternalState.Flying) {
            //returning to current position basically means no destination
            SetDestination(transform.position, null, true);
        }
        else {
            destinationRotation = null;
            destination = null;
            setDestination = false;
            landingPending = false;
            landAtDestination = false;
            forceLandAtDestination = false;
        }
    }

    public void LandAtDestination(bool land, bool forceLand = false) {
        landAtDestination = land;
        // forceLand is ignored when land is false, so forced landing never stays set without a
        // landing request.
        forceLandAtDestination = land ? forceLand : false;
    }

    public bool CanRotate() {
        // Landing allows manual rotation only when no destinationRotation is steering the yaw.
        return internalState == InternalState.Flying || internalState == InternalState.Lifting || (internalState == InternalState.Landing && destinationRotation == null);
    }

    public bool RotateClockwise() {
        if (CanRotate()) {
            // At most one rotation per frame. Example: 90°/s at 60 fps turns 1.5° per call.
            if (rotatedThisUpdate == false) {
                rotatedThisUpdate = true;

                structure.transform.Rotate(Vector3.up, Time.deltaTime * rotationAngularSpeed);

                return true;
            }
        }

        return false;
    }

    public bool RotateCounterClockwise() {
        if (CanRotate()) {
            if (rotatedThisUpdate == false) {
                rotatedThisUpdate = true;

                structure.transform.Rotate(Vector3.up, -(Time.deltaTime * rotationAngularSpeed));

                return true;
            }
        }

        return false;
    }

    public Vector3 GetDestination(Vector3 position) {
        return navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, position);
    }

    public float GetPlacementRadius() {
        // With no air obstacle, the placement radius is 0.
        if (navObstacle != null)
            return navObstacle.radius;
        else
            return 0f;
    }

    public void SetFlyingSpeed(float speed, float rotationAngularSpeed) {
        if (navAgent != null) {
            navAgent.speed = speed;
        }

        this.rotationAngularSpeed = rotationAngularSpeed;
    }

    public void PauseMoving() {
        // Stops Update in any state. ResumeMoving re-enables it only outside Print and Grounded,
        // matching SetState's rule.
        enabled = false;
        DisableFlyEffects();
    }

    public void ResumeMoving() {
        if (internalState != InternalState.Print && internalState != InternalState.Grounded) {
            enabled = true;
        }
        EnableFlyEffects();
    }

    private void EnableFlyEffects()
    {
        // The search includes inactive children, so effects that were hidden before can be found
        // and shown again.
        MoverFlyFX effects = GetComponentInChildren<MoverFlyFX>(true);
        if (effects != null)
        {
            effects.gameObject.SetActive(true);
        }
    }

    private void DisableFlyEffects()
    {
        MoverFlyFX effects = GetComponentInChildren<MoverFlyFX>(true);
        if (effects != null)
        {
            effects.gameObject.SetActive(false);
        }
    }

    AudioSource _HoverAudioSource = null;
    /// <summary>
    /// Holds at most one hover source: a start while one is playing does nothing, and a stop
    /// releases the reference.
    /// </summary>
    private void StartHoverSound() {
        if (_HoverAudioSource == null && SoundManager.instanceExists) {
            _HoverAudioSource = SoundManager.instance.PlaySoundEffectReference(structure.structureSettings.commonStructureSettings.hoverSound, transform, true);
        }
    }

    private void StopHoverSound() {
        if (_HoverAudioSource != null && SoundManager.instanceExists) {
            SoundManager.instance.StopSoundEffect(_HoverAudioSource);
            _HoverAudioSource = null;
        }
    }

    #region ITerrainNavigator methods

    protected NavigationManager.SamplingType terrainSamplingType;
    TerrainNavigatorType ITerrainNavigator.terrainNavigatorType => TerrainNavigatorType.Both;
    /// <summary>
    /// Counts overlapping terrain-raycast areas. Example: entering A sets the count to 1 and
    /// switches to TerrainRaycast; entering B gives 2; leaving A gives 1 and keeps raycasting;
    /// leaving B gives 0 and switches back to TerrainData.
    /// </summary>
    int _terrainRaycastAreasCounter;

    void ITerrainNavigator.EnteredTerrainRaycastArea() {
        if (_terrainRaycastAreasCounter < int.MaxValue) {
            _terrainRaycastAreasCounter++;
            if (_terrainRaycastAreasCounter == 1)
                terrainSamplingType = NavigationManager.SamplingType.TerrainRaycast;
        }
    }

    void ITerrainNavigator.ExitedTerrainRaycastArea() {
        if (0 < _terrainRaycastAreasCounter) {
            _terrainRaycastAreasCounter--;
            if (_terrainRaycastAreasCounter == 0)
                terrainSamplingType = NavigationManager.SamplingType.TerrainData;
        }
    }
    #endregion

    public event Action<IColliderTriggerComponent, int> OnCollidersDisabled;

    /// <summary>
    /// Forwards the layer to subscribers, with this component as the sender.
    /// </summary>
    public void CollidersDisabled(int layer) {
        OnCollidersDisabled?.Invoke(this, layer);
    }

    public void StructureDied() {
        // A grounded death moves the structure from the live sector list to the dead-mover list of
        // the same sector. A death in the air only leaves the flying list. Print was never added
        // to that list.
        StopHoverSound();

        if (IsOnGround()) {
            deadOnSector = sector;

            DeregisterOnSector();
            DeregisterLanded();

            if (deadOnSector != null) {
                deadOnSector.RegisterDeadMover(structure);
            }
        }
        else {
            if (internalState != InternalState.Print) {
                DeregisterFlying();
            }
        }

        SetNavAgentEnabled(false);
        SetNavObstacleEnabled(false);
        DisableFlyEffects();

        enabled = false;
    }

    public void StructureDestroyed() {
        // Releases the dead-mover registration made at death or restored by LoadGame.
        if (deadOnSector != null) {
            deadOnSector.DeregisterDeadMover(structure);
            deadOnSector = null;
        }
    }

    private void OnDestroy()
    {
        StopHoverSound();
    }

    private void OnAnimatorStateEnterFly() {
        // Animator callback. It is ignored unless the structure is alive and waiting in Lift.
        if (internalState == InternalState.Lift && structure.IsAlive()) {
            SetLifting();
        }
    }

    private void OnAnimatorStateExitFly() {
    }

    private void OnAnimatorStateEnterIdle() {
        // Animator callback. It is ignored unless the structure is alive and waiting in Land.
        if (internalState == InternalState.Land && structure.IsAlive()) {
            SetGrounded();
        }
    }

    protected virtual void OnRendererBecameVisible() {
        // Restarts the Fly clip at a random point when an airborne structure comes back into view.
        // Grounded and Print are left alone.
        if (!IsOnGround() && internalState != InternalState.Print) {
            if (animator.enabled == false) {
                animator.enabled = true;
                animator.Play(animStateFlyID, 0, UnityEngine.Random.Range(0f, 1f));
                animator.Update(0f);
            }
        }
    }

    protected virtual void OnRendererBecameInvisible() {
        if (!IsOnGround() && internalState != InternalState.Print) {
            // stop animator while flying to save performance
            // allow animation to continue while it's taking off/landing, because OnStateEnter/OnStateExit might not be called
            // , due to the animator's speed being 0 instead of backwards

            // also stop animator while it's dead allowing it to be fully deactivated
            if (internalState == InternalState.Flying || internalState == InternalState.Lifting || internalState == InternalState.Landing || structure.IsAlive() == false ) {
              animator.Stop();
                animator.enabled = false;
            }
        }
    }

    #region Save/Load

    public void SaveGame(ISaveLoadContext ctx) {
        // The keys written depend on the alive flag, and LoadGame must read the same keys under
        // the same conditions. Agent data is written only while Flying.
        var structureIsAlive = structure.IsAlive();

        ctx.Custom("structure.IsAlive", structureIsAlive);
        ctx.Custom("internalState", internalState);

        if (structureIsAlive) {
            ctx.Custom("enabled", enabled);

            SaveLoadUtils.SaveMaybeCustom(sector != null, ctx, "sector", sector);

            // The value is written only when SaveMaybe reports it is present. LoadMaybe gates the
            // matching read.
            if (SaveLoadUtils.SaveMaybe(_destination != null, ctx, "_destination")) {
                ctx.Custom("_destination", (Vector3)_destination);
            }
            if (SaveLoadUtils.SaveMaybe(destinationRotation != null, ctx, "destinationRotation")) {
                ctx.Custom("destinationRotation", (Quaternion)destinationRotation);
            }

            ctx.Custom("_landAtDestination", _landAtDestination);
            ctx.Custom("forceLandAtDestination", forceLandAtDestination);

            ctx.Custom("currentVerticalSpeed", currentVerticalSpeed);

            ctx.Custom("setDestination", setDestination);
            ctx.Custom("landingPending", landingPending);

            if (internalState == InternalState.Flying) {
                ctx.Custom("navAgent.destination", navAgent.destination);
                ctx.Custom("navAgent.velocity", navAgent.velocity);
            }
        }
        else // dead
        {
            ctx.Custom("deadOnSector", deadOnSector);
        }
    }

    public void LoadGame(ISaveLoadContext ctx) {
        // Backing fields and internalState are written directly, so no change events or
        // transitions run during load.
        var structureIsAlive = (bool)ctx.Custom("structure.IsAlive");
        internalState = (InternalState)ctx.Custom("internalState");

        if (structureIsAlive)
        {
            enabled = (bool)ctx.Custom("enabled");

            sector = SaveLoadUtils.LoadMaybeCustom(ctx, "sector", sector);

            if (SaveLoadUtils.LoadMaybe(ctx, "_destination")) {
                _destination = (Vector3)ctx.Custom("_destination");
            }
            if (SaveLoadUtils.LoadMaybe(ctx, "destinationRotation")) {
                destinationRotation = (Quaternion)ctx.Custom("destinationRotation");
            }

            _landAtDestination = (bool)ctx.Custom("_landAtDestination");
            forceLandAtDestination = (bool)ctx.Custom("forceLandAtDestination");

            currentVerticalSpeed = (float)ctx.Custom("currentVerticalSpeed");

            setDestination = (bool)ctx.Custom("setDestination");
            landingPending = (bool)ctx.Custom("landingPending");

            // Rebuilds the component setup that the transitions would have left in each state:
            // which obstacles are active, whether the agent is on, and the reparent target.
            switch (internalState) {
                case InternalState.Print:
                    enabled = false;

                    MoveGroundNavObstaclesToGroundPlane();
                    SetGroundNavObstaclesEnabled(true);

                    SetNavObstacleEnabled(false);
                    UnstretchNavObstacle();

                    SetNavAgentEnabled(false);

                    ReparentingReparent(ReparentData.EReparentingTarget.Air);
                    break;

                case InternalState.Grounded:
                    enabled = false;

                    MoveGroundNavObstaclesToGroundPlane();
                    SetGroundNavObstaclesEnabled(true);

                    SetNavObstacleEnabled(false);
                    UnstretchNavObstacle();

                    SetNavAgentEnabled(false);

                    ReparentingReparent(ReparentData.EReparentingTarget.Ground);
                    break;

                case InternalState.Flying:
                    enabled = true;

                    SetGroundNavObstaclesEnabled(false);
                    MoveGroundNavObstaclesToDefaultPosition();

                    SetNavObstacleEnabled(false);
                    UnstretchNavObstacle();

                    MoveNavAgentToFlyPlane();
                    SetNavAgentEnabled(true);

                    ReparentingReparent(ReparentData.EReparentingTarget.Air);

                    StartHoverSound();
                    break;

                case InternalState.Lifting:
                case InternalState.Landing:
                    enabled = true;

                    SetGroundNavObstaclesEnabled(false);
                    MoveGroundNavObstaclesToDefaultPosition();

                    StretchNavObstacle();
                    SetNavObstacleEnabled(true);

                    SetNavAgentEnabled(false);

                    ReparentingReparent(ReparentData.EReparentingTarget.Air);

                    StartHoverSound();
                    break;

                case InternalState.Lift:
                // Lift and Land are still on the ground, so the ground obstacles stay active, but
                // the structure is parented for the air.
                case InternalState.Land:
                    enabled = true;

                    MoveGroundNavObstaclesToGroundPlane();
                    SetGroundNavObstaclesEnabled(true);

                    SetNavObstacleEnabled(false);
                    UnstretchNavObstacle();

                    SetNavAgentEnabled(false);

                    ReparentingReparent(ReparentData.EReparentingTarget.Air);
                    break;
            }
            // set animator after internal state, so that animator callbacks controlling state work
            switch (internalState) {
                case InternalState.Lifting:
                case InternalState.Flying:
                case InternalState.Landing: {
                    animator.enabled = true;
                    animator.Play(animStateFlyID, 0, UnityEngine.Random.Range(0f, 1f));
                    animator.Update(0f);
                    animator.enabled = structure.rendererEvents.isVisible;
                    break;
                }
                case InternalState.Land: {
                    // Land and Lift restart their clips from the start and keep the animator
                    // enabled, so the Idle and Fly callbacks still fire to finish the transition.
                    animator.enabled = true;
                    animator.Play(animStateLandID, 0, 0f);
                    animator.Update(0f);
                    break;
                }
                case InternalState.Lift: {
                    animator.enabled = true;
                    animator.Play(animStateLiftID, 0, 0f);
                    animator.Update(0f);
                    break;
                }
            }
            if (internalState == InternalState.Flying) {
                // Restored after the agent was enabled in the Flying setup above.
                navAgent.destination = (Vector3)ctx.Custom("navAgent.destination");
                navAgent.velocity = (Vector3)ctx.Custom("navAgent.velocity");
            }
        }
        else // dead
        {
            deadOnSector = (Sector)ctx.Custom("deadOnSector");

            // A structure that died grounded gets its ground setup back and re-registers as a dead
            // mover. A structure that died anywhere else is simply left inactive.
            if (internalState == InternalState.Grounded) {
                enabled = false;

                MoveGroundNavObstaclesToGroundPlane();
                SetGroundNavObstaclesEnabled(true);

                SetNavObstacleEnabled(false);
                UnstretchNavObstacle();

                SetNavAgentEnabled(false);

                ReparentingReparent(ReparentData.EReparentingTarget.Ground);

                if (deadOnSector != null) {
                    deadOnSector.RegisterDeadMover(structure);
                }
            }
            else {
                SetNavAgentEnabled(false);
                SetNavObstacleEnabled(false);

                enabled = false;
            }

            DisableFlyEffects();
        }
    }

    #endregion
}
