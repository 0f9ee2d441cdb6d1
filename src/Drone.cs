using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

/// <summary>
/// Abstract pooled drone that follows an owner unit and takes targets. Subclasses supply the level
/// table, decide in HandleTarget whether a target is taken, and react in OnLevelChanged. Animator,
/// hit collider, health materials and save state are all managed here.
/// </summary>
[RequireComponent(typeof(DroneMover))]
public abstract class Drone : PooledMonoBehaviour, IUnitProxy, ISaveLoad {
	[Header("Model")]
	[SerializeField]
	private ModelRenderers _renderers;
	/// <summary>
	/// These lists name renderers that keep their normal material under the low or mid health
	/// effect. Awake turns an empty list into null.
	/// </summary>
	[SerializeField]
	private List<Renderer> _renderersNoLowHealthMaterial;
	[SerializeField]
	private List<Renderer> _renderersNoMidHealthMaterial;

	/// <summary>
	/// When this is null, ArePrintCollidersActive reports true and the activate and deactivate
	/// calls do nothing.
	/// </summary>
	[SerializeField]
	private GameObject		_printCollidersRoot;
	[SerializeField]
	Collider				_hitCollider;

	[SerializeField]
	UnityEvent	OnSpawned;
	[SerializeField]
	UnityEvent	OnDied;
	[SerializeField]
	UnityEvent	OnIsDocked;
	[SerializeField]
	UnityEvent	OnIsNotDocked;

	/// <summary>
	/// levelData indexes this sequence with level, and maxLevel is its count minus one, so three
	/// entries give levels 0 to 2.
	/// </summary>
	public abstract IEnumerable<DroneSettings.LevelData>	levels { get; }

	public ITargetable target     { get; private set; }
	public bool        isAlive    { get; private set; }
	/// <summary>
	/// Init sets both events to null, so listeners from an earlier pooled use are dropped.
	/// </summary>
	public event Action<Drone, ITargetable>	targetHandled;
	public event Action<Drone, bool>			isDockedChanged;


	public DroneSettings settings { get; private set; }

	/// <summary>
	/// Awake clamps this to zero or more. At zero, Destroy returns the drone to the pool at once
	/// instead of waiting.
	/// </summary>
	[SerializeField]
	float destroyTime = 5.0f;

	bool _printed;
	protected bool isTargetLocked { get; private set; }

	public Transform dock {
		get { return droneMover.dock; }
	}
	public bool isDocked {
		get { return droneMover.isDocked; }
	}

	protected Animator animator { get; private set; }
	protected DroneMover droneMover { get; private set; }

	public DroneSettings.LevelData levelData {
		get { return levels.ElementAt(level); }
	}

	public int level { get; private set; }
	public int maxLevel {
		get { return levels.Count() - 1; }
	}

	protected const string ANIM_STATE_IDLE_NAME = "Idle";
	protected static int animStateIdleID = Animator.StringToHash( ANIM_STATE_IDLE_NAME );

	/// <summary>
	/// LoadGame clears this for drones saved as dead, so their Destroy in OnLoadFinished does not
	/// fire OnDied.
	/// </summary>
	protected bool _showDeath = true;

	public IRendererEvents rendererEvents {
		get { return _renderers.rendererEventsGroup; }
	}

	/// <summary>
	/// The local bounds are only shifted by the transform position. For example, center (0,1,0) at
	/// position (5,0,0) gives (5,1,0).
	/// </summary>
	public Bounds bounds {
		get {
			var localBounds = _renderers.localBounds;
			localBounds.center += transform.position;
			return localBounds;
		}
	}

	private ModelUpgradeManager modelUpgradeManager;
	protected bool awaked = false;

