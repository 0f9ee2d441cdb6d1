/*
 * Holds the tuning values for the final hive battle: the countdown, the delays between hives and
 * waves, the wave sizes for lair and tree hives, the damage-target thresholds and the
 * limited-damage rules. Read-only properties expose them. Init clamps each min/max range so that x
 * is not negative, or at least 1 where noted, and y is not below x. It then fills
 * limitedDamageStructureTypes by resolving every serialized StructureSettings through
 * baseSettings.Resolve with the prefab-to-instance map. The set stays empty and the ranges stay
 * unclamped until Init has run.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIHivesFinalBattleSubsettings : BaseSubsettings
{
    [SerializeField]
    [Header("Final battle")]
    private int _countdownTimeInSec = 5;
    [SerializeField]
    private Vector2 _minMaxStartNextHiveDelayTimeInSec = new Vector2(3, 5);
    [SerializeField]
    private Vector2 _minMaxWavePauseTimeInSec = new Vector2(5, 10);
    [SerializeField]
    private float _attackAreaRadius = 150.0f;
    [SerializeField]
    private float _hiveToHiveAngleFactor = 0.25f;
    [SerializeField]
    [Header("Final battle - effects")]
    private Gradient _finalBattleColorTransition;

    [Header("Lair Hives")]
    [SerializeField]
    private int _lairActiveHives = 8;
    [SerializeField]
    private Vector2 _lairEnemiesRange = new Vector2(200, 300);
    [SerializeField]
    private Vector2 _lairMinMaxWaveEnemies = new Vector2(20, 60);
    /// <summary>
    /// Init does not clamp this range, and it does not clamp the radius, angle factor or threshold
    /// offset either.
    /// </summary>
    [SerializeField]
    private Vector2 _spawnNextElite = new Vector2(3, 7); // how many other hive wave spawns it takes to introduce the next elite unit type
    [SerializeField]
    private bool _useRandomTargetInAttackArea = true;

    [Header("Tree hives")]
    [SerializeField]
    private int _treeActiveHives = 6;
    [SerializeField]
    private int _treeMaxEnemies = 30; // not the real limit, only used to determine when to start spawning lair units, must be smaller than HiveSettings.Team => TeamColorSettings, because that is the real limit
    [SerializeField]
    private Vector2 _treeMinMaxWaveEnemies = new Vector2(2, 8);
    [SerializeField]
    private Vector2 _minMaxDamageChangeTarget = new Vector2(5.0f, 50.0f);
    [SerializeField]
    private float _activePasiveTresholdOffset = 0.2f; // how many % above the assigned HP target has to be to be considered active

    [Header("Limited damage")]
    [SerializeField]
    private bool _useLimitedDamage = true;
    [SerializeField]
    private Vector2 _minMaxLimitedDamageRatio = new Vector2(1.1f, 1.2f);
    /// <summary>
    /// Inspector list only; Init resolves its entries into the public set below.
    /// </summary>
    [SerializeField]
    private StructureSettings[] _limitedDamageStructureTypes = new StructureSettings[] { };
    /// <summary>
    /// Init fills this set without clearing it first, so identical resolved entries collapse into
    /// one entry.
    /// </summary>
    public HashSet<StructureSettings> limitedDamageStructureTypes = new HashSet<StructureSettings>();

    public int countdownTime { get { return _countdownTimeInSec; } }
    public Vector2 minMaxStartNextHiveDelayTime { get { return _minMaxStartNextHiveDelayTimeInSec; } }
    public Vector2 minMaxWavePauseTimeInSec { get { return _minMaxWavePauseTimeInSec; } }
    public float attackAreaRadius { get { return _attackAreaRadius; } }
    public float hiveToHiveAngleFactor { get { return _hiveToHiveAngleFactor; } }
    public Gradient finalBattleColorTransition { get { return _finalBattleColorTransition; } }

    public int lairActiveHives { get { return _lairActiveHives; } }
    public Vector2 lairEnemiesRange { get { return _lairEnemiesRange; } }
    public Vector2 lairMinMaxWaveEnemies { get { return _lairMinMaxWaveEnemies; } }
    public Vector2 spawnNextElite { get { return _spawnNextElite; } }
    public bool useRandomTargetInAttackArea { get { return _useRandomTargetInAttackArea; } }

    public int treeActiveHives { get { return _treeActiveHives; } }
    public int treeMaxEnemies { get { return _treeMaxEnemies; } }
    public Vector2 treeMinMaxWaveEnemies { get { return _treeMinMaxWaveEnemies; } }
    public Vector2 minMaxDamageChangeTarget { get { return _minMaxDamageChangeTarget; } }
    public float activePasiveTresholdOffset { get { return _activePasiveTresholdOffset; } }

    public bool useLimitedDamage { get { return _useLimitedDamage; } }
    public Vector2 minMaxLimitedDamageRatio { get { return _minMaxLimitedDamageRatio; } }

    public override void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        // x is clamped before y so that y is compared with the corrected minimum; for example (-2,
        // -5) becomes (0, 0).
        _countdownTimeInSec = Mathf.Max(0, _countdownTimeInSec);
        _minMaxStartNextHiveDelayTimeInSec.x = Mathf.Max(0, _minMaxStartNextHiveDelayTimeInSec.x);
        _minMaxStartNextHiveDelayTimeInSec.y = Mathf.Max(_minMaxStartNextHiveDelayTimeInSec.x, _minMaxStartNextHiveDelayTimeInSec.y);
        _minMaxWavePauseTimeInSec.x = Mathf.Max(0, _minMaxWavePauseTimeInSec.x);
        _minMaxWavePauseTimeInSec.y = Mathf.Max(_minMaxWavePauseTimeInSec.x, _minMaxWavePauseTimeInSec.y);

        // Hive counts, the tree enemy cap and the lair enemy range have a floor of 1, while wave
        // sizes may be 0; a lair enemy range of (0, 0) becomes (1, 1).
        _lairActiveHives = Mathf.Max(1, _lairActiveHives);
        _lairEnemiesRange.x = Mathf.Max(1, _lairEnemiesRange.x);
        _lairEnemiesRange.y = Mathf.Max(_lairEnemiesRange.x, _lairEnemiesRange.y);
        _lairMinMaxWaveEnemies.x = Mathf.Max(0, _lairMinMaxWaveEnemies.x);
        _lairMinMaxWaveEnemies.y = Mathf.Max(_lairMinMaxWaveEnemies.x, _lairMinMaxWaveEnemies.y);

        _treeActiveHives = Mathf.Max(1, _treeActiveHives);
        _treeMaxEnemies = Mathf.Max(1, _treeMaxEnemies);
        _treeMinMaxWaveEnemies.x = Mathf.Max(0, _treeMinMaxWaveEnemies.x);
        _treeMinMaxWaveEnemies.y = Mathf.Max(_treeMinMaxWaveEnemies.x, _treeMinMaxWaveEnemies.y);
        _minMaxDamageChangeTarget.x = Mathf.Max(0, _minMaxDamageChangeTarget.x);
        _minMaxDamageChangeTarget.y = Mathf.Max(_minMaxDamageChangeTarget.x, _minMaxDamageChangeTarget.y);

        // The ratio has a floor of only 0, so a ratio below 1 passes through unchanged.
        _minMaxLimitedDamageRatio.x = Mathf.Max(0, _minMaxLimitedDamageRatio.x);
        _minMaxLimitedDamageRatio.y = Mathf.Max(_minMaxLimitedDamageRatio.x, _minMaxLimitedDamageRatio.y);

        // Each inspector entry is mapped through Resolve with prefabToInstanceDict before it is
        // added.
        foreach (StructureSettings structSettings in _limitedDamageStructureTypes)
        {
            limitedDamageStructureTypes.Add(baseSettings.Resolve(prefabToInstanceDict, structSettings));
        }
    }
}
