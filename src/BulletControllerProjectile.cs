/*
 * Flies a projectile through its EffectSettings component, homing on a target or following a move
 * vector, or hands flight to a BulletCurveMoverProjectile when one is present. A CollisionEnter
 * event drives the hit: OnHit damages victims, the looping sound stops and the bullet deactivates
 * after a delay, while handlers added in Awake play hit sounds and spawn a decal. Each update
 * follows the live target and, if it is lost before impact, retargets to a dummy at the last known
 * position. Save and load persist target, mover and flight data, and OnLoadFinished rebuilds the
 * effect's target.
 */
using UnityEngine;
using AL.SoundManager;
using static Updater;
using Extensions.UnityEngine;

[RequireComponent(typeof(EffectSettings))]
public class BulletControllerProjectile : BulletControllerBase, Updater.IElement {

	[SerializeField] [Header("Projectile Sounds")] private AudioClip _onFireSound;
	public string onFireSound { get { return (_onFireSound == null ? null : _onFireSound.name); } }

	[SerializeField] private AudioClip _activeSound;
	public string activeSound { get { return (_activeSound == null ? null : _activeSound.name); } }

	[SerializeField] private AudioClip _onHitSound;
	public string onHitSound { get { return (_onHitSound == null ? null : _onHitSound.name); } }

	[SerializeField] private AudioClip _onHitSound2;
	public string onHitSound2 { get { return (_onHitSound2 == null ? null : _onHitSound2.name); } }

	[SerializeField] [Header("Decals")] private GameObject _onHitDecalPrefab;

	[SerializeField] [Tooltip("Time after hit after which the bullet will be deactivated and returned to the pool")]
	private float deactivateTimeDelay = 1.5f;

	[SerializeField] private float _decalScale = 1;

	private AudioSource _ActiveAudioSource; //play sound to the loop

	public override bool deactivateWithOwner {
		get {
			return false;
		}
	}

	public override float verticalAngleOffset {
		get {
			return _verticalAngleOffset;
		}
		set {
			_verticalAngleOffset = value;
		}
	}


	#region Data from settings

	EffectSettings effectSettings;
	ProjectileCollisionBehaviour projectileCollisionBehaviour;

	BulletCurveMoverProjectile mover;

	/// <summary>
	/// Homing target; kept null when a mover handles flight.
	/// </summary>
	ITargetable target;
	/// <summary>
	/// Last known aim position, used to place the dummy when the target disappears.
	/// </summary>
	Vector3 targetPosition;

	TargetDummy targetDummy;

	/// <summary>
	/// Set on collision so a target lost after impact does not spawn a dummy.
	/// </summary>
	bool _didHit;

	#endregion
	
	#region MonoBehaviour

	private float _verticalAngleOffset;
	
	static IGroup<BulletControllerProjectile> _UpdaterGroup;
	IElementState<BulletControllerProjectile> _UpdaterElementState;
	
	protected override void Awake() {
		if (awaked) return;
		base.Awake();
		if (_UpdaterGroup == null) _UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<BulletControllerProjectile>();
		_UpdaterElementState = _UpdaterGroup.CreateElementState(this);

		SetReferences();

		// Added in Awake, which runs once per instance, so pooled reuse does not stack handlers;
		// they run after the damage handler added in SetReferences.
		if (onHitSound != null) {
			effectSettings.CollisionEnter += (sender, e) => {
				SoundManager.instance.PlaySoundEffect(onHitSound, transform.position);
			};
		}

		if (onHitSound2 != null) {
			effectSettings.CollisionEnter += (sender, e) => {
				SoundManager.instance.PlaySoundEffect(onHitSound2, transform.position);
			};
		}

		if (_onHitDecalPrefab != null) {
			effectSettings.CollisionEnter += (sender, e) => {
				if (e != null) DecalSpawner.Spawn(_onHitDecalPrefab, e.Hit.point, _decalScale, 10);
			};
		}
	}

	public override void Init(BulletSettings settings, IShooter source, ITargetable target) {
		base.Init(settings, source, target);

		_didHit = false;
		// Without settings the effect keeps its current layer mask.
		if (settings != null) {
			effectSettings.LayerMask = settings.hitLayerMask;
		}

		// With no mover, EffectSettings flies the projectile and homes on the target's aim point;
		// with a mover, the controller keeps no target and the mover receives spawn point, target
		// and vertical angle.
		if (mover == null) {
			this.target = target;
			// targetPosition is tracked only when the effect homes rather than following a move
			// vector.
			if (!effectSettings.UseMoveVector && !target.IsNull()) {
				targetPosition = target.aimTarget.transform.position;
			}

			if (!target.IsNull() && !source.IsNull()) {
				effectSettings.Target = target.aimTarget.gameObject;
				effectSettings.MoveVector = SpawnPoint.forward;
			}
		} else {
			this.target = null;
			mover.Init(this, SpawnPoint, target, _verticalAngleOffset);
		}
	}
	
	protected override void OnEnable() {
		_UpdaterElementState.Enabled = true;
		base.OnEnable();

		// start fire sound
		if (onFireSound != null)
			SoundManager.instance.PlaySoundEffect(onFireSound, transform.position);

		// start projectile active sound
		if (activeSound != null && !_gameLoading)
			_ActiveAudioSource = SoundManager.instance.PlaySoundEffectReference(activeSound, transform, true);
	}

