/*
 * Ties a building's focus-on-meteor action to the meteor manager's alert countdown. It subscribes
 * to the countdown event in Init for a fresh placement, or in DoOnLoadFinished after a load, and
 * unsubscribes on death. While operational it is registered as a radar with the meteor manager.
 */
using UnityEngine;

public class CometDetectorController : BuildingController
{
	public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
	{
		base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);

		if(!gameLoading) {
			GameLogic.instance.MeteorManager.OnAlertCountdownShow += MeteorPresenceChanged;
		}
	}

	/// <summary>
	/// The present flag is ignored; RefreshActionStates rereads the countdown state from the meteor
	/// manager.
	/// </summary>
	void MeteorPresenceChanged(bool present) {
		RefreshActionStates();
	}

	public override void RefreshActionStates()
	{
		// Enabled only while both the building is operational and a meteor alert countdown is
		// showing.
		if (isOperational && GameLogic.instance.MeteorManager.AlertCountdownShow)
			actionStates[(int)EAction.FocusOnMeteor] = ActState.Enabled;
		else
			actionStates[(int)EAction.FocusOnMeteor] = ActState.Disabled;

		base.RefreshActionStates();
	}

	protected override void OnIsOperationalChanged(bool isOperational)
	{
		base.OnIsOperationalChanged(isOperational);

		if (isOperational)
			GameLogic.instance.MeteorManager.RegisterRadar();
		else
			GameLogic.instance.MeteorManager.DeregisterRadar();
	}

	protected override void OnDied()
	{
		GameLogic.instance.MeteorManager.OnAlertCountdownShow -= MeteorPresenceChanged;
		base.OnDied();	}

	protected override void DoOnLoadFinished() {
		base.DoOnLoadFinished();

		GameLogic.instance.MeteorManager.OnAlertCountdownShow += MeteorPresenceChanged;
	}
}
