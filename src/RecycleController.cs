/*
 * A building flies onto another structure and recycles it for part of its print cost. Recycle
 * marks the target, subscribes to its death and ground changes, and relocates onto it. While the
 * recycler is only moving there, a new movement order, the target dying or the target's ground
 * state changing cancels the job. When the recycler starts landing, recycling begins: it returns
 * resources, plays a sound, posts a message, starts a pooled effect and unsubscribes from the
 * target. Recycling finishes when the recycler reaches the ground or the effect reports finished,
 * whichever comes first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RecycleController : BuildingController {
	/// <summary>
	/// True from a successful Recycle until StartRecycling sets isRecycling.
	/// </summary>
	public bool isMovingToRecycle { get { return this.recycleTarget != null && this.isRecycling == false; } }
	public bool isRecycling { get; private set; }
	public StructureController recycleTarget { get; private set; }
	public RecycleSettings recycleSettings { get { return this.settings as RecycleSettings; } }
	/// <summary>
	/// True from the start of the recycle landing until the building is on the ground. It blocks
	/// Land and adds IsRecycling to the lift reasons.
	/// </summary>
	private Boolean isRecycleLanding;
	private RecycleEffect recycleEffectInstance;

	public Boolean CanRecycle(StructureController target) {
		Vector3 landPosition;
		return this.CanRecycle(target, out landPosition);
	}

	public Boolean CanRecycle(StructureController target, out Vector3 landPosition) {
		Boolean overlappingMover, overlappingLandDestination;
		return this.CanRecycle(target, out landPosition, out overlappingMover, out overlappingLandDestination);
	}

	/// <summary>
	/// CanRelocate fills the out values for the target's position, and the target is removed from
	/// the overlapping movers because landing on it is intended. The result requires that no job is
	/// running or the current one is cancelable, and a target that is non-null, not this building,
	/// recyclable, not being recycled and not marked by another recycler.
	/// </summary>
	public Boolean CanRecycle(StructureController target, out Vector3 landPosition, out Boolean overlappingMover, out Boolean overlappingLandDestination, IList<IMover> overlappingMovers = null, IList<MoveDestination> overlappingLandDestinations = null) {
		this.CanRelocate(target.transform.position, out landPosition, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
		if(overlappingMovers != null && target != null)
			overlappingMovers.Remove(target);

		return this.recycleTarget == null || this.CanCancelRecycle() ? target != null && target != this && target.CanBeRecycled() && !target.isBeingRecycled && !(target.isMarkedForRecycling && target.markerRecycleBuilding != this) : false;
	}

	/// <summary>
	/// Fails while recycling is under way. A pending trip is cancelled first so the recycleTarget
	/// == null check and CanRecycle see no job. Relocate is forced to land.
	/// </summary>
	public Boolean Recycle(StructureController target, Nullable<Quaternion> desiredLandRoation = null) {
		if(this.recycleTarget != null && !this.CanCancelRecycle())
			return false;

		this.UnsetDestination();
		this.CancelRecycle();

		if(this.recycleTarget == null && this.CanRecycle(target) && this.Relocate(target.transform.position, true, desiredLandRoation)) {
			this.recycleTarget = target;
			this.recycleTarget.MarkForRecycling(this);
			this.ConnectTargetRecycleStructure();
			return true;
		}

		return false;
	}

	public Boolean CanCancelRecycle() {
		return this.recycleTarget != null && !this.isRecycling;
	}

	/// <summary>
	/// After clearing the target, a building on the ground lands again and a flying one is sent to
	/// its current position. Those overrides do not recurse, because recycleTarget is already null.
	/// </summary>
	public void CancelRecycle() {
		if(this.CanCancelRecycle()) {
			this.DisconnectTargetRecycleStructure();
			this.recycleTarget.UnmarkedForRecycling();
			this.recycleTarget = null;

			if(this.IsOnGround())
				this.Land();
			else
				this.MoveTo(this.transform.position);
		}
	}

	private void ConnectTargetRecycleStructure() {
		this.recycleTarget.died += this.RecycleTarget_died;
		this.recycleTarget.isOnGroundChanged += this.RecycleTarget_isOnGroundChanged;
	}

	private void DisconnectTargetRecycleStructure() {
		this.recycleTarget.died -= this.RecycleTarget_died;
		this.recycleTarget.isOnGroundChanged -= this.RecycleTarget_isOnGroundChanged;
	}

	protected override void OnStructureMoverIsFlyingChanged() {
		base.OnStructureMoverIsFlyingChanged();

		// Landing while moving to recycle is when recycling actually starts. The landing flag is
		// set afterwards so Land and lift reasons see it.
		if(this.IsLanding() && this.isMovingToRecycle) {
			this.StartRecycling();
			this.isRecycleLanding = true;
			RefreshActionStates();
		}
	}

	protected override void OnStructureMoverIsOnGroundChanged() {
		base.OnStructureMoverIsOnGroundChanged();

		if(this.IsOnGround()) {
			if(this.isRecycling)
				this.FinishRecycling();
			this.isRecycleLanding = false;
		}
	}

	/// <summary>
	/// Unsubscribes before marking the target, so events the target raises while being recycled
	/// cannot trigger a cancel.
	/// </summary>
	private void StartRecycling() {
		this.isRecycling = true;

		// disconnect now, because we don't want to catch an event settings off while we're recycling
		this.DisconnectTargetRecycleStructure();
		this.recycleTarget.StartBeingRecycled(this);

		// Returned amount is the target's recyclePrintCostReturn multiplied by its HealthRatio.
		UsableResources resourcesToReturn = this.recycleTarget.structureSettings.recyclePrintCostReturn * this.recycleTarget.HealthRatio();

		this.player.resources.ReturnUsableResources(resourcesToReturn);

		AL.SoundManager.SoundManager.instance.PlaySoundEffect(this.recycleSettings.recyclingSound, this.transform.position);

		String body = I2.Loc.ScriptLocalization.Get("Alerts/StructureRecycledBody");
		body = body.Replace("{[STRUCTURE]}", this.recycleTarget.structureSettings.localizedName);
		// The (Int32) cast drops any fraction, so a value of 49.8 is shown as 49.
		body = body.Replace("{[NUM_A]}", FormatTextUtils.FormatNumber((Int32)resourcesToReturn.resourceA));
		body = body.Replace("{[RESOURCE_A]}", "<sprite=\"Omnifoam\" index=0>");
		body = body.Replace("{[NUM_B]}", FormatTextUtils.FormatNumber((Int32)resourcesToReturn.resourceB));
		body = body.Replace("{[RESOURCE_B]}", "<sprite=\"Multicrete\" index=0>");

		MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/StructureRecycledHeader"), body, this.recycleTarget.settings.icon);

		// The pooled effect's finished callback can end recycling before the building lands.
		if(this.recycleSettings != null && this.recycleSettings.recycleEffectPool != null) {
			var instance = this.recycleSettings.recycleEffectPool.TakeInactiveInstance();
			this.recycleEffectInstance = instance.GetComponent<RecycleEffect>();
			this.recycleEffectInstance.antimatterBallSound = this.recycleSettings.antimatterBallSound;
			this.recycleEffectInstance.targetStructure = this.recycleTarget;
			this.recycleEffectInstance.finished = this.RecycleEffect_finished;
			this.recycleEffectInstance.enabled = true;
			instance.SetActive(true);
		}
	}

	private void FinishRecycling() {
		// The isRecycling guard makes a second call, from landing or from the effect, do nothing.
		if(this.isRecycling) {
			this.recycleTarget.FinishBeingRecycled(this);

			// The effect goes back to the pool only if it is still enabled.
			if(this.recycleEffectInstance != null && this.recycleEffectInstance.enabled)
				this.recycleSettings.recycleEffectPool.ReturnInstance(this.recycleEffectInstance.gameObject);
			this.recycleEffectInstance = null;

			this.isRecycling = false;
			this.recycleTarget = null;
		}
	}

	/// <summary>
	/// These movement overrides drop a pending recycle trip so the new order takes over. Once
	/// recycling has started, isMovingToRecycle is false and nothing is cancelled.
	/// </summary>
	protected override Boolean Land(Boolean forceLand) {
		if(this.isMovingToRecycle)
			this.CancelRecycle();
		return base.Land(forceLand);
	}

	public override Boolean Lift() {
		this.UnsetDestination();
		if(this.isMovingToRecycle)
			this.CancelRecycle();
		return base.Lift();
	}

	public override Boolean MoveTo(Vector3 destination, Nullable<Quaternion> desiredRotation = null) {
		if(this.isMovingToRecycle)
			this.CancelRecycle();
		return base.MoveTo(destination, desiredRotation);
	}

	protected override Boolean Relocate(Vector3 destination, Boolean forceLand, Nullable<Quaternion> destinationRotation = null) {
		// An unreachable destination keeps the current recycle trip and reports failure instead of
		// cancelling it.
		if(this.isMovingToRecycle)
			if(this.CanRelocate(destination))
				this.CancelRecycle();
			else
				return false;
		return base.Relocate(destination, forceLand, destinationRotation);
	}

	public override Boolean CanLand() {
		return this.isRecycleLanding ? false : base.CanLand();
	}

	public override ECanLiftReason CanLiftReason() {
		var reason = base.CanLiftReason();
		if(this.isRecycleLanding)
			reason |= ECanLiftReason.IsRecycling;
		return reason;
	}

	/// <summary>
	/// A trip in progress is undone without CancelRecycle's land or move call. A recycle already
	/// under way is completed for the target.
	/// </summary>
	protected override void OnDied() {
		if(this.isMovingToRecycle) {
			this.DisconnectTargetRecycleStructure();
			this.recycleTarget.UnmarkedForRecycling();
			this.recycleTarget = null;
		} else if(this.recycleTarget != null)
			this.FinishRecycling();
		base.OnDied();
	}

	private void RecycleTarget_died(IHealth healthTarget) {
		var structure = healthTarget as StructureController;
		if(structure != null && structure == this.recycleTarget && this.isMovingToRecycle)
			this.CancelRecycle();
	}

	private void RecycleTarget_isOnGroundChanged(StructureController target) {
		if(target != null && target == this.recycleTarget && this.isMovingToRecycle)
			this.CancelRecycle();
	}

	private void RecycleEffect_finished(RecycleEffect recycleEffect) {
		// The callback is cleared before the effect returns to the pool, so a reused instance does
		// not call back into this building.
		recycleEffect.finished = null;
		this.recycleSettings.recycleEffectPool.ReturnInstance(recycleEffect.gameObject);

		if(this.isRecycling)
			this.FinishRecycling();
	}

	// saving and loading
	protected override void DoSaveGame(ISaveLoadContext ctx) {
		base.DoSaveGame(ctx);

		// is recycle landing
		ctx.Custom<Boolean>("isRecycleLanding", this.isRecycleLanding);

		// A save taken during the recycle landing stores only that flag.
		if(!this.isRecycleLanding) {
			// is recycling
			ctx.Custom<Boolean>("isRecycling", this.isRecycling);

			// recycle target
			ctx.Custom<StructureController>("recycleTarget", this.recycleTarget);
		}
	}

	protected override void DoLoadGame(ISaveLoadContext ctx) {
		base.DoLoadGame(ctx);

		// is recycle landing
		this.isRecycleLanding = (Boolean)ctx.Custom("isRecycleLanding");

		// Loading a save made during the landing clears the flag and leaves isRecycling and
		// recycleTarget unchanged.
		if(!this.isRecycleLanding) {
			// is recycling
			this.isRecycling = (Boolean)ctx.Custom("isRecycling");

			// recycle target
			this.recycleTarget = ctx.Custom<StructureController>("recycleTarget", this.recycleTarget);
		} else
			this.isRecycleLanding = false;
	}

	/// <summary>
	/// Loading restores recycleTarget directly without ConnectTargetRecycleStructure, so the
	/// target's events are subscribed here.
	/// </summary>
	protected override void DoOnLoadFinished() {
		base.DoOnLoadFinished();

		if(this.recycleTarget != null) {
			this.recycleTarget.died += this.RecycleTarget_died;
			this.recycleTarget.isOnGroundChanged += this.RecycleTarget_isOnGroundChanged;
		}
	}
}