	protected override void OnDisable() {
		_UpdaterElementState.Enabled = false;
		// The dummy is destroyed before the bullet returns to the pool.
		if (targetDummy != null) {
			DestroyTargetDummy();
		}
		_didHit = false;
		base.OnDisable();
		// Clears effect targeting so a reused projectile starts with no stale target or direction.
		effectSettings.Target = null;
		effectSettings.MoveVector = Vector3.zero;

		StopActiveSound();
		// The loading flag lasts until the bullet is disabled.
		_gameLoading = false;
	}	

	public void UpdaterUpdate(Updater.Time time){		
		// Only homing flight without a mover needs tracking.
		if (mover == null && !effectSettings.UseMoveVector) {
			if (!target.IsNull()) { //target is not null - set position from target
				targetPosition = target.aimTarget.transform.position;
			} else if (targetDummy == null && !_didHit) {
				CreateTargetDummy(targetPosition);
				effectSettings.Target = targetDummy.gameObject;

				if (projectileCollisionBehaviour == null) projectileCollisionBehaviour = GetComponentInChildren<ProjectileCollisionBehaviour>();
				if (projectileCollisionBehaviour != null) {
					// Toggling the component runs its OnDisable and OnEnable, so it restarts
					// against the new target.
					projectileCollisionBehaviour.enabled = false;
					projectileCollisionBehaviour.enabled = true;
				}
			}
		}
	}

	public void UpdaterLateUpdate(Updater.Time time){		
	}
	#endregion
	
	private void StopActiveSound() {
		// stop projectile active sound
		if (SoundManager.instanceExists && _ActiveAudioSource != null) {
			SoundManager.instance.StopSoundEffect(_ActiveAudioSource);
			_ActiveAudioSource = null;
		}
	}
	
	private void SetReferences() {
		// Runs its body only on the first call, so the collision handler is not added twice even
		// though LoadGameInternal calls it again.
		if (effectSettings == null) {
			effectSettings = GetComponent<EffectSettings>();
			// During a load the mover comes from the save instead of this lookup.
			if (!_gameLoading) mover = GetComponent<BulletCurveMoverProjectile>();
			
			effectSettings.InstanceBehaviour = EffectSettings.DeactivationEnum.Nothing;
			effectSettings.CollisionEnter += EffectSettings_CollisionEnter;
		}
	}
	
	private void SetEvents() {
	}

	private void CreateTargetDummy(Vector3 position) {
		if (targetDummy == null) {
			GameObject tempDummy = new GameObject("BulletControllerProjectileTargetDummy"); //create target dummy
			// Parented to the bullet's parent rather than the bullet, so the dummy stays put while
			// the projectile moves.
			tempDummy.transform.SetParent(transform.parent, false);
			targetDummy = tempDummy.AddComponent<TargetDummy>();
		}
		targetDummy.transform.position = position;
	}

	private void DestroyTargetDummy() {
		if (targetDummy != null) {
			Destroy(targetDummy.gameObject);
			targetDummy = null;
		}
	}

	void EffectSettings_CollisionEnter (object sender, CollisionInfo info)
	{
		_didHit = true;

		// A zero hit point is treated as no surface hit: the target itself is added as a
		// full-ratio victim and the projectile's position becomes the hit point.
		if (info.Hit.point != Vector3.zero) {
			OnHit(info.Hit);
		} else {
			if (!target.IsNull() && target.IsAlive()) {
				victimHits.Add(new VictimHit((IHealth)target));
			}
			info.Hit.point = transform.position;
			OnHit(info.Hit);
		}

		StopActiveSound();
		
		// The bullet stays active for deactivateTimeDelay seconds after impact before it is
		// returned.
		DeactivateAfter(deactivateTimeDelay);
	}
	
	protected override void SaveGameInternal(ISaveLoadContext ctx) {
		// Collapses a target that IsNull reports as null so it is saved as null.
		if (target.IsNull()) target = null;
		base.SaveGameInternal(ctx);
		ctx.Custom("_verticalAngleOffset", _verticalAngleOffset);
		ctx.Custom("mover", mover);
		ctx.Custom("target", target);
		ctx.Custom("targetPosition", targetPosition);
		ctx.Custom("moveVector", effectSettings.MoveVector);
		ctx.Custom("layerMask", effectSettings.LayerMask.value);
	}

	private bool _gameLoading;
	
	protected override void LoadGameInternal(ISaveLoadContext ctx) {
		// Set first so that re-enabling the restored bullet skips the active sound and
		// SetReferences keeps the loaded mover.
		_gameLoading = true;
		base.LoadGameInternal(ctx);
		_verticalAngleOffset = (float)ctx.Custom("_verticalAngleOffset");
		mover = (BulletCurveMoverProjectile)ctx.Custom("mover", mover);
		target = (ITargetable)ctx.Custom("target", target);
		targetPosition = (Vector3)ctx.Custom("targetPosition");		
		SetReferences();
		effectSettings.MoveVector = (Vector3)ctx.Custom("moveVector");
		effectSettings.LayerMask.value = (int)ctx.Custom("layerMask");
	}
	
	public override void OnLoadFinished() {
		// A restored target is reattached; otherwise a homing projectile without a mover gets a
		// dummy at the saved position.
		if (target != null) { // component enabled but target was not reinitialized yet
			effectSettings.Target = target.aimTarget.gameObject;
		} else if (mover == null && !effectSettings.UseMoveVector) {
			CreateTargetDummy(targetPosition);
			effectSettings.Target = targetDummy.gameObject;
		}
		base.OnLoadFinished();
	}
	
}
