using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Settings of one resource type: how much a sector gets when the map is generated, how often the
/// type is placed, how fast a sector regenerates it, and its minimap icon. The prefab (from
/// UnitSettings) is the SectorResource that sectors show.
/// </summary>
public class GameResourceSettings : UnitSettings {
    [Header("Resource")]
    [SerializeField]
    private GameResources.ResourceType _resourceType;

    [Header("Spawning")]
    [Tooltip("Smallest amount a sector gets at map generation (before the sector's ratio).")]
    [SerializeField]
    private float _minSpawn = 100f;
    [Tooltip("Largest amount a sector gets at map generation (before the sector's ratio).")]
    [SerializeField]
    private float _maxSpawn = 200f;
    [Tooltip("No sector gets less than this, whatever its ratio.")]
    [SerializeField]
    private float _minSpawnTreshold = 50f;
    [Tooltip("The random range is at least this wide above the threshold.")]
    [SerializeField]
    private float _minMinToMaxSpawnInterval = 20f;
    [Tooltip("Share of the usable-resource sectors that get this type (usable resources only).")]
    [SerializeField]
    [Range(0, 1)]
    private float _spawnProbability = 0.33f;

    [Header("Regeneration")]
    [Tooltip("Amount a sector regrows each second while no mine works on it.")]
    [SerializeField]
    private float _regenPerSecond = 0.1f;

    [Header("Mini Map Icon")]
    [SerializeField]
    private Color _minimapIconColor = Color.white;
    [SerializeField]
    private Color _minimapIconColorDepleted = Color.gray;
    [Tooltip("Mini Map icon radius in meters.")]
    [SerializeField]
    private float _minimapIconSize = 10f;

    public GameResources.ResourceType resourceType { get { return _resourceType; } }

    public float minSpawn { get { return _minSpawn; } }
    public float maxSpawn { get { return _maxSpawn; } }
    public float minSpawnTreshold { get { return _minSpawnTreshold; } }
    public float minMinToMaxSpawnInterval { get { return _minMinToMaxSpawnInterval; } }
    public float spawnProbability { get { return _spawnProbability; } }

    public float regenPerSecond { get { return _regenPerSecond; } }

    public Color minimapIconColor { get { return _minimapIconColor; } }
    public Color minimapIconColorDepleted { get { return _minimapIconColorDepleted; } }
    public float minimapIconSize { get { return _minimapIconSize; } }

    public bool IsUsableResource() {
        return _resourceType == GameResources.ResourceType.UsableResourceA ||
               _resourceType == GameResources.ResourceType.UsableResourceB ||
               _resourceType == GameResources.ResourceType.UsableResourceC;
    }

    public bool IsCollectableResource() {
        return _resourceType == GameResources.ResourceType.CollectableResourceA ||
               _resourceType == GameResources.ResourceType.CollectableResourceB ||
               _resourceType == GameResources.ResourceType.CollectableResourceC ||
               _resourceType == GameResources.ResourceType.CollectableResourceD;
    }

    /// <summary>
    /// The given amount of this type and nothing of the others; zero for a collectable type.
    /// CreateUsableResource(1) is the unit that sectors multiply their amounts by.
    /// </summary>
    public UsableResources CreateUsableResource(int amount) {
        var resources = UsableResources.zero;
        switch (_resourceType) {
            case GameResources.ResourceType.UsableResourceA:
                resources.resourceA = amount;
                break;
            case GameResources.ResourceType.UsableResourceB:
                resources.resourceB = amount;
                break;
            case GameResources.ResourceType.UsableResourceC:
                resources.resourceC = amount;
                break;
        }
        return resources;
    }

    /// <summary>
    /// The given amount of this type and nothing of the others; zero for a usable type.
    /// </summary>
    public CollectableResources CreateCollectableResource(int amount) {
        var resources = CollectableResources.zero;
        switch (_resourceType) {
            case GameResources.ResourceType.CollectableResourceA:
                resources.resourceA = amount;
                break;
            case GameResources.ResourceType.CollectableResourceB:
                resources.resourceB = amount;
                break;
            case GameResources.ResourceType.CollectableResourceC:
                resources.resourceC = amount;
                break;
            case GameResources.ResourceType.CollectableResourceD:
                resources.resourceD = amount;
                break;
        }
        return resources;
    }

    /// <summary>
    /// Scales the regeneration in place, as MineSubsettings does with its rates, so it must be
    /// called once per settings instance. A regen of 0.2 with a factor of 0.5 gives 0.1.
    /// </summary>
    public void SetDifficulty(GamePlayerSettings.Difficulty difficulty) {
        _regenPerSecond *= difficulty.RegenSpeed;
    }

    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict) {
        base.InitInternal(prefabToInstanceDict);
        // Negative inspector values would drain sectors or invert the spawn range.
        _minSpawn = Mathf.Max(0f, _minSpawn);
        _maxSpawn = Mathf.Max(_minSpawn, _maxSpawn);
        _minSpawnTreshold = Mathf.Max(0f, _minSpawnTreshold);
        _minMinToMaxSpawnInterval = Mathf.Max(0f, _minMinToMaxSpawnInterval);
        _regenPerSecond = Mathf.Max(0f, _regenPerSecond);
    }
}
