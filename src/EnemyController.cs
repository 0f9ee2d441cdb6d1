using System;
using System.Collections.Generic;
using Extensions.UnityEngine;
using UnityEngine;

/// <summary>
/// Base of every creature a hive sends (KamikazeController, RhinoController, PixerEliteController
/// and the plain creatures). EnemyManager spawns it from a pool and calls Init while it is still
/// inactive; activation spawns it into the world. From then on it asks its StructurePriority for a
/// structure, walks to a point in attack range of it (Alive, then GoingForStructure for the last
/// stretch) and attacks it every attackInterval (Attacking), by melee damage or by bullets. Prison
/// traps can lure it off its way, freeze bullets slow it, and towers only see it once it is
/// targetable (the hive's spawner makes it so once it has left the spawn). On death it raises died,
/// plays its death and goes back to the pool.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Health))]
public abstract class EnemyController : MonoBehaviour, IUnit, ITargetable, IMover, IShooter, IRadarDetectable, IColliderTriggerComponent, Updater.IElement, ISaveLoad
{
    /// <summary>
    /// Saved as numbers, so the existing values keep their order.
    /// </summary>
    public enum State
    {
        Alive,
        GoingForStructure,
        Attacking,
        Dead
    }

    public enum AttackType
    {
        /// <summary>
        /// Damages the target directly (attackDamage), with the hit effect on it.
        /// </summary>
        Melee,
        /// <summary>
        /// Fires the bullet prefab from the Bullet_Spawn_N points at the target.
        /// </summary>
        Bullet
    }

    #region Fields
    [Header("Model")]
    [SerializeField]
    private ModelRenderers _renderers;
    [SerializeField]
    private UnitHealthBar _healthBar;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    [Tooltip("The point towers aim at; the creature's root when not set.")]
    private GameObject _aimTarget;
    [SerializeField]
    [Tooltip("Colliders on the enemy layer, active only while the creature is targetable.")]
    private GameObject _targetableRoot;

    [Header("Attack")]
    [SerializeField]
    private AttackType _attackType = AttackType.Melee;
    [SerializeField]
    [Tooltip("Seconds between two attacks.")]
    private float _attackInterval = 2f;
    [SerializeField]
    [Tooltip("Distance in meters from the target's edge within which the creature attacks.")]
    private float _attackRange = 2f;
    [SerializeField]
    [Tooltip("Damage of a melee attack.")]
    private Damage _attackDamage = new Damage(string.Empty, 10f);
    [SerializeField]
    private BulletControllerBase _bulletPrefab;
    [SerializeField]
    private PooledMonoBehaviour _hitEffectPrefab;
    [SerializeField]
    [Tooltip("Distance in meters from the attack point at which the creature stops marching and goes straight for its target.")]
    private float _goForStructureDistance = 5f;

    [Header("Wandering")]
    [SerializeField]
    [Tooltip("Radius in meters of the area a creature without a target roams.")]
    private float _wanderRadius = 10f;
    [SerializeField]
    [Tooltip("Seconds a wandering creature waits at a point before it walks to the next.")]
    private float _wanderInterval = 4f;

    [Header("Death")]
    [SerializeField]
    [Tooltip("Seconds the dead creature stays for its death animation before it leaves the game.")]
    private float _deathTime = 3f;
    [SerializeField]
    private PooledMonoBehaviour _deathEffectPrefab;
    [SerializeField]
    private AudioClip _deathSound;

    /// <summary>
    /// How often the creature asks its priority for a target. The hive strategies recompute their
    /// attack area when asked, so this is not done every frame.
    /// </summary>
    private const float TARGET_UPDATE_INTERVAL = 1f;
    /// <summary>
    /// How often a creature that has not reached its attack point checks whether to move again.
    /// </summary>
    private const float MOVE_CHECK_INTERVAL = 1f;
    /// <summary>
    /// The attack point lies this share of the attack range inside it, so the creature still stands
    /// in range when it stops a little short.
    /// </summary>
    private const float ATTACK_POINT_RANGE_RATIO = 0.5f;
    /// <summary>
    /// A lured creature is on the trap once within this many meters of the trap's enemy point.
    /// </summary>
    private const float TRAP_ARRIVAL_DISTANCE = 0.5f;

    private static int animAttackID = Animator.StringToHash("attack");
    private static int animDieID = Animator.StringToHash("die");

    private static Updater.IGroup<EnemyController> _UpdaterGroup;

    protected Updater.IElementState _UpdaterElementState;
    protected bool awaked;
    /// <summary>
    /// True from an Init for a game load until OnLoadFinished: activation then leaves the loaded
    /// state alone.
    /// </summary>
    protected bool _gameLoading;

    private Health _health;
    private CharacterMover _characterMover;
    private float _prefabMaxHealth;
    private bool _healthBarInitialized;
    private EffectController areaEffectController = EffectController.dummy;
    private EffectController areaOverlapEffectController = EffectController.dummy;
    private Pool _bulletPool;
    private Pool _hitEffectPool;
    private Pool _deathEffectPool;
    private int _nextBulletSpawnIndex = 1;
    private List<BulletControllerBase> _liveBullets = new List<BulletControllerBase>();

    private float _timeToNextTargetUpdate;
    private float _timeToNextMove;
    /// <summary>
    /// Seconds spent on the current target without being in range of it.
    /// </summary>
    private float _timeChasingTarget;
    private Vector3 _wanderCenter;
    private float _timeToNextWander;
    private PrisonTrap _trap;
    private bool _onTrapReported;
    private EnemyBuffFreeze _freezeBuff;
    private float _timeToDespawn;
    private AudioSource _flyingAudioSource;

    private ShowCounter selectShowCounter;
    private ShowCounter highlightShowCounter;
    private ShowCounter radarShowCounter;
    private object _miniMapIcon;
    private Color? _highlightColor;

    private int _animatorStateHash_Save;
    private float _animatorNormalizedTime_Save;
    private bool _animatorSaved_Save;
    private float _loadedHealth = -1f;
    #endregion

    #region Properties
    public EnemySettings enemySettings { get; private set; }

    public UnitSettings settings { get { return enemySettings; } }

    public Hive hive { get; private set; }

    public StructurePriority structurePriority { get; private set; }

    public BulletSettings bulletSettings { get; private set; }

    public State state { get; private set; }

    public StructureController targetStructure { get; private set; }

    /// <summary>
    /// True once activation has put the creature into the world, until it dies.
    /// </summary>
    public bool isSpawned { get; private set; }

