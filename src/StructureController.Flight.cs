using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Flight, landing, relocation and placement of a structure. The StructureMover does the moving;
/// this part adds the rules (lift cost, lift limits, recycling and printing locks), reacts to the
/// mover's state changes and shows the move destination marker and the footprint area.
/// </summary>
public abstract partial class StructureController
{
    #region Flight events

    /// <summary>
    /// Raised when the structure lands (IsOnGround becomes true) or leaves the ground.
    /// </summary>
    public event Action<StructureController> isOnGroundChanged;

    /// <summary>
    /// Raised when the structure is told to land at its destination, or not any more.
    /// </summary>
    public event Action<StructureController, bool> OnLandAtDestinationChanged;

    #endregion

    #region Flight state

    MoveDestination _destinationController;
    EffectController _areaEffectController = EffectController.dummy;
    EffectController _areaOverlapEffectController = EffectController.dummy;

    // Game colliders with their original sizes, so the grounded scale is applied to the originals
    // and never compounds.
    struct GameColliderData
    {
        public Collider collider;
        public float radius;
        public Vector3 size;
    }
    List<GameColliderData> _gameColliders;
    float _gameCollidersScale = 1f;

    /// <summary>
    /// Layer of the colliders enemies and shots hit (buildings and towers differ).
    /// </summary>
    protected virtual int gameColliderLayer { get { return WorldUtils.BuildingLayer; } }

    /// <summary>
    /// Footprint radius: the placement radius of the mover, which is also what settings read from
    /// the prefab before it is ever awake.
    /// </summary>
    public float radius
    {
        get
        {
            var mover = structureMover != null ? structureMover : GetComponent<StructureMover>();
            float moverRadius = mover != null ? mover.GetPlacementRadius() : 0f;
            return moverRadius > 0f ? moverRadius : _radius;
        }
    }

    /// <summary>
    /// World-space bounds of the model.
    /// </summary>
    public Bounds bounds
    {
        get
        {
            var b = _renderers.localBounds;
            b.center += transform.position;
            return b;
        }
    }

    /// <summary>
    /// Bounds of the model relative to the structure's position.
    /// </summary>
    public Bounds localBounds { get { return _renderers.localBounds; } }

    public State state
    {
        get
        {
            if (structureMover == null)
                return isBeingPrinted ? State.Print : State.Ground;
            switch (structureMover.GetState())
            {
                case StructureMover.State.Print: return State.Print;
                case StructureMover.State.Grounded: return State.Ground;
                case StructureMover.State.Lifting: return State.Lifting;
                case StructureMover.State.Flying: return State.Flying;
                default: return State.Landing;
            }
        }
    }

    public Vector3? destination { get { return structureMover != null ? structureMover.destination : null; } }

    public Quaternion? destinationRotation { get { return structureMover != null ? structureMover.destinationRotation : null; } }

    public bool landAtDestination { get { return structureMover != null && structureMover.landAtDestination; } }

    public Sector sector { get { return structureMover != null ? structureMover.sector : null; } }

    #endregion

    #region Setup

    void AwakeFlight()
    {
        if (structureMover != null)
        {
            structureMover.stateChanged += StructureMover_stateChanged;
            structureMover.destinationChanged += StructureMover_destinationChanged;
            structureMover.landAtDestinationChanged += StructureMover_landAtDestinationChanged;
        }
    }

    void InitFlight(bool gameLoading)
    {
        var common = commonStructureSettings;
        if (common != null)
        {
            _areaEffectController = new EffectController(gameObject, common.areaEffect);
            _areaOverlapEffectController = new EffectController(gameObject, common.areaOverlapEffect);
        }

        if (structureMover != null)
            structureMover.Init(gameLoading, navigationManager, sectorManager, animator, GetFlyingSpeed(), structureSettings != null ? structureSettings.rotationAngularSpeed : 90f);

        if (player != null && player.structures != null)
        {
            player.structures.OnFasterFlyingEnabled -= PlayerStructures_OnFasterFlyingEnabled;
            player.structures.OnFasterFlyingEnabled += PlayerStructures_OnFasterFlyingEnabled;
        }

        _healthBar.moving = !IsOnGround();
    }

