/*
 * Describes one enemy type. It holds the inspector values (enemy kind, attack strategy, elite
 * flag, damage modifier, sounds, movement variance, combat strength, trapping, minimap radius)
 * plus stats copied from the prefab's controller in GetPrefabSettings. SetDifficulty then scales
 * some of those copied stats in place. The highlight and minimap colours are forwarded to a
 * CommonEnemySettings object, which must first be attached with SetCommonEnemySettings.
 * GetStatNames, GetStatValues and GetStatDescr build newline-separated columns whose rows line up
 * one to one. For saving, only a reference to this settings prefab is written.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;

public class EnemySettings : UnitSettings, ISaveLoad
{
    public enum AttackStrategy
    {
        Normal,
        Chaos
    }

    [Header("Enemy")]
    [SerializeField]
    private EEnemy _EnemyType;

    [Header("Attack")]
    [SerializeField]
    private AttackStrategy _attackStrategy;

    [SerializeField]
    private bool _isElite;

    [Header("Defend")]
    [SerializeField]
    private DamageModifier _damageModifier;

    [Header("Enemy Sounds")]
    [SerializeField]
    private AudioClip _onSelectSound;

    [SerializeField]
    private AudioClip _onAttackSound;

    [Header("Tags")]
    [SerializeField]
    private string _targetTag = string.Empty;

    [Header("Moving")]
    [SerializeField]
    private float _walkingSpeedVariance = 0.15f;

    [SerializeField]
    private float _combatStrength = 1f;
    [SerializeField]
    private float _freezeModifier = 1f;

    [Header("Trapping")]
    [SerializeField]
    private bool _canBeTrapped = true;

    [Header("Mini Map Icon")]
    [SerializeField]
    [Tooltip("Mini map icon radius in meters.")]
    private float _miniMapIconRadius = 5f;

    public EEnemy EnemyType
    {
        get
        {
            return _EnemyType;
        }
    }

    public string targetTag
    {
        get
        {
            return _targetTag;
        }
    }

    public float walkingSpeedVariance
    {
        get
        {
            return _walkingSpeedVariance;
        }
    }

    public AttackStrategy attackStrategy
    {
        get
        {
            return _attackStrategy;
        }
    }

    public bool isElite
    {
        get
        {
            return _isElite;
        }
    }

    public float combatStrength
    {
        get
        {
            return _combatStrength;
        }
    }

    public DamageModifier damageModifier
    {
        get
        {
            return _damageModifier;
        }
    }

    /// <summary>
    /// This object backs selectedHighlightColor, highlightedHighlightColor, actionHighlightColor
    /// and MiniMapIconColor. Reading any of those before SetCommonEnemySettings has run
    /// dereferences null and throws.
    /// </summary>
    public CommonEnemySettings commonEnemySettings
    {
        get;
        private set;
    }

    public void SetCommonEnemySettings(CommonEnemySettings settings)
    {
        commonEnemySettings = settings;
    }

    public float freezeModifier
    {
        get
        {
            return _freezeModifier;
        }
    }

    public bool canBeTrapped
    {
        get
        {
            return _canBeTrapped;
        }
    }

    public string onSelectSound
    {
        get
        {
            // Returns the clip's asset name rather than the clip itself, or null when no clip is
            // assigned. onAttackSound follows the same rule.
            return (!(_onSelectSound == null)) ? _onSelectSound.name : null;
        }
    }

    public string onAttackSound
    {
        get
        {
            return (!(_onAttackSound == null)) ? _onAttackSound.name : null;
        }
    }

    public float miniMapIconRadius
    {
        get
        {
            return _miniMapIconRadius;
        }
    }

    public override Color selectedHighlightColor
    {
        get
        {
            return commonEnemySettings.selectedHighlightColor;
        }
    }

    public override Color highlightedHighlightColor
    {
        get
        {
            return commonEnemySettings.highlightedHighlightColor;
        }
    }

    public override Color actionHighlightColor
    {
        get
        {
            return commonEnemySettings.actionHighlightColor;
        }
    }

    public Color MiniMapIconColor
    {
        get
        {
            return commonEnemySettings.MiniMapIconColor;
        }
    }

    /// <summary>
    /// This and the following stats are not serialized; they are filled from the prefab's
    /// controller in GetPrefabSettings. For a MoleEster, only maxHealth, attackInterval and
    /// damageOnAttack are assigned, so speed, acceleration, angularSpeed and minSpawnDistance keep
    /// their default of 0.
    /// </summary>
    public float maxHealth
    {
        get;
        private set;
    }

    public float speed
    {
        get;
        private set;
    }

    public float acceleration
    {
        get;
        private set;
    }

    public float angularSpeed
    {
        get;
        private set;
    }

    public float attackInterval
    {
        get;
        private set;
    }

    public float damageOnAttack
    {
        get;
        private set;
    }

    public float minSpawnDistance
    {
        get;
        private set;
    }

    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        base.InitInternal(prefabToInstanceDict);
        // Keeps combat strength strictly positive: a value of 0 or -2 set in the inspector becomes
        // 0.01 here.
        _combatStrength = Mathf.Max(0.01f, _combatStrength);
    }

    protected override void GetPrefabSettings()
    {
        base.GetPrefabSettings();
        // A prefab with an EnemyController supplies the full set of movement and attack stats. Any
        // other prefab is read as a MoleEsterController, and the code assumes that component is
        // present.
        EnemyController enemyController = prefab.GetComponent<EnemyController>();
        if (enemyController != null)
        {
            maxHealth = enemyController.MaxHealthValue();
            speed = enemyController.speed;
            acceleration = enemyController.acceleration;
            angularSpeed = enemyController.angularSpeed;
            attackInterval = enemyController.attackInterval;
            damageOnAttack = enemyController.damageOnAttack;
            // The spawn distance copies the radius taken from the base prefab settings.
            minSpawnDistance = radius;
        }
        else
        {
            MoleEsterController moleEsterController = prefab.GetComponent<MoleEsterController>();
            maxHealth = moleEsterController.MaxHealthValue();
            attackInterval = moleEsterController.AttackInterval;
            damageOnAttack = moleEsterController.DamageOnAttack;
        }
    }

    public override string GetStatNames()
    {
        // A MoleEster gets only the health and damage rows, which matches the two values produced
        // by GetStatValues for that type.
        if (EnemyType == EEnemy.MoleEster)
        {
            return $"{ScriptLocalization.Get("Common/Health")}\n{ScriptLocalization.Get("Common/Damage")}";
        }
        return $"{ScriptLocalization.Get("Common/Health")}\n{ScriptLocalization.Get("Common/Damage")}\n{ScriptLocalization.Get("Common/MovementSpeed")}\n{ScriptLocalization.Get("Common/AttackSpeed")}\n{ScriptLocalization.Get("Common/Weakness")}";
    }

    public override string GetStatValues()
    {
        if (EnemyType == EEnemy.MoleEster)
        {
            return $"{maxHealth:N0}\n{damageOnAttack:N0}";
        }
        // Each value sits on the same row as its label from GetStatNames. N0 drops decimals
        // (maxHealth 120.4 shows as "120"), while attackInterval keeps one decimal (6.43 shows as
        // "6.4").
        return $"{maxHealth:N0}\n{damageOnAttack:N0}\n{speed:N0}\n{attackInterval:N1}\n{localizedWeakness}";
    }

    public override string GetStatDescr()
    {
        // Each stat is bucketed into Low, Medium or High. For health, below 60 is Low, 60 up to
        // but not including 100 is Medium, and 100 or more is High, so 75 reads "Medium". Damage
        // uses the cut-offs 10 and 40, and speed uses 9 and 14.
        string healthDescr = (!(maxHealth < 60f)) ? ((!(maxHealth >= 100f)) ? ScriptLocalization.Get("Common/Medium") : ScriptLocalization.Get("Common/High")) : ScriptLocalization.Get("Common/Low");
        string damageDescr = (!(damageOnAttack < 10f)) ? ((!(damageOnAttack >= 40f)) ? ScriptLocalization.Get("Common/Medium") : ScriptLocalization.Get("Common/High")) : ScriptLocalization.Get("Common/Low");
        string speedDescr = (!(speed < 9f)) ? ((!(speed >= 14f)) ? ScriptLocalization.Get("Common/Medium") : ScriptLocalization.Get("Common/High")) : ScriptLocalization.Get("Common/Low");
        // The scale is reversed here, because a shorter interval means faster attacks. Below 5 s
        // is High, 5 up to but not including 7 s is Medium, and 7 s or more is Low, so an interval
        // of 4.5 reads "High".
        string attackSpeedDescr = (!(attackInterval < 5f)) ? ((!(attackInterval >= 7f)) ? ScriptLocalization.Get("Common/Medium") : ScriptLocalization.Get("Common/Low")) : ScriptLocalization.Get("Common/High");
        return $"{healthDescr}\n{damageDescr}\n{speedDescr}\n{attackSpeedDescr}";
    }

    /// <summary>
    /// Scales in place, so calling it twice applies the difficulty twice.
    /// </summary>
    public void SetDifficulty(GamePlayerSettings.Difficulty difficulty)
    {
        // With EnemySpeed 1.5, a speed of 10 becomes 15, angularSpeed is scaled the same way, and
        // an attackInterval of 6 becomes 4. Faster enemies therefore also attack more often.
        speed *= difficulty.EnemySpeed;
        angularSpeed *= difficulty.EnemySpeed;
        attackInterval /= difficulty.EnemySpeed;
    }

    public void SaveGame(ISaveLoadContext ctx)
    {
        // Only a reference to this settings prefab, by object name, is saved; LoadGame reads no
        // fields back.
        ctx.Prefab(base.name, true);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        ctx.Empty();
    }
}
