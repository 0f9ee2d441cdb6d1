/*
 * Keeps one player's structures in several lists (all, landed, flying, influencing, visible,
 * damaged) and in per-settings type data that holds unlock state, printable lists, print-queue
 * counts and losses. Structures report their own state changes through the Register and Deregister
 * calls. Each call updates the matching list and counters, adjusts the capacity total, passes
 * energy relay or source state to a PlayerEnergy component, and raises events that carry a
 * read-only list and an index. Init sets the capacity and flying limits from per-level tables;
 * research handlers and upgrade calls later raise them. Print-amplification counts decide which
 * types may print. SaveGame and LoadGame store the state, and OnLoadFinished rebuilds the
 * printable lists that link type data to one another.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Extensions.System.Collections.Generic;

public class PlayerStructures : ISaveLoad
{
	/// <summary>
	/// Type data per settings object, created on first use by GetStructureTypeData; every structure
	/// in _structures has an entry because RegisterStructure creates one.
	/// </summary>
	private Dictionary<StructureSettings, StructureTypeData> _structureTypeDataBySettings = new Dictionary<StructureSettings, StructureTypeData>();
	/// <summary>
	/// Every registered structure in registration order; positions in this list are the indices
	/// passed to the added and removed events.
	/// </summary>
	private List<StructureController> _structures = new List<StructureController>();
	private List<StructureController> _landedStructures = new List<StructureController>();
	private List<StructureController> _flyingStructures = new List<StructureController>();
	/// <summary>
	/// One set per influence type. Init fills the keys only for new games and LoadGame replaces the
	/// whole dictionary; the register methods index it directly, so a missing type throws
	/// KeyNotFoundException.
	/// </summary>
	private Dictionary<StructureInfluenceType, HashSet<StructureController>> _influencingStructures = new Dictionary<StructureInfluenceType, HashSet<StructureController>>();
	/// <summary>
	/// Current visible list and its spare buffer; UpdateVisibleStructures rebuilds into the spare
	/// and swaps the two when structures leave.
	/// </summary>
	private List<StructureController> _visibleStructures = new List<StructureController>();
	private List<StructureController> _visibleStructuresDoubleBuffer = new List<StructureController>();
	/// <summary>
	/// Pending visibility changes since the last flush. Each register call removes the structure
	/// from the opposite set, so a structure sits in at most one of them.
	/// </summary>
	private HashSet<StructureController> _becameVisibleStructures = new HashSet<StructureController>();
	private HashSet<StructureController> _becameInvisibleStructures = new HashSet<StructureController>();
	/// <summary>
	/// Read-only wrappers bound to particular list instances; they are created lazily and swapped
	/// together with the lists they wrap.
	/// </summary>
	private IList<StructureController> _visibleStructuresReadOnly;
	private IList<StructureController> _visibleStructuresDoubleBufferReadOnly;

	private PlayerEnergy energy;
	private PlayerAttackWarningManager _PlayerAttackWarningManager = new PlayerAttackWarningManager();

	public PlayerStructures(MonoBehaviour owner)
	{
		// Adds the energy component to the owner's GameObject; LoadGame may later replace this
		// reference with the loaded component.
		energy = owner.gameObject.AddComponent<PlayerEnergy>();
	}

	public HQController hq { get; private set; }
	public event Action<PlayerStructures, HQController> hqChanged;
	public PortalController Portal { get; private set; }
	public event Action<PlayerStructures, PortalController> OnPortalChanged;
	public ObliteratorController Obliterator { get; private set; }
	public event Action<ObliteratorController> OnObliteratorChanged;

	// All
	public IList<StructureController> structures
	{
		get
		{
			// AsReadOnly wraps the live list rather than copying it, so the returned view reflects
			// later registrations.
			return _structures.AsReadOnly();
		}
	}
	public event Action<PlayerStructures, IList<StructureController>> structuresChanged;
	public event Action<PlayerStructures, IList<StructureController>, StructureController, int> structuresStructureAdded;
	public event Action<PlayerStructures, IList<StructureController>, StructureController, int> structuresStructureRemoved;

	// Landed
	public IList<StructureController> landedStructures
	{
		get
		{
			return _landedStructures.AsReadOnly();
		}
	}
	public event Action<PlayerStructures, IList<StructureController>> landedStructuresChanged;
	public event Action<PlayerStructures, IList<StructureController>, StructureController, int> landedStructuresStructureAdded;
	public event Action<PlayerStructures, IList<StructureController>, StructureController, int> landedStructuresStructureRemoved;

	// Flying
	public IList<StructureController> flyingStructures
	{
		get
		{
			return _flyingStructures.AsReadOnly();
		}
	}
	public event Action<PlayerStructures, IList<StructureController>> flyingStructuresChanged;
	public event Action<PlayerStructures, IList<StructureController>, StructureController, int> flyingStructuresStructureAdded;
	public event Action<PlayerStructures, IList<StructureController>, StructureController, int> flyingStructuresStructureRemoved;

	// Influence
	public event Action<PlayerStructures, StructureInfluenceType, StructureController> influencingStructuresStructureAdded;
	public event Action<PlayerStructures, StructureInfluenceType, StructureController> influencingStructuresStructureRemoved;

	// Visible
	public IList<StructureController> visibleStructures
	{
		get
		{
			// Flushes pending visibility changes first, so the caller sees every register call
			// made before this read.
			UpdateVisibleStructures();

			// The wrappers are made on first read, after the flush above, so each one wraps the
			// list instance that is current at that point; earlier swaps only exchange nulls.
			if (_visibleStructuresReadOnly == null)
			{
				_visibleStructuresReadOnly = _visibleStructures.AsReadOnly();
				_visibleStructuresDoubleBufferReadOnly = _visibleStructuresDoubleBuffer.AsReadOnly();
			}

			return _visibleStructuresReadOnly;
		}
	}

	public event Action<bool> OnCloseToStructuresCapacityLimitChanged;

	public bool NoCribsYet
	{
		get
		{
			// True only while the total structure count equals the tutorial setting and no Crib
			// structure exists.
			return _structures.Count == commonStructureSettings.noCribsTutorial && StructuresCount(gameSettings.Building(EStructure.Crib)) == 0;
		}
	}

	public bool HalfStructureCapacity
	{
		get
		{
			// Compares used capacity against the limit: with capacity 40 and limit 50 the ratio is
			// 0.8. It turns false once Capacity1 research is complete.
			return (float)_structuresCapacity / (float)this.StructuresCapacityLimit >= commonStructureSettings.powerCapacityTutorial && !researchManager.IsResearchComplete(EResearch.Capacity1);
		}
	}

	public int structuresCount { get { return _structures.Count; } }
	public int landedStructuresCount { get { return _landedStructures.Count; } }

	public int PrintedStructuresCount { get; private set; }
	public int PrintedBuildingsCount { get; private set; }
	public int PrintedTowersCount { get; private set; }

	public int StructuresLostCount { get; private set; }

	private int _structuresCapacity;
	/// <summary>
	/// Setting an equal value does nothing and raises nothing. Otherwise the old ratio decides the
	/// branch. With limit 100 and threshold 0.8, going from 70 to 85 starts below the threshold, so
	/// the alert message is added. Going from 85 to 90 starts above it, so only the changed event
	/// fires.
	/// </summary>
	public int StructuresCapacity
	{
		get
		{
			return this._structuresCapacity;
		}
		private set
		{
			if (this._structuresCapacity != value)
			{
				var closeToLimit = (float)_structuresCapacity / (float)this.StructuresCapacityLimit >= this.StructuresCapacityCloseToLimitTreshold;

				if (!closeToLimit) // if is not close to limit, first set value and then invoke structure capacity changed (with close to limit notification) 
				{
					this._structuresCapacity = value;

					if (OnStructuresCapacityChanged != null)
					{
						OnStructuresCapacityChanged(this, this._structuresCapacity);
					}

					// Reached only when the value has just crossed from below the threshold to at
					// or above it, so the alert appears once per crossing.
					if ((float)_structuresCapacity / (float)this.StructuresCapacityLimit >= this.StructuresCapacityCloseToLimitTreshold)
					{
						MessageManager.instance.AddMessage(
							I2.Loc.ScriptLocalization.Get("Alerts/CapacityHeader"),
							I2.Loc.ScriptLocalization.Get("Alerts/CapacityStructuresBody"),
							commonStructureSettings.SprCloseToStructuresCapacityLimit
						);
					}

					// The flag setter raises its own event only when the flag actually flips.
					CloseToStructuresCapacityLimit = (float)_structuresCapacity / (float)this.StructuresCapacityLimit >= this.StructuresCapacityCloseToLimitTreshold;
				}
				else
				{
					this._structuresCapacity = value;

					if (OnStructuresCapacityChanged != null)
					{
						OnStructuresCapacityChanged(this, this._structuresCapacity);
					}

					// Recomputing here lets the flag turn false when a drop in capacity takes the
					// ratio back below the threshold.
					CloseToStructuresCapacityLimit = (float)_structuresCapacity / (float)this.StructuresCapacityLimit >= this.StructuresCapacityCloseToLimitTreshold;
				}
			}
		}
	}

	/// <summary>
	/// Default threshold; Init replaces it with the common structure settings value when those
	/// settings exist.
	/// </summary>
	public float StructuresCapacityCloseToLimitTreshold = 0.8f;

	private bool _closeToStructuresCapacityLimit;
	/// <summary>
	/// The setter is public and raises OnCloseToStructuresCapacityLimitChanged only on a real
	/// change. LoadGame writes the backing field directly, so loading raises no event.
	/// </summary>
	public bool CloseToStructuresCapacityLimit
	{
		get
		{
			return this._closeToStructuresCapacityLimit;
		}
		set
		{
			if (this._closeToStructuresCapacityLimit != value)
			{
				this._closeToStructuresCapacityLimit = value;

				if (this.OnCloseToStructuresCapacityLimitChanged != null)
				{
					this.OnCloseToStructuresCapacityLimitChanged(value);
				}
			}
		}
	}

	private int _buildingsCount;
	/// <summary>
	/// Counts registered buildings, the HQ included, unlike PrintedBuildingsCount.
	/// </summary>
	public int buildingsCount
	{
		get
		{
			return this._buildingsCount;
		}
		private set
		{
			this._buildingsCount = value;
		}
	}
	public int BuildingsLostCount { get; private set; }

	/// <summary>
	/// Number of building types queued for printing; RegisterAddToPrintQueue and
	/// RegisterRemoveFromPrintQueue keep it, and it is saved and loaded.
	/// </summary>
	private int _buildingsPrinting;

	private int _towersCount;
	public int towersCount
	{
		get
		{
			return this._towersCount;
		}
		private set
		{
			this._towersCount = value;
		}
	}
	public int TowersLostCount { get; private set; }

	private int _towersPrinting;
	/// <summary>
	/// Running mean of the located positions of landed structures, updated one step at a time by
	/// the landed register and deregister calls.
	/// </summary>
	public Vector2 CenterOfLandedStructures { get; private set; }

	public event Action<PlayerStructures, StructureController> OnStructurePrinted;
	public event Action OnStellarBridgePrinted;
	public event Action<PlayerStructures, StructureController> OnStructureLost;
	public event Action OnStellarBridgeLost;

	public int StructuresCapacityLimit { get; private set; }
	public int StructuresCapacityLimitLevel { get; private set; }
	/// <summary>
	/// Capacity limit per research level; index 0 is the starting limit. Init builds it and the
	/// limit table is not saved.
	/// </summary>
	public IEnumerable<int> StructuresCapacityLimitPerLevel { get; private set; }
	public int StructuresCapacityLimitOnMaxLevel { get; private set; }
	public event Action<PlayerStructures, int> OnStructuresCapacityChanged;
	public event Action<PlayerStructures, int> OnStructuresCapacityLimitChanged;

	public int MaxFlyingStructuresLimit { get; private set; }
	public bool MaxFlyingStructuresLimitReached { get; private set; }
	public int MaxFlyingStructuresLimitLevel { get; private set; }
	public IEnumerable<int> MaxFlyingStructuresLimitPerLevel { get; private set; }
	public event Action<PlayerStructures, int> OnMaxFlyingStructuresLimitChanged;
	public event Action<PlayerStructures, bool> OnMaxFlyingStructuresLimitReachedChanged;
	public event Action<PlayerStructures, int> OnMaxFlyingStructuresLimitLevelChanged;

	/// <summary>
	/// Damaged structures in report order. The list itself is returned, not a read-only view, and
	/// RegisterDamagedStructure adds without a duplicate check.
	/// </summary>
	private List<StructureController> _damagedStructuresList = new List<StructureController>();
	public List<StructureController> DamagedStructuresList
	{
		get
		{
			return _damagedStructuresList;
		}
	}
	public event Action<List<StructureController>> OnDamagedStructuresChanged;
	public event Action OnStructureDamagedByStorm;

	/// <summary>
	/// Lazy query: it is evaluated again on each enumeration, so it always reflects the current
	/// unlock flags.
	/// </summary>
	public IEnumerable<StructureSettings> UnlockedStructures
	{
		get
		{
			return _structureTypeDataBySettings
				.Where(x => x.Value.unlocked)
				.Select(x => x.Key);
		}
	}
	public bool fasterFlyingEnabled { get; private set; }

	public event Action<PlayerStructures, StructureSettings> OnStructureUnlocked;
	public event Action<PlayerStructures, TowerSettings> OnTowerUpgradeUnlocked;
	public event Action<PlayerStructures> OnFasterFlyingEnabled;

	/// <summary>
	/// Returns the first active effect controller in dictionary order, or null if none is active or
	/// none has been created yet.
	/// </summary>
	public StructureInfluenceType? ShownInfluenceType
	{
		get
		{
			foreach (var pair in influenceEffectControllers)
			{
				if (pair.Value.active)
				{
					return pair.Key;
				}
			}
			return null;
		}
	}

	/// <summary>
	/// Stores the settings and the research manager, builds the two limit tables, sets both limits
	/// to level 0 and hooks the capacity research handlers. For new games only, it then creates the
	/// influence sets and effect controllers, unlocks the starting structures and sets up
	/// amplification counts and tower upgrades.
	/// </summary>
	public void Init(
		bool gameLoading,
		GameSettings gameSettings,
		ResearchManager researchManager,
		GamePlayerSettings.Difficulty difficulty,
		bool unlockStructures
	)
	{
		this.gameSettings = gameSettings;
		this.commonStructureSettings = gameSettings.structure;
		this.researchManager = researchManager;

		if (commonStructureSettings != null)
		{
			MaxFlyingStructuresLimitPerLevel = commonStructureSettings.maxFlyingStructuresLimitPerLevel;

			var energyPerLevel = new List<int>();
			// Reads the difficulty from GameLogic.instance, not from the difficulty parameter; the
			// parameter is only used for the non-legendary multiplier below.
			if (GameLogic.instance.difficulty == GamePlayerSettings.EDifficulty.Legendary)
			{
				var settings = gameSettings.player.LegendarySettings;
				foreach (var capacity in settings.EnergyCapacityPerLevel)
				{
					energyPerLevel.Add((int) capacity);
				}
			}
			else
			{
				// Each base limit is scaled by the difficulty's energy multiplier and rounded: 100
				// times 0.75 gives 75.
				foreach (var limit in commonStructureSettings.structuresCapacityLimitPerLevel)
				{
					energyPerLevel.Add(Mathf.RoundToInt(limit * difficulty.EnergyCapacity));
				}

			}
			StructuresCapacityLimitPerLevel = energyPerLevel;

			StructuresCapacityCloseToLimitTreshold = commonStructureSettings.structuresCapacityCloseToLimitTreshold;
		}
		else
		{
			// Without common settings each table has a single level of int.MaxValue. This makes
			// both limits effectively unbounded, and the upgrade and research paths cannot move
			// past level 0.
			MaxFlyingStructuresLimitPerLevel = new[] { int.MaxValue };
			StructuresCapacityLimitPerLevel = new[] { int.MaxValue };
		}

		MaxFlyingStructuresLimitLevel = 0;
		// ElementAt(0) throws on an empty table, so each per-level table needs at least one entry.
		MaxFlyingStructuresLimit = MaxFlyingStructuresLimitPerLevel.ElementAt(MaxFlyingStructuresLimitLevel);
		// Evaluates the reached flag against the new limit, raising its event if the flag differs
		// from the previous value.
		RefreshMaxFlyingStructuresLimitReached();
		StructuresCapacityLimitLevel = 0;
		StructuresCapacityLimit = StructuresCapacityLimitPerLevel.ElementAt(StructuresCapacityLimitLevel);
		// The last table entry is the limit at the highest research level.
		StructuresCapacityLimitOnMaxLevel = StructuresCapacityLimitPerLevel.Last();

		// Adds the research handlers on every Init call.
		InitReserachHandling();

		// Runs for both new and loaded games; for new games it runs a second time at the end of
		// this method, after structures and upgrades are unlocked.
		energy.Init(gameSettings.influences);

		// When loading, LoadGame supplies the influence sets and creates the effect controllers,
		// so they are not created here.
		if (!gameLoading)
		{
			foreach (StructureInfluenceType influenceType in Enum.GetValues(typeof(StructureInfluenceType)))
			{
				_influencingStructures.Add(influenceType, new HashSet<StructureController>());
				influenceEffectControllers.Add(influenceType, new PlayerStructuresInfluenceEffectController(this, influenceType));
			}

			if (unlockStructures)
			{
				// Only types whose settings are marked startUnlocked are unlocked here;
				// UnlockStructure then notifies the printing buildings that list them.
				InitUnlockedStructures(gameSettings.Structures());
			}

			InitPrintAmplifications();
			InitUnlockedTowerUpgrades(gameSettings.Towers());

			energy.Init(gameSettings.influences);
		}
	}

	/// <summary>
	/// The HQ is not added to _structures here; RegisterStructure does that separately. The old HQ
	/// is first taken out of the landed energy state if it is on the ground and alive, then removed
	/// as a source. The new HQ is added as the Main source. The changed event fires even when hq is
	/// null or unchanged.
	/// </summary>
	public void RegisterHQ(HQController hq)
	{
		if (this.hq != null)
		{
			if (this.hq.IsOnGround() && this.hq.IsAlive())
			{
				energy.SetEnergyRelayOrSourceNotLanded(this.hq);
			}
			energy.RemoveEnergySource(this.hq);
		}

		this.hq = hq;

		if (hq != null)
		{
			energy.AddEnergySource(hq, PlayerEnergy.EEnergySourceType.Main);
			if (hq.IsOnGround() && hq.IsAlive())
			{
				energy.SetEnergyRelayOrSourceLanded(hq);
			}
		}

		if (hqChanged != null)
		{
			hqChanged(this, hq);
		}
	}

	/// <summary>
	/// Called from DeregisterStructure only when the removed structure is the registered HQ; it
	/// removes the energy source and raises hqChanged with null.
	/// </summary>
	private void DeregisterHQ()
	{
		if (hq != null)
		{
			energy.RemoveEnergySource(hq);
		}

		hq = null;

		if (hqChanged != null)
		{
			hqChanged(this, hq);
		}
	}

	/// <summary>
	/// When printed is true, capacity is not added here because RegisterAddToPrintQueue already
	/// counted it and RegisterRemoveFromPrintQueue kept it. When printed is false, the structure's
	/// capacity is added now.
	/// </summary>
	public void RegisterStructure(StructureController structure, bool printed)
	{
		_structures.Add(structure);
		if (!printed)
		{
			StructuresCapacity += structure.structureSettings.structureCapacity;
		}

		// The HQ is excluded from the printed counters, the message, the sound and
		// OnStructurePrinted, but it is still counted in buildingsCount and type data.
		if (!(structure is HQController))
		{
			PrintedStructuresCount += 1;
		}

		if (structure is BuildingController)
		{
			if (!(structure is HQController))
			{
				PrintedBuildingsCount += 1;
			}
			buildingsCount += 1;
			// A newly registered Obliterator or Portal replaces any earlier reference, and
			// listeners are told of the new one.
			if (structure is ObliteratorController)
			{
				Obliterator = (ObliteratorController)structure;
				if (OnObliteratorChanged != null)
				{
					OnObliteratorChanged(Obliterator);
				}
			}
			else if (structure is PortalController)
			{
				Portal = (PortalController)structure;
				if (OnPortalChanged != null)
				{
					OnPortalChanged(this, Portal);
				}
			}
		}
		else if (structure is TowerController)
		{
			PrintedTowersCount += 1;
			this.towersCount += 1;
		}

		// Creates the type data if it does not exist yet; DeregisterStructure relies on this entry
		// being present.
		var structureTypeData = GetStructureTypeData(structure.structureSettings);
		structureTypeData.structures.Add(structure);

		var newStructures = structures;
		if (structuresStructureAdded != null)
		{
			// The index is Count - 1 because Add above appended the structure at the end.
			structuresStructureAdded(this, newStructures, structure, newStructures.Count - 1);
		}
		if (structuresChanged != null)
		{
			structuresChanged(this, newStructures);
		}

		if (structure.isEnergyRelay)
		{
			energy.AddEnergyRelay(structure);
		}

		if (!(structure is HQController))
		{
			// The structure's localized name replaces the placeholder in both the header and the
			// body text.
			GameLogic.instance.uiTipsonManager.FireAction(UITipsonManager.ETipsonAction.Happy);
			MessageManager.instance.AddMessage(
				I2.Loc.ScriptLocalization.Get("Alerts/StructureCompleteHeader").Replace("{[STRUCTURE]}", structure.settings.localizedName),
				I2.Loc.ScriptLocalization.Get("Alerts/StructureCompleteBody").Replace("{[STRUCTURE]}", structure.settings.localizedName),
				structure.gameObject,
				structure.settings.icon
			);
			
			AL.SoundManager.SoundManager.instance.PlaySoundEffect("voice.comments.printed.1");

			if (OnStructurePrinted != null)
			{
				OnStructurePrinted(this, structure);
			}
		}

		if (structure is PortalController && OnStellarBridgePrinted != null)
		{
			OnStellarBridgePrinted();
		}

		// Achievement amounts are updated on registration only; deregistration does not update
		// them.
		UpdateAchievement(structure);
	}

	/// <summary>
	/// Structures not in _structures are ignored, so a second call for the same structure does
	/// nothing. Capacity is subtracted for every removed structure, while RegisterStructure adds it
	/// only when printed is false.
	/// </summary>
	public void DeregisterStructure(StructureController structure)
	{
		var structureIndex = _structures.IndexOf(structure);

		if (structureIndex >= 0)
		{
			var stellarBridgeLost = false;

			_structures.RemoveAt(structureIndex);
			StructuresCapacity -= structure.structureSettings.structureCapacity;
			StructuresLostCount += 1;

			if (structure is BuildingController)
			{
				buildingsCount -= 1;
				BuildingsLostCount += 1;

				// Both the type and the identity are checked, so removing a structure that is not
				// the current HQ, Obliterator or Portal leaves that reference in place.
				if ((structure is HQController) && structure == hq)
				{
					DeregisterHQ();
				}
				else if ((structure is ObliteratorController) && structure == Obliterator)
				{
					Obliterator = null;
					if (OnObliteratorChanged != null)
					{
						OnObliteratorChanged(Obliterator);
					}
				}
				else if ((structure is PortalController) && structure == Portal)
				{
					Portal = null;
					if (OnPortalChanged != null)
					{
						OnPortalChanged(this, Portal);
					}
					stellarBridgeLost = true;
				}
			}
			else if (structure is TowerController)
			{
				towersCount -= 1;
				TowersLostCount += 1;
			}

			// The indexer throws if no entry exists; RegisterStructure always creates one before a
			// structure can reach this point.
			var structureTypeData = _structureTypeDataBySettings[structure.structureSettings];
			structureTypeData.structures.Remove(structure);
			structureTypeData.structuresLostCount += 1;

			var newStructures = structures;
			if (structuresStructureRemoved != null)
			{
				// The index is the structure's position before removal, matching the list as it
				// was when the removal was made.
				structuresStructureRemoved(this, newStructures, structure, structureIndex);
			}
			if (structuresChanged != null)
			{
				structuresChanged(this, newStructures);
			}

			if (structure.isEnergyRelay)
			{
				energy.RemoveEnergyRelay(structure);
			}
			if (OnStructureLost != null)
			{
				OnStructureLost(this, structure);
			}

			if (stellarBridgeLost && OnStellarBridgeLost != null)
			{
				OnStellarBridgeLost();
			}
		}
	}

	/// <summary>
	/// The center update uses mean_n = ((n - 1) * mean_(n-1) + p) / n. For example, a center of
	/// (2,0) with one structure, plus a new one located at (4,2), gives (1*(2,0) + (4,2)) / 2 =
	/// (3,1). A structure registered twice is counted twice.
	/// </summary>
	public void RegisterLandedStructure(StructureController structure)
	{
		_landedStructures.Add(structure);

		if (structure.isEnergyRelay || structure.isEnergySource)
		{
			energy.SetEnergyRelayOrSourceLanded(structure);
		}

		var landedStructureCount = _landedStructures.Count;
		var currentLandedStructuresRelativeCenter = (landedStructureCount - 1) * CenterOfLandedStructures;
		var newLandedStructuresRelativeCenter = currentLandedStructuresRelativeCenter + (Vector2)UnitLocator.Location(structure.transform.position);
		CenterOfLandedStructures = newLandedStructuresRelativeCenter / landedStructureCount;

		var newLandedStructures = landedStructures;
		if (landedStructuresStructureAdded != null)
		{
			landedStructuresStructureAdded(this, newLandedStructures, structure, newLandedStructures.Count - 1);
		}
		if (landedStructuresChanged != null)
		{
			landedStructuresChanged(this, newLandedStructures);
		}
	}

	/// <summary>
	/// Inverts the running mean. With a center of (3,1) over two structures, removing the one at
	/// (4,2) gives (2*(3,1) - (4,2)) / 1 = (2,0). The position is read now, so the result matches
	/// the remaining structures only if the removed one has not moved since it landed.
	/// </summary>
	public void DeregisterLandedStructure(StructureController structure)
	{
		var structureIndex = _landedStructures.IndexOf(structure);
		if (structureIndex >= 0)
		{
			_landedStructures.RemoveAt(structureIndex);

			if (structure.isEnergyRelay || structure.isEnergySource)
			{
				energy.SetEnergyRelayOrSourceNotLanded(structure);
			}

			var landedStructureCount = _landedStructures.Count;
			if (landedStructures.Count > 0)
			{
				var landedStructureCountBeforeRemove = landedStructureCount + 1;
				var currentLandedStructuresRelativeCenter = landedStructureCountBeforeRemove * CenterOfLandedStructures;
				var newLandedStructuresRelativeCenter = currentLandedStructuresRelativeCenter - (Vector2)UnitLocator.Location(structure.transform.position);
				CenterOfLandedStructures = newLandedStructuresRelativeCenter / landedStructureCount;
			}
			else
			{
				// With no landed structures left, the center resets to zero instead of dividing by
				// a count of 0.
				CenterOfLandedStructures = Vector3.zero;
			}

			var newLandedStructures = landedStructures;
			if (landedStructuresStructureRemoved != null)
			{
				landedStructuresStructureRemoved(this, newLandedStructures, structure, structureIndex);
			}
			if (landedStructuresChanged != null)
			{
				landedStructuresChanged(this, newLandedStructures);
			}
		}
	}

	public void RegisterFlyingStructure(StructureController structure)
	{
		_flyingStructures.Add(structure);

		var newFlyingStructures = flyingStructures;
		if (flyingStructuresStructureAdded != null)
		{
			flyingStructuresStructureAdded(this, newFlyingStructures, structure, newFlyingStructures.Count - 1);
		}
		if (flyingStructuresChanged != null)
		{
			flyingStructuresChanged(this, newFlyingStructures);
		}

		// Adding a flying structure can make the count reach the limit, which raises
		// OnMaxFlyingStructuresLimitReachedChanged.
		this.RefreshMaxFlyingStructuresLimitReached();
	}

	public void DeregisterFlyingStructure(StructureController structure)
	{
		var structureIndex = _flyingStructures.IndexOf(structure);
		if (structureIndex >= 0)
		{
			_flyingStructures.RemoveAt(structureIndex);

			var newFlyingStructures = flyingStructures;
			if (flyingStructuresStructureRemoved != null)
			{
				flyingStructuresStructureRemoved(this, newFlyingStructures, structure, structureIndex);
			}
			if (flyingStructuresChanged != null)
			{
				flyingStructuresChanged(this, newFlyingStructures);
			}

			this.RefreshMaxFlyingStructuresLimitReached();
		}
	}

	/// <summary>
	/// Returns the type's own list, not a copy, so changing it by register or deregister calls
	/// while enumerating throws InvalidOperationException.
	/// </summary>
	public IEnumerable<StructureController> Structures(StructureSettings structureSettings)
	{
		StructureTypeData structureTypeData = null;
		if (_structureTypeDataBySettings.TryGetValue(structureSettings, out structureTypeData))
		{
			return structureTypeData.structures;
		}
		return IEnumerableExtensions.Empty<StructureController>();
	}

	public int StructuresCount(StructureSettings structureSettings)
	{
		StructureTypeData structureTypeData = null;
		if (_structureTypeDataBySettings.TryGetValue(structureSettings, out structureTypeData))
		{
			return structureTypeData.structures.Count;
		}
		return 0;
	}

	/// <summary>
	/// A structure with several influence types appears once for each type it influences.
	/// </summary>
	public IEnumerable<StructureController> InfluencingStructures()
	{
		return _influencingStructures.SelectMany(pair => pair.Value);
	}

	public IEnumerable<StructureController> InfluencingStructuresWithType(StructureInfluenceType type)
	{
		HashSet<StructureController> influencingStructures;
		if (_influencingStructures.TryGetValue(type, out influencingStructures))
		{
			return influencingStructures;
		}
		return IEnumerableExtensions.Empty<StructureController>();
	}

	/// <summary>
	/// HashSet.Add ignores duplicates, but the added event still fires for each influence entry on
	/// every call.
	/// </summary>
	public void RegisterInfluencingStructure(StructureController structure)
	{
		foreach (var influenceOut in structure.influencesOut)
		{
			var type = influenceOut.type;
			_influencingStructures[type].Add(structure);
			if (influencingStructuresStructureAdded != null)
			{
				influencingStructuresStructureAdded(this, type, structure);
			}
		}

		if (structure.isEnergyRelay || structure.isEnergySource)
		{
			energy.SetEnergyRelayOrSourceInfluencing(structure);
		}
	}

	public void DeregisterInfluencingStructure(StructureController structure)
	{
		foreach (var influenceOut in structure.influencesOut)
		{
			var type = influenceOut.type;
			_influencingStructures[type].Remove(structure);
			if (influencingStructuresStructureRemoved != null)
			{
				influencingStructuresStructureRemoved(this, type, structure);
			}
		}

		if (structure.isEnergyRelay || structure.isEnergySource)
		{
			energy.SetEnergyRelayOrSourceNotInfluencing(structure);
		}
	}

	public int GetStructuresCount(StructureSettings structureSettings)
	{
		StructureTypeData structureTypeData;
		if (_structureTypeDataBySettings.TryGetValue(structureSettings, out structureTypeData))
		{
			return structureTypeData.structures.Count;
		}
		return 0;
	}

	/// <summary>
	/// Counts the structures of this type whose isOperational is true at the time of the call; a
	/// type with no data counts 0.
	/// </summary>
	public int GetOperationalStructuresCount(StructureSettings structureSettings)
	{
		StructureTypeData structureTypeData;
		if (_structureTypeDataBySettings.TryGetValue(structureSettings, out structureTypeData))
		{
			var operationalStructuresCount = 0;

			foreach (var structure in structureTypeData.structures)
			{
				if (structure.isOperational)
				{
					operationalStructuresCount += 1;
				}
			}

			return operationalStructuresCount;
		}
		return 0;
	}

	public int GetStructuresLostCount(StructureSettings structureSettings)
	{
		StructureTypeData structureTypeData;
		if (_structureTypeDataBySettings.TryGetValue(structureSettings, out structureTypeData))
		{
			return structureTypeData.structuresLostCount;
		}
		return 0;
	}

	/// <summary>
	/// Counts existing structures plus those still queued: 2 standing and 1 queued gives 3.
	/// </summary>
	public int GetStructuresWithQueuedForPrintCount(StructureSettings structureSettings)
	{
		StructureTypeData structureTypeData;
		if (_structureTypeDataBySettings.TryGetValue(structureSettings, out structureTypeData))
		{
			return structureTypeData.structures.Count + structureTypeData.queuedForPrintCount;
		}
		return 0;
	}

	/// <summary>
	/// Cycles through structures of the same type in list order and wraps at the end: with 3
	/// structures, the one at index 2 yields index 0. It returns null if the type or the structure
	/// is not found, and a single structure returns itself.
	/// </summary>
	public StructureController GetNextStructure(StructureController Structure)
	{
		StructureTypeData structureTypeData;
		if (_structureTypeDataBySettings.TryGetValue(Structure.structureSettings, out structureTypeData))
		{
			for (int i = 0; i < structureTypeData.structures.Count; i++)
			{
				if (structureTypeData.structures[i] == Structure)
				{
					var nextIndex = (i + 1) % structureTypeData.structures.Count;
					return structureTypeData.structures[nextIndex];
				}
			}
		}

		return null;
	}

	public StructureController GetPreviousStructure(StructureController CurrentStructure)
	{
		StructureTypeData structureTypeData;
		if (_structureTypeDataBySettings.TryGetValue(CurrentStructure.structureSettings, out structureTypeData))
		{
			for (int i = 0; i < structureTypeData.structures.Count; i++)
			{
				if (structureTypeData.structures[i] == CurrentStructure)
				{
					// In C# the remainder keeps the sign of the dividend, so i = 0 with 3
					// structures gives -1, and adding Count makes it 2.
					var prevIndex = (i - 1) % structureTypeData.structures.Count;
					if (prevIndex < 0)
					{
						prevIndex += structureTypeData.structures.Count;
					}

					return structureTypeData.structures[prevIndex];
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns null only when nothing is flying; a structure that is not flying, or a null
	/// argument, yields the first flying structure.
	/// </summary>
	public StructureController GetNextFlyingStructure(StructureController CurrentStructure)
	{
		if (_flyingStructures.Count == 0)
		{
			return null;
		}

		for (int i = 0; i < _flyingStructures.Count; i++)
		{
			if (_flyingStructures[i] == CurrentStructure)
			{
				var nextIndex = (i + 1) % _flyingStructures.Count;
				return _flyingStructures[nextIndex];
			}
		}

		return _flyingStructures[0];
	}

	/// <summary>
	/// Sets the storm's flag before raising the event, so handlers can read it.
	/// </summary>
	public void NotifyDamageFromStorm()
	{
		GameLogic.instance.ElectricStorm.WasStructureDamagedByStorm = true;
		if (OnStructureDamagedByStorm != null)
		{
			OnStructureDamagedByStorm();
		}
	}

	public void RegisterDamagedStructure(StructureController structure)
	{
		_damagedStructuresList.Add(structure);

		if (OnDamagedStructuresChanged != null)
		{
			OnDamagedStructuresChanged(this._damagedStructuresList);
		}
	}

	public void DeregisterDamagedStructure(StructureController structure)
	{
		// Raises the changed event only when the structure was actually in the list.
		if (!_damagedStructuresList.Remove(structure))
		{
			return;
		}
		if (OnDamagedStructuresChanged != null)
		{
			OnDamagedStructuresChanged(this._damagedStructuresList);
		}
	}

	#region VisibleStructures

	/// <summary>
	/// Visibility changes are queued here and applied on the next UpdateVisibleStructures call or
	/// visibleStructures read.
	/// </summary>
	public void RegisterVisibleStructure(StructureController structure)
	{
		_becameInvisibleStructures.Remove(structure);
		_becameVisibleStructures.Add(structure);
	}

	public void DeregisterVisibleStructure(StructureController structure)
	{
		_becameVisibleStructures.Remove(structure);
		_becameInvisibleStructures.Add(structure);
	}

	/// <summary>
	/// Removals are applied before additions. Removal copies every still-visible structure into the
	/// spare buffer and swaps the lists and their wrappers. The old list is then cleared, so a
	/// wrapper obtained before the swap now views an empty buffer; read visibleStructures again
	/// instead of keeping that wrapper. Additions are appended in HashSet order without checking
	/// the current list.
	/// </summary>
	public void UpdateVisibleStructures()
	{
		if (0 < _becameInvisibleStructures.Count) // remove
		{
			for (int i = 0; i < _visibleStructures.Count; i++)
			{
				var structure = _visibleStructures[i];
				if (!_becameInvisibleStructures.Contains(structure))
				{
					_visibleStructuresDoubleBuffer.Add(structure);
				}
			}
			_becameInvisibleStructures.Clear();

			var buffer = _visibleStructures;
			_visibleStructures = _visibleStructuresDoubleBuffer;
			_visibleStructuresDoubleBuffer = buffer;
			_visibleStructuresDoubleBuffer.Clear();

			var bufferReadOnly = _visibleStructuresReadOnly;
			_visibleStructuresReadOnly = _visibleStructuresDoubleBufferReadOnly;
			_visibleStructuresDoubleBufferReadOnly = bufferReadOnly;
		}

		if (0 < _becameVisibleStructures.Count) // add
		{
			_visibleStructures.AddRange(_becameVisibleStructures);
			_becameVisibleStructures.Clear();
		}
	}

	#endregion

	/// <summary>
	/// One-shot: later calls do nothing and raise no further events.
	/// </summary>
	public void UpgradeFlyingSpeed()
	{
		if (!fasterFlyingEnabled)
		{
			fasterFlyingEnabled = true;
			if (OnFasterFlyingEnabled != null)
			{
				OnFasterFlyingEnabled(this);
			}
		}
	}

	/// <summary>
	/// Moves up one table level if one remains. With a table of [3,5,8], level 0 moves to 1 and the
	/// limit becomes 5; at level 2 the call does nothing.
	/// </summary>
	public void UpgradeMaxFlyingStructuresLimit()
	{
		if (MaxFlyingStructuresLimitLevel < MaxFlyingStructuresLimitPerLevel.Count() - 1)
		{
			MaxFlyingStructuresLimitLevel += 1;
			MaxFlyingStructuresLimit = commonStructureSettings.maxFlyingStructuresLimitPerLevel.ElementAt(MaxFlyingStructuresLimitLevel);

			if (OnMaxFlyingStructuresLimitLevelChanged != null)
			{
				OnMaxFlyingStructuresLimitLevelChanged(this, MaxFlyingStructuresLimitLevel);
			}

			if (OnMaxFlyingStructuresLimitChanged != null)
			{
				OnMaxFlyingStructuresLimitChanged(this, MaxFlyingStructuresLimit);
			}

			RefreshMaxFlyingStructuresLimitReached();
		}
	}

	/// <summary>
	/// The limit counts as reached when the flying count is at or above it: with a limit of 3 and 3
	/// flying, the flag is true. The event fires only when the flag flips.
	/// </summary>
	private void RefreshMaxFlyingStructuresLimitReached()
	{
		var newMaxFlyingStructuresLimitReached = MaxFlyingStructuresLimit <= _flyingStructures.Count;
		if (newMaxFlyingStructuresLimitReached != MaxFlyingStructuresLimitReached)
		{
			MaxFlyingStructuresLimitReached = newMaxFlyingStructuresLimitReached;

			if (OnMaxFlyingStructuresLimitReachedChanged != null)
			{
				OnMaxFlyingStructuresLimitReachedChanged(this, newMaxFlyingStructuresLimitReached);
			}
		}
	}

	private bool _overrideCanPrintAll;
	/// <summary>
	/// Changing the value re-notifies every printing building's printable list; setting the same
	/// value raises nothing.
	/// </summary>
	public bool OverrideCanPrintAll
	{
		get
		{
			return _overrideCanPrintAll;
		}
		set
		{
			if (_overrideCanPrintAll != value)
			{
				_overrideCanPrintAll = value;
				foreach (var data in _printStructures)
				{
					NotifyPrintableStructuresChanged(data);
				}
			}
		}
	}

	public const float FAST_PRINT_TIME = 2f;
	public bool fastMissileBuildTime;
	public bool UseFastPrintTime { get; set; }
	public const float FAST_PORTAL_PART_CONSTRUCTION_TIME = 2f;
	public bool UseFastPortalPartConstructionTime { get; set; }

	public event Action<PlayerStructures, BuildingWithPrintingSettings, IEnumerable<IStructureTypePrintData>> OnPrintableStructuresChanged;

	/// <summary>
	/// Operational amplification count per type. InitPrintAmplifications adds a 0 entry for every
	/// type except None, and ModifyPrintAmplifications changes it.
	/// </summary>
	private Dictionary<ETechCenterAmplification, int> _printAmplifications = new Dictionary<ETechCenterAmplification, int>();
	public Dictionary<ETechCenterAmplification, int> operationalPrintAmplifications
	{
		get
		{
			return _printAmplifications;
		}
	}
	/// <summary>
	/// Deployed count per amplification type, kept separately from the operational count and
	/// changed only by the deploy register calls.
	/// </summary>
	public Dictionary<ETechCenterAmplification, int> deployedPrintAmplifications { get; private set; }
	/// <summary>
	/// These are public delegate fields, not events, so outside code can assign or invoke them
	/// directly.
	/// </summary>
	public Action<
		PlayerStructures,
		Dictionary<ETechCenterAmplification, int>
	> OnOperationalPrintAmplificationsChanged;
	public Action<
		PlayerStructures,
		Dictionary<ETechCenterAmplification, int>
	> OnDeployedPrintAmplificationsChanged;

	/// <summary>
	/// Lazy filter over the type data whose settings describe a printing building; it only finds
	/// types that already have an entry.
	/// </summary>
	private IEnumerable<StructureTypeData> _printStructures
	{
		get
		{
			return _structureTypeDataBySettings
				.Values
				.Where(x => x.structureSettings is BuildingWithPrintingSettings);
		}
	}


	/// <summary>
	/// Creates the type data if it is missing. The first unlock raises OnStructureUnlocked and
	/// re-notifies each printing building that can print this type; later calls do nothing.
	/// </summary>
	public void UnlockStructure(StructureSettings structureSettings)
	{
		var structureTypeData = GetStructureTypeData(structureSettings);

		if (!structureTypeData.unlocked)
		{
			structureTypeData.unlocked = true;

			if (OnStructureUnlocked != null)
			{
				OnStructureUnlocked(this, structureSettings);
			}

			foreach (var data in _printStructures)
			{
				if (data.printableStructures.Contains(structureTypeData))
				{
					NotifyPrintableStructuresChanged(data);
				}
			}
		}
	}

	public bool IsStructureUnlocked(StructureSettings structureSettings)
	{
		StructureTypeData structureTypeData = null;
		return _structureTypeDataBySettings.TryGetValue(structureSettings, out structureTypeData) && structureTypeData.unlocked;
	}

	public IStructureTypePrintData GetPrintableStructure(EStructure structureType)
	{
		return GetPrintableStructure(gameSettings.Structure(structureType));
	}

	/// <summary>
	/// Returns the internal type data through the interface, or null when the settings are null or
	/// have no entry yet.
	/// </summary>
	public IStructureTypePrintData GetPrintableStructure(StructureSettings structureSettings)
	{
		StructureTypeData structureTypeData = null;
		if (structureSettings != null)
		{
			_structureTypeDataBySettings.TryGetValue(structureSettings, out structureTypeData);
		}

		return structureTypeData;
	}

	public IEnumerable<IStructureTypePrintData> GetPrintableStructures(BuildingWithPrintingSettings structureSettings)
	{
		StructureTypeData structureTypeData = null;
		if (_structureTypeDataBySettings.TryGetValue(structureSettings, out structureTypeData))
		{
			return structureTypeData.printableStructures.Cast<IStructureTypePrintData>();
		}

		return IEnumerableExtensions.Empty<IStructureTypePrintData>();
	}

	/// <summary>
	/// Lists every unlocked type that has type data, except Mothership, in dictionary order.
	/// </summary>
	public IEnumerable<IStructureTypePrintData> GetPrintableStructures()
	{
		return _structureTypeDataBySettings
			.Values
			.Where(x => x.unlocked && x.structureSettings.StructureType != EStructure.Mothership)
			.Cast<IStructureTypePrintData>();
	}

	/// <summary>
	/// For example, with capacity 90 and a limit of 100, adding 10 returns true and adding 11
	/// returns false.
	/// </summary>
	public bool CanAddToStructuresCapacity(int capacity)
	{
		return StructuresCapacity + capacity <= StructuresCapacityLimit;
	}

	/// <summary>
	/// Reserves the capacity when the item is queued. The tower check comes first; a settings type
	/// that is neither a tower nor a building only changes the queue count and the capacity.
	/// </summary>
	public void RegisterAddToPrintQueue(StructureSettings structureSettings)
	{
		var structureTypeData = GetStructureTypeData(structureSettings);
		structureTypeData.queuedForPrintCount += 1;
		if (structureSettings is TowerSettings)
		{
			_towersPrinting += 1;
		}
		else if (structureSettings is BuildingSettings)
		{
			_buildingsPrinting += 1;
		}

		StructuresCapacity += structureSettings.structureCapacity;
	}

	/// <summary>
	/// Pairs with RegisterAddToPrintQueue. A cancelled item (printed is false) gives its capacity
	/// back. A printed item keeps it, and RegisterStructure with printed set to true does not add
	/// it again, so the capacity is counted once.
	/// </summary>
	public void RegisterRemoveFromPrintQueue(StructureSettings structureSettings, bool printed)
	{
		var structureTypeData = GetStructureTypeData(structureSettings);
		structureTypeData.queuedForPrintCount -= 1;
		if (structureSettings is TowerSettings)
		{
			_towersPrinting -= 1;
		}
		else if (structureSettings is BuildingSettings)
		{
			_buildingsPrinting -= 1;
		}

		if (!printed)
		{
			StructuresCapacity -= structureSettings.structureCapacity;
		}
	}

	/// <summary>
	/// The indexer needs the entries added by InitPrintAmplifications or restored by LoadGame; None
	/// is ignored.
	/// </summary>
	public void RegisterPrintAmplificationDeploy(ETechCenterAmplification amp)
	{
		if (amp != ETechCenterAmplification.None)
		{
			deployedPrintAmplifications[amp] += 1;
			if (OnDeployedPrintAmplificationsChanged != null)
			{
				OnDeployedPrintAmplificationsChanged(this, deployedPrintAmplifications);
			}
		}
	}

	public void DeregisterPrintAmplificationDeploy(ETechCenterAmplification amp)
	{
		if (amp != ETechCenterAmplification.None)
		{
			deployedPrintAmplifications[amp] -= 1;
			if (OnDeployedPrintAmplificationsChanged != null)
			{
				OnDeployedPrintAmplificationsChanged(this, deployedPrintAmplifications);
			}
		}
	}

	public void RegisterPrintAmplification(ETechCenterAmplification amp)
	{
		ModifyPrintAmplifications(amp, 1);
	}

	public void DeregisterPrintAmplification(ETechCenterAmplification amp)
	{
		ModifyPrintAmplifications(amp, -1);
	}

	/// <summary>
	/// Public overload that unlocks every startUnlocked type from the stored game settings, so Init
	/// must have run first.
	/// </summary>
	public void InitUnlockedStructures()
	{
		InitUnlockedStructures(gameSettings.Structures());
	}

	private void InitUnlockedStructures(IEnumerable<StructureSettings> structuresSettings)
	{
		foreach (var structureSettings in structuresSettings)
		{
			if (structureSettings.startUnlocked)
			{
				UnlockStructure(structureSettings);
			}
		}
	}

	/// <summary>
	/// Adds a zero count for every amplification type except None to both dictionaries. Called only
	/// for new games.
	/// </summary>
	private void InitPrintAmplifications()
	{
		deployedPrintAmplifications = new Dictionary<ETechCenterAmplification, int>();

		foreach (ETechCenterAmplification amp in Enum.GetValues(typeof(ETechCenterAmplification)))
		{
			if (amp != ETechCenterAmplification.None)
			{
				_printAmplifications.Add(amp, 0);
				deployedPrintAmplifications.Add(amp, 0);
			}
		}
	}

	/// <summary>
	/// Always raises the operational event. Presence is recomputed only when the new count is 0 or
	/// 1. From 0, a +1 gives 1 and sets amplificationPresent to true for the types that require
	/// this amplification; another +1 gives 2 and skips the recomputation. Going back down, 2 to 1
	/// recomputes and re-notifies even though presence stays true, and 1 to 0 sets it false.
	/// </summary>
	private void ModifyPrintAmplifications(ETechCenterAmplification amp, int amount)
	{
		if (amp != ETechCenterAmplification.None && amount != 0)
		{
			_printAmplifications[amp] += amount;
			var currentAmount = _printAmplifications[amp];

			if (OnOperationalPrintAmplificationsChanged != null)
			{
				OnOperationalPrintAmplificationsChanged(this, operationalPrintAmplifications);
			}

			if (currentAmount == 0 || currentAmount == 1)
			{
				var changedTypes = new HashSet<StructureTypeData>();

				foreach (var structureTypeData in _structureTypeDataBySettings.Values)
				{
					if (structureTypeData.amplificationNeeded && structureTypeData.structureSettings.RequireAmplification == amp)
					{
						structureTypeData.amplificationPresent = 0 < currentAmount;
						changedTypes.Add(structureTypeData);
					}
				}

				foreach (var data in _printStructures)
				{
					bool IsChanged(StructureTypeData x) => changedTypes.Contains(x);

					// Notifies only the printing buildings whose printable list includes a type
					// whose presence was just recomputed.
					if (data.printableStructures.Any(IsChanged))
					{
						NotifyPrintableStructuresChanged(data);
					}
				}
			}
		}
	}

	public void NotifyPrintableStructuresChangedForAll()
	{
		foreach (var data in _printStructures)
		{
			if (data.structureSettings is BuildingWithPrintingSettings)
			{
				if (OnPrintableStructuresChanged != null)
				{
					OnPrintableStructuresChanged(this, data.structureSettings as BuildingWithPrintingSettings, data.printableStructures.Cast<IStructureTypePrintData>());
				}
			}
		}
	}

	private void NotifyPrintableStructuresChanged(StructureTypeData printStructureTypeData)
	{
		if (OnPrintableStructuresChanged != null)
		{
			OnPrintableStructuresChanged(this, printStructureTypeData.structureSettings as BuildingWithPrintingSettings, printStructureTypeData.printableStructures.Cast<IStructureTypePrintData>());
		}
	}

	/// <summary>
	/// Iterates from the end, so indices stay valid if a removal shrinks _structures. The
	/// registered HQ is kept.
	/// </summary>
	public void RemoveAllStructures()
	{
		for (int i = structuresCount - 1; i >= 0; i--)
		{
			if (_structures[i] != hq)
			{
				_structures[i].RemoveFromTheGame();
			}
		}
	}

	/// <summary>
	/// The first unlock sets the flag and raises OnTowerUpgradeUnlocked; repeat calls do nothing.
	/// </summary>
	public void UnlockTowerUpgrade(TowerSettings towerSettings)
	{
		var structureTypeData = GetStructureTypeData(towerSettings);

		if (!structureTypeData.towerUpgradeUnlocked)
		{
			structureTypeData.towerUpgradeUnlocked = true;

			if (OnTowerUpgradeUnlocked != null)
			{
				OnTowerUpgradeUnlocked(this, towerSettings);
			}
		}
	}

	public bool IsTowerUpgradeUnlocked(TowerSettings towerSettings)
	{
		if (towerSettings == null)
		{
			return false;
		}

		StructureTypeData structureTypeData = null;
		return _structureTypeDataBySettings.TryGetValue(towerSettings, out structureTypeData) && structureTypeData.towerUpgradeUnlocked;
	}

	public bool IsTowerUpgradeUnlocked(EStructure structureType)
	{
		// For settings that are not TowerSettings, the as-cast yields null and the overload
		// returns false.
		return IsTowerUpgradeUnlocked(gameSettings.Structure(structureType) as TowerSettings);
	}

	private void InitUnlockedTowerUpgrades(IEnumerable<TowerSettings> towersSettings)
	{
		foreach (var towerSettings in towersSettings)
		{
			if (towerSettings.startTowerUpgradeUnlocked)
			{
				UnlockTowerUpgrade(towerSettings);
			}
		}
	}

	/// <summary>
	/// The controller dictionary is filled by Init for new games and by LoadGame for loaded ones;
	/// an unknown type throws. The Energy type also shows the energy connections.
	/// </summary>
	public void ShowInfluence(StructureInfluenceType type)
	{
		influenceEffectControllers[type].Enable();
		if (type == StructureInfluenceType.Energy)
		{
			ShowEnergyConnections();
		}
	}

	public void HideInfluence(StructureInfluenceType type)
	{
		influenceEffectControllers[type].Disable();
		if (type == StructureInfluenceType.Energy)
		{
			HideEnergyConnections();
		}
	}

	private Dictionary<StructureInfluenceType, PlayerStructuresInfluenceEffectController>
		influenceEffectControllers = new Dictionary<StructureInfluenceType, PlayerStructuresInfluenceEffectController>();

	/// <summary>
	/// Ignores structures that are not energy sources. Other sources are added with type Other and
	/// marked landed only if they are on the ground and alive, mirroring RegisterHQ.
	/// </summary>
	public void RegisterEnergySource(StructureController structure)
	{
		if (structure.isEnergySource)
		{
			energy.AddEnergySource(structure, PlayerEnergy.EEnergySourceType.Other);
			if (structure.IsOnGround() && structure.IsAlive())
			{
				energy.SetEnergyRelayOrSourceLanded(structure);
			}
		}
	}

	/// <summary>
	/// Clears the landed state before removing the source, in the reverse order of
	/// RegisterEnergySource.
	/// </summary>
	public void DeregisterEnergySource(StructureController structure)
	{
		if (structure.isEnergySource)
		{
			if (structure.IsOnGround() && structure.IsAlive())
			{
				energy.SetEnergyRelayOrSourceNotLanded(structure);
			}
			energy.RemoveEnergySource(structure);
		}
	}

	public void ShowEnergyConnections()
	{
		energy.ShowConnections();
	}

	public void HideEnergyConnections()
	{
		energy.HideConnections();
	}

	public void UpdateAttackWarningManagers(float deltaTime)
	{
		_PlayerAttackWarningManager.Update(deltaTime);
	}

	public void RegisterAttackWarningManager(StructureController structure)
	{
		_PlayerAttackWarningManager.RegisterProducer(structure);
	}

	public void DeregisterAttackWarningManager(StructureController structure)
	{
		_PlayerAttackWarningManager.DeregisterProducer(structure);
	}
	
	
	/// <summary>
	/// ManifestColony receives the total structure count, the HQ included. Building types in the
	/// listed five set ThePeoplesChampion to how many of the named building settings have at least
	/// one standing structure, from 0 to 5. Towers set the third achievement to the number of tower
	/// types with at least one structure.
	/// </summary>
	void UpdateAchievement(StructureController Structure)
    {
	    AchievementManager.instance.SetAmount(EAchievement.ManifestColony, structuresCount); 
	    
	    if (Structure.IsBuilding())
	    {
		    int res = 0;
		    switch (Structure.structureSettings.StructureType)
		    {
			    case EStructure.Educator:
			    case EStructure.Relaxyfier:
			    case EStructure.Healthshack:
			    case EStructure.Sanctum:
			    case EStructure.GunkVat:
				    // Counts how many of these five building types have at least one standing
				    // structure.
				    if (GetStructuresCount(GameLogic.instance.gameSettings.Building("Hospital")) > 0)
					    res++;
				    if (GetStructuresCount(GameLogic.instance.gameSettings.Building("Education")) > 0)
					    res++;
				    if (GetStructuresCount(GameLogic.instance.gameSettings.Building("Entertainment")) > 0)
					    res++;
				    if (GetStructuresCount(GameLogic.instance.gameSettings.Building("Temple")) > 0)
					    res++;
				    if (GetStructuresCount(GameLogic.instance.gameSettings.Building("Waste")) > 0)
					    res++;
						
				    AchievementManager.instance.SetAmount(EAchievement.ThePeoplesChampion, res);
				    break;
			    default:
				    break;
		    }
	    }
	    else if (Structure.IsTower())
	    {
		    int res = 0;
		    foreach (var t in GameLogic.instance.gameSettings.Towers())
		    {
			    // Tower types with no type data yet count as none standing.
			    if (_structureTypeDataBySettings.ContainsKey(t) && _structureTypeDataBySettings[t].structures.Count > 0)
				    res++;
		    }
		    AchievementManager.instance.SetAmount(EAchievement.TheBestDefenseIsAGoodDefense, res);
	    }
    }

	/// <summary>
	/// On a miss, the new type data is built before it is added. For a printing building, its
	/// constructor creates entries for every type the building can print first.
	/// </summary>
	private StructureTypeData GetStructureTypeData(StructureSettings structureSettings)
	{
		StructureTypeData structureTypeData;
		if (!_structureTypeDataBySettings.TryGetValue(structureSettings, out structureTypeData))
		{
			structureTypeData = new StructureTypeData(this, structureSettings);
			_structureTypeDataBySettings.Add(structureSettings, structureTypeData);
		}
		return structureTypeData;
	}

	/// <summary>
	/// Per-settings record of the type's structures, losses, queue count and unlock flags, exposed
	/// to print code through IStructureTypePrintData and saved as a unit.
	/// </summary>
	private class StructureTypeData : IStructureTypePrintData, ISaveLoad
	{
		public List<StructureController> structures = new List<StructureController>();
		public int structuresLostCount;
		public int queuedForPrintCount;
		public bool towerUpgradeUnlocked;

		private List<StructureTypeData> _printableStructuresList;

		/// <summary>
		/// Leaves structureSettings and the printable list unset until LoadGame and
		/// SetPrintableStructures fill them.
		/// </summary>
		public StructureTypeData()
		{
		}

		public StructureTypeData(PlayerStructures playerStructures, StructureSettings structureSettings)
		{
			this.structureSettings = structureSettings;
			SetPrintableStructures(playerStructures);
		}

		public StructureSettings structureSettings { get; private set; }
		public bool unlocked { get; set; }
		public bool amplificationPresent { get; set; } // per ETechCenterAmplification
		public bool amplificationNeeded
		{
			get
			{
				return structureSettings.RequireAmplification != ETechCenterAmplification.None;
			}
		}
		public bool canPrint
		{
			get
			{
				// Printable when the type is unlocked and either needs no amplification or has one
				// present; for example, a type requiring an amplification with
				// amplificationPresent false returns false.
				return structureSettings != null && unlocked && (!amplificationNeeded || amplificationPresent);
			}
		}
		public bool canPrintWhenIgnoringAmplification
		{
			get
			{
				return structureSettings != null && unlocked;
			}
		}

		public int uiPrintIndex
		{
			get
			{
				return structureSettings.uiPrintIndex;
			}
		}
		public bool uiPrintEntrySeen { get; set; }

		/// <summary>
		/// Empty for types that are not printing buildings or whose list has not been built yet.
		/// </summary>
		public IEnumerable<StructureTypeData> printableStructures
		{
			get
			{
				if (_printableStructuresList != null)
				{
					return _printableStructuresList;
				}
				return IEnumerableExtensions.Empty<StructureTypeData>();
			}
		}

		/// <summary>
		/// Resolves each available structure setting to its type data, creating missing entries.
		/// The list is not saved, so OnLoadFinished calls this again for every loaded entry.
		/// </summary>
		public void SetPrintableStructures(PlayerStructures playerStructures)
		{
			var structureSettingsAsPrintableStructures = structureSettings as BuildingWithPrintingSettings;
			if (structureSettingsAsPrintableStructures != null)
			{
				_printableStructuresList = structureSettingsAsPrintableStructures
					.availableStructures
					.Select(x => playerStructures.GetStructureTypeData(x))
					.ToList();
			}
		}

		public void SaveGame(ISaveLoadContext ctx)
		{
			ctx.Custom<StructureSettings>("structureSettings", structureSettings);
			ctx.Custom<List<StructureController>>("structures", structures);
			ctx.Custom<bool>("unlocked", unlocked);
			ctx.Custom<int>("structuresLostCount", structuresLostCount);
			ctx.Custom<int>("queuedForPrintCount", queuedForPrintCount);
			ctx.Custom<bool>("amplificationPresent", amplificationPresent);
			ctx.Custom<bool>("towerUpgradeUnlocked", towerUpgradeUnlocked);
			ctx.Custom<bool>("uiPrintEntrySeen", uiPrintEntrySeen);
		}

		public void LoadGame(ISaveLoadContext ctx)
		{
			structureSettings = (StructureSettings)ctx.Custom<StructureSettings>("structureSettings", structureSettings);
			structures = (List<StructureController>)ctx.Custom<List<StructureController>>("structures", structures);
			unlocked = (bool)ctx.Custom("unlocked");
			structuresLostCount = (int)ctx.Custom("structuresLostCount");
			queuedForPrintCount = (int)ctx.Custom("queuedForPrintCount");
			amplificationPresent = (bool)ctx.Custom("amplificationPresent");
			towerUpgradeUnlocked = (bool)ctx.Custom("towerUpgradeUnlocked");

			// Saves from format version 3 on contain uiPrintEntrySeen; older saves leave it false.
			if (3 <= ctx.Version)
			{
				uiPrintEntrySeen = (bool)ctx.Custom("uiPrintEntrySeen");
			}
		}
	}

	/// <summary>
	/// Read-only view of a type's print state handed to outside code; only uiPrintEntrySeen can be
	/// set.
	/// </summary>
	public interface IStructureTypePrintData : ISaveLoad
	{
		StructureSettings structureSettings { get; }
		bool unlocked { get; }
		bool amplificationPresent { get; }
		bool amplificationNeeded { get; }
		bool canPrint { get; }
		bool canPrintWhenIgnoringAmplification { get; }
		int uiPrintIndex { get; }
		bool uiPrintEntrySeen { get; set; }
	}

	private GameSettings gameSettings;
	private CommonStructureSettings commonStructureSettings;
	private ResearchManager researchManager;

	/// <summary>
	/// Capacity research N maps to table index N. SetStructuresCapacityLimit ignores levels that
	/// are out of range or not above the current level, so research completed out of order never
	/// lowers the limit.
	/// </summary>
	private void InitReserachHandling()
	{
		researchManager.RegisterOnResearchCompletedHandler(EResearch.Capacity1, (x) =>
		{
			SetStructuresCapacityLimit(1);
		});
		researchManager.RegisterOnResearchCompletedHandler(EResearch.Capacity2, (x) =>
		{
			SetStructuresCapacityLimit(2);
		});
		researchManager.RegisterOnResearchCompletedHandler(EResearch.Capacity3, (x) =>
		{
			SetStructuresCapacityLimit(3);
		});
		researchManager.RegisterOnResearchCompletedHandler(EResearch.Capacity4, (x) =>
		{
			SetStructuresCapacityLimit(4);
		});
		researchManager.RegisterOnResearchCompletedHandler(EResearch.Capacity5, (x) =>
		{
			SetStructuresCapacityLimit(5);
		});
	}

	private void SetStructuresCapacityLimit(int level)
	{
		// For example, with a five-entry table, level 5 is out of range and ignored, while level 2
		// after level 3 fails the increasing check.
		if (0 <= level && level < StructuresCapacityLimitPerLevel.Count() && StructuresCapacityLimitLevel < level)
		{
			StructuresCapacityLimitLevel = level;
			StructuresCapacityLimit = StructuresCapacityLimitPerLevel.ElementAt(StructuresCapacityLimitLevel);

			if (OnStructuresCapacityLimitChanged != null)
			{
				OnStructuresCapacityLimitChanged(this, StructuresCapacityLimit);
			}
		}
	}

	#region ISaveLoad implementation

	/// <summary>
	/// The limit tables, visible lists, pending visibility sets and effect controllers are not
	/// written; Init and LoadGame rebuild what is needed.
	/// </summary>
	public void SaveGame(ISaveLoadContext ctx)
	{
		ctx.Custom<HQController>("hq", hq);
		ctx.Custom<PortalController>("Portal", Portal);
		ctx.Custom<ObliteratorController>("Obliterator", Obliterator);
		ctx.Custom<Dictionary<StructureSettings, StructureTypeData>>("_structureTypeDataBySettings", _structureTypeDataBySettings);
		ctx.Custom<List<StructureController>>("_structures", _structures);
		ctx.Custom<List<StructureController>>("_damagedStructuresList", _damagedStructuresList);
		ctx.Custom<List<StructureController>>("_landedStructures", _landedStructures);
		ctx.Custom<List<StructureController>>("_flyingStructures", _flyingStructures);
		ctx.Custom<Dictionary<StructureInfluenceType, HashSet<StructureController>>>("_influencingStructures", _influencingStructures);
		ctx.Custom<int>("PrintedStructuresCount", PrintedStructuresCount);
		ctx.Custom<int>("PrintedBuildingsCount", PrintedBuildingsCount);
		ctx.Custom<int>("PrintedTowersCount", PrintedTowersCount);
		ctx.Custom<int>("StructuresLostCount", StructuresLostCount);
		ctx.Custom<int>("_structuresCapacity", _structuresCapacity);
		ctx.Custom<int>("_buildingsCount", _buildingsCount);
		ctx.Custom<int>("_buildingsPrinting", _buildingsPrinting);
		ctx.Custom<int>("BuildingsLostCount", BuildingsLostCount);
		ctx.Custom<int>("_towersCount", _towersCount);
		ctx.Custom<int>("_towersPrinting", _towersPrinting);
		ctx.Custom<int>("TowersLostCount", TowersLostCount);
		ctx.Custom<Vector2>("CenterOfLandedStructures", CenterOfLandedStructures);
		ctx.Custom<int>("MaxFlyingStructuresLimit", MaxFlyingStructuresLimit);
		ctx.Custom<bool>("MaxFlyingStructuresLimitReached", MaxFlyingStructuresLimitReached);
		ctx.Custom<int>("MaxFlyingStructuresLimitLevel", MaxFlyingStructuresLimitLevel);
		ctx.Custom<int>("StructuresCapacityLimit", StructuresCapacityLimit);
		ctx.Custom<int>("StructuresCapacityLimitLevel", StructuresCapacityLimitLevel);
		ctx.Custom<bool>("fasterFlyingEnabled", fasterFlyingEnabled);
		ctx.Custom<Dictionary<ETechCenterAmplification, int>>("_printAmplifications", _printAmplifications);
		ctx.Custom<Dictionary<ETechCenterAmplification, int>>("deployedPrintAmplifications", deployedPrintAmplifications);
		ctx.Custom<PlayerEnergy>("energy", energy);
	}

	public void LoadGame(ISaveLoadContext ctx)
	{
		hq = (HQController)ctx.Custom<HQController>("hq", hq);
		Portal = (PortalController)ctx.Custom<PortalController>("Portal", Portal);
		Obliterator = (ObliteratorController)ctx.Custom<ObliteratorController>("Obliterator", Obliterator);
		_structureTypeDataBySettings = (Dictionary<StructureSettings, StructureTypeData>)ctx.Custom<Dictionary<StructureSettings, StructureTypeData>>("_structureTypeDataBySettings", _structureTypeDataBySettings);
		_structures = (List<StructureController>)ctx.Custom<List<StructureController>>("_structures", _structures);
		_damagedStructuresList = (List<StructureController>)ctx.Custom<List<StructureController>>("_damagedStructuresList", _damagedStructuresList);
		_landedStructures = (List<StructureController>)ctx.Custom<List<StructureController>>("_landedStructures", _landedStructures);
		_flyingStructures = (List<StructureController>)ctx.Custom<List<StructureController>>("_flyingStructures", _flyingStructures);
		_influencingStructures = (Dictionary<StructureInfluenceType, HashSet<StructureController>>)ctx.Custom<Dictionary<StructureInfluenceType, HashSet<StructureController>>>("_influencingStructures", _influencingStructures);
		PrintedStructuresCount = (int)ctx.Custom("PrintedStructuresCount");
		PrintedBuildingsCount = (int)ctx.Custom("PrintedBuildingsCount");
		PrintedTowersCount = (int)ctx.Custom("PrintedTowersCount");
		StructuresLostCount = (int)ctx.Custom("StructuresLostCount");
		_structuresCapacity = (int)ctx.Custom("_structuresCapacity");
		_buildingsCount = (int)ctx.Custom("_buildingsCount");
		_buildingsPrinting = (int)ctx.Custom("_buildingsPrinting");
		BuildingsLostCount = (int)ctx.Custom("BuildingsLostCount");
		_towersCount = (int)ctx.Custom("_towersCount");
		_towersPrinting = (int)ctx.Custom("_towersPrinting");
		TowersLostCount = (int)ctx.Custom("TowersLostCount");
		CenterOfLandedStructures = (Vector2)ctx.Custom("CenterOfLandedStructures");
		MaxFlyingStructuresLimit = (int)ctx.Custom("MaxFlyingStructuresLimit");
		MaxFlyingStructuresLimitReached = (bool)ctx.Custom("MaxFlyingStructuresLimitReached");
		MaxFlyingStructuresLimitLevel = (int)ctx.Custom("MaxFlyingStructuresLimitLevel");
		StructuresCapacityLimit = (int)ctx.Custom("StructuresCapacityLimit");
		StructuresCapacityLimitLevel = (int)ctx.Custom("StructuresCapacityLimitLevel");
		fasterFlyingEnabled = (bool)ctx.Custom("fasterFlyingEnabled");
		_printAmplifications = (Dictionary<ETechCenterAmplification, int>)ctx.Custom<Dictionary<ETechCenterAmplification, int>>("_printAmplifications", _printAmplifications);
		deployedPrintAmplifications = (Dictionary<ETechCenterAmplification, int>)ctx.Custom<Dictionary<ETechCenterAmplification, int>>("deployedPrintAmplifications", deployedPrintAmplifications);
		energy = (PlayerEnergy)ctx.Custom<PlayerEnergy>("energy", energy);

		// The backing field is written directly, so no event fires on load. It uses whatever
		// threshold and limit are set at this point: 85 out of 100 with 0.8 gives true.
		_closeToStructuresCapacityLimit = (float)_structuresCapacity / (float)StructuresCapacityLimit >= StructuresCapacityCloseToLimitTreshold;

		// Init skips creating effect controllers when loading, so they are created here.
		foreach (StructureInfluenceType influenceType in Enum.GetValues(typeof(StructureInfluenceType)))
		{
			influenceEffectControllers.Add(influenceType, new PlayerStructuresInfluenceEffectController(this, influenceType));
		}
	}

	/// <summary>
	/// Rebuilds every printable list from the loaded dictionary, then lets the energy component
	/// finish its own load.
	/// </summary>
	public void OnLoadFinished()
	{
		foreach (var structureTypeData in _structureTypeDataBySettings.Values)
		{
			structureTypeData.SetPrintableStructures(this);
		}

		energy.OnLoadFinished();
	}

	/// <summary>
	/// Energy relay connection and node effects are created by the energy component; any other
	/// object type returns null.
	/// </summary>
	public GameObject GetLoadingInstance(SaveLoadContextManager ctx)
	{
		if (ctx.ObjectData.ObjectType == typeof(EnergyRelayConnectionEffect) ||
			ctx.ObjectData.ObjectType == typeof(EnergyRelayNodeEffect))
		{
			return energy.GetLoadingInstance(ctx);
		}

		return null;
	}

	#endregion ISaveLoad implementation
}
