/*
 * Base settings for a unit type: serialized references to the unit prefab, icons, database icon
 * and hologram, plus a localization key, all exposed read-only. Initialization reads radius from
 * the prefab's IUnit component. Highlight colors read through a CommonUnitSettings that must be
 * supplied from outside. The stat methods return empty results, and subclasses override them.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

public abstract class UnitSettings : BaseSettings
{
	[Header("Unit")]
	[SerializeField] private GameObject _prefab = null;
	[SerializeField] private UnitType _unitType = default(UnitType);
	[SerializeField] private Sprite _icon = null;
	[SerializeField] private Sprite _smallIcon = null;
	[SerializeField] private Sprite _disabledIcon = null;
	[SerializeField] private Sprite _disabledSmallIcon = null;
    [SerializeField] private Sprite _DatabaseIcon = null;
    [SerializeField] private EIHedHologram _Hologram = default(EIHedHologram);

	[SerializeField] private string _localizationKey = string.Empty;

	public GameObject prefab { get { return _prefab; } }
	public UnitType unitType { get { return _unitType; } }
	public string localizationKey { get { return _localizationKey; } }
	/// <summary>
	/// With the key Tank, this looks up UnitNames/Tank, and the weakness text below looks up
	/// Common/TankWeakness.
	/// </summary>
	public string localizedName { get { return ScriptLocalization.Get(string.Format("UnitNames/{0}", _localizationKey)); } }
	public string localizedWeakness { get { return ScriptLocalization.Get(string.Format("Common/{0}Weakness", _localizationKey)); } }
	public Sprite icon { get { return _icon; } }
	public Sprite smallIcon { get { return _smallIcon; } }
	public Sprite disabledIcon { get { return _disabledIcon; } }
	public Sprite disabledSmallIcon { get { return _disabledSmallIcon; } }
    public Sprite DatabaseIcon { get { return _DatabaseIcon; } }
    public EIHedHologram Hologram { get { return _Hologram; } }

	/// <summary>
	/// Stays null until SetCommonUnitSettings is called. The highlight colors below read through
	/// it, so that call must come first.
	/// </summary>
	public CommonUnitSettings commonUnitSettings { get; private set; }
	public void SetCommonUnitSettings(CommonUnitSettings settings) { commonUnitSettings = settings; }

	public virtual Color selectedHighlightColor { get { return commonUnitSettings.selectedHighlightColor; } }
	public virtual Color highlightedHighlightColor { get { return commonUnitSettings.highlightedHighlightColor; } }
	public virtual Color actionHighlightColor { get { return commonUnitSettings.actionHighlightColor; } }

	public float radius { get; private set; }

	/// <summary>
	/// The prefab-to-instance map is not used here; initialization only reads prefab data.
	/// </summary>
	protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
	{
		GetPrefabSettings();
	}

	protected virtual void GetPrefabSettings()
	{
		// With no prefab, radius keeps its default of 0. A prefab that is set is expected to carry
		// an IUnit component.
		if (prefab != null)
		{
            IUnit prefabUnit = prefab.GetComponent<IUnit>();
			radius = prefabUnit.radius;
		}
	}

	/// <summary>
	/// The defaults return a new empty dictionary, an empty array or an empty string, so callers
	/// get no stats unless a subclass overrides them.
	/// </summary>
	public virtual Dictionary<string,string> GetBaseStatsDictionary()
	{
		return new Dictionary<string, string>();
	}
	public virtual string[] GetBaseStatsArray()
	{
		return new string[0];
	}
	public virtual string GetStatNames()
	{
		return string.Empty;
	}
	public virtual string GetStatValues()
	{
		return string.Empty;

	}
	public virtual string GetStatDescr()
	{
		return string.Empty;
	}

}
