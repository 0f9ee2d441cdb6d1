using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions.UnityEngine;

/// <summary>
/// The attacking drone (the drone tower's drones, and the HQ's): its DroneManager gives it a
/// target, it flies there and, once its mover has locked on, fires the bullet of its level at
/// the target from its Bullet_Spawn_N points. The bullets come from its AttackDroneSettings level;
/// the fire interval and bullets per fire from the owner tower's level of the same index (drone
/// tower levels are paired with the drone levels). An owner without tower levels (the HQ) fires
/// again each time the drone's last bullet is gone. When the target dies, the drone reports it
/// handled so the manager gives it the next one.
/// </summary>
public class AttackDrone : Drone, IShooter, Updater.IElement {
	/// <summary>
	/// The drone's settings, as attack drone settings; null when the drone was given plain drone
	/// settings.
	/// </summary>
	public AttackDroneSettings attackDroneSettings {
		get { return settings as AttackDroneSettings; }
	}

	/// <summary>
	/// The levels of its AttackDroneSettings (plain drone settings give levels without a bullet).
	/// </summary>
	public override IEnumerable<DroneSettings.LevelData> levels {
		get {
			if ( attackDroneSettings != null ) {
				return attackDroneSettings.levels;
			}
			if ( settings != null ) {
				return settings.levels;
			}
			return Enumerable.Empty<DroneSettings.LevelData>();
		}
	}

	/// <summary>
	/// The attack data of the current level, or null when the level has none.
	/// </summary>
	public AttackDroneSettings.AttackDroneLevelData attackLevelData { get; private set; }

	/// <summary>
	/// Seconds between two fires; 0 or less fires again once the drone's last bullet is gone.
	/// </summary>
	public float fireInterval { get; private set; }

	/// <summary>
	/// Bullets fired at once, one from each of the spawn points 1 to bulletsPerFire.
	/// </summary>
	public int bulletsPerFire { get; private set; }

	/// <summary>
	/// True when the current level has a bullet to fire.
	/// </summary>
	public bool canAttack {
		get { return attackLevelData != null && attackLevelData.bulletPrefab != null; }
	}

	private Pool _bulletPool;
	private float _timeToNextFire;
	/// <summary>
	/// Bullets of this drone not deactivated yet (BulletDeactivated removes them).
	/// </summary>
	private List<BulletControllerBase> _liveBullets = new List<BulletControllerBase>();
	/// <summary>
	/// The manager of this drone, found from the dock it was given; the hits are reported to it.
	/// </summary>
	private DroneManager _droneManager;

	private static Updater.IGroup<AttackDrone> _UpdaterGroup = null;
	private Updater.IElementState<AttackDrone> _UpdaterElementState;

	protected override void Awake() {
		if ( awaked ) return;
		base.Awake();

		if ( _UpdaterGroup == null ) {
			_UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<AttackDrone>();
		}
		_UpdaterElementState = _UpdaterGroup.CreateElementState( this );
		bulletsPerFire = 1;
	}

	void OnEnable() {
		if ( _UpdaterElementState != null ) {
			_UpdaterElementState.Enabled = true;
		}
	}

	void OnDisable() {
		if ( _UpdaterElementState != null ) {
			_UpdaterElementState.Enabled = false;
		}
	}

	public override void Init( bool gameLoading, DroneSettings settings, NavigationManager navigationManager ) {
		if ( !gameLoading ) {
			// A reused pooled drone starts with no bullets of its own and may fire at once.
			_liveBullets.Clear();
			_timeToNextFire = 0.0f;
		}
		base.Init( gameLoading, settings, navigationManager );
	}

	/// <summary>
	/// The fire cadence follows the owner's level data, so it is read again once the owner is
	/// known; the manager is looked up again for the new dock.
	/// </summary>
	public override void InitOwner( bool gameLoading, IUnit owner, Transform flyParent, Transform dock, bool createHighlighter = true ) {
		base.InitOwner( gameLoading, owner, flyParent, dock, createHighlighter );
		_droneManager = null;
		RefreshFireCadence();
	}

	#region Drone

	/// <summary>
	/// Runs on every change of target. Bullets bound to the drone (beams, sprays) stop with the
	/// old target. A target is taken (flown to) only while it is alive and the drone has a bullet;
	/// otherwise the manager hears it handled and gives it another.
	/// </summary>
	protected override bool HandleTarget() {
		DeactivateOwnerBoundBullets();
		if ( target == null || target.IsNull() ) {
			return false;
		}
		return isAlive && canAttack && target.IsAlive();
	}

	/// <summary>
	/// Takes the bullet of the new level from its pool, and the owner's fire cadence for it.
	/// </summary>
	protected override void OnLevelChanged( int level ) {
		attackLevelData = null;
		var droneSettings = attackDroneSettings;
		if ( droneSettings != null && 0 <= level ) {
			attackLevelData = droneSettings.attackDroneLevels.ElementAtOrDefault( level );
		}

		if ( canAttack && PoolManager.instanceExists ) {
			_bulletPool = PoolManager.instance.GetPool( gameObject.scene, attackLevelData.bulletPrefab.gameObject );
		} else {
			_bulletPool = null;
		}

		RefreshFireCadence();
	}

