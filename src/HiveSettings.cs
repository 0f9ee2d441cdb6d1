/*
 * Settings asset for hive units. It exposes the enemy types a hive may spawn, sound clip names and
 * mini-map icon values. InitInternal remaps each listed enemy through Resolve using the
 * prefab-to-instance map, and GetPrefabSettings copies health and range radii from the prefab's
 * Hive component. Highlight colors come from commonHiveSettings, so SetCommonHiveSettings must run
 * before they are read.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;


public class HiveSettings : UnitSettings {
    [Header("Spawning")]
    [SerializeField]
    private List<EnemySettings> _availableEnemies;
    public IEnumerable<EnemySettings> availableEnemies {
        get { return _availableEnemies; }
    }

    [Header("Lair Sounds")]
    [SerializeField]
    private AudioClip _onDestroyedSound;
    [SerializeField]
    private AudioClip _onSelectSound;
    /// <summary>
    /// Sounds are referred to by clip name, and the name is null when no clip is assigned.
    /// </summary>
    public string onDestroyedSound {
        get { return _onDestroyedSound == null ? null : _onDestroyedSound.name; }
    }
    public string onSelectSound {
        get { return _onSelectSound == null ? null : _onSelectSound.name; }
    }


    [Header("Mini Map Icon")]
    [Tooltip("Mini Map icon radius in meters.")]
    [SerializeField]
    private float _miniMapIconRadius = 20f;
    public float miniMapIconRadius {
        get { return _miniMapIconRadius; }
    }
    [SerializeField]
    private Color _miniMapIconDefaultColor = Color.white;
    public Color miniMapIconDefaultColor {
        get { return _miniMapIconDefaultColor; }
    }

    /// <summary>
    /// These three are filled only by GetPrefabSettings and stay 0 until it runs.
    /// </summary>
    public float maxHealth { get; private set; }
    public float activationRangeRadius { get; private set; }
    public float hyperactiveRangeRadius { get; private set; }

    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict) {
        base.InitInternal(prefabToInstanceDict);
        // Replaces the serialized references with whatever Resolve returns for them, keeping their
        // order.
        _availableEnemies = _availableEnemies.Select(enemySettings => Resolve(prefabToInstanceDict, enemySettings)).ToList();
    }

    public override Color selectedHighlightColor { get { return commonHiveSettings.selectedHighlightColor; } }
    public override Color highlightedHighlightColor { get { return commonHiveSettings.highlightedHighlightColor; } }
    public override Color actionHighlightColor { get { return commonHiveSettings.actionHighlightColor; } }

    public CommonHiveSettings commonHiveSettings { get; private set; }

    public void SetCommonHiveSettings(CommonHiveSettings settings) {
        commonHiveSettings = settings;
    }

    protected override void GetPrefabSettings() {
        base.GetPrefabSettings();
        // Assumes the prefab has a Hive component; GetComponent returns null otherwise.
        Hive prefabHive = this.prefab.GetComponent<Hive>();
        maxHealth = prefabHive.MaxHealthValue();
        activationRangeRadius = prefabHive.activationRangeRadius;
        hyperactiveRangeRadius = prefabHive.hyperactiveRangeRadius;
    }
}