    float GetFlyingSpeed()
    {
        if (structureSettings == null)
            return 10f;
        float speed = structureSettings.flyingSpeed;
        // Researched faster flying raises every structure's speed by the shared ratio.
        if (player != null && player.structures != null && player.structures.fasterFlyingEnabled && commonStructureSettings != null)
            speed *= commonStructureSettings.fasterFlyingSpeedIncreaseRatio;
        return speed;
    }

    void PlayerStructures_OnFasterFlyingEnabled(PlayerStructures playerStructures)
    {
        if (structureMover != null && structureSettings != null)
            structureMover.SetFlyingSpeed(GetFlyingSpeed(), structureSettings.rotationAngularSpeed);
    }

    #endregion

    #region Queries

    public bool IsOnGround()
    {
        return structureMover != null ? structureMover.IsOnGround() : !isBeingPrinted;
    }

    public bool IsLanding()
    {
        return structureMover != null && structureMover.IsLanding();
    }

    public bool IsLifting()
    {
        return structureMover != null && structureMover.IsLifting();
    }

    public bool IsFlying()
    {
        return structureMover != null && structureMover.IsFlying();
    }

    /// <summary>
    /// Why the structure can't lift now. Subclasses add their own reasons.
    /// </summary>
    public virtual ECanLiftReason CanLiftReason()
    {
        ECanLiftReason reason = ECanLiftReason.Yes;
        if (isBeingPrinted)
            reason |= ECanLiftReason.IsPrinting;
        if (isBeingRecycled)
            reason |= ECanLiftReason.IsRecycling;
        // A structure in its low health band is too damaged to take off.
        if (IsAlive() && HealthRatio() <= LOW_HEALTH_RATIO)
            reason |= ECanLiftReason.StructureDamaged;
        if (IsOnGround() && player != null)
        {
            if (player.structures != null && player.structures.MaxFlyingStructuresLimitReached)
                reason |= ECanLiftReason.MaxFlyingStructuresLimitReached;
            if (commonStructureSettings != null && player.resources != null && !player.resources.AreUsableResourcesAvailable(commonStructureSettings.liftCost))
                reason |= ECanLiftReason.MissingResources;
        }
        return reason;
    }

    public bool CanLift()
    {
        return IsAlive() && CanLiftReason() == ECanLiftReason.Yes && structureMover != null && structureMover.CanLift();
    }

    /// <summary>
    /// Whether the structure can land where it is.
    /// </summary>
    public virtual bool CanLand()
    {
        return IsAlive() && !isBeingPrinted && structureMover != null && structureMover.CanLand();
    }

