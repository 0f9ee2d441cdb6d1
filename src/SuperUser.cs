/*
 * Applies the debug cheat flags held in a SuperUserSettings asset to the game's managers. It also
 * offers direct actions: spawning structures in front of the camera, setting or changing resources
 * and population, changing game speed, and forcing unlocks, captures and research. Awake disables
 * the component, and Refresh later sets enabled from the settings. Refresh then reassigns each
 * flag through its own property setter. Each setter stores the value in the settings but passes it
 * to the game only while suEnabled is true, and passes false otherwise. Init must run before any
 * property is used, because settings and gameLogic start null.
 */
using UnityEngine;

/// <summary>
/// Cheat behavior.
/// </summary>
public class SuperUser: MonoBehaviour {
    private SuperUserSettings settings;

	/// <summary>
	/// The guard makes the Awake body run only once for this component.
	/// </summary>
	private bool awaked;

	public GameLogic gameLogic {
		get;
		private set;
	}

	public UIManager ui {
		get;
		private set;
	}

	private void Awake() {
        if (awaked)
            return;
        awaked = true;

        // Only enable super user at start if it's enabled in the settings
        this.enabled = false;
    }

	public void Init(GameLogic gameLogic) {
		this.gameLogic = gameLogic;
		// When gameSettings or its superUser entry is missing, settings stays null and Refresh
		// does nothing.
		if( gameLogic.gameSettings != null && gameLogic.gameSettings.superUser != null ) {
            settings = gameLogic.gameSettings.superUser;
        }
		Refresh();
	}

	public void RegisterUI(UIManager ui) {
		this.ui = ui;
	}

	/// <summary>
	/// Toggle enabled based on settings and SetVars
	/// </summary>
	public void Refresh() {
		if( gameLogic == null || settings == null )
			return;

		this.enabled = settings.superUserEnabled;

		// Assigning each stored flag back to its own property re-runs the setter. Turning
		// suEnabled off therefore pushes false everywhere, and turning it back on restores the
		// stored values.
		canPrintAll = settings.canPrintAll;
		fastPortalPartConstructionTime = settings.fastPortalPartConstructionTime;
		fastPrintTime = settings.fastPrintTime;
		fastResearchTime = settings.fastResearchTime;
		fastMissileBuildTime = settings.fastMissileBuildTime;
		fullWaveInfo = settings.fullWaveInfo;
		unlimitedResources = settings.unlimitedResources;
	}

	private Vector3 GetSpawnPointInCenterOfTheScreen() {
		// This casts a ray from the main camera through the screen centre and takes the point 50
		// units along it.
		Vector3 screenCenter = new Vector3( Screen.width / 2, Screen.height / 2, 0 );
		return Camera.main.ScreenPointToRay( screenCenter ).GetPoint( 50f );
	}

    public void SpawnBuilding(GameObject prefab) {
        if( gameLogic == null || gameLogic.structureManager == null )
            return;

        // The prefab is resolved by name in StructureManager, so a prefab without matching
        // settings spawns nothing.
        gameLogic.structureManager.SpawnBuilding(gameLogic.player, prefab,GetSpawnPointInCenterOfTheScreen(), Quaternion.identity);
    }

    public void SpawnTower(GameObject prefab) {
        if( gameLogic == null || gameLogic.structureManager == null )
            return;

        gameLogic.structureManager.SpawnTower(gameLogic.player, prefab,GetSpawnPointInCenterOfTheScreen(), Quaternion.identity);
    }

	public void SetUsableResources(UsableResources resources) {
		var player = gameLogic.player;
		// Setting is done by requesting the whole current amount and then adding the new one.
		player.resources.RequestUsableResources( gameLogic.player.resources.usableResources );
		player.resources.AddUsableResources( resources );
	}

	public void SetCollectableResources(CollectableResources resources) {
		var player = gameLogic.player;
		player.resources.RequestCollectableResources( gameLogic.player.resources.collectableResources );
		player.resources.AddCollectableResources( resources );
    }

