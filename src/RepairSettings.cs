/*
 * Extends building settings with the repair building's tuning: how wireless repair is applied,
 * base and upgraded repair rates, a stop time, a self-heal scale ratio, a sound and a minimap
 * colour. The stat methods turn these values into localized text for the UI. The array and
 * dictionary variants show only the rate that currently applies, chosen by whether the
 * FixycoilUpgrade research is complete. The name and value strings instead always show the base
 * rate next to the upgraded one.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

public class RepairSettings : BuildingSettings
{
    public enum RepairStrategy
    {
        WirelessFirst,
        WirelessAll,
        /// <summary>
        /// No wireless repair: structures are only repaired physically.
        /// </summary>
        PhysicalOnly
    }

    [SerializeField, Header("Repair Sounds")] private AudioClip _activeSound;

    /// <summary>
    /// Defaults to WirelessAll when the inspector value is not changed.
    /// </summary>
    [SerializeField, Header("Repair")] private RepairStrategy _repairStrategy = RepairStrategy.WirelessAll;
    [SerializeField] private float _repairPerSec = 5.0f;
    [SerializeField] private float _repairPerSecUpgraded = 10.0f;
    [SerializeField] private float _repairStopTime = 3.0f;
    [SerializeField] private float _selfHealVerticalScaleRatio = 3.5f;

    [SerializeField, Header("Minimap icon color")] private Color _minimapIconColor = Color.white;

    public RepairStrategy repairStrategy { get { return _repairStrategy; } }
    public float repairPerSec { get { return _repairPerSec; } }
    public float repairPerSecUpgraded { get { return _repairPerSecUpgraded; } }
    public float repairStopTime { get { return _repairStopTime; } }
    public float selfHealVerticalScaleRatio { get { return _selfHealVerticalScaleRatio; } }
    public string activeSound { get { return _activeSound == null ? null : _activeSound.name; } }
    /// <summary>
    /// Replaces the base building's minimap colour with this inspector colour, which defaults to
    /// white.
    /// </summary>
    public override UnityEngine.Color MiniMapIconColor { get { return _minimapIconColor; } }

    /// <summary>
    /// Returns a single-entry array. The entry is the localized "Common/RepairSpeed" label followed
    /// by the rate formatted with PerSecond. The upgraded rate is used once the FixycoilUpgrade
    /// research is complete, and the base rate before that.
    /// </summary>
    public override string[] GetBaseStatsArray()
    {
        var strings = new string[1];
        if (GameLogic.instance.player.researchManager.IsResearchComplete(EResearch.FixycoilUpgrade))
        {
            strings[0] = string.Format("{0} {1}",
                                        ScriptLocalization.Get("Common/RepairSpeed"),
                                        repairPerSecUpgraded.PerSecond());
            
        }
        else
        {
            strings[0] = string.Format("{0} {1}",
                                        ScriptLocalization.Get("Common/RepairSpeed"),
                                        repairPerSec.PerSecond());
        }
        return strings;
    }

    /// <summary>
    /// Makes the same research-based choice as GetBaseStatsArray, but keys the formatted rate by
    /// the localized label. The dictionary therefore always holds exactly one entry.
    /// </summary>
    public override Dictionary<string, string> GetBaseStatsDictionary()
    {
        var dictionary = new Dictionary<string, string>();

        if (GameLogic.instance.player.researchManager.IsResearchComplete(EResearch.FixycoilUpgrade))
        {
            dictionary.Add(ScriptLocalization.Get("Common/RepairSpeed"), repairPerSecUpgraded.PerSecond());
        }
        else
        {
            dictionary.Add(ScriptLocalization.Get("Common/RepairSpeed"), repairPerSec.PerSecond());
        }

        return dictionary;
    }

    /// <summary>
    /// Returns one label per line so that it lines up with GetStatValues: health on the first line,
    /// repair speed on the second.
    /// </summary>
    public override string GetStatNames()
    {
        return string.Format("{0}\n{1}",
                             ScriptLocalization.Get("Common/Health"),
                             ScriptLocalization.Get("Common/RepairSpeed"));
    }

    /// <summary>
    /// Health is formatted with N0, which rounds to a whole number with group separators. The
    /// second line shows the base rate, an arrow sprite tag and then the upgraded rate, whatever
    /// the research state.
    /// </summary>
    public override string GetStatValues()
    {
        return string.Format("{0:N0}\n{1}<sprite=\"ArrowSprite\" index=0>{2}",
                             maxHealth,
                             repairPerSec.PerSecond(),
                             repairPerSecUpgraded.PerSecond());
    }
}
