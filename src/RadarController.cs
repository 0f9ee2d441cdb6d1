/*
 * A radar building keeps a trigger volume, parented to its transform and sized from its
 * subsettings, that reports objects on the enemy and hive layers entering or leaving its range.
 * The volume is active only while the building is operational. While any radar is selected, a
 * static flag shared by every instance makes range effects and a minimap range icon appear on each
 * operational or selected radar with the same structure settings. Completing the VigilantUpgrade
 * research upgrades the radar. That switches the hive countdown bonus to its upgraded value and
 * reveals usable resources in range on the minimap. The upgraded flag is saved, and after load the
 * research handler is registered again if needed.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RadarController : BuildingController {
	private Action<RadarController, bool> OnIsUpgradedChanged_dlgt;
	/// <summary>
	/// Lock-free add: read the current delegate, build the combined one, and swap it in with
	/// CompareExchange. If another thread replaced the field meanwhile, the returned value differs
	/// and the loop retries with it.
	/// </summary>
	public event Action<RadarController, bool> OnIsUpgradedChanged {
		add {
			Action<RadarController, bool> action, action2;
			action = this.OnIsUpgradedChanged_dlgt;
			do {
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange<Action<RadarController, bool>>(ref this.OnIsUpgradedChanged_dlgt, (Action<RadarController, bool>)Delegate.Combine(action2, value), action);
			} while (action != action2);
		}
		remove {
			Action<RadarController, bool> action, action2;
			action = this.OnIsUpgradedChanged_dlgt;
			do {
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange<Action<RadarController, bool>>(ref this.OnIsUpgradedChanged_dlgt, (Action<RadarController, bool>)Delegate.Remove(action2, value), action);
			} while (action != action2);
		}
	}

	public RadarSubsettings radarSubsettings { get; private set; }
	/// <summary>
	/// Gives 0 when no subsettings were found; otherwise gives the upgraded or the base value
	/// depending on IsUpgraded.
	/// </summary>
	public Int32 hiveCountdownShowTimeIncrease {
		get {
			return this.radarSubsettings != null ? (!this.IsUpgraded ? this.radarSubsettings.hiveCountdownShowTimeIncrease : this.radarSubsettings.upgradedHiveCountdownShowTimeIncrease) : 0;
		}
	}

	public bool IsUpgraded { get; private set; }
	private static Action<RadarController, bool> StaticOnIsOperationalChanged_dlgt;
	/// <summary>
	/// Shared by all radars and raised by each one whenever its operational state changes, passing
	/// the radar and the new state.
	/// </summary>
	public static event Action<RadarController, bool> StaticOnIsOperationalChanged {
		add {
			Action<RadarController, bool> action, action2;
			action = RadarController.StaticOnIsOperationalChanged_dlgt;
			do {
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange<Action<RadarController, bool>>(ref RadarController.StaticOnIsOperationalChanged_dlgt, (Action<RadarController, bool>)Delegate.Combine(action2, value), action);
			} while (action != action2);
		}
		remove {
			Action<RadarController, bool> action, action2;
			action = RadarController.StaticOnIsOperationalChanged_dlgt;
			do {
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange<Action<RadarController, bool>>(ref RadarController.StaticOnIsOperationalChanged_dlgt, (Action<RadarController, bool>)Delegate.Remove(action2, value), action);
			} while (action != action2);
		}
	}
	private RadarRangeEvents radarRange;
	private GameObject radarRangeContainer;
	private EffectController rangeEffectController;
	/// <summary>
	/// Static, so one value covers every radar: set by Select and cleared by Deselect. It lets a
	/// radar that changes operational state while another radar is selected show or hide its own
	/// range effects.
	/// </summary>
	private static Boolean showOperationalRadarRanges;
	private const String RADAR_RANGE_NAME = "Radar_Range";
	/// <summary>
	/// Handle returned by the minimap ShowIcon call; null means no icon is currently shown, which
	/// stops a second icon being added.
	/// </summary>
	private System.Object _MiniMapRangeRef;

	/// <summary>
	/// Range falls back to 0 without subsettings. During a game load the upgrade check is skipped
	/// because IsUpgraded comes from the save and DoOnLoadFinished registers the handler instead.
	/// </summary>
	public override void Init(Boolean gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, Boolean isBeingPrinted) {
		base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);

		if(settings != null)
			this.radarSubsettings = settings.GetComponent<RadarSubsettings>();

		this.CreateRadarRange(this.radarSubsettings != null ? this.radarSubsettings.radarRange : 0);
		this.rangeEffectController = new EffectController(this.gameObject, this.radarSubsettings.rangeEffect);

		if(!gameLoading) {
			if(player.researchManager.IsResearchComplete(EResearch.VigilantUpgrade))
				this.Upgrade();
			else
				player.researchManager.RegisterOnResearchCompletedHandler(EResearch.VigilantUpgrade, this.ResearchManager_OnResearchCompleted);
		}
	}

	/// <summary>
	/// Runs once: later calls see IsUpgraded already true and neither reveal resources again nor
	/// raise the event. Revealing resources also requires the building to be operational.
	/// </summary>
	public void Upgrade() {
		if(!this.IsUpgraded) {
			this.IsUpgraded = true;
			this.ShowUsableResourcesInRange();
			if(this.OnIsUpgradedChanged_dlgt != null)
				this.OnIsUpgradedChanged_dlgt(this, this.IsUpgraded);
		}
	}

	/// <summary>
	/// The minimap icon is added only when Show returns true; Hide below removes it on the same
	/// condition.
	/// </summary>
	private void ShowRadarRangeEffects() {
		if(this.rangeEffectController.Show())
			this.ShowRangeOnMiniMap();
	}

	private void HideRadarRangeEffects() {
		if(this.rangeEffectController.Hide())
			this.HideRangeOnMiniMap();
	}

	private void DestroyRadarRangeEffects() {
		this.rangeEffectController.Clear();
	}

	/// <summary>
	/// Built only once. The container starts inactive, so no trigger events fire until
	/// EnableRadarRange runs on becoming operational. Parenting with worldPositionStays false keeps
	/// it at the building's local origin.
	/// </summary>
	private void CreateRadarRange(Single range) {
		if(this.radarRangeContainer == null) {
			this.radarRangeContainer = new GameObject(RadarController.RADAR_RANGE_NAME);
			this.radarRangeContainer.SetActive(false);
			this.radarRangeContainer.layer = WorldUtils.StructureAttackRangeLayer;
			this.radarRangeContainer.transform.SetParent(this.transform, false);
			this.radarRange = this.radarRangeContainer.AddComponent<RadarRangeEvents>();
			this.radarRange.layerMask = WorldUtils.EnemyLayerMask | WorldUtils.HiveLayerMask;
			this.radarRange.entered += this.OnRadarRangeEnteredHandler;
			this.radarRange.exited += this.OnRadarRangeExitedHandler;

			var attackRange = new CapsuleRange(this.radarRangeContainer);
			attackRange.range = range;
		}
	}

	private void DestroyRadarRange() {
		if(this.radarRangeContainer != null) {
			GameObject.Destroy(this.radarRangeContainer);
			this.radarRangeContainer = null;
		}
	}

	private void EnableRadarRange() {
		if(this.radarRangeContainer != null)
			this.radarRangeContainer.SetActive(true);
	}

	private void DisableRadarRange() {
		if(this.radarRangeContainer != null)
			this.radarRangeContainer.SetActive(false);
	}

	/// <summary>
	/// Range effects are toggled here only while a radar selection is active and this radar is not
	/// itself selected; Select and Deselect handle selected radars.
	/// </summary>
	protected override void OnIsOperationalChanged(Boolean isOperational) {
		base.OnIsOperationalChanged(isOperational);

		if(isOperational) {
			ShowUsableResourcesInRange();
			this.EnableRadarRange();

			if(RadarController.showOperationalRadarRanges && !this.isSelected)
				this.ShowRadarRangeEffects();
		} else {
			this.DisableRadarRange();

			if(RadarController.showOperationalRadarRanges && !this.isSelected)
				this.HideRadarRangeEffects();
		}

		if(RadarController.StaticOnIsOperationalChanged_dlgt != null)
			RadarController.StaticOnIsOperationalChanged_dlgt(this, isOperational);
	}

	/// <summary>
	/// ShowIcon receives whether the radar is off the ground, so a selected radar's icon is removed
	/// and re-added. Hiding first clears the handle, because ShowRangeOnMiniMap does nothing while
	/// one exists.
	/// </summary>
	protected override void OnStructureMoverIsOnGroundChanged() {
		base.OnStructureMoverIsOnGroundChanged();

		if(this.isSelected) {
			this.HideRangeOnMiniMap();
			this.ShowRangeOnMiniMap();
		}
	}

	/// <summary>
	/// The research handler is removed so a later research completion cannot upgrade a dead radar.
	/// </summary>
	protected override void OnDied() {
		this.DestroyRadarRange();
		this.player.researchManager.DeregisterOnResearchCompletedHandler(EResearch.VigilantUpgrade, this.ResearchManager_OnResearchCompleted);
		base.OnDied();
		this.DestroyRadarRangeEffects();
	}

	private void ShowUsableResourcesInRange() {
		if(this.isOperational && this.IsUpgraded) {
			// Searches the resource layer within radarRange around the building and shows the
			// minimap icon of each usable resource's sector.
			IEnumerable<SectorResource> sectorResources = UnitLocator.ComponentsInArea<SectorResource>(this.transform.position, this.radarSubsettings.radarRange, WorldUtils.ResourceLayerMask);
			foreach(SectorResource sectorResource in sectorResources)
				if(sectorResource.resourceSettings.IsUsableResource())
					sectorResource.sector.ShowMinimapIcon();
		}
	}

	/// <summary>
	/// The shared flag is set before the loop. The loop casts every structure built from this
	/// radar's settings to RadarController.
	/// </summary>
	public override void Select() {
		base.Select();

		RadarController.showOperationalRadarRanges = true;

		var radarControllers = this.player.structures.Structures(this.structureSettings);
		foreach(RadarController radarController in radarControllers)
			if(radarController.isOperational || radarController.isSelected)
				radarController.ShowRadarRangeEffects();
	}

	/// <summary>
	/// Hides effects and clears the shared flag before calling base.Deselect, the reverse of the
	/// order used in Select.
	/// </summary>
	public override void Deselect() {
		var radarControllers = this.player.structures.Structures(this.structureSettings);
		foreach(RadarController radarController in radarControllers)
			if(radarController.isOperational || radarController.isSelected)
				radarController.HideRadarRangeEffects();

		RadarController.showOperationalRadarRanges = false;

		base.Deselect();
	}

	private void OnRadarRangeEnteredHandler(IRadarDetectable unit) {
		unit.EnteredRadarRange(this);
	}

	private void OnRadarRangeExitedHandler(IRadarDetectable unit) {
		unit.ExitedRadarRange(this);
	}

	private void ResearchManager_OnResearchCompleted(EResearch research) {
		if(research == EResearch.VigilantUpgrade)
			this.Upgrade();
	}

	private void ShowRangeOnMiniMap() {
		if(this._MiniMapRangeRef == null)
			this._MiniMapRangeRef = GameLogic.instance.miniMapRenderer.ShowIcon(
				this.transform,
				this.radarSubsettings.radarRange,
				MiniMapRenderer.EMiniMapIcon.VIGILANT,
				MiniMapRenderer.EArrayOffset.VIGILANT,
				false == this.IsOnGround(),
				this.radarSubsettings.MiniMapRangeColor
			);
	}

	private void HideRangeOnMiniMap() {
		// Removal is skipped when no GameLogic instance exists, and the handle is cleared only
		// after an actual removal.
		if(this._MiniMapRangeRef != null && GameLogic.instanceExists) {
			GameLogic.instance.miniMapRenderer.RemoveIcon(this._MiniMapRangeRef);
			this._MiniMapRangeRef = null;
		}
	}

	// saving and loading
	protected override void DoSaveGame(ISaveLoadContext ctx) {
		base.DoSaveGame(ctx);

		// is upgraded
		ctx.Custom<Boolean>("IsUpgraded", this.IsUpgraded);
	}

	/// <summary>
	/// The current IsUpgraded is passed as the fallback value for the saved key.
	/// </summary>
	protected override void DoLoadGame(ISaveLoadContext ctx) {
		base.DoLoadGame(ctx);

		// is upgraded
		this.IsUpgraded = ctx.Custom<Boolean>("IsUpgraded", this.IsUpgraded);
	}

	/// <summary>
	/// Restores what Init's non-loading branch and OnIsOperationalChanged would have done:
	/// activates the range for an operational radar and waits for the research if not yet upgraded.
	/// </summary>
	protected override void DoOnLoadFinished() {
		base.DoOnLoadFinished();

		if(this.isOperational)
			this.EnableRadarRange();

		if(!this.IsUpgraded)
			this.player.researchManager.RegisterOnResearchCompletedHandler(EResearch.VigilantUpgrade, this.ResearchManager_OnResearchCompleted);
	}

	/// <summary>
	/// Gives the trigger component events typed to IRadarDetectable for the entered and exited
	/// handlers.
	/// </summary>
	private class RadarRangeEvents : ColliderTriggerComponentEvents<IRadarDetectable> {
	}
}
