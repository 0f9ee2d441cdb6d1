/*
 * Plays a relaying animation and fires relaying show and hide events for a power building while it
 * is operational, and keeps both in step with operational changes, renderer visibility and game
 * loads. The looping relay state starts at a random point, so nearby generators do not animate in
 * unison. When the building stops working on the ground, the animator keeps running until it
 * reaches idle, and only then is the base non-operational look applied.
 */
using UnityEngine;
using UnityEngine.Events;

public class PowerGeneratorController : BuildingController {
	[HeaderAttribute("Energy relay")]
	[SerializeField] Vector3 _energyRelayConnectionPoint = Vector3.zero;

	protected const string ANIM_STATE_RELAY_NAME = "Relay";
	protected const string ANIM_RELAYING_NAME = "relaying";

	protected static int animStateRelayID = Animator.StringToHash(ANIM_STATE_RELAY_NAME);
	protected static int animRelayingID = Animator.StringToHash(ANIM_RELAYING_NAME);

	public UnityEvent onRelayingShow;
	public UnityEvent onRelayingHide;

	public override Vector3 energyRelayConnectionPoint {
		// Rotates the serialized local offset into world space and adds the position. An offset of
		// (0,2,0) with no rotation at (10,0,5) gives (10,2,5).
		get { return this.transform.position + this.transform.rotation * this._energyRelayConnectionPoint; }
	}

	protected override void Start () {
		base.Start();
	}
	
	protected override void OnIsOperationalChanged(bool isOperational) {
		base.OnIsOperationalChanged(isOperational);
		// The events fire only when the renderer is visible; the visibility callbacks fire them
		// later otherwise.
		this.animator.SetBool(PowerGeneratorController.animRelayingID, isOperational);
		if (isOperational) {
			if (onRelayingShow != null && this.rendererEvents.isVisible) onRelayingShow.Invoke();
		}
		else {
			if (onRelayingHide != null && this.rendererEvents.isVisible) onRelayingHide.Invoke();
		}
	}

	protected override void UpdateShowingIsOperational() {
		// A building that has just stopped and is not yet idle runs at normal speed, so it plays
		// back to idle instead of freezing mid-relay.
		if (!this.isOperational && this.IsAlive() && this.IsOnGround() && this.animator.GetCurrentAnimatorStateInfo(0).shortNameHash != PowerGeneratorController.animStateIdleID)
			this.animator.speed = 1f;
		else
			base.UpdateShowingIsOperational();
	}

	// ------------------------------------------ Animation methods -------------------------------------------

	public void OnAnimatorStateEnterIdle() {
		// Completes the deferred non-operational display once the idle state is reached.
		if (!this.isOperational) base.UpdateShowingIsOperational();
	}

	// ------------------------------------------ Save and load methods -------------------------------------------

	#region Save and load methods

	protected override void OnRendererBecameVisible() {
		if (this.isOperational) {
			if (!this.animator.enabled) {
				this.ResetHit();
				this.animator.enabled = true; 
				// Picks a random start point in the relay loop, and Update(0) applies that pose at
				// once instead of on the next frame.
				this.animator.Play(PowerGeneratorController.animStateRelayID, 0, Random.Range(0f, 1f));
				this.animator.Update(0);
			}
		}
		else {
			base.OnRendererBecameVisible();
		}

		if (this.isOperational && onRelayingShow != null) this.onRelayingShow.Invoke();
	}

	protected override void OnRendererBecameInvisible() {
		base.OnRendererBecameInvisible();
		if (this.isOperational && onRelayingHide != null) this.onRelayingHide.Invoke();
	}

	protected override void DoLoadGame(ISaveLoadContext ctx) {
		base.DoLoadGame(ctx);

		if (this.isOperational && this.rendererEvents.isVisible) {
			if (onRelayingShow != null) this.onRelayingShow.Invoke();
		}
		else {
			if (onRelayingHide != null) this.onRelayingHide.Invoke();
		}
	}

	protected override void DoLoadGameAnimator() {
		if (this.isOperational) {
			this.animator.enabled = true;
			this.animator.SetBool(PowerGeneratorController.animRelayingID, true);
			this.animator.Play(PowerGeneratorController.animStateRelayID, 0, Random.Range(0f, 1f));
			this.animator.Update(0);
			// Enables the animator only long enough to set the pose, then leaves it off if the
			// building is off screen.
			this.animator.enabled = this.rendererEvents.isVisible;
		}
		else {
			base.DoLoadGameAnimator();
			this.animator.SetBool(PowerGeneratorController.animRelayingID, this.isOperational);
		}
	}

	#endregion
}
