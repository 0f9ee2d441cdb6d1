/*
 * Turns a building's configured stats into localized UI text. It picks what to show from unitType
 * and from the subsettings component that type relies on. GetBaseStatsArray and
 * GetBaseStatsDictionary produce label and value pairs for the same cases. GetStatNames and
 * GetStatValues return two newline-joined strings that are shown side by side, so their lines must
 * stay in the same order and count. Sound clips are exposed only by asset name, and the minimap
 * colour comes from the shared structure settings. Subsettings are looked up again on every call
 * rather than cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Extends StructureSettings with building sounds and per-type stat text; the printing, HQ and
/// portal settings in this program derive from it.
/// </summary>
public class BuildingSettings : StructureSettings
{
    [SerializeField]
    [Header("Building Sounds")]
    private AudioClip _onSelectSound;
    [SerializeField]
    private AudioClip _onDestroyedVoice;

    /// <summary>
    /// Returns the clip's asset name rather than the clip, or null when no clip is assigned; every
    /// sound getter in these files follows the same pattern.
    /// </summary>
    public string onSelectSound
    {
        get { return _onSelectSound != null ? _onSelectSound.name : null; }
    }

    public string onDestroyedVoice
    {
        get { return _onDestroyedVoice != null ? _onDestroyedVoice.name : null; }
    }

    /// <summary>
    /// Every building uses the shared building colour from commonStructureSettings instead of a
    /// per-asset value.
    /// </summary>
    public override Color MiniMapIconColor
    {
        get { return commonStructureSettings.MiniMapIconBuildingsColor; }
    }

    /// <summary>
    /// Fills a fixed three-slot array of localized "label value" strings. Slots that a case does
    /// not fill stay null, so callers must skip nulls. Mining buildings and any unit type not
    /// listed return three nulls.
    /// </summary>
    public override string[] GetBaseStatsArray()
    {
        var baseStats = new string[3];

        switch(unitType)
        {
            case UnitType.BUILDING_WITH_POPULATION_MODIFIER:
                var modifierSubsettings = GetSubsettings<PopulationProducerModifierSubsettings>();
                StructureInfluenceOut modifierSubsettingsOutInfluence;
                // The range shown is the radius of the outgoing influence matching the
                // subsettings' influenceType, read from the BuildingSettings that the subsettings
                // reference.
                modifierSubsettings.buildingSettings.GetInfluenceOut(modifierSubsettings.influenceType, out modifierSubsettingsOutInfluence);
                // Essential modifiers show only their range; non-essential ones also show the
                // capacity and growth they add.
                if (modifierSubsettings.isEssential)
                {
                    baseStats[0] = string.Format("{0} {1:N0}", ScriptLocalization.Get("Common/Range"), modifierSubsettingsOutInfluence.radius);
                }
                else
                {
                    baseStats[0] = string.Format("{0} {1:N0}", ScriptLocalization.Get("Common/Range"), modifierSubsettingsOutInfluence.radius);
                    baseStats[1] = string.Format("{0} +{1:N0}", ScriptLocalization.Get("Common/Capacity"), modifierSubsettings.populationModifier.size);
                    // Growth goes through Mathf.Abs, so a negative value still appears after the
                    // "+" sign: a growth of -2 is passed to PerMinute as 2.
                    baseStats[2] = string.Format("{0} +{1:N0}", ScriptLocalization.Get("Common/Growth"), Mathf.Abs(modifierSubsettings.populationModifier.growth).PerMinute());
                }
                break;
            case UnitType.BUILDING_WITH_INFLUENCE:
                {
                    var radarSubsettings = GetSubsettings<RadarSubsettings>();
                    // A radar's own radarRange takes precedence. Otherwise the radius of the first
                    // influencesOut entry is used, which needs that sequence to be non-empty
                    // because First throws on an empty one.
                    if (radarSubsettings != null)
                    {
                        baseStats[0] = string.Format("{0} {1:N0}", ScriptLocalization.Get("Common/Range"), radarSubsettings.radarRange);
                    }
                    else
                    {
                        baseStats[0] = string.Format("{0} {1:N0}", ScriptLocalization.Get("Common/Range"), influencesOut.First().radius);
                    }
                }
                break;
            // Mining buildings contribute no base stats, so all three slots stay null.
            case UnitType.BUILDING_WITH_MINING:
                break;
            case UnitType.BUILDING_WITH_POPULATION:
                var populationSubsettings = GetSubsettings<PopulationProducerSubsettings>();
                // essentialPopulationProductionPerMinute is already a per-minute figure, so it is
                // passed to PerMinute without scaling.
                baseStats[0] = string.Format("{0} {1}", ScriptLocalization.Get("Common/Growth"), (populationSubsettings.essentialPopulationProductionPerMinute).PerMinute());
                break;
        }

        return baseStats;
    }

    /// <summary>
    /// Covers the same cases and values as GetBaseStatsArray, keyed by the localized label. Mining
    /// and unlisted types give an empty dictionary. Add throws if two labels localize to the same
    /// text.
    /// </summary>
    public override Dictionary<string, string> GetBaseStatsDictionary()
    {
        var baseStats = new Dictionary<string, string>();

        switch(unitType)
        {
            case UnitType.BUILDING_WITH_POPULATION_MODIFIER:
                var modifierSubsettings = GetSubsettings<PopulationProducerModifierSubsettings>();
                StructureInfluenceOut modifierSubsettingsOutInfluence;
                modifierSubsettings.buildingSettings.GetInfluenceOut(modifierSubsettings.influenceType, out modifierSubsettingsOutInfluence);
                if (modifierSubsettings.isEssential)
                {
                    baseStats.Add(ScriptLocalization.Get("Common/Range"), modifierSubsettingsOutInfluence.radius.ToString("N0"));
                }
                else
                {
                    baseStats.Add(ScriptLocalization.Get("Common/Range"), modifierSubsettingsOutInfluence.radius.ToString("N0"));
                    baseStats.Add(ScriptLocalization.Get("Common/Capacity"), string.Format("+{0:N0}", modifierSubsettings.populationModifier.size));
                    baseStats.Add(ScriptLocalization.Get("Common/Growth"), string.Format("+{0}", (Mathf.Abs(modifierSubsettings.populationModifier.growth)).PerMinute()));
                }
                break;
            case UnitType.BUILDING_WITH_INFLUENCE:
                {
                    var radarSubsettings = GetSubsettings<RadarSubsettings>();
                    if (radarSubsettings != null)
                    {
                        baseStats.Add(ScriptLocalization.Get("Common/Range"), string.Format("{0:N0}", radarSubsettings.radarRange));
                    }
                    else
                    {
                        baseStats.Add(ScriptLocalization.Get("Common/Range"), string.Format("{0:N0}", influencesOut.First().radius));
                    }
                }
                break;
            case UnitType.BUILDING_WITH_MINING:
                break;
            case UnitType.BUILDING_WITH_POPULATION:
                var populationSubsettings = GetSubsettings<PopulationProducerSubsettings>();
                baseStats.Add(ScriptLocalization.Get("Common/Growth"), (populationSubsettings.essentialPopulationProductionPerMinute).PerMinute());
                break;
        }

        return baseStats;
    }

    /// <summary>
    /// Returns the localized stat labels, one per line, always starting with Health. The line count
    /// and order in each case must match GetStatValues so that labels and values align row by row.
    /// </summary>
    public override string GetStatNames()
    {
        switch(unitType)
        {
            case UnitType.BUILDING_WITH_POPULATION_MODIFIER:
                var modifierSubsettings = GetSubsettings<PopulationProducerModifierSubsettings>();
                if (modifierSubsettings.isEssential)
                {
                    return string.Format("{0}\n{1}", ScriptLocalization.Get("Common/Health"), ScriptLocalization.Get("Common/Range"));
                }
                else
                {
                    return string.Format("{0}\n{1}\n{2}\n{3}", ScriptLocalization.Get("Common/Health"), ScriptLocalization.Get("Common/Range"), ScriptLocalization.Get("Common/Capacity"), ScriptLocalization.Get("Common/Growth"));
                }
            case UnitType.BUILDING_WITH_INFLUENCE:
                return string.Format("{0}\n{1}", ScriptLocalization.Get("Common/Health"), ScriptLocalization.Get("Common/Range"));
            case UnitType.BUILDING_WITH_MINING:
                // The MiningSpeed header ends with a colon and is followed by one resource name
                // per line; GetStatValues emits an empty line opposite the header.
                var mineSubsettings = GetSubsettings<MineSubsettings>();
                // This is the same AllBiggerThan test as in GetStatValues. It picks between three
                // usable-resource names and four collectable-resource names, so changing one
                // method without the other misaligns the rows.
                if (mineSubsettings.usableResourcesProductionPerSecond.AllBiggerThan(UsableResources.zero))
                {
                    return string.Format("{0}\n{1}:\n{2}\n{3}\n{4}", ScriptLocalization.Get("Common/Health"), ScriptLocalization.Get("Common/MiningSpeed"), ScriptLocalization.Get("UnitNames/Omnifoam"), ScriptLocalization.Get("UnitNames/Multicrete"), ScriptLocalization.Get("UnitNames/Zapp"));
                }
                else
                {
                    return string.Format("{0}\n{1}:\n{2}\n{3}\n{4}\n{5}", ScriptLocalization.Get("Common/Health"), ScriptLocalization.Get("Common/MiningSpeed"), ScriptLocalization.Get("UnitNames/Izagite"), ScriptLocalization.Get("UnitNames/VDTP"), ScriptLocalization.Get("UnitNames/Raqal"), ScriptLocalization.Get("UnitNames/Axine"));
                }
            case UnitType.BUILDING_WITH_POPULATION:
                return string.Format("{0}\n{1}", ScriptLocalization.Get("Common/Health"), ScriptLocalization.Get("Common/Growth"));
            // Any unit type not listed shows only health.
            default:
                return ScriptLocalization.Get("Common/Health");
        }
    }

    /// <summary>
    /// Builds the values column that pairs with GetStatNames. maxHealth always comes first, and
    /// whole-number stats use N0, which adds thousand separators and drops decimals.
    /// </summary>
    public override string GetStatValues()
    {
        switch(unitType)
        {
            case UnitType.BUILDING_WITH_POPULATION_MODIFIER:
                var modifierSubsettings = GetSubsettings<PopulationProducerModifierSubsettings>();
                StructureInfluenceOut modifierSubsettingsOutInfluence;
                modifierSubsettings.buildingSettings.GetInfluenceOut(modifierSubsettings.influenceType, out modifierSubsettingsOutInfluence);
                if (modifierSubsettings.isEssential)
                {
                    return string.Format("{0:N0}\n{1:N0}", maxHealth, modifierSubsettingsOutInfluence.radius);
                }
                else
                {
                    return string.Format("{0:N0}\n{1:N0}\n+{2:N0}\n+{3}", maxHealth, modifierSubsettingsOutInfluence.radius, modifierSubsettings.populationModifier.size, (modifierSubsettings.populationModifier.growth).PerMinute());
                }
            case UnitType.BUILDING_WITH_INFLUENCE:
                {
                    var radarSubsettings = GetSubsettings<RadarSubsettings>();
                    if (radarSubsettings != null)
                    {
                        return string.Format("{0:N0}\n{1:N0}", maxHealth, radarSubsettings.radarRange);
                    }
                    else
                    {
                        return string.Format("{0:N0}\n{1:N0}", maxHealth, influencesOut.First().radius);
                    }
                }
            case UnitType.BUILDING_WITH_MINING:
                var mineSubsettings = GetSubsettings<MineSubsettings>();
                // Mines whose usable-resource rates pass AllBiggerThan against zero show three
                // usable resources. All other mines show their four collectable-resource rates,
                // matching the name lists in GetStatNames.
                if (mineSubsettings.usableResourcesProductionPerSecond.AllBiggerThan(UsableResources.zero))
                {
                    var resourceProduction = mineSubsettings.usableResourcesProductionPerSecond;
                    var upgradedResourceProduction = mineSubsettings.upgradedUsableResourcesProductionPerSecond;

                    // The leading "\n\n" leaves a blank value beside the MiningSpeed header. Each
                    // row is the current rate, an inline rich-text arrow sprite, then the upgraded
                    // rate. Per-second rates are multiplied by 60 first, so 0.5 per second is
                    // passed to PerMinute as 30.
                    return string.Format("{0:N0}\n\n{1}<sprite=\"ArrowSprite\" index=0>{2}\n{3}<sprite=\"ArrowSprite\" index=0>{4}\n{5}<sprite=\"ArrowSprite\" index=0>{6}", maxHealth, (60f*resourceProduction.resourceA).PerMinute(), (60f*upgradedResourceProduction.resourceA).PerMinute(), (60f*resourceProduction.resourceB).PerMinute(), (60f*upgradedResourceProduction.resourceB).PerMinute(), (60f*resourceProduction.resourceC).PerMinute(), (60f*upgradedResourceProduction.resourceC).PerMinute());
                }
                else
                {
                    var resourceProduction = mineSubsettings.collectableResourcesProductionPerSecond;
                    var upgradedResourceProduction = mineSubsettings.upgradedCollectableResourcesProductionPerSecond;

                    return string.Format("{0:N0}\n\n{1}<sprite=\"ArrowSprite\" index=0>{2}\n{3}<sprite=\"ArrowSprite\" index=0>{4}\n{5}<sprite=\"ArrowSprite\" index=0>{6}\n{7}<sprite=\"ArrowSprite\" index=0>{8}", maxHealth, (60f*resourceProduction.resourceA).PerMinute(), (60f*upgradedResourceProduction.resourceA).PerMinute(), (60f*resourceProduction.resourceB).PerMinute(), (60f*upgradedResourceProduction.resourceB).PerMinute(), (60f*resourceProduction.resourceC).PerMinute(), (60f*upgradedResourceProduction.resourceC).PerMinute(), (60f*resourceProduction.resourceD).PerMinute(), (60f*upgradedResourceProduction.resourceD).PerMinute());
                }
            case UnitType.BUILDING_WITH_POPULATION:
                var populationSubsettings = GetSubsettings<PopulationProducerSubsettings>();
                return string.Format("{0:N0}\n{1}", maxHealth, (populationSubsettings.essentialPopulationProductionPerMinute).PerMinute());
            default:
                return string.Format("{0:N0}", maxHealth);
        }
    }
}
