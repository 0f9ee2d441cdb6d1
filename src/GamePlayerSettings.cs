/*
 * Holds the player's starting resources, population targets, event population thresholds, tutorial
 * and warning timings, per-difficulty multipliers and warning sounds. The values are set in the
 * inspector and read through getter-only properties. When InitInternal runs, it rolls each of the
 * five event thresholds to a random value inside its configured variance. SaveGame writes those
 * rolled thresholds and LoadGame writes them back, so a restored game keeps the thresholds it
 * rolled rather than the inspector values. The sound properties give out clip names instead of the
 * clips.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GamePlayerSettings : BaseSettings, ISaveLoad
{
    [SerializeField]
    [Header("Resources")]
    private int _startingPopulation;
    [SerializeField]
    private int _populationTarget = 100000;
    [SerializeField]
    private UsableResources _startingUsableResources = UsableResources.zero;
    [SerializeField]
    private CollectableResources _startingCollectableResources = CollectableResources.zero;
    [SerializeField]
    private CollectableResources _collectableResourcesTarget = CollectableResources.zero;


    /// <summary>
    /// Each event threshold below has a matching variance field. InitInternal uses it as a
    /// plus-or-minus window, so the inspector value is only the middle of the range that is
    /// actually used.
    /// </summary>
    [Header("Game events")]
    [Tooltip("Meteors will start to spawn when this population is reached.")]
    [SerializeField]
    private int _populationAsteroidBelt = 50000;
    [SerializeField]
    private int _asteroidBeltPopulationVariance = 50;

    [Tooltip("Spitflies will start spawning when this population is reached.")]
    [Space(5)]
    [SerializeField]
    private int _populationSpring = 30000;
    [SerializeField]
    private int _springPopulationVariance = 50;

    [Space(5)]
    [Tooltip("Player will get a new objective, creature capture, when this population is reached.")]
    [SerializeField]
    private int _populationCreatureCapture = 70000;
    [SerializeField]
    private int _creatureCapturePopulationVariance = 50;

    [SerializeField]
    [Space(5)]
    [Tooltip("Start Mole Ester event when this population is reached.")]
    private int _populationMoleEster = 60000;
    [SerializeField]
    private int _moleEsterPopulationVariance = 50;

    [SerializeField]
    [Tooltip("Start Maintenance event when this population is reached.")]
    [Space(5)]
    private int _populationMaintenance = 20000;
    [SerializeField]
    private int _maintenancePopulationVariance = 50;

    [Header("Tutorial")]
    [SerializeField]
    [Range(0, 1)]
    private float _tutorialPrintTimeRatio = 0.5f;


    [SerializeField]
    [Tooltip("Time in seconds.")]
    private float _timeTillPopulationWarning = 1200f;


    [SerializeField]
    [Tooltip("Time in seconds.")]
    private float _timeTillTrapperWarning = 900f;

    public int startingPopulation
    {
        get { return _startingPopulation; }
    }

    public int populationTarget
    {
        get { return _populationTarget; }
    }

    public UsableResources startingUsableResources
    {
        get { return _startingUsableResources; }
    }

    public CollectableResources startingCollectableResources
    {
        get { return _startingCollectableResources; }
    }

    public CollectableResources collectableResourcesTarget
    {
        get { return _collectableResourcesTarget; }
    }

    public int populationAsteroidBelt
    {
        get { return _populationAsteroidBelt; }
    }

    public int populationSpring
    {
        get { return _populationSpring; }
    }

    public int populationCreatureCapture
    {
        get { return _populationCreatureCapture; }
    }

    public int populationMoleEster
    {
        get { return _populationMoleEster; }
    }

    public int populationMaintenance
    {
        get { return _populationMaintenance; }
    }

    public float tutorialPrintTimeRatio
    {
        get { return _tutorialPrintTimeRatio; }
    }



#region Difficulty
		
    [Header("Difficulty")]
    [SerializeField]
    private Difficulty[] _DifficultyArray;

    public Difficulty[] DifficultyArray
    {
        get { return _DifficultyArray; }
    }

    [SerializeField]
    private ExtraLegendarySettings _LegendarySettings;

    public ExtraLegendarySettings LegendarySettings
    {
        get { return _LegendarySettings; }
    }

    [Serializable]
    public struct Difficulty
    {
        [Tooltip("Mining speed factor.")]
        [SerializeField]
        private float _miningSpeed;

        [Tooltip("Resource regeneration factor.")]
        [SerializeField]
        private float _regenSpeed;

        [SerializeField]
        [Tooltip("Research cost factor.")]
        private float _researchCost;

        [SerializeField]
        [Tooltip("Energy capacity factor (applied to initial capacity and each capacity research).")]
        private float _energyCapacity;

        [SerializeField]
        [Tooltip("Enemy health factor.")]
        private float _enemyHealth;

        [SerializeField]
        [Tooltip("Enemy speed factor.")]
        private float _enemySpeed;

        [Tooltip("Hive and lair health factor.")]
        [SerializeField]
        private float _hiveHealth;

        [SerializeField]
        [Range(0, 4)]
        [Tooltip("How many additional collectable resource locations to use.")]
        private int _additionalCollectableResourceLocations;

        [SerializeField]
        [Tooltip("Hyperactive hive elite spawn probability factor.")]
        private float _hyperactiveEliteSpawn;

        [SerializeField]
        [Tooltip("Under attack hive elite spawn probability factor.")]
        private float _hyperactiveUnderAttackEliteSpawn;


        /// <summary>
        /// Lets a Difficulty be built in code. Every field is copied as given, with no range
        /// checks.
        /// </summary>
        public Difficulty(float miningSpeed, float regenSpeed, float researchCost, float energyCapacity, float enemyHealth, float enemySpeed, float hiveHealth, int additionalCollectableResourceLocations, float hyperactiveEliteSpawn, float hyperactiveUnderAttackEliteSpawn)
        {
            _miningSpeed = miningSpeed;
            _regenSpeed = regenSpeed;
            _researchCost = researchCost;
            _energyCapacity = energyCapacity;
            _enemyHealth = enemyHealth;
            _enemySpeed = enemySpeed;
            _hiveHealth = hiveHealth;
            _additionalCollectableResourceLocations = additionalCollectableResourceLocations;
            _hyperactiveEliteSpawn = hyperactiveEliteSpawn;
            _hyperactiveUnderAttackEliteSpawn = hyperactiveUnderAttackEliteSpawn;
        }

        public float MiningSpeed
        {
            get { return _miningSpeed; }
        }

        public float RegenSpeed
        {
            get { return _regenSpeed; }
        }

        public float ResearchCost
        {
            get { return _researchCost; }
        }

        public float EnergyCapacity
        {
            get { return _energyCapacity; }
        }

        public float EnemyHealth
        {
            get { return _enemyHealth; }
        }

        public float EnemySpeed
        {
            get { return _enemySpeed; }
        }

        public float HiveHealth
        {
            get { return _hiveHealth; }
        }

        public int AdditionalCollectableResourceLocations
        {
            get { return _additionalCollectableResourceLocations; }
        }

        public float HyperactiveEliteSpawn
        {
            get { return _hyperactiveEliteSpawn; }
        }

        public float HyperactiveUnderAttackEliteSpawn
        {
            get { return _hyperactiveUnderAttackEliteSpawn; }
        }
    }

    /// <summary>
    /// Named difficulty levels. Legendary is the one NevidnaVevericaController checks to zero its
    /// reward.
    /// </summary>
    public enum EDifficulty
    {
        Easy,
        Normal,
        Hard,
        Legendary
    }

    [Serializable]
    public struct ExtraLegendarySettings
    {
        public float[] EnergyCapacityPerLevel;
        public LegendaryResourceSpawn[] UsableResourceSpawn;
    }

    [Serializable]
    public struct LegendaryResourceSpawn
    {
        [SerializeField]
        private float _minSpawn;

        [SerializeField]
        private float _maxSpawn;

        public float minSpawn
        {
            get { return _minSpawn; }
        }

        public float maxSpawn
        {
            get { return _maxSpawn; }
        }
    }
    
    #endregion

    #region Sounds

    [Header("Sounds")]
    [SerializeField]
    private AudioClip _PopulationWarningSound;

    /// <summary>
    /// Gives the clip's name, or null when no clip is assigned. Unity's overloaded null check also
    /// treats a destroyed clip as missing. The other sound properties follow the same pattern.
    /// </summary>
    public string PopulationWarningSound
    {
        get { return _PopulationWarningSound == null ? null : _PopulationWarningSound.name; }
    }

    [SerializeField]
    private AudioClip _BoosterWarningSound;

    public string BoosterWarningSound
    {
        get { return _BoosterWarningSound == null ? null : _BoosterWarningSound.name; }
    }

    public float timeTillPopulationWarning
    {
        get { return _timeTillPopulationWarning; }
    }

    [SerializeField]
    private AudioClip _GameOverSound;

    public string GameOverSound
    {
        get { return _GameOverSound == null ? null : _GameOverSound.name; }
    }

    [SerializeField]
    private AudioClip _TrapperWarningSound;

    public string TrapperWarningSound
    {
        get { return _TrapperWarningSound == null ? null : _TrapperWarningSound.name; }
    }

    public float timeTillTrapperWarning
    {
        get { return _timeTillTrapperWarning; }
    }
    #endregion

    /// <summary>
    /// Rolls every event threshold once, overwriting the inspector values on this instance. Calling
    /// it again re-rolls around the already rolled values.
    /// </summary>
    protected override void InitInternal(
        Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        // The integer Random.Range excludes its max, so the +1 makes the window inclusive. For
        // example, 50000 with variance 50 picks from 49950 to 50050. A variance of 0 gives
        // Random.Range(x, x+1), which always returns x.
        _populationAsteroidBelt = UnityEngine.Random.Range(
            _populationAsteroidBelt - _asteroidBeltPopulationVariance,
            _populationAsteroidBelt + _asteroidBeltPopulationVariance + 1);

        _populationSpring = UnityEngine.Random.Range(
            _populationSpring - _springPopulationVariance,
            _populationSpring + _springPopulationVariance + 1);

        _populationCreatureCapture = UnityEngine.Random.Range(
            _populationCreatureCapture - _creatureCapturePopulationVariance,
            _populationCreatureCapture + _creatureCapturePopulationVariance + 1);

        _populationMoleEster = UnityEngine.Random.Range(
            _populationMoleEster - _moleEsterPopulationVariance,
            _populationMoleEster + _moleEsterPopulationVariance + 1);

        _populationMaintenance = UnityEngine.Random.Range(
            _populationMaintenance - _maintenancePopulationVariance,
            _populationMaintenance + _maintenancePopulationVariance + 1);
    }

    /// <summary>
    /// Stores the settings reference by name, then the five rolled thresholds under their field
    /// names.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Prefab(name, true);
        ctx.Custom("_populationAsteroidBelt", _populationAsteroidBelt);
        ctx.Custom("_populationSpring", _populationSpring);
        ctx.Custom("_populationCreatureCapture", _populationCreatureCapture);
        ctx.Custom("_populationMoleEster", _populationMoleEster);
        ctx.Custom("_populationMaintenance", _populationMaintenance);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        // Each entry is unboxed straight to int, so the saved entries must exist and hold ints or
        // the cast throws.
        _populationAsteroidBelt = (int)ctx.Custom("_populationAsteroidBelt");
        _populationSpring = (int)ctx.Custom("_populationSpring");
        _populationCreatureCapture = (int)ctx.Custom("_populationCreatureCapture");
        _populationMoleEster = (int)ctx.Custom("_populationMoleEster");
        _populationMaintenance = (int)ctx.Custom("_populationMaintenance");
    }
}