    /// <summary>
    /// Whether the structure can land at position; fills where it would land and what overlaps
    /// the spot.
    /// </summary>
    public virtual bool CanLand(Vector3 position, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers = null, IList<MoveDestination> overlappingLandDestinations = null)
    {
        if (structureMover == null)
        {
            landPosition = position;
            overlappingMover = false;
            overlappingLandDestination = false;
            return false;
        }
        bool canLand = structureMover.CanLand(position, out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
        return canLand && IsAlive() && !isBeingPrinted;
    }

    /// <summary>
    /// Whether the structure can fly to position (inside the moving boundary).
    /// </summary>
    public bool CanMoveTo(Vector3 position, out Vector3 movePosition)
    {
        if (structureMover == null)
        {
            movePosition = position;
            return false;
        }
        return structureMover.CanSetDestination(position, out movePosition) && IsAlive() && !isBeingPrinted && !isBeingRecycled;
    }

    public bool CanRelocate(Vector3 destination)
    {
        Vector3 landPosition;
        bool overlappingMover;
        bool overlappingLandDestination;
        return CanRelocate(destination, out landPosition, out overlappingMover, out overlappingLandDestination);
    }

    /// <summary>
    /// Whether the structure can be moved to destination and land there: the spot must take it and
    /// a grounded structure must be able to lift.
    /// </summary>
    public bool CanRelocate(Vector3 destination, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers = null, IList<MoveDestination> overlappingLandDestinations = null)
    {
        bool canLand = CanLand(destination, out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
        return canLand && (!IsOnGround() || CanLift());
    }

    public bool CanRotate()
    {
        return structureMover != null && structureMover.CanRotate();
    }

    #endregion

    #region Orders

    /// <summary>
    /// Lifts the structure and drops any destination it had (Relocate and MoveTo set theirs after
    /// it). Subclasses may hold the lift back until their parts are home.
    /// </summary>
    public virtual bool Lift()
    {
        UnsetDestination();
        return LiftAndKeepDestination();
    }

    /// <summary>
    /// Lifts the structure, keeping the destination set on the mover (relocation). Taking off from
    /// the ground costs the lift cost. Returns true when the structure is, or starts, going up.
    /// </summary>
    protected bool LiftAndKeepDestination()
    {
        if (structureMover == null || !IsAlive())
            return false;

        if (!IsOnGround())
            return structureMover.Lift();

        if (!CanLift())
            return false;

        if (commonStructureSettings != null && player != null && player.resources != null)
        {
            if (!player.resources.RequestUsableResources(commonStructureSettings.liftCost))
                return false;
        }

        if (structureMover.Lift())
            return true;

        // The mover refused: the cost goes back.
        if (commonStructureSettings != null && player != null && player.resources != null)
            player.resources.ReturnUsableResources(commonStructureSettings.liftCost);
        return false;
    }

    /// <summary>
    /// Lands where the structure is, if it can land there.
    /// </summary>
    public bool Land()
    {
        return Land(false);
    }

    /// <summary>
    /// Lands where the structure is, even where landing is not allowed.
    /// </summary>
    public void ForceLand()
    {
        Land(true);
    }

    protected virtual bool Land(bool forceLand)
    {
        if (structureMover == null || !IsAlive() || isBeingPrinted)
            return false;
        if (!forceLand && !CanLand())
            return false;
        return structureMover.Land(forceLand);
    }

    /// <summary>
    /// Flies to destination without landing there. A grounded structure takes off first through
    /// Lift, which subclasses may hold back (drones out, a trap overhead); the destination is set
    /// after it, so a held-back lift still goes there once it happens.
    /// </summary>
    public virtual bool MoveTo(Vector3 destination, Quaternion? desiredRotation = null)
    {
        if (structureMover == null || !IsAlive() || isBeingPrinted)
            return false;

        if (IsOnGround() && !Lift())
            return false;

        return structureMover.SetDestination(destination, desiredRotation, false);
    }

    /// <summary>
    /// Flies to destination and lands there.
    /// </summary>
    public bool Relocate(Vector3 destination, Quaternion? destinationRotation = null)
    {
        return Relocate(destination, false, destinationRotation);
    }

    /// <summary>
    /// Flies to destination and lands there; forceLand lands even where landing is not allowed.
    /// </summary>
    protected virtual bool Relocate(Vector3 destination, bool forceLand, Quaternion? destinationRotation = null)
    {
        if (structureMover == null || !IsAlive() || isBeingPrinted)
            return false;
        if (!forceLand && !CanRelocate(destination))
            return false;

        // Lift first (it drops any old destination), then give the mover the new one.
        if (IsOnGround() && !Lift())
            return false;

        if (!structureMover.SetDestination(destination, destinationRotation, forceLand))
            return false;
        structureMover.LandAtDestination(true, forceLand);
        return true;
    }

    public void UnsetDestination()
    {
        if (structureMover != null)
            structureMover.UnsetDestination();
    }

    /// <summary>
    /// Puts the structure at position and rotation at once (replays, debugging).
    /// </summary>
    public void WarpPosition(Vector3 position, Quaternion rotation)
    {
        if (structureMover != null)
            structureMover.WarpPosition(position, rotation);
        else
        {
            transform.position = position;
            transform.rotation = rotation;
        }
        FixActionsPosition();
    }

    public void RotateClockwise()
    {
        if (structureMover != null)
            structureMover.RotateClockwise();
    }

    public void RotateCounterclockwise()
    {
        if (structureMover != null)
            structureMover.RotateCounterClockwise();
    }

    #endregion

    #region Mover events

    void StructureMover_stateChanged(StructureMover.State oldState, StructureMover.State newState)
    {
        bool wasOnGround = oldState == StructureMover.State.Grounded;
        bool isNowOnGround = newState == StructureMover.State.Grounded;
        bool wasFlying = oldState == StructureMover.State.Flying;
        bool isNowFlying = newState == StructureMover.State.Flying;

        if (wasOnGround != isNowOnGround)
            OnStructureMoverIsOnGroundChanged();
        if (wasFlying != isNowFlying)
            OnStructureMoverIsFlyingChanged();
    }

    void StructureMover_destinationChanged(Vector3? newDestination)
    {
        OnStructureMoverDestinationChanged(newDestination);
    }

    void StructureMover_landAtDestinationChanged(bool land)
    {
        OnStructureMoverLandAtDestinationChanged(land);
    }

    /// <summary>
    /// The structure landed or took off: influences, operational state, energy, registration
    /// effects and the UI follow.
    /// </summary>
    protected virtual void OnStructureMoverIsOnGroundChanged()
    {
        bool onGround = IsOnGround();

        // A structure leaving the ground drops a forced stop of its influences; on its next
        // landing the energy network decides again.
        _forcedNotSendingInfluences = false;
        UpdateReceivingInfluences();
        UpdateOperational();

        UpdateMiniMapIcon();
        _healthBar.moving = !onGround;
        _healthBar.RefreshDisplay();
        FixActionsPosition();
        UpdateShowingIsOperational();
        UpdateDestinationController();
        RefreshActionStates();

        if (isOnGroundChanged != null)
            isOnGroundChanged(this);
    }

    /// <summary>
    /// The structure entered or left the Flying state (taking off ends in Flying, landing leaves
    /// it).
    /// </summary>
    protected virtual void OnStructureMoverIsFlyingChanged()
    {
        UpdateMiniMapIcon();
        RefreshActionStates();
    }

    protected virtual void OnStructureMoverDestinationChanged(Vector3? destination)
    {
        UpdateDestinationController();
    }

    protected virtual void OnStructureMoverLandAtDestinationChanged(bool land)
    {
        UpdateDestinationController();
        if (OnLandAtDestinationChanged != null)
            OnLandAtDestinationChanged(this, land);
    }

    #endregion

    #region Destination marker

    /// <summary>
    /// Shows the destination marker while the structure has somewhere to go and hides it
    /// otherwise.
    /// </summary>
    protected virtual void UpdateDestinationController()
    {
        Vector3? currentDestination = destination;
        if (IsAlive() && !isBeingPrinted && currentDestination != null)
        {
            if (_destinationController == null)
            {
                var pool = commonStructureSettings != null ? commonStructureSettings.destinationPool : null;
                if (pool != null)
                {
                    GameObject destinationObject = pool.TakeInstance();
                    _destinationController = destinationObject.GetComponent<MoveDestination>();
                    if (_destinationController != null)
                        _destinationController.Init(navigationManager, this);
                    else
                        pool.ReturnInstance(destinationObject);
                }
            }

            if (_destinationController != null)
            {
                _destinationController.SetDestination(currentDestination.Value, destinationRotation);
                _destinationController.SetSelected(isSelected);
                _destinationController.SetLandAtDestination(landAtDestination);
            }
        }
        else
        {
            ClearDestinationController();
        }
    }

    void ClearDestinationController()
    {
        if (_destinationController != null)
        {
            _destinationController.Clear();
            var pool = commonStructureSettings != null ? commonStructureSettings.destinationPool : null;
            if (pool != null)
                pool.ReturnInstance(_destinationController.gameObject);
            else
                UnityEngine.Object.Destroy(_destinationController.gameObject);
            _destinationController = null;
        }
    }

    #endregion

    #region Relocate action

    /// <summary>
    /// Sets the relocate action: active while the player is placing this structure, enabled when
    /// it can take off (or is already in the air), disabled otherwise.
    /// </summary>
    protected virtual void RefreshRelocateState()
    {
        ActState relocateState;
        if (!IsAlive() || isBeingPrinted)
            relocateState = ActState.Hidden;
        else if (isSelected && UIManager.instanceExists && UIManager.instance.UISceneInput != null && UIManager.instance.mode == UISceneInput.Mode.Relocating)
            relocateState = ActState.Active;
        else if (!IsOnGround() || CanLift())
            relocateState = ActState.Enabled;
        else
            relocateState = ActState.Disabled;
        actionStates[(int)EAction.Relocate] = relocateState;
    }

    #endregion

    #region IMover

    public void ShowArea()
    {
        _areaEffectController.Show();
    }

    public void HideArea()
    {
        _areaEffectController.Hide();
    }

    public void ShowAreaOverlap()
    {
        // While the overlap area shows, the normal area is switched off, and back on when it hides.
        if (_areaOverlapEffectController.Show())
            _areaEffectController.Deactivate();
    }

    public void HideAreaOverlap()
    {
        if (_areaOverlapEffectController.Hide())
            _areaEffectController.Activate();
    }

    #endregion

    #region Game colliders

    void CollectGameColliders()
    {
        if (_gameColliders != null)
            return;
        _gameColliders = new List<GameColliderData>();
        int layer = gameColliderLayer;
        foreach (var c in GetComponentsInChildren<Collider>(true))
        {
            if (c.gameObject.layer != layer)
                continue;
            var data = new GameColliderData { collider = c };
            var sphere = c as SphereCollider;
            var capsule = c as CapsuleCollider;
            var box = c as BoxCollider;
            if (sphere != null)
                data.radius = sphere.radius;
            else if (capsule != null)
                data.radius = capsule.radius;
            else if (box != null)
                data.size = box.size;
            _gameColliders.Add(data);
        }
    }

    /// <summary>
    /// Scales the footprint of the game colliders (a landed structure is shrunk to match its
    /// grounded navigation obstacles; 1 puts the original sizes back).
    /// </summary>
    public void ScaleGameColliders(float scale)
    {
        CollectGameColliders();
        if (Mathf.Approximately(scale, _gameCollidersScale))
            return;
        _gameCollidersScale = scale;
        foreach (var data in _gameColliders)
        {
            if (data.collider == null)
                continue;
            var sphere = data.collider as SphereCollider;
            var capsule = data.collider as CapsuleCollider;
            var box = data.collider as BoxCollider;
            if (sphere != null)
                sphere.radius = data.radius * scale;
            else if (capsule != null)
                capsule.radius = data.radius * scale;
            else if (box != null)
                box.size = new Vector3(data.size.x * scale, data.size.y, data.size.z * scale);
        }
    }

    /// <summary>
    /// Switches the game colliders off (death) and tells the triggers they were inside of.
    /// </summary>
    void DisableGameColliders()
    {
        CollectGameColliders();
        foreach (var data in _gameColliders)
        {
            if (data.collider != null)
                data.collider.enabled = false;
        }
        if (OnCollidersDisabled != null)
            OnCollidersDisabled(this, gameColliderLayer);
    }

    public event Action<IColliderTriggerComponent, int> OnCollidersDisabled;

    #endregion
}
