using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A creatures' nest: the base of LairHive and TreeHive. HiveManager decides which hives wake up and
/// attack; the hive keeps its own state, its health, its wave status and spawner, and the attack
/// strategy that runs its waves.
///
/// State cycle: Sleeping (dormant) -> Ready (awake: the attack strategy is active and watches the
/// structures around) -> ActiveIdle (picked for attacks) -> ActiveAttacking (a wave cycle runs), and
/// back. A hive that dies while attacking goes to DestroyedAttacking, where its strategy finishes
/// the running wave, and then to Destroyed; a hive that dies otherwise goes to Destroyed at once.
/// Once destroyed and with its wave status no longer active, it raises
/// destroyedAndWaveStatusNotActive and leaves the game.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(Health))]
public abstract class Hive : MonoBehaviour, IUnit, ITargetable, IHealth, IRadarDetectable, IColliderTriggerComponent, ISaveLoad
{
    #region Nested types

    public enum State
    {
        Sleeping,
        Ready,
        ActiveIdle,
        ActiveAttacking,
        DestroyedAttacking,
        Destroyed,
    }

    public enum AttackStrategyType
    {
        None,
        Normal,
        Support,
        FinalBattle,
        FinalBattleRandom,
    }

    /// <summary>
    /// Why the hive attacks: a war wave, a hyperactive attack on structures that came too close,
    /// or the final battle.
    /// </summary>
    public enum AttackingState
    {
        Normal,
        Hyperactive,
        FinalBattle,
    }

    /// <summary>
    /// Hive states by their older names. Inactive is a hive that can no longer take part in the
    /// game: destroyed, with no attack strategy left to give its creatures a target.
    /// </summary>
    public static class EHiveState
    {
        public const State Inactive = State.Destroyed;
    }

    /// <summary>
    /// What GenerateWave should make: at most count enemies, of a total combat strength up to
    /// targetWavePower (no limit when null), with start seconds before the first one, plus one elite
    /// enemy when addOneElite is set.
    /// </summary>
    public struct GenerateWaveParameters
    {
        public int count;
        public float? targetWavePower;
        public float start;
        public bool addOneElite;
    }

    /// <summary>
    /// Data HiveManager keeps on the hive for its choice of war hives: switchValue starts at 1 when
    /// the hive is picked and falls with each war; at 0 or below the hive gives its place up.
    /// </summary>
    public struct AIData
    {
        public float switchValue;
    }

    #endregion Nested types

    #region Inspector

    [Header("Hive")]
    [SerializeField]
    [Tooltip("Footprint radius in meters.")]
    private float _radius = 10f;

    [SerializeField]
    [Tooltip("Player structures within this distance of the hive's edge wake it up.")]
    private float _activationRangeRadius = 100f;

    [SerializeField]
    [Tooltip("Player structures within this distance make a lair hyperactive.")]
    private float _hyperactiveRangeRadius = 40f;

    [SerializeField]
    [Tooltip("Radius of the area around the target building whose buildings a wave attacks.")]
    private float _attackAreaRadius = 50f;

    [SerializeField]
    [Tooltip("A hive outside the playable map; it is hidden and only used when on-map lairs run out.")]
    private bool _isOffSceneHive = false;

    [SerializeField]
    private string _targetTag = "Hive";

    [Header("Model")]
    [SerializeField]
    private HiveModel _model;

    [SerializeField]
    private GameObject _aimTarget;

    [SerializeField]
    private UnitHealthBar _healthBar;

    #endregion Inspector

    #region Fields

    private Health _health;
    private Animator _animator;
    private IRendererEvents _rendererEvents;
    private Renderer[] _renderers = new Renderer[0];
    private Collider[] _colliders = new Collider[0];
    private bool _collidersEnabled = true;

    private State _state = State.Sleeping;
    private AttackingState _attackingState = AttackingState.Normal;
    private AttackStrategyType _attackStrategyType = AttackStrategyType.None;
    private HiveAttackStrategy _attackStrategy;

    private HiveWaveStatus _waveStatus;
    private HiveEnemySpawner _spawner;
    private ColorPool _colorPool;
    private Color _color = Color.white;
    private bool _colorTaken;

    private bool _hidden;
    private bool _hiddenFromGame;
    private bool _modelDestroyed;
    private bool _hiddenDestroyRequested;
    private bool _finished;
    private bool _showFullWaveInfo;

    private Hive _supportingHive;
    private Hive _supportedHive;

    private List<RadarController> _radarsInRange = new List<RadarController>();

    private object _miniMapIcon;
    private ShowCounter _animateMinimapIconCounter;

    private EffectController _hyperactiveRangeEffectController = EffectController.dummy;

    private ShowCounter _selectShowCounter;
    private ShowCounter _highlightShowCounter;
    private Color? _highlightColor;

    #endregion Fields

    #region References

    public GameLogic gameLogic { get; private set; }
    public HiveManager hiveManager { get; private set; }
    public EnemyManager enemyManager { get; private set; }
    public HiveSettings hiveSettings { get; private set; }
    public AIHivesSettings aiHivesSettings { get; private set; }

    protected bool awaked { get; private set; }

    protected Animator animator { get { return _animator; } }

    public IRendererEvents rendererEvents { get { return _rendererEvents; } }

    public HiveEnemySpawner spawner { get { return _spawner; } }

    public HiveWaveStatus waveStatus { get { return _waveStatus; } }

    /// <summary>
    /// The strategy now in use, or null (strategy None).
    /// </summary>
    internal HiveAttackStrategy attackStrategy { get { return _attackStrategy; } }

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

    #endregion References

    #region Public state

    public State state { get { return _state; } }

    public AttackingState attackingState { get { return _attackingState; } }

    public AttackStrategyType attackStrategyType { get { return _attackStrategyType; } }

    public event Action<Hive, State, State> stateChangedFromTo;
    public event Action<Hive, AttackingState, AttackingState> attackingStateChangedFromTo;
    public event Action<Hive, bool> wantsToBeHyperactiveChanged;
    public event Action<Hive> destroyedAndWaveStatusNotActive;
    public event Action<Hive, bool> OnIsSupportedChanged;
    public event Action<Hive, bool> OnIsSupportingChanged;

    public Vector3 worldPosition { get { return transform.position; } }

    public float activationRangeRadius { get { return _activationRangeRadius; } }
    public float hyperactiveRangeRadius { get { return _hyperactiveRangeRadius; } }
    public float attackAreaRadius { get { return _attackAreaRadius; } }

    public bool isOffSceneHive { get { return _isOffSceneHive; } }

    public bool hiddenFromGame { get { return _hiddenFromGame; } }

    /// <summary>
    /// The colour that marks the hive's waves in the interface and on the minimap.
    /// </summary>
    public Color color { get { return _color; } }

    public AIData aiData { get; set; }

    /// <summary>
    /// The last weight HiveManager gave the hive when choosing war hives (shown by debug tools).
    /// </summary>
    public float debug_weight { get; set; }

    /// <summary>
    /// A hand-made wave that replaces the generated ones (tests and scripted waves).
    /// </summary>
    public HiveWaveDefinition HiveWaveDefinitionOverride { get; set; }

    /// <summary>
    /// When true, the wave status shows the whole wave from the start, not only near its start.
    /// </summary>
    public bool ShowFullWaveInfo
    {
        get { return _showFullWaveInfo; }
        set
        {
            _showFullWaveInfo = value;
            if (_spawner != null)
            {
                _spawner.showFullWaveInfo = value;
            }
        }
    }

