/*
 * Serialized, structure-wide configuration: limits, ratios, highlight and minimap colors, alerts,
 * effect prefabs and sounds, exposed through read-only properties. InitInternal is the one place
 * that builds state. It creates scene-scoped pools through PoolManager.instance.GetPool for health
 * bars, move destinations, tower upgrade and recycle effects and each alert prefab. It also
 * normalizes the per-level limit arrays and two ratios. The pool properties stay null until
 * InitInternal has run. Most of them also stay null when their prefab is missing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CommonStructureSettings : BaseSettings
{
    [Header("Structure Limits")]
    [SerializeField] Sprite sprCloseToPowerDrainLimit;

    [Header("Health")]
    [SerializeField]
    HealthBar _healthBarPrefab;
    /// <summary>
    /// Assigned in InitInternal only when a health bar prefab is set; otherwise it stays null.
    /// </summary>
    public Pool healthBarPool { get; private set; }

    /// <summary>
    /// Never pooled or spawned here; the accessors below read a MaterialReference and an
    /// AnimatedTextureUVAnimation component from these objects.
    /// </summary>
    [SerializeField]
    GameObject lowHealthEffectSettings;
    [SerializeField]
    GameObject midHealthEffectSettings;

    [SerializeField]
    private AudioClip _collectableDetectedVoice;

    [SerializeField, Header("Effects")]
    Effect _areaEffect;
    [SerializeField]
    Effect _areaOverlapEffect;

    [SerializeField]
    MoveDestination _destinationPrefab;
    [SerializeField]
    UIPointerMoveDestination _pointerDestinationPrefab;

    [Header("Alerts")]
    [SerializeField]
    Alert _normalAlert;
    [SerializeField]
    Alert _hyperactiveAlert;
    [SerializeField]
    Alert _minePausedAlert;
    [SerializeField]
    Alert _portalPausedAlert;
    [SerializeField]
    Alert _fogDamageAlert;
    [SerializeField]
    Alert _residentialTipsonsDyingAlert;

    [SerializeField]
    GameObject _towerUpgradeEffectPrefab;

    [SerializeField]
    Effect _towerRangeEffect;

    [Header("Repairing and Recycling")]
    [SerializeField]
    GameObject _recycleTargetEffect;
    /// <summary>
    /// Created in InitInternal only when _recycleTargetEffect is set.
    /// </summary>
    Pool _recycleTargetEffectPool;

    [Header("Flying")]
    [SerializeField]
    int[] _maxFlyingStructuresLimitPerLevel = new int[] { 4 };
    [SerializeField]
    float _fasterFlyingSpeedIncreaseRatio = 1.1f;

    [SerializeField]
    UsableResources _liftCost = UsableResources.zero;

    /// <summary>
    /// With the defaults, the first entry is 25 and the sixth is 600; a null or empty array becomes
    /// { int.MaxValue } in InitInternal.
    /// </summary>
    [SerializeField]
    int[] _powerDrainLimitPerLevel = new int[] { 25, 50, 100, 200, 400, 600 };
    /// <summary>
    /// Range only constrains the inspector; InitInternal also applies Mathf.Clamp01, so 1.3 becomes
    /// 1 and -0.2 becomes 0.
    /// </summary>
    [SerializeField, Range(0,1)]
    float _powerDrainCloseToLimitTreshold = 0.8f;

    [SerializeField, Range(0,1), Tooltip("At what power capacity is the capacity tutorial shown.")]
    float _powerCapacityTutorial = 0.5f;

    [SerializeField, Tooltip("At what number of buildings is no cribs tutorial shown, if the player hasn't built a crib yet.")]
    int _noCribsTutorial = 20;

    [Header("Structure detection")]
    [SerializeField]
    float _collectableDetectionRange = 250f;

    [Header("Highlighting")]
    [SerializeField, ColorUsage(false)]
    Color _selectedHighlightColor = Color.red;
    [SerializeField, ColorUsage(false)]
    Color _highlightedHighlightColor = Color.cyan;
    [SerializeField, ColorUsage(false)]
    Color _actionHighlightColor = Color.yellow;
    [SerializeField, ColorUsage(false)]
    Color _multipleSelectionNotSelectedHighlightColor = new Color(1, 0.5f, 0);

    [Header("MiniMap")]
    [SerializeField, ColorUsage(false)]
    Color _MiniMapIconBuildingsColor = Color.white;
    [SerializeField, ColorUsage(false)]
    Color _MiniMapIconTowersColor = Color.white;
    [SerializeField, ColorUsage(false)]
    Color _MiniMapIconPrisonTrapColor = Color.white;
    [SerializeField, ColorUsage(false)]
    Color _MiniMapIconInfluenceColor = Color.white;

    /// <summary>
    /// Pairs one influence type with two effect prefabs. GetLayerInfluenceOutEffect and
    /// GetSelectedInfluenceOutEffect look it up by a linear search.
    /// </summary>
    [System.Serializable]
    struct InfluenceOutEffectData
    {
        public StructureInfluenceType influenceType;
        public GameObject selectedInfluenceOutEffect;
        public GameObject layerInfluenceOutEffect;
    }

    [SerializeField]
    InfluenceOutEffectData[] _influenceOutEffects = new InfluenceOutEffectData[0];

    [Header("Towers")]
    [SerializeField]
    float _towerUpgradeTimeToPrintTimeRatio = 0.5f;
    /// <summary>
    /// Assigned in InitInternal without checking _towerUpgradeEffectPrefab first, unlike the other
    /// pools.
    /// </summary>
    public Pool towerUpgradeEffectPool { get; private set; }

    [SerializeField]
    UsableResources _repairPrintCostTakeRatio = UsableResources.zero;
    [SerializeField]
    UsableResources _recyclePrintCostReturnRatio = UsableResources.zero;

    #region Structure Sounds
    [Header("Structure Sounds")]
    [SerializeField]
    AudioClip _hoverSound;
    [SerializeField]
    AudioClip _landingSound;
    [SerializeField]
    AudioClip _takeOffSound;
    [SerializeField]
    AudioClip _relocateSound;

    [Header("Building Sounds")]
    [SerializeField]
    AudioClip _onDestroyedBuildingSound;

    [Header("Tower Sounds")]
    [SerializeField]
    AudioClip _onDestroyedTowerSound;
    [SerializeField]
    AudioClip _onSelectTowerSound;
    #endregion

    [Header("Decals")]
    [SerializeField, Tooltip("Decal created under the building when it is destroyed.")]
    GameObject _ExplosionDecalPrefab;

    #region Properties
    /// <summary>
    /// Returns the backing array itself; after InitInternal it holds at least one element.
    /// </summary>
    public IEnumerable<int> maxFlyingStructuresLimitPerLevel { get { return _maxFlyingStructuresLimitPerLevel; } }
    public float fasterFlyingSpeedIncreaseRatio { get { return _fasterFlyingSpeedIncreaseRatio; } }

    public UsableResources liftCost { get { return _liftCost; } }

    /// <summary>
    /// The structures-capacity properties expose the fields named for power drain; they return the
    /// same values under different names.
    /// </summary>
    public Sprite SprCloseToStructuresCapacityLimit { get { return sprCloseToPowerDrainLimit; } }
    public IEnumerable<int> structuresCapacityLimitPerLevel { get { return _powerDrainLimitPerLevel; } }
    public float structuresCapacityCloseToLimitTreshold { get { return _powerDrainCloseToLimitTreshold; } }
    public float powerCapacityTutorial { get { return _powerCapacityTutorial; } }
    public int noCribsTutorial { get { return _noCribsTutorial; } }

    public float collectableDetectionRange { get { return _collectableDetectionRange; } }
    public AudioClip collectableDetectedVoice
    {
        get{
            return _collectableDetectedVoice;
        }
    }

    /// <summary>
    /// Runs GetComponent on every access and returns null when either the settings object or its
    /// MaterialReference is missing.
    /// </summary>
    public Material lowHealthEffectMaterial
    {
        get
        {
            if (lowHealthEffectSettings != null)
            {
                MaterialReference mr = lowHealthEffectSettings.GetComponent<MaterialReference>();
                if (mr != null)
                    return mr.material;
            }
            return null;
        }
    }

    /// <summary>
    /// Returns null when no low health settings object is set; GetComponent also yields null when
    /// the animation component is absent.
    /// </summary>
    public AnimatedTextureUVAnimation lowHealthEffectMaterialAnimation
    {
        get
        {
            if (lowHealthEffectSettings != null)
            {
                return lowHealthEffectSettings.GetComponent<AnimatedTextureUVAnimation>();
            }
            return null;
        }
    }

    /// <summary>
    /// Same lookup as lowHealthEffectMaterial, but against midHealthEffectSettings.
    /// </summary>
    public Material midHealthEffectMaterial
    {
        get
        {
            if (midHealthEffectSettings != null)
            {
                MaterialReference mr = midHealthEffectSettings.GetComponent<MaterialReference>();
                if (mr != null)
                    return mr.material;
            }
            return null;
        }
    }

    public Color selectedHighlightColor { get { return _selectedHighlightColor; } }
    public Color highlightedHighlightColor { get { return _highlightedHighlightColor; } }
    public Color actionHighlightColor { get { return _actionHighlightColor; } }
    public Color multipleSelectionNotSelectedHighlightColor { get { return _multipleSelectionNotSelectedHighlightColor; } }

    public Color MiniMapIconBuildingsColor { get { return _MiniMapIconBuildingsColor; } }
    public Color MiniMapIconTowersColor { get { return _MiniMapIconTowersColor; } }
    public Color MiniMapIconPrisonTrapColor { get { return _MiniMapIconPrisonTrapColor; } }
    public Color MiniMapIconInfluenceColor { get { return _MiniMapIconInfluenceColor; } }

    public Effect areaEffect { get { return _areaEffect; } }
    public Effect areaOverlapEffect { get { return _areaOverlapEffect; } }

    /// <summary>
    /// Both pools are set in InitInternal, and only when their prefab is non-null.
    /// </summary>
    public Pool destinationPool { get; private set; }
    public Pool pointerDestinationPool { get; private set; }

    /// <summary>
    /// Linear search: the first entry whose type matches supplies the component from its layer
    /// prefab, and no match gives null.
    /// </summary>
    public StructureInfluenceOutEffect GetLayerInfluenceOutEffect(StructureInfluenceType type)
    {
        for(int i = 0; i < _influenceOutEffects.Length; ++i)
        {
            if(_influenceOutEffects[i].influenceType == type)
            {
                return _influenceOutEffects[i].layerInfluenceOutEffect.GetComponent<StructureInfluenceOutEffect>();
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as GetLayerInfluenceOutEffect, but returns the component from the entry's
    /// selected-effect prefab.
    /// </summary>
    public StructureInfluenceOutEffect GetSelectedInfluenceOutEffect(StructureInfluenceType type)
    {
        for(int i = 0; i < _influenceOutEffects.Length; ++i)
        {
            if(_influenceOutEffects[i].influenceType == type)
            {
                return _influenceOutEffects[i].selectedInfluenceOutEffect.GetComponent<StructureInfluenceOutEffect>();
            }
        }
        return null;
    }

    /// <summary>
    /// Serializable alert entry. Init fetches a pool in the owning settings object's scene at most
    /// once, because it skips the call when a pool already exists. An alert without a prefab keeps
    /// a null pool.
    /// </summary>
    [System.Serializable]
    public class Alert
    {
        [SerializeField]
        int _priority;
        public int priority { get { return _priority; } }

        [SerializeField]
        GameObject _prefab;
        public Pool pool { get; private set; }
        public void Init(CommonStructureSettings commonStructureSettings)
        {
            if (pool == null && _prefab != null)
                pool = PoolManager.instance.GetPool(commonStructureSettings.gameObject.scene, _prefab);
        }
    }

    public Alert normalAlert { get { return _normalAlert; } }
    public Alert hyperactiveAlert { get { return _hyperactiveAlert; } }
    public Alert minePausedAlert { get { return _minePausedAlert; } }
    public Alert portalPausedAlert { get { return _portalPausedAlert; } }
    public Alert fogDamageAlert { get { return _fogDamageAlert; } }
    public Alert residentialTipsonsDyingAlert { get { return _residentialTipsonsDyingAlert; } }

    public float towerUpgradeTimeToPrintTimeRatio { get { return _towerUpgradeTimeToPrintTimeRatio; } }
    public Effect towerRangeEffect { get { return _towerRangeEffect; } }

    public Pool recycleTargetEffectPool { get { return _recycleTargetEffectPool; } }

    public UsableResources repairPrintCostTakeRatio { get {return _repairPrintCostTakeRatio; } }
    public UsableResources recyclePrintCostReturnRatio { get { return _recyclePrintCostReturnRatio; } }

    /// <summary>
    /// The sound accessors return the clip's name rather than the clip, and null when no clip is
    /// assigned.
    /// </summary>
    public string hoverSound { get { return _hoverSound == null ? null : _hoverSound.name; } } 
    public string landingSound { get { return _landingSound == null ? null : _landingSound.name; } }
    public string takeOffSound { get { return _takeOffSound == null ? null : _takeOffSound.name; } }
    public string relocateSound { get { return _relocateSound == null ? null : _relocateSound.name; } }
    public string onDestroyedBuildingSound { get { return _onDestroyedBuildingSound == null ? null : _onDestroyedBuildingSound.name; } }
    public string onDestroyedTowerSound { get { return _onDestroyedTowerSound == null ? null : _onDestroyedTowerSound.name; } }
    public string onSelectTowerSound { get { return _onSelectTowerSound == null ? null : _onSelectTowerSound.name; } }

    public GameObject ExplosionDecalPrefab { get { return _ExplosionDecalPrefab; } }
    #endregion

    /// <summary>
    /// Each pool is requested for this settings object's own scene. Alert.Init is called directly
    /// on each alert field, so every alert field must be non-null by then.
    /// </summary>
    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        if (_healthBarPrefab != null)
            healthBarPool = PoolManager.instance.GetPool(gameObject.scene, _healthBarPrefab.gameObject);

        // Fallback keeps the per-level arrays non-empty: an empty inspector array becomes {
        // int.MaxValue }, which is also what a lookup for any level would then read.
        if (_maxFlyingStructuresLimitPerLevel == null || _maxFlyingStructuresLimitPerLevel.Length == 0)
            _maxFlyingStructuresLimitPerLevel = new int[] { int.MaxValue };

        if (_powerDrainLimitPerLevel == null || _powerDrainLimitPerLevel.Length == 0)
            _powerDrainLimitPerLevel = new int[] { int.MaxValue };

        _powerDrainCloseToLimitTreshold = Mathf.Clamp01(_powerDrainCloseToLimitTreshold);
        // For example, a ratio of 0.9 is lifted to 1, while 1.1 is kept.
        _fasterFlyingSpeedIncreaseRatio = Mathf.Max(1f, _fasterFlyingSpeedIncreaseRatio);

        if (_destinationPrefab != null)
            destinationPool = PoolManager.instance.GetPool(gameObject.scene, _destinationPrefab.gameObject);

        if (_pointerDestinationPrefab != null)
            pointerDestinationPool = PoolManager.instance.GetPool(gameObject.scene, _pointerDestinationPrefab.gameObject);

        // Unlike the neighbouring pools, this request has no null guard on its prefab.
        towerUpgradeEffectPool = PoolManager.instance.GetPool(gameObject.scene, _towerUpgradeEffectPrefab);

        if (_recycleTargetEffect != null)
            _recycleTargetEffectPool = PoolManager.instance.GetPool(gameObject.scene, _recycleTargetEffect.gameObject);

        // Runs last so each alert gets its pool from the same scene as the pools above; calling it
        // again leaves existing pools in place.
        _normalAlert.Init(this);
        _hyperactiveAlert.Init(this);
        _minePausedAlert.Init(this);
        _portalPausedAlert.Init(this);
        _fogDamageAlert.Init(this);
        _residentialTipsonsDyingAlert.Init(this);
    }
}
