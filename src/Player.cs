/*
 * Holds one player's state: resources, structures, enemies, statistics, fog, research and creature
 * capture. Awake builds the plain-object parts once, and Init can call it first so it works even
 * when Unity has not yet run Awake. Init then seeds resources from the game settings, initializes
 * structures, statistics and creature capture, and subscribes to research events. Those events
 * unlock structures and tower upgrades or raise flying limits and speed. Save and load cover
 * enemies, resources and structures. OnLoadFinished then lets each part finish restoring.
 */
using System.Linq;
using UnityEngine;

public class Player : MonoBehaviour, ISaveLoad
{
    private GameSettings gameSettings;

    private bool awaked;

    public PlayerResources resources
    {
        get;
        private set;
    }

    public PlayerStructures structures
    {
        get;
        private set;
    }


    public PlayerEnemies Enemies
    {
        get;
        private set;
    }

    public Statistics Statistics
    {
        get;
        private set;
    }

    public FogManager fog
    {
        get;
        private set;
    }

    public ResearchManager researchManager
    {
        get;
        private set;
    }

    public PlayerCreatureCapture CreatureCapture
    {
        get;
        private set;
    }

    void Awake()
    {
        // The flag makes a second call, from Unity or from Init, leave the existing objects in
        // place instead of replacing them.
        if (awaked)
        {
            return;
        }
        awaked = true;

        resources = new PlayerResources();
        structures = new PlayerStructures(this);
        Enemies = new PlayerEnemies();
        Statistics = GetComponent<Statistics>();
        CreatureCapture = GetComponent<PlayerCreatureCapture>();
    }

    /// <summary>
    /// Fog, research manager, settings and the repair producer manager are always set. Resources,
    /// structures, statistics, creature capture and research subscriptions are set up only when
    /// gameSettings and its player settings are non-null.
    /// </summary>
    public void Init(
        bool gameLoading,
        GameSettings gameSettings,
        FogManager fogManager,
        ResearchManager researchManager,
        GamePlayerSettings.Difficulty difficulty,
        bool unlockStructures)
    {
        Awake();
        fog = fogManager;
        this.researchManager = researchManager;
        this.gameSettings = gameSettings;

        // The repair producer manager is created here, so UpdateRepairProducers and the register
        // calls must come after Init.
        _RepairProducerManager = new RepairProducerManager();

        if (gameSettings != null && gameSettings.player != null)
        {
            resources.Init(
                gameSettings.player.startingPopulation,
                gameSettings.player.populationTarget,
                gameSettings.player.startingUsableResources,
                gameSettings.player.startingCollectableResources,
                gameSettings.player.collectableResourcesTarget);

            structures.Init(gameLoading, gameSettings, researchManager, difficulty, unlockStructures);

            Statistics.Init(gameLoading);
            CreatureCapture.Init(gameLoading);

            if (researchManager != null)
            {
                // Subscriptions are added on every Init call with no matching removal in the shown
                // code.
                researchManager.OnStructureUnlock += ResearchManager_OnStructureUnlock_Handler;
                researchManager.OnBuildingUpgrade += ResearchManager_OnBuildingUpgrade_Handler;
                researchManager.OnTowerUpgrade += ResearchManager_OnTowerUpgrade_Handler;
            }
        }
    }

    private void OnDrawGizmos()
    {
        if (Application.isPlaying)
        {
            // Draws a blue sphere of radius 5 at the ground point under the average of the landed
            // structures, in play mode only. The 2D centre's y is used as world z.
            if (structures.landedStructures.Count > 0)
            {
                Vector3 center = GameLogic.instance.navigationManager.GetGroundPoint(
                    NavigationManager.SamplingType.TerrainRaycast,
                    new Vector3(structures.CenterOfLandedStructures.x, 0, structures.CenterOfLandedStructures.y));
                Gizmos.color = Color.blue;
                Gizmos.DrawSphere(center, 5);
            }
        }
    }