    /// <summary>
    /// While false the creature's enemy-layer colliders are off, so towers, traps and radars do not
    /// see it (a hive's creatures are not targetable until they have left the spawn).
    /// </summary>
    public bool isTargetable { get; private set; }

    /// <summary>
    /// True while the creature has no structure to attack and roams around.
    /// </summary>
    public bool isWandering { get; private set; }

    /// <summary>
    /// True while a prison trap has lured the creature to itself.
    /// </summary>
    public bool luredIntoTrap { get; private set; }

    public float speedRatio { get; private set; }

    /// <summary>
    /// Seconds to the next attack; counts down only while in range of the target.
    /// </summary>
    protected float timeToNextAttack { get; set; }

    protected Animator animator { get { return _animator; } }

    protected BulletSpawnPoints bulletSpawnPoints { get; set; }

    public CharacterMover characterMover
    {
        get
        {
            // Looked up on demand, because EnemySettings reads the prefab, which never wakes.
            if (_characterMover == null)
            {
                _characterMover = GetComponent<CharacterMover>();
            }
            return _characterMover;
        }
    }

    private Health health
    {
        get
        {
            if (_health == null)
            {
                _health = GetComponent<Health>();
            }
            return _health;
        }
    }

    public IRendererEvents rendererEvents { get { return _renderers.rendererEventsGroup; } }

    public AttackType attackType { get { return _attackType; } }

    /// <summary>
    /// The settings' value, scaled by the difficulty; the prefab's own before Init.
    /// </summary>
    public float attackInterval { get { return enemySettings != null ? enemySettings.attackInterval : _attackInterval; } }

    /// <summary>
    /// Attacks per minute; a 4 s interval gives 15.
    /// </summary>
    public float attackRate { get { return attackInterval > 0f ? 60f / attackInterval : 0f; } }

    /// <summary>
    /// Damage of one attack: the bullet's for bullet attackers, the melee damage otherwise.
    /// </summary>
    public float damageOnAttack
    {
        get
        {
            if (_attackType == AttackType.Bullet && _bulletPrefab != null)
            {
                return _bulletPrefab.maxDamage;
            }
            return _attackDamage.amount;
        }
    }

    public float speed { get { return enemySettings != null ? enemySettings.speed : characterMover.speed; } }

    public float acceleration { get { return enemySettings != null ? enemySettings.acceleration : characterMover.acceleration; } }

    public float angularSpeed { get { return enemySettings != null ? enemySettings.angularSpeed : characterMover.angularSpeed; } }

    public int avoidancePriority
    {
        get { return characterMover.avoidancePriority; }
        set { characterMover.avoidancePriority = value; }
    }

    public int areaMask { get { return characterMover.areaMask; } }

    public bool hasPath { get { return characterMover.hasPath; } }

    public bool pathPending { get { return characterMover.pathPending; } }

    public Vector3 destination { get { return characterMover.destination; } }

    public Vector3? finalDestination { get { return characterMover.finalDestination; } }

    /// <summary>
    /// The path is computed and ends where the creature wants to go (within its attack reach), so
    /// it does not stop at the edge of a part of the map it cannot leave.
    /// </summary>
    public bool isPathToDestination
    {
        get { return !characterMover.pathPending && characterMover.hasPath && PathEndsAtFinalDestination(); }
    }

    /// <summary>
    /// Checked right after ForcePathRecalc, which sets a freshly computed path even while the agent
    /// still reports a pending one.
    /// </summary>
    public bool isForcedPathToDestination
    {
        get { return PathEndsAtFinalDestination(); }
    }

    public bool IsEnemyFrozen { get { return _freezeBuff != null && _freezeBuff.timeLeft > 0f; } }

    /// <summary>
    /// The creature is within attack range of its target's edge.
    /// </summary>
    public bool targetStructureInRange
    {
        get
        {
            return targetStructure != null && UnitLocator.IsInArea(transform.position, _attackRange + radius, targetStructure, false);
        }
    }
    #endregion

    #region Lifecycle
    protected virtual void Awake()
    {
        if (awaked)
        {
            return;
        }
        awaked = true;

        // Subclasses join their own updater group before calling this; the others share one.
        if (_UpdaterElementState == null)
        {
            if (_UpdaterGroup == null)
            {
                _UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<EnemyController>();
            }
            _UpdaterElementState = _UpdaterGroup.CreateElementState(this);
        }

        if (_animator == null)
        {
            _animator = GetComponentInChildren<Animator>(true);
        }
        if (_aimTarget == null)
        {
            _aimTarget = gameObject;
        }

        _prefabMaxHealth = health.MaxHealthValue();
        health.healthValueChanged += Health_healthValueChanged;
        health.died += Health_died;
        health.isDamagedChanged += Health_isDamagedChanged;

        _renderers.Init(this, transform.position, ModelRenderers.InitFlags.None);
        _renderers.rendererEventsGroup.becameVisible += OnRendererBecameVisible;
        _renderers.rendererEventsGroup.becameInvisible += OnRendererBecameInvisible;

        if (_attackType == AttackType.Bullet)
        {
            bulletSpawnPoints = new BulletSpawnPoints(gameObject);
        }

        if (PoolManager.instanceExists)
        {
            if (_bulletPrefab != null)
            {
                _bulletPool = PoolManager.instance.GetPool(gameObject.scene, _bulletPrefab.gameObject);
            }
            if (_hitEffectPrefab != null)
            {
                _hitEffectPool = PoolManager.instance.GetPool(gameObject.scene, _hitEffectPrefab.gameObject);
            }
            if (_deathEffectPrefab != null)
            {
                _deathEffectPool = PoolManager.instance.GetPool(gameObject.scene, _deathEffectPrefab.gameObject);
            }
        }

        new UnitHighlightingSwitchController(this, gameObject);

        speedRatio = 1f;
        SetTargetableColliders(false);
    }

