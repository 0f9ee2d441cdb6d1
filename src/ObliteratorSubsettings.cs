/*
 * Stores an obliterator missile's resource cost, its build time in seconds and its range effect,
 * and caches the BuildingSettings on the same GameObject in Init. The RequireComponent attribute
 * makes Unity add a BuildingSettings whenever this component is added.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(BuildingSettings))]
public class ObliteratorSubsettings : BaseSubsettings
{
    [SerializeField]
    private UsableResources _missileCost = UsableResources.one;

    public UsableResources MissileCost { get{ return _missileCost; } }

    [SerializeField]
    [Tooltip("Time in seconds it takes to build a missile.")]
    private float _missileBuildTime = 60;

    public float MissileBuildTime { get{ return _missileBuildTime; } }

    [Header("Effects")]
    [SerializeField]
    private Effect _missileRangeEffect;

    public Effect missileRangeEffect { get{ return _missileRangeEffect; } }

    public BuildingSettings buildingSettings { get; private set; }

    public override void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        buildingSettings = GetComponent<BuildingSettings>();
    }
}
