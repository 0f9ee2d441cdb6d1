/*
 * Fills a fixed pool of label/value rows with stats for whichever unit is selected. Awake indexes
 * each pre-built child row of grpRows together with its text components. SetUnit detaches this
 * block from the previous unit's change events, then picks a refresh method by the new unit's
 * concrete type, subscribes it, and calls it once. Each refresh method builds a list of RowData.
 * SetRowData writes that list into the pooled rows and hides the rest. For waste structures a
 * separate resource panel is also shown and the whole block is moved vertically.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;

/// <summary>
/// One label/value pair: SetRowData writes name into a row's first text component and value into
/// its second.
/// </summary>
[System.Serializable]
public struct RowData
{
	public string name;
	public string value;

	public RowData(string name, string value)
	{
		this.name = name;
		this.value = value;
	}
}

public class UIRowDataManager : UIUnitControlBlock
{
	/// <summary>
	/// The unit whose events are currently subscribed; SetUnit needs it to unsubscribe before
	/// switching to another unit.
	/// </summary>
	private IUnit _unit;

	[SerializeField] private Transform grpRows = null;

	[SerializeField] private GameObject pnlResources = null;
	[SerializeField] private TextMeshProUGUI txtOmnifoam = null;
	[SerializeField] private TextMeshProUGUI txtMulticrete = null;
	[SerializeField] private TextMeshProUGUI txtZapp = null;

	/// <summary>
	/// Row object to its text components, collected in GetComponentsInChildren order. SetRowData
	/// uses index 0 as the label and index 1 as the value, so each row needs at least two texts.
	/// </summary>
	public Dictionary<GameObject, List<TextMeshProUGUI>> rowDict = new Dictionary<GameObject, List<TextMeshProUGUI>>();
	/// <summary>
	/// Anchored y positions chosen by ShowResourcePanel: wasteYPos while pnlResources is shown,
	/// normalYPos otherwise.
	/// </summary>
	[SerializeField] private float normalYPos = -29;
	[SerializeField] private float wasteYPos = -2;

	private RectTransform rt { get { return transform as RectTransform; } }

	/// <summary>
	/// Each label property looks up its localization term on every access, so a refresh picks up
	/// the currently active language.
	/// </summary>
	private string AttackSpeed 		{ get { return I2.Loc.ScriptLocalization.Get("Common/AttackSpeed"); } }
	private string Damage 			{ get { return I2.Loc.ScriptLocalization.Get("Common/Damage"); } }
	private string FireRate 		{ get { return I2.Loc.ScriptLocalization.Get("Common/FireRate"); } }
	private string Growth 			{ get { return I2.Loc.ScriptLocalization.Get("Common/Growth"); } }
	private string InRepair 		{ get { return I2.Loc.ScriptLocalization.Get("UnitControl/InRepair"); } }
	private string MiningSpeed 	{ get { return I2.Loc.ScriptLocalization.Get("Common/MiningSpeed"); } }
	private string MovementSpeed 	{ get { return I2.Loc.ScriptLocalization.Get("Common/MovementSpeed"); } }
	private string Capacity 		{ get { return I2.Loc.ScriptLocalization.Get("Common/Capacity"); } }
	private string Range 			{ get { return I2.Loc.ScriptLocalization.Get("Common/Range"); } }
	private string Regeneration 	{ get { return I2.Loc.ScriptLocalization.Get("Common/Regeneration"); } }
	private string RepairSpeed 	{ get { return I2.Loc.ScriptLocalization.Get("Common/RepairSpeed"); } }
	/// <summary>
	/// Joins two terms as "label/unit", e.g. terms "Production" and "min" give "Production/min".
	/// </summary>
	private string Production		{ get { return string.Format("{0}/{1}", I2.Loc.ScriptLocalization.Get("Common/Production"), I2.Loc.ScriptLocalization.Get("Common/MinuteShort")); } }

	/// <summary>
	/// The pool is indexed once here; rows added under grpRows later are never filled or hidden by
	/// SetRowData.
	/// </summary>
	void Awake()
	{
		for (int i = 0; i < grpRows.childCount; i++)
		{
			GameObject go = grpRows.GetChild(i).gameObject;
			List<TextMeshProUGUI> list = new List<TextMeshProUGUI>();
			list.AddRange(go.GetComponentsInChildren<TextMeshProUGUI>(true));
			rowDict.Add(go, list);
		}
	}

	public override void SetUnit(IUnit unit)
	{
		// Hidden first so that only the waste branch, through WasteRefresh, shows the panel again;
		// this also resets the block to normalYPos.
		this.ShowResourcePanel (false);

		// Unsubscribes using the same type tests as the subscribe branches below. Without this, a
		// previously selected unit would keep rewriting the rows when its events fire.
		if (_unit != null)
		{
			if (((object)_unit is TowerController))
			{
				(_unit as TowerController).levelChanged -= TowerRefresh;
				(_unit as TowerController).OnIsUpgradingChanged -= TowerUpgradingRefresh;
			}
			else if (((object)_unit is WasteController))
			{
				(_unit as WasteController).OnIsUpgradedChanged -= WasteRefreshIsUpgraded;
			}
			else if (((object)_unit is RepairController))
			{
				(_unit as RepairController).OnIsUpgradedChanged -= RepairRefresh;
				(_unit as RepairController).OnStructuresBeingRepairedCountChanged -= RepairRefresh;
			}
			else if (((object)_unit is MineController))
			{
				(_unit as MineController).canMineChanged -= MineRefreshCanMine;
				(_unit as MineController).OnIsUpgradedChanged -= MineRefreshIsUpgraded;
				(_unit as MineController).OnActionStatesChanged -= MineRefreshStatesChanged;
			}
			else if (((object)_unit is ResidentialController))
			{
				(_unit as ResidentialController).populationProductionPerMinuteChanged -= ResidentialRefresh;
			}
		}

		_unit = unit;
		// With no unit the method returns here, and the rows keep whatever they last showed.
		if (_unit == null) return;

		// Activated before the refresh calls because TowerUpgradingRefresh may immediately
		// deactivate it again.
		gameObject.SetActive(true);

		// The first matching type test wins, so a unit that passes several of these tests gets
		// only the earliest branch.
		if (((object)_unit is TowerController))
		{
			TowerController tower = _unit as TowerController;
			tower.levelChanged += TowerRefresh;
			(_unit as TowerController).OnIsUpgradingChanged += TowerUpgradingRefresh;
			// Called directly because the events only report later changes. TowerRefresh ignores
			// the level argument and reads tower.levelData instead.
			TowerRefresh(tower, tower.level);
			TowerUpgradingRefresh(tower, tower.isUpgrading);
		}
		else if (((object)_unit is WasteController))
		{
			WasteController structure = _unit as WasteController;
			structure.OnIsUpgradedChanged += WasteRefreshIsUpgraded;
			WasteRefresh(structure);
		}
		else if (((object)unit is MoleEsterController))
		{
			MoleEsterController enemy = _unit as MoleEsterController;
			// Enemies of this type get a single damage row and no event subscription.
			MonstroRefresh(enemy);
		}
		else if (((object)unit is EnemyController))
		{
			EnemyController enemy = _unit as EnemyController;
			MonstroRefresh(enemy);
	    }
		else if (((object)_unit is RepairController))
		{
			RepairController repair = _unit as RepairController;
			repair.OnIsUpgradedChanged += RepairRefresh;
			repair.OnStructuresBeingRepairedCountChanged += RepairRefresh;
			// The isUpgraded bool is ignored; it only selects the overload that reads the live
			// repair count.
			RepairRefresh(repair, true);
		}
		else if (((object)_unit is MineController))
		{
			MineController mine = _unit as MineController;
			mine.canMineChanged += MineRefreshCanMine;
			mine.OnIsUpgradedChanged += MineRefreshIsUpgraded;
			(_unit as MineController).OnActionStatesChanged += MineRefreshStatesChanged;
			MineRefresh (mine);
		}
		else if (((object)_unit is SectorResource))
		{
			// Sector resources subscribe to nothing, so the regeneration row stays as computed
			// here until SetUnit runs again.
			Sector sector = (_unit as SectorResource).sector;
			SectorRefresh(sector);
		}
		else if (((object)_unit is ResidentialController))
		{
			ResidentialController residential = _unit as ResidentialController;
			residential.populationProductionPerMinuteChanged += ResidentialRefresh;
			ResidentialRefresh(residential, residential.populationProductionPerMinute);
		}
		else if (unit.settings != null && unit.settings.GetComponent<PopulationProducerModifierSubsettings>() != null)
		{
			// Reached by units whose settings carry PopulationProducerModifierSubsettings but
			// which match none of the controller types above.
			this.ResidentialWithModifierRefresh ();
		}
		else
		{
			// A unit with no rows of its own shows none, not the previous unit's.
			this.SetRowData (null);
		}
	}

	/// <summary>
	/// Walks the pool in the dictionary's enumeration order with counter n. Rows with n below the
	/// list count are activated and filled, and the remaining rows are hidden. A null list counts
	/// as empty and hides every row. Entries beyond the pool size are dropped. Example: 3 entries
	/// and 5 rows show rows 0 to 2 and hide rows 3 and 4.
	/// </summary>
	private void SetRowData (List<RowData> rowDataList)
	{
		if (rowDataList == null) 
		{
			rowDataList = new List<RowData>();
		}

		int n = 0;
		foreach(KeyValuePair<GameObject, List<TextMeshProUGUI>> pair in rowDict)
		{
			if (n < rowDataList.Count)
			{
				// The activeSelf checks make SetActive run only when the state actually changes.
				if (!pair.Key.activeSelf)
				{
					pair.Key.SetActive(true);
				}
				pair.Value[0].text = rowDataList[n].name;
				pair.Value[1].text = rowDataList[n].value;
			}
			else
			{
				if (pair.Key.activeSelf)
				{
					pair.Key.SetActive(false);
				}
			}

			n++;
		}
	}

	/// <summary>
	/// Takes an event signature whose bool it discards. It forwards to the int overload with the
	/// live repair count.
	/// </summary>
	private void RepairRefresh(RepairController repair, bool isUpgraded)
	{
		this.RepairRefresh (repair, repair.structuresBeingRepairedCount);
	}
	/// <summary>
	/// Builds three rows: range, repair speed and the number of structures in repair. The range row
	/// needs at least one outgoing influence in structureSettings, because First throws on an empty
	/// sequence.
	/// </summary>
	private void RepairRefresh(RepairController repair, int structuresBeingRepaired)
	{
		List<RowData> rowDataList = new List<RowData>();
		rowDataList.Add(new RowData(Range, repair.structureSettings.influencesOut.First().radius.ToString("N0")));
		rowDataList.Add(new RowData(RepairSpeed, repair.currentRepairPerSec.PerSecond()));
		rowDataList.Add(new RowData(InRepair, structuresBeingRepaired.ToString("N0")));
		this.SetRowData (rowDataList);
	}
	private void TowerRefresh(TowerController tower, int level)
	{
		List<RowData> rowDataList = new List<RowData>();
		// N0 rounds to a whole number and N1 to one decimal in the current culture, e.g. a radius
		// of 12.6 shows "13" and a fire rate of 2.46 shows "2.5".
		rowDataList.Add(new RowData(Range, "" + string.Format("{0:N0}", tower.levelData.attackRangeRadius)));
		rowDataList.Add(new RowData(FireRate, "" + string.Format("{0:N1}", tower.levelData.fireRate)));
		rowDataList.Add(new RowData(Damage, "" + string.Format("{0:N1}", tower.levelData.maxDamage)));
		this.SetRowData(rowDataList);
	}

	private void TowerUpgradingRefresh(TowerController tower, bool isUpgrading)
	{
		// Hides the entire block, not just the rows, while the tower is upgrading.
		this.gameObject.SetActive(!isUpgrading);
	}

	private void MonstroRefresh(EnemyController enemy)
	{
		List<RowData> rowDataList = new List<RowData>();
		rowDataList.Add(new RowData(AttackSpeed, enemy.attackRate.PerMinute()));
		rowDataList.Add(new RowData(MovementSpeed, "" + string.Format("{0:N0}", enemy.speed)));
		rowDataList.Add(new RowData(Damage, "" + string.Format("{0:N1}", enemy.damageOnAttack)));
		this.SetRowData(rowDataList);
	}

	private void MonstroRefresh(MoleEsterController enemy)
	{
		List<RowData> rowDataList = new List<RowData>();
		rowDataList.Add(new RowData(Damage, "" + string.Format("{0:N1}", enemy.DamageOnAttack)));
		this.SetRowData(rowDataList);
	}

	private void SectorRefresh(Sector sector)
	{
		List<RowData> rowDataList = new List<RowData>();
		// Multiplying by 60 turns the per-second rate into a per-minute value before formatting,
		// e.g. 0.5 per second becomes 30.
		rowDataList.Add(new RowData(Regeneration, (sector.resourcesRegenPerSec * 60.0f).PerMinute()));
		this.SetRowData(rowDataList);
	}

	private void ResidentialRefresh(ResidentialController residential, float populationProductionPerMinute)
	{
		List<RowData> rowDataList = new List<RowData>();
		rowDataList.Add (new RowData(Growth, populationProductionPerMinute.PerMinute()));
		this.SetRowData(rowDataList);
	}

	private void ResidentialWithModifierRefresh()
	{
		List<RowData> rowDataList = this.GetPopModRowData ();
		this.SetRowData(rowDataList);
	}

	/// <summary>
	/// Reads the population modifier settings of _unit. It returns an empty list unless the
	/// building has an outgoing influence of the modifier's influence type and the modifier is
	/// essential or nonessential. A nonessential modifier gets range, capacity and growth rows. An
	/// essential-only modifier gets range and a "required by" row. When both flags are set, the
	/// nonessential rows win.
	/// </summary>
	private List<RowData> GetPopModRowData()
	{
		List<RowData> rowDataList = new List<RowData>();

		bool active = false;
		StructureInfluenceOut influence;
		PopulationProducerModifierSubsettings mod = _unit.settings.GetComponent<PopulationProducerModifierSubsettings>();
		// GetInfluenceOut reports through its return value whether the influence exists, and fills
		// influence only for the radius used below.
		if (mod.buildingSettings.GetInfluenceOut(mod.influenceType, out influence))
		{
			active = mod.isEssential || mod.isNonessential;
			if (active)
			{
				rowDataList.Add (new RowData (Range, string.Format ("{0:N0}", influence.radius)));
				if (mod.isNonessential)
				{
					// The leading plus is literal text, e.g. a size of 4 shows "+4".
					rowDataList.Add (new RowData (Capacity, string.Format ("+{0:N0}", mod.populationModifier.size)));
					rowDataList.Add (new RowData (Growth, string.Format ("+{0}", mod.populationModifier.growth.PerMinute())));
				}
				else
				{
					rowDataList.Add (new RowData (I2.Loc.ScriptLocalization.Get ("RequiredBy"), I2.Loc.ScriptLocalization.Get ("UnitNames/Crib")));
				}
			} 
		}

		return rowDataList;
	}

	/// <summary>
	/// Shows the mining speed when mining is enabled or the mine has no sector; otherwise it shows
	/// the sector's regeneration rate. The mining rate stays 0 unless the mine can mine its current
	/// sector. In that case it takes the usable or collectable production rate, depending on which
	/// kind the sector's resource is and whether the mine produces that kind.
	/// </summary>
	private void MineRefresh(MineController mine)
	{
		List<RowData> rowDataList = new List<RowData>();
		if (mine.isMiningEnabled || mine.sector == null)
		{
			float resourceValue = 0;
			if (mine.canMineCurrentSectorResource)
			{
				Sector sector = mine.sector;
				GameResourceSettings resSettings = sector.resourceSettings;
				if (resSettings.IsUsableResource() && mine.producesUsableResources)
				{
					resourceValue = GameResources.GetUsableResource(mine.usableResourcesProductionPerSecond, resSettings.resourceType);
				}
				else if (resSettings.IsCollectableResource() && mine.producesCollectableResources)
				{
					resourceValue = GameResources.GetCollectableResource(mine.collectableResourcesProductionPerSecond, resSettings.resourceType);
				}
			}
			// The per-second rate times 60, e.g. 0.25 per second shows as 15 per minute; it shows
			// 0 when no branch above matched.
			rowDataList.Add(new RowData(MiningSpeed, (resourceValue * 60).PerMinute()));
		}
		else
		{
			rowDataList.Add(new RowData(Regeneration, (mine.sector.resourcesRegenPerSec * 60).PerMinute()));
		}
		this.SetRowData(rowDataList);
	}

	private void MineRefreshCanMine(MineController mine, bool canMine)
	{
		this.MineRefresh (mine);
	}

	private void MineRefreshIsUpgraded(MineController mine, bool isUpgraded)
	{
		MineRefresh (mine);
	}

	private void MineRefreshStatesChanged()
	{
		// This event carries no arguments, so the mine is taken from the stored _unit.
		MineRefresh (_unit as MineController);
	}

	private void WasteRefreshIsUpgraded (WasteController wc, bool isUpgraded)
	{
		this.WasteRefresh (wc);
	}

	/// <summary>
	/// Starts from the population-modifier rows. When the structure is upgraded, it appends a
	/// Production row and writes three per-minute amounts into the resource panel texts, e.g.
	/// resourceA of 0.5 per second shows "30".
	/// </summary>
	private void WasteRefresh(WasteController wc)
	{
		List<RowData> rowDataList = this.GetPopModRowData ();
		this.ShowResourcePanel (wc.IsUpgraded);
		if (wc.IsUpgraded)
		{
			// The value is left empty because the numbers appear in pnlResources instead of in the
			// row.
			rowDataList.Add(new RowData (Production, string.Empty));
			txtOmnifoam.text = (wc.usableResourcesProductionPerSecond.resourceA * 60).ToString ("N0");
			txtMulticrete.text = (wc.usableResourcesProductionPerSecond.resourceB * 60).ToString ("N0");
			txtZapp.text = (wc.usableResourcesProductionPerSecond.resourceC * 60).ToString ("N0");
		}
		this.SetRowData(rowDataList);
	}

	/// <summary>
	/// Toggles the resource panel and moves the block to the matching anchored y, keeping its
	/// current x.
	/// </summary>
	private void ShowResourcePanel (bool show)
	{
		pnlResources.SetActive (show);
		if (show)
		{
			rt.anchoredPosition = new Vector2 (rt.anchoredPosition.x, wasteYPos);
		}
		else
		{
			rt.anchoredPosition = new Vector2 (rt.anchoredPosition.x, normalYPos);
		}
	}
}
