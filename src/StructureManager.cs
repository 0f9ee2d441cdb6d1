/*
 * Instantiates building and tower prefabs under this object, initializes their controllers, and
 * keeps lists of live buildings and towers that shrink as each one dies. A spawn has three paths:
 * a normal spawn is listed at once, a printed one only when its onPrinted event fires, and one
 * made while loading goes to a pending list. During a load, GetLoadingStructureInstance spawns
 * each saved structure at the origin from its saved prefab name, and LoadGame replaces the live
 * lists with the saved ones. OnLoadFinished then finishes the pending structures and attaches
 * death handlers to the restored lists. Init supplies the settings and managers that every spawn
 * passes to the controllers.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;
using Extensions.UnityEngine;

/// <summary>
/// Handles building or tower prefab instantiation.
/// </summary>
[DisallowMultipleComponent]
public class StructureManager : MonoBehaviour, ISaveLoad {
    /// <summary>
    /// These are the live lists. Each entry is added together with a died subscription, and the
    /// subscription removes the entry again when the structure dies.
    /// </summary>
    private List<BuildingController> buildingList = new List<BuildingController>();
    private List<TowerController> towerList = new List<TowerController>();
	/// <summary>
	/// These pending lists are created lazily while loading and set back to null by OnLoadFinished.
	/// </summary>
	private List<BuildingController> _loadedBuildings;
	private List<TowerController> _loadedTowers;

	public IList<BuildingController> buildings {
		get {
			// The read-only wrapper stops callers from adding or removing entries without the
			// matching died subscription.
			return buildingList.AsReadOnly();
		}
	}

	public IList<TowerController> towers {
		get {
			return towerList.AsReadOnly();
		}
	}

	public GameSettings gameSettings {
		get;
		private set;
	}

	public NavigationManager navigationManager {
		get;
		private set;
	}

	public SectorManager sectorManager {
		get;
		private set;
	}

	public void Init(GameSettings gameSettings, NavigationManager navigationManager, SectorManager sectorManager)
	{
		this.gameSettings = gameSettings;
		this.navigationManager = navigationManager;
		this.sectorManager = sectorManager;
	}

	public BuildingController SpawnBuilding( Player player, BuildingSettings buildingSettings, Vector3 position, Quaternion rotation, bool isBeingPrinted = false ) {
		return SpawnBuilding( false, player, buildingSettings, position, rotation, isBeingPrinted );
	}

	public TowerController SpawnTower( Player player, TowerSettings towerSettings, Vector3 position, Quaternion rotation, bool isBeingPrinted = false ) {
		return SpawnTower( false, player, towerSettings, position, rotation, isBeingPrinted );
	}

	public BuildingController SpawnBuilding( Player player, GameObject prefab, Vector3 position, Quaternion rotation, bool isBeingPrinted = false ) {
		// Settings are found by prefab name. A missing gameSettings or an unknown name gives null
		// settings, and the inner overload then returns null without spawning anything.
		return SpawnBuilding( player, gameSettings != null ? gameSettings.Building( prefab.name ) : null, position, rotation, isBeingPrinted );
	}

	public TowerController SpawnTower( Player player, GameObject prefab, Vector3 position, Quaternion rotation, bool isBeingPrinted = false ) {
		return SpawnTower( player, gameSettings != null ? gameSettings.Tower( prefab.name ) : null, position, rotation, isBeingPrinted );
	}

	private BuildingController SpawnBuilding( bool gameLoading, Player player, BuildingSettings buildingSettings, Vector3 position, Quaternion rotation, bool isBeingPrinted = false ) {
		if (buildingSettings == null || buildingSettings.prefab == null)
			return null;

		// Spawn prefab
		var building = SpawnStructure (gameLoading, player, buildingSettings, position, rotation) as BuildingController;
		// Add building to building list
		if (isBeingPrinted) {
			// A printed building is listed and subscribed only when printing completes, so an
			// unfinished print never appears in buildings.
			building.onPrinted.AddListener (() => OnBuildingPrinted (building));
		} else if (!gameLoading) {
			AddBuilding (building);
		} else {
			// A building spawned during a load is not added to buildingList. The live list comes
			// from the saved data in LoadGame instead.
			AddLoadedBuilding (building);
		}
		// Init building controller
        InitBuilding(gameLoading, building, player, buildingSettings, isBeingPrinted);
		return building;
	}

	public TowerController SpawnTower( bool gameLoading, Player player, TowerSettings towerSettings, Vector3 position, Quaternion rotation, bool isBeingPrinted = false ) {
		if (towerSettings == null || towerSettings.prefab == null)
			return null;

		// Spawn prefab
		var tower = SpawnStructure (gameLoading, player, towerSettings, position, rotation) as TowerController;
		// Add tower to tower list
		if (isBeingPrinted) {
			// This works the same as for buildings: a printed tower enters the tower list only
			// through onPrinted.
			tower.onPrinted.AddListener (() => OnTowerPrinted (tower));
		} else if (!gameLoading) {
			AddTower (tower);
		} else {
			AddLoadedTower(tower);
		}
		// Init tower controller
        InitTower(gameLoading, tower, player, towerSettings, isBeingPrinted);
		return tower;
	}

	private StructureController SpawnStructure( bool gameLoading, Player player, StructureSettings structureSettings, Vector3 position, Quaternion rotation)
	{
        // Spawn prefab (Immediately make prefab inactive, or else destructible's Start method is called too late).
        var prefab = structureSettings.prefab.InstantiateInactiveWithSameName(position, rotation);
		// Parenting keeps every spawned structure under this manager in the hierarchy. The
		// instance comes back inactive.
		prefab.transform.SetParent (gameObject.transform);

        // Get structure controller attached to prefab root.
        return prefab.GetComponent<StructureController>();
    }

	private void InitBuilding( bool gameLoading, BuildingController building, Player player, BuildingSettings buildingSettings, bool isBeingPrinted ) {
		// Print-capable buildings also receive their settings as BuildingWithPrintingSettings and
		// a reference to this manager.
		if (building is BuildingPrintControllerBase) {
			BuildingPrintControllerBase printBuilding = building as BuildingPrintControllerBase;
			printBuilding.Init (gameLoading, player, navigationManager, sectorManager, buildingSettings as BuildingWithPrintingSettings, this, isBeingPrinted  );
		} else {
			building.Init (gameLoading, player, navigationManager, sectorManager, buildingSettings, isBeingPrinted );
 		}
    }

	private void InitTower( bool gameLoading, TowerController tower, Player player, TowerSettings towerSettings, bool isBeingPrinted ) {
		if (tower is TowerGunsController) {
			TowerGunsController gunsTower = tower as TowerGunsController;
			// Gun towers also receive the shared bullet settings from gameSettings.
			gunsTower.Init(gameLoading, player, navigationManager, sectorManager, towerSettings, gameSettings.bullet, isBeingPrinted );
        } else {
			tower.Init( gameLoading, player, navigationManager, sectorManager, towerSettings, isBeingPrinted );
 		}
    }

	private void AddBuilding( BuildingController building ) {
        buildingList.Add(building);
		building.died += OnBuildingDied;
    }

	private void AddTower( TowerController tower ) {
        towerList.Add( tower );
		tower.died += OnTowerDied;
    }

	private void OnBuildingPrinted (BuildingController building)
	{
		AddBuilding (building);
	}

	private void OnTowerPrinted (TowerController tower)
	{
		AddTower (tower);
	}

	private void OnBuildingDied (IHealth buildingHealth)
	{
		var building = buildingHealth as BuildingController;
		// The handler unsubscribes itself before removing the entry, so a dead structure keeps no
		// link back to this manager.
		building.died -= OnBuildingDied;
		buildingList.Remove(building);
	}

	private void OnTowerDied (IHealth towerHealth)
	{
		var tower = towerHealth as TowerController;
		tower.died -= OnTowerDied;
		towerList.Remove(tower);
	}
	
	public void SaveGame(ISaveLoadContext ctx) {
		ctx.Custom("buildingList", buildingList);
		ctx.Custom("towerList", towerList);
	}

	public void LoadGame(ISaveLoadContext ctx) {
		// The casts replace the live lists with whatever the context returns for each key.
		buildingList = (List<BuildingController>)ctx.Custom("buildingList", buildingList);
		towerList = (List<TowerController>)ctx.Custom("towerList", towerList);
	}

	public void OnLoadFinished() {
		// Load and init buildings
		if (_loadedBuildings != null)
		{
			// Only structures spawned with gameLoading true reach these calls. The lists are then
			// cleared so a later load starts empty.
			foreach (var building in _loadedBuildings)
				building.OnLoadFinished();
		}
		_loadedBuildings = null;

		// Load and init towers
		if (_loadedTowers != null)
		{
			foreach (var tower in _loadedTowers)
				tower.OnLoadFinished();
		}
		_loadedTowers = null;

		// LoadGame swaps the lists without touching died, so death handlers are attached here for
		// every restored entry.
		foreach (var building in buildingList)
			building.died += OnBuildingDied;
		foreach (var tower in towerList)
			tower.died += OnTowerDied;
	}

	/// <summary>
	/// Add building to _loadedBuildings, used in LoadGame.
	/// </summary>
	/// <param name="building">Building.</param>
	private void AddLoadedBuilding(BuildingController building) {
		if (_loadedBuildings == null)
			_loadedBuildings = new List<BuildingController>();
		_loadedBuildings.Add(building);
	}

	/// <summary>
	/// Add tower to _loadedTowers, used in LoadGame.
	/// </summary>
	/// <param name="tower">Tower.</param>
	private void AddLoadedTower(TowerController tower) {
		if (_loadedTowers == null)
			_loadedTowers = new List<TowerController>();
		_loadedTowers.Add(tower);
	}

	/// <summary>
	/// Find the type of structure to instanciate based on the saved structure type.
	/// </summary>
	/// <returns>The loading structure instance.</returns>
	/// <param name="ctx">Context.</param>
	/// <param name="Player">Player.</param>
	public GameObject GetLoadingStructureInstance(SaveLoadContextManager ctx, Player Player)
	{
		// Settings are looked up by the saved prefab name, and an unknown name returns null.
		StructureSettings structureSettings = gameSettings.Structure(ctx.ObjectData.PrefabName);
		if (structureSettings == null || structureSettings.prefab == null)
			return null;
		StructureController structure = null;
		// The settings subtype decides between building and tower. The structure is spawned at the
		// origin with gameLoading true, so it lands in the pending lists. Any other
		// StructureSettings subtype returns null.
		if (structureSettings is BuildingSettings) {
			structure = SpawnBuilding(true, Player, structureSettings as BuildingSettings, Vector3.zero, Quaternion.identity);
		} else if (structureSettings is TowerSettings) {
			structure = SpawnTower(true, Player, structureSettings as TowerSettings, Vector3.zero, Quaternion.identity);
		}
		if (structure != null) {
			return structure.gameObject;
		} else {
			return null;
		}
        }
}