    /// <summary>
    /// Called by EnemyManager on the inactive instance, for a spawn and for a load. A spawn starts a
    /// fresh life (the instance may come back from the pool); a load only sets the references the
    /// save does not hold, and LoadGame restores the rest.
    /// </summary>
    public virtual void Init(bool gameLoading, Hive hive, NavigationManager navigationManager, StructurePriority structurePriority, EnemySettings enemySettings, BulletSettings bulletSettings, GamePlayerSettings.Difficulty difficulty)
    {
        Awake();

        _gameLoading = gameLoading;
        this.hive = hive;
        this.structurePriority = structurePriority;
        this.enemySettings = enemySettings;
        this.bulletSettings = bulletSettings;

        health.damageModifier = enemySettings.damageModifier;
        // A difficulty without values (the default struct) leaves the prefab's health.
        float healthRatio = difficulty.EnemyHealth > 0f ? difficulty.EnemyHealth : 1f;
        health.SetMaxHealthValue(_prefabMaxHealth * healthRatio);

        FlyingEnemySettings flyingEnemySettings = enemySettings as FlyingEnemySettings;
        characterMover.Init(gameLoading, true, navigationManager, _animator, enemySettings.walkingSpeedVariance,
            flyingEnemySettings != null ? flyingEnemySettings.flyingHeightVariance : 0f,
            enemySettings.speed, enemySettings.acceleration, enemySettings.angularSpeed);

        if (GameLogic.instanceExists && GameLogic.instance.gameSettings != null && GameLogic.instance.gameSettings.structure != null)
        {
            if (areaEffectController.target == null)
            {
                areaEffectController = new EffectController(gameObject, GameLogic.instance.gameSettings.structure.areaEffect);
                areaOverlapEffectController = new EffectController(gameObject, GameLogic.instance.gameSettings.structure.areaOverlapEffect);
            }
            if (!_healthBarInitialized && enemySettings.commonEnemySettings != null)
            {
                _healthBarInitialized = true;
                _healthBar.Init(GameLogic.instance.healthBarManager, this, enemySettings.commonEnemySettings.healthBarPool, ShouldDisplayHealthBar, HealthRatio);
            }
        }

        if (!gameLoading)
        {
            // A pooled instance starts a new life: nothing of the last one stays.
            // Health refills when the instance is activated (Health.OnEnable).
            died = null;
            state = State.Alive;
            isSpawned = false;
            isWandering = false;
            luredIntoTrap = false;
            _trap = null;
            _onTrapReported = false;
            SetTargetInternal(null);
            SetTargetableColliders(false);
            isTargetable = false;
            timeToNextAttack = 0f;
            _timeToNextTargetUpdate = 0f;
            _timeToNextMove = 0f;
            _timeChasingTarget = 0f;
            _timeToDespawn = 0f;
            _nextBulletSpawnIndex = 1;
            _liveBullets.Clear();
            if (_freezeBuff != null)
            {
                Unfreeze();
            }
            speedRatio = 1f;
            selectShowCounter.Reset(0);
            highlightShowCounter.Reset(0);
            radarShowCounter.Reset(0);
            _highlightColor = null;
            _renderers.EnableRenderers();
        }
    }

    protected virtual void OnEnable()
    {
        _UpdaterElementState.Enabled = true;

        // While loading, the save holds whether the creature was spawned and where its mover was. A
        // creature that was never given its settings (one placed in a scene, which GameLogic takes
        // out) is not spawned.
        if (!_gameLoading && state != State.Dead && !isSpawned && enemySettings != null)
        {
            Spawn();
        }
        if (isSpawned)
        {
            PlayFlyingSound();
        }
    }

    protected virtual void Start()
    {
        // Renderer events come only on a change, so a creature spawned out of view turns its
        // animator off here.
        if (rendererEvents != null && !rendererEvents.isVisible)
        {
            OnRendererBecameInvisibleInternal();
        }
    }

    protected virtual void OnDisable()
    {
        _UpdaterElementState.Enabled = false;
        StopFlyingSound();
    }

    protected virtual void OnDestroy()
    {
        if (targetStructure != null)
        {
            targetStructure.died -= TargetStructure_died;
        }
        HideOnMiniMap(true);
        if (destroyed != null)
        {
            destroyed(this);
        }
    }

    private void Spawn()
    {
        characterMover.enabled = true;
        isSpawned = true;
        _wanderCenter = transform.position;
        // The target is asked for on the first update.
        _timeToNextTargetUpdate = 0f;
        _healthBar.RefreshDisplay();
    }

