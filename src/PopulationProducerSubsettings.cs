using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Population settings of a residential building (the crib). Tipsons breed while every essential
/// modifier's influence reaches the building, at essentialPopulationProductionPerMinute plus the
/// growth of each modifier that reaches it, up to maxPopulation plus the size of each modifier that
/// reaches it. Without an essential influence, or above the capacity, they die at
/// populationDeathPerMinute. Nonessential modifiers are the boosters: optional influences that
/// raise capacity and growth.
/// </summary>
[RequireComponent(typeof(BuildingSettings))]
public class PopulationProducerSubsettings : BaseSubsettings
{
    /// <summary>
    /// What one influence type does to a crib it reaches: size is added to the capacity and growth
    /// (tipsons per minute) to the breeding rate.
    /// </summary>
    [Serializable]
    public struct PopulationModifier
    {
        public StructureInfluenceType type;
        public int size;
        public float growth;
    }

    [Header("Population")]
    [Tooltip("Capacity when only the essential influences reach the building.")]
    [SerializeField]
    private int _maxPopulation = 100;
    [Tooltip("Tipsons born per minute while every essential influence reaches the building.")]
    [SerializeField]
    private float _essentialPopulationProductionPerMinute = 10f;
    [Tooltip("Tipsons dying per minute without an essential influence or above the capacity.")]
    [SerializeField]
    private float _populationDeathPerMinute = 20f;

    [Header("Modifiers")]
    [Tooltip("Influences needed for breeding.")]
    [SerializeField]
    private PopulationModifier[] _essentialPopulationModifiers =
    {
        new PopulationModifier { type = StructureInfluenceType.Air },
        new PopulationModifier { type = StructureInfluenceType.Energy },
    };
    [Tooltip("Optional influences that raise capacity and growth (boosters).")]
    [SerializeField]
    private PopulationModifier[] _nonessentialPopulationModifiers = new PopulationModifier[0];

    public int maxPopulation { get { return _maxPopulation; } }
    public float essentialPopulationProductionPerMinute { get { return _essentialPopulationProductionPerMinute; } }
    public float populationDeathPerMinute { get { return _populationDeathPerMinute; } }

    public IEnumerable<PopulationModifier> essentialPopulationModifiers { get { return _essentialPopulationModifiers; } }
    public IEnumerable<PopulationModifier> nonessentialPopulationModifiers { get { return _nonessentialPopulationModifiers; } }

    /// <summary>
    /// Capacity with every modifier reaching the building: 100 with boosters of +20 and +30 gives
    /// 150.
    /// </summary>
    public int maxPossiblePopulation
    {
        get
        {
            int result = _maxPopulation;
            foreach (var modifier in _essentialPopulationModifiers)
            {
                result += Mathf.Max(0, modifier.size);
            }
            foreach (var modifier in _nonessentialPopulationModifiers)
            {
                result += Mathf.Max(0, modifier.size);
            }
            return result;
        }
    }

    public bool IsEssentialModifier(StructureInfluenceType type)
    {
        return Array.Exists(_essentialPopulationModifiers, modifier => modifier.type == type);
    }

    public bool IsNonessentialModifier(StructureInfluenceType type)
    {
        return Array.Exists(_nonessentialPopulationModifiers, modifier => modifier.type == type);
    }

    /// <summary>
    /// The modifier for the influence type, essential ones first. False, with a zero modifier of
    /// that type, when the type changes nothing here.
    /// </summary>
    public bool GetPopulationModifier(StructureInfluenceType type, out PopulationModifier populationModifier)
    {
        foreach (var modifier in _essentialPopulationModifiers)
        {
            if (modifier.type == type)
            {
                populationModifier = modifier;
                return true;
            }
        }
        foreach (var modifier in _nonessentialPopulationModifiers)
        {
            if (modifier.type == type)
            {
                populationModifier = modifier;
                return true;
            }
        }
        populationModifier = new PopulationModifier { type = type, size = 0, growth = 0f };
        return false;
    }

    public override void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        // Negative inspector values are clamped; a negative death rate would make tipsons breed
        // without their essentials.
        _maxPopulation = Mathf.Max(0, _maxPopulation);
        _essentialPopulationProductionPerMinute = Mathf.Max(0f, _essentialPopulationProductionPerMinute);
        _populationDeathPerMinute = Mathf.Max(0f, _populationDeathPerMinute);
        if (_essentialPopulationModifiers == null)
        {
            _essentialPopulationModifiers = new PopulationModifier[0];
        }
        if (_nonessentialPopulationModifiers == null)
        {
            _nonessentialPopulationModifiers = new PopulationModifier[0];
        }
    }
}
