using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Marks a building whose influence changes population growth in residential buildings. What the
/// influence does is read from the residential building's PopulationProducerSubsettings, so the
/// numbers live in one place: an essential influence is needed for breeding, a nonessential one
/// adds populationModifier.size to the capacity and populationModifier.growth to the growth.
/// </summary>
[RequireComponent(typeof(BuildingSettings))]
public class PopulationProducerModifierSubsettings : BaseSubsettings
{
    [Tooltip("The influence this building sends that residential buildings react to.")]
    [SerializeField]
    private StructureInfluenceType _influenceType;

    [Tooltip("The residential building whose population this influence changes. Empty: the first settings with population producer subsettings.")]
    [SerializeField]
    private BuildingSettings _populationProducerSettings;

    private PopulationProducerSubsettings _populationProducerSubsettings;

    public BuildingSettings buildingSettings { get; private set; }

    public StructureInfluenceType influenceType { get { return _influenceType; } }

    public bool isEssential
    {
        get { return _populationProducerSubsettings != null && _populationProducerSubsettings.IsEssentialModifier(_influenceType); }
    }

    public bool isNonessential
    {
        get { return _populationProducerSubsettings != null && _populationProducerSubsettings.IsNonessentialModifier(_influenceType); }
    }

    /// <summary>
    /// The size and growth this influence gives; zero when the residential building does not react
    /// to it.
    /// </summary>
    public PopulationProducerSubsettings.PopulationModifier populationModifier
    {
        get
        {
            var modifier = new PopulationProducerSubsettings.PopulationModifier { type = _influenceType };
            if (_populationProducerSubsettings != null)
            {
                _populationProducerSubsettings.GetPopulationModifier(_influenceType, out modifier);
            }
            return modifier;
        }
    }

    public override void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        buildingSettings = GetComponent<BuildingSettings>();

        // The reference is swapped for its instance, as the other subsettings do with prefabs; a
        // reference that is already an instance is kept.
        if (_populationProducerSettings != null)
        {
            var instance = buildingSettings.Resolve(prefabToInstanceDict, _populationProducerSettings);
            if (instance != null)
            {
                _populationProducerSettings = instance;
            }
            _populationProducerSubsettings = _populationProducerSettings.GetSubsettings<PopulationProducerSubsettings>();
        }

        if (_populationProducerSubsettings == null)
        {
            foreach (var settings in prefabToInstanceDict.Values)
            {
                var subsettings = settings != null ? settings.GetSubsettings<PopulationProducerSubsettings>() : null;
                if (subsettings != null)
                {
                    _populationProducerSubsettings = subsettings;
                    break;
                }
            }
        }
    }
}
