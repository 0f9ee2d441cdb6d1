/*
 * Runs a prison building that owns a PrisonTrap. It spawns the trap, re-raises the trap's state,
 * dock, ground, destination and captured-enemy changes as its own events, and allows deploy, dock
 * and enemy-targeting actions only when it is operational, upgraded or able to pay the lift cost.
 * A lift is deferred while the trap hovers over the prison, and Update stays enabled only for that
 * pending lift. New buildings create the trap in Init. On a game load the trap comes from
 * GetLoadingInstance, is restored in DoLoadGame and is only rewired in DoOnLoadFinished, all
 * between StaticOnLoadStarted and StaticOnLoadFinished.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Extensions.UnityEngine;

public class PrisonController : BuildingController {
	[HeaderAttribute("Trap")]
	[SerializeField] Transform trapDock;

	/// <summary>
	/// True while a requested lift waits for the trap to move off the prison's footprint; Update
	/// polls it.
	/// </summary>
	bool liftPending;
	/// <summary>
	/// Gap between the action icons and the prison's top, captured in Init so the icons can sit the
	/// same distance above the docked trap.
	/// </summary>
	float _actionsPositionToBoundsVerticalOffset;

	public PrisonSubsettings prisonSubsettings { get; private set; }

	public bool IsUpgraded { get; private set; }
	public event Action<PrisonController, bool> OnIsUpgradedChanged;

	public bool isTrapDocked {
		get { return this.trap.isDocked; }
	}
	public bool isTrapOnGround {
		get { return this.trap.isOnGround; }
	}
	public Vector3? trapDestination {
		get { return this.trap.destination; }
	}
	public EnemySettings trapTrappedEnemy {
		get { return this.trap.trappedEnemy; }
	}
	public bool trapContainsTrappedEnemy {
		get { return this.trap.containsTrappedEnemy; }
	}

	public PrisonTrap trap { get; private set; }
	public PrisonTrap.EState trapState {
		// Reports Destroyed when no trap exists, so listeners see a state even before creation or
		// after death.
		get { return this.trap != null ? this.trap.state : PrisonTrap.EState.Destroyed; }
	}

	public EnemySettings targetedEnemyType { get; private set; }

	public event Action<PrisonController, PrisonTrap.EState> OnTrapStateChanged;
	public event Action<PrisonController, EnemySettings> OnTargetedEnemyTypeChanged;
	public event Action<PrisonController, bool> OnTrapIsDockedChanged;
	public event Action<PrisonController, bool> OnTrapIsOnGroundChanged;
	public event Action<PrisonController, Vector3?> OnTrapDestinationChanged;
	public event Action<PrisonController, EnemySettings> OnTrapTrappedEnemyChanged;
	
	bool _IsTrapSelected = false;
	public bool IsTrapSelected {
		get { return this._IsTrapSelected; }
		set {
			if (this._IsTrapSelected != value) {
				this._IsTrapSelected = value;
				// Action states depend on selection, so they are refreshed before listeners are
				// told.
				this.RefreshActionStates();
				if (this.OnIsTrapSelectedChanged != null) this.OnIsTrapSelectedChanged(this, this._IsTrapSelected);
			}
		}
	}
	public event Action<PrisonController, bool> OnIsTrapSelectedChanged;

	protected override void RefreshRelocateState() {
		base.RefreshRelocateState();

		// Without a scene input UI there is no relocate mode to read, so only the base state is
		// kept.
		if (UIManager.instance.UISceneInput == null) return;
		
		if (this.IsTrapSelected) {
			// The Relocate action slot is the deploy-trap action while the trap is selected.
			if (UIManager.instance.mode == UISceneInput.Mode.Relocating) this.actionStates[(int)EAction.Relocate] = ActState.Active;
			else if (this.CanDeployTrap()) this.actionStates[(int)EAction.Relocate] = ActState.Enabled;
			else this.actionStates[(int)EAction.Relocate] = ActState.Disabled;
		}
	}

	public override void RefreshActionStates() {
		// Focus-on-trap is always offered, and docking only when CanDockTrap allows it, before the
		// base refresh runs.
		this.actionStates[(int)EAction.FocusOnTrap] = ActState.Enabled;
		if (this.CanDockTrap()) this.actionStates[(int)EAction.DockPrisonTrap] = ActState.Enabled;
		else this.actionStates[(int)EAction.DockPrisonTrap] = ActState.Disabled;
		base.RefreshActionStates();
	}

	protected override void Awake() {
		if (this.awaked) return;
		base.Awake();
		
		// Falls back to the prison's own transform when no dock point is assigned, so the trap
		// always has a dock to attach to.
		if (this.trapDock == null) this.trapDock = this.transform;
	}

	public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted) {
		base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);

		// Must be computed before UpdateActionsPosition runs below, because that method adds this
		// offset.
		this._actionsPositionToBoundsVerticalOffset = this.actionsPosition.y - this.bounds.max.y;

		if (settings != null) {
			this.prisonSubsettings = settings.GetComponent<PrisonSubsettings>();
			// Loaded games skip creation; the saved trap is restored and wired in DoLoadGame and
			// DoOnLoadFinished instead.
			if (!gameLoading && this.prisonSubsettings != null) {
				this.CreateTrap(navigationManager, sectorManager);
				// A prison that is not being printed counts as already printed, so its trap is
				// marked printed too.
				if (!isBeingPrinted && this.trap != null)
					this.trap.Printed();
				this.UpdateActionsPosition();
			}
		}

		if (!gameLoading) {
			// An already finished upgrade applies at once; otherwise the prison waits for the
			// research to complete. Loaded games register in DoOnLoadFinished instead.
			if (player.researchManager.IsResearchComplete(EResearch.TrapperUpgrade))
				this.Upgrade();
			else
				player.researchManager.RegisterOnResearchCompletedHandler(EResearch.TrapperUpgrade, this.ResearchManager_OnResearchCompleted);
		}
	}

	// ------------------------------------------ Monobehaviour methods -------------------------------------------

	protected override void Start () {
		base.Start();
		// Update only runs while a lift is pending and switches itself off otherwise.
		this.enabled = this.liftPending;
	}

	void Update() {
		// Skips work during saving or loading, when state may be half restored.
		if (GameLogic.isLoadingSaving) return;
		
		if (!this.IsAlive()) return;

		if (this.liftPending) {
			// Waits until the trap has left the prison's footprint before really lifting.
			if (!this.IsTrapAbovePrison()) {
				bool stateMachineRunning = base.LiftAndKeepDestination();
				this.SetLiftPending(false);
				// If the base lift did not start moving the prison, it is put back down so it is
				// not left half lifted.
				if (!stateMachineRunning) this.Land();
			}
		}
		else {
			this.enabled = false;
		}
	}

	// ------------------------------------------ Actions -------------------------------------------

	protected override void OnPrintedInternal() {
		base.OnPrintedInternal();
		
		if (this.trap != null)
			this.trap.Printed();
	}
	
	public void Upgrade() {
		// Upgrading happens at most once; repeated calls raise no further events.
		if (!this.IsUpgraded) {
			this.IsUpgraded = true;
			if (this.OnIsUpgradedChanged != null) this.OnIsUpgradedChanged(this, this.IsUpgraded);
		}
	}
	
	public override bool Lift() {
		this.SetLiftPending(false);
		// A grounded prison with the trap hovering above it defers the lift: the destination is
		// cleared and the lift resumes in Update once the trap moves away. Returning true reports
		// the request as accepted.
		if (this.IsOnGround() && this.IsTrapAbovePrison()) {
			this.UnsetDestination();
			this.SetLiftPending(true);
			return true;
		}
		else {
			return base.Lift();
		}
	}
	
	protected override bool Land(bool forceLand) {
		// Any explicit land or relocate cancels a deferred lift.
		this.SetLiftPending(false);
		return base.Land(forceLand);
	}
	
	protected override bool Relocate(Vector3 destination, bool forceLand, Quaternion? destinationRotation) {
		this.SetLiftPending(false);
		return base.Relocate(destination, forceLand, destinationRotation);
	}
	
	protected override void OnStructureMoverIsOnGroundChanged() {
		// Becoming airborne through any path ends a pending lift, since there is nothing left to
		// wait for.
		if (!this.IsOnGround()) this.SetLiftPending(false);
		base.OnStructureMoverIsOnGroundChanged();
	}

	void SetLiftPending(bool pending) {
		this.liftPending = pending;
		// Enabling happens only on the ground, but clearing always disables, so Update never runs
		// for a pending flag while airborne.
		if (this.IsOnGround() || !this.liftPending)
			this.enabled = pending;
	}

	bool IsTrapAbovePrison() {
		// A docked or grounded trap is never treated as hovering over the prison.
		if (this.isTrapDocked || this.isTrapOnGround) return false;
		// The bodies overlap when the centre distance is at most the sum of the radii; radii 2 and
		// 1.5 at distance 3 count as above.
		return UnitLocator.Distance(this.transform.position, this.trap.transform.position) <= this.radius + this.trap.radius;
	}

	void UpdateActionsPosition() {
		if (this.trap != null && this.isTrapDocked) {
			var bounds = this.trap.bounds;
			// Places the icons above the docked trap: a trap top at 7, the prison at 0 and an
			// offset of 1 give a local height of 8.
			this.actionsPositionLocalY = bounds.max.y - this.transform.position.y + this._actionsPositionToBoundsVerticalOffset;
		}
		else {
			// With no docked trap, the icons sit the stored offset above the prison's own top.
			this.actionsPositionLocalY = this.localBounds.max.y + this._actionsPositionToBoundsVerticalOffset;
		}
	}

	// ------------------------------------------ Print colliders -------------------------------------------

	public override void ActivatePrintColliders() {
		base.ActivatePrintColliders();
		
		// The trap shares the prison's print colliders, so they are switched together.
		if (this.trap != null) this.trap.ActivatePrintColliders();
	}

	public override void DeactivatePrintColliders() {
		base.DeactivatePrintColliders();
		
		if (this.trap != null) this.trap.DeactivatePrintColliders();
	}

	protected override void DestroyPrintColliders() {
		base.DestroyPrintColliders();
		
		if (this.trap != null) this.trap.DeactivatePrintColliders();
	}

	// ------------------------------------------ Health sign -------------------------------------------

	protected override void ShowLowHealth() {
		base.ShowLowHealth();
		// Health effects are mirrored on the trap so the pair looks equally damaged.
		if (this.trap != null) this.trap.ShowLowHealth();
	}

	protected override void HideLowHealth() {
		base.HideLowHealth();
		if (this.trap != null) this.trap.HideLowHealth();
	}
	
	protected override void ShowMidHealth() {
		base.ShowMidHealth();
		if (this.trap != null) this.trap.ShowMidHealth();
	}
	
	protected override void HideMidHealth() {
		base.HideMidHealth();
		if (this.trap != null) this.trap.HideMidHealth();
	}

	#region Trap Methods

	/// <summary>
	/// Determines whether this instance can deploy trap.
	/// </summary>
	public bool CanDeployTrap() {
		// The && terms bind first. An airborne trap (not grounded, docked or heading to dock) can
		// always be redeployed; otherwise the player must be able to afford the lift cost.
		return this.isOperational && this.trap != null
			&& (!this.trap.isOnGround && !this.trap.isDocked && !this.trap.isMovingToDock || this.player.resources.AreUsableResourcesAvailable(this.structureSettings.commonStructureSettings.liftCost))
		;
	}

	/// <summary>
	/// Determines whether this instance can deploy trap.
	/// </summary>
	public bool CanDeployTrap(Vector3 desiredDestination) {
		// Checks only that the point is deployable and discards the adjusted destination.
		Vector3 destination;
		return this.trap.CanDeploy(desiredDestination, out destination) && this.CanDeployTrap();
	}

	/// <summary>
	/// Determines whether this instance can deploy trap.
	/// </summary>
	public bool CanDeployTrap(Vector3 desiredDestination, out Vector3 destination) {
		// The destination returned is the one chosen by the trap, which can differ from the
		// requested point.
		return this.trap.CanDeploy(desiredDestination, out destination) && this.CanDeployTrap();
	}
	
	/// <summary>
	/// Determines whether this instance can dock trap.
	/// </summary>
	public bool CanDockTrap() {
		return this.isOperational && this.trap != null && this.trap.CanDock();
	}

	/// <summary>
	/// Deploy trap at the specified destination point.
	/// </summary>
	public bool DeployTrap(Vector3 destination, Quaternion? rotation) {
		if (this.CanDeployTrap(destination)) {
			// Redeploying an airborne trap is free; a trap on the ground, docked or heading to
			// dock is paid for below.
			if (!this.trap.isOnGround && !this.trap.isDocked && !this.trap.isMovingToDock) return this.trap.Deploy(destination, rotation);
			// If the resource request is refused, the deploy does not happen and false is
			// returned.
			if (this.player.resources.RequestUsableResources(this.structureSettings.commonStructureSettings.liftCost)) return this.trap.Deploy(destination, rotation);
		}
		return false;
	}

	/// <summary>
	/// Dock trap.
	/// </summary>
	public bool DockTrap() {
		return this.CanDockTrap() && this.trap.Dock();
	}

	/// <summary>
	/// Determines whether this instance can target enemy type.
	/// </summary>
	public bool CanTargetEnemy(EnemySettings enemyType) {
		// Only an upgraded prison may target, and only enemy types marked as trappable.
		return this.IsUpgraded && enemyType.canBeTrapped;
	}

	/// <summary>
	/// Target the specified enemy type.
	/// </summary>
	public bool TargetEnemy(EnemySettings enemyType) {
		// Null is always accepted and clears the target; a non-null type must pass CanTargetEnemy.
		if (enemyType == null || this.CanTargetEnemy(enemyType)) {
			if (enemyType != this.targetedEnemyType) {
				this.targetedEnemyType = enemyType;
				if (this.OnTargetedEnemyTypeChanged != null) this.OnTargetedEnemyTypeChanged(this, enemyType);
			}
			// Returns true even when the type was already targeted, with no event raised.
			return true;
		}
		return false;
	}

	void CreateTrap(NavigationManager navigationManager, SectorManager sectorManager) {
		// Creates nothing if a trap already exists or the subsettings lack trap settings or a
		// prefab.
		if (this.trap != null || this.prisonSubsettings == null || this.prisonSubsettings.trapSettings == null || this.prisonSubsettings.trapSettings.prefab == null) return;
		this.DestroyTrap();
		
		// Creates the instance inactive so Init and InitOwner run before the trap becomes active.
		var trapInstance = this.prisonSubsettings.trapSettings.prefab.InstantiateInactiveWithSameName();
		PrisonTrap trap = null;
		if (trapInstance != null)
			trap = trapInstance.GetComponent<PrisonTrap>();
		
		if (trap != null) {
			trap.Init(false, this.prisonSubsettings.trapSettings, navigationManager, sectorManager);
			trap.InitOwner(false, this, null, this.trapDock);
			// These handlers must match the unsubscriptions in DestroyTrap and the resubscriptions
			// in DoOnLoadFinished.
			trap.isDockedChanged += this.PrisonTrap_isDockedChanged;
			trap.isOnGroundChanged += this.PrisonTrap_isOnGroundChanged;
			trap.OnDestinationChanged += this.PrisonTrap_OnDestinationChanged;
			trap.OnTrappedEnemyChanged += this.PrisonTrap_OnTrappedEnemyChanged;
			trap.OnStateChanged += this.PrisonTrap_OnStateChanged;
			
			trapInstance.SetActive(true);
			this.trap = trap;
			// The trap is assigned before the event, so listeners read the new state.
			if (this.OnTrapStateChanged != null) this.OnTrapStateChanged(this, this.trapState);
		}
		else if (trapInstance != null) {
			// A prefab without a PrisonTrap component leaves no stray object behind.
			UnityEngine.Object.Destroy(trapInstance);
		}
	}

	void DestroyTrap() {
		if (this.trap != null) {
			trap.isDockedChanged -= this.PrisonTrap_isDockedChanged;
			trap.isOnGroundChanged -= this.PrisonTrap_isOnGroundChanged;
			trap.OnDestinationChanged -= this.PrisonTrap_OnDestinationChanged;
			trap.OnTrappedEnemyChanged -= this.PrisonTrap_OnTrappedEnemyChanged;
			trap.OnStateChanged -= this.PrisonTrap_OnStateChanged;
			this.trap.Destroy();
			this.trap = null;
			// The trap is cleared first, so listeners receive Destroyed.
			if (this.OnTrapStateChanged != null) this.OnTrapStateChanged(this, this.trapState);
		}
	}

	protected override void OnDied() {
		// The research hook is removed and the trap destroyed before the base death handling.
		this.player.researchManager.DeregisterOnResearchCompletedHandler(EResearch.TrapperUpgrade, ResearchManager_OnResearchCompleted);
		this.DestroyTrap();
		base.OnDied();
	}

	#endregion

	#region Events hooks

	void PrisonTrap_isDockedChanged(PrisonTrap trap, bool isDocked) {
		this.UpdateActionsPosition();
		if (this.OnTrapIsDockedChanged != null) this.OnTrapIsDockedChanged(this, isDocked);
		// Docking can change what is allowed, so actions are refreshed after listeners hear of the
		// change.
		this.RefreshActionStates();
	}

	void PrisonTrap_isOnGroundChanged(PrisonTrap trap, bool isOnGround) {
		if (this.OnTrapIsOnGroundChanged != null) this.OnTrapIsOnGroundChanged(this, isOnGround);
	}

	void PrisonTrap_OnDestinationChanged(PrisonTrap trap, Vector3? destination) {
		if (this.OnTrapDestinationChanged != null) this.OnTrapDestinationChanged(this, destination);
	}

	void PrisonTrap_OnTrappedEnemyChanged(PrisonTrap trap, EnemySettings trappedEnemy) {
		if (this.OnTrapTrappedEnemyChanged != null) this.OnTrapTrappedEnemyChanged(this, trappedEnemy);
	}
	
	void PrisonTrap_OnStateChanged(PrisonTrap trap, PrisonTrap.EState trapState) {
		if (this.OnTrapStateChanged != null) this.OnTrapStateChanged(this, trapState);
	}

	void ResearchManager_OnResearchCompleted(EResearch research) {
		// Other research completions are ignored.
		if (research == EResearch.TrapperUpgrade) this.Upgrade();
	}

	#endregion

	#region Save and load methods

	protected override void DoSaveGame(ISaveLoadContext ctx) {
		base.DoSaveGame(ctx);

		ctx.Custom("IsUpgraded", this.IsUpgraded);
		// The keys written here must match those read in DoLoadGame.
		ctx.Custom("trap", this.trap);
		ctx.Custom("targetedEnemyType", this.targetedEnemyType);
		ctx.Custom("liftPending", this.liftPending);
	}

	protected override void DoLoadGame(ISaveLoadContext ctx) {
		base.DoLoadGame(ctx);

		this.IsUpgraded = (bool)ctx.Custom("IsUpgraded", this.IsUpgraded);
		// Holds the saved trap, but its events are wired up only in DoOnLoadFinished, once loading
		// is complete.
		this.trap = (PrisonTrap)ctx.Custom("trap", this.trap);
		this.targetedEnemyType = (EnemySettings)ctx.Custom("targetedEnemyType", this.targetedEnemyType);
		this.liftPending = (bool)ctx.Custom("liftPending", this.liftPending);
	}

	protected override void DoOnLoadFinished() {
		base.DoOnLoadFinished();
		
		// A prison saved before its upgrade resumes waiting for the research.
		if (!this.IsUpgraded)
			this.player.researchManager.RegisterOnResearchCompletedHandler(EResearch.TrapperUpgrade, ResearchManager_OnResearchCompleted);

		// Restores Update polling for a lift that was pending when the game was saved.
		this.enabled = this.liftPending;

		if (this.trap != null) {
			// Reattaches the loaded trap to this prison and its dock in loading mode, mirroring
			// the wiring done in CreateTrap.
			this.trap.InitOwner(true, this, null, this.trapDock);
			this.trap.isDockedChanged += this.PrisonTrap_isDockedChanged;
			this.trap.isOnGroundChanged += this.PrisonTrap_isOnGroundChanged;
			this.trap.OnDestinationChanged += this.PrisonTrap_OnDestinationChanged;
			this.trap.OnTrappedEnemyChanged += this.PrisonTrap_OnTrappedEnemyChanged;
			this.trap.OnStateChanged += this.PrisonTrap_OnStateChanged;
			if (!this.isBeingPrinted)
				this.trap.DeactivatePrintColliders();
			// Reapplies the health effects the prison is already showing, since the trap has just
			// been attached.
			if (this.midHealthEffectShown)
				this.trap.ShowMidHealth();
			if (this.lowHealthEffectShown)
				this.trap.ShowLowHealth();
		}

		// Runs after the trap is restored, so icons sit over a docked trap.
		this.UpdateActionsPosition();
	}

	public static GameObject GetLoadingInstance(SaveLoadContextManager ctx, GameSettings gameSettings, NavigationManager navigationManager, SectorManager sectorManager) {
		// Looks up the trap settings by the saved prefab name and returns null when none match, so
		// no instance is created.
		var trapSettings = gameSettings.PrisonTrap(ctx.ObjectData.PrefabName);
		if (trapSettings != null) {
			var instance = trapSettings.prefab.InstantiateInactiveWithSameName();
			PrisonTrap trap = null;
			if (instance != null)
				trap = instance.GetComponent<PrisonTrap>();
			if (trap != null) {
				trap.Init(true, trapSettings, navigationManager, sectorManager);
				// Recorded so StaticOnLoadFinished can finish loading each created trap;
				// StaticOnLoadStarted must have run first.
				_loadedTraps.Add(trap);
				return instance;
			}
			else 
			if (instance != null) {
				// An instance without a PrisonTrap is destroyed and null returned.
				UnityEngine.Object.Destroy(instance);
			}
		}
		
		return null;
	}

	/// <summary>
	/// Traps created during the current load; the list exists only between StaticOnLoadStarted and
	/// StaticOnLoadFinished.
	/// </summary>
	static List<PrisonTrap> _loadedTraps;
	public static void StaticOnLoadStarted() {
		_loadedTraps = new List<PrisonTrap>();
	}
	
	public static void StaticOnLoadFinished() {
		foreach (var trap in _loadedTraps) {
			// Each trap created in this load gets its load-finished call here, in creation order.
			trap.OnLoadFinished();
		}
		
		// Dropping the list marks the load as over, and the traps are not kept.
		_loadedTraps = null;
	}
	#endregion
}
