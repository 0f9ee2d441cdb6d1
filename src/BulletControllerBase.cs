/*
 * Provides the pooled bullet core shared by the beam, projectile and shot variants. Awake caches
 * the damage area and damagers, Init binds a shooter and snaps to its spawn point, and subclasses
 * call OnHit. OnHit asks the damage area to fill victimHits, lets each damager apply damage,
 * reports victims with a positive ratio to the shooter and then clears the list. Deactivation
 * returns the bullet at once, or defers through a coroutine while OnHit is running. OnDisable
 * resets per-shot state for pool reuse, and SaveGame/LoadGame persist source, spawn index and
 * angle before calling subclass hooks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Extensions.UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(BulletDamageAreaBase))]
public abstract class BulletControllerBase : PooledMonoBehaviour, ISaveLoad {
	private Transform _SpawnPoint;
	private BulletDamageAreaBase _damageArea;
	private BulletDamager[] _damagers;

	/// <summary>
	/// True only while OnHit is applying damage; Deactivate checks it so the bullet is not returned
	/// in the middle of a hit.
	/// </summary>
	private bool damaging;

	#region Game Save

	/// <summary>
	/// Only true for specific shooter types that do not deactivate their bullets together with them. This is not a stable interface - may change.
	/// </summary>
	public abstract bool deactivateWithOwner { get; }

	/// <summary>
	/// Passed to IShooter.GetSpawnPoint; reset to 1 on disable so a reused bullet starts from the
	/// default index.
	/// </summary>
	protected int _spawnIndex = 1;

	public event System.Action<BulletControllerBase> OnBulletDisable;

	/// <summary>
	/// Scratch list filled by the damage area during OnHit, or seeded by subclasses beforehand;
	/// cleared after each hit and on disable.
	/// </summary>
	protected List<VictimHit> victimHits = new List<VictimHit>();

	

	#region properties
	public IShooter source { get; private set; }
	public int SpawnIndex {
		set {
			_spawnIndex = value;
		}
	}

	/// <summary>
	/// Resolved lazily from the source and cached; Init and OnDisable clear the cache so the next
	/// source's point is looked up. Null when there is no source.
	/// </summary>
	protected Transform SpawnPoint {
		get {
			if (source.IsNull()) return null;
			if (_SpawnPoint == null) _SpawnPoint = source.GetSpawnPoint(_spawnIndex);
			return _SpawnPoint;
		}
	}

	/// <summary>
	/// Falls back to GetComponents until Awake has cached the array; damageArea below does the
	/// same.
	/// </summary>
	public IEnumerable<BulletDamager> damagers {
		get {
			return _damagers == null || _damagers.Length == 0 ? GetComponents<BulletDamager>() : _damagers;
		}
	}

	public BulletDamageAreaBase damageArea {
		get {
			return _damageArea == null ? GetComponent<BulletDamageAreaBase>() : _damageArea;
		}
	}

	public virtual float maxHits {
		get {
			return 1;
		}
	}

	/// <summary>
	/// Upper bound on damage per bullet: a beam with 4 checks and damagers of 10 and 5 gives 4 × 15
	/// = 60.
	/// </summary>
	public float maxDamage {
		get {
			return maxHits * damagers.Sum(damager => damager.damage.amount);
		}
	}

	public struct VictimHit
	{
		public IHealth victim;
		public float ratio;
		
		public VictimHit(IHealth victim) {
			this.victim = victim;
			this.ratio = 1;	
		}

		public VictimHit(IHealth victim, float ratio) {
			this.victim = victim;
			// Negative ratios become 0, so such victims are dropped by OnHit's positive-ratio
			// filter.
			this.ratio = Mathf.Max(0, ratio);
		}
	}

	public virtual float verticalAngleOffset {
		get {
			return 0;
		}
		set {
			
		}
	}
		
	#endregion
	/// <summary>
	/// Guarded by awaked because Init also calls Awake, so caching runs once whichever call comes
	/// first.
	/// </summary>
	protected virtual void Awake() {
		if(awaked) return;
		awaked = true;
		_damageArea = damageArea;
		_damagers = damagers.ToArray();
	}

	public virtual void Init(BulletSettings settings, IShooter source, ITargetable target) {
		Awake();
		this.source = source;
		// Clearing the cache before reading SpawnPoint forces a lookup against the new source.
		_SpawnPoint = null;

		if (SpawnPoint != null) {
			transform.position = SpawnPoint.position;
			transform.rotation = SpawnPoint.rotation;
		}
	}

	protected bool awaked;

	protected virtual void OnDisable() {
		source = null;
		_SpawnPoint = null;
		_spawnIndex = 1;
		_destroyOnLoad = false;
		victimHits.Clear();
		if(OnBulletDisable != null) OnBulletDisable(this);
	}

	protected virtual void OnEnable() {}
	#endregion

	protected bool OnHit(RaycastHit hit) {
		_damageArea.FindVictims(hit, victimHits);
		damaging = true;
		foreach(var damager in _damagers) {
			damager.DamageVictims(victimHits, source);
		}

		// Deferred query: it is consumed by the shooter and by Any() before victimHits.Clear,
		// after which it would yield nothing.
		IEnumerable<IHealth> victimsWithPositiveDamage = victimHits.Where(x => x.ratio > 0).Select(x => x.victim);
		if (!source.IsNull()) {
			source.HandleVictimsHit(victimsWithPositiveDamage);
		}

		var anyVictims = victimsWithPositiveDamage.Any();
		
		
		victimHits.Clear();
		damaging = false;
		return anyVictims;
	}

	public virtual void Deactivate() {
		// While damaging, deactivation is pushed into a zero-delay coroutine; otherwise the source
		// is notified and Destroy() runs at once.
		if(!damaging) {
			if (!source.IsNull()) {
				source.BulletDeactivated(this);
			}

			Destroy();
		} else {
			DeactivateAfter(0);
		}
	}

	public virtual void DeactivateAfter(float time) {
		StartCoroutine(DeactivateAfterInternal(time));
	}

	IEnumerator DeactivateAfterInternal(float time) {
		if (!source.IsNull()) {
			source.BulletDeactivated(this);
		}
		// Marks the bullet to be skipped on load while it waits; after the delay it also waits on
		// WaitWhileLoadingSaving before calling Deactivate.
		_destroyOnLoad = true;
		yield return new WaitForSeconds(time);
		yield return new WaitWhileLoadingSaving();
		Deactivate();
	}

	#region Game Save
	protected bool _destroyOnLoad;
	public bool SkipOnLoad() {
		// A bullet waiting to be deactivated, or an inactive one, is not restored on load.
		return _destroyOnLoad || !gameObject.activeSelf;
	}

	public void SaveGame(ISaveLoadContext ctx) {
		// Normalises a source that IsNull reports as null before it is written.
		if(source.IsNull()) source = null;
		ctx.Prefab(name);

		if(SkipOnLoad()) {
			// The second flag is true only for Volcano, MeteorManager or MoleEsterController
			// sources.
			ctx.SkipOnLoad(true, source is Volcano || source is MeteorManager || source is MoleEsterController);
			return;
		}

		ctx.Custom("source", source);
		ctx.Custom("_spawnIndex", _spawnIndex);
		ctx.Custom("verticalAngleOffset", verticalAngleOffset);

		SaveGameInternal(ctx);
	}

	public void LoadGame(ISaveLoadContext ctx) {
		source = ctx.Custom<IShooter>("source", source);
		_spawnIndex = (int)ctx.Custom("_spawnIndex");
		verticalAngleOffset = (float)ctx.Custom("verticalAngleOffset");

		LoadGameInternal(ctx);
	}

	protected virtual void SaveGameInternal(ISaveLoadContext ctx) {}

	protected virtual void LoadGameInternal(ISaveLoadContext ctx) {}

	public virtual void OnLoadFinished() {		
		gameObject.SetActive(true);		
	}
	#endregion
}
