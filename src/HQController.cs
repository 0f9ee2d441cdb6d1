/*
 * Drives the headquarters building through deployment and combat. While deploying, Update keeps
 * the fog's single void on the HQ and tracks which terrain area it stands in, raising
 * OnAreaChanged. LateUpdate then ends deployment once the structure is operational, creates
 * highlighters and raises OnDeployed. A child trigger reports targets entering or leaving the
 * attack range; these are handed to the attack drone manager, and the HQ subscribes to each
 * target's died event so it can drop that target. Health, print-collider and on-ground changes are
 * forwarded to the drones, and the deployment flags are saved, with targets and subscriptions
 * rebuilt in DoOnLoadFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Extensions.UnityEngine;

public class HQController : BuildingPrintControllerBase
{
    [Header("Attack drones")]
    [SerializeField]
    private DroneManager attackDroneManager;
    /// <summary>
    /// Radius of the attack trigger; its square is cached in Awake and used by
    /// HeuristicsIsValidTarget.
    /// </summary>
    [SerializeField]
    private float _attackRangeRadius;
    public float attackRangeRadius { get { return _attackRangeRadius; } }
    /// <summary>
    /// Squared radius, so distances can be compared without a square root; a radius of 20 gives
    /// 400.
    /// </summary>
    private float _sqrAttackRangeRadius;
    private const string STRUCTURE_ATTACK_RANGE_LAYER_NAME = "Structure_Attack_Range";
    private const string HQ_ATTACK_RANGE_NAME = "Attack_Range";
    /// <summary>
    /// Child object holding the attack trigger; created in CreateAttackRange and deactivated in
    /// OnDied.
    /// </summary>
    private GameObject attackRangeContainer;

    [Header("Energy relay")]
    [SerializeField]
    private Vector3 _energyRelayConnectionPoint = Vector3.zero;

    [SerializeField]
    LayerMask attackTargetLayer = 0;

    public bool isInHQLandingAnimation { get; private set; }
    public bool isDeploying { get; private set; }
    public bool deployed { get; private set; }
    public event Action<EIHeadType?> OnAreaChanged;
    public event Action<HQController> OnDeployed;

    /// <summary>
    /// Area the HQ is inside during deployment; null while it is in none of the tested areas.
    /// </summary>
    private EIHeadType? _CurrentArea;

    protected override void Awake()
    {
        // Returns early if already awaked, so a repeated call does not reset the deployment flags.
        if (awaked) return;
        base.Awake();

        isDeploying = false;
        deployed = false;

        // Cached once here, since this class never changes _attackRangeRadius afterwards.
        _sqrAttackRangeRadius = _attackRangeRadius * _attackRangeRadius;
    }

    public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, BuildingWithPrintingSettings settings, StructureManager structureManager, bool isBeingPrinted)
    {
        // Drones and the attack range are set up only for HQ settings with a drone manager
        // assigned; otherwise only the base initialisation runs.
        HQSettings hqSettings = settings as HQSettings;
        if (hqSettings != null && attackDroneManager != null)
        {
            attackDroneManager.Init(hqSettings.attackDrone, navigationManager);

            // On a fresh start the drones are created and docked; when loading, drones, targets
            // and the attack range are restored in DoOnLoadFinished instead.
            if (!gameLoading)
            {
                attackDroneManager.CreateDrones(this, false);
                attackDroneManager.DockDrones();
                // While the HQ is itself being printed, the drones are marked printed later in
                // OnPrintedInternal.
                if (!isBeingPrinted)
                {
                    attackDroneManager.DronesPrinted();
                }
            }

            if (!gameLoading)
            {
                CreateAttackRange();
            }
        }

        base.Init(gameLoading, player, navigationManager, sectorManager, settings, structureManager, isBeingPrinted);
    }

    protected override void Start()
    {
        base.Start();

        // If deploying was already set before Start, the component stays enabled so deployment
        // tracking keeps running.
        if (isDeploying)
        {
            this.enabled = true;
        }
    }
    
    /// <summary>
    /// Runs only while deploying and not yet operational; once deployment is no longer in progress
    /// it disables itself.
    /// </summary>
    void Update()
    {
        if (GameLogic.isLoadingSaving) return;
        if (isDeploying)
        {
            if (!isOperational)
            {
                // During the landing animation the void is hidden and movement is paused, so the
                // position and destination updates are skipped.
                if (!isInHQLandingAnimation)
                {
                    player.fog.SetVoidPosition(this.transform.position);

                    UpdateDestinationController();
                }

                if (GameLogic.instanceExists
                    && GameLogic.instance.IHeadManager != null
                    && GameLogic.instance.IHeadManager.IHeadTerrainAreaList != null)
                {
                    bool isInArea = false;
                    bool isCurrentArea = false;
                    // Only a placeholder: newArea is read only when some area matched, and every
                    // match that differs from the current area overwrites it.
                    var newArea = EIHeadType.Volcano;

                    foreach (var ihTerrainArea in GameLogic.instance.IHeadManager.IHeadTerrainAreaList)
                    {
                        // The four listed area types are skipped; all other types are tested for
                        // containment.
                        switch (ihTerrainArea.IHeadType)
                        {
                            case EIHeadType.Swamp:
                            case EIHeadType.Drylands:
                            case EIHeadType.Hills:
                            case EIHeadType.Gardens:
                                break;
                            default:
                                {

                                    // Area centres are 2D, with x and y mapping to world x and z,
                                    // and the height difference is dropped so only ground-plane
                                    // distance counts.
                                    Vector3 v = new Vector3(ihTerrainArea.Center.x, 0, ihTerrainArea.Center.y);

                                    Vector3 toArea = v - transform.position;
                                    toArea.y = 0;

                                    // Squared comparison: an area with SqrRadius 900 contains the
                                    // HQ when the HQ is under 30 units away horizontally.
                                    if (toArea.sqrMagnitude < ihTerrainArea.SqrRadius)
                                    {
                                        isInArea = true;

                                        if (_CurrentArea != null && _CurrentArea.Value == ihTerrainArea.IHeadType)
                                        {
                                            isCurrentArea = true;
                                        }

                                        // When several areas overlap, the last one that differs
                                        // from the current area wins. If the HQ is still inside
                                        // the current area, that area is kept and newArea is
                                        // ignored.
                                        if (_CurrentArea == null || _CurrentArea.Value != ihTerrainArea.IHeadType)
                                        {
                                            newArea = ihTerrainArea.IHeadType;
                                        }
                                    }
                                }
                                break;
                        }

                    }

                    // The area changes only when the HQ is inside some area but no longer inside
                    // the current one. Inside both A (current) and B, A is kept; after leaving A
                    // while still in B, B is set and the event fires.
                    if (isInArea && isCurrentArea == false)
                    {
                        _CurrentArea = newArea;

                        if (OnAreaChanged != null)
                            OnAreaChanged(_CurrentArea);
                    }

                    // Leaving every tested area clears the current area once and reports null.
                    if (isInArea == false)
                    {
                        if (_CurrentArea != null)
                        {
                            _CurrentArea = null;
                            if (OnAreaChanged != null)
                                OnAreaChanged(_CurrentArea);
                        }
                    }
                }

            }
        }
        else
        {
            this.enabled = false;
        }
    }

    void LateUpdate()
    {
        if (GameLogic.isLoadingSaving) return;
        if (isDeploying)
        {
            if (isOperational)
            {
                // deployed must be true before CreateHighlighter runs, because that method does
                // nothing otherwise.
                isDeploying = false;
                deployed = true;
                this.enabled = false;

                // highlighter
                CreateHighlighter();
                
                if (OnDeployed != null)
                    OnDeployed(this);
            }
        }
        else
        {
            this.enabled = false;
        }
    }

    /// <summary>
    /// Completes the drone print once the HQ finishes printing, matching Init, which skips
    /// DronesPrinted while isBeingPrinted.
    /// </summary>
    protected override void OnPrintedInternal()
    {
        base.OnPrintedInternal();

        if (attackDroneManager != null)
        {
            attackDroneManager.DronesPrinted();
        }
    }

    /// <summary>
    /// Switches the fog to a single void sized to the HQ's air influence radius and enables the
    /// component, so Update follows the HQ until it becomes operational.
    /// </summary>
    public void StartDeploying()
    {
        isDeploying = true;
        deployed = false;

        player.fog.operatingMode = FogManager.EOperatingMode.SingleVoid;
        player.fog.ShowVoid();
        player.fog.SetVoidPosition(this.transform.position);
        player.fog.SetVoidRadius(GetInfluenceOut(StructureInfluenceType.Air).radius);

        this.enabled = true;
    }

    /// <summary>
    /// Enters the deployed state directly without the deploying phase; deployed is set first so the
    /// highlighter is created.
    /// </summary>
    public void StartDeployed()
    {
        isDeploying = false;
        deployed = true;
        this.enabled = false;

        CreateHighlighter();
    }

    /// <summary>
    /// Has an effect only while deploying, and a second call is ignored; it hides the void, pauses
    /// the mover and forces LOD 0 for the animation.
    /// </summary>
    public void StartHQLandingAnimation()
    {
        if (isDeploying && !isInHQLandingAnimation)
        {
            isInHQLandingAnimation = true;

            player.fog.HideVoid();
            this.structureMover.PauseMoving();
            this.ForceLOD(0);
        }
    }

    /// <summary>
    /// Reverses StartHQLandingAnimation: it restores the void at the current position, then resumes
    /// the mover with a move to the current position and rotation.
    /// </summary>
    public void EndHQLandingAnimation()
    {
        if (isInHQLandingAnimation)
        {
            isInHQLandingAnimation = false;

            player.fog.ShowVoid();
            player.fog.SetVoidPosition(this.transform.position);
            player.fog.SetVoidRadius(GetInfluenceOut(StructureInfluenceType.Air).radius);

            this.structureMover.ResumeMoving();
            MoveTo(transform.position, transform.rotation);
        }
    }

    public override ECanLiftReason CanLiftReason()
    {
        // The reasons are bit flags, so IsHQ is combined with the base result by bitwise or.
        return base.CanLiftReason() | ECanLiftReason.IsHQ;
    }

	public override bool CanLand()
    {
        if (structureMover.IsToCloseToResource()) return false;

        return base.CanLand();
    }

	public override bool CanLand(Vector3 position, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers = null, IList<MoveDestination> overlappingLandDestinations = null)
    {
        // The resource check runs only when the base allows landing, so when false comes from
        // resources the out parameters still hold the base results.
        bool canLand = base.CanLand(position,out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);

        if (canLand) if (structureMover.IsToCloseToResource(position)) return false;

        return canLand;
    }

    protected override bool Land(bool forceLand)
    {
        return base.Land(forceLand);
    }

    public override Vector3 energyRelayConnectionPoint
    {
        // The offset turns with the HQ: an offset of (0,0,2) on an HQ rotated 90 degrees about y
        // ends up 2 units along world x from its position.
        get { return this.transform.position + this.transform.rotation * _energyRelayConnectionPoint; }
    }

    protected override void CreateHighlighter()
    {
        // Before deployment finishes, this does nothing for either the HQ or its drones.
        if (deployed)
        {
            base.CreateHighlighter();

            if (attackDroneManager != null)
            {
                attackDroneManager.CreateDroneHighlighters();
            }
        }
    }

    protected override void OnIsOperationalChanged(bool isOperational)
    {
        // Becoming operational while deploying switches the fog from the single void to multiple
        // areas and passes -1 to ForceLOD, replacing the 0 set for the landing animation.
        if (isDeploying)
        {
            if (isOperational)
            {
                player.fog.operatingMode = FogManager.EOperatingMode.MultipleAreas;
                ForceLOD(-1);
            }
        }
        base.OnIsOperationalChanged(isOperational);
    }

    protected override void UpdateDestinationController()
    {
        // Destination updates are suppressed while the game is in the Intro state.
        if (GameLogic.instance.gameState != GameLogic.GameState.Intro)
        {
            base.UpdateDestinationController();
        }
        else
        {
            return;
        }
    }

    protected override StructureController Spawn(StructureSettings structureSettings, Vector3 position, Quaternion rotation)
    {
        // Printed structures are spawned as buildings; settings that are not BuildingSettings
        // reach SpawnBuilding as null.
        return structureManager.SpawnBuilding(player, structureSettings as BuildingSettings, position, rotation, true);
    }

    // attack drones
    private int hqAttackRangeLayer { get { return LayerMask.NameToLayer(STRUCTURE_ATTACK_RANGE_LAYER_NAME); } }

    /// <summary>
    /// Handlers, layer, parent and capsule range are all attached while the container is still
    /// inactive, and activation comes last.
    /// </summary>
    private void CreateAttackRange()
    {
        attackRangeContainer = new GameObject(HQ_ATTACK_RANGE_NAME);
        attackRangeContainer.SetActive(false);
        attackRangeContainer.layer = hqAttackRangeLayer;
        attackRangeContainer.transform.SetParent(this.transform, false);

        StructureAttackRangeEvents attackRangeEvents = attackRangeContainer.AddComponent<StructureAttackRangeEvents>();
        attackRangeEvents.layerMask = attackTargetLayer;
        attackRangeEvents.entered += OnAttackRangeEnter;
        attackRangeEvents.exited += OnAttackRangeExit;

        // The CapsuleRange is built against the container and not kept in a field.
        new CapsuleRange(attackRangeContainer, attackRangeRadius);

        // enable attack range to register overlapping objects
        attackRangeContainer.SetActive(true);
    }

    /// <summary>
    /// Subscribes to died only when AddTarget returns true, keeping subscriptions matched to the
    /// manager's target list.
    /// </summary>
    private void AddTargetToAttackRange(ITargetable target)
    {
        if (attackDroneManager.AddTarget(target))
        {
            target.died += OnTargetInsideAttackRangeDied;
        }
    }

    /// <summary>
    /// Unsubscribes only when RemoveTarget returns true, mirroring AddTargetToAttackRange.
    /// </summary>
    private void RemoveTargetFromAttackRange(ITargetable target)
    {
        if (attackDroneManager.RemoveTarget(target))
        {
            target.died -= OnTargetInsideAttackRangeDied;
        }
    }

    /// <summary>
    /// Each target is unhooked from died before the list is cleared, since afterwards the list no
    /// longer names them.
    /// </summary>
    private void RemoveAllTargetsFromAttackRange()
    {
        foreach (ITargetable target in attackDroneManager.targets)
        {
            target.died -= OnTargetInsideAttackRangeDied;
        }
        attackDroneManager.ClearTargets();
    }

    private void OnAttackRangeEnter(ITargetable target)
    {
        // Ignores entries once the HQ is dead, and skips targets that are already dead.
        if (IsAlive() == false || target.IsAlive() == false) return;

        AddTargetToAttackRange(target);
    }

    private void OnAttackRangeExit(ITargetable target)
    {
        // Exits are handled even for dead targets, so they still leave the manager's list.
        if (IsAlive() == false) return;

        RemoveTargetFromAttackRange(target);
    }

    /// <summary>
    /// Reached from a target's died event; removing the target also unsubscribes this handler.
    /// </summary>
    private void OnTargetInsideAttackRangeDied(IHealth targetHealth)
    {
        ITargetable target = targetHealth as ITargetable;
        if (target != null)
        {
            RemoveTargetFromAttackRange(target);
        }
    }

    /// <summary>
    /// After loading, the drone manager uses this check: a target is valid within the attack
    /// radius, compared squared, so a radius of 20 accepts a squared distance of 400 but not 401.
    /// </summary>
    private bool HeuristicsIsValidTarget(ITargetable target)
    {
        float sqrDistance = UnitLocator.SqrDistance(this.transform.position, target.gameObject.transform.position);
        return (sqrDistance <= _sqrAttackRangeRadius);
    }

    /// <summary>
    /// Only detaches the died handler; it does not call RemoveTarget.
    /// </summary>
    private void HeuristicsTargetRemoved(ITargetable target)
    {
        target.died -= OnTargetInsideAttackRangeDied;
    }

	/// <summary>
	/// Print-collider state is mirrored onto each non-null drone.
	/// </summary>
	public override void ActivatePrintColliders()
	{
		base.ActivatePrintColliders();
		
		foreach (Drone drone in attackDroneManager.drones)
		{
			if(drone != null)
			{
				drone.ActivatePrintColliders();
			}
		}
	}
	
	public override void DeactivatePrintColliders()
	{
		base.DeactivatePrintColliders();
		
		if(attackDroneManager != null && attackDroneManager.drones != null)
		{
			foreach (Drone drone in attackDroneManager.drones)
			{
				if(drone != null)
				{
					drone.DeactivatePrintColliders();
				}
			}
		}
	}

    /// <summary>
    /// For the drones this calls DeactivatePrintColliders.
    /// </summary>
    protected override void DestroyPrintColliders()
    {
        base.DestroyPrintColliders();

        if (attackDroneManager != null && attackDroneManager.drones != null)
        {
            foreach (Drone drone in attackDroneManager.drones)
            {
                if (drone != null)
                {
                    drone.DeactivatePrintColliders();
                }
            }
        }
    }

	/// <summary>
	/// Health effects are shown on the HQ by the base, then forwarded to each non-null drone; the
	/// next three methods follow the same pattern.
	/// </summary>
	protected override void ShowLowHealth()
    {
        base.ShowLowHealth();
		
		foreach (Drone drone in attackDroneManager.drones)
		{
			if(drone != null)
			{
				drone.ShowLowHealth();
			}
		}
    }

    protected override void HideLowHealth()
    {
        base.HideLowHealth();
		
		foreach (Drone drone in attackDroneManager.drones)
		{
			if(drone != null)
			{
				drone.HideLowHealth();
			}
		}
    }

	protected override void ShowMidHealth()
    {
        base.ShowMidHealth();
		
		foreach (Drone drone in attackDroneManager.drones)
		{
			if(drone != null)
			{
				drone.ShowMidHealth();
			}
		}
    }

    protected override void HideMidHealth()
    {
        base.HideMidHealth();

        foreach (Drone drone in attackDroneManager.drones)
		{
			if(drone != null)
			{
				drone.HideMidHealth();
			}
		}
    }

    /// <summary>
    /// Drones, targets and the range are torn down before the base death handling; targets are
    /// unsubscribed so their later deaths no longer call into this HQ.
    /// </summary>
    protected override void OnDied()
    {
        attackDroneManager.DestroyDrones();
        RemoveAllTargetsFromAttackRange();

        if (attackRangeContainer != null)
        {
            attackRangeContainer.SetActive(false);
        }

        base.OnDied();
    }

    /// <summary>
    /// The order depends on direction: on landing the base runs before the drones undock, and on
    /// lift-off the drones dock before the base runs.
    /// </summary>
    protected override void OnStructureMoverIsOnGroundChanged()
    {
        if (attackDroneManager != null)
        {
            if (IsOnGround())
            {
                base.OnStructureMoverIsOnGroundChanged();
                attackDroneManager.UndockDrones();
            }
            else
            {
                attackDroneManager.DockDrones();
                base.OnStructureMoverIsOnGroundChanged();
            }
        }
        else
        {
            base.OnStructureMoverIsOnGroundChanged();
        }
    }


    private void LandEnd()
    {
        // The cast to HQSettings throws if the structure settings are of another type.
        AL.SoundManager.SoundManager.instance.PlaySoundEffect(((HQSettings)this.structureSettings).powerUpSound, this.transform.position);
    }
    
    /// <summary>
    /// Only the two deployment flags are added to the base save data; the landing-animation flag
    /// and the current area are not saved.
    /// </summary>
    protected override void DoSaveGame(ISaveLoadContext ctx)
    {
        base.DoSaveGame(ctx);

        ctx.Custom("isDeploying", isDeploying);
        ctx.Custom("deployed", deployed);
    }

    protected override void DoLoadGame(ISaveLoadContext ctx)
    {
        base.DoLoadGame(ctx);

        // Keys must match those written in DoSaveGame; the stored values are cast back to bool.
        isDeploying = (bool)ctx.Custom("isDeploying");
        deployed = (bool)ctx.Custom("deployed");
    }

    /// <summary>
    /// Rebuilds runtime state after a load: highlighters, drone heuristics, died subscriptions for
    /// the restored targets, drone print and health effects, then the attack range.
    /// </summary>
    protected override void DoOnLoadFinished()
    {
        if (deployed)
        {
            CreateHighlighter();
        }

        if (attackDroneManager != null)
        {
            if (attackDroneManager.targets.Count > 0)
            {
                // The heuristic callbacks are installed only when restored targets exist.
                attackDroneManager.heuristicsIsValidTarget = HeuristicsIsValidTarget;
                attackDroneManager.heuristicsTargetRemoved = HeuristicsTargetRemoved;
            }
            attackDroneManager.OnLoadFinished(this, deployed);

            // attack targets
            foreach (ITargetable target in attackDroneManager.targets)
            {
                // Event subscriptions are not part of the saved data, so each restored target is
                // resubscribed here.
                target.died += OnTargetInsideAttackRangeDied;
            }
            foreach (Drone hqDrone in attackDroneManager.drones)
            {
                if (hqDrone != null)
                {
                    // print
                    if (isBeingPrinted == false)
                    {
                        hqDrone.DeactivatePrintColliders();
                    }

                    // health effects
                    if (midHealthEffectShown)
                    {
                        hqDrone.ShowMidHealth();
                    }

                    if (lowHealthEffectShown)
                    {
                        hqDrone.ShowLowHealth();
                    }
                }
            }
        }

        base.DoOnLoadFinished();

        // The attack range is built here because Init skipped it while gameLoading.
        CreateAttackRange();
        attackDroneManager.UpdateDroneTargets();
    }

}
