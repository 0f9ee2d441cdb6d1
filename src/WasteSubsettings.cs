/*
 * Settings component that supplies a waste building's production rate per second, which defaults
 * to zero, and a reference to the building settings found on the same object.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BuildingSettings))]
public class WasteSubsettings : BaseSubsettings
{
    [SerializeField] UsableResources _usableResourcesProductionPerSecond = UsableResources.zero;

    public BuildingSettings buildingSettings { get; private set; }
    public UsableResources usableResourcesProductionPerSecond { get { return _usableResourcesProductionPerSecond; } }

	public override void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
	{
		// Init only stores the BuildingSettings component on the same object, which
		// RequireComponent guarantees; the production rate is not clamped or resolved.
		buildingSettings = GetComponent<BuildingSettings>();
	}
}