    /// <summary>
    /// Removes the creature from the game: back to its pool, or destroyed when it has none.
    /// </summary>
    private void Despawn()
    {
        _UpdaterElementState.Enabled = false;
        PooledMonoBehaviour pooled = GetComponent<PooledMonoBehaviour>();
        if (pooled != null)
        {
            pooled.Destroy();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    #endregion

    #region Update
    public void UpdaterUpdate(Updater.Time time)
    {
        float deltaTime = time.deltaTime;
        if (state != State.Dead && _freezeBuff != null && !_freezeBuff.Update(this, deltaTime))
        {
            Unfreeze();
        }
        Update_State(deltaTime);
    }

    public void UpdaterLateUpdate(Updater.Time time)
    {
        _healthBar.UpdatePositionAndRotation();
    }

    /// <summary>
    /// One step of the creature's behaviour. Subclasses run their own states around it.
    /// </summary>
    protected virtual void Update_State(float deltaTime)
    {
        if (state == State.Dead)
        {
            _timeToDespawn -= deltaTime;
            if (_timeToDespawn <= 0f)
            {
                Despawn();
            }
            return;
        }
        if (!isSpawned)
        {
            return;
        }

        if (luredIntoTrap)
        {
            Update_MoveToTrap();
            return;
        }

        Update_UpdateTarget(deltaTime);

        if (targetStructure == null || !targetStructure.CanBeAttacked())
        {
            if (state != State.Alive)
            {
                state = State.Alive;
            }
            Update_Wander(deltaTime);
            return;
        }
        isWandering = false;

        if (targetStructureInRange)
        {
            _timeChasingTarget = 0f;
            if (state != State.Attacking)
            {
                state = State.Attacking;
                characterMover.Stop();
            }
            // Turning only happens while standing, toward the look-at point.
            characterMover.SetLookAt(targetStructure.transform.position);

            // Slowed creatures also attack more slowly.
            timeToNextAttack -= deltaTime * speedRatio;
            if (timeToNextAttack <= 0f)
            {
                timeToNextAttack = attackInterval;
                Attack();
            }
            return;
        }

        if (state == State.Attacking)
        {
            // The target moved or the creature was pushed away: it goes back to it.
            state = State.GoingForStructure;
            MoveToAttackRange(0f);
        }
        else if (state == State.Alive && DistanceToAttackRange() <= _goForStructureDistance)
        {
            state = State.GoingForStructure;
            MoveToAttackRange(0f);
        }
        else if (TryToMove(deltaTime))
        {
            MoveToAttackRange(0f);
        }

        // A creature that chases one target for this long without reaching it is stuck behind
        // something: its path is computed again and its priority asked again.
        _timeChasingTarget += deltaTime;
        float maxAttackTime = (enemySettings != null && enemySettings.commonEnemySettings != null) ? enemySettings.commonEnemySettings.maxAttackTime : 60f;
        if (_timeChasingTarget > maxAttackTime)
        {
            _timeChasingTarget = 0f;
            ForcePathRecalc(true);
            RefreshTarget();
        }
    }

    /// <summary>
    /// Asks the priority for a target every TARGET_UPDATE_INTERVAL seconds, and at once when the
    /// current one can no longer be attacked.
    /// </summary>
    protected void Update_UpdateTarget(float deltaTime)
    {
        _timeToNextTargetUpdate -= deltaTime;
        if (_timeToNextTargetUpdate <= 0f || (targetStructure != null && !targetStructure.CanBeAttacked()))
        {
            _timeToNextTargetUpdate = TARGET_UPDATE_INTERVAL;
            RefreshTarget();
        }
    }

    /// <summary>
    /// Takes the target the priority gives now. A lured or dead creature keeps what it has.
    /// </summary>
    public void RefreshTarget()
    {
        if (state == State.Dead || luredIntoTrap)
        {
            return;
        }
        StructureController target = structurePriority != null ? structurePriority.GetTargetStructure() : null;
        if (target != null && !target.CanBeAttacked())
        {
            target = null;
        }
        SetTarget(target);
    }

    protected virtual void SetTarget(StructureController structure)
    {
        if (structure == targetStructure)
        {
            return;
        }
        SetTargetInternal(structure);
        _timeChasingTarget = 0f;
        if (state == State.Dead)
        {
            return;
        }
        if (structure != null)
        {
            isWandering = false;
            if (state != State.Alive)
            {
                state = State.Alive;
            }
            MoveToAttackRange(0f);
        }
        else if (state != State.Alive)
        {
            state = State.Alive;
        }
    }

    private void SetTargetInternal(StructureController structure)
    {
        if (targetStructure != null)
        {
            targetStructure.died -= TargetStructure_died;
        }
        targetStructure = structure;
        if (targetStructure != null)
        {
            targetStructure.died += TargetStructure_died;
        }
    }

    private void TargetStructure_died(IHealth structureHealth)
    {
        if ((object)structureHealth == (object)targetStructure)
        {
            _timeToNextTargetUpdate = TARGET_UPDATE_INTERVAL;
            RefreshTarget();
            if ((object)structureHealth == (object)targetStructure)
            {
                SetTarget(null);
            }
        }
    }

    /// <summary>
    /// Sends the creature to a point in attack range of its target, on its own side of it. A
    /// non-zero angle (degrees) turns that side at random by up to that much either way, so a
    /// charge or a crowd does not all come in on one line.
    /// </summary>
    protected void MoveToAttackRange(float angle)
    {
        if (targetStructure == null)
        {
            return;
        }
        Vector3 structurePosition = targetStructure.transform.position;
        Vector3 direction = transform.position - structurePosition;
        direction.y = 0f;
        if (direction.sqrMagnitude < 0.0001f)
        {
            direction = transform.forward;
            direction.y = 0f;
            if (direction.sqrMagnitude < 0.0001f)
            {
                direction = Vector3.forward;
            }
        }
        direction.Normalize();
        if (angle != 0f)
        {
            direction = Quaternion.Euler(0f, UnityEngine.Random.Range(-angle, angle), 0f) * direction;
        }
        float distance = targetStructure.radius + radius + _attackRange * ATTACK_POINT_RANGE_RATIO;
        SetDestination(structurePosition + direction * distance);
        characterMover.SetLookAt(structurePosition);
        _timeToNextMove = MOVE_CHECK_INTERVAL;
    }

    /// <summary>
    /// True when the creature, not yet in range, should be given its attack point again: every
    /// MOVE_CHECK_INTERVAL seconds, if its mover stopped, lost its path, or heads for a point that
    /// is no longer in range of the target (the structure was moved).
    /// </summary>
    protected bool TryToMove(float deltaTime)
    {
        _timeToNextMove -= deltaTime;
        if (0f < _timeToNextMove)
        {
            return false;
        }
        _timeToNextMove = MOVE_CHECK_INTERVAL;
        if (targetStructure == null || characterMover.pathPending)
        {
            return false;
        }
        if (!characterMover.isMovingToDestination)
        {
            return true;
        }
        Vector3? moverDestination = characterMover.finalDestination;
        return moverDestination == null || !UnitLocator.IsInArea(moverDestination.Value, _attackRange + radius, targetStructure, false);
    }

    /// <summary>
    /// Only a mover whose agent is on the nav mesh takes a destination: a flying one has its agent off while it
    /// lifts off, and is sent again once it flies (TryToMove).
    /// </summary>
    public void SetDestination(Vector3 position)
    {
        if (characterMover.isOnNavMesh)
        {
            characterMover.SetDestination(position);
        }
    }

    public void ForcePathRecalc(bool ignoreHasPath)
    {
        characterMover.ForcePathRecalc(ignoreHasPath);
    }

    private float DistanceToAttackRange()
    {
        return UnitLocator.DistanceFromAreaEdge(transform.position, _attackRange + radius, targetStructure, false);
    }

    private bool PathEndsAtFinalDestination()
    {
        Vector3? moverDestination = characterMover.finalDestination;
        if (moverDestination == null)
        {
            return false;
        }
        Vector3[] corners = characterMover.path.corners;
        if (corners == null || corners.Length == 0)
        {
            return false;
        }
        // Within the creature's reach of the point is close enough: it only has to attack from
        // there.
        return UnitLocator.Distance(corners[corners.Length - 1], moverDestination.Value) <= _attackRange + radius;
    }

    /// <summary>
    /// Roams around the point where wandering began: a new random point each _wanderInterval
    /// seconds once the last one is reached.
    /// </summary>
    private void Update_Wander(float deltaTime)
    {
        if (!isWandering)
        {
            isWandering = true;
            _wanderCenter = transform.position;
            _timeToNextWander = 0f;
        }
        if (characterMover.pathPending || characterMover.isMovingToDestination)
        {
            return;
        }
        _timeToNextWander -= deltaTime;
        if (_timeToNextWander <= 0f)
        {
            _timeToNextWander = _wanderInterval;
            Vector2 offset = UnityEngine.Random.insideUnitCircle * _wanderRadius;
            Vector3 wanderPoint = _wanderCenter + new Vector3(offset.x, 0f, offset.y);
            SetDestination(wanderPoint);
            characterMover.SetLookAt(wanderPoint);
        }
    }
    #endregion

    #region Attack
    private void Attack()
    {
        if (_animator != null && _animator.enabled)
        {
            _animator.SetTrigger(animAttackID);
        }
        HitStructure(targetStructure);
    }

    /// <summary>
    /// One attack on the structure: a bullet at it, or melee damage to it. With no structure the
    /// attack goes off where the creature stands (a kamikaze's blast): the bullet flies without a
    /// target, or the melee damage hits every structure in attack range.
    /// </summary>
    protected virtual void HitStructure(StructureController structure)
    {
        if (_attackType == AttackType.Bullet && _bulletPrefab != null)
        {
            FireBullet(structure);
        }
        else if (structure != null)
        {
            HitStructureWithDamage(structure, _attackDamage, _hitEffectPool);
        }
        else
        {
            foreach (StructureController structureInRange in UnitLocator.StructuresInArea(transform.position, _attackRange + radius, false))
            {
                if (structureInRange.CanBeAttacked())
                {
                    HitStructureWithDamage(structureInRange, _attackDamage, _hitEffectPool);
                }
            }
            if (_hitEffectPool != null)
            {
                _hitEffectPool.TakeInstance(transform.position, transform.rotation);
            }
        }

        if (structure != null)
        {
            structure.StructureAttacked(this);
        }
        if (enemySettings != null && enemySettings.onAttackSound != null)
        {
            AL.SoundManager.SoundManager.instance.PlaySoundEffect(enemySettings.onAttackSound, transform.position);
        }
    }

    /// <summary>
    /// Damages the structure and tells the hive; the effect, when given, shows on the structure's
    /// side facing the creature.
    /// </summary>
    protected void HitStructureWithDamage(StructureController structure, Damage damage, Pool hitEffectPool)
    {
        if (structure == null || !structure.IsAlive())
        {
            return;
        }
        structure.Damage(damage, this);
        if (hive != null)
        {
            hive.StructureDamaged(this, structure);
        }
        if (hitEffectPool != null)
        {
            Vector3 structurePosition = structure.transform.position;
            Vector3 direction = transform.position - structurePosition;
            direction.y = 0f;
            Vector3 hitPosition = direction.sqrMagnitude > 0.0001f ? structurePosition + direction.normalized * structure.radius : structurePosition;
            hitPosition.y = transform.position.y;
            hitEffectPool.TakeInstance(hitPosition, transform.rotation);
        }
    }

    /// <summary>
    /// Fires one bullet from the next spawn point, in turn, at the structure (or at nothing).
    /// </summary>
    private void FireBullet(StructureController structure)
    {
        int spawnIndex = _nextBulletSpawnIndex;
        if (bulletSpawnPoints == null || bulletSpawnPoints.GetBulletSpawnPoint(spawnIndex) == null)
        {
            spawnIndex = 1;
        }
        _nextBulletSpawnIndex = spawnIndex + 1;

        Action<GameObject> initialize = instance =>
        {
            BulletControllerBase bullet = instance.GetComponent<BulletControllerBase>();
            bullet.SpawnIndex = spawnIndex;
            bullet.Init(bulletSettings, this, structure);
            _liveBullets.Add(bullet);
        };
        if (_bulletPool != null)
        {
            _bulletPool.TakeInstance(initialize);
        }
        else
        {
            BulletControllerBase bullet = _bulletPrefab.InstantiateInactive();
            initialize(bullet.gameObject);
            bullet.gameObject.SetActive(true);
        }
    }
    #endregion

    #region Trap
    /// <summary>
    /// A prison trap asks the creature to come to it. It refuses when it cannot be trapped, is
    /// already lured, or is not (or no longer) in the world.
    /// </summary>
    public virtual bool LureIntoTrap(PrisonTrap trap)
    {
        if (trap == null || luredIntoTrap || !IsAlive() || !isSpawned || enemySettings == null || !enemySettings.canBeTrapped)
        {
            return false;
        }
        luredIntoTrap = true;
        _trap = trap;
        _onTrapReported = false;
        isWandering = false;
        if (state != State.Alive)
        {
            state = State.Alive;
        }
        SetDestination(trap.enemyDestination);
        characterMover.SetLookAt(trap.enemyDestination);
        return true;
    }

    /// <summary>
    /// The trap lets the creature go; it takes up its attack again.
    /// </summary>
    public void UnlureFromTrap()
    {
        if (!luredIntoTrap)
        {
            return;
        }
        luredIntoTrap = false;
        _trap = null;
        _onTrapReported = false;
        if (IsAlive())
        {
            SetTargetInternal(null);
            _timeToNextTargetUpdate = TARGET_UPDATE_INTERVAL;
            RefreshTarget();
        }
    }

    /// <summary>
    /// The trap closed on the creature: it leaves the game without a death and without counting as
    /// a kill (the trap counts the capture).
    /// </summary>
    public void KillByTrap()
    {
        luredIntoTrap = false;
        _trap = null;
        _renderers.DisableRenderers();
        Die(false, false);
    }

    private void Update_MoveToTrap()
    {
        if (_trap == null)
        {
            UnlureFromTrap();
            return;
        }
        Vector3 trapPoint = _trap.enemyDestination;
        bool onTrap = UnitLocator.Distance(transform.position, trapPoint) <= Mathf.Max(TRAP_ARRIVAL_DISTANCE, characterMover.stoppingDistance)
            || (!characterMover.pathPending && !characterMover.isMovingToDestination && UnitLocator.Distance(transform.position, trapPoint) <= radius + TRAP_ARRIVAL_DISTANCE);
        if (onTrap)
        {
            if (!_onTrapReported)
            {
                _onTrapReported = true;
                characterMover.Stop();
                // The trap may catch the creature or let it go from here.
                _trap.EnemyOnTrap(this);
            }
        }
        else
        {
            _onTrapReported = false;
            Vector3? moverDestination = characterMover.finalDestination;
            // The trap may have moved since the creature set off.
            if (!characterMover.pathPending && (moverDestination == null || TRAP_ARRIVAL_DISTANCE < UnitLocator.Distance(moverDestination.Value, trapPoint)))
            {
                SetDestination(trapPoint);
            }
        }
    }
    #endregion

    #region Freeze
    public virtual void Freeze(EnemyBuffFreeze.Parameters parameters)
    {
        if (!IsAlive())
        {
            return;
        }
        if (_freezeBuff == null)
        {
            var freezeBuff = new EnemyBuffFreeze();
            if (freezeBuff.Assign(this))
            {
                _freezeBuff = freezeBuff;
                _freezeBuff.InitParameters(parameters);
            }
        }
        else
        {
            _freezeBuff.UpdateParameters(parameters);
        }
    }

    public void Unfreeze()
    {
        if (_freezeBuff != null)
        {
            EnemyBuffFreeze freezeBuff = _freezeBuff;
            _freezeBuff = null;
            freezeBuff.Unassign(this);
        }
    }

    /// <summary>
    /// Scales the walking speed (1 is normal); the freeze buff slows the creature with it.
    /// </summary>
    public void SetSpeedRatio(float ratio)
    {
        speedRatio = ratio;
        characterMover.SetSpeedRatio(ratio);
        if (_animator != null)
        {
            _animator.speed = ratio;
        }
    }

    public void AddMaterial(Material material, List<Material> createdMaterials)
    {
        _renderers.AddMaterial(material, createdMaterials);
    }

    public void RemoveMaterial(Material material)
    {
        _renderers.RemoveMaterial(material);
    }
    #endregion

    #region Targetable
    /// <summary>
    /// Lets towers, traps and radars see the creature from now on.
    /// </summary>
    public void MakeTargetable()
    {
        if (isTargetable || !IsAlive())
        {
            return;
        }
        isTargetable = true;
        SetTargetableColliders(true);
        _healthBar.RefreshDisplay();
    }

    private void MakeUntargetable()
    {
        isTargetable = false;
        SetTargetableColliders(false);
        // Switching colliders off sends no trigger exit, so the trigger ranges are told directly.
        if (OnCollidersDisabled != null)
        {
            OnCollidersDisabled(this, WorldUtils.EnemyLayer);
        }
    }

    private void SetTargetableColliders(bool active)
    {
        if (_targetableRoot != null && _targetableRoot != gameObject)
        {
            _targetableRoot.SetActive(active);
        }
    }
    #endregion

    #region Death
    private void Health_died()
    {
        OnDied();
    }

    /// <summary>
    /// Health reached zero. A creature killed by damage counts as the player's kill.
    /// </summary>
    protected virtual void OnDied()
    {
        if (state != State.Dead)
        {
            Die(true, true);
        }
    }

    /// <summary>
    /// Ends the creature's life once: it stops, drops its target, trap and freeze, stops being
    /// targetable, raises died and, with showDeath, plays its death before it leaves the game.
    /// </summary>
    protected virtual void Die(bool killedByPlayer, bool showDeath)
    {
        if (state == State.Dead)
        {
            return;
        }
        state = State.Dead;
        isSpawned = false;
        isWandering = false;

        if (luredIntoTrap)
        {
            luredIntoTrap = false;
            _trap = null;
        }
        SetTargetInternal(null);
        Unfreeze();

        if (characterMover.enabled)
        {
            characterMover.Stop();
            characterMover.enabled = false;
        }
        StopFlyingSound();
        MakeUntargetable();
        HideOnMiniMap(true);
        for (int i = _liveBullets.Count - 1; i >= 0; i--)
        {
            BulletControllerBase bullet = _liveBullets[i];
            if (bullet != null && bullet.deactivateWithOwner && bullet.gameObject.activeSelf)
            {
                bullet.Deactivate();
            }
        }
        _liveBullets.Clear();

        // Health follows, so IsAlive is false for whoever asks from the died handlers.
        if (health.IsAlive())
        {
            health.SetHealthValue(0f);
        }
        _healthBar.RefreshDisplay();

        if (killedByPlayer && enemySettings != null && GameLogic.instanceExists && GameLogic.instance.player != null)
        {
            GameLogic.instance.player.Enemies.EnemyKilled(enemySettings.EnemyType);
        }

        if (isInteractiveChanged != null)
        {
            isInteractiveChanged(this);
        }
        if (died != null)
        {
            died(this);
        }

        if (showDeath)
        {
            _timeToDespawn = _deathTime;
            if (_animator != null)
            {
                _animator.enabled = rendererEvents != null && rendererEvents.isVisible;
                _animator.SetTrigger(animDieID);
            }
            if (_deathEffectPool != null)
            {
                _deathEffectPool.TakeInstance(transform.position, transform.rotation);
            }
            if (_deathSound != null)
            {
                AL.SoundManager.SoundManager.instance.PlaySoundEffect(_deathSound.name, transform.position);
            }
        }
        else
        {
            // Leaves on the next update, outside the died handlers.
            _timeToDespawn = 0f;
        }
    }
    #endregion

    #region Rendering
    private void OnRendererBecameVisible()
    {
        _healthBar.RefreshDisplay();
        OnRendererBecameVisibleInternal();
    }

    private void OnRendererBecameInvisible()
    {
        _healthBar.RefreshDisplay();
        OnRendererBecameInvisibleInternal();
    }

    /// <summary>
    /// The animator runs only while the creature is seen.
    /// </summary>
    protected virtual void OnRendererBecameVisibleInternal()
    {
        if (_animator != null && !_animator.enabled)
        {
            _animator.enabled = true;
        }
    }

    protected virtual void OnRendererBecameInvisibleInternal()
    {
        // A dying creature keeps animating, so its death plays out.
        if (_animator != null && state != State.Dead)
        {
            _animator.enabled = false;
        }
    }
    #endregion

    #region IHealth
    public event Action<IHealth, float> healthValueChanged;
    public event Action<IHealth> died;

    public bool isInvulnerable
    {
        get { return health.isInvulnerable; }
        set { health.isInvulnerable = value; }
    }

    public float HealthValue()
    {
        return health.HealthValue();
    }

    public void SetHealthValue(float value)
    {
        health.SetHealthValue(value);
    }

    public float MaxHealthValue()
    {
        return health.MaxHealthValue();
    }

    public float HealthRatio()
    {
        return health.HealthRatio();
    }

    public void Damage(Damage damage, ISaveLoad DamageSource = null)
    {
        if (state != State.Dead)
        {
            health.Damage(damage);
        }
    }

    public void Damage(float amount, ISaveLoad DamageSource = null)
    {
        if (state != State.Dead)
        {
            health.Damage(amount);
        }
    }

    public void Heal(float amount)
    {
        if (state != State.Dead)
        {
            health.Heal(amount);
        }
    }

    public bool IsAlive()
    {
        return state != State.Dead && health.IsAlive();
    }

    public bool IsDamaged()
    {
        return state == State.Dead || health.IsDamaged();
    }

    private void Health_healthValueChanged(float value)
    {
        _healthBar.ratio = HealthRatio();
        if (healthValueChanged != null)
        {
            healthValueChanged(this, value);
        }
    }

    private void Health_isDamagedChanged(bool damaged)
    {
        _healthBar.RefreshDisplay();
    }

    private bool ShouldDisplayHealthBar()
    {
        return IsAlive() && IsDamaged() && isTargetable && rendererEvents != null && rendererEvents.isVisible;
    }
    #endregion

    #region ITargetable
    public GameObject aimTarget { get { return _aimTarget != null ? _aimTarget : gameObject; } }

    public string targetTag { get { return enemySettings != null ? enemySettings.targetTag : string.Empty; } }
    #endregion

    #region IUnit
    public event Action<IUnit> isInteractiveChanged;
    public event Action<IUnit, bool> isSelectedChanged;
    public event Action<IUnit, bool> isHighlightedChanged;
    public event Action<IUnit, Color?> highlightColorChanged;
    public event Action<IUnit> destroyed;

    public float radius { get { return characterMover.radius; } }

    public Bounds bounds
    {
        get
        {
            Bounds rendererBounds = _renderers.localBounds;
            rendererBounds.center += transform.position;
            return rendererBounds;
        }
    }

    public Vector3 actionsPosition
    {
        get
        {
            Bounds unitBounds = bounds;
            return new Vector3(unitBounds.center.x, unitBounds.max.y, unitBounds.center.z);
        }
    }

    public bool isInteractive { get { return IsAlive(); } }

    public bool isSelected { get { return selectShowCounter.isShown; } }

    public bool isHighlighted { get { return highlightShowCounter.isShown; } }

    public Color? highlightColor
    {
        get { return _highlightColor; }
        set
        {
            if (_highlightColor != value)
            {
                _highlightColor = value;
                if (highlightColorChanged != null)
                {
                    highlightColorChanged(this, _highlightColor);
                }
            }
        }
    }

    public void Select()
    {
        if (selectShowCounter.Show())
        {
            if (enemySettings != null && enemySettings.onSelectSound != null)
            {
                AL.SoundManager.SoundManager.instance.PlaySoundEffect(enemySettings.onSelectSound, transform.position);
            }
            if (isSelectedChanged != null)
            {
                isSelectedChanged(this, true);
            }
        }
    }

    public void Deselect()
    {
        if (selectShowCounter.Hide())
        {
            if (isSelectedChanged != null)
            {
                isSelectedChanged(this, false);
            }
        }
    }

    public void Highlight()
    {
        if (highlightShowCounter.Show())
        {
            if (isHighlightedChanged != null)
            {
                isHighlightedChanged(this, true);
            }
        }
    }

    public void Dehighlight()
    {
        if (highlightShowCounter.Hide())
        {
            highlightColor = null;
            if (isHighlightedChanged != null)
            {
                isHighlightedChanged(this, false);
            }
        }
    }
    #endregion

    #region IMover
    public void ShowArea()
    {
        areaEffectController.Show();
    }

    public void HideArea()
    {
        areaEffectController.Hide();
    }

    public void ShowAreaOverlap()
    {
        if (areaOverlapEffectController.Show())
        {
            areaEffectController.Deactivate();
        }
    }

    public void HideAreaOverlap()
    {
        if (areaOverlapEffectController.Hide())
        {
            areaEffectController.Activate();
        }
    }

    public bool IsOnGround()
    {
        return characterMover.land;
    }
    #endregion

    #region IShooter
    /// <summary>
    /// The Bullet_Spawn_N child; a creature without any shoots from its aim target.
    /// </summary>
    public Transform GetSpawnPoint(int index)
    {
        Transform spawnPoint = bulletSpawnPoints != null ? bulletSpawnPoints.GetBulletSpawnPoint(index) : null;
        if (spawnPoint == null && index == 1 && (bulletSpawnPoints == null || bulletSpawnPoints.GetBulletSpawnPoint(2) == null))
        {
            spawnPoint = aimTarget.transform;
        }
        return spawnPoint;
    }

    /// <summary>
    /// The hive learns of each structure a bullet damaged, as of a melee hit.
    /// </summary>
    public void HandleVictimsHit(IEnumerable<IHealth> victimsHit)
    {
        if (hive == null)
        {
            return;
        }
        foreach (IHealth victim in victimsHit)
        {
            StructureController structure = victim as StructureController;
            if (structure != null)
            {
                hive.StructureDamaged(this, structure);
            }
        }
    }

    public void BulletDeactivated(BulletControllerBase bullet)
    {
        _liveBullets.Remove(bullet);
    }
    #endregion

    #region IRadarDetectable
    public void EnteredRadarRange(RadarController radar)
    {
        if (radarShowCounter.Show() && IsAlive())
        {
            ShowOnMiniMap();
        }
    }

    public void ExitedRadarRange(RadarController radar)
    {
        if (radarShowCounter.Hide())
        {
            HideOnMiniMap(false);
        }
    }

    private void ShowOnMiniMap()
    {
        if (_miniMapIcon == null && enemySettings != null && GameLogic.instanceExists && GameLogic.instance.miniMapRenderer != null)
        {
            _miniMapIcon = GameLogic.instance.miniMapRenderer.ShowIcon(transform, enemySettings.miniMapIconRadius, MiniMapRenderer.EMiniMapIcon.ENEMY, MiniMapRenderer.EArrayOffset.ENEMY, true, enemySettings.MiniMapIconColor);
        }
    }

    /// <summary>
    /// A forced hide drops every radar's request at once (death).
    /// </summary>
    private void HideOnMiniMap(bool force)
    {
        if (force)
        {
            radarShowCounter.Reset(0);
        }
        if (_miniMapIcon != null && GameLogic.instanceExists && GameLogic.instance.miniMapRenderer != null)
        {
            GameLogic.instance.miniMapRenderer.RemoveIcon(_miniMapIcon);
        }
        _miniMapIcon = null;
    }
    #endregion

    #region IColliderTriggerComponent
    public event Action<IColliderTriggerComponent, int> OnCollidersDisabled;
    #endregion

    #region Sound
    private void PlayFlyingSound()
    {
        FlyingEnemySettings flyingEnemySettings = enemySettings as FlyingEnemySettings;
        if (_flyingAudioSource == null && flyingEnemySettings != null && flyingEnemySettings.flyingSound != null && state != State.Dead)
        {
            _flyingAudioSource = AL.SoundManager.SoundManager.instance.PlaySoundEffectReference(flyingEnemySettings.flyingSound, transform, true);
        }
    }

    private void StopFlyingSound()
    {
        if (_flyingAudioSource != null)
        {
            AL.SoundManager.SoundManager.instance.StopSoundEffect(_flyingAudioSource);
            _flyingAudioSource = null;
        }
    }
    #endregion

    #region ISaveLoad
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Prefab(name, true);
        DoSaveGame(ctx);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        DoLoadGame(ctx);
    }

    protected virtual void DoSaveGame(ISaveLoadContext ctx)
    {
        ctx.Trans("transform", transform, true, true, false);
        ctx.Custom("hive", hive);
        ctx.Custom("structurePriority", structurePriority);
        ctx.Custom("state", state);
        ctx.Custom("isSpawned", isSpawned);
        ctx.Custom("isTargetable", isTargetable);
        ctx.Custom("isWandering", isWandering);
        ctx.Custom("health", HealthValue());
        ctx.Custom("maxHealth", MaxHealthValue());
        ctx.Custom("targetStructure", targetStructure);
        ctx.Custom("timeToNextAttack", timeToNextAttack);
        ctx.Custom("_timeToNextTargetUpdate", _timeToNextTargetUpdate);
        ctx.Custom("_timeToNextMove", _timeToNextMove);
        ctx.Custom("_timeChasingTarget", _timeChasingTarget);
        ctx.Custom("_wanderCenter", _wanderCenter);
        ctx.Custom("_timeToNextWander", _timeToNextWander);
        ctx.Custom("luredIntoTrap", luredIntoTrap);
        ctx.Custom("_trap", _trap);
        ctx.Custom("_onTrapReported", _onTrapReported);
        ctx.Custom("_freezeBuff", _freezeBuff);
        ctx.Custom("speedRatio", speedRatio);
        ctx.Custom("_timeToDespawn", _timeToDespawn);
        ctx.Custom("radarCount", radarShowCounter.showCount);

        // The animator's state is kept while its clip has not run past its end.
        _animatorSaved_Save = _animator != null && _animator.isInitialized;
        if (_animatorSaved_Save)
        {
            AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
            _animatorStateHash_Save = stateInfo.shortNameHash;
            _animatorNormalizedTime_Save = stateInfo.normalizedTime;
            _animatorSaved_Save = _animatorNormalizedTime_Save <= 1f || stateInfo.loop;
        }
        ctx.Custom("_animatorSaved_Save", _animatorSaved_Save);
        if (_animatorSaved_Save)
        {
            ctx.Custom("_animatorStateHash_Save", _animatorStateHash_Save);
            ctx.Custom("_animatorNormalizedTime_Save", _animatorNormalizedTime_Save);
        }
    }

    protected virtual void DoLoadGame(ISaveLoadContext ctx)
    {
        ctx.Trans("transform", transform, true, true, false);
        hive = (Hive)ctx.Custom("hive", hive);
        structurePriority = (StructurePriority)ctx.Custom("structurePriority", structurePriority);
        state = (State)ctx.Custom("state");
        isSpawned = (bool)ctx.Custom("isSpawned");
        isTargetable = (bool)ctx.Custom("isTargetable");
        SetTargetableColliders(isTargetable);
        isWandering = (bool)ctx.Custom("isWandering");
        _loadedHealth = (float)ctx.Custom("health");
        health.SetMaxHealthValue((float)ctx.Custom("maxHealth"));
        targetStructure = (StructureController)ctx.Custom("targetStructure", targetStructure);
        timeToNextAttack = (float)ctx.Custom("timeToNextAttack");
        _timeToNextTargetUpdate = (float)ctx.Custom("_timeToNextTargetUpdate");
        _timeToNextMove = (float)ctx.Custom("_timeToNextMove");
        _timeChasingTarget = (float)ctx.Custom("_timeChasingTarget");
        _wanderCenter = (Vector3)ctx.Custom("_wanderCenter");
        _timeToNextWander = (float)ctx.Custom("_timeToNextWander");
        luredIntoTrap = (bool)ctx.Custom("luredIntoTrap");
        _trap = (PrisonTrap)ctx.Custom("_trap", _trap);
        _onTrapReported = (bool)ctx.Custom("_onTrapReported");
        _freezeBuff = (EnemyBuffFreeze)ctx.Custom("_freezeBuff", _freezeBuff);
        speedRatio = (float)ctx.Custom("speedRatio");
        _timeToDespawn = (float)ctx.Custom("_timeToDespawn");
        // The radars' requests are counted again here; the icon follows in OnLoadFinished, once
        // the creature's health is back.
        int radarCount = (int)ctx.Custom("radarCount");
        radarShowCounter.Reset(0);
        for (int i = 0; i < radarCount; i++)
        {
            radarShowCounter.Show();
        }

        _animatorSaved_Save = (bool)ctx.Custom("_animatorSaved_Save");
        if (_animatorSaved_Save)
        {
            _animatorStateHash_Save = (int)ctx.Custom("_animatorStateHash_Save");
            _animatorNormalizedTime_Save = (float)ctx.Custom("_animatorNormalizedTime_Save");
        }
    }

    /// <summary>
    /// Poses the animator as it was saved, then leaves it on only if the creature is seen. Play
    /// works only on an active object, so this runs from OnLoadFinished.
    /// </summary>
    protected virtual void DoLoadGameAnimator()
    {
        if (_animator == null)
        {
            return;
        }
        _animator.enabled = true;
        if (_animatorSaved_Save)
        {
            _animator.Play(_animatorStateHash_Save, 0, _animatorNormalizedTime_Save);
        }
        _animator.Update(0f);
        _animator.enabled = state == State.Dead || (rendererEvents != null && rendererEvents.isVisible);
    }

    /// <summary>
    /// Called by EnemyManager once every object is loaded: the references of the save are live now.
    /// </summary>
    public virtual void OnLoadFinished()
    {
        _gameLoading = false;

        // Activation after the load refilled the health, so the saved value goes back in.
        if (0f <= _loadedHealth && state != State.Dead)
        {
            health.SetHealthValue(_loadedHealth);
        }
        _loadedHealth = -1f;

        if (targetStructure != null)
        {
            targetStructure.died -= TargetStructure_died;
            targetStructure.died += TargetStructure_died;
        }
        // The mover saved its own speed; only a ratio left without the freeze that set it is undone.
        if (_freezeBuff == null && speedRatio != 1f)
        {
            SetSpeedRatio(1f);
        }
        else if (_animator != null)
        {
            _animator.speed = speedRatio;
        }
        characterMover.OnLoadFinished();
        if (isSpawned)
        {
            PlayFlyingSound();
        }
        if (radarShowCounter.isShown && IsAlive())
        {
            ShowOnMiniMap();
        }
        _healthBar.RefreshDisplay();
        DoLoadGameAnimator();
    }
    #endregion
}
