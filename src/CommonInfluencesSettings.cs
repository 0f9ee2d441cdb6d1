/*
 * Holds the per-influence-type settings and the energy relay node and connection effect prefabs.
 * InitInternal walks the serialized entries once, remaps each entry's PrimaryProducer through
 * Resolve with the prefab-to-instance map, and indexes the entries by type.
 * InfluenceSettings(type) then answers from that index.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CommonInfluencesSettings : BaseSettings
{
    [SerializeField]
    InfluenceSettings[] influencesSettings;

    [SerializeField]
    EnergyRelayNodeEffect _energyRelayNodeEffectPrefab;
    [SerializeField]
    EnergyRelayConnectionEffect _energyRelayConnectionEffectPrefab;

    /// <summary>
    /// Filled only by InitInternal, so lookups made before it runs return null for every type.
    /// </summary>
    Dictionary<StructureInfluenceType, InfluenceSettings> influencesSettingsDict = new Dictionary<StructureInfluenceType, InfluenceSettings>();

    #region Properties

    public EnergyRelayNodeEffect energyRelayNodeEffectPrefab { get { return _energyRelayNodeEffectPrefab; } }
    public EnergyRelayConnectionEffect energyRelayConnectionEffectPrefab { get { return _energyRelayConnectionEffectPrefab; } }

    /// <summary>
    /// Reads the serialized array lazily, so a type listed twice appears twice here, unlike in the
    /// dictionary.
    /// </summary>
    public IEnumerable<StructureInfluenceType> influenceTypes { get { return influencesSettings.Select(x => x.type); } }

    #endregion

    #region BaseSettings

    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        foreach(InfluenceSettings influenceSettings in influencesSettings)
        {
            // Assigns the resolved reference back onto the entry object itself, so every holder of
            // this InfluenceSettings sees the result.
            influenceSettings.PrimaryProducer = Resolve(prefabToInstanceDict, influenceSettings.PrimaryProducer);

            // The first entry listed for a type wins; later duplicates still get their producer
            // resolved but are not indexed.
            if(!influencesSettingsDict.ContainsKey(influenceSettings.type))
            {
                influencesSettingsDict.Add(influenceSettings.type, influenceSettings);
            }
        }
    }

    #endregion

    public InfluenceSettings InfluenceSettings(StructureInfluenceType type)
    {
        InfluenceSettings settings = null;
        // TryGetValue leaves settings null when the type is absent, so callers get null rather
        // than an exception.
        influencesSettingsDict.TryGetValue(type, out settings);

        return settings;
    }
}
