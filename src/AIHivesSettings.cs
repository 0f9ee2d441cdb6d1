/*
 * Holds the tuning values for the hive AI: peace and war cycle timing, how many hives are active,
 * wave size and spawning, hive support, hyperactive hives, enemy unlock data and building attack
 * weights. Fields are edited in the inspector, some in minutes and some in seconds. The public
 * properties hand out the minute fields multiplied by 60, so callers always get seconds.
 * InitInternal clamps ranges so each min is non-negative and each max is at least its min, maps
 * enemy and building prefab references to instances, and fills buildingDict. OnValidate runs in
 * the editor and sizes the two per-hive arrays to maxActiveHives - 1 entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Unity adds AIHivesFinalBattleSubsettings to the same GameObject, and InitInternal fetches it
/// into finalBattleSubsettings.
/// </summary>
[RequireComponent(typeof(AIHivesFinalBattleSubsettings))]
public class AIHivesSettings : BaseSettings
{
    /// <summary>
    /// Per-enemy-type entry in _enemyList; InitInternal rewrites its enemySettings reference and
    /// minMaxWaveCount in place.
    /// </summary>
    [Serializable]
    public struct EnemyData
    {
        public EnemySettings enemySettings;

        [Header("Unlocking")]
        public bool startUnlocked;
        public bool ignoreUnlock;

        /// <summary>
        /// Stored in minutes; read it through minMaxUnlockTime to get seconds.
        /// </summary>
        public Vector2 minMaxUnlockTimeInMin;
        public Vector2 minMaxUnlockWavePowerRatio;

        [Header("Wave Count")]
        [Tooltip("If checked the min max wave count is interpolated from unlock wave power ratio to 1f of wave power ratio, else the value is interpolated from 0f to 1f of wave power ratio.")]
        public bool waveCountRelativeToUnlock;
        /// <summary>
        /// InitInternal replaces a 0 in either component with maxWaveEnemies, then forces x &gt;= 1
        /// and y &gt;= x. For example (0, 5) with maxWaveEnemies 99 becomes (99, 5) and then (99,
        /// 99).
        /// </summary>
        [Tooltip("Value of 0 means 'max wave enemies'.")]
        public Vector2 minMaxWaveCount;

        public Vector2 minMaxUnlockTime
        {
            get
            {
                // Scales both components, so (2, 4) minutes becomes (120, 240) seconds.
                return minMaxUnlockTimeInMin * 60f;
            }
        }
    }

    [Serializable]
    public struct BuildingData
    {
        public BuildingSettings buildingSettings;
        /// <summary>
        /// InitInternal raises this to at least 1.
        /// </summary>
        public int attackWeight;
    }

    // Start
    [SerializeField] [Header("Start")]
    float _clearHivesAroundHQRadius = 200f;
    [SerializeField] float _startTutorialPeaceTimeInMin = 10f;

    // Cycle
    [SerializeField] [Header("Cycle")]
    Vector2 _minMaxPeaceTimeInMin = new Vector2(3f, 5f);
    /// <summary>
    /// InitInternal raises this to at least 1 minute, so maxWarTime is never below 60 seconds.
    /// </summary>
    [SerializeField] float _maxWarTimeInMin = 1f;
    [SerializeField] int _countdownTimeInSec = 120;
    [SerializeField] int _countdownShowTimeInSec = 10;
    /// <summary>
    /// The default curve is linear and maps 0..1 onto 0..1.
    /// </summary>
    [SerializeField] AnimationCurve _wavePowerCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    [SerializeField] Vector2 _minMaxTryNextHiveWakeUpInMin = new Vector2(3f, 5f);
    [SerializeField] int _tryWakeUpHivesOverWarHives = 1;

    // War
    [SerializeField] [Header("War")]
    float[] _increaseActiveHivesRatios = new float[] { 0.1f, 0.25f, 0.50f };
    [SerializeField] int _maxActiveHives = 4;
    /// <summary>
    /// OnValidate only raises y to at least x; neither component is clamped at zero.
    /// </summary>
    [SerializeField] Vector2 _temprorarilyDecreaseActiveHivesAfterCycles = new Vector2(2f, 3f);
    /// <summary>
    /// OnValidate resizes this to maxActiveHives - 1 entries like _increaseActiveHivesRatios, but
    /// leaves the values unclamped and unnormalized.
    /// </summary>
    [SerializeField] [Tooltip("Each number represents weight to lower the max active hives by index+1")] float[] _temporarilyDecreaseActiveHivesWeights = new float[] { .6f, .4f, 0f };
    [SerializeField] Vector2 _minMaxStartNextHiveDelayTimeInSec = new Vector2(3f, 5f);
    [SerializeField] Vector2 _minMaxWavePauseTimeInSec = new Vector2(5f, 10f);
    /// <summary>
    /// InitInternal clamps this and _wavePowerIncreaseRatio to 0..1.
    /// </summary>
    [SerializeField] float _wavePowerStartRatio = 0.5f;
    [SerializeField] float _wavePowerIncreaseRatio = 0.1f;

    // War - selection
    [SerializeField] [Header("War - selection")]
    int _activeHivesPoolSizeOverActiveHives = 2;
    [SerializeField] Vector2 _minMaxNotBreachedSwitchCycles = new Vector2(3f, 4f);
    [SerializeField] Vector2 _minMaxBreachedSwitchCycles = new Vector2(5f, 6f);
    [SerializeField] float _tooFarAwayToClosestLairDistanceRatio = 3f;
    [SerializeField] float _hiveToHiveAngleFactor = 0.25f;
    [SerializeField] Vector2 _minMaxTimeSwitchInMin = new Vector2(40f, 60f);

    // Wave
    [SerializeField] [Header("Wave")]
    int _maxWaveEnemyTypes = 4;
    [SerializeField] int _maxWaveEnemies = 99;
    /// <summary>
    /// InitInternal keeps the minimum at 0.001 or more and the maximum at or above the minimum.
    /// </summary>
    [SerializeField] Vector2 _minMaxSpawnDistance = new Vector2(1f, 15f);
    /// <summary>
    /// InitInternal clamps this to 0..minimum spawn distance. With the default minimum of 1, the
    /// variance cannot exceed 1.
    /// </summary>
    [SerializeField] float _spawnDistanceVariance = 1f;
    [SerializeField] int _startEnemiesSkipAttackTower = 6;
    [SerializeField] int _startEnemiesSkipAttackTowerIfHiveUnderAttack = 3;
    [SerializeField] int _decreaseEnemiesSkipAttackTower = 1;

    // Wave support
    [SerializeField] [Header("Wave support")]
    [Tooltip("Selection of supporting hive is done by iterating all tree hives by distance from hive in need of support. Each element of iteration is selected by the supportSelectProbability.")]
    float _supportSelectProbability = 0.5f;

    // Hyperactive
    [SerializeField] [Header("Hyperactive")]
    int _hyperactiveMaxHives = 2;
    [SerializeField] Vector2 _minMaxHyperactiveWavePowerStartRatio = new Vector2(1f, 2f);
    [SerializeField] float _hyperactiveWavePowerIncreaseRatio = 0.1f;
    [SerializeField] Vector2 _hyperactiveMinMaxCountdownTimeInSec = new Vector2(4f, 8f);
    [SerializeField] float _hyperactiveEliteSpawnProbability = 0.5f;
    [SerializeField] float _hyperactiveUnderAttackEliteSpawnProbability = 1f;

    // Enemies
    [SerializeField] [Header("Enemies")]
    List<EnemyData> _enemyList = new List<EnemyData>();

    // Buildings
    [SerializeField] [Header("Buildings")]
    List<BuildingData> _buildingList = new List<BuildingData>();
    
    /// <summary>
    /// Filled by InitInternal and keyed by the resolved BuildingSettings instance, not the prefab.
    /// It stays empty until InitInternal runs.
    /// </summary>
    public Dictionary<BuildingSettings, BuildingData> buildingDict = new Dictionary<BuildingSettings, BuildingData>();

    // Start
    public float clearHivesAroundHQRadius { get { return _clearHivesAroundHQRadius; } }
    /// <summary>
    /// Minutes to seconds; the default of 10 gives 600.
    /// </summary>
    public float startTutorialPeaceTime { get { return _startTutorialPeaceTimeInMin * 60f; } }

    // Cycle
    public Vector2 minMaxPeaceTime { get { return _minMaxPeaceTimeInMin * 60f; } }
    /// <summary>
    /// Minutes to seconds, after InitInternal has raised the value to at least one minute.
    /// </summary>
    public float maxWarTime { get { return _maxWarTimeInMin * 60f; } }
    public int countdownTime { get { return _countdownTimeInSec; } }
    public int countdownShowTime { get { return _countdownShowTimeInSec; } }
    public AnimationCurve wavePowerCurve { get { return _wavePowerCurve; } }
    public Vector2 minMaxTryNextHiveWakeUp { get { return _minMaxTryNextHiveWakeUpInMin * 60f; } }
    public int tryWakeUpHivesOverWarHives { get { return _tryWakeUpHivesOverWarHives; } }

    // War
    public float[] increaseActiveHivesRatios { get { return _increaseActiveHivesRatios; } }
    public int maxActiveHives { get { return _maxActiveHives; } }
    public Vector2 temprorarilyDecreaseActiveHivesAfterCycles { get { return _temprorarilyDecreaseActiveHivesAfterCycles; } }
    public float[] temporarilyDecreaseActiveHivesWeights { get { return _temporarilyDecreaseActiveHivesWeights; } }
    public Vector2 minMaxStartNextHiveDelayTime { get { return _minMaxStartNextHiveDelayTimeInSec; } }
    public Vector2 minMaxWavePauseTimeInSec { get { return _minMaxWavePauseTimeInSec; } }
    public float wavePowerStartRatio { get { return _wavePowerStartRatio; } }
    public float wavePowerIncreaseRatio { get { return _wavePowerIncreaseRatio; } }

    // War - selection
    public int activeHivesPoolSizeOverActiveHives { get { return _activeHivesPoolSizeOverActiveHives; } }
    public Vector2 minMaxNotBreachedSwitchCycles { get { return _minMaxNotBreachedSwitchCycles; } }
    public Vector2 minMaxBreachedSwitchCycles { get { return _minMaxBreachedSwitchCycles; } }
    public float tooFarAwayToClosestLairDistanceRatio { get { return _tooFarAwayToClosestLairDistanceRatio; } }
    public float hiveToHiveAngleFactor { get { return _hiveToHiveAngleFactor; } }
    public Vector2 minMaxTimeSwitch { get { return _minMaxTimeSwitchInMin * 60f; } }

    // War - final
    public AIHivesFinalBattleSubsettings finalBattleSubsettings { get; private set; }

    // Wave
    public int maxWaveEnemyTypes { get { return _maxWaveEnemyTypes; } }
    public int maxWaveEnemies { get { return _maxWaveEnemies; } }
    public Vector2 minMaxSpawnDistance { get { return _minMaxSpawnDistance; } }
    public float spawnDistanceVariance { get { return _spawnDistanceVariance; } }
    public int startEnemiesSkipAttackTower { get { return _startEnemiesSkipAttackTower; } }
    public int startEnemiesSkipAttackTowerIfHiveUnderAttack { get { return _startEnemiesSkipAttackTowerIfHiveUnderAttack; } }
    public int decreaseEnemiesSkipAttackTower { get { return _decreaseEnemiesSkipAttackTower; } }

    // Wave support
    public float supportSelectProbability { get { return _supportSelectProbability; } }

    // Hyperactive
    public int hyperactiveMaxHives { get { return _hyperactiveMaxHives; } }
    public Vector2 minMaxHyperactiveWavePowerStartRatio { get { return _minMaxHyperactiveWavePowerStartRatio; } }
    public float hyperactiveWavePowerIncreaseRatio { get { return _hyperactiveWavePowerIncreaseRatio; } }
    public Vector2 hyperactiveMinMaxCountdownTime { get { return _hyperactiveMinMaxCountdownTimeInSec; } }
    public float hyperactiveEliteSpawnProbability { get { return _hyperactiveEliteSpawnProbability; } }
    public float hyperactiveUnderAttackEliteSpawnProbability { get { return _hyperactiveUnderAttackEliteSpawnProbability; } }

    // Enemies
    public IList<EnemyData> enemyList { get { return _enemyList.AsReadOnly(); } }
    /// <summary>
    /// The highest combatStrength among all enemy entries. It returns 1 for an empty list, because
    /// Enumerable.Max throws on an empty sequence.
    /// </summary>
    public float maxEnemyPower
    {
        get
        {
            return _enemyList.Count > 0 ? _enemyList.Max(x => x.enemySettings.combatStrength) : 1f;
        }
    }

    /// <summary>
    /// The order of steps matters. Wave limits are clamped before the enemy loop, because that loop
    /// copies maxWaveEnemies into zero wave counts.
    /// </summary>
    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        // Stored so callers can reach the final-battle tuning through this object.
        finalBattleSubsettings = GetSubsettings<AIHivesFinalBattleSubsettings>();

        // Start
        _clearHivesAroundHQRadius = Mathf.Max(0f, _clearHivesAroundHQRadius);

        // Cycle
        _minMaxPeaceTimeInMin.x = Mathf.Max(0f, _minMaxPeaceTimeInMin.x);
        // The same pattern repeats below: x is clamped first and y is then raised to x. Swapping
        // the two lines could leave y below the clamped x. For example (-2, -1) becomes (0, -1)
        // and then (0, 0).
        _minMaxPeaceTimeInMin.y = Mathf.Max(_minMaxPeaceTimeInMin.x, _minMaxPeaceTimeInMin.y);
        _countdownTimeInSec = Mathf.Max(0, _countdownTimeInSec);
        _countdownShowTimeInSec = Mathf.Max(0, _countdownShowTimeInSec);
        _maxWarTimeInMin = Mathf.Max(1f, _maxWarTimeInMin);
        _minMaxWavePauseTimeInSec.x = Mathf.Max(0f, _minMaxWavePauseTimeInSec.x);
        _minMaxWavePauseTimeInSec.y = Mathf.Max(_minMaxWavePauseTimeInSec.x, _minMaxWavePauseTimeInSec.y);

        // War
        _maxActiveHives = Mathf.Max(1, _maxActiveHives);
        _minMaxStartNextHiveDelayTimeInSec.x = Mathf.Max(0f, _minMaxStartNextHiveDelayTimeInSec.x);
        _minMaxStartNextHiveDelayTimeInSec.y = Mathf.Max(_minMaxStartNextHiveDelayTimeInSec.x, _minMaxStartNextHiveDelayTimeInSec.y);
        _wavePowerStartRatio = Mathf.Clamp01(_wavePowerStartRatio);
        _wavePowerIncreaseRatio = Mathf.Clamp01(_wavePowerIncreaseRatio);
        _minMaxTryNextHiveWakeUpInMin.x = Mathf.Max(0f, _minMaxTryNextHiveWakeUpInMin.x);
        _minMaxTryNextHiveWakeUpInMin.y = Mathf.Max(_minMaxTryNextHiveWakeUpInMin.x, _minMaxTryNextHiveWakeUpInMin.y);

        // Wave
        _maxWaveEnemyTypes = Mathf.Max(1, _maxWaveEnemyTypes);
        // This relies on _maxWaveEnemyTypes being clamped on the line above. A max-enemies value
        // of 2 with 4 types becomes 4.
        _maxWaveEnemies = Mathf.Max(_maxWaveEnemyTypes, _maxWaveEnemies);
        _minMaxSpawnDistance.x = Mathf.Max(0.001f, _minMaxSpawnDistance.x);
        _minMaxSpawnDistance.y = Mathf.Max(_minMaxSpawnDistance.x, _minMaxSpawnDistance.y);
        // This uses the minimum already raised to 0.001, so the upper bound of the clamp is never
        // zero or negative.
        _spawnDistanceVariance = Mathf.Clamp(_spawnDistanceVariance, 0f, _minMaxSpawnDistance.x);
        _startEnemiesSkipAttackTower = Mathf.Max(0, _startEnemiesSkipAttackTower);
        _startEnemiesSkipAttackTowerIfHiveUnderAttack = Mathf.Max(0, _startEnemiesSkipAttackTowerIfHiveUnderAttack);
        _decreaseEnemiesSkipAttackTower = Mathf.Max(0, _decreaseEnemiesSkipAttackTower);

        // Wave support
        _supportSelectProbability = Mathf.Clamp01(_supportSelectProbability);

        // Hyperactive
        _hyperactiveMaxHives = Mathf.Max(0, _hyperactiveMaxHives);
        _minMaxHyperactiveWavePowerStartRatio.x = Mathf.Max(0f, _minMaxHyperactiveWavePowerStartRatio.x);
        _minMaxHyperactiveWavePowerStartRatio.y = Mathf.Max(_minMaxHyperactiveWavePowerStartRatio.x, _minMaxHyperactiveWavePowerStartRatio.y);
        _hyperactiveWavePowerIncreaseRatio = Mathf.Max(0f, _hyperactiveWavePowerIncreaseRatio);
        _hyperactiveMinMaxCountdownTimeInSec.x = Mathf.Max(0f, _hyperactiveMinMaxCountdownTimeInSec.x);
        _hyperactiveMinMaxCountdownTimeInSec.y = Mathf.Max(_hyperactiveMinMaxCountdownTimeInSec.x, _hyperactiveMinMaxCountdownTimeInSec.y);
        _hyperactiveEliteSpawnProbability = Mathf.Clamp01(_hyperactiveEliteSpawnProbability);

        // Enemies
        for (int i = 0; i < _enemyList.Count; i++)
        {
            // EnemyData is a struct, so this is a copy. Without the write-back below, every change
            // made here would be lost.
            EnemyData data = _enemyList[i];

            // Swaps the serialized prefab reference for the instance mapped in
            // prefabToInstanceDict.
            data.enemySettings = Resolve<EnemySettings>(prefabToInstanceDict, data.enemySettings);

            // A zero component means "max wave enemies", as the tooltip says.
            if (data.minMaxWaveCount.x == 0f)
                data.minMaxWaveCount.x = maxWaveEnemies;
            if (data.minMaxWaveCount.y == 0f)
                data.minMaxWaveCount.y = maxWaveEnemies;

            // After the substitution, x is at least 1 and y is at least x.
            data.minMaxWaveCount.x = Mathf.Max(1f, data.minMaxWaveCount.x);
            data.minMaxWaveCount.y = Mathf.Max(data.minMaxWaveCount.x, data.minMaxWaveCount.y);

            _enemyList[i] = data;
        }

        // Building
        for (int i = 0; i < _buildingList.Count; i++)
        {
            BuildingData data = _buildingList[i];

            data.buildingSettings = Resolve<BuildingSettings>(prefabToInstanceDict, data.buildingSettings);
            // Weights below 1, including zero and negatives, become 1.
            data.attackWeight = Mathf.Max(1, data.attackWeight);

            _buildingList[i] = data;
            // Dictionary.Add throws on a duplicate key. Two entries that resolve to the same
            // BuildingSettings instance would stop initialization here.
            buildingDict.Add(data.buildingSettings, data);
        }
    }

    /// <summary>
    /// Unity editor callback, run when inspector values change or the asset loads. It reshapes the
    /// per-hive arrays to fit maxActiveHives.
    /// </summary>
    void OnValidate()
    {
        // One entry per hive beyond the first. A maxActiveHives of 4 gives 3 entries. The field is
        // not clamped here, so Max(0, ...) keeps a value of 0 or less from producing a negative
        // array size.
        int maxButOneActiveHives = Mathf.Max(0, maxActiveHives - 1);
        if (_increaseActiveHivesRatios == null || maxButOneActiveHives != _increaseActiveHivesRatios.Length)
        {
            float[] values = new float[maxButOneActiveHives];

            if (_increaseActiveHivesRatios != null)
                Array.Copy(_increaseActiveHivesRatios, values, Mathf.Min(_increaseActiveHivesRatios.Length, values.Length));

            _increaseActiveHivesRatios = values;
        }
        int i;
        for (i = 0; i < _increaseActiveHivesRatios.Length; i++)
        {
            _increaseActiveHivesRatios[i] = Mathf.Clamp01(_increaseActiveHivesRatios[i]);

            if (0 < i)
                _increaseActiveHivesRatios[i] = Mathf.Max(_increaseActiveHivesRatios[i - 1], _increaseActiveHivesRatios[i]);
        }

        // Only keeps the upper bound of the cycle range from falling below the lower bound.
        _temprorarilyDecreaseActiveHivesAfterCycles.y = Mathf.Max(_temprorarilyDecreaseActiveHivesAfterCycles.x, _temprorarilyDecreaseActiveHivesAfterCycles.y);

        // Resized the same way as the ratios above, but the weights are neither clamped nor
        // sorted.
        if (_temporarilyDecreaseActiveHivesWeights == null || maxButOneActiveHives != _temporarilyDecreaseActiveHivesWeights.Length)
        {
            float[] values = new float[maxButOneActiveHives];

            if (_temporarilyDecreaseActiveHivesWeights != null)
                Array.Copy(_temporarilyDecreaseActiveHivesWeights, values, Mathf.Min(_temporarilyDecreaseActiveHivesWeights.Length, values.Length));

            _temporarilyDecreaseActiveHivesWeights = values;
        }
    }
}