	/// <summary>
	/// Init calls Awake directly, so setup can run before Unity's own Awake. The flag keeps the
	/// renderer and mover handlers from being subscribed twice.
	/// </summary>
	protected virtual void		Awake()	{
		if ( awaked ) return;
		awaked = true;

		_renderers.Init( this, transform.position, ModelRenderers.InitFlags.None );
		_renderers.rendererEventsGroup.becameVisible += OnRendererBecameVisible;
		_renderers.rendererEventsGroup.becameInvisible += OnRendererBecameInvisible;
		if ( _renderersNoLowHealthMaterial != null && _renderersNoLowHealthMaterial.Count == 0 )
			_renderersNoLowHealthMaterial = null;
		if ( _renderersNoMidHealthMaterial != null && _renderersNoMidHealthMaterial.Count == 0 )
			_renderersNoMidHealthMaterial = null;

		destroyTime		= Mathf.Max( 0.0f, destroyTime );
		droneMover		= GetComponent<DroneMover>();
		animator		= GetComponent<Animator>();
		if ( animator != null ) {
			// Culling is done by hand: the renderer visibility handlers enable the animator and
			// TryDisableAnimator switches it off, so Unity's own culling is bypassed.
			animator.cullingMode	= AnimatorCullingMode.AlwaysAnimate;
		}

		if(droneMover != null) {
			droneMover.isDockedChanged += DroneMover_isDockedChanged;
			droneMover.isTargetLockedChanged += DroneMover_isTargetLockedChanged;
		}
		
		// Hit colliders stay off until Init enables them.
		DisableHitColliders();
		modelUpgradeManager = new ModelUpgradeManager( gameObject, ModelUpgradeManager.EOptions.BulletSpawns );
	}

	/// <summary>
	/// When gameLoading is true, the alive, target, lock and level fields are left alone because
	/// LoadGame restores them. Renderers, health effects, mover setup and hit colliders are reset
	/// in both cases.
	/// </summary>
	public virtual void Init( bool gameLoading, DroneSettings settings, NavigationManager navigationManager ) {
		Awake();

		this.settings = settings;
		this.targetHandled = null;
		this.isDockedChanged = null;

		_renderers.EnableRenderers();
		ResetHealthEffects();

		if ( !gameLoading ) {
			_showDeath		= true;
			target			= null;
			isTargetLocked	= false;
			isAlive			= true;
			
			if(rendererEvents.isVisible) { 
				EnableAnimator();
			} else {
				TryDisableAnimator();
			}
			// Forced, so the model upgrade and OnLevelChanged run even when level is already 0
			// from a previous pooled use.
			SetLevel( 0, true );
		}

		droneMover.Init( gameLoading, navigationManager, animator );

		EnableHitColliders();

		if ( OnSpawned != null ) {
			OnSpawned.Invoke();
		}
	}

	public virtual void InitOwner( bool gameLoading, IUnit owner, Transform flyParent, Transform dock, bool createHighlighter = true ) {
		this.unit = owner;
		droneMover.InitOwner( gameLoading, flyParent, dock );
		if ( createHighlighter ) {
			CreateHighlighter();
		}
	}

	protected virtual void		Start()		{

	}

	public void	Printed()	{
		if ( !_printed ) {
			_printed = true;
		}
	}

	/// <summary>
	/// Setting the current target again does nothing. HandleTarget runs after the new target is
	/// stored. If it refuses, the target is reported as handled through a coroutine, and a null
	/// target sends the drone back to its dock.
	/// </summary>
	public void	SetTarget( ITargetable newTarget ) {
		if ( target != newTarget ) {
			target = newTarget;
			var handled = HandleTarget();
			if ( target != null ) {
				if ( handled ) {
					droneMover.SetTarget( target );
				} else {
					DelayedTargetHandled( target );
				}
			} else {
				droneMover.Dock();
			}
		}
	}

	protected abstract bool HandleTarget();

	public virtual void CreateHighlighter() {
		if ( unit != null ) {
			new UnitHighlightingSwitchController( unit, this.gameObject );
		}
	}

	protected void DelayedTargetHandled( ITargetable target ) {
		StartCoroutine( DelayedTargetHandledCoroutine( target ) );
	}
	/// <summary>
	/// The report waits until loading or saving has finished, so the handled event never fires in
	/// the middle of a save.
	/// </summary>
	IEnumerator DelayedTargetHandledCoroutine( ITargetable target ) {
		while ( GameLogic.isLoadingSaving ) {
			yield return new WaitWhileLoadingSaving();
		}

		TargetHandled( target );
	}

	/// <summary>
	/// The target is cleared, and the event fires, only when the argument is the current target. If
	/// target A is reported while B is current, B stays and the drone does not dock.
	/// </summary>
	protected void	TargetHandled( ITargetable target ) {
		ITargetable prevTarget = this.target;
		if ( this.target == target ) {
			this.target = null;
		}
		if ( targetHandled != null ) {
			if ( prevTarget == target ) {
				targetHandled( this, target );
			}
		}

		if ( this.target == null ) {
			droneMover.Dock();
		}
	}

	protected Transform GetBulletSpawnPoint( int index ) {
		return modelUpgradeManager.GetBulletSpawnPoint( index );
	}