	public void ModifyUsableResources(UsableResources resources) {
		gameLogic.player.resources.AddUsableResources(resources);
	}

	public void ModifyCollectableResources(CollectableResources resources) {
		gameLogic.player.resources.AddCollectableResources(resources);
    }

    public void SetPopulation(int value) {
		// Population is set the same way. Example: with 40 people and value 25, it subtracts 40
		// and then adds 25.
		gameLogic.player.resources.SubtractPopulation(gameLogic.player.resources.population);
		gameLogic.player.resources.AddPopulation(value);
    }

    public void ModifyPopulation(int value) {
		if (value >= 0) {
            gameLogic.player.resources.AddPopulation(value);
		} else {
            // A negative change is passed as a positive amount. Example: -5 becomes
            // SubtractPopulation(5).
            gameLogic.player.resources.SubtractPopulation(-value);
        }
    }

	public void SetGameSpeed(float speed) {
		// Time.timeScale is global, so it also scales timed waits such as the Statistics recording
		// coroutine, and 0 pauses them.
		Time.timeScale = speed;
	}

    public void UnlockStructure(StructureSettings structureSettings) {
        gameLogic.player.structures.UnlockStructure(structureSettings);
    }

    public void UnlockEnemy(EnemySettings enemySettings) {
		gameLogic.enemyManager.UnlockEnemyType(enemySettings);
    }

    public void UnlockTowerUpgrade(TowerSettings towerSettings) {
        gameLogic.player.structures.UnlockTowerUpgrade(towerSettings);
    }

    public void ForceAllCreaturesCaptured() {
		gameLogic.player.CreatureCapture.ForceAllCreaturesCaptured();
    }

    public void ResearchAll() {
		gameLogic.player.researchManager.ForceResearchAll();
	}

	#region SuperUser Properties

	public bool suEnabled {
		get {
            return settings.superUserEnabled;
        }
		set {
            settings.superUserEnabled = value;
			// Refresh re-applies every flag so that each one follows the new enabled state.
			Refresh();
        }
    }

	public bool canPrintAll {
        get {
            return settings.canPrintAll;
        }
		set {
			settings.canPrintAll = value;
			// The stored value is kept even while disabled, so re-enabling restores it.
			gameLogic.player.structures.OverrideCanPrintAll = suEnabled ? value : false;
        }
    }

	public bool fastPortalPartConstructionTime {
        get {
            return settings.fastPortalPartConstructionTime;
        }
		set {
			settings.fastPortalPartConstructionTime = value;
			gameLogic.player.structures.UseFastPortalPartConstructionTime = suEnabled ? value : false;
        }
    }

	public bool fastPrintTime {
        get {
            return settings.fastPrintTime;
        }
		set {
			settings.fastPrintTime = value;
			gameLogic.player.structures.UseFastPrintTime = suEnabled ? value : false;
        }
    }

	public bool fastResearchTime {
        get {
            return settings.fastResearchTime;
        }
		set {
			settings.fastResearchTime = value;
			gameLogic.ResearchManager.UseFastResearchTime = suEnabled ? value : false;
        }
    }

	public bool fastMissileBuildTime {
        get {
            return settings.fastMissileBuildTime;
        }
		set {
			settings.fastMissileBuildTime = value;
			gameLogic.player.structures.fastMissileBuildTime = suEnabled ? value : false;
        }
    }

	public bool fullWaveInfo {
        get {
            return settings.fullWaveInfo;
        }
		set {
			settings.fullWaveInfo = value;
			gameLogic.hiveManager.ShowFullWaveInfo = suEnabled ? value : false;
        }
    }

	public bool unlimitedResources {
        get {
            return settings.unlimitedResources;
        }
		set {
			settings.unlimitedResources = value;
			gameLogic.player.resources.unlimitedUsableResources = suEnabled ? value : false;
        }
	}
	#endregion
}
