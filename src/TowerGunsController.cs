/*
 * Runs a ground tower's gun loop: picks a target from the attack-range priority list, turns the
 * targeting joints toward it, and fires by setting animator triggers whose bullet spawns happen in
 * OnAnimationFire. Range enter/exit, death and level callbacks feed TowerTargetPriorityList, and
 * SetTargetAndChangeState turns its head entry into moves through the Idle, Aim and Fire
 * substates. Aim becomes Fire only when the joints group reports a lock. Fire runs throttled
 * raycast checks from the bullet spawn points. Timers are shared fields that are counted down in
 * UpdaterUpdate and zeroed to force an early refresh. The whole state is saved, and after a load
 * the range list is revalidated by distance until physics reports catch up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions.UnityEngine;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

public class TowerGunsController : TowerController, IShooter, Updater.IElement, ISaveLoad
{
	private float fireInterval;

	protected const string ANIM_STATE_AIM_NAME = "Aiming";
	protected const string ANIM_STATE_FIRE_NAME = "Fire";
	private const string ANIM_AIMING_NAME = "aiming";
	private const string ANIM_FIRING_NAME = "firing";
	private const string ANIM_FIRE_NAME = "fire";

	/// <summary>
	/// Hashes are computed once per type so animator calls compare ints instead of hashing strings
	/// each frame.
	/// </summary>
	protected static int animStateAimID = Animator.StringToHash(ANIM_STATE_AIM_NAME);
	protected static int animStateFireID = Animator.StringToHash(ANIM_STATE_FIRE_NAME);

	private static int animAimingID = Animator.StringToHash(ANIM_AIMING_NAME);
	private static int animFiringID = Animator.StringToHash(ANIM_FIRING_NAME);
	private static int animFireID = Animator.StringToHash(ANIM_FIRE_NAME);

	[Serializable]
	public class GunsLevelData : TowerController.LevelData
	{
		/// <summary>
		/// Filled in Awake from attackRangeCloseRadius; as a property rather than a field it is not
		/// serialized by Unity. For example, a radius of 3 stores 9.
		/// </summary>
		public float sqrAttackRangeCloseRadius { get; set; }
		
		/// <summary>
		/// Reports the bullet prefab's maxDamage, or 0 when a level has no prefab.
		/// </summary>
		public override float maxDamage 
		{
			get 
			{
				if (bulletPrefab != null)
					return bulletPrefab.maxDamage;

				return 0;
			}
		}
		
		[Header("Guns")]
		[Tooltip("Bullet prefab")]
		public BulletControllerBase bulletPrefab;
		[Tooltip("Fire range too close")]
		public float attackRangeCloseRadius;
		/// <summary>
		/// When true, a tower that switches or loses its target calls DeactivateBullet on the last
		/// bullet it spawned.
		/// </summary>
		public bool deactivateBulletWhenTargetLost = true;
		/// <summary>
		/// Passed to SetAngularSpeedFromRatio while a spawned bullet has deactivateWithOwner set;
		/// BulletDeactivated restores the normal speed.
		/// </summary>
		[Tooltip("Altered angular speed for towers with bullets connected to them.")]
		public float firingAngularSpeedRatio = 1;
	}
	
	[FormerlySerializedAs("levels"), Header("Tower")]
	[SerializeField]
	private List<GunsLevelData> _levels;
	private enum GroundSubstate
	{
		Idle,
		Aim,
		Fire,
	}
	/// <summary>
	/// Changed only through SetGroundSubstate, so the animator flags and aiming stay in step with
	/// it.
	/// </summary>
	private GroundSubstate 	groundSubstate;
	[Header("Aiming")]
	public TowerTargetPriorityStrategy targetPriorityStrategy;
	/// <summary>
	/// When set, the tower layer bits are cleared from the line-of-sight raycast mask, so other
	/// towers do not block the shot.
	/// </summary>
	public bool raycastIgnoreTowers;

	private BulletSettings bulletSettings;
	private TowerTargetPriorityList targetPriorityInAttackRange;
	private JointsGroup targetingJointsGroup;
	/** Target that can be shot. When not null, tower is in Ground state. */
	private ITargetable currentTarget;
	/// <summary>
	/// Seconds left until the priority list is re-evaluated; zero or less means the next
	/// UpdaterUpdate does it.
	/// </summary>
	private float timeToNextTargetPriorityUpdate;
	/// <summary>
	/// Throttles the raycast in CanFireAtTarget to at most once per
	/// CAN_FIRE_AT_TARGET_UPDATE_INTERVAL; it is shared by UpdaterUpdate and OnAnimationFire.
	/// </summary>
	private float timeToNextCanFireAtTargetUpdate;
	private const float TARGET_PRIORITY_UPDATE_INTERVAL = 0.5f;
	private const float CAN_FIRE_AT_TARGET_UPDATE_INTERVAL = 0.5f;
	/// <summary>
	/// Keeps counting down while not firing, so the first shot after a fresh lock can come at once;
	/// after a shot it is reset to fireInterval with no catch-up for missed time.
	/// </summary>
	private float timeToNextFire;
	private bool canFireAtTarget;
	/// <summary>
	/// Tracked so the tower can deactivate the bullet and restore the joints' angular speed.
	/// BulletDeactivated clears it.
	/// </summary>
	private BulletControllerBase lastSpawnedBullet;
	/// <summary>
	/// Null when there is no PoolManager or no bullet prefab; OnAnimationFire then instantiates
	/// bullets directly.
	/// </summary>
	private Pool bulletPool;
	
	/// <summary>
	/// Static and shared by every instance; the first Awake creates it.
	/// </summary>
	private static Updater.IGroup<TowerGunsController> _UpdaterGroup = null;
	private Updater.IElementState<TowerGunsController> _UpdaterElementState;
	/// <summary>
	/// Indexes by the current level, so level must be a valid index into _levels.
	/// </summary>
	private GunsLevelData _levelData { get { return _levels[level]; } }
	
	#region Updater.IElement implementation
	/// <summary>
	/// Runs only while the updater element is enabled, which OnEnable and OnDisable control.
	/// </summary>
	public void UpdaterUpdate(Updater.Time time)
	{
		timeToNextTargetPriorityUpdate -= time.deltaTime;
		timeToNextFire -= time.deltaTime;

		// Every half second, and on any queued refresh, the list is updated and its first entry
		// becomes the target. SetTargetAndChangeState ignores a target that has not changed.
		if (timeToNextTargetPriorityUpdate <= 0)
		{
			timeToNextTargetPriorityUpdate = TARGET_PRIORITY_UPDATE_INTERVAL;
			AttackRangeUpdate();
			SetTargetAndChangeState(targetPriorityInAttackRange.first);
		}

		switch (groundSubstate)
		{
		case GroundSubstate.Idle:
			break;
		case GroundSubstate.Aim:
			break;
		case GroundSubstate.Fire:
			// The line-of-sight check is only refreshed while firing. In Idle and Aim the joints
			// group drives progress through its lock callback.
			timeToNextCanFireAtTargetUpdate -= time.deltaTime;
			if (timeToNextCanFireAtTargetUpdate <= 0)
			{
				timeToNextCanFireAtTargetUpdate = CAN_FIRE_AT_TARGET_UPDATE_INTERVAL;
				canFireAtTarget = CanFireAtTarget(true);
			}
			
			if (canFireAtTarget)
			{
				if (timeToNextFire <= 0)
				{
					// Fire only sets the animator trigger. Bullets come from OnAnimationFire,
					// which is given a spawn index.
					timeToNextFire = fireInterval;
					Fire();
				}
			}
			else
			{
				// A live target that can't be hit is marked unreachable so the refreshed list can
				// offer another one. A dead or missing target just takes the next head.
				if (currentTarget != null && currentTarget.IsAlive())
				{
					targetPriorityInAttackRange.SetTargetUnreachable(currentTarget);
					AttackRangeUpdate();
					SetTargetAndChangeState(targetPriorityInAttackRange.first);
				}
				else
					SetTargetAndChangeState(targetPriorityInAttackRange.first);
					
			}
			break;
		}
	}

	public void UpdaterLateUpdate(Updater.Time time)
	{
	}
	#endregion

	#region TowerController implementation

	/// <summary>
	/// Exposes the serialized list as base LevelData. nextLevelData is null at maxLevel.
	/// </summary>
	public override IEnumerable<TowerController.LevelData> levels { get { return _levels.Cast<TowerController.LevelData>();}}
	public override TowerController.LevelData levelData { get { return _levels[level];}}
	public override TowerController.LevelData nextLevelData { get { return level < maxLevel ? _levels[level + 1] : null; }}

	#endregion

	#region MonoBehaviour

	protected override void Awake()
	{
		// Guards against running twice; Awake can be reached again through this check.
		if (awaked)
			return;
		base.Awake();

		//UPDATER && UPDATERGROUP
		if (_UpdaterGroup == null)
			_UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<TowerGunsController>();
		// Every instance gets its own element state in the shared group. OnEnable and OnDisable
		// dereference it, so it must exist before they run.
		if (_UpdaterGroup != null)
			_UpdaterElementState = _UpdaterGroup.CreateElementState(this);

		// Each level gets its list index and a squared close radius, so later range checks need no
		// square root.
		int levelIx = 0;
		foreach (var item in _levels)
		{
			item.level = levelIx;
			item.sqrAttackRangeCloseRadius = item.attackRangeCloseRadius*item.attackRangeCloseRadius;
			levelIx++;
		}
		
		targetingJointsGroup = new JointsGroup(gameObject);
		targetingJointsGroup.isTargetLockedChanged += OnTargetingJointsGroupIsTargetLockedChanged;
		
		// The strategy is read here once, so changing targetPriorityStrategy later has no effect
		// on this instance.
		this.targetPriorityInAttackRange = TowerTargetPriorityListFactory.Create(this.targetPriorityStrategy, this);
		
		OnSpawn();
	}

	/// <summary>
	/// Left empty; spawners must call the overload that also takes BulletSettings, because raycasts
	/// and bullet Init both read bulletSettings.
	/// </summary>
	public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
	{
		// Overloaded by: Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, BulletSettings bulletSettings, bool isBeingPrinted)
	}
	
	public void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, BulletSettings bulletSettings, bool isBeingPrinted)
	{
		base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);

		this.bulletSettings = bulletSettings;

		// On a load the restored timers and target are kept; a fresh placement resets them through
		// OnSpawn.
		if (!gameLoading)
			OnSpawn();
	}
	
	private void OnEnable()
	{
		_UpdaterElementState.Enabled = true;
	}
	
	private void OnDisable()
	{
		_UpdaterElementState.Enabled = false;
	}
	
	/// <summary>
	/// Resets targeting to Idle with an empty list and no target.
	/// </summary>
	protected void OnSpawn()
	{
		currentTarget = null;
		canFireAtTarget = false;
		targetPriorityInAttackRange.Clear();
		// A random first delay in [0, 0.5) seconds spreads the list refreshes of towers spawned
		// together over different frames.
		timeToNextTargetPriorityUpdate = Random.Range(0, TARGET_PRIORITY_UPDATE_INTERVAL);
		timeToNextCanFireAtTargetUpdate = 0;
		timeToNextFire = 0;
		groundSubstate = GroundSubstate.Idle;
	}
	
	protected override void Start()
	{
		base.Start();
		
		// Disabling the component also disables the updater element through OnDisable, so a tower
		// that is not on the ground never runs UpdaterUpdate.
		enabled = IsOnGround();
	}

	#endregion
	
	protected override ModelUpgradeManager.EOptions ModelUpgradeManagerOptions()
	{
		return ModelUpgradeManager.EOptions.BulletSpawns;
	}

	public override void PrefabInitializeLevels(TowerSettings towerSettings)
	{
		base.PrefabInitializeLevels(towerSettings);
	}
	
	/// <summary>
	/// Dropping the target sends an operational, non-upgrading tower to Idle; an upgrading tower is
	/// forced to Idle by SetTargetAndChangeState anyway.
	/// </summary>
	protected override void OnUpgradeStart(bool loading)
	{
		base.OnUpgradeStart(loading);
		
		// Never would be called if !loading because first upgrade is at 100%.
		if (!loading)
			SetTargetAndChangeState(null);
	}

	protected override void OnUpgradeDone()
	{
		base.OnUpgradeDone();
		
		// Zeroing the timer makes the next UpdaterUpdate pick a target again, which takes the
		// tower out of Idle.
		QueueTargetPriorityUpdate();
	}

	protected override void OnLevelChanged(int level)
	{
		// Pools are looked up per scene and per bullet prefab, so a level with a different prefab
		// gets a different pool.
		if (PoolManager.instanceExists && _levels[level].bulletPrefab != null)
			bulletPool = PoolManager.instance.GetPool(gameObject.scene, _levels[level].bulletPrefab.gameObject);
		else
			bulletPool = null;
		fireInterval = _levels[level].fireInterval;
		// The close radius is handed to the list in squared form, matching what Awake computed.
		this.targetPriorityInAttackRange.towerSqrAttackRangeCloseRadius = _levels[level].sqrAttackRangeCloseRadius;
		// Max vertical distance.
		targetingJointsGroup.maxVerticalAngleOffsetDistance = this.levelData.attackRangeRadius;
	}

	/// <summary>
	/// The only entry point for target changes. It stores the target even when the tower can't act,
	/// so a later refresh sees it as unchanged.
	/// </summary>
	private void SetTargetAndChangeState(ITargetable newTarget)
	{
		// previousTarget is compared by reference. A new target zeroes the line-of-sight timer, so
		// the next check runs on the next tick. A tower that is not operational or is upgrading
		// drops from Aim or Fire to Idle.
		ITargetable previousTarget = currentTarget;
		currentTarget = newTarget;
		
		// If tower is operational, aim to targets.
		if (isOperational && !isUpgrading)
		{
			switch (groundSubstate)
			{
			case GroundSubstate.Idle:
				// Aim.
				if (currentTarget != null)
					SetGroundSubstate(GroundSubstate.Aim);
				// Continue on Idle otherwise.
				break;
				
			case GroundSubstate.Aim:
				// Start (or keep) aiming.
				if (currentTarget != null)
				{
					// StartAiming is called again only for a different target, so an unchanged
					// target does not restart the joints group's aim.
					if (currentTarget != previousTarget)
						// Keep aiming, target has changed...
						StartAiming(currentTarget);
					// ... else, keep aiming.
				}
				// Idle if there are no enemies nearby.
				else
					SetGroundSubstate(GroundSubstate.Idle);
				break;

			case GroundSubstate.Fire:
				// Start (or keep) aiming.
				if (currentTarget != null)
				{
					if (currentTarget != previousTarget) 
					{
						// Switching targets mid-fire can cut off the last bullet, depending on the
						// level's setting.
						if (_levelData.deactivateBulletWhenTargetLost)
							DeactivateBullet();
						// Keep firing, target has changed...
						StartAiming(currentTarget);
					}
					// ... else, keep aiming.
				}
				// Idle if there are no enemies nearby.
				else
					SetGroundSubstate(GroundSubstate.Idle);
				break;
			}
		}
		// Forcefully change the state it the tower is not operational or it's upgrading (unless it's already idle).
		else if (groundSubstate == GroundSubstate.Aim || groundSubstate == GroundSubstate.Fire)
			SetGroundSubstate(GroundSubstate.Idle);
		
		// If target has changed, queue update for "can fire at target".
		if (currentTarget != null && currentTarget != previousTarget)
			QueueCanFireAtTargetUpdate();
	}
	
	/// <summary>
	/// Applies only the transitions listed: Idle→Aim, Aim→Idle, Aim→Fire, Fire→Idle and Fire→Aim.
	/// Any other request, such as Idle→Fire or Idle→Idle, does nothing.
	/// </summary>
	private void SetGroundSubstate(GroundSubstate newGroundSubstate)
	{
		switch (groundSubstate)
		{
		case GroundSubstate.Idle:
			if (newGroundSubstate == GroundSubstate.Aim)
			{
				groundSubstate = newGroundSubstate;
				
				// Angular speed may still hold a firing ratio from an earlier bullet, so it is
				// reset before aiming starts.
				targetingJointsGroup.ResetAngularSpeed();
				StartAiming(currentTarget);

				// The animator may have been turned off while idle and invisible. It is restarted
				// in the idle state at a random normalized time, and Update(0) applies that pose
				// before the joint rotations are refreshed.
				if (!animator.enabled)
				{
					animator.enabled = true;
					animator.Play(animStateIdleID, 0, Random.Range(0f, 1f));
					animator.Update(0);
					targetingJointsGroup.RefreshRotations();
				}
			}
			break;
			
		case GroundSubstate.Aim:
			if (newGroundSubstate == GroundSubstate.Idle)
			{
				groundSubstate = newGroundSubstate;

				StopAiming();
				
				// The animator is switched off only when the renderer is not visible; a visible
				// tower keeps animating while idle.
				if (!rendererEvents.isVisible)
				{
					animator.Stop();
					animator.enabled = false;
				}
			}
			else if (newGroundSubstate == GroundSubstate.Fire)
			{
				groundSubstate = newGroundSubstate;
				
				// Zeroing the timer makes the Fire branch of UpdaterUpdate run a raycast on the
				// next tick, instead of using a stale canFireAtTarget.
				EnableFiring();
				QueueCanFireAtTargetUpdate();
			}
			break;
			
		case GroundSubstate.Fire:
			if (newGroundSubstate == GroundSubstate.Idle)
			{
				groundSubstate = newGroundSubstate;
				
				DisableFiring();
				StopAiming();
				// Aiming and firing flags are both cleared because Fire can drop straight to Idle.
				if (_levelData.deactivateBulletWhenTargetLost)
					DeactivateBullet();
				QueueCanFireAtTargetUpdate();
				
				if (!rendererEvents.isVisible)
				{
					animator.Stop();
					animator.enabled = false;
				}
			}
			else if (newGroundSubstate == GroundSubstate.Aim)
			{
				groundSubstate = newGroundSubstate;
				
				DisableFiring();
				StartAiming(currentTarget);
				if (_levelData.deactivateBulletWhenTargetLost)
					DeactivateBullet();
				QueueCanFireAtTargetUpdate();
			}
			break;
		}
	}
	
	private void QueueTargetPriorityUpdate()
	{
		timeToNextTargetPriorityUpdate = 0;
	}
	
	private void QueueCanFireAtTargetUpdate()
	{
		timeToNextCanFireAtTargetUpdate = 0;
	}

	/// <summary>
	/// Spawn points are 1-based. With -1, every point from 1 to GetBulletSpawnCount is tried and
	/// the first good ray returns true. With index i, only point i is tried. Without raycast, being
	/// in Fire with a live target is enough.
	/// </summary>
	private bool CanFireAtTarget(bool raycast, int bulletSpawnIndex = -1)
	{
		// Both a Fire substate and a live target are required; otherwise the result is false.
		bool isFiring = isOperational && groundSubstate == GroundSubstate.Fire;
		bool haveTarget = currentTarget != null && currentTarget.IsAlive();
		if (isFiring && haveTarget)
		{
			if (raycast)
			{
				// The layers the bullet damages decide whether a ray hit counts as hitting the
				// target.
				int attackLayer = _levelData.bulletPrefab.damageArea.damageLayerMask;
				Vector3 targetPosition = currentTarget.aimTarget.transform.position;

				// Raycast from spawn point to targetPosition
				bool towerViewsFromTop = (targetingJointsGroup.verticalAngleOffset == 0f);
				// For index 3: start 3, end 2, so the loop runs once with spawnIndex 2 and reads
				// point 3. For -1 with 4 points: start 4, end 0, reading points 1 to 4.
				int start = bulletSpawnIndex;
				int end = bulletSpawnIndex - 1;
				if (bulletSpawnIndex == -1)
				{
					start = modelUpgradeManager.GetBulletSpawnCount();
					end = 0;
				}
				for (int spawnIndex = end; spawnIndex < start; ++spawnIndex)
				{
					Vector3 spawnPoint = modelUpgradeManager.GetBulletSpawnPoint(spawnIndex + 1).position;
					Vector3 raycastDirection = targetPosition - spawnPoint;
					RaycastHit hitInfo;
					// A top-down tower casts the full distance plus 2. Otherwise the ray is half
					// the distance, capped at 10. At 30 units it checks only 10 units near the
					// muzzle; at 8 units it checks 4.
					bool hit = Physics.Raycast(spawnPoint, 
					                           raycastDirection.normalized, 
					                           out hitInfo,
					                           (!towerViewsFromTop) ? Mathf.Min(((raycastDirection.magnitude)/2), 10f) : raycastDirection.magnitude + 2f,
					           				   (!raycastIgnoreTowers) ? (int)bulletSettings.hitLayerMask : ((int)bulletSettings.hitLayerMask & ~WorldUtils.TowerLayerMask),
					                           QueryTriggerInteraction.Collide);
	
					// Top-down, the ray must actually hit an attack-layer collider. Side-on, a
					// clear ray also counts, and so does a first hit on an attack layer.
					bool hitInfoMeansWeCanHit = (towerViewsFromTop) && (hit && hitInfo.collider != null) && (new Layer(hitInfo.collider.gameObject.layer).mask & attackLayer) != 0 ||
											   (!towerViewsFromTop) && (!hit || hitInfo.collider == null || (new Layer(hitInfo.collider.gameObject.layer).mask & attackLayer) != 0);
	
					if (hitInfoMeansWeCanHit)
					{
						return true;
					}
				}
			}
			else
				return true;
		}
		return false;
	}
	
	private void StartAiming(ITargetable target)
	{
		targetingJointsGroup.StartAim(target);
		EnableAiming();
	}
	
	private void StopAiming()
	{
		targetingJointsGroup.StopAim();
		DisableAiming();
	}
	
	private void EnableAiming()
	{
		if (!animator.GetBool(animAimingID))
			animator.SetBool(animAimingID, true);
	}
	
	private void DisableAiming()
	{
		if (animator.GetBool(animAimingID))
			animator.SetBool(animAimingID, false);
	}
	
	private void EnableFiring()
	{
		if (!animator.GetBool(animFiringID))
			animator.SetBool(animFiringID, true);
	}
	
	private void DisableFiring()
	{
		if (animator.GetBool(animFiringID))
			animator.SetBool(animFiringID, false);
	}
	
	private void Fire()
	{
		animator.SetTrigger(animFireID);
	}

	/** For TowerAttackRange */
	
	private void AddTargetToAttackRange(ITargetable target)
	{
		// Dead targets are never added. The died handler is attached only when Add reports a new
		// entry, so a repeated enter does not subscribe twice.
		if (target.IsAlive())
		{
			// While heuristics are on, this records that physics has seen the target again, so
			// distance checks stop deciding for it.
			if (_useAttackRangeHeuristics)
				_heuristicsPhysicsDetected.Add(target);
			
			if (targetPriorityInAttackRange.Add(target))
			{
				target.died += OnTargetDied;
				
				// IsNull also catches destroyed Unity objects, so a list whose head was destroyed
				// is refreshed before its head is read.
				if (Extensions.UnityEngine.ObjectExtensions.IsNull(targetPriorityInAttackRange.first))
					AttackRangeUpdate();
	
				SetTargetAndChangeState(targetPriorityInAttackRange.first);
			}
		}
	}
	
	private void RemoveTargetFromAttackRange(ITargetable target)
	{
		if (_useAttackRangeHeuristics)
			_heuristicsPhysicsDetected.Remove(target);
			
		// The handler is detached and the target re-picked only if the target was actually in the
		// list.
		if (targetPriorityInAttackRange.Remove(target))
		{
			target.died -= OnTargetDied;

			// The refresh is skipped when the list is empty, because then a null head just means
			// Idle.
			if (Extensions.UnityEngine.ObjectExtensions.IsNull(targetPriorityInAttackRange.first) && 0 < targetPriorityInAttackRange.Count())
				AttackRangeUpdate();
			
			SetTargetAndChangeState(targetPriorityInAttackRange.first);
		}
	}
	
	private void RemoveAllTargetsFromAttackRange()
	{
		// Handlers are detached before Clear, since the list is the only record of which targets
		// were subscribed.
		foreach (var item in targetPriorityInAttackRange.list)
			item.Targetable.died -= OnTargetDied;
		
		targetPriorityInAttackRange.Clear();
		
		SetTargetAndChangeState(null);
	}

	/** End for TowerAttackRange */
	
	/** TowerController callbacks */
	
	protected override void OnAttackRangeEnter(ITargetable target)
	{
		// Range events are ignored once the tower is dead, and OnDied has already cleared the list
		// by then.
		if (IsAlive())
			AddTargetToAttackRange(target);
	}
	
	protected override void OnAttackRangeExit(ITargetable target)
	{
		if (IsAlive())
			RemoveTargetFromAttackRange(target);
	}
	
	private void OnTargetDied(IHealth targetIHealth)
	{
		if (IsAlive())
		{
			// The died event carries an IHealth; subscribers are only added from ITargetable
			// entries, so the cast back is what the list holds.
			ITargetable target = (ITargetable)targetIHealth;
			RemoveTargetFromAttackRange(target);
		}
	}
	
	/** End for TowerController callbacks */
	
	/** TowerGun callbacks */
	
	public void DeactivateBullet()
	{
		// Only the bullet this tower spawned is stopped, and only while it is enabled and marked
		// to deactivate with its owner.
		if (lastSpawnedBullet != null && lastSpawnedBullet.enabled && lastSpawnedBullet.deactivateWithOwner && (TowerGunsController)lastSpawnedBullet.source == this)
		{
			lastSpawnedBullet.Deactivate();
		}
	}
	
	public override bool Lift()
	{
		// Unset destination if target within attack area.
		UnsetDestination();

		// Clearing the target before base.Lift sends the tower to Idle, which stops aiming, firing
		// and the last bullet as the level allows.
		if (CanLift())
		{
			// Clear current targets.
			SetTargetAndChangeState(null);

			// Raise the tower.
			return base.Lift();
		}
		
		return false;
	}
	
	protected override void OnIsOperationalChanged(bool isOperational)
	{
		base.OnIsOperationalChanged(isOperational);

		if (!isOperational)
		{
			// Deactivate bullet.
			DeactivateBullet();
		}

		// Both timers are zeroed, so the next tick re-picks a target and rechecks line of sight
		// under the new operational state.
		QueueTargetPriorityUpdate();
		QueueCanFireAtTargetUpdate();
	}
	
	private void AttackRangeUpdate()
	{
		if (!_useAttackRangeHeuristics)
			AttackRangeNormalUpdate();
		else
			AttackRangeHeuristicsUpdate();
	}
	
	private void AttackRangeNormalUpdate()
	{
		targetPriorityInAttackRange.Update();
	}
	
	/// <summary>
	/// Runs in place of the normal update while heuristics are on after a load. It walks backwards
	/// because entries are removed mid-loop.
	/// </summary>
	private void AttackRangeHeuristicsUpdate()
	{
		for (var ix = targetPriorityInAttackRange.list.Count-1; 0 <= ix; --ix)
		{
			var targetable = targetPriorityInAttackRange.list[ix].Targetable;
			// A destroyed entry has no usable died event, so it is removed without detaching.
			if (Extensions.UnityEngine.ObjectExtensions.IsNull(targetable))
			{
				targetPriorityInAttackRange.Remove(targetable);
				continue;
			}
			
			// An entry stays if it is alive and either physics has reported it since the load or
			// it is within the squared attack radius.
			if (!targetable.IsAlive() || (!_heuristicsPhysicsDetected.Contains(targetable) && !HeuristicsIsValidTarget(targetable)))
			{
				targetable.died -= OnTargetDied;
				targetPriorityInAttackRange.Remove(targetable);
			}
		}
		
		// With nothing left to check, heuristics turn off for good and later updates use the
		// normal path.
		if (targetPriorityInAttackRange.Count() == 0)
		{
			_useAttackRangeHeuristics = false;
			_heuristicsPhysicsDetected = null;
		}

		AttackRangeNormalUpdate();
	}
	
	private bool HeuristicsIsValidTarget(ITargetable target)
	{
		// Squared distance is compared with the squared radius, so no square root is taken.
		var distance = UnitLocator.SqrDistance(transform.position, target.gameObject.transform.position);
		return distance <= levelData.sqrAttackRangeRadius;
	}
	
	/** End for TowerGun callbacks */

	protected override void OnDied()
	{
		// Deactivate bullet.
		DeactivateBullet();

		RemoveAllTargetsFromAttackRange();
		
		base.OnDied();
			
		enabled = false;
	}

	/// <summary>
	/// Landing stores the tower position in the list, enables updates and queues a refresh. Leaving
	/// the ground goes to Idle and disables updates before the base restores the mover and
	/// animator.
	/// </summary>
	protected override void OnStructureMoverIsOnGroundChanged()
	{
		if (IsOnGround())
		{
			base.OnStructureMoverIsOnGroundChanged();
			
			// Init targeting & priorities, delay update to avoid spikes.
			this.targetPriorityInAttackRange.towerPosition = transform.position;
			// From Idle this call does nothing; it only winds down Aim or Fire.
			SetGroundSubstate(GroundSubstate.Idle);
			enabled = true;
			QueueTargetPriorityUpdate();
		}
		else
		{
			SetGroundSubstate(GroundSubstate.Idle);
			enabled = false;
			
			// Restore mover and animator
			base.OnStructureMoverIsOnGroundChanged();
		}
	}

    private void OnTargetingJointsGroupIsTargetLockedChanged(bool newIsTargetLocked)
    {
        // Lock changes count only while the structure is in Ground state.
        if (state == StructureController.State.Ground)
        {
            if (groundSubstate == GroundSubstate.Aim)
            {
                // A gained lock starts firing only with a target. A lost lock falls back to Aim,
                // or to Idle when no target remains.
                if (newIsTargetLocked && currentTarget != null)
                    SetGroundSubstate(GroundSubstate.Fire);
            }
            else if (groundSubstate == GroundSubstate.Fire)
            {
                if (!newIsTargetLocked)
                {
                    if (currentTarget != null)
                        SetGroundSubstate(GroundSubstate.Aim);
                    else
                        SetGroundSubstate(GroundSubstate.Idle);
                }
            }
        }
    }
    
	/// <summary>
	/// Reuses canFireAtTarget unless the shared timer has run out, then rechecks only the given
	/// spawn point. A spawn point, a target, a positive check and a bullet prefab are all required.
	/// </summary>
	private void OnAnimationFire(int bulletSpawnIndex)
	{
		if (timeToNextCanFireAtTargetUpdate <= 0)
		{
			timeToNextCanFireAtTargetUpdate = CAN_FIRE_AT_TARGET_UPDATE_INTERVAL;
			canFireAtTarget = CanFireAtTarget(true, bulletSpawnIndex);
		}
		
		if (GetSpawnPoint(bulletSpawnIndex) != null && canFireAtTarget && currentTarget != null && _levelData.bulletPrefab != null)
		{
			// A pooled bullet is set up in the callback, so lastSpawnedBullet is set only when
			// TakeInstance runs it.
			if (bulletPool != null)
				bulletPool.TakeInstance((instance) => 
				{
					var bullet = instance.GetComponent<BulletControllerBase>();
					bullet.verticalAngleOffset = targetingJointsGroup.verticalAngleOffset;
					bullet.SpawnIndex = bulletSpawnIndex;
					bullet.Init(bulletSettings, this, currentTarget);
					lastSpawnedBullet = bullet;
				});
			else
			{
				// The bullet is created inactive and set up with target, spawn index and offset.
				// It is activated only after that.
				var bullet = _levelData.bulletPrefab.InstantiateInactive<BulletControllerBase>();
				bullet.verticalAngleOffset = targetingJointsGroup.verticalAngleOffset;
				bullet.SpawnIndex = bulletSpawnIndex;
				bullet.Init(bulletSettings, this, currentTarget);
				lastSpawnedBullet = bullet;
				bullet.gameObject.SetActive(true);
			}

			// Bullets that deactivate with their owner slow or speed the joints by the level's
			// ratio until BulletDeactivated resets it.
			if (lastSpawnedBullet != null && lastSpawnedBullet.deactivateWithOwner)
				targetingJointsGroup.SetAngularSpeedFromRatio(_levelData.firingAngularSpeedRatio);
			
		}
	}
	
	protected override void OnRendererBecameVisible()
	{
		// The joint rotations are refreshed only when the base switched the animator from off to
		// on, since the pose may have jumped.
		bool animatorWasEnabled = animator.enabled;
		base.OnRendererBecameVisible();
		if (!animatorWasEnabled && animator.enabled)
			targetingJointsGroup.RefreshRotations();
	}

	protected override void OnRendererBecameInvisible()
	{
		// Disable animator only when I'm idling.
		if (IsOnGround())
		{
			// On the ground, Aim and Fire skip the base call, so the animator keeps running and
			// the Fire trigger keeps working while unseen.
			switch (groundSubstate)
			{
			case GroundSubstate.Idle:
				// Disable animator only when I'm idling.
				base.OnRendererBecameInvisible();
				break;
			case GroundSubstate.Aim:
				break;
			case GroundSubstate.Fire:
				break;
			}
		}
		else
			base.OnRendererBecameInvisible();
	}

	public Transform GetSpawnPoint(int index = 1)
	{
		return modelUpgradeManager.GetBulletSpawnPoint(index);
	}

	/// <summary>
	/// Passes bullet hits to the base class's shared handling.
	/// </summary>
	public void HandleVictimsHit(IEnumerable<IHealth> victimsHit)
	{
		HandleVictimsHitInternal(victimsHit);
	}
	
	/// <summary>
	/// Other bullets' deactivations are ignored. Only the tracked one resets angular speed and
	/// clears the reference.
	/// </summary>
	public void BulletDeactivated(BulletControllerBase bullet)
	{
		if (lastSpawnedBullet == bullet)
		{
			if (lastSpawnedBullet.deactivateWithOwner)
				targetingJointsGroup.ResetAngularSpeed();
			lastSpawnedBullet = null;
		}
	}

	#region ISaveLoad

	protected override void DoSaveGame(ISaveLoadContext ctx)
	{
		//Check if last spawn bullet is not skipped
		if (lastSpawnedBullet != null && lastSpawnedBullet.SkipOnLoad())
		{
			// A bullet marked to be skipped on load is not saved as a reference.
			lastSpawnedBullet = null;
		}
		
		base.DoSaveGame(ctx);
		ctx.Custom("groundSubstate", groundSubstate);
		ctx.Custom("currentTarget", currentTarget);
		ctx.Custom("timeToNextTargetPriorityUpdate", timeToNextTargetPriorityUpdate);
		ctx.Custom("timeToNextCanFireAtTargetUpdate", timeToNextCanFireAtTargetUpdate);
		ctx.Custom("timeToNextFire", timeToNextFire);
		ctx.Custom("canFireAtTarget", canFireAtTarget);
		ctx.Custom("lastSpawnedBullet", lastSpawnedBullet);
		AnimatorStateInfo animationInfo = animator.GetCurrentAnimatorStateInfo(0);
		// The animation time is written only while the animator's current state is Fire, and
		// LoadMaybe mirrors that on load.
		if (SaveLoadUtils.SaveMaybe(animationInfo.shortNameHash == animStateFireID, ctx, "animator.fireTime"))
			ctx.Custom("animator.fireTime", animationInfo.normalizedTime);
		targetPriorityInAttackRange.SaveGame(ctx, "targetPriorityInAttackRange");
	}
	
	protected override void DoLoadGame(ISaveLoadContext ctx)
	{
		base.DoLoadGame(ctx);
		groundSubstate = (GroundSubstate)ctx.Custom("groundSubstate");
		currentTarget = (ITargetable)ctx.Custom("currentTarget", currentTarget);
		timeToNextTargetPriorityUpdate = (float)ctx.Custom("timeToNextTargetPriorityUpdate");
		// A stored zero or negative delay becomes 0.001, so the first refresh waits for a tick of
		// at least that much deltaTime.
		if (timeToNextTargetPriorityUpdate <= 0)
			timeToNextTargetPriorityUpdate = 0.001f;
		timeToNextCanFireAtTargetUpdate = (float)ctx.Custom("timeToNextCanFireAtTargetUpdate");
		timeToNextFire = (float)ctx.Custom("timeToNextFire");
		canFireAtTarget = (bool)ctx.Custom("canFireAtTarget");
		lastSpawnedBullet = (BulletControllerBase)ctx.Custom("lastSpawnedBullet", lastSpawnedBullet);
        if (SaveLoadUtils.LoadMaybe(ctx, "animator.fireTime"))
			_loadedAnimatorFireTime = (float)ctx.Custom("animator.fireTime");
		targetPriorityInAttackRange.LoadGame(ctx, "targetPriorityInAttackRange");
		// The position is set again from the transform, matching what landing does.
		targetPriorityInAttackRange.towerPosition = transform.position;
	}

	protected override void DoLoadGameAnimator()
	{
		// Idle defers to the base. Aim and Fire re-enable the animator and flags and play a state,
		// then Update(0) applies the pose at once.
		switch (groundSubstate)
		{
		case GroundSubstate.Idle:
			base.DoLoadGameAnimator();
			break;
		case GroundSubstate.Aim:
			animator.enabled = true;
			EnableAiming();
			if (0 <= _loadedAnimatorFireTime)
				animator.Play(animStateFireID, 0, _loadedAnimatorFireTime);
			else
				animator.Play(animStateAimID, 0, Random.Range(0f, 1f));
			animator.Update(0);
			break;
		case GroundSubstate.Fire:
			animator.enabled = true;
			EnableAiming();
			EnableFiring();
			animator.Play(animStateFireID, 0, _loadedAnimatorFireTime);
			animator.Update(0);
			break;
		}
	}
	
	/// <summary>
	/// Normalized time of the Fire animation state read on load; it stays 1 when the save held
	/// none.
	/// </summary>
	float _loadedAnimatorFireTime = 1;
	
	/// <summary>
	/// When true, AttackRangeUpdate revalidates the list by distance and physics sightings before
	/// the normal update.
	/// </summary>
	bool _useAttackRangeHeuristics = false;
	
	HashSet<ITargetable> _heuristicsPhysicsDetected = null;
	
	/// <summary>
	/// A restored non-empty list turns heuristics on, and every restored entry gets its died
	/// handler, as AddTargetToAttackRange does for live additions.
	/// </summary>
	protected override void DoOnLoadFinished()
	{
		// When entities are destroyed without warning (nuke), attackRange might not have been updated yet; we need to start correctly.
		if (0 < targetPriorityInAttackRange.Count())
		{
			_useAttackRangeHeuristics = true;
			_heuristicsPhysicsDetected = new HashSet<ITargetable>();
		}
		
		foreach (var item in targetPriorityInAttackRange.list)
			item.Targetable.died += OnTargetDied;

		base.DoOnLoadFinished();
		targetingJointsGroup.OnLoadFinished();
		// Updates run only for a grounded tower, as in Start. The lock state is then initialized
		// from the restored joints.
		enabled = IsOnGround();
		
		targetingJointsGroup.InitTargetLocked();
	}
	#endregion
}
