using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Caps what the final battle strategies may do to the structures of some types (the limited
/// damage types of AIHivesFinalBattleSubsettings, such as the Stellar Bridge): such a structure can
/// be targeted only while its health ratio is above a limit that falls with the final battle
/// countdown. The limit is the countdown ratio (1 when the countdown starts, 0 when it ends) times
/// 1 + modifier, where the modifier is drawn between the two values given to the constructor each
/// time a strategy activates. So with a modifier of 0.1, a limited structure can be brought down to
/// 55% of its health when half of the countdown is left, and destroyed only at the very end.
/// </summary>
public class HiveAttackStrategyLimitedDamageHelper
{
    private readonly HashSet<StructureSettings> _limitedDamageStructureTypes;
    private readonly Func<float> _countdownRatio;
    private readonly float _minModifier;
    private readonly float _maxModifier;
    private float _modifier;

    /// <param name="limitedDamageStructureTypes">Settings of the structures whose damage is limited.</param>
    /// <param name="countdownRatio">The part of the final battle countdown still left, 1 to 0.</param>
    /// <param name="minModifier">Lower bound of the random modifier.</param>
    /// <param name="maxModifier">Upper bound of the random modifier.</param>
    public HiveAttackStrategyLimitedDamageHelper(HashSet<StructureSettings> limitedDamageStructureTypes, Func<float> countdownRatio, float minModifier, float maxModifier)
    {
        _limitedDamageStructureTypes = limitedDamageStructureTypes ?? new HashSet<StructureSettings>();
        _countdownRatio = countdownRatio;
        _minModifier = Mathf.Min(minModifier, maxModifier);
        _maxModifier = Mathf.Max(minModifier, maxModifier);
        _modifier = 0f;
    }

    /// <summary>
    /// When true no structure counts as limited, so every attackable structure can be targeted.
    /// </summary>
    public bool noLimitedDamage { get; set; }

    /// <summary>
    /// The health ratio a limited structure has to stay above to be targeted now.
    /// </summary>
    public float healthRatioLimit
    {
        get
        {
            float ratio = _countdownRatio != null ? Mathf.Clamp01(_countdownRatio()) : 0f;
            return ratio * (1f + _modifier);
        }
    }

    /// <summary>
    /// Draws a new modifier between the bounds, so hives do not all stop at the same health.
    /// </summary>
    public void RandomizeModifier()
    {
        _modifier = UnityEngine.Random.Range(_minModifier, _maxModifier);
    }

    /// <summary>
    /// Back to no modifier: the limit is the countdown ratio itself.
    /// </summary>
    public void ResetModifier()
    {
        _modifier = 0f;
    }

    public bool IsLimitedDamageStructure(StructureController structure)
    {
        return !noLimitedDamage
            && structure != null
            && structure.structureSettings != null
            && _limitedDamageStructureTypes.Contains(structure.structureSettings);
    }

    /// <summary>
    /// For a limited structure: whether its health is still above the limit. Structures that are
    /// not limited are always allowed.
    /// </summary>
    public bool CanLimitedDamageStructureBeTargeted(StructureController structure)
    {
        if (!IsLimitedDamageStructure(structure))
        {
            return true;
        }
        return healthRatioLimit < structure.HealthRatio();
    }

    /// <summary>
    /// An attackable structure that is either not limited or still above its health limit.
    /// </summary>
    public bool CanStructureBeTargeted(StructureController structure)
    {
        return structure != null
            && structure.CanBeAttacked()
            && CanLimitedDamageStructureBeTargeted(structure);
    }
}