    #region OptimizedUpdate

    private RepairProducerManager _RepairProducerManager;

    public void UpdateRepairProducers(float deltaTime)
    {
        _RepairProducerManager.Update(deltaTime);
    }

    public void RegisterRepairProducer(RepairController repairProducer)
    {
        _RepairProducerManager.RegisterProducer(repairProducer);
    }

    public void DeregisterRepairProducer(RepairController repairProducer)
    {
        _RepairProducerManager.DeregisterProducer(repairProducer);
    }

    #endregion

    private void ResearchManager_OnStructureUnlock_Handler(EResearch research)
    {
        // Lazily filters every structure setting whose unlock research matches. A research that
        // unlocks nothing matches none and changes nothing.
        var structuresForUnlock = gameSettings.Structures().Where(x => x.researchUnlock == research);

        foreach (var structureSettings in structuresForUnlock)
        {
            structures.UnlockStructure(structureSettings);
        }
    }

    //BUILDING LIMITS
    private void ResearchManager_OnBuildingUpgrade_Handler(EResearch research)
    {
        // Only the FlightLogistics and FasterFlying cases act here. Both FlightLogistics levels
        // raise the flying limit by one call each, and any unlisted research is ignored.
        switch (research)
        {
            case EResearch.DrillerUpgrade:
                //Building limit added through Structure Manager
                break;
            case EResearch.VigilantUpgrade:
                //Building limit added through Structure Manager
                break;
            case EResearch.RadarbotUpgrade:
//Building limit added through Structure Manager
                break;
            case EResearch.FlightLogistics1:
                structures.UpgradeMaxFlyingStructuresLimit();
                break;
            case EResearch.FlightLogistics2:
                structures.UpgradeMaxFlyingStructuresLimit();
                break;
            case EResearch.FixycoilUpgrade:
//Building limit added through Structure Manager
                break;
            case EResearch.FasterFlying:
                structures.UpgradeFlyingSpeed();
                break;
            case EResearch.Trapper:
//Building limit added through Structure Manager
                break;
            case EResearch.TrapperUpgrade:
//Building limit added through Structure Manager
                break;
            case EResearch.GunkVatUpgrade:
//Building limit added through Structure Manager
                break;
        }
    }

    private void ResearchManager_OnTowerUpgrade_Handler(EResearch research)
    {
        // Unlocks the upgrade on every tower whose upgrade research matches the finished one.
        var towersForUnlock = gameSettings.Towers().Where(x => x.researchUnlockTowerUpgrade == research);

        foreach (var towerSettings in towersForUnlock)
        {
            structures.UnlockTowerUpgrade(towerSettings);
        }
    }

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("Enemies", Enemies);
        ctx.Custom("resources", resources);
        ctx.Custom("structures", structures);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        // The current instance is passed along with each key, and the returned object replaces the
        // property.
        Enemies = (PlayerEnemies)ctx.Custom("Enemies", Enemies);
        resources = (PlayerResources)ctx.Custom("resources", resources);
        structures = (PlayerStructures)ctx.Custom("structures", structures);
    }

    /// <summary>
    /// Called after loading to finish restoring state, in the order structures, statistics,
    /// resources, then creature capture.
    /// </summary>
    public void OnLoadFinished()
    {
        structures.OnLoadFinished();
        Statistics.OnLoadFinished();
        resources.OnLoadFinished();
        CreatureCapture.OnLoadFinished();
    }

    public GameObject GetLoadingInstance(SaveLoadContextManager ctx)
    {
        // Only energy relay connection and node effects are created by structures during loading.
        // Other object types get null here.
        if (ctx.ObjectData.ObjectType == typeof(EnergyRelayConnectionEffect)
            || ctx.ObjectData.ObjectType == typeof(EnergyRelayNodeEffect))
        {
            return structures.GetLoadingInstance(ctx);
        }
        return null;
    }
}
