/*
 * Runs a burrowing enemy as a timer-driven state machine in Update. The enemy rises out of a
 * molehill at a given point, keeps lobbing a rock at the player's landed structures, then sinks
 * back out of sight. Init must run once before Spawn: it resolves the radar settings, copies the
 * decal material, and builds the reusable rock projectile plus the TargetDummy the rock aims at.
 * Spawn resets the state for each appearance; after that, Animator callbacks such as ThrowRock,
 * ShowRockTrail and FullyRetracted throw the rock, play effects and start the despawn. The rock
 * callbacks, HandleVictimsHit and the Health events set flags that the next Update tick reads, and
 * SaveGame/LoadGame write and restore those same fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Extensions.UnityEngine;

/// <summary>
/// Health and Rigidbody must sit on the same object; the Health found there backs the IHealth
/// members below, and its events are forwarded through RegisterOnHealthEvents.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Health))]
[RequireComponent(typeof(Rigidbody))]
public class MoleEsterController : MonoBehaviour, IHealth, IIdentifiable,IMover, IRadarDetectable, IShooter, ITargetable, IUnit, IColliderTriggerComponent, ISaveLoad
{
	[Header("Model")]
	[SerializeField] private ModelRenderers _renderers;
    [SerializeField] private UnitHealthBar _HealthBar;
    [SerializeField] private GameObject _aimTarget = null;
    [SerializeField] private GameObject _root = null;
    [Space (20f)]
    // armature
	[SerializeField] private GameObject _MoleEster = null;
	[SerializeField] private GameObject _Molehill = null;
	/// <summary>
	/// The rock held in the mole's hand; it is hidden while the projectile copy flies and shown
	/// again when that projectile disables.
	/// </summary>
	[SerializeField] private GameObject _RockModel = null;
	[SerializeField] private MeshRenderer _Decal = null;
    /// <summary>
    /// Only its radius is used, reported as the unit radius.
    /// </summary>
    [SerializeField] private SphereCollider _PlacementObstacle = null;
    /// <summary>
    /// Spawn places this at the flying navmesh height minus _spawnHeight; it is active only between
    /// SetTargetable and SetUntargetable.
    /// </summary>
    [SerializeField] private GameObject _FlightObstacle = null;
	[SerializeField] private Animator _Animator = null;
    [SerializeField, TooltipAttribute("How many meters below the surface the molehill starts spawning.")] private float _spawnHeight = 1f;
    [SerializeField, TooltipAttribute("How many seconds does it take for the molehill to be fully visible.")] private float _spawnTime = 0.1f;
	[SerializeField, TooltipAttribute("Fade in of the decal in seconds once the molehill is fully visible.")] private float _decalFadeTime = 0.1f;

	// rock
	[Header("Rock")]
	[SerializeField] private GameObject _RockPrefab = null;
	[SerializeField] private Transform _RockSpawnPoint = null;

    // effects
	[SerializeField, Header ("Effects")] private ParticleSystem[] _DespawnMolehillParticleArray = null;
	[SerializeField] private ParticleSystem[] _MoleSpawnParticleArray = null;
	[SerializeField] private ParticleSystem[] _MoleDespawnParticleArray = null;
	[SerializeField, TooltipAttribute("Small explosion of the rock when the mole dies (if the rock wasn't yet thrown).")] private ParticleSystem[] _RockDestructionArray = null;

    [Header("Sounds")]
    [SerializeField] private AudioClip _BurrowingSound = null;
    [SerializeField] private AudioClip _DeathSound = null;

	/// <summary>
	/// Makes Init run once; any later call returns at once.
	/// </summary>
	private bool _initialized = false;

	/// <summary>
	/// Changed only by Spawn, Update, StartDespawn, OnDied and LoadGame; NoOp has no Update case,
	/// so a dead mole idles there.
	/// </summary>
	private EState _State = EState.Spawning;
	private Vector3 _spawnPoint = Vector3.zero;
	/// <summary>
	/// Shared by every state: it counts down in Spawning, FadeOutDecal and WaitAfterDespawn, and
	/// counts up in FadeInDecal, RinceAndRepeat and Despawning.
	/// </summary>
	private float _timer = 0f;
	/// <summary>
	/// The per-renderer material from Init; only the alpha of _DecalColor is ever changed on it.
	/// </summary>
	private Material _DecalMaterial = null;
	private int _colorID = 0;
	private Color _DecalColor;

    public Vector2 preferredDistance { get { return _preferredDistance; } }
    /// <summary>
    /// Example: with (10, 20), a structure 15 m away counts as close, while ones at 5 m or 30 m go
    /// into FindTarget's fallback ranking.
    /// </summary>
    [SerializeField, TooltipAttribute("Preferred min and max distance in meters of targets from the mole."), Header("Attack")] private Vector2 _preferredDistance = Vector2.zero;
    /// <summary>
    /// Squares of both bounds, computed in Init so FindTarget can compare squared XZ distances
    /// without square roots.
    /// </summary>
    private Vector2 _preferredSquaredDistance = Vector2.zero;
    /// <summary>
    /// Compared with _damageDone, which adds up hits as a percentage of the current target's max
    /// health, so values above 100 are reachable.
    /// </summary>
    [SerializeField, TooltipAttribute("How much dmg does the mole have to do to target structure in % before it switches to a new target.")] private int _maxPercentileDamage = 130;
    /// <summary>
    /// Counted in RinceAndRepeat; Update ignores it while a rock is in flight, so the real gap can
    /// be longer.
    /// </summary>
    [SerializeField, TooltipAttribute("Time in seconds between two throws (can take longer if the target is far away).")] private float _minAttackInterval = 40f;
    [SerializeField, TooltipAttribute("How fast does default animation speed throw the rock in meters per second.")] private float _throwSpeed = 30f;
    [SerializeField, Range (1f, 89f)] private float _spawnAngle = 30f;
    /// <summary>
    /// The structure actually chosen; _Target only holds a copy of its aim position, which is what
    /// the rock flies toward.
    /// </summary>
    private StructureController _TargetStructure = null;

    // MoleEster's rock
    private GameObject _Rock = null;
    private BulletProjectileBallistic _RockController = null;
    private GameObject _RockExplode = null;
    private GameObject _RockBoulder = null;
    private ParticleSystem _RockTrail = null;

	private Health _Health = null;
	private NavigationManager _NavigationManager = null;
    /// <summary>
    /// True while no projectile is in flight: ThrowRock clears it and OnBulletDisable sets it
    /// again; Spawn also sets it so the first attack can start.
    /// </summary>
    private bool _rockHit = false;
	private TargetDummy _Target = null;

    private bool _isDead = false;
	/// <summary>
	/// Health restored by Spawn: the max value after Init, or whatever remained when the mole last
	/// despawned alive.
	/// </summary>
	private float _savedHealth = 0f;
    private float _damageDone = 0f;
	/// <summary>
	/// Set by HandleVictimsHit when the target dies; on the next attack tick it makes the mole
	/// despawn instead of retargeting.
	/// </summary>
	private bool _targetDestroyed = false;
    /// <summary>
    /// Set when a hit report has no victims or no current target; it forces FindTarget on the next
    /// attack tick.
    /// </summary>
    private bool _rockMissed = false;
	private AudioSource _BurrowingAudioSource = null;

    // radar
    private StructureSettings _RadarSettings = null;
    private RadarSubsettings _RadarSubsettings = null;
    /// <summary>
    /// True only while alive and cycling attacks, so a mole that is rising, fading or sinking
    /// reports itself as not interactive.
    /// </summary>
    public bool isInteractive { get { return IsAlive() && _State == EState.RinceAndRepeat; } }
    public event Action<MoleEsterController> OnMoleDespawned;
    public event Action<MoleEsterController> OnMoleKilled;

    public GameObject aimTarget { get { return _aimTarget; } }

    /// <summary>
    /// Fetched lazily so members called before Init can still reach the component.
    /// </summary>
    private Health health
    {
        get
        {
            if (_Health == null)
                _Health = GetComponent<Health>();
            return _Health;
        }
    }

    /// <summary>
    /// The radar event is static, so without this unsubscribe it would keep calling a destroyed
    /// mole.
    /// </summary>
    private void OnDestroy ()
    {
        RadarController.StaticOnIsOperationalChanged -= RadarOnIsOperationalChanged_Handler;
    }

	/// <summary>
	/// Builds the rock, trail, target dummy, effects and health bar once; Spawn relies on every
	/// field set here.
	/// </summary>
	public void Init (EnemySettings settings, NavigationManager Navigation, CommonStructureSettings commonSettings)
	{
		if (_initialized) return;
		_initialized = true;

        // Radar range comes from the Vigilant structure settings and is checked against the spawn
        // point in IsRadarInRange.
        _RadarSettings = GameLogic.instance.gameSettings.Structure(EStructure.Vigilant);
        _RadarSubsettings = _RadarSettings.Subsettings<RadarSubsettings>();

        this.settings = settings;
        _NavigationManager = Navigation;
		// Renderer.material returns an instance, so fading this decal leaves other molehills
		// untouched.
		_DecalMaterial = _Decal.material;
		_colorID = Shader.PropertyToID ("_Color");
		_DecalColor = _DecalMaterial.GetColor (_colorID);
        _preferredSquaredDistance = new Vector2(_preferredDistance.x * _preferredDistance.x, _preferredDistance.y * _preferredDistance.y);

        // One rock projectile per mole is created inactive, parented here and reused for every
        // throw.
        _Rock = _RockPrefab.InstantiateInactive ();
        _Rock.transform.parent = transform;
        _RockController = _Rock.GetComponent<BulletProjectileBallistic>();
        _RockExplode = _Rock.transform.Find ("Explode").gameObject;
        _RockBoulder = _Rock.transform.Find ("Boulder").gameObject;

        // A copy of the rock's trail is attached where the held rock model sits, so the trail can
        // play before the throw and stop once the projectile takes over.
        GameObject trail = Instantiate(_Rock.transform.Find ("Trail").gameObject);
        trail.transform.parent = _RockModel.transform.parent;
        trail.transform.localPosition = Vector3.zero;
        _RockTrail = trail.GetComponentInChildren<ParticleSystem> ();
        // With playOnAwake off, activating the trail does not start it; Stop then holds it until
        // ShowRockTrail.
        ParticleSystem.MainModule RockTrailAux = _RockTrail.main;
        RockTrailAux.playOnAwake = false;
        trail.SetActive (true);
        _RockTrail.Stop (true);

		// On impact the boulder is swapped for the explosion and the ballistic motion stops, but
		// the projectile stays active until its disable callback.
		_RockController.OnBulletHit += delegate 
		{
            _RockExplode.SetActive(true);
            _RockBoulder.SetActive(false);

            _RockController.BallisticsDeactivate();
		};
		// Replaces destruction with deactivation so the same projectile object can be thrown
		// again.
		_RockController.destroyFunction = ((GameObject obj) => 
		{
			obj.SetActive (false);
		});
        // Marks the throw as finished, shows the held rock again and re-aims the projectile at the
        // current dummy position.
        _RockController.OnBulletDisable += delegate 
        {
            _rockHit = true;
            _RockModel.SetActive (true);

            _RockController.Init(_spawnAngle, this, _Target);
        };

        // Constructed for its side effects only; the instance is not stored here.
        new UnitHighlightingSwitchController(this, gameObject);

        // These replace the EffectController.dummy defaults declared with the fields.
        areaEffectController = new EffectController(gameObject, commonSettings.areaEffect);
        areaOverlapEffectController = new EffectController (gameObject, GameLogic.instance.gameSettings.structure.areaOverlapEffect);

		_Health = GetComponent<Health>();
		RegisterOnHealthEvents();
		_HealthBar.Init (GameLogic.instance.healthBarManager,
						this,
						enemySettings.commonEnemySettings.healthBarPool,
						ShouldDisplayHealthBar,
						HealthRatio);

        // The first Spawn restores full health from this.
        _savedHealth = health.MaxHealthValue ();
		_renderers.Init (this, transform.position, ModelRenderers.InitFlags.None);
		_renderers.rendererEventsGroup.becameVisible += OnRendererBecameVisible;
		_renderers.rendererEventsGroup.becameInvisible += OnRendererBecameInvisible;

        // The dummy is a sibling of the mole under the same parent; FindTarget moves its aim
        // target onto the chosen structure.
        GameObject TargetObj = new GameObject ();
        TargetObj.transform.parent = transform.parent;
        _Target = TargetObj.AddComponent<TargetDummy> ();
        _RockController.Init(_spawnAngle, this, _Target);
	}

	public void Spawn (Vector3 spawnPoint)
	{
		// Raised by 0.1 m; Spawn, Update and IsRadarInRange all use this adjusted point.
		_spawnPoint = spawnPoint;
        _spawnPoint.y += 0.1f;

        // test for operational radars
        RadarController.StaticOnIsOperationalChanged += RadarOnIsOperationalChanged_Handler;
        // Radars already operational when the mole appears are counted here; ones that change
        // later arrive through the static event subscribed above.
        foreach (var radar in GameLogic.instance.player.structures.Structures(_RadarSettings))
        {
            if (radar.isOperational && IsRadarInRange((RadarController)radar))
                ShowOnMiniMap();
        }

		// The decal starts fully transparent and FadeInDecal raises its alpha.
		_DecalColor.a = 0f;
		_DecalMaterial.SetColor (_colorID, _DecalColor);
		_rockHit = true;

		_timer = _spawnTime;
		gameObject.transform.position = _spawnPoint;
		// Root starts _spawnHeight below the point; Spawning lifts it linearly.
		_root.transform.position = _spawnPoint - new Vector3 (0f, _spawnHeight, 0f);
		_Molehill.transform.Rotate (Vector3.up, UnityEngine.Random.Range (0, 360));
		_MoleEster.SetActive (false);
		_RockModel.SetActive (true);
		Vector3 obstaclePosition = _FlightObstacle.transform.position;
        obstaclePosition.y = _NavigationManager.GetFlyingNavMeshHeight () - _spawnHeight;
		_FlightObstacle.transform.position = obstaclePosition;
		_FlightObstacle.SetActive (false);
		_isDead = false;
		_State = EState.Spawning;
        PlayBurrowingSound();
		gameObject.SetActive (true);

		// Restores the health saved at the last despawn, so damage carries across appearances.
		health.SetHealthValue (_savedHealth);
        _HealthBar.RefreshDisplay ();

		GameLogic.instance.miniMapRenderer.ShowWarning (transform);
		MessageManager.instance.AddMessage (I2.Loc.ScriptLocalization.Get ("Alerts/MoleEsterSpawnedHeader"),
											I2.Loc.ScriptLocalization.Get ("Alerts/MoleEsterSpawnedBody"),
											transform.position,
											enemySettings.icon);
	}

	private void Update ()
	{
        // Frozen while a save or load runs, so timers and states don't move under the serializer.
        if (GameLogic.isLoadingSaving) return;

		switch (_State)
		{
		    // Example: with _spawnHeight 1 and _spawnTime 0.1, at _timer 0.05 the root sits 0.5 m
		    // below _spawnPoint.
		    case EState.Spawning:
			    _timer -= Time.deltaTime;
			    if (_timer <= 0f)
			    {
				    _root.transform.position = _spawnPoint;
				    _timer = 0f;
				    _State = EState.FadeInDecal;
                    StopBurrowingSound();
			    }
			    else
				    _root.transform.position = _spawnPoint -Vector3.up * _spawnHeight * (_timer/_spawnTime);
			    break;

		    // Example: with _decalFadeTime 0.1, at _timer 0.025 the decal alpha is 0.25.
		    case EState.FadeInDecal:
			    _timer += Time.deltaTime;
			    if (_timer >= _decalFadeTime)
			    {
				    _DecalColor.a = 1f;
				    _DecalMaterial.SetColor (_colorID, _DecalColor);
				    _timer = 0f;
				    _MoleEster.SetActive (true);
                    // The first target is picked as the mole becomes visible, before the first
                    // attack interval runs.
                    FindTarget ();
				    _State = EState.RinceAndRepeat;
			    }
			    else
			    {
				    _DecalColor.a = _timer / _decalFadeTime;
				    _DecalMaterial.SetColor (_colorID, _DecalColor);
			    }
			    break;

		    case EState.RinceAndRepeat:
			    _timer += Time.deltaTime;
                // While the rock flies, _timer keeps growing, so an attack starts on the first
                // tick after the hit if the interval has already passed.
                if (!_rockHit)
                    break;

			    if (_timer >= _minAttackInterval)
			    {
				    _timer = 0f;

                    if (_targetDestroyed)
                    {
				        StartDespawn ();
				    }
                    else
                    {
                        // Retargets after a miss, after reaching the damage cap, when the target
                        // is gone or dead, or when the target's aim point no longer matches the
                        // dummy's.
                        if (_rockMissed || _damageDone >= _maxPercentileDamage || _TargetStructure == null || !_TargetStructure.IsAlive() || _TargetStructure.aimTarget.transform.position != _Target.aimTarget.transform.position)
                            FindTarget();
	     
					    // Update(0) applies the climb-up state at once rather than on the next
					    // frame.
					    _Animator.Play (_climbUpHash);
					    _Animator.Update (0f);
                    }
			    }
			    break;

		    case EState.FadeOutDecal:
                // A despawn started mid-throw waits here until the rock's disable callback sets
                // _rockHit.
                if (!_rockHit)
                    break;

                // _timer equals _decalFadeTime only on the first active tick after StartDespawn;
                // the deltaTime check skips paused frames, so the particles play once.
                if (_timer == _decalFadeTime && Time.deltaTime > 0f)
                {
                    for (int i = 0; i < _DespawnMolehillParticleArray.Length; i++)
                    {
                        _DespawnMolehillParticleArray[i].Play (true);
                    }
                }
			    _timer -= Time.deltaTime;
			    if (_timer <= 0f)
			    {
				    _DecalColor.a = 0f;
				    _DecalMaterial.SetColor (_colorID, _DecalColor);
				    _MoleEster.SetActive (false);
				    _timer = 0f;
				    _State = EState.Despawning;
                    PlayBurrowingSound();
			    } 
			    else
			    {
				    _DecalColor.a = _timer / _decalFadeTime;
				    _DecalMaterial.SetColor (_colorID, _DecalColor);
			    }
			    break;

		    // Mirrors Spawning: the root sinks from the spawn point to _spawnHeight below it over
		    // _spawnTime.
		    case EState.Despawning:
			    _timer += Time.deltaTime;
		        if (_timer >= _spawnTime)
			    {
				    _root.transform.position = _spawnPoint - new Vector3 (0f, _spawnHeight, 0f);
                    // A fixed 4 s delay measured by the WaitAfterDespawn countdown.
                    _timer = 4f; // wait for 4 seconds after the molehill is retracted before really despawning
                    _State = EState.WaitAfterDespawn;
                    StopBurrowingSound();

                    // A living mole keeps its remaining health for the next Spawn; a dead mole
                    // reaches this state only after StartDespawn has taken it out of NoOp.
                    if (!_isDead)
                    {
				        _savedHealth = health.HealthValue();
                        if (isInteractiveChanged != null)
                            isInteractiveChanged.Invoke(this);
                    }
			    }
			    else
				    _root.transform.position = _spawnPoint - Vector3.up * _spawnHeight * (_timer/_spawnTime);
			    break;

          case EState.WaitAfterDespawn:
			    _timer -= Time.deltaTime;
			    if (_timer <= 0f)
			    {
				    _timer = 0f;
                    gameObject.SetActive (false);
                    // A living mole reports despawned; a dead one counts toward the Moleester
                    // achievement and reports killed.
                    if (!_isDead)
                    {
                        if (OnMoleDespawned != null)
                            OnMoleDespawned(this);
                    }else
                    {
                        AchievementManager.instance.AddAmount (EAchievement.Moleester, 1);
                        if (OnMoleKilled != null) 
						    OnMoleKilled(this);
                    }
			    }
			    break;
		}
	}

    /// <summary>
    /// Sorts landed structures, portals excluded, by squared XZ distance to the mole. It picks at
    /// random among those inside the preferred ring; if none qualify, it takes the best-ranked one
    /// outside it. It then re-aims the rock, scales the throw animation, turns the body and resets
    /// the per-target counters.
    /// </summary>
    private void FindTarget ()
    {
        Vector3 myPos = transform.position;

        // Caps the close-candidate list at 100; the scan stops as soon as the cap is hit.
        int candidatesLeft = 100;
        List<StructureController> closeStructures = new List<StructureController>(candidatesLeft);
        StructureController farStructure = null;
        float farStructureSquaredRelativeDistance = float.PositiveInfinity;

        foreach (var structure in GameLogic.instance.player.structures.landedStructures)
        {
            if (structure is PortalController)
                continue;

            Vector3 otherStructurePos = structure.aimTarget.transform.position;
            // Height is ignored, so only horizontal distance decides ring membership.
            float dx = Mathf.Abs(otherStructurePos.x - myPos.x);
            float dz = Mathf.Abs(otherStructurePos.z - myPos.z);
            float structureSquaredDistance = dx * dx + dz * dz;
            if (structureSquaredDistance >= _preferredSquaredDistance.x && structureSquaredDistance <= _preferredSquaredDistance.y)
            {
                closeStructures.Add(structure);
                candidatesLeft--;
                if (candidatesLeft == 0)
                    break;
            }
            else
                if (structureSquaredDistance > _preferredSquaredDistance.y)
                {
                    if (farStructureSquaredRelativeDistance > structureSquaredDistance)
                    {
                        farStructureSquaredRelativeDistance = structureSquaredDistance;
                        farStructure = structure;
                    }
                }
                else // structureSquaredDistance < _preferredSquaredDistance.x
                {
                    // Structures inside the ring rank eight times worse per unit. Example: with
                    // squared bounds (100, 400), a structure at squared distance 25 scores 400 +
                    // 75 * 8 = 1000 and loses to one at 900.
                    const int minDistancePriorityFraction = 8;
                    float squaredRelativeDistance = _preferredSquaredDistance.y +
                                                    (_preferredSquaredDistance.x - structureSquaredDistance) * minDistancePriorityFraction;
                    if (farStructureSquaredRelativeDistance > squaredRelativeDistance)
                    {
                        farStructureSquaredRelativeDistance = squaredRelativeDistance;
                        farStructure = structure;
                    }
                }
        }
        // always prefer structures in 'preffered distance'
        if (closeStructures.Count > 0)
        {
            // Each structure inside the preferred ring is equally likely to be picked.
            int index = UnityEngine.Random.Range(0, closeStructures.Count);
            _Target.aimTarget.transform.position = closeStructures[index].aimTarget.transform.position;
            _TargetStructure = closeStructures[index];
        }
        else
        { // if none, fallback to the structure closest to the preferred distance
            if (farStructure != null)
            {
                _Target.aimTarget.transform.position = farStructure.aimTarget.transform.position;
                _TargetStructure = farStructure;
            }
            else
            {
                // there are no structures to target
                gameObject.SetActive (false);
            }
        }

        // The animation speed scales with the launch speed Init returns; a 45 m/s launch with
        // _throwSpeed 30 gives a ThrowSpeed of 1.5.
        Vector3 Vinit = _RockController.Init (_spawnAngle, this, _Target);
        _Animator.SetFloat (_throwSpeedHash, Vinit.magnitude / _throwSpeed);

        // Uses the body's own height so LookAt only turns the mole around the vertical axis.
        Vector3 lookAtTarget = _Target.aimTarget.transform.position;
        lookAtTarget.y = _MoleEster.transform.position.y;
        _MoleEster.transform.LookAt (lookAtTarget);
        _targetDestroyed = false;
        _damageDone = 0f;
    }

	private void SetTargetable ()
	{
		aimTarget.SetActive (true);
		_FlightObstacle.SetActive (true);
	}

    /// <summary>
    /// Also raises OnCollidersDisabled with the enemy layer so listeners can drop this mole.
    /// </summary>
    private void SetUntargetable()
    {
		aimTarget.SetActive (false);
		_FlightObstacle.SetActive (false);
        if (OnCollidersDisabled != null)
            OnCollidersDisabled (this, WorldUtils.EnemyLayer);
    }

	/// <summary>
	/// Stops burrowing, starts the decal fade-out, stops radar tracking, force-removes the minimap
	/// icon and refreshes the health bar, which hides outside the rising and attacking states.
	/// </summary>
	private void StartDespawn ()
	{
		StopBurrowingSound ();
		_timer = _decalFadeTime;
		_State = EState.FadeOutDecal;
        RadarController.StaticOnIsOperationalChanged -= RadarOnIsOperationalChanged_Handler;
        HideOnMiniMap (true);
       _HealthBar.RefreshDisplay ();
    }

	public void PlayBurrowingSound ()
	{
		// Only one looping burrowing source is kept; a second call while it plays does nothing.
		if (_BurrowingSound != null && _BurrowingAudioSource == null)
		{
			_BurrowingAudioSource = AL.SoundManager.SoundManager.instance.PlaySoundEffectReference(_BurrowingSound.name, transform.position, true);
		}
	}

	/// <summary>
	/// Clears the reference so PlayBurrowingSound can start a new source.
	/// </summary>
	public void StopBurrowingSound ()
	{
		if (_BurrowingAudioSource != null)
		{
			AL.SoundManager.SoundManager.instance.StopSoundEffect(_BurrowingAudioSource);
			_BurrowingAudioSource = null;
		}
	}

    #region AnimationEvents
    public void BecomeTargetable ()
    {
        SetTargetable ();
    }

    public void BecomeUntargetable ()
    {
        SetUntargetable ();
    }

    public void MoleSpawnParticles ()
    {
        PlayBurrowingSound ();
        for (int i = 0; i < _MoleSpawnParticleArray.Length; i++)
        {
            _MoleSpawnParticleArray[i].Play (true);
        }
    }

    public void MoleDespawnParticles ()
    {
        PlayBurrowingSound ();
        for (int i = 0; i < _MoleDespawnParticleArray.Length; i++)
        {
            _MoleDespawnParticleArray[i].Play (true);
        }
    }

    /// <summary>
    /// Re-aims the projectile at the dummy, swaps the held rock for the active projectile with
    /// boulder visible and clears _rockHit; a dead mole does none of this.
    /// </summary>
    public void ThrowRock ()
    {
        if (!_isDead)
        {
            _RockController.Init (_spawnAngle, this, _Target);
            _RockModel.SetActive (false);
            _RockTrail.Stop (true);
            _RockBoulder.SetActive (true);
            _RockExplode.SetActive (false);
            _Rock.SetActive (true);
            _Rock.transform.rotation = _RockSpawnPoint.rotation;
            _rockHit = false;
        }
    }

    /// <summary>
    /// Skipped after death.
    /// </summary>
    public void ShowRockTrail ()
    {
        if (!_isDead)
            _RockTrail.Play (true);
    }

    /// <summary>
    /// Enters the same despawn path as a destroyed target.
    /// </summary>
    public void FullyRetracted ()
    {
        StartDespawn ();
    }
    #endregion AnimationEvents

    #region StructureEmitsRadar
    /// <summary>
    /// Only radars within range of the spawn point change minimap visibility; each in-range radar
    /// adds or removes one count.
    /// </summary>
    private void RadarOnIsOperationalChanged_Handler(RadarController radar, bool isOperational)
    {
        if (isOperational)
        {
            if (IsRadarInRange(radar))
                ShowOnMiniMap();
        }
        else
        {
            if (IsRadarInRange(radar))
                HideOnMiniMap(false);
        }
    }

    /// <summary>
    /// Range is measured on the XZ plane from the spawn point, not the mole's current transform.
    /// </summary>
    private bool IsRadarInRange(RadarController radar)
    {
        var vectorToTracked = radar.transform.position - _spawnPoint;
        var distXZ = new Vector2(vectorToTracked.x, vectorToTracked.z);
        return distXZ.magnitude <= _RadarSubsettings.radarRange;
    }
    #endregion StructureEmitsRadar
    
    #region Health
    private void RegisterOnHealthEvents()
    {
        health.healthValueChanged += OnHealthValueChanged;
        health.died += OnDied;
        health.isDamagedChanged += OnIsDamagedChanged;
        health.damaged += OnDamaged_Handler;
    }

    /// <summary>
    /// Keeps the bar ratio in step before forwarding the change as IHealth.
    /// </summary>
    private void OnHealthValueChanged(float value)
    {
        _HealthBar.ratio = HealthRatio();
        if (healthValueChanged != null)
            healthValueChanged(this, value);
    }

    /// <summary>
    /// Drops radar tracking, plays the death trigger, parks the state in NoOp, turns off targeting
    /// and removes the minimap icon before raising the events.
    /// </summary>
    private void OnDied()
    {
        RadarController.StaticOnIsOperationalChanged -= RadarOnIsOperationalChanged_Handler;
        _Animator.SetTrigger (_dieTriggerHash);
        _State = EState.NoOp;
        _isDead = true;
		SetUntargetable ();
		// A rock still in hand is destroyed on the spot; a rock already in flight is left to land.
		if (_rockHit)
		{
			_RockModel.SetActive (false);
			_RockTrail.Stop (true);
			for (int i = 0; i < _RockDestructionArray.Length; i++)
			{
				_RockDestructionArray [i].Play (true);
				_RockDestructionArray [i].transform.position = _RockModel.transform.position;
			}
		}
        _HealthBar.RefreshDisplay();
        HideOnMiniMap (true);
		if (isInteractiveChanged != null)
			isInteractiveChanged(this);
        if (died != null)
            died (this);
        // Reports the kill to the player's enemy tally by the type from the enemy settings.
        GameLogic.instance.player.Enemies.EnemyKilled (enemySettings.EnemyType);

        if (_DeathSound != null)
            AL.SoundManager.SoundManager.instance.PlaySoundEffect(_DeathSound.name, transform.position);
    }

    private void OnIsDamagedChanged(bool damaged)
    {
        _HealthBar.RefreshDisplay();
        if (isDamagedChanged != null)
            isDamagedChanged(this, damaged);
    }

    private void OnDamaged_Handler (float damage)
    {
        _Animator.SetTrigger(_hitHash);
    }

    /// <summary>
    /// The bar shows only for a damaged, living, visible mole that is rising or attacking.
    /// </summary>
    private bool ShouldDisplayHealthBar()
    {
        return IsDamaged() && IsAlive() && (_State == EState.RinceAndRepeat || _State == EState.Spawning) && rendererEvents.isVisible;
    }

    public event Action<IHealth, float> healthValueChanged;
    public event Action<IHealth> died;
    public event Action<IHealth, bool> isDamagedChanged;

    public bool isInvulnerable {
        get {
            return health.isInvulnerable;
        }
        set {
            health.isInvulnerable = value;
        }
    }

    public float HealthValue ()
    {
        return health.HealthValue ();
    }

    public void SetHealthValue (float value)
    {
        health.SetHealthValue (value);
    }

    public float MaxHealthValue ()
    {
        return health.MaxHealthValue ();
    }

    public void SetMaxHealthValue (float value) {
        health.SetMaxHealthValue (value);
    }

    public float HealthRatio ()
    {
        return health.HealthRatio ();
    }

    /// <summary>
    /// Damage is ignored after death, even if the Health component still holds health.
    /// </summary>
    public void Damage (Damage damage, ISaveLoad DamageSource = null)
	{
        if (!_isDead)
        {
            health.Damage (damage);
        }
	}

    public void Damage(float amount, ISaveLoad DamageSource = null)
    {
        if (!_isDead)
        {
            health.Damage(amount);
        }
    }

	public void Heal (float amount)
    {
		health.Heal (amount);
	}

    /// <summary>
    /// Both the local death flag and the component must agree the mole is alive.
    /// </summary>
    public bool IsAlive ()
    {
        return !_isDead && health.IsAlive ();
    }

    /// <summary>
    /// A dead mole always counts as damaged.
    /// </summary>
    public bool IsDamaged ()
    {
        return _isDead || health.IsDamaged ();
    }

    /// <summary>
    /// Visibility is part of ShouldDisplayHealthBar, so both renderer events refresh the bar.
    /// </summary>
    private void OnRendererBecameVisible ()
    {
        _HealthBar.RefreshDisplay();
    }
    
    private void OnRendererBecameInvisible ()
    {
        _HealthBar.RefreshDisplay();
    }
    #endregion Health

    #region IUnit
    /// <summary>
    /// Animator parameter and state hashes, computed once for every instance.
    /// </summary>
    private static int _dieTriggerHash = Animator.StringToHash("Die");
    private static int _climbUpHash = Animator.StringToHash("climb up");
    private static int _throwSpeedHash = Animator.StringToHash("ThrowSpeed");
    private static int _hitHash = Animator.StringToHash("hit");

    /// <summary>
    /// Subscriptions to this event are discarded, so it never notifies anyone.
    /// </summary>
    public event Action<IUnit> destroyed
    {
        add {}
        remove {}
    }

    public event Action<IUnit> isInteractiveChanged;

    public float radius
    {
        get { return _PlacementObstacle.radius; }
    }

    public UnitSettings settings { get; private set; }

    /// <summary>
    /// Renderer local bounds moved to the mole's current world position.
    /// </summary>
    public Bounds bounds
    {
        get
        {
            Bounds rendererBounds = _renderers.localBounds;
            rendererBounds.center += transform.position;
            return rendererBounds;
        }
    }

    /// <summary>
    /// Top-centre of those bounds.
    /// </summary>
    public virtual Vector3 actionsPosition
    {
        get
        {
            var bounds = this.bounds;
            var boundsCenter = bounds.center;
            return new Vector3(boundsCenter.x, bounds.max.y, bounds.center.z);
        }
    }

    public event Action<IUnit, bool> isSelectedChanged;
    public event Action<IUnit, bool> isHighlightedChanged;
    public event Action<IUnit, Color?> highlightColorChanged;

    public EnemySettings enemySettings
    {
        get { return settings as EnemySettings; }
    }

    public bool isSelected { get { return selectShowCounter.isShown; } }
    private ShowCounter selectShowCounter;

    public bool isHighlighted { get { return highlightShowCounter.isShown; } }
    private ShowCounter highlightShowCounter;

    private Color? _hightlightColor;
    public Color? highlightColor {
        get { return _hightlightColor; }
        set {
            // Raises highlightColorChanged only when the value actually changes, including to or
            // from null.
            if (_hightlightColor != value)
            {
                _hightlightColor = value;
                if (highlightColorChanged != null)
                    highlightColorChanged(this, _hightlightColor);
            }
        }
    }

    /// <summary>
    /// Sound and event fire only when the counter's Show reports true; repeated selections just add
    /// to the count.
    /// </summary>
    public void Select ()
    {
        var firstRequest = selectShowCounter.Show();
        if (firstRequest)
        {
            AL.SoundManager.SoundManager.instance.PlaySoundEffect(enemySettings.onSelectSound, gameObject.transform.position);
            if (isSelectedChanged != null)
                isSelectedChanged (this, true);
        }
    }

    public void Deselect ()
    {
        var lastRequest = selectShowCounter.Hide();
        if (lastRequest)
            if (isSelectedChanged != null)
                isSelectedChanged(this, false);
    }

    public void Highlight ()
    {
        var firstRequest = highlightShowCounter.Show();
        if (firstRequest)
            if (isHighlightedChanged != null)
                isHighlightedChanged(this, true);
    }

    /// <summary>
    /// When the last highlight is removed, the colour resets to null, which may also raise
    /// highlightColorChanged.
    /// </summary>
    public void Dehighlight ()
    {
        var lastRequest = highlightShowCounter.Hide();
        if (lastRequest)
        {
            highlightColor = null;
            if (isHighlightedChanged != null)
                isHighlightedChanged(this, false);
        }
    }

    private EffectController areaEffectController = EffectController.dummy;

    public void ShowArea ()
    {
        areaEffectController.Show ();
    }

    public void HideArea ()
    {
        areaEffectController.Hide ();
    }

    private EffectController areaOverlapEffectController = EffectController.dummy;
    /// <summary>
    /// While the overlap effect is applied, the normal area effect is deactivated, and
    /// HideAreaOverlap reactivates it.
    /// </summary>
    public void ShowAreaOverlap ()
    {
        var appliedAreaOverlap = areaOverlapEffectController.Show();
        if (appliedAreaOverlap)
            areaEffectController.Deactivate();
    }
    public void HideAreaOverlap ()
    {
        var removedAreaOverlap = areaOverlapEffectController.Hide();
        if (removedAreaOverlap)
            areaEffectController.Activate();
    }

    public bool IsOnGround ()
    {
        return true;
    }

    GameObject ITargetable.gameObject
    {
        get { return base.gameObject; }
    }

    string IIdentifiable.name
    {
        get { return base.name; }
    }

    GameObject IIdentifiable.gameObject
    {
        get { return base.gameObject; }
    }
    #endregion IUnit

    #region IColliderTriggerComponent
    public event Action<IColliderTriggerComponent, int> OnCollidersDisabled;
    #endregion IColliderTriggerComponent

    #region IRadarDetectable

    public void EnteredRadarRange(RadarController radar)
    {
    }

    public void ExitedRadarRange(RadarController radar)
    {
    }

    #endregion IRadarDetectable
    #region IShooter

    public string targetTag
    {
        get { return enemySettings.targetTag; }
    }

    /// <summary>
    /// The index is ignored; every shot starts from the same point.
    /// </summary>
    public Transform GetSpawnPoint (int index = 1)
    {
        return _RockSpawnPoint;
    }

    public float AttackInterval
    {
        get { return _minAttackInterval; }
    }

    /// <summary>
    /// Attacks per minute from the minimum interval; 40 s gives 1.5.
    /// </summary>
    public float AttackRate
    {
        get { return 60f / _minAttackInterval; }
    }

    /// <summary>
    /// Reads the prefab's maxDamage, or 1 without a prefab.
    /// </summary>
    public float DamageOnAttack
    {
        get { return _RockPrefab != null ? _RockPrefab.GetComponent<BulletControllerBase>().maxDamage : 1; }
    }

    public IRendererEvents rendererEvents
    {
        get { return _renderers.rendererEventsGroup; }
    }

    /// <summary>
    /// Any victim counts as a hit, but damage is tallied only for the current target, and it uses
    /// enemySettings.damageOnAttack rather than the damage actually dealt. Example: 50 against a
    /// max health of 200 adds 25, so with a cap of 130 the sixth hit forces a retarget.
    /// </summary>
    public void HandleVictimsHit (IEnumerable<IHealth> victimsHit)
    {
        _rockMissed = true;
        if (_TargetStructure != null)
        {
            foreach (var victim in victimsHit)
            {
                _rockMissed = false;
                if (_TargetStructure == (victim as StructureController))
                {
                    _damageDone += enemySettings.damageOnAttack / _TargetStructure.MaxHealthValue() * 100f;
                    if (!_TargetStructure.IsAlive())
                        _targetDestroyed = true;
                }
            }            
        }

        // Any structure among the victims, target or not, triggers the impact alert.
        bool isStructurePartOfHit = false;
        foreach (var victim in victimsHit)
        {
            if (victim is StructureController)
            {
                isStructurePartOfHit = true;
                break;
            }
        }
        if (isStructurePartOfHit)
        {
            MessageManager.instance.AddMessage (I2.Loc.ScriptLocalization.Get ("Alerts/MoleEsterImpactHeader"),
                I2.Loc.ScriptLocalization.Get ("Alerts/MoleEsterImpactBody"),
                transform.position, enemySettings.icon);
        }
    }

    public void BulletDeactivated (BulletControllerBase bullet) {}

    #endregion IShooter

    #region IMiniMapRenderState
    /// <summary>
    /// Counts the in-range operational radars; the icon exists while that count is above zero.
    /// </summary>
    private ShowCounter IsShowedOnMiniMapCounter;
    private object _MiniMapObjectRef = null;

    /// <summary>
    /// An icon is created only when Show reports true and none exists yet.
    /// </summary>
    private void ShowOnMiniMap()
    {
        if (IsShowedOnMiniMapCounter.Show() && (_MiniMapObjectRef == null))
            _MiniMapObjectRef = GameLogic.instance.miniMapRenderer.ShowIcon(transform, enemySettings.miniMapIconRadius, MiniMapRenderer.EMiniMapIcon.ENEMY, MiniMapRenderer.EArrayOffset.ENEMY, true, enemySettings.MiniMapIconColor);
    }

    /// <summary>
    /// force resets the count to zero and removes the icon however many radars showed it; otherwise
    /// the icon goes only when Hide reports true.
    /// </summary>
    private void HideOnMiniMap(bool force = false)
    {
        if (force)
            IsShowedOnMiniMapCounter.Reset(0);

        if (force || IsShowedOnMiniMapCounter.Hide())
        {
            if (_MiniMapObjectRef != null && GameLogic.instanceExists)
            {
                GameLogic.instance.miniMapRenderer.RemoveIcon(_MiniMapObjectRef);
                _MiniMapObjectRef = null;
            }
        }
    }
    #endregion IMiniMapRenderState

    #region ISaveLoad
    private int _shortNameHash_Save;
    private float _normalizedTime_Save;
    private float _throwSpeedMultiplier_Save;
    private bool _animatorSaved_Save;

    /// <summary>
    /// Writes the state-machine fields, transforms, targetability, trail and radar count. Animator
    /// data is added only when the current state's normalized time is at most 1 and the animator is
    /// initialized.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Prefab(name, true);

        ctx.Custom ("active", gameObject.activeSelf);
        ctx.Custom ("_State", _State);
        ctx.Custom ("_spawnPoint", _spawnPoint);
        ctx.Custom ("_timer", _timer);
        ctx.Custom ("_TargetStructure", _TargetStructure == null ? null : _TargetStructure);
        ctx.Custom ("_rockHit", _rockHit);
        ctx.Custom ("_isDead", _isDead);
        ctx.Custom ("_savedHealth", _savedHealth);
        ctx.Custom ("_damageDone", _damageDone);
        ctx.Custom ("_targetDestroyed", _targetDestroyed);
        ctx.Custom ("_rockMissed", _rockMissed);
        ctx.Trans ("Target", _Target.aimTarget, true, false, false);
        ctx.Trans ("MoleEster", _MoleEster.transform, false, true, false);
        ctx.Custom ("isTargetable", aimTarget.activeSelf);
        ctx.Custom ("rockTrail", _RockTrail.isPlaying);
        // LoadGame rebuilds the counter by calling ShowOnMiniMap this many times.
        ctx.Custom ("radarCount", IsShowedOnMiniMapCounter.showCount);

        _normalizedTime_Save = _Animator.GetCurrentAnimatorStateInfo (0).normalizedTime;
        _animatorSaved_Save = ( _normalizedTime_Save <= 1.0f ) && _Animator.isInitialized;
        ctx.Custom ("_animatorSaved_Save", _animatorSaved_Save);
        // When the animator isn't saved, the remaining keys are absent and LoadGame skips reading
        // them.
        if (!_animatorSaved_Save)
            return;

        _animatorSaved_Save = true;
        _shortNameHash_Save = _Animator.GetCurrentAnimatorStateInfo (0).shortNameHash;
        _throwSpeedMultiplier_Save = _Animator.GetFloat(_throwSpeedHash);
        ctx.Custom ("_shortNameHash_Save", _shortNameHash_Save);
        ctx.Custom ("_normalizedTime_Save", _normalizedTime_Save);
        ctx.Custom ("_throwSpeedMultiplier_Save", _throwSpeedMultiplier_Save);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        // Activation is restored first; the fields then follow in the same keys and types SaveGame
        // wrote.
        gameObject.SetActive ((bool) ctx.Custom ("active"));

        _State = (EState) ctx.Custom ("_State");
        _spawnPoint = (Vector3) ctx.Custom ("_spawnPoint");
        _timer = (float) ctx.Custom ("_timer");
        _TargetStructure = (StructureController) ctx.Custom ("_TargetStructure", _TargetStructure);
        _rockHit = (bool) ctx.Custom ("_rockHit");
        _isDead = (bool) ctx.Custom ("_isDead");
        _savedHealth = (float) ctx.Custom ("_savedHealth");
        _damageDone = (float) ctx.Custom ("_damageDone");
        _targetDestroyed = (bool) ctx.Custom ("_targetDestroyed");
        _rockMissed = (bool) ctx.Custom ("_rockMissed");

        ctx.Trans ("Target", _Target.aimTarget, true, false, false);
        if (ctx.Version < 8) 
        {
            // Recreate MoleEster corrupted coordinates, keeping its current position
            var backupPosition = _MoleEster.transform.position;
            ctx.Trans ("MoleEster", _MoleEster.transform, true, true, false);
            _MoleEster.transform.position = backupPosition;
        } else
            ctx.Trans ("MoleEster", _MoleEster.transform, false, true, false);

        // Only turns targeting on; a mole saved untargetable keeps whatever its prefab state is.
        if ((bool) ctx.Custom ("isTargetable"))
            SetTargetable ();
        if ((bool) ctx.Custom ("rockTrail"))
            _RockTrail.Play (true);

        var radarCount = (int) ctx.Custom ("radarCount");
        for (var i = 0; i < radarCount; i++)
            ShowOnMiniMap ();

        _animatorSaved_Save = (bool) ctx.Custom ("_animatorSaved_Save");
        if (_animatorSaved_Save)
        {
            _shortNameHash_Save = (int) ctx.Custom ("_shortNameHash_Save");
            _normalizedTime_Save = (float) ctx.Custom ("_normalizedTime_Save");
            _throwSpeedMultiplier_Save = (float) ctx.Custom ("_throwSpeedMultiplier_Save");
        }

        // Radar tracking resumes only in states before StartDespawn, matching where Spawn
        // subscribes and StartDespawn unsubscribes.
        switch (_State)
        {
        case EState.Spawning:
        case EState.FadeInDecal:
        case EState.RinceAndRepeat:
            RadarController.StaticOnIsOperationalChanged += RadarOnIsOperationalChanged_Handler;
            break;
        }
    }

    /// <summary>
    /// Runs after every object has loaded, so the animator and rock controller can be set up
    /// against restored state.
    /// </summary>
    public void OnLoadFinished()
    {
        // A rock saved mid-flight is shown as the flying boulder and handed to the projectile's
        // own load completion.
        if (!_rockHit)
        {
            _RockModel.SetActive (false);
            _RockBoulder.SetActive (true);
            _RockExplode.SetActive (false);
            _RockController.OnLoadFinished ();
        }
        if ((gameObject.activeSelf) && (_animatorSaved_Save)) 
        {
            // Update(0) applies the saved state and time before ThrowSpeed is restored, so the
            // throw resumes at its saved speed.
            _Animator.Play (_shortNameHash_Save, 0, _normalizedTime_Save);
            _Animator.Update (0f);
            _Animator.SetFloat(_throwSpeedHash, _throwSpeedMultiplier_Save);
        }
    }
    #endregion ISaveLoad

    /// <summary>
    /// Explicit values keep states stable in saves, since _State is stored through ctx.Custom.
    /// </summary>
    private enum EState
    {
        Spawning = 0,
        FadeInDecal = 1,
        RinceAndRepeat = 2,
        FadeOutDecal = 3,
        Despawning = 4,
        WaitAfterDespawn = 5,
        NoOp = 6,
    }
}
