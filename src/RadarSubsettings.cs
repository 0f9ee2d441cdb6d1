/*
 * Holds a radar's range, its minimap range colour, its range effect and how much time it adds to
 * the hive countdown display, both normal and upgraded.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

[RequireComponent(typeof(BuildingSettings))]
public class RadarSubsettings : BaseSubsettings
{
    [SerializeField]
    [Header("Effects")]
    private RadarRangeEffect _rangeEffect;

    public BuildingSettings buildingSettings { get; private set; }

    [SerializeField]
    private int _radarRange = 100;

    [SerializeField]
    private int _hiveCountdownShowTimeIncrease = 60;
    [SerializeField]
    private int _upgradedHiveCountdownShowTimeIncrease = 120;

    public int radarRange { get{ return _radarRange; } }

    public int hiveCountdownShowTimeIncrease { get{ return _hiveCountdownShowTimeIncrease; } }
    public int upgradedHiveCountdownShowTimeIncrease { get{ return _upgradedHiveCountdownShowTimeIncrease; } }

    [Header("MiniMap")]
    [SerializeField]
    private Color _MiniMapRangeColor = Color.white;

    public Color MiniMapRangeColor
    {
        get{ return _MiniMapRangeColor; }
    }

    public RadarRangeEffect rangeEffect { get { return _rangeEffect; } }

    /// <summary>
    /// Caches the BuildingSettings on the same GameObject, then clamps the range and the base
    /// increase to at least 0, and the upgraded increase to at least the base one. The base value
    /// is clamped first, so base -10 with upgraded -5 both end as 0, and base 60 with upgraded 30
    /// raises the upgraded value to 60.
    /// </summary>
    public override void Init(BaseSettings baseSettings, Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        buildingSettings = GetComponent<BuildingSettings>();
        _radarRange = Mathf.Max(0, _radarRange);
        _hiveCountdownShowTimeIncrease = Mathf.Max(0, _hiveCountdownShowTimeIncrease);
        _upgradedHiveCountdownShowTimeIncrease = Mathf.Max(_hiveCountdownShowTimeIncrease, _upgradedHiveCountdownShowTimeIncrease);
    }
}
