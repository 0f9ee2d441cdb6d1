/*
 * Holds the inspector-set data for a kind of structure and exposes it through read-only
 * properties, some of which clamp or reinterpret the raw values. Several properties read from a
 * shared CommonStructureSettings, so SetCommonStructureSettings must be called before they are
 * used. InitInternal runs the base setup, clamps the power drain and looks up a pool for the
 * destruction prefab, while GetPrefabSettings reads maximum health from the prefab's
 * StructureController. Saving records only the asset's name as a prefab reference.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public abstract class StructureSettings : UnitSettings, ISaveLoad
{
    [Header("Structure")]
    [SerializeField]
    EStructure _StructureType;
    [SerializeField]
    StructureDestruction _destructionPrefab;
    [Tooltip("Amount that the structure adds to the power drain counter.")]
    [SerializeField]
    int _structurePowerDrain = 1;
    [Tooltip("Number of units that can be present in game. 0 means unlimited units.")]
    [SerializeField]
    int _structureCountLimit;

    [Header("Printing")]
    [SerializeField]
    bool _startUnlocked = true;
    [SerializeField]
    EResearch _researchUnlock;
    [HideInInspector]
    public ETechCenterAmplification _RequireAmplification;
    [SerializeField]
    float _printTimeInSeconds = 1.0f;
    [SerializeField]
    UsableResources _printCost = UsableResources.zero;
    [SerializeField]
    bool _canBeRecycled = true;

    [Header("Flying")]
    [SerializeField]
    float _flyingSpeed = 10.0f;
    [SerializeField]
    float _rotationAngularSpeed = 90.0f;

    [Header("Influences")]
    [SerializeField]
    StructureInfluenceType[] _essentialInfluencesIn = { StructureInfluenceType.Air, StructureInfluenceType.Energy };
    [SerializeField]
    StructureInfluenceType[] _nonessentialInfluencesIn = { StructureInfluenceType.Repair };
    [SerializeField]
    StructureInfluenceType[] _boosterInfluencesIn = new StructureInfluenceType[0];
    [SerializeField]
    StructureInfluenceOut[] _influencesOut = new StructureInfluenceOut[0];

    [Header("UI")]
    [SerializeField]
    int _uiPrintIndex;
    [SerializeField]
    int _uiConsolePrintIndex;
    public abstract Color MiniMapIconColor
    {
        get;
    }

    // Readonly properties
    public EStructure StructureType => _StructureType;
    public StructureDestruction destructionPrefab => _destructionPrefab;
    public int structureCapacity => _structurePowerDrain;
    /// <summary>
    /// Any value of 0 or below means no limit and becomes int.MaxValue; a limit of 3 stays 3.
    /// </summary>
    public int structureCountLimit => _structureCountLimit > 0 ? _structureCountLimit : int.MaxValue;
    public bool startUnlocked => _startUnlocked;
    public EResearch researchUnlock => _researchUnlock;
    public ETechCenterAmplification RequireAmplification => _RequireAmplification;
    public float printTimeInSeconds => _printTimeInSeconds;
    public UsableResources printCost => _printCost;
    public bool canBeRecycled => _canBeRecycled;
    /// <summary>
    /// Multiplies the print cost by the shared recycle ratio, so commonStructureSettings must be
    /// set first.
    /// </summary>
    public UsableResources recyclePrintCostReturn => _printCost * commonStructureSettings.recyclePrintCostReturnRatio;
    public float flyingSpeed => _flyingSpeed;
    public float rotationAngularSpeed => _rotationAngularSpeed;
    public IEnumerable<StructureInfluenceType> essentialInfluencesIn => _essentialInfluencesIn;
    public IEnumerable<StructureInfluenceType> nonessentialInfluencesIn => _nonessentialInfluencesIn;
    public IEnumerable<StructureInfluenceType> boosterInfluencesIn => _boosterInfluencesIn;
    public IEnumerable<StructureInfluenceOut> influencesOut => _influencesOut;
    public int uiPrintIndex => _uiPrintIndex;
    public int uiConsolePrintIndex => _uiConsolePrintIndex;
    public override Color selectedHighlightColor => commonStructureSettings.selectedHighlightColor;
    public override Color highlightedHighlightColor => commonStructureSettings.highlightedHighlightColor;
    public override Color actionHighlightColor => commonStructureSettings.actionHighlightColor;
    public Color multipleSelectionNotSelectedHighlightColor => commonStructureSettings.multipleSelectionNotSelectedHighlightColor;
    /// <summary>
    /// Returns the first entry in _influencesOut with a matching type. On a miss it returns false
    /// and a placeholder with radius 0, so callers should check the result before using
    /// influenceOut.
    /// </summary>
    public bool GetInfluenceOut( StructureInfluenceType type, out StructureInfluenceOut influenceOut )
        {
        foreach( StructureInfluenceOut influence in _influencesOut )
            {
            if( influence.type == type )
                {
                influenceOut = influence;
                return true;
                }
            }
        influenceOut = new StructureInfluenceOut { type = StructureInfluenceType.Air, radius = 0, fullOverlap = false };
        return false;
        }

    // Common properties
    public CommonStructureSettings commonStructureSettings { get; private set; }
    public void SetCommonStructureSettings( CommonStructureSettings settings )
    {
        commonStructureSettings = settings;
    }

    // Other
    public Pool destructionPrefabPool { get; private set; }
    public float navMeshObstaclesGroundedScale { get; set; }
    public float maxHealth { get; private set; }

    protected override void InitInternal( Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict )
    {
        base.InitInternal( prefabToInstanceDict );

        // Negative drains from the inspector are raised to 0, so structureCapacity is never below
        // 0.
        _structurePowerDrain = Mathf.Max( 0, _structurePowerDrain );
        // The pool stays unset when no destruction prefab is assigned or no PoolManager exists; it
        // is keyed by this asset's scene and the prefab's GameObject.
        if( destructionPrefab != null && PoolManager.instanceExists )
        {
            destructionPrefabPool = PoolManager.instance.GetPool( gameObject.scene, destructionPrefab.gameObject );
        }

        // Reset to -1 on every init, so any value set before init is discarded.
        navMeshObstaclesGroundedScale = -1;
    }

    protected override void GetPrefabSettings()
    {
        base.GetPrefabSettings();
        // The prefab must carry a StructureController, otherwise reading the maximum health fails
        // here.
        StructureController structureController = prefab.GetComponent<StructureController>();
        maxHealth = structureController.MaxHealthValue();
    }

    /// <summary>
    /// Only the asset name is written, as a prefab reference; LoadGame reads no fields back.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Prefab(name);
    }
    public void LoadGame(ISaveLoadContext ctx)
    {
        ctx.Empty();
    }
}
