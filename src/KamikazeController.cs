/*
 * Drives a suicide enemy that destroys itself when it reaches a structure, and switches a "back
 * effect" on and off through two inspector events. Each frame Update_State checks whether the
 * target is in range, or whether the enemy is heading for or attacking an attackable structure
 * within distanceShowBackEffect, and shows or hides the effect to match. HitStructure damages the
 * structure and then zeroes its own health with _killedByPlayer cleared, so the later death is not
 * credited to the player. All instances share one static updater group, which the first Awake
 * creates.
 */
using UnityEngine;
using UnityEngine.Events;

public class KamikazeController : EnemyController {
	#region Fields
	[SerializeField]
	[Header("Back effect")]
	private float distanceShowBackEffect = 20f;
	[SerializeField]
	private UnityEvent onShowBackEffect;
	[SerializeField]
	private UnityEvent onHideBackEffect;

	/// <summary>
	/// Shown-state latch, so each event fires only when the state actually changes and not on every
	/// frame.
	/// </summary>
	private bool _backEffectShown = false;
	/// <summary>
	/// Left true except while HitStructure zeroes health, so only a self-destruct death reads
	/// false.
	/// </summary>
	private bool _killedByPlayer = true;

	/// <summary>
	/// Static, so one group serves every kamikaze; it is created lazily by the first Awake and then
	/// reused.
	/// </summary>
	private static Updater.IGroup<KamikazeController> _UpdaterGroup = null;
	#endregion

	#region EnemyController overrides
	protected override void Awake() {
		// Returning early stops a second element state from being registered when Awake is called
		// again.
		if(awaked == true) {
			return;
		}

		if(_UpdaterGroup == null) {
			_UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<KamikazeController>();
		}

		_UpdaterElementState = _UpdaterGroup.CreateElementState(this);

		base.Awake();
	}

	public override void Init(bool gameLoading, Hive hive, NavigationManager navigationManager, StructurePriority structurePriority, EnemySettings enemySettings, BulletSettings bulletSettings, GamePlayerSettings.Difficulty difficulty) {
		base.Init(gameLoading, hive, navigationManager, structurePriority, enemySettings, bulletSettings, difficulty);

		// A reinitialised instance that still has the effect shown gets the hide event; otherwise
		// nothing fires.
		HideBackEffect();
	}

	protected override void Update_State(float deltaTime) {
		base.Update_State(deltaTime);

		bool shouldShowBackEffect = false;
		// Parsed as (state == State.Dead) == false, so any living enemy with its target in range
		// shows the effect.
		if(state == State.Dead == false && targetStructureInRange == true) {
			shouldShowBackEffect = true;
		}

		if( shouldShowBackEffect == false && isTargetable == true && isSpawned == true ) {
			if( state == State.GoingForStructure || state == State.Attacking ) {
				if( luredIntoTrap == false && isWandering == false ) {
					bool canAttackTarget = targetStructure && targetStructure.CanBeAttacked();
					// For example, with the default of 20 and a remaining distance of 15, the
					// effect shows; it never shows while a path is still pending.
					if( canAttackTarget == true && characterMover.pathPending == false && characterMover.isMovingToDestination == true && characterMover.remainingDistance <= distanceShowBackEffect ) {
						shouldShowBackEffect = true;
					}
				}
			}
		}

		if(shouldShowBackEffect == true) {
			ShowBackEffect();
		}
		else {
			HideBackEffect();
		}
	}

	protected override void HitStructure(StructureController structure) {
		if(structure != null) {
			structure.StructureAttacked(this);
		}

		// Any death handling that runs inside SetHealthValue sees the flag as false; it is
		// restored straight afterwards.
		if(IsAlive() == true) {
			_killedByPlayer = false;
			SetHealthValue(0.0f);
			_killedByPlayer = true;
		}
	}

	protected override void OnDied() {
		HideBackEffect();

		// Skips an enemy that is already dead, so Die runs only once.
		if (state != State.Dead) {
			base.HitStructure(null);
			Die(_killedByPlayer, true);
		}
	}
	#endregion
	
	#region Private functions
	private void ShowBackEffect() {
		if(_backEffectShown == false) {
			_backEffectShown = true;

			if(onShowBackEffect != null) {
				onShowBackEffect.Invoke();
			}
		}
	}

	private void HideBackEffect() {
		if(_backEffectShown == true) {
			_backEffectShown = false;

			if(onHideBackEffect != null) {
				onHideBackEffect.Invoke();
			}
		}
	}
	#endregion
}