	/// <summary>
	/// SetTarget(null) runs first, so the drone docks before the mover is told it was destroyed.
	/// </summary>
	public override void Destroy() {
		SetTarget( null );

		_printed  = false;
		isAlive   = false;
		TryDisableAnimator();
		droneMover.Destroyed();
		
		_renderers.DisableRenderers();
		ResetHealthEffects();

		DeactivatePrintColliders();
		DisableHitColliders();

		if ( _showDeath && OnDied != null ) {
			OnDied.Invoke();
		}

		// With a positive time, for example 5, the component is re-enabled and the return to the
		// pool is deferred to DestroyAfterTime.
		if ( 0.0f < destroyTime ) {
			base.enabled = true;
			StartCoroutine( DestroyAfterTime( destroyTime ) );
		} else {
			base.Destroy();
		}
	}

	public void SetLevel( int newLevel ) {
		SetLevel( newLevel, false );
	}

	/// <summary>
	/// The level is clamped to the table. With three levels, a request for 5 becomes 2. An
	/// unchanged level is skipped unless forced.
	/// </summary>
	void SetLevel( int newLevel, bool force ) {
		var clampedNewLevel = Mathf.Clamp( newLevel, 0, maxLevel );
		if ( clampedNewLevel != level || force ) {
			level = clampedNewLevel;
			modelUpgradeManager.SetLevel( level );
			OnLevelChanged( clampedNewLevel );
		}
	}

	protected abstract void OnLevelChanged( int level );

	/// <summary>
	/// After the delay it still waits out any loading or saving before returning to the pool.
	/// </summary>
	IEnumerator DestroyAfterTime( float time ) {
		yield return new WaitForSeconds( time );

		while ( GameLogic.isLoadingSaving ) {
			yield return new WaitWhileLoadingSaving();
		}

		base.Destroy();
	}

	void	EnableAnimator()	{
		if ( !animator.enabled ) {
			animator.enabled = true;
			// The idle state starts at a random normalized time, and Update(0) applies that pose
			// at once.
			animator.Play( animStateIdleID, 0, UnityEngine.Random.Range( 0.0f, 1.0f ) );
			animator.Update( 0.0f );
		}
	}

	void	TryDisableAnimator()	{
		if ( animator.enabled ) {
			// The animator is stopped only for a dead drone, or for one that is docked and not
			// visible. A drone in flight keeps animating even when unseen.
			if ( !isAlive || ( isDocked && !rendererEvents.isVisible ) ) {
				animator.Stop();
				animator.enabled = false;
			}
		}
	}

	void EnableHitColliders() {
		if ( _hitCollider != null ) {
			_hitCollider.enabled = true;
		}
	}

	void DisableHitColliders() {
		if ( _hitCollider != null ) {
			_hitCollider.enabled = false;
		}

		if(droneMover != null) {
			// The mover is also told that colliders were disabled, with the terrain navigator
			// layer.
			droneMover.CollidersDisabled( WorldUtils.TerrainNavigatorLayer );
		}
	}

	public bool ArePrintCollidersActive() {
		// With no print collider root, this counts as active.
		return _printCollidersRoot == null || _printCollidersRoot.gameObject.activeSelf;
	}

	public virtual void ActivatePrintColliders() {
		if ( _printCollidersRoot != null ) {
			_printCollidersRoot.gameObject.SetActive( true );
		}
	}

	public virtual void DeactivatePrintColliders() {
		if ( _printCollidersRoot != null ) {
			_printCollidersRoot.gameObject.SetActive( false );
		}
	}

	#region HealthEffect

	private ModelHealthEffect	_healthEffect = new ModelHealthEffect();

	public bool lowHealthEffectShown {
		get { return _healthEffect.lowHealthEffectShown; }
	}
	public bool midHealthEffectShown {
		get { return _healthEffect.midHealthEffectShown; }
	}
	public bool anyHealthEffectShown {
		get { return lowHealthEffectShown || midHealthEffectShown; }
	}

	/// <summary>
	/// The effect is shown only when the owner's settings are StructureSettings, because the
	/// materials come from its common structure settings. Otherwise nothing happens.
	/// </summary>
	public void	ShowLowHealth() {
		if ( unit != null ) {
			var structureSettings = unit.settings as StructureSettings;
			if ( structureSettings != null ) {
				_healthEffect.ShowLowHealth(
					_renderers,
					structureSettings.commonStructureSettings.lowHealthEffectMaterial,
					structureSettings.commonStructureSettings.lowHealthEffectMaterialAnimation,
					_renderersNoLowHealthMaterial
				);
			}
		}
	}

