/*
 * Holds a mine's per-second resource rates, base and upgraded, in both usable and collectable
 * forms, plus its upgrade research, mining effect and sounds. Init caches the BuildingSettings on
 * the same GameObject. If an effect prefab is set, Init also fetches a pool for it from
 * PoolManager in this object's scene. SetDifficulty scales only the base rates; the upgraded rates
 * keep their serialized values.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BuildingSettings))]
public class MineSubsettings : BaseSubsettings
{
    [Tooltip("Can be None")]
    [SerializeField]
    private EResearch _researchUpgrade;

    public BuildingSettings buildingSettings { get; private set; }

    [SerializeField]
    private UsableResources _usableResourcesProductionPerSecond = UsableResources.zero;
    [SerializeField]
    private CollectableResources _collectableResourcesProductionPerSecond = CollectableResources.zero;
    [SerializeField]
    private UsableResources _upgradedUsableResourcesProductionPerSecond = UsableResources.zero;
    [SerializeField]
    private CollectableResources _upgradedCollectableResourcesProductionPerSecond = CollectableResources.zero;

    public UsableResources usableResourcesProductionPerSecond { get{ return _usableResourcesProductionPerSecond; } }
    public CollectableResources collectableResourcesProductionPerSecond { get{ return _collectableResourcesProductionPerSecond; } }

    [Header("Mining")]
    [SerializeField]
    private GameObject _mineTargetEffect;

    /// <summary>
    /// Stays null when no _mineTargetEffect is assigned, so users of mineTargetEffectPool must
    /// handle null.
    /// </summary>
    private Pool _mineTargetEffectPool;

    public EResearch researchUpgrade { get{ return _researchUpgrade; } }
    public UsableResources upgradedUsableResourcesProductionPerSecond { get{ return _upgradedUsableResourcesProductionPerSecond; } }
    public CollectableResources upgradedCollectableResourcesProductionPerSecond { get{ return _upgradedCollectableResourcesProductionPerSecond; } }

    public Pool mineTargetEffectPool { get{ return _mineTargetEffectPool; } }

    [SerializeField]
    [Header("Mine Sounds")]
    private AudioClip _activeSound;
    [SerializeField]
    private AudioClip _mineDepletedSound;

    public string activeSound
    {
        get { return _activeSound != null ? _activeSound.name : null; }
    }

    public string mineDepletedSound
    {
        get { return _mineDepletedSound != null ? _mineDepletedSound.name : null; }
    }

    public override void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        buildingSettings = GetComponent<BuildingSettings>();

        if (_mineTargetEffect != null)
        {
            _mineTargetEffectPool = PoolManager.instance.GetPool(gameObject.scene, _mineTargetEffect);
        }
    }

    /// <summary>
    /// Multiplies in place, so each call compounds: two calls with a MiningSpeed of 1.5 leave the
    /// base rates at 2.25 times their serialized values.
    /// </summary>
    public void SetDifficulty(GamePlayerSettings.Difficulty difficulty)
    {
        _usableResourcesProductionPerSecond *= difficulty.MiningSpeed;
        _collectableResourcesProductionPerSecond *= difficulty.MiningSpeed;
    }
}
