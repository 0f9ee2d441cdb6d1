/*
 * Links a prison building to its trap settings. Init replaces the serialized trap reference with
 * the one Resolve returns, using the BuildingSettings on the same GameObject and the
 * prefab-to-instance map.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(BuildingSettings))]
public class PrisonSubsettings : BaseSubsettings
{
    [SerializeField]
    private PrisonTrapSettings _trapSettings;

    public BuildingSettings buildingSettings { get; private set; }

    public PrisonTrapSettings trapSettings{ get{ return _trapSettings; } }

    public override void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        buildingSettings = GetComponent<BuildingSettings>();

        _trapSettings = buildingSettings.Resolve(prefabToInstanceDict, _trapSettings);
    }
}