    /// <summary>
    /// The enemies of the hive's settings whose type is unlocked.
    /// </summary>
    public IEnumerable<EnemySettings> unlockedAvailableEnemies
    {
        get
        {
            if (hiveSettings == null)
            {
                return Enumerable.Empty<EnemySettings>();
            }
            if (enemyManager == null)
            {
                return hiveSettings.availableEnemies;
            }
            var unlocked = enemyManager.unlockedEnemyTypes;
            return hiveSettings.availableEnemies.Where(x => x != null && unlocked.Contains(x));
        }
    }

    /// <summary>
    /// The strategy's target, or null without a strategy.
    /// </summary>
    public StructureController targetStructure
    {
        get { return _attackStrategy != null ? _attackStrategy.targetStructure : null; }
    }

    private HiveNormalAttackStrategy normalAttackStrategy { get { return _attackStrategy as HiveNormalAttackStrategy; } }

    /// <summary>
    /// Whether a war attack can start: the normal strategy needs a target building; other
    /// strategies need an active strategy with a target.
    /// </summary>
    public bool canAttack
    {
        get
        {
            if (!IsAlive() || _attackStrategy == null)
            {
                return false;
            }
            if (normalAttackStrategy != null)
            {
                return normalAttackStrategy.canAttack;
            }
            return _attackStrategy.IsActive && _attackStrategy.targetStructure != null;
        }
    }

    /// <summary>
    /// Whether a hyperactive attack can start (normal strategy only).
    /// </summary>
    public bool canHyperAttack
    {
        get { return IsAlive() && normalAttackStrategy != null && normalAttackStrategy.canHyperAttack; }
    }

    public bool wantsToBeHyperactive
    {
        get { return normalAttackStrategy != null && normalAttackStrategy.wantsToBeHyperactive; }
    }

    /// <summary>
    /// Distance from the hive to the edge of the closest building its enemies can attack, or
    /// infinity when there is none.
    /// </summary>
    public float distanceToClosestAttackableBuilding
    {
        get
        {
            if (normalAttackStrategy != null && normalAttackStrategy.IsActive)
            {
                return normalAttackStrategy.distanceToClosestAttackableBuilding;
            }
            var building = GetClosestStructure<BuildingController>(true);
            return building != null ? Mathf.Max(0f, UnitLocator.Distance(worldPosition, building.transform.position) - building.radius) : float.PositiveInfinity;
        }
    }

    // Outcome of the normal strategy's attacks; null for hives without one.
    public bool? TargetStructureDestroyed { get { return normalAttackStrategy != null ? (bool?)normalAttackStrategy.TargetStructureDestroyed : null; } }
    public bool? WaveBreached { get { return normalAttackStrategy != null ? (bool?)normalAttackStrategy.WaveBreached : null; } }
    public bool? AnyStructureDamaged { get { return normalAttackStrategy != null ? (bool?)normalAttackStrategy.AnyStructureDamaged : null; } }
    public bool? AnyWaveBreached { get { return normalAttackStrategy != null ? (bool?)normalAttackStrategy.AnyWaveBreached : null; } }
    public int? FirstAttackingWarCycle { get { return normalAttackStrategy != null ? normalAttackStrategy.FirstAttackingWarCycle : null; } }
    public int? LastAttackingWarCycle { get { return normalAttackStrategy != null ? normalAttackStrategy.LastAttackingWarCycle : null; } }

    #endregion Public state

    #region Support

    /// <summary>
    /// This hive's waves are joined by another hive's enemies (supportingHive).
    /// </summary>
    public bool isSupported { get { return _supportingHive != null; } }
    public Hive supportingHive { get { return _supportingHive; } }

    /// <summary>
    /// This hive sends its enemies with another hive's waves (supportedHive).
    /// </summary>
    public bool isSupporting { get { return _supportedHive != null; } }
    public Hive supportedHive { get { return _supportedHive; } }

    /// <summary>
    /// A living hive with unlocked enemies that is not in a support already and is not busy with an
    /// attack of its own.
    /// </summary>
    public bool CanStartSupporting()
    {
        return IsAlive()
            && !isSupporting
            && !isSupported
            && (_state == State.Sleeping || _state == State.Ready || _state == State.ActiveIdle)
            && unlockedAvailableEnemies.Any();
    }

    /// <summary>
    /// Links the supporting hive to this one and wakes it up to attack (ActiveIdle); its strategy is
    /// chosen by the caller. False when either hive is not free for it.
    /// </summary>
    public bool RequestSupport(Hive newSupportingHive)
    {
        if (newSupportingHive == null || newSupportingHive == this || !IsAlive() || isSupported || isSupporting || !newSupportingHive.CanStartSupporting())
        {
            return false;
        }

        var oldState = newSupportingHive.state;
        if (newSupportingHive.state == State.Sleeping)
        {
            newSupportingHive.MakeHiveReady();
        }
        if (newSupportingHive.state == State.Ready)
        {
            newSupportingHive.Activate();
        }
        if (newSupportingHive.state != State.ActiveIdle)
        {
            if (oldState == State.Sleeping)
            {
                newSupportingHive.MakeHiveNotReady();
            }
            return false;
        }

        _supportingHive = newSupportingHive;
        newSupportingHive._supportedHive = this;

        if (OnIsSupportedChanged != null)
        {
            OnIsSupportedChanged(this, true);
        }
        if (newSupportingHive.OnIsSupportingChanged != null)
        {
            newSupportingHive.OnIsSupportingChanged(newSupportingHive, true);
        }
        return true;
    }

    /// <summary>
    /// Releases the supporting hive. A supporter whose enemies are all gone stops at once and goes
    /// back to Ready; one whose enemies still fight stops when the last of them dies.
    /// </summary>
    public void DerequestSupport()
    {
        if (!isSupported)
        {
            return;
        }

        var oldSupportingHive = _supportingHive;
        _supportingHive = null;
        oldSupportingHive._supportedHive = null;

        if (OnIsSupportedChanged != null)
        {
            OnIsSupportedChanged(this, false);
        }
        if (oldSupportingHive.OnIsSupportingChanged != null)
        {
            oldSupportingHive.OnIsSupportingChanged(oldSupportingHive, false);
        }

        oldSupportingHive.TryEndSupport();
    }

    private void TryEndSupport()
    {
        if (isSupporting || _attackStrategyType != AttackStrategyType.Support)
        {
            return;
        }
        if (_state == State.ActiveAttacking || _state == State.DestroyedAttacking)
        {
            if (_waveStatus == null || !_waveStatus.AnyGroupStatusActive())
            {
                StopAttacking();
            }
        }
        if (_state == State.ActiveIdle)
        {
            Deactivate();
        }
    }

    #endregion Support

    #region Unity

    protected virtual void Awake()
    {
        if (awaked)
        {
            return;
        }
        awaked = true;

        _health = GetComponent<Health>();
        _animator = GetComponent<Animator>();
        if (_model == null)
        {
            _model = GetComponentInChildren<HiveModel>(true);
        }
        if (_aimTarget == null)
        {
            _aimTarget = (_model != null && _model.hiveRenderer != null) ? _model.hiveRenderer.gameObject : gameObject;
        }

        RendererEvents events = (_model != null) ? _model.CreateRendererEvents() : gameObject.AddComponent<RendererEvents>();
        _rendererEvents = events;
        events.becameVisible += RendererEvents_becameVisible;
        events.becameInvisible += RendererEvents_becameInvisible;

        _renderers = GetComponentsInChildren<Renderer>(true);
        _colliders = GetComponentsInChildren<Collider>(true);

        _spawner = GetComponentInChildren<HiveEnemySpawner>(true);
        if (_spawner == null)
        {
            _spawner = gameObject.AddComponent<HiveEnemySpawner>();
        }
        _spawner.hive = this;

        if (_health != null)
        {
            _health.died += Health_died;
            _health.healthValueChanged += Health_healthValueChanged;
            _health.isDamagedChanged += Health_isDamagedChanged;
        }
    }