	public void HideLowHealth() {
		_healthEffect.HideLowHealth( _renderers, _renderersNoLowHealthMaterial );
	}

	public void	ShowMidHealth() {
		if ( unit != null ) {
			var structureSettings = unit.settings as StructureSettings;
			if ( structureSettings != null ) {
				_healthEffect.ShowMidHealth(
					_renderers, 
					structureSettings.commonStructureSettings.midHealthEffectMaterial,
					_renderersNoMidHealthMaterial
				);
			}
		}
	}

	public void	HideMidHealth() {
		_healthEffect.HideMidHealth( _renderers, _renderersNoMidHealthMaterial );
	}

	public void	ResetHealthEffects()	{
		HideLowHealth();
		HideMidHealth();
	}

	#endregion
	
	public IUnit unit { get; private set; }

	protected virtual void DroneMover_isTargetLockedChanged( bool isTargetLocked ) {
		this.isTargetLocked = isTargetLocked;
	}

	/// <summary>
	/// On docking, TryDisableAnimator runs before the docked events are raised.
	/// </summary>
	void DroneMover_isDockedChanged( bool isDocked ) {
		if ( isDocked ) {
			TryDisableAnimator();

			if ( OnIsDocked != null ) {
				OnIsDocked.Invoke();
			}
		} else {
			if ( OnIsNotDocked != null ) {
				OnIsNotDocked.Invoke();
			}
		}

		if ( isDockedChanged != null ) {
			isDockedChanged( this, isDocked );
		}
	}

	protected virtual void OnRendererBecameVisible() {
		EnableAnimator();
	}

	protected virtual void OnRendererBecameInvisible() {
		TryDisableAnimator();
	}

	/// <summary>
	/// The prefab name is always written. The state fields are written only for a live drone, and
	/// LoadGame reads them back under the same condition.
	/// </summary>
	public virtual void SaveGame( ISaveLoadContext ctx ) {
		ctx.Prefab( settings.name, true );

		ctx.Custom( "isAlive", isAlive );
		if(isAlive) {
			ctx.Custom( "_printed", _printed );
			ctx.Custom( "target", target );
			ctx.Custom( "level", level );
			ctx.Custom( "isTargetLocked", isTargetLocked );
		}
	}

	public virtual void LoadGame( ISaveLoadContext ctx ) {
		isAlive = (bool)ctx.Custom( "isAlive" );
		if(isAlive) { 
			gameObject.SetActive( true );

			_printed = (bool)ctx.Custom( "_printed" );
			// The current target is passed in as the second argument.
			target = (ITargetable)ctx.Custom( "target", target );
			level = (int)ctx.Custom( "level" );
			isTargetLocked = (bool)ctx.Custom( "isTargetLocked" );

			EnableHitColliders();

			// Forced, so the model upgrade and OnLevelChanged match the restored level, even
			// though level was just assigned.
			SetLevel( level, true );
		}
		else {
			gameObject.SetActive( true );
		}
	}

	/// <summary>
	/// Dead drones skip the animator, then are destroyed without the death event. Live drones
	/// re-raise the docked or undocked event that matches the mover state.
	/// </summary>
	public void OnLoadFinished() {
		DoOnLoadFinished( !isAlive );
		
		if(isAlive) {
			if(isDocked) {
				if(OnIsDocked != null) {
					OnIsDocked.Invoke();
				}
			} else {
				if(OnIsNotDocked != null) {
					OnIsNotDocked.Invoke();
				}
			}
		}
		else {
			_showDeath = false;
			Destroy();
		}
	}

	/// <summary>
	/// For a docked drone, the animator state is set directly from visibility whether or not it was
	/// already enabled, unlike EnableAnimator, which acts only when it was off.
	/// </summary>
	public virtual void DoOnLoadFinished( bool ignoreAnimator ) {
		droneMover.OnLoadFinished( ignoreAnimator );

		if ( !ignoreAnimator && isDocked ) {
			if ( rendererEvents.isVisible ) {
				animator.enabled = true;
				animator.Play( animStateIdleID, 0, UnityEngine.Random.Range( 0.0f, 1.0f ) );
				animator.Update( 0.0f );
			} else {
				animator.enabled = false;
			}
		}
	}
}
