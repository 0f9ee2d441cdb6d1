/*
 * Models one navigable area of the map that can hold at most one resource, either usable or
 * collectable, and tracks the movers standing on it. Init collects the area meshes, attaches the
 * resource visual, rolls a random maximum amount and fills the sector to it. While the sector is
 * registered with the SectorManager as a producer, Produce adds regeneration until the amounts
 * reach their maximum. Mining structures pause regeneration through a counter. Area projection,
 * mover areas and minimap icons use show/hide counts or handles, so show and hide calls must stay
 * paired. SaveGame and LoadGame store this state, and OnLoadFinished restores the manager
 * registration and the icon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Extensions.UnityEngine;
using UnityEngine;
using UnityEngine.Serialization;

public class Sector : MonoBehaviour, ISaveLoad
{
	[SerializeField]
	[Tooltip("Point on the sector (or ramp) that helps the navigation manager find a path.")]
	private Vector3 _sectorCenter = Vector3.zero;
	/// <summary>
	/// Scales maxSpawn and regenPerSecond in Init. For collectables with a ratio of 1 or less it
	/// also scales minSpawn.
	/// </summary>
	[SerializeField] private float resourceAmountRatio = 1f;

	[Header("Resources")]
	[FormerlySerializedAs("resourcePlaceholder")]
	[SerializeField] private Transform usableResourcePlaceholder;
	[SerializeField] private Transform collectableResourcePlaceholder;
	/// <summary>
	/// Only read through collectableResourceSpawnDefinition.
	/// GetCollectableResourceFromSpawnDefinition maps it to a resource type.
	/// </summary>
	[SerializeField] private CollectableResourceSpawnDefinition _collectableResourceType;

	[Header("Characters")]
	[SerializeField] private bool _enemyReachable = true;
	[SerializeField] private bool _tipsonReachable = true;

	[Header("Neighbouring Sectors")]
	[SerializeField] private Sector[] _NeighbourArray;
	/// <summary>
	/// Hidden from the inspector. This class only reads it, through NeighbourUsableArray.
	/// </summary>
	[SerializeField, HideInInspector] private Sector[] _NeighbourUsableArray;

	// all positions refer the center of the sector and/or its root transform

	#region properties

	/// <summary> 
	/// the relative point on the sector which is used for reasoning during navigations or building placement, 
	/// the navigation manager will use this value to check and use in A-star searches
	/// NOTE: need to check the properties of the navigation area, it should be within the area for proper functioning
	/// it should lay exactly inside the move target area of the navigation bundle
	/// </summary>
	public Vector3 sectorCenter
	{
		get { return _sectorCenter; }
		set { _sectorCenter = value; }
	}

	/// <summary> bool indicating if the sector can be publically walked on or navigated to </summary>
	public bool enemyReachable { get { return _enemyReachable; }}

	/// <summary> bool indicating if the sector can be publically walked on or navigated to </summary>
	public bool tipsonReachable { get { return _tipsonReachable; } }

	#endregion // property

	#region Navigation

	public Sector[] NeighbourArray
	{
		get { return _NeighbourArray; }
	}

	public Sector[] NeighbourUsableArray
	{
		get { return _NeighbourUsableArray; }
	}

	#endregion // Navigation

	#region Resources

	/// <summary>
	/// Set by Init, or from the saved resource type in LoadGame. A null value means the sector has
	/// no resource.
	/// </summary>
	public GameResourceSettings resourceSettings { get; private set; }
	public SectorResource sectorResource { get; private set; }

	// the inner root transform of the resoruce keeper, that the resource prefab must be attached to,
	// allows the placeholder to have an offset from the body. The user can see an ore in the mine entrance for example
	// even when it's not actually mined yet
	public bool canHaveUsableResource { get { return usableResourcePlaceholder != null; } }
	public bool canHaveCollectableResource { get { return collectableResourcePlaceholder != null; } }

	/// <summary>
	/// The setter refreshes the resource emission. Init, Produce and GetUsableResources all go
	/// through it, so the visual follows every change made that way.
	/// </summary>
	public UsableResources usableResources
	{
		get { return _usableResources; }
		private set
		{
			_usableResources = value;

			RefreshResourceEmission();
		}
	}

	public UsableResources usableResourcesMax { get; private set; }

	public CollectableResources collectableResources { get; private set; }
	public CollectableResources collectableResourcesMax { get; private set; }

	public float resourcesRegenPerSec { get { return _resourcesRegenPerSec; } }

	/// <summary>
	/// Set only in Init, from the kind of resourceSettings passed in.
	/// </summary>
	public bool hasUsableResources { get; private set; }
	public bool hasCollectableResources { get; private set; }
	public bool hasAnyResources { get { return hasUsableResources || hasCollectableResources; } }

	// NOTE: For both lower and upper, should we offset the boundary by some value, so we don't spam the network?
	public bool areResourcesEmpty
	{
		get
		{
			// Each kind that is present must be exactly zero. A kind that is absent counts as
			// empty, so a sector with no resource reports true.
			return ((hasUsableResources && usableResources == UsableResources.zero) || !hasUsableResources) &&
			       ((hasCollectableResources && collectableResources == CollectableResources.zero) ||
			        !hasCollectableResources);
		}
	}

	public bool areResourcesFull
	{
		get
		{
			// Since && binds tighter than ||, this is true when either present kind equals its
			// maximum. The exact equality depends on Produce clamping the amounts with EachMin.
			return hasUsableResources && usableResources == usableResourcesMax || hasCollectableResources &&
			                                                                     collectableResources ==
			                                                                     collectableResourcesMax;
		}
	}

	#endregion // Resources

	#region Movers

	// Area Meshes
	public MeshCollider[] sectorMeshes
	{
		get;
		private set;
	}

	/// <summary>
	/// Exposes the live set, so callers see later registrations.
	/// </summary>
	public IEnumerable<IMover> movers
	{
		get { return _movers; }
	}

	public IEnumerable<StructureController> structures
	{
		get { return _movers.OfType<StructureController>(); }
	}

	public bool anyMovers
	{
		get { return _movers.Count > 0; }
	}

	/// <summary>
	/// Needs Init to have assigned sectorMeshes. Starting from the first mesh's bounds keeps the
	/// origin out of the union. With no meshes it returns an empty Bounds at the origin.
	/// </summary>
	public Bounds sectorBounds
	{
		get
		{
			var ret = sectorMeshes.Length > 0 ? sectorMeshes[0].bounds : new Bounds();

			foreach (var mesh in sectorMeshes)
			{
				ret.Encapsulate(mesh.bounds);
			}

			return ret;
		}
	}

	#endregion // Movers

	#region Specifiers

	// If the sector has any movers or it's a friendly area
	public bool isAreaShown
	{
		get { return areaShowCount > 0; }
	}

	public bool areMoverAreasShown
	{
		get { return moverAreasShowCount > 0; }
	}

	//if the resource is active because a mine is not placed on it
	public MineController MineOnResource
	{
		get { return mineOnResource; }
	}

	//discovery state (visible by player or not)
	public bool isDiscovered { get; set; }

	#endregion // Specifiers

	#region events

	/// <summary>
	/// Raised from Produce when the amounts reach full, after the sector has stopped producing.
	/// </summary>
	public event Action<Sector> OnResourcesFullReached;

	#endregion // events

	/// <summary>
	/// Set in Init. ShowArea and HideArea do nothing while it is null, and producer registration
	/// requires it.
	/// </summary>
	private SectorManager sectorManager;
	private float _resourcesRegenPerSec;
	/// <summary>
	/// True while the sector is registered with the manager as a resource producer. It keeps
	/// registration and deregistration one-to-one.
	/// </summary>
	private bool _isProducing;

	// We need this counter, because even after the structure is destroyed and dies, it should still
	// keep the sector producing. It's supposed to be destroyed or replaced
	private int structuresMining;
	/// <summary>
	/// Clamped back to zero in DeregisterStructureMining if decrements outrun increments.
	/// </summary>
	private MineController mineOnResource;
	/// <summary>
	/// Taken from the manager's pool when areaShowCount goes from 0 to 1, and returned when it
	/// drops back to 0.
	/// </summary>
	private SectorProjector activeSectorProjector;
	private int areaShowCount;
	private int moverAreasShowCount;

	/// <summary>
	/// Lets Init call Awake before Unity does, without a later Unity Awake resetting the state.
	/// </summary>
	private bool awaked;
	
	/// <summary>
	/// Handle returned by the minimap renderer's ShowIcon. Non-null means an icon is displayed, and
	/// it is passed back to RemoveIcon.
	/// </summary>
	private object _MinimapObjectRef;
	/// <summary>
	/// Holds the loaded "icon was shown" flag until OnLoadFinished uses it.
	/// </summary>
	private bool _iconShown_Save;
	
	private UsableResources _usableResources = UsableResources.zero;
	
	private HashSet<IMover> _movers = new HashSet<IMover>();
	/// <summary>
	/// Dead movers are kept apart from live ones, but both get their areas shown and hidden
	/// together.
	/// </summary>
	private HashSet<IMover> _deadMovers = new HashSet<IMover>();

	#region init & setup

	/// <summary>
	/// Turns the component off. Regeneration does not need it enabled, because Produce receives its
	/// time step from its caller.
	/// </summary>
	private void Awake()
	{
		if (awaked) return;

		awaked = true;

		_isProducing = false;
		enabled = false;
	}

	/// <summary>
	/// When gameLoading is true, the random roll and the producer registration are skipped, because
	/// LoadGame supplies that state.
	/// </summary>
	public void Init(bool gameLoading, SectorManager sectorManager,
		GameResourceSettings resourceSettings, GamePlayerSettings playerSettings, SectorResource sectorResource)
	{
		Awake();

		this.sectorManager = sectorManager;
		this.resourceSettings = resourceSettings;

		// Only MeshColliders on the manager's sector layer count as area meshes. Other child
		// colliders are ignored.
		sectorMeshes = GetComponentsInChildren<MeshCollider>()
			.Where(mesh => mesh.gameObject.layer == sectorManager.sectorLayer).ToArray();

		var isProducing = false;

		if (resourceSettings != null)
		{
			InstantiateResourcePrefab(resourceSettings, sectorResource);

			if (resourceSettings.IsUsableResource())
			{
				hasUsableResources = true;

				// A resource of this type with an amount of 1. Multiplying it by a scalar amount
				// builds typed totals.
				usableResourcesUnit = resourceSettings.CreateUsableResource(1);

				if (!gameLoading)
				{
					// NOTE: Currently seems like it needs to be this way
					var maxSpawn_Modified = resourceSettings.maxSpawn * resourceAmountRatio; //sector resource value modifier
					// Example: maxSpawn 100, ratio 0.5, threshold 20, interval 10, minSpawn 40.
					// maxSpawn_Modified is 50, so maxRandom is max(30, 50) = 50. minRandom is
					// max(20, 40 + (50 - 100)) = 20, and the roll falls between 20 and 50.
					var maxRandom_Modified = Mathf.Max(resourceSettings.minSpawnTreshold + resourceSettings.minMinToMaxSpawnInterval, maxSpawn_Modified);
					var minRandom_Modified = Mathf.Max(resourceSettings.minSpawnTreshold,
						resourceSettings.minSpawn + (maxRandom_Modified - resourceSettings.maxSpawn));
					var random = UnityEngine.Random.Range(minRandom_Modified, maxRandom_Modified);

					usableResourcesMax = usableResourcesUnit * new UsableResources(random);
					usableResources = usableResourcesMax;
				}

				// After a fresh roll the current amount equals the maximum, so this is false and
				// no regeneration starts from Init.
				isProducing = usableResources.AnyLowerThan(usableResourcesMax);
			}
			else if (resourceSettings.IsCollectableResource())
			{
				hasCollectableResources = true;

				collectableResourcesUnit = resourceSettings.CreateCollectableResource(1);

				if (!gameLoading)
				{
					// NOTE: Currently seems like it needs to be this way
					var minSpawnTarget = Mathf.Max(GameResources.GetCollectableResource(
						playerSettings.collectableResourcesTarget,
						resourceSettings.resourceType), resourceSettings.minSpawnTreshold);
					
					var maxSpawn_Modified = resourceSettings.maxSpawn * resourceAmountRatio; //sector resource value modifier
					var maxRandom_Modified = Mathf.Max(minSpawnTarget + resourceSettings.minMinToMaxSpawnInterval, maxSpawn_Modified); 
					// Example: ratio 2, maxSpawn 100, minSpawn 40, target 20, interval 10.
					// maxRandom is 200 and minRandom is max(20, 40 + 100) = 140. With ratio 0.5,
					// maxRandom is 50 and minRandom is max(20, 20) = 20.
					var minRandom_Modified = Mathf.Max(minSpawnTarget, 
						(resourceAmountRatio > 1) ? resourceSettings.minSpawn + (maxRandom_Modified - resourceSettings.maxSpawn) : resourceSettings.minSpawn * resourceAmountRatio); //sector resource value modifier
					var random = UnityEngine.Random.Range(minRandom_Modified, maxRandom_Modified);

					collectableResourcesMax = collectableResourcesUnit * new CollectableResources(random);
					collectableResources = collectableResourcesMax;
				}

				isProducing = collectableResources.AnyLowerThan(collectableResourcesMax);
			}

			// The scaled rate is clamped so it is never negative.
			_resourcesRegenPerSec = Mathf.Max(0, resourceSettings.regenPerSecond * resourceAmountRatio);
		}

		if (!gameLoading)
		{
			if (isProducing)
			{
				RegisterProducing();
			}
		}
	}

	/// <summary>
	/// Example: regen 2/s and deltaTime 0.5 add 1 unit per component. EachMin then caps each
	/// component at its maximum.
	/// </summary>
	public void Produce(float deltaTime)
	{
		if (_isProducing)
		{
			var amountPerUnit = _resourcesRegenPerSec * deltaTime;

			if (hasUsableResources)
			{
				usableResources = UsableResources.EachMin(usableResources + new UsableResources(amountPerUnit) * usableResourcesUnit,
					usableResourcesMax);
			}

			if (hasCollectableResources)
			{
				collectableResources = CollectableResources.EachMin(
					collectableResources + new CollectableResources(amountPerUnit) * collectableResourcesUnit,
					collectableResourcesMax);
			}

			if (areResourcesFull)
			{
				// Stops production before raising the event. A later mining deregistration
				// restarts it only when the sector is not full.
				DeregisterProducing();

				if (OnResourcesFullReached != null)
				{
					OnResourcesFullReached(this);
				}
			}
		}
	}

	/// <summary>
	/// A pooled resource is re-parented by assigning parent, then its local position is zeroed
	/// under the placeholder. A fresh prefab is only built when the matching placeholder exists.
	/// </summary>
	private void InstantiateResourcePrefab(GameResourceSettings resourceSettings, SectorResource pooledResource)
	{
		if (pooledResource != null)
		{
			if (resourceSettings.IsUsableResource())
			{
				pooledResource.transform.parent = usableResourcePlaceholder;
			}
			else if (resourceSettings.IsCollectableResource())
			{
				pooledResource.transform.parent = collectableResourcePlaceholder;
			}

			pooledResource.transform.localPosition = Vector3.zero;

			sectorResource = pooledResource;

			sectorResource.Init(this);
		}
		else
		{
			if (resourceSettings.prefab != null)
			{
				GameObject resourceObject = null;
				if (resourceSettings.IsUsableResource() && usableResourcePlaceholder != null)
				{
					resourceObject = resourceSettings.prefab.InstantiateWithSameName();
					// Passing false keeps the prefab's local transform values, and the position is
					// then zeroed below.
					resourceObject.transform.SetParent(usableResourcePlaceholder, false);
				}
				else if (resourceSettings.IsCollectableResource() && collectableResourcePlaceholder != null)
				{
					resourceObject = resourceSettings.prefab.InstantiateWithSameName();
					resourceObject.transform.SetParent(collectableResourcePlaceholder, false);
				}

				if (resourceObject != null)
				{
					resourceObject.transform.localPosition = Vector3.zero;

					// A prefab without SectorResource leaves sectorResource null, and the
					// null-checked resource calls below then do nothing.
					sectorResource = resourceObject.GetComponent<SectorResource>();
					if (sectorResource != null)
					{
						sectorResource.Init(this);
					}
				}
			}
		}
	}

	#endregion // init 

	#region Resources

	/// <summary>
	/// Returns what was actually removed, clamped per component. Example: holding 5 and asking for
	/// 8 leaves 0 and returns 5.
	/// </summary>
	public UsableResources GetUsableResources(UsableResources amount)
	{
		var remaining = usableResources;
		usableResources = UsableResources.EachMax(UsableResources.zero, usableResources - amount);
		return remaining - usableResources;
	}

	public CollectableResources GetCollectableResources(CollectableResources amount)
	{
		var remaining = collectableResources;
		collectableResources = CollectableResources.EachMax(CollectableResources.zero, collectableResources - amount);
		return remaining - collectableResources;
	}

	#endregion // Resources

	#region Movers

	/// <summary>
	/// HashSet.Add rejects duplicates, so a mover registered twice is shown only once. A new mover
	/// joins the currently visible mover areas.
	/// </summary>
	public void RegisterMover(IMover mover)
	{
		if (_movers.Add(mover))
		{
			if (areMoverAreasShown)
			{
				mover.ShowArea();
			}
		}
	}

	public void DeregisterMover(IMover mover)
	{
		if (_movers.Remove(mover))
		{
			if (areMoverAreasShown)
			{
				mover.HideArea();
			}
		}
	}

	/// <summary>
	/// Same rules as RegisterMover, for the dead-mover set.
	/// </summary>
	public void RegisterDeadMover(IMover mover)
	{
		if (_deadMovers.Add(mover))
		{
			if (areMoverAreasShown)
			{
				mover.ShowArea();
			}
		}
	}

	public void DeregisterDeadMover(IMover mover)
	{
		if (_deadMovers.Remove(mover))
		{
			if (areMoverAreasShown)
			{
				mover.HideArea();
			}
		}
	}

	#endregion // Movers

	/// <summary>
	/// Only the first mining structure pauses regeneration. Later ones just raise the count.
	/// </summary>
	public void RegisterStructureMining(StructureController structure)
	{
		structuresMining++;

		if (structuresMining == 1 && hasAnyResources)
		{
			DeregisterProducing();
		}
	}

	/// <summary>
	/// Regeneration resumes only when the last miner leaves and the sector is not full.
	/// </summary>
	public void DeregisterStructureMining(StructureController structure)
	{
		structuresMining--;

		if (structuresMining <= 0 && hasAnyResources)
		{
			structuresMining = 0;

			if (!areResourcesFull)
			{
				RegisterProducing();
			}
		}
	}

	/// <summary>
	/// ShowMinimapIcon does nothing while a handle exists, so the icon is removed and rebuilt to
	/// switch to the mining icon. Passing null clears the field but leaves the icon unchanged.
	/// </summary>
	public void RegisterMineOnResource(MineController mine)
	{
		mineOnResource = mine;
		if (sectorResource != null && mine != null)
		{
			sectorResource.SetIsInteractive(false);
			HideMinimapIcon(); //so the mine icon will show up
			ShowMinimapIcon();
		}
	}

	public void DeregisterMineOnResource(MineController mine)
	{
		// Ignores a mine other than the registered one, so a stale deregistration cannot clear a
		// newer mine.
		if (mineOnResource == mine)
		{
			mineOnResource = null;
			if (sectorResource != null)
			{
				sectorResource.SetIsInteractive(true);
				HideMinimapIcon();
				ShowMinimapIcon();
			}
		}
	}

	/// <summary>
	/// Reference counted. The first call takes a projector and registers the sector as shown. Calls
	/// before Init, when sectorManager is null, change nothing.
	/// </summary>
	public void ShowArea()
	{
		if (sectorManager != null)
		{
			if (areaShowCount == 0)
			{
				var tmpInstance = sectorManager.sectorProjectorPool.TakeInstance();

				activeSectorProjector = tmpInstance.GetComponent<SectorProjector>();
				activeSectorProjector.Show(this);

				sectorManager.RegisterSectorAreaShown(this);
			}

			areaShowCount++;
		}
	}

	public void HideArea()
	{
		// Extra hides at zero are ignored, so the projector is returned to the pool only once.
		if (sectorManager != null && areaShowCount > 0)
		{
			areaShowCount--;

			if (areaShowCount == 0)
			{
				activeSectorProjector.Hide();

				sectorManager.sectorProjectorPool.ReturnInstance(activeSectorProjector.gameObject);

				activeSectorProjector = null;

				sectorManager.DeregisterSectorAreaShown(this);
			}
		}
	}

	/// <summary>
	/// Redraws the projector for the current state, and only while the area is shown.
	/// </summary>
	public void RefreshShownArea()
	{
		if (areaShowCount > 0)
		{
			activeSectorProjector.Hide();
			activeSectorProjector.Show(this);
		}
	}

	/// <summary>
	/// Reference counted. Movers registered while the count is above zero are shown by
	/// RegisterMover and RegisterDeadMover.
	/// </summary>
	public void ShowMoversAreas()
	{
		if (moverAreasShowCount == 0)
		{
			foreach (var mover in _movers.Concat(_deadMovers))
			{
				mover.ShowArea();
			}
		}

		moverAreasShowCount++;
	}

	public void HideMoversAreas()
	{
		if (moverAreasShowCount > 0)
		{
			moverAreasShowCount--;

			if (moverAreasShowCount == 0)
			{
				foreach (var mover in _movers.Concat(_deadMovers))
				{
					mover.HideArea();
				}
			}
		}
	}

	public void SetResourceEmission(float ratio)
	{
		if (sectorResource != null)
		{
			sectorResource.SetEmission(ratio);
		}
	}

	public void RefreshResourceEmission()
	{
		if (hasAnyResources)
		{
			// Example: current 30 and maximum 120 give an emission ratio of 0.25.
			var resourceValue = GameResources.GetUsableResource(_usableResources, resourceSettings.resourceType);
			var resourceValueMax = GameResources.GetUsableResource(usableResourcesMax, resourceSettings.resourceType);

			var ratio = resourceValue / resourceValueMax;

			SetResourceEmission(ratio);
		}
	}

	public void SetResourceFlashing(bool enable, float? freq = null)
	{
		if (sectorResource != null)
		{
			sectorResource.SetFlashing(enable, freq);
		}
	}

	public void HighlightResource()
	{
		if (sectorResource != null)
		{
			sectorResource.Highlight();
		}
	}

	public void DehighlightResource()
	{
		if (sectorResource != null)
		{
			sectorResource.Dehighlight();
		}
	}
	
	public void SetResourceHighlightColor(Color? color)
	{
		if (sectorResource != null)
		{
			sectorResource.highlightColor = color;
		}
	}

	/// <summary>
	/// The flag check keeps the manager from receiving duplicate registrations.
	/// </summary>
	private void RegisterProducing()
	{
		if (!_isProducing)
		{
			_isProducing = true;

			sectorManager.RegisterResourceProducer(this);
		}
	}

	private void DeregisterProducing()
	{
		if (_isProducing)
		{
			_isProducing = false;

			sectorManager.DeregisterResourceProducer(this);
		}
	}

	/// <summary>
	/// Does nothing while an icon exists. The depleted color applies only on Legendary difficulty,
	/// with no mine and zero resources left.
	/// </summary>
	public void ShowMinimapIcon()
	{
		if (resourceSettings == null)
		{
			Debug.LogWarning("Trying to show a resource icon on minimap on a sector without a resource.");
			return;
		}

		if (_MinimapObjectRef == null)
		{
			var minimapColor = resourceSettings.minimapIconColor;
			if (mineOnResource == null && sectorResource.GetResourceCount() == 0 && GameLogic.instance.difficulty == GamePlayerSettings.EDifficulty.Legendary)
			{
				//the sector is depleated - no mine is present and the sector has no resources left
				minimapColor = resourceSettings.minimapIconColorDepleted;
			}

			// Resource types outside both case groups keep the WARNING icon.
			var p_type = MiniMapRenderer.EMiniMapIcon.WARNING;

			switch (resourceSettings.resourceType)
			{
				case GameResources.ResourceType.CollectableResourceA:
				case GameResources.ResourceType.CollectableResourceB:
				case GameResources.ResourceType.CollectableResourceC:
				case GameResources.ResourceType.CollectableResourceD:
					if (mineOnResource)
					{
						p_type = MiniMapRenderer.EMiniMapIcon.COLLECTABLE_MINING;
					}
					else
					{
						p_type = MiniMapRenderer.EMiniMapIcon.COLLECTABLE_RESOURCE;
					}
					break;
				case GameResources.ResourceType.UsableResourceA:
				case GameResources.ResourceType.UsableResourceB:
				case GameResources.ResourceType.UsableResourceC:
					if (mineOnResource)
					{
						p_type = MiniMapRenderer.EMiniMapIcon.USABLE_MINING;
					}
					else
					{
						p_type = MiniMapRenderer.EMiniMapIcon.USABLE_RESOURCE;
					}
					break;
			}
			_MinimapObjectRef = GameLogic.instance.miniMapRenderer.ShowIcon(
				sectorResource.transform, 
				resourceSettings.minimapIconSize, 
				p_type, 
				MiniMapRenderer.EArrayOffset.RESOURCE, false, 
				minimapColor);
			// Called after the icon is created, each time a new icon is built.
			sectorResource.DisableFogParticles();
		}
	}

	private void HideMinimapIcon()
	{
		// The handle is cleared only when the GameLogic instance exists. Otherwise it stays set
		// and later ShowMinimapIcon calls do nothing.
		if (_MinimapObjectRef != null && GameLogic.instanceExists)
		{
			GameLogic.instance.miniMapRenderer.RemoveIcon(_MinimapObjectRef);
			_MinimapObjectRef = null;
		}
	}

	/// <summary>
	/// Each collectable type has two spawn variants. GetCollectableResourceFromSpawnDefinition maps
	/// both to the same type.
	/// </summary>
	[Serializable]
	public enum CollectableResourceSpawnDefinition
	{
		CollectableResourceA1,
		CollectableResourceB1,
		CollectableResourceC1,
		CollectableResourceD1,

		CollectableResourceA2,
		CollectableResourceB2,
		CollectableResourceC2,
		CollectableResourceD2
	}

	public static GameResources.CollectableResourceType GetCollectableResourceFromSpawnDefinition(CollectableResourceSpawnDefinition definition)
	{
		switch (definition)
		{
			case CollectableResourceSpawnDefinition.CollectableResourceA1:
			case CollectableResourceSpawnDefinition.CollectableResourceA2:
				return GameResources.CollectableResourceType.CollectableResourceA;
			case CollectableResourceSpawnDefinition.CollectableResourceB1:
			case CollectableResourceSpawnDefinition.CollectableResourceB2:
				return GameResources.CollectableResourceType.CollectableResourceB;
			case CollectableResourceSpawnDefinition.CollectableResourceC1:
			case CollectableResourceSpawnDefinition.CollectableResourceC2:
				return GameResources.CollectableResourceType.CollectableResourceC;
			case CollectableResourceSpawnDefinition.CollectableResourceD1:
			case CollectableResourceSpawnDefinition.CollectableResourceD2:
				return GameResources.CollectableResourceType.CollectableResourceD;
		}
		// Any value outside the listed cases falls back to CollectableResourceA.
		return GameResources.CollectableResourceType.CollectableResourceA;
	}
	public CollectableResourceSpawnDefinition collectableResourceSpawnDefinition { get { return _collectableResourceType; } }
	
	#region ISaveLoad implementation

	/// <summary>
	/// Not saved. Init rebuilds both unit values, even when loading.
	/// </summary>
	UsableResources usableResourcesUnit = UsableResources.zero;

	CollectableResources collectableResourcesUnit = CollectableResources.zero;

	/// <summary>
	/// The resource block is written only when a resource exists, and holds only the
	/// current/maximum pair for its kind. LoadGame reads back the same keys.
	/// </summary>
	public void SaveGame(ISaveLoadContext ctx)
	{
		ctx.Custom("_movers", _movers);
		ctx.Custom("_deadMovers", _deadMovers);
		ctx.Custom("iconShown", _MinimapObjectRef != null);
		
		ctx.Custom("isDiscovered", isDiscovered);
		ctx.Custom("hasResource", resourceSettings != null);
		if (resourceSettings != null)
		{
			ctx.Custom("mineOnResource", mineOnResource);
			ctx.Custom("structuresMining", structuresMining);
			ctx.Custom("_isProducing", _isProducing);
			ctx.Custom("resourceType", resourceSettings.resourceType);
			
			if (resourceSettings.IsUsableResource())
			{
				ctx.Custom("_usableResources", _usableResources);
				ctx.Custom("usableResourcesMax", usableResourcesMax);
			}
			else
			{
				ctx.Custom("collectableResources", collectableResources);
				ctx.Custom("collectableResourcesMax", collectableResourcesMax);
			}
		}
	}

	/// <summary>
	/// Writes _usableResources directly, so no emission refresh happens. The manager registration
	/// is left to OnLoadFinished.
	/// </summary>
	public void LoadGame(ISaveLoadContext ctx)
	{
		_movers = (HashSet<IMover>)ctx.Custom("_movers", _movers);
		_deadMovers = (HashSet<IMover>)ctx.Custom("_deadMovers", _deadMovers);
		_iconShown_Save = (bool)ctx.Custom("iconShown");
		
		isDiscovered = (bool)ctx.Custom("isDiscovered");
		var hasResource = (bool)ctx.Custom("hasResource");
		if (hasResource)
		{
			mineOnResource = (MineController)ctx.Custom("mineOnResource", mineOnResource);
			structuresMining = (int)ctx.Custom("structuresMining");
			_isProducing = (bool)ctx.Custom("_isProducing");
			// Resolves settings from the saved resource type through the game settings.
			resourceSettings = GameLogic.instance.gameSettings.Resource((GameResources.ResourceType)ctx.Custom("resourceType"));
			if (resourceSettings.IsUsableResource())
			{
				_usableResources = (UsableResources)ctx.Custom("_usableResources");
				usableResourcesMax = (UsableResources)ctx.Custom("usableResourcesMax");
			}
			else
			{
				collectableResources = (CollectableResources)ctx.Custom("collectableResources");
				collectableResourcesMax = (CollectableResources)ctx.Custom("collectableResourcesMax");
			}
		}
	}

	/// <summary>
	/// Registers with the manager directly. Because _isProducing is already true after loading,
	/// RegisterProducing would skip the registration.
	/// </summary>
	public void OnLoadFinished()
	{
		if (_isProducing)
		{
			sectorManager.RegisterResourceProducer(this);
		}

		if (_iconShown_Save)
		{
			ShowMinimapIcon();
		}
	}

	#endregion // ISaveLoad
}