    protected virtual void OnDestroy()
    {
        if (_health != null)
        {
            _health.died -= Health_died;
            _health.healthValueChanged -= Health_healthValueChanged;
            _health.isDamagedChanged -= Health_isDamagedChanged;
        }

        // The strategy is let go without reporting back: the hive and the manager may be going away
        // with the scene.
        var strategy = _attackStrategy;
        _attackStrategy = null;
        if (strategy != null)
        {
            strategy.Attach(null);
            strategy.Destroy();
        }
        RemoveMinimapIcon();
        _hyperactiveRangeEffectController.Clear();
        ReturnColor();

        if (_destroyed != null)
        {
            _destroyed(this);
        }
    }

    protected virtual void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, _activationRangeRadius);
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, _hyperactiveRangeRadius);
        if (_attackStrategy != null)
        {
            _attackStrategy.DrawGizmos();
        }
    }

    #endregion Unity

    #region Init

    public virtual void Init(bool gameLoading, GameLogic gameLogic, HiveManager hiveManager, NavigationManager navigationManager, EnemyManager enemyManager, HiveSettings settings, AIHivesSettings aiHivesSettings, ColorPool colorPool, GamePlayerSettings.Difficulty difficulty)
    {
        // Init can run before Unity's Awake; Awake is guarded.
        Awake();

        this.gameLogic = gameLogic;
        this.hiveManager = hiveManager;
        this.enemyManager = enemyManager;
        this.hiveSettings = settings;
        this.aiHivesSettings = aiHivesSettings;
        _colorPool = colorPool;

        if (hiveSettings != null && hiveSettings.commonHiveSettings != null)
        {
            _hyperactiveRangeEffectController = new EffectController(gameObject, hiveSettings.commonHiveSettings.hyperactiveRangeEffect);
        }

        _spawner.gameLogic = gameLogic;
        _spawner.hive = this;
        _spawner.showFullWaveInfo = hiveManager != null ? hiveManager.ShowFullWaveInfo : _showFullWaveInfo;
        _showFullWaveInfo = _spawner.showFullWaveInfo;

        // When loading, state, colour, health and wave status come from the save.
        if (!gameLoading)
        {
            _state = State.Sleeping;
            _attackingState = AttackingState.Normal;

            if (_colorPool != null)
            {
                _color = _colorPool.Take();
                _colorTaken = true;
            }
            else if (hiveSettings != null)
            {
                _color = hiveSettings.miniMapIconDefaultColor;
            }

            // Hive health is scaled by the difficulty; HiveSettings.maxHealth is the prefab's value.
            float maxHealth = (hiveSettings != null && hiveSettings.maxHealth > 0f) ? hiveSettings.maxHealth : health.MaxHealthValue();
            float healthFactor = (difficulty.HiveHealth > 0f) ? difficulty.HiveHealth : 1f;
            health.SetMaxHealthValue(maxHealth * healthFactor);
            health.Reset();

            _waveStatus = new HiveWaveStatus(this);
            _waveStatus.groupActiveChanged += WaveStatus_groupActiveChanged;

            _spawner.waveStatus = _waveStatus;
            _spawner.updateWaveStatus = true;
            UpdateCountdownShowTime();
        }

        InitHealthBar();
        UpdateVisibility();
    }

    private void InitHealthBar()
    {
        Pool pool = (hiveSettings != null && hiveSettings.commonHiveSettings != null) ? hiveSettings.commonHiveSettings.healthBarPool : null;
        HealthBarManager manager = gameLogic != null ? gameLogic.healthBarManager : null;
        _healthBar.Init(manager, this, pool, ShouldDisplayHealthBar, HealthRatio);
    }

    private bool ShouldDisplayHealthBar()
    {
        return IsAlive() && IsDamaged() && !_hidden && !_hiddenFromGame && _rendererEvents != null && _rendererEvents.isVisible;
    }

    #endregion Init

    #region States

    protected void SetState(State newState)
    {
        if (_state == newState)
        {
            return;
        }

        var oldState = _state;
        _state = newState;

        OnStateChangedInternal_Handler(newState);

        if (stateChangedFromTo != null)
        {
            stateChangedFromTo(this, oldState, newState);
        }

        // Done after the listeners heard of the change, so the manager counts the destruction
        // before the hive leaves its sets.
        if (newState == State.Destroyed)
        {
            UpdateWaveStatusActive();
        }
    }

    /// <summary>
    /// Reacts to the hive's own state changes: the strategy runs only while the hive is awake, the
    /// wave status ends once the attack is over, and the health bar follows.
    /// </summary>
    protected virtual void OnStateChangedInternal_Handler(State state)
    {
        if (state == State.Destroyed)
        {
            ReleaseAttackStrategy();
            _attackStrategyType = AttackStrategyType.None;
        }

        if (state != State.ActiveAttacking && state != State.DestroyedAttacking && state != State.Destroyed)
        {
            UpdateWaveStatusActive();
        }

        _healthBar.RefreshDisplay();
    }

    private void SetAttackingState(AttackingState newAttackingState)
    {
        if (_attackingState != newAttackingState)
        {
            var oldAttackingState = _attackingState;
            _attackingState = newAttackingState;
            if (attackingStateChangedFromTo != null)
            {
                attackingStateChangedFromTo(this, oldAttackingState, newAttackingState);
            }
        }
    }

    /// <summary>
    /// Sleeping -> Ready: the attack strategy starts to watch the structures around the hive.
    /// </summary>
    public void MakeHiveReady()
    {
        if (_state != State.Sleeping || !IsAlive())
        {
            return;
        }

        SetState(State.Ready);
        if (_attackStrategy != null)
        {
            _attackStrategy.Activate();
        }
    }

    /// <summary>
    /// Wakes the hive only if it is shown, alive, has unlocked enemies and, with the normal
    /// strategy, has a building to attack. To find that out the strategy is activated; a hive that
    /// refuses stays Sleeping and its strategy goes back to rest.
    /// </summary>
    public void TryMakeHiveReady()
    {
        if (_state != State.Sleeping || !IsAlive() || _hidden || !unlockedAvailableEnemies.Any())
        {
            return;
        }

        if (_attackStrategy != null)
        {
            bool wasActive = _attackStrategy.IsActive;
            _attackStrategy.Activate();
            if (normalAttackStrategy != null && !normalAttackStrategy.canAttack)
            {
                if (!wasActive)
                {
                    _attackStrategy.Deactivate();
                }
                return;
            }
        }

        SetState(State.Ready);
    }

    /// <summary>
    /// Back to Sleeping from any living state: a running attack is stopped and the strategy stops
    /// watching. A support link is released too.
    /// </summary>
    public void MakeHiveNotReady()
    {
        if (_state == State.Destroyed || _state == State.DestroyedAttacking)
        {
            return;
        }

        if (_state == State.ActiveAttacking)
        {
            StopAttacking();
        }
        if (_state == State.ActiveIdle)
        {
            Deactivate();
        }
        if (isSupporting)
        {
            _supportedHive.DerequestSupport();
        }
        if (isSupported)
        {
            DerequestSupport();
        }
        if (_attackStrategy != null)
        {
            _attackStrategy.Deactivate();
        }
        if (_state == State.Ready)
        {
            SetState(State.Sleeping);
        }
    }

    /// <summary>
    /// Ready -> ActiveIdle. Fails (the state stays) for a hive that is not Ready.
    /// </summary>
    public void Activate()
    {
        if (_state != State.Ready || !IsAlive())
        {
            return;
        }

        if (_attackStrategy != null)
        {
            _attackStrategy.Activate();
        }
        SetState(State.ActiveIdle);
    }

    /// <summary>
    /// ActiveIdle (or ActiveAttacking, whose attack is stopped) -> Ready.
    /// </summary>
    public void Deactivate()
    {
        if (_state == State.ActiveAttacking)
        {
            StopAttacking();
        }
        if (_state == State.ActiveIdle)
        {
            SetState(State.Ready);
        }
    }

    /// <summary>
    /// ActiveIdle -> ActiveAttacking: the strategy starts its attack, its first wave coming after
    /// countdown seconds. False when the hive is not ActiveIdle, has no strategy, or the strategy
    /// cannot attack.
    /// </summary>
    public bool StartAttacking(AttackingState newAttackingState, float countdown)
    {
        if (_state != State.ActiveIdle || !IsAlive() || _attackStrategy == null)
        {
            return false;
        }

        var normal = _attackStrategy as HiveNormalAttackStrategy;
        if (normal != null)
        {
            normal.attackingType = (newAttackingState == AttackingState.Hyperactive) ? HiveNormalAttackStrategy.EAttackingType.Hyperactive : HiveNormalAttackStrategy.EAttackingType.Normal;
            normal.attackingCountdown = countdown;
        }
        var finalBattle = _attackStrategy as HiveFinalBattleAttackStrategy;
        if (finalBattle != null)
        {
            finalBattle.attackingCountdown = countdown;
        }
        var finalBattleRandom = _attackStrategy as HiveFinalBattleRandomAttackStrategy;
        if (finalBattleRandom != null)
        {
            finalBattleRandom.attackingCountdown = countdown;
        }

        // Set before the state, so the manager files the hive under the right attacking state.
        SetAttackingState(newAttackingState);
        UpdateCountdownShowTime();

        if (!_attackStrategy.StartAttacking())
        {
            return false;
        }

        // The strategy may have given up again while starting.
        if (!_attackStrategy.IsAttacking)
        {
            return false;
        }

        SetState(State.ActiveAttacking);
        return true;
    }

    /// <summary>
    /// Ends the running attack; the hive goes to ActiveIdle, or to Destroyed if it was destroyed
    /// meanwhile. Enemies already out keep fighting.
    /// </summary>
    public void StopAttacking()
    {
        if (_state != State.ActiveAttacking && _state != State.DestroyedAttacking)
        {
            return;
        }

        if (_attackStrategy != null && _attackStrategy.IsAttacking)
        {
            // The strategy reports back through AttackStrategy_StoppedAttacking.
            _attackStrategy.StopAttacking();
        }
        if (_state == State.ActiveAttacking || _state == State.DestroyedAttacking)
        {
            OnAttackStopped();
        }
    }

    /// <summary>
    /// Stops the spawner; with keepUpdatingWaveStatus the countdown is still shown. The strategy is
    /// told, so it can shrink the running wave to what was spawned.
    /// </summary>
    public void StopSpawning(bool keepUpdatingWaveStatus)
    {
        if (_spawner != null)
        {
            _spawner.StopSpawning(keepUpdatingWaveStatus);
        }
        if (_attackStrategy != null)
        {
            _attackStrategy.StoppedSpawning();
        }
        UpdateWaveStatusActive();
    }

    private void OnAttackStopped()
    {
        if (_spawner != null)
        {
            _spawner.StopSpawning(false);
        }
        if (_waveStatus != null)
        {
            _waveStatus.waveActive = false;
        }

        if (_state == State.ActiveAttacking)
        {
            SetState(IsAlive() ? State.ActiveIdle : State.Destroyed);
        }
        else if (_state == State.DestroyedAttacking)
        {
            SetState(State.Destroyed);
        }

        TryEndSupport();
    }

    #endregion States

    #region Attack strategy

    public virtual void SetAttackStrategy(AttackStrategyType newAttackStrategyType)
    {
        // A destroyed hive keeps no strategy, and one finishing its last attack keeps the one it has.
        if (_state == State.Destroyed || _state == State.DestroyedAttacking)
        {
            return;
        }
        if (newAttackStrategyType == _attackStrategyType && (_attackStrategy != null || newAttackStrategyType == AttackStrategyType.None))
        {
            return;
        }

        if (_state == State.ActiveAttacking)
        {
            StopAttacking();
        }

        ReleaseAttackStrategy();

        _attackStrategyType = newAttackStrategyType;
        _attackStrategy = CreateAttackStrategy(newAttackStrategyType);
        if (_attackStrategy != null)
        {
            AttachAttackStrategy(_attackStrategy);
            if (_state == State.Ready || _state == State.ActiveIdle)
            {
                _attackStrategy.Activate();
            }
        }
    }

    private HiveAttackStrategy CreateAttackStrategy(AttackStrategyType type)
    {
        switch (type)
        {
            case AttackStrategyType.Normal:
                return new HiveNormalAttackStrategy(gameLogic, hiveManager, this, _spawner);
            case AttackStrategyType.Support:
                return new HiveSupportAttackStrategy(this, _spawner);
            case AttackStrategyType.FinalBattle:
                return new HiveFinalBattleAttackStrategy(gameLogic, hiveManager, this, _spawner);
            case AttackStrategyType.FinalBattleRandom:
                return new HiveFinalBattleRandomAttackStrategy(gameLogic, hiveManager, this, _spawner);
            default:
                return null;
        }
    }

    private void AttachAttackStrategy(HiveAttackStrategy strategy)
    {
        strategy.Attach(this);
        var normal = strategy as HiveNormalAttackStrategy;
        if (normal != null)
        {
            normal.wantsToBeHyperactiveChanged += NormalAttackStrategy_wantsToBeHyperactiveChanged;
        }
    }

    private void ReleaseAttackStrategy()
    {
        var strategy = _attackStrategy;
        if (strategy == null)
        {
            return;
        }

        bool wanted = wantsToBeHyperactive;
        var normal = strategy as HiveNormalAttackStrategy;
        if (normal != null)
        {
            normal.wantsToBeHyperactiveChanged -= NormalAttackStrategy_wantsToBeHyperactiveChanged;
        }

        _attackStrategy = null;
        strategy.Destroy();

        if (wanted && wantsToBeHyperactiveChanged != null)
        {
            wantsToBeHyperactiveChanged(this, false);
        }
    }

    private void NormalAttackStrategy_wantsToBeHyperactiveChanged(HiveNormalAttackStrategy strategy, bool wants)
    {
        if (strategy == _attackStrategy && wantsToBeHyperactiveChanged != null)
        {
            wantsToBeHyperactiveChanged(this, wants);
        }
    }

    /// <summary>
    /// The strategy ended its attack.
    /// </summary>
    internal void AttackStrategy_StoppedAttacking(HiveAttackStrategy strategy)
    {
        if (strategy == _attackStrategy)
        {
            OnAttackStopped();
        }
    }

    /// <summary>
    /// The strategy hands a wave to the spawner; a destroyed hive spawns nothing.
    /// </summary>
    internal bool AttackStrategy_StartWave(HiveAttackStrategy strategy, HiveWaveDefinition waveDef)
    {
        if (strategy != _attackStrategy || !IsAlive() || _spawner == null || _waveStatus == null)
        {
            return false;
        }

        UpdateCountdownShowTime();
        // The spawner closes the previous wave first (its groups shrink to what was spawned), so
        // the new wave's groups are made after it, with their full counts. The spawner marks the
        // new wave active on its first update.
        _waveStatus.waveActive = false;
        _spawner.StartSpawning(waveDef, radius);
        _waveStatus.waveDef = waveDef;
        return true;
    }

    internal void AttackStrategy_WaveEnded(HiveAttackStrategy strategy)
    {
        if (strategy == _attackStrategy && _waveStatus != null)
        {
            _waveStatus.waveActive = false;
        }
    }

    public StructurePriority CreateStructurePriority(EnemySettings enemySettings)
    {
        if (_attackStrategy != null)
        {
            return _attackStrategy.CreateStructurePriority(enemySettings);
        }
        // Without a strategy the enemies follow the hive (the structure closest to it).
        return new HiveStructurePriority(this, null);
    }

    public void StructureDamaged(EnemyController enemy, StructureController structure)
    {
        if (_attackStrategy != null)
        {
            _attackStrategy.StructureDamaged(enemy, structure);
        }
    }

    public void EnemyDamaged(TowerController tower, EnemyController enemy)
    {
        if (_attackStrategy != null)
        {
            _attackStrategy.EnemyDamaged(tower, enemy);
        }
    }

    public void HiveDamaged(TowerController tower)
    {
        if (_attackStrategy != null && IsAlive())
        {
            _attackStrategy.HiveDamaged(tower);
        }
    }

    #endregion Attack strategy

    #region Wave status

    private void WaveStatus_groupActiveChanged(HiveWaveStatus status, IHiveWaveGroupStatus groupStatus, bool active)
    {
        if (!active)
        {
            // A released supporter stops once its last enemy is gone.
            if (!isSupporting && _attackStrategyType == AttackStrategyType.Support)
            {
                TryEndSupport();
            }
            UpdateWaveStatusActive();
        }
    }

    /// <summary>
    /// The wave status stays active while the hive attacks and while any enemy of its last wave
    /// lives. When it ends, a destroyed hive is finished.
    /// </summary>
    private void UpdateWaveStatusActive()
    {
        if (_waveStatus != null)
        {
            bool attacking = _state == State.ActiveAttacking || _state == State.DestroyedAttacking;
            if (!attacking && _waveStatus.active && !_waveStatus.AnyGroupStatusActive())
            {
                _waveStatus.waveActive = false;
                _waveStatus.showCounts = false;
                _waveStatus.timeToStart = 0f;
                _waveStatus.active = false;
            }
        }

        if (_state == State.Destroyed && (_waveStatus == null || !_waveStatus.active))
        {
            Finish();
        }
    }

    /// <summary>
    /// A destroyed hive whose waves are over leaves the game: the manager forgets it and its colour
    /// goes back to the pool. The object itself stays, dead and without its model, so that saves
    /// keep it destroyed.
    /// </summary>
    private void Finish()
    {
        if (_finished)
        {
            return;
        }
        _finished = true;

        if (_waveStatus != null)
        {
            _waveStatus.groupActiveChanged -= WaveStatus_groupActiveChanged;
        }
        ReturnColor();

        if (destroyedAndWaveStatusNotActive != null)
        {
            destroyedAndWaveStatusNotActive(this);
        }
    }

    private void ReturnColor()
    {
        if (_colorTaken && _colorPool != null)
        {
            _colorPool.Return(_color);
        }
        _colorTaken = false;
    }

    /// <summary>
    /// How long before a wave the countdown is shown: the AI setting plus the largest increase of
    /// the radars that see the hive.
    /// </summary>
    private void UpdateCountdownShowTime()
    {
        if (_spawner == null)
        {
            return;
        }

        _radarsInRange.RemoveAll(x => x == null || !x.IsAlive());
        int radarIncrease = 0;
        foreach (var radar in _radarsInRange)
        {
            radarIncrease = Mathf.Max(radarIncrease, radar.hiveCountdownShowTimeIncrease);
        }
        float baseShowTime = aiHivesSettings != null ? aiHivesSettings.countdownShowTime : 0f;
        _spawner.countdownShowTime = baseShowTime + radarIncrease;
    }

    #endregion Wave status

    #region Wave generation

    public HiveWaveDefinition GenerateWave(GenerateWaveParameters parameters)
    {
        return GenerateWave(unlockedAvailableEnemies, parameters);
    }

    /// <summary>
    /// Makes a wave from the given enemies: up to maxWaveEnemyTypes types, each at most its current
    /// max wave count, picked at random until the count or the wave power is reached (the first
    /// enemy always goes in). An elite enemy is added at the end when asked for and available.
    /// Enemies come out one after the other, spaced by a random spawn distance walked at their
    /// speed; the first comes after parameters.start seconds. A wave override is used as it is,
    /// shifted by the start time.
    /// </summary>
    public HiveWaveDefinition GenerateWave(IEnumerable<EnemySettings> availableEnemies, GenerateWaveParameters parameters)
    {
        if (HiveWaveDefinitionOverride != null)
        {
            return CopyWaveOverride(parameters.start);
        }

        var candidates = (availableEnemies ?? Enumerable.Empty<EnemySettings>()).Where(x => x != null).Distinct().ToList();
        var normalEnemies = candidates.Where(x => !x.isElite).ToList();
        var eliteEnemies = candidates.Where(x => x.isElite).ToList();
        var enemies = new List<EnemySettings>();

        int count = Mathf.Max(0, parameters.count);
        if (count > 0 && normalEnemies.Count > 0)
        {
            Shuffle(normalEnemies);
            int maxTypes = aiHivesSettings != null ? aiHivesSettings.maxWaveEnemyTypes : normalEnemies.Count;
            var remaining = new List<EnemySettings>();
            var remainingCounts = new Dictionary<EnemySettings, int>();
            foreach (var enemy in normalEnemies.Take(Mathf.Max(1, maxTypes)))
            {
                int maxCount = GetMaxWaveCount(enemy);
                if (maxCount > 0)
                {
                    remaining.Add(enemy);
                    remainingCounts[enemy] = maxCount;
                }
            }

            float power = 0f;
            while (enemies.Count < count && remaining.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, remaining.Count);
                var enemy = remaining[index];
                if (parameters.targetWavePower.HasValue && enemies.Count > 0 && parameters.targetWavePower.Value < power + enemy.combatStrength)
                {
                    // Too strong for what is left of the power; try the other types.
                    remaining.RemoveAt(index);
                    continue;
                }

                enemies.Add(enemy);
                power += enemy.combatStrength;
                remainingCounts[enemy]--;
                if (remainingCounts[enemy] <= 0)
                {
                    remaining.RemoveAt(index);
                }
            }
        }

        if (parameters.addOneElite && eliteEnemies.Count > 0)
        {
            enemies.Add(eliteEnemies[UnityEngine.Random.Range(0, eliteEnemies.Count)]);
        }

        var wave = new HiveWaveDefinition(enemies.Count);
        for (int i = 0; i < enemies.Count; i++)
        {
            wave.Add(enemies[i], (i == 0) ? parameters.start : GetSpawnInterval(enemies[i]));
        }
        return wave;
    }

    private HiveWaveDefinition CopyWaveOverride(float start)
    {
        var source = HiveWaveDefinitionOverride;
        var wave = new HiveWaveDefinition(source.Count);
        float previous = 0f;
        for (int i = 0; i < source.Count; i++)
        {
            float spawnTime = source.GetSpawnTime(i);
            wave.Add(source.GetEnemy(i), (i == 0) ? start + spawnTime : spawnTime - previous);
            previous = spawnTime;
        }
        return wave;
    }

    /// <summary>
    /// The most enemies of the type a wave may hold now (from the manager's wave data), or the
    /// wave limit for types the AI settings do not list.
    /// </summary>
    private int GetMaxWaveCount(EnemySettings enemySettings)
    {
        var waveData = hiveManager != null ? hiveManager.GetEnemyWaveData(enemySettings) : null;
        if (waveData != null)
        {
            return waveData.currentMaxWaveCount;
        }
        return aiHivesSettings != null ? aiHivesSettings.maxWaveEnemies : int.MaxValue;
    }

    /// <summary>
    /// Seconds after the previous enemy: a random distance in the spawn range, with some variance,
    /// at least the enemy's radius, walked from rest (accelerating, then at full speed).
    /// </summary>
    private float GetSpawnInterval(EnemySettings enemySettings)
    {
        Vector2 minMaxDistance = aiHivesSettings != null ? aiHivesSettings.minMaxSpawnDistance : new Vector2(1f, 15f);
        float variance = aiHivesSettings != null ? aiHivesSettings.spawnDistanceVariance : 0f;

        float distance = UnityEngine.Random.Range(minMaxDistance.x, minMaxDistance.y) + UnityEngine.Random.Range(-variance, variance);
        distance = Mathf.Clamp(distance, minMaxDistance.x, minMaxDistance.y);
        distance = Mathf.Max(enemySettings.radius, distance);

        // An enemy that does not walk (no speed in its settings) simply comes a second later.
        if (enemySettings.speed <= 0f)
        {
            return 1f;
        }
        float speed = enemySettings.speed;
        float acceleration = enemySettings.acceleration;
        var waveData = hiveManager != null ? hiveManager.GetEnemyWaveData(enemySettings) : null;
        if (waveData == null || acceleration <= 0f)
        {
            return distance / speed;
        }
        if (distance < waveData.distanceToMaxSpeed)
        {
            return Mathf.Sqrt(2f * distance / acceleration);
        }
        return (distance - waveData.offsetForConstantSpeed) / speed;
    }

    private static void Shuffle<T>(IList<T> list)
    {
        for (int i = 0; i < list.Count; i++)
        {
            int k = UnityEngine.Random.Range(i, list.Count);
            T value = list[i];
            list[i] = list[k];
            list[k] = value;
        }
    }

    #endregion Wave generation

    #region Structures

    /// <summary>
    /// The landed structure of the type whose edge is closest to the hive: one that can be attacked
    /// when attackable is set, else any living one on the ground. Null when there is none.
    /// </summary>
    public T GetClosestStructure<T>(bool attackable = false) where T : StructureController
    {
        T cached = null;
        return GetClosestStructure<T>(ref cached, attackable);
    }

    /// <summary>
    /// As GetClosestStructure, keeping the answer in cached: a cached structure that still
    /// qualifies is returned as it is, otherwise a new search fills the cache.
    /// </summary>
    public T GetClosestStructure<T>(ref T cached, bool attackable = false) where T : StructureController
    {
        if (cached != null && IsClosestStructureCandidate(cached, attackable))
        {
            return cached;
        }

        cached = null;
        if (gameLogic == null || gameLogic.player == null || gameLogic.player.structures == null)
        {
            return null;
        }

        float closestDistance = float.PositiveInfinity;
        var position = worldPosition;
        foreach (var structure in gameLogic.player.structures.landedStructures)
        {
            T candidate = structure as T;
            if (candidate == null || !IsClosestStructureCandidate(candidate, attackable))
            {
                continue;
            }

            float distance = Mathf.Max(0f, UnitLocator.Distance(position, candidate.transform.position) - candidate.radius);
            if (cached == null || distance < closestDistance)
            {
                cached = candidate;
                closestDistance = distance;
            }
        }
        return cached;
    }

    private static bool IsClosestStructureCandidate(StructureController structure, bool attackable)
    {
        if (structure == null)
        {
            return false;
        }
        return attackable ? structure.CanBeAttacked() : (structure.IsOnGround() && structure.IsAlive());
    }

    #endregion Structures

    #region Visibility

    /// <summary>
    /// Hides the hive (model, colliders, minimap icon) until Show, as lairs are before the HQ
    /// lands.
    /// </summary>
    public void Hide()
    {
        if (!_hidden)
        {
            _hidden = true;
            UpdateVisibility();
        }
    }

    public void Show()
    {
        if (_hidden)
        {
            _hidden = false;
            UpdateVisibility();
        }
    }

    /// <summary>
    /// Takes the hive out of the game until ShowToGame: hidden and unharmed by anything (off-scene
    /// hives, tree hives before their enemies are unlocked).
    /// </summary>
    public void HideFromGame()
    {
        if (!_hiddenFromGame)
        {
            _hiddenFromGame = true;
            UpdateVisibility();
        }
    }

    public void ShowToGame()
    {
        if (_hiddenFromGame)
        {
            _hiddenFromGame = false;
            UpdateVisibility();
        }
    }

    private void UpdateVisibility()
    {
        bool shown = !_hidden && !_hiddenFromGame;
        bool modelShown = shown && !_modelDestroyed;

        foreach (var r in _renderers)
        {
            if (r != null)
            {
                r.enabled = modelShown;
            }
        }

        SetCollidersEnabled(modelShown && IsAlive());

        if (shown && IsAlive())
        {
            ShowMinimapIcon();
        }
        else
        {
            RemoveMinimapIcon();
        }

        if (!modelShown)
        {
            _hyperactiveRangeEffectController.Clear();
        }

        _healthBar.RefreshDisplay();

        if (isInteractiveChanged != null)
        {
            isInteractiveChanged(this);
        }
    }

    private void SetCollidersEnabled(bool enable)
    {
        if (_collidersEnabled == enable)
        {
            return;
        }
        _collidersEnabled = enable;

        foreach (var c in _colliders)
        {
            if (c != null)
            {
                c.enabled = enable;
            }
        }

        // Disabled colliders send no trigger exit, so the triggers are told.
        if (!enable && OnCollidersDisabled != null)
        {
            OnCollidersDisabled(this, WorldUtils.HiveLayer);
        }
    }

    public void ShowHyperactiveRange()
    {
        if (CanShowHyperactiveRangeEffect() && IsAlive() && !_hidden && !_hiddenFromGame)
        {
            _hyperactiveRangeEffectController.Show();
        }
    }

    public void HideHyperactiveRange()
    {
        _hyperactiveRangeEffectController.Hide();
    }

    /// <summary>
    /// Whether the hive has a hyperactive range to show (lairs do).
    /// </summary>
    protected virtual bool CanShowHyperactiveRangeEffect()
    {
        return false;
    }

    protected virtual void EnableAnimator()
    {
        if (_animator != null)
        {
            _animator.enabled = true;
        }
    }

    protected virtual void DisableAnimator()
    {
        if (_animator != null)
        {
            _animator.enabled = false;
        }
    }

    private void RendererEvents_becameVisible()
    {
        EnableAnimator();
        _healthBar.RefreshDisplay();
    }

    private void RendererEvents_becameInvisible()
    {
        DisableAnimator();
        _healthBar.RefreshDisplay();
    }

    #endregion Visibility

    #region Minimap

    private void ShowMinimapIcon()
    {
        if (_miniMapIcon != null || gameLogic == null || gameLogic.miniMapRenderer == null || hiveSettings == null)
        {
            return;
        }

        bool isLair = this is LairHive;
        _miniMapIcon = gameLogic.miniMapRenderer.ShowIcon(transform, hiveSettings.miniMapIconRadius,
            isLair ? MiniMapRenderer.EMiniMapIcon.LAIR : MiniMapRenderer.EMiniMapIcon.HIVE,
            isLair ? MiniMapRenderer.EArrayOffset.LAIR : MiniMapRenderer.EArrayOffset.HIVE,
            false, hiveSettings.miniMapIconDefaultColor);
        RefreshMinimapIconAnimation();
    }

    private void RemoveMinimapIcon()
    {
        if (_miniMapIcon != null)
        {
            if (gameLogic != null && gameLogic.miniMapRenderer != null)
            {
                gameLogic.miniMapRenderer.RemoveIcon(_miniMapIcon);
            }
            _miniMapIcon = null;
        }
    }

    /// <summary>
    /// Makes the minimap icon blink in the hive's colour (a wave on its way, a hyperactive lair).
    /// Requests are counted; the icon calms down when each has been matched by
    /// StopAnimateMinimapIcon.
    /// </summary>
    public void AnimateMinimapIcon()
    {
        if (_animateMinimapIconCounter.Show())
        {
            RefreshMinimapIconAnimation();
        }
    }

    public void StopAnimateMinimapIcon()
    {
        if (_animateMinimapIconCounter.Hide())
        {
            RefreshMinimapIconAnimation();
        }
    }

    private void RefreshMinimapIconAnimation()
    {
        if (_miniMapIcon == null || gameLogic == null || gameLogic.miniMapRenderer == null || hiveSettings == null)
        {
            return;
        }

        bool isLair = this is LairHive;
        if (_animateMinimapIconCounter.isShown)
        {
            gameLogic.miniMapRenderer.SetArrayOffset(_miniMapIcon, MiniMapRenderer.EArrayOffset.HIVE_WARNING);
            gameLogic.miniMapRenderer.SetColor(_miniMapIcon, _color);
        }
        else
        {
            gameLogic.miniMapRenderer.SetArrayOffset(_miniMapIcon, isLair ? MiniMapRenderer.EArrayOffset.LAIR : MiniMapRenderer.EArrayOffset.HIVE);
            gameLogic.miniMapRenderer.SetColor(_miniMapIcon, hiveSettings.miniMapIconDefaultColor);
        }
    }

    #endregion Minimap

    #region Death

    /// <summary>
    /// Destroys the hive without the visible destruction (no effect, sound, alert or
    /// achievement), as when the area around the HQ is cleared.
    /// </summary>
    public void ForcedDestroy()
    {
        if (!IsAlive())
        {
            return;
        }
        _hiddenDestroyRequested = true;
        health.isInvulnerable = false;
        // A direct set, so the death goes through the usual Health event.
        health.SetHealthValue(0f);
    }

    private void Health_died()
    {
        OnDied(_hiddenDestroyRequested, true);
    }

    /// <summary>
    /// The hive died. An attacking hive goes to DestroyedAttacking, where its strategy finishes the
    /// wave that is out; any other goes to Destroyed. The spawner stops and, unless hiddenDestroy,
    /// the destruction is counted and heard. With destroy the model is taken down (through the
    /// destruction effect when the destruction is seen); without it the dead model stays in place.
    /// </summary>
    protected virtual void OnDied(bool hiddenDestroy = false, bool destroy = true)
    {

        // Listeners (the strategy among them) hear of the death while the hive still has its
        // strategy: a hive that was not attacking lets it go when it turns Destroyed.
        if (_died != null)
        {
            _died(this);
        }
        if (_attackStrategy != null)
        {
            _attackStrategy.HiveDestroyed();
        }

        if (_state == State.ActiveAttacking)
        {
            SetState(State.DestroyedAttacking);
        }
        else if (_state != State.DestroyedAttacking && _state != State.Destroyed)
        {
            if (isSupporting)
            {
                _supportedHive.DerequestSupport();
            }
            SetState(State.Destroyed);
        }

        if (_state == State.DestroyedAttacking)
        {
            // A destroyed nest lets out no more enemies.
            StopSpawning(false);
        }

        _hyperactiveRangeEffectController.Clear();

        if (!hiddenDestroy)
        {
            if (hiveSettings != null && !string.IsNullOrEmpty(hiveSettings.onDestroyedSound))
            {
                AL.SoundManager.SoundManager.instance.PlaySoundEffect(hiveSettings.onDestroyedSound, transform.position);
            }
            if (gameLogic != null && gameLogic.player != null && gameLogic.player.Enemies != null)
            {
                gameLogic.player.Enemies.HiveDestroyed();
            }
            if (destroy)
            {
                ShowDestruction();
            }
        }

        _modelDestroyed = destroy;
        UpdateVisibility();
        UpdateWaveStatusActive();
    }

    private void ShowDestruction()
    {
        if (_model == null || _model.destructionPrefab == null)
        {
            return;
        }

        var destruction = Instantiate(_model.destructionPrefab, transform.position, transform.rotation);
        destruction.dissolved += dissolveRenderers => Destroy(dissolveRenderers.gameObject);
    }

    private void Health_healthValueChanged(float value)
    {
        _healthBar.ratio = HealthRatio();
        if (_healthValueChanged != null)
        {
            _healthValueChanged(this, value);
        }
    }

    private void Health_isDamagedChanged(bool damaged)
    {
        _healthBar.RefreshDisplay();
    }

    #endregion Death

    #region IHealth

    private event Action<IHealth, float> _healthValueChanged;
    private event Action<IHealth> _died;

    public event Action<IHealth, float> healthValueChanged { add { _healthValueChanged += value; } remove { _healthValueChanged -= value; } }
    public event Action<IHealth> died { add { _died += value; } remove { _died -= value; } }

    /// <summary>
    /// A hive out of the game cannot be harmed.
    /// </summary>
    public bool isInvulnerable
    {
        get { return health.isInvulnerable || _hiddenFromGame; }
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

    /// <summary>
    /// Also read from the prefab by HiveSettings, before any Init.
    /// </summary>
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
        if (!_hiddenFromGame && IsAlive())
        {
            health.Damage(damage);
        }
    }

    public void Damage(float amount, ISaveLoad DamageSource = null)
    {
        if (!_hiddenFromGame && IsAlive())
        {
            health.Damage(amount);
        }
    }

    public void Heal(float amount)
    {
        health.Heal(amount);
    }

    public bool IsAlive()
    {
        return health.IsAlive() && _state != State.Destroyed && _state != State.DestroyedAttacking;
    }

    public bool IsDamaged()
    {
        return health.IsDamaged();
    }

    #endregion IHealth

    #region IUnit

    private event Action<IUnit> _destroyed;

    public event Action<IUnit> destroyed { add { _destroyed += value; } remove { _destroyed -= value; } }
    public event Action<IUnit> isInteractiveChanged;
    public event Action<IUnit, bool> isSelectedChanged;
    public event Action<IUnit, bool> isHighlightedChanged;
    public event Action<IUnit, Color?> highlightColorChanged;

    public UnitSettings settings { get { return hiveSettings; } }

    /// <summary>
    /// Read from the prefab by the unit settings, before any Init.
    /// </summary>
    public float radius { get { return _radius; } }

    public Vector3 actionsPosition
    {
        get
        {
            var bounds = _model != null ? _model.GetRendererBounds() : new Bounds();
            if (bounds.size == Vector3.zero)
            {
                return transform.position + Vector3.up * _radius;
            }
            return new Vector3(bounds.center.x, bounds.max.y, bounds.center.z);
        }
    }

    public virtual bool isInteractive
    {
        get { return IsAlive() && !_hidden; }
    }

    public bool isSelected { get { return _selectShowCounter.isShown; } }
    public bool isHighlighted { get { return _highlightShowCounter.isShown; } }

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
        if (_selectShowCounter.Show())
        {
            if (hiveSettings != null && !string.IsNullOrEmpty(hiveSettings.onSelectSound))
            {
                AL.SoundManager.SoundManager.instance.PlaySoundEffect(hiveSettings.onSelectSound, transform.position);
            }
            if (isSelectedChanged != null)
            {
                isSelectedChanged(this, true);
            }
        }
    }

    public void Deselect()
    {
        if (_selectShowCounter.Hide() && isSelectedChanged != null)
        {
            isSelectedChanged(this, false);
        }
    }

    public void Highlight()
    {
        if (_highlightShowCounter.Show() && isHighlightedChanged != null)
        {
            isHighlightedChanged(this, true);
        }
    }

    public void Dehighlight()
    {
        if (_highlightShowCounter.Hide())
        {
            highlightColor = null;
            if (isHighlightedChanged != null)
            {
                isHighlightedChanged(this, false);
            }
        }
    }

    string IIdentifiable.name { get { return base.name; } }
    GameObject IIdentifiable.gameObject { get { return base.gameObject; } }

    #endregion IUnit

    #region ITargetable

    GameObject ITargetable.gameObject { get { return base.gameObject; } }

    public GameObject aimTarget { get { return _aimTarget != null ? _aimTarget : gameObject; } }

    public string targetTag { get { return _targetTag; } }

    #endregion ITargetable

    #region IColliderTriggerComponent

    public event Action<IColliderTriggerComponent, int> OnCollidersDisabled;

    #endregion IColliderTriggerComponent

    #region IRadarDetectable

    /// <summary>
    /// A radar that sees the hive shows its waves' countdown earlier.
    /// </summary>
    public void EnteredRadarRange(RadarController radar)
    {
        if (radar != null && !_radarsInRange.Contains(radar))
        {
            _radarsInRange.Add(radar);
            UpdateCountdownShowTime();
        }
    }

    public void ExitedRadarRange(RadarController radar)
    {
        if (_radarsInRange.Remove(radar))
        {
            UpdateCountdownShowTime();
        }
    }

    #endregion IRadarDetectable

    #region Save/Load

    public void SaveGame(ISaveLoadContext ctx)
    {
        SaveGameInternal(ctx);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        LoadGameInternal(ctx);

        // The manager finishes the hive (OnLoadFinished) once the whole game is loaded.
        var manager = hiveManager != null ? hiveManager : (GameLogic.instanceExists ? GameLogic.instance.hiveManager : null);
        if (manager != null)
        {
            manager.HiveLoaded(this);
        }
    }

    protected virtual void SaveGameInternal(ISaveLoadContext ctx)
    {
        ctx.Custom("_state", _state);
        ctx.Custom("_attackingState", _attackingState);
        ctx.Custom("_attackStrategyType", _attackStrategyType);
        ctx.Custom("_attackStrategy", _attackStrategy);
        ctx.Custom("_waveStatus", _waveStatus);
        ctx.Custom("_color", _color);
        ctx.Custom("_colorTaken", _colorTaken);
        ctx.Custom("maxHealth", health.MaxHealthValue());
        ctx.Custom("health", health.HealthValue());
        ctx.Custom("_hidden", _hidden);
        ctx.Custom("_hiddenFromGame", _hiddenFromGame);
        ctx.Custom("_modelDestroyed", _modelDestroyed);
        ctx.Custom("_hiddenDestroyRequested", _hiddenDestroyRequested);
        ctx.Custom("_finished", _finished);
        ctx.Custom("_supportingHive", _supportingHive);
        ctx.Custom("_supportedHive", _supportedHive);
        ctx.Custom("switchValue", aiData.switchValue);
        ctx.Custom("_radarsInRange", _radarsInRange);
    }

    /// <summary>
    /// Fields are restored directly, without events; subscriptions and visuals are restored in
    /// OnLoadFinished.
    /// </summary>
    protected virtual void LoadGameInternal(ISaveLoadContext ctx)
    {
        _state = (State)ctx.Custom("_state");
        _attackingState = (AttackingState)ctx.Custom("_attackingState");
        _attackStrategyType = (AttackStrategyType)ctx.Custom("_attackStrategyType");
        _attackStrategy = (HiveAttackStrategy)ctx.Custom("_attackStrategy", _attackStrategy);
        _waveStatus = (HiveWaveStatus)ctx.Custom("_waveStatus", _waveStatus);
        _color = (Color)ctx.Custom("_color");
        _colorTaken = (bool)ctx.Custom("_colorTaken");
        health.SetMaxHealthValue((float)ctx.Custom("maxHealth"));
        float healthValue = (float)ctx.Custom("health");
        if (0f < healthValue)
        {
            health.Reset();
            health.SetHealthValue(healthValue);
        }
        _hidden = (bool)ctx.Custom("_hidden");
        _hiddenFromGame = (bool)ctx.Custom("_hiddenFromGame");
        _modelDestroyed = (bool)ctx.Custom("_modelDestroyed");
        _hiddenDestroyRequested = (bool)ctx.Custom("_hiddenDestroyRequested");
        _finished = (bool)ctx.Custom("_finished");
        _supportingHive = (Hive)ctx.Custom("_supportingHive", _supportingHive);
        _supportedHive = (Hive)ctx.Custom("_supportedHive", _supportedHive);
        aiData = new AIData { switchValue = (float)ctx.Custom("switchValue") };
        _radarsInRange = (List<RadarController>)ctx.Custom("_radarsInRange", _radarsInRange);
    }

    /// <summary>
    /// Called by HiveManager once the game is loaded: subscriptions, the strategy, the wave status
    /// and the visuals are restored.
    /// </summary>
    public virtual void OnLoadFinished(ColorPool colorPool)
    {
        _colorPool = colorPool;

        if (_waveStatus != null)
        {
            _waveStatus.OnLoadFinished();
            _waveStatus.groupActiveChanged -= WaveStatus_groupActiveChanged;
            _waveStatus.groupActiveChanged += WaveStatus_groupActiveChanged;
        }
        if (_spawner != null)
        {
            _spawner.showFullWaveInfo = _showFullWaveInfo;
        }

        if (_attackStrategy != null)
        {
            AttachAttackStrategy(_attackStrategy);
            _attackStrategy.OnLoadFinished();
        }

        UpdateCountdownShowTime();
        UpdateVisibility();
        UpdateWaveStatusActive();
    }

    #endregion Save/Load
}