	/// <summary>
	/// Fire interval and bullets per fire from the owner tower's level of the drone's index; an
	/// owner without tower levels leaves the cadence to the bullets' own lifetime.
	/// </summary>
	void RefreshFireCadence() {
		fireInterval = 0.0f;
		bulletsPerFire = 1;

		var tower = unit as TowerController;
		if ( tower != null && 0 <= level ) {
			var towerLevelData = tower.levels.ElementAtOrDefault( level );
			if ( towerLevelData != null ) {
				fireInterval = Mathf.Max( 0.0f, towerLevelData.fireInterval );
				bulletsPerFire = Mathf.Max( 1, towerLevelData.bulletsPerFire );
			}
		}
	}

	#endregion

	#region Updater.IElement

	public void UpdaterUpdate( Updater.Time time ) {
		if ( !isAlive || target == null ) {
			return;
		}

		// The target died or went away: bullets on it stop and the manager hears it, so the drone
		// gets the next target or goes home.
		if ( target.IsNull() || !target.IsAlive() ) {
			DeactivateOwnerBoundBullets();
			TargetHandled( target );
			return;
		}

		_timeToNextFire -= time.deltaTime;
		// The mover locks on once the drone hovers within reach of the target.
		if ( isTargetLocked && canAttack && _timeToNextFire <= 0.0f ) {
			if ( 0.0f < fireInterval ) {
				_timeToNextFire = fireInterval;
				Fire();
			} else if ( !AnyLiveBullet() ) {
				_timeToNextFire = 0.0f;
				Fire();
			}
		}
	}

	public void UpdaterLateUpdate( Updater.Time time ) {
	}

	#endregion

	#region Fire

	/// <summary>
	/// One bullet from each of the spawn points 1 to bulletsPerFire (a missing point is the model
	/// root).
	/// </summary>
	void Fire() {
		for ( int spawnIndex = 1; spawnIndex <= bulletsPerFire; ++spawnIndex ) {
			SpawnBullet( spawnIndex );
		}
	}

	void SpawnBullet( int spawnIndex ) {
		// The game's bullet settings, as the towers and creatures get them.
		BulletSettings bulletSettings = null;
		if ( GameLogic.instanceExists && GameLogic.instance.gameSettings != null ) {
			bulletSettings = GameLogic.instance.gameSettings.bullet;
		}
		ITargetable bulletTarget = target;

		Action<GameObject> initialize = instance => {
			var bullet = instance.GetComponent<BulletControllerBase>();
			bullet.SpawnIndex = spawnIndex;
			bullet.Init( bulletSettings, this, bulletTarget );
			_liveBullets.Add( bullet );
		};

		if ( _bulletPool != null ) {
			_bulletPool.TakeInstance( initialize );
		} else {
			var bullet = attackLevelData.bulletPrefab.InstantiateInactive();
			initialize( bullet.gameObject );
			bullet.gameObject.SetActive( true );
		}
	}

	bool AnyLiveBullet() {
		_liveBullets.RemoveAll( bullet => bullet == null || !bullet.gameObject.activeSelf );
		return 0 < _liveBullets.Count;
	}

	/// <summary>
	/// Bullets that live on the drone's spawn points (beams, sprays) end with the drone's target;
	/// projectiles fly on.
	/// </summary>
	void DeactivateOwnerBoundBullets() {
		foreach ( var bullet in _liveBullets.ToArray() ) {
			if ( bullet != null && bullet.deactivateWithOwner && bullet.gameObject.activeSelf && bullet.source == (IShooter)this ) {
				bullet.Deactivate();
			}
		}
	}

	#endregion

	#region IShooter

	public Transform GetSpawnPoint( int index ) {
		return GetBulletSpawnPoint( index );
	}

	/// <summary>
	/// The hits go to the drone's manager, which reports them to the owner.
	/// </summary>
	public void HandleVictimsHit( IEnumerable<IHealth> victimsHit ) {
		var manager = FindDroneManager();
		if ( manager != null ) {
			manager.HandleVictimsHit( victimsHit );
		}
	}

	public void BulletDeactivated( BulletControllerBase bullet ) {
		_liveBullets.Remove( bullet );
	}

	/// <summary>
	/// The manager sits on the dock or above it (a drone without docks docks on the manager);
	/// otherwise it is looked for under the owner.
	/// </summary>
	DroneManager FindDroneManager() {
		if ( _droneManager == null ) {
			if ( dock != null ) {
				_droneManager = dock.GetComponentInParent<DroneManager>();
			}
			if ( _droneManager == null ) {
				var ownerComponent = unit as Component;
				if ( ownerComponent != null ) {
					_droneManager = ownerComponent.GetComponentInChildren<DroneManager>( true );
				}
			}
		}
		return _droneManager;
	}

	#endregion

	#region ISaveLoad

	public override void SaveGame( ISaveLoadContext ctx ) {
		base.SaveGame( ctx );
		if ( isAlive ) {
			_liveBullets.RemoveAll( bullet => bullet == null || bullet.SkipOnLoad() );
			ctx.Custom( "_timeToNextFire", _timeToNextFire );
			ctx.Custom( "_liveBullets", _liveBullets );
		}
	}

	public override void LoadGame( ISaveLoadContext ctx ) {
		base.LoadGame( ctx );
		if ( isAlive ) {
			_timeToNextFire = (float)ctx.Custom( "_timeToNextFire" );
			_liveBullets = (List<BulletControllerBase>)ctx.Custom( "_liveBullets", _liveBullets ) ?? new List<BulletControllerBase>();
		}
	}

	#endregion
}
