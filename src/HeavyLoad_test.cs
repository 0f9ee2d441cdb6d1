/*
 * Spawns a large population of player structures on the scene for load testing, starting from an
 * HQ placed at this object's position. Start resolves structure settings into weighted spawn
 * tables, grants resources and population, unlocks enemy types and can switch off hive AI. Update
 * calls SpawnStep a set number of times on chosen frames, and each step places at most one
 * structure: the HQ first, then mines, relays and further air structures around air areas, then
 * either population-influence and random buildings or hive-covering and random towers.
 * SpawnStructure records each new structure in the relay, air and residential dictionaries, and
 * those records decide what later steps spawn. Once enough air areas and every residential area
 * report done, hive AI can be switched back on and the component disables itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HeavyLoad_test : MonoBehaviour
{
    [Header("Spawning")]
    public int spawnEachNthFrame = 1;
    /// <summary>
    /// Number of SpawnStep calls made on each spawning frame; each call places at most one
    /// structure.
    /// </summary>
    public int spawnsPerFrame = 4;
    /// <summary>
    /// Caps how many air areas may exist before new air structures stop being placed, and is also
    /// the number of air areas that must report done before spawning ends.
    /// </summary>
    public int airAreasLimit = 20;
    /// <summary>
    /// Compared against UnityEngine.Random.value in SpawnStep: 0.8 sends about 80% of steps to the
    /// building branch and the rest to the tower branch.
    /// </summary>
    public float probabilityNextSpawnBuildingVsTower = 0.8f;
    /// <summary>
    /// Shared attempt budget for one placement search, covering both positions rejected by
    /// CanSpawnStructureAt and positions rejected by an extra condition.
    /// </summary>
    public int numTryFindSpawnPosition = 50;
    [Header("Buildings")]
    public Vector2 minMaxRelaysAroundAir = new Vector2(1, 3);
    public Vector2 minMaxAirsAroundAir = new Vector2(1, 3);
    public Vector2 minMaxOtherBuildingsAroundAir = new Vector2(5, 15);
    /// <summary>
    /// Scales an influence radius to get the inner ring radius for new relays and air structures,
    /// and the keep-out radius in CheckIfRelaysFarEnough and CheckIfAirsFarEnough; with radius 50
    /// and 0.7 the inner ring starts at 35.
    /// </summary>
    public float relayAndAirMinDistanceRatioFromOtherAreasCenter = 0.7f;
    /// <summary>
    /// When false, every air area's sector resource list is cleared without placing mines, so those
    /// areas can still reach their done state.
    /// </summary>
    public bool spawnMines = true;
    /// <summary>
    /// Entries here override the default weight of their structure and are multiplied by its radius
    /// in Start; each entry must resolve to a different setting, or Dictionary.Add throws.
    /// </summary>
    public StructureSpawnData[] buildingsSpawnDataList = new StructureSpawnData[] { };
    [Header("Towers")]
    public Vector2 minMaxLairSlayersAroundLair = new Vector2(1, 2);
    public Vector2 minMaxOtherTowersAroundAir = new Vector2(2, 10);
    /// <summary>
    /// Chance that a placed tower is immediately upgraded, used for both hive-covering and random
    /// towers.
    /// </summary>
    public float towerUpgradeProbability = 0.5f;
    public StructureSpawnData[] towersSpawnDataList = new StructureSpawnData[] { };
    [Header("Initial resources")]
    public float usableResourceA = 4000;
    public float usableResourceB = 4000;
    public float usableResourceC = 4000;
    [Header("Initial population")]
    public int population = 20000;
    [Header("AI hives")]
    public bool disableHivesAIOnSpawningStart = true;
    public bool enableHivesAIOnSpawningEnd = true;
    /// <summary>
    /// Checked on every Update, even after spawning is done; setting it turns hive AI on at once
    /// and lets the component disable itself once spawning is done.
    /// </summary>
    public bool runtimeForceEnableHivesAI = false;


    /// <summary>
    /// Reads the player's registered HQ anew on each access.
    /// </summary>
    private HQController hqStructure
    {
        get { return GameLogic.instance.player.structures.hq; }
    }
    /// <summary>
    /// These settings are looked up by name in Start; the building ones are excluded from the
    /// random building table unless listed in buildingsSpawnDataList.
    /// </summary>
    private BuildingSettings hqSettings;
    private BuildingSettings relaySettings;
    private BuildingSettings airSettings;
    private BuildingSettings mineSettings;
    private BuildingSettings minePortalSettings;
    /// <summary>
    /// Building entries eligible for weighted random picks around air areas; filled in Start and
    /// not changed afterwards.
    /// </summary>
    private List<StructureSpawnData> otherBuildingsSpawnData = new List<StructureSpawnData>();
    /// <summary>
    /// Cached total of the weights in otherBuildingsSpawnData, used as the upper bound of the
    /// random draw.
    /// </summary>
    private float otherBuildingsSpawnDataWeightsSum;
    private TowerSettings lairSlayerSettings;
    private List<StructureSpawnData> otherTowersSpawnData = new List<StructureSpawnData>();
    private float otherTowersSpawnDataWeightsSum;
    /// <summary>
    /// Incremented in SpawnStructure for each building or tower it creates.
    /// </summary>
    private int spawnedBuildingsCount;
    private int spawnedTowersCount;
    /// <summary>
    /// Latched true in Update once the air and residential completion counts are met; after that no
    /// more SpawnStep calls are made.
    /// </summary>
    private bool doneSpawning;

    [Serializable]
    public struct StructureSpawnData
    {
        public StructureSettings structureSettings;
        /// <summary>
        /// Relative pick weight; after Start it has been multiplied by the structure's radius, so
        /// larger structures are picked more often at equal inspector weight.
        /// </summary>
        public float weight;

        public StructureSpawnData(StructureSettings structureSetting, float weight)
        {
            this.structureSettings = structureSetting;
            this.weight = weight;
        }
    }

    /// <summary>
    /// Record of a spawned structure that sends out Energy influence, kept for energy coverage and
    /// relay spacing checks.
    /// </summary>
    private class RelayData
    {
        public Vector3 position;
        public StructureController structure;
        public StructureInfluenceOut influenceOut;
    }
    /// <summary>
    /// Record of a spawned structure that sends out Air influence; its counters hold what is still
    /// to be placed around it and are only ever reduced.
    /// </summary>
    private class AirData
    {
        public Vector3 position;
        public StructureController structure;
        public StructureInfluenceOut influenceOut;
        /// <summary>
        /// Sector resources inside this area's influence that still await a mine; filled once in
        /// SpawnStructure and cleared after one pass in SpawnStep.
        /// </summary>
        public List<SectorResource> availableSectorResources;
        /// <summary>
        /// Pending counts drawn in SpawnStructure; each drops by one on success, or after
        /// TRY_COUNTER_MAX failed attempts in a row.
        /// </summary>
        public int availableRelays;
        public int availableAirs;
        public int availableOtherBuildings;
        public int trySpawnRelayCounter; // used to modify min max relays/airs
        public int trySpawnAirCounter; // used to modify min max relays/airs
        /// <summary>
        /// Hives found in range when the area was created; entries are removed as they get a tower
        /// or are given up on.
        /// </summary>
        public List<Hive> availableHives;
        public int availableLairSlayers;
        public int availableOtherTowers;
        /// <summary>
        /// Once true it stays true, which is sound because the counters it checks only shrink.
        /// </summary>
        private bool _doneSpawning;

        /// <summary>
        /// After 10 failed attempts in a row one pending item is dropped; the counter also shrinks
        /// the inner ring linearly, from factor 1.0 at 0 failures to 0.1 at 9.
        /// </summary>
        public const int TRY_COUNTER_MAX = 10;

        /// <summary>
        /// Returns true only when every pending list and count of the area is at or below zero.
        /// </summary>
        public bool DoneSpawning()
        {
            if (!_doneSpawning)
            {
                _doneSpawning = availableSectorResources.Count <= 0
                    && availableRelays <= 0
                    && availableAirs <= 0
                    && availableOtherBuildings <= 0
                    && availableHives.Count <= 0
                    && availableLairSlayers <= 0
                    && (availableOtherTowers <= 0);
            }
            return _doneSpawning;
        }
    }
    /// <summary>
    /// Record of a spawned residential structure and the population-influence structures still to
    /// place near it.
    /// </summary>
    private class ResidentialData
    {
        public Vector3 position;
        public StructureController structure;
        /// <summary>
        /// Holds only settings with at least one influence output matching an essential population
        /// modifier of this residential, so their influencesOut is never empty when SpawnStep takes
        /// its minimum radius.
        /// </summary>
        public List<StructureSettings> availablePopulationInfluences;
        public int trySpawnPopulationInfluenceCounter; // used to remove invalid structures
        private bool _doneSpawning;

        /// <summary>
        /// After 10 failed rounds in a row the first pending influence structure is dropped.
        /// </summary>
        public const int TRY_COUNTER_MAX = 10;

        /// <summary>
        /// Latches true once the pending influence list is empty.
        /// </summary>
        public bool DoneSpawning()
        {
            if (!_doneSpawning)
            {
                _doneSpawning = availablePopulationInfluences.Count <= 0;
            }
            return _doneSpawning;
        }
    }

    /// <summary>
    /// Spawn weight of every known building and tower setting, keyed by its resolved setting.
    /// </summary>
    private Dictionary<StructureSettings, StructureSpawnData> _structureSpawnDatas = new Dictionary<StructureSettings, StructureSpawnData>();
    /// <summary>
    /// Sector resources with no mine placed by this component yet; shared by all air areas, so a
    /// resource is mined at most once.
    /// </summary>
    private HashSet<SectorResource> _availableSectorResources = new HashSet<SectorResource>();
    /// <summary>
    /// The relay, air and residential dictionaries are filled only by SpawnStructure and keyed by
    /// the spawned controller, so one structure may appear in several of them.
    /// </summary>
    private Dictionary<StructureController, RelayData> _relayDatas = new Dictionary<StructureController, RelayData>();
    private Dictionary<StructureController, AirData> _airDatas = new Dictionary<StructureController, AirData>();
    private Dictionary<StructureController, ResidentialData> _residentialDatas = new Dictionary<StructureController, ResidentialData>();



    /// <summary>
    /// Recounts on each access by calling DoneSpawning on every air record, so the cost grows with
    /// the number of air areas.
    /// </summary>
    private int airsDoneSpawning
    {
        get { return _airDatas.Values.Where(x => x.DoneSpawning()).Count(); }
    }
    private int residentialsDoneSpawning
    {
        get { return _residentialDatas.Values.Where(x => x.DoneSpawning()).Count(); }
    }
    #region MonoBehaviour

    private void Start()
    {
        // The named settings go into these sets first, so that the list loops below can take back
        // out any of them the inspector lists explicitly.
        HashSet<BuildingSettings> installedBuildingSettings = new HashSet<BuildingSettings>();
        hqSettings = GameLogic.instance.gameSettings.Building("HQ");
        installedBuildingSettings.Add(hqSettings);
        relaySettings = GameLogic.instance.gameSettings.Building("Power_Generator");
        installedBuildingSettings.Add(relaySettings);
        airSettings = GameLogic.instance.gameSettings.Building("Terraformer");
        installedBuildingSettings.Add(airSettings);
        mineSettings = GameLogic.instance.gameSettings.Building("Mine");
        installedBuildingSettings.Add(mineSettings);
        minePortalSettings = GameLogic.instance.gameSettings.Building("Mine_Portal");
        installedBuildingSettings.Add(minePortalSettings);
        HashSet<TowerSettings> installedTowerSettings = new HashSet<TowerSettings>();
        lairSlayerSettings = GameLogic.instance.gameSettings.Tower("Tower_9");
        installedTowerSettings.Add(lairSlayerSettings);

        // Each listed entry is resolved to the game's setting and its weight scaled by radius; for
        // example weight 2 on a radius 5 structure becomes 10.
        foreach (StructureSpawnData x in buildingsSpawnDataList)
        {
            StructureSpawnData y = x;
            y.structureSettings = GameLogic.instance.gameSettings.Resolve(y.structureSettings);
            y.weight *= y.structureSettings.radius;
            _structureSpawnDatas.Add(y.structureSettings, y);
            installedBuildingSettings.Remove(y.structureSettings as BuildingSettings);
        }
        foreach (StructureSpawnData x in towersSpawnDataList)
        {
            StructureSpawnData y = x;
            y.structureSettings = GameLogic.instance.gameSettings.Resolve(y.structureSettings);
            y.weight *= y.structureSettings.radius;
            _structureSpawnDatas.Add(y.structureSettings, y);
            installedTowerSettings.Remove(y.structureSettings as TowerSettings);
        }
        // Every known building gets an entry, with weight equal to its radius if it was not
        // listed; those not left in the named set join the random building table.
        foreach (BuildingSettings structureSettings in GameLogic.instance.gameSettings.Buildings())
        {
            if (!_structureSpawnDatas.Keys.Contains(structureSettings))
            {
                _structureSpawnDatas.Add(structureSettings, new StructureSpawnData(structureSettings, structureSettings.radius));
            }
            // The random table therefore holds every building except the named ones that were not
            // explicitly listed.
            if (!installedBuildingSettings.Contains(structureSettings))
            {
                otherBuildingsSpawnData.Add(_structureSpawnDatas[structureSettings]);
            }
        }
        foreach (TowerSettings structureSettings in GameLogic.instance.gameSettings.Towers())
        {
            if (!_structureSpawnDatas.Keys.Contains(structureSettings))
            {
                _structureSpawnDatas.Add(structureSettings, new StructureSpawnData(structureSettings, structureSettings.radius));
            }
            if (!installedTowerSettings.Contains(structureSettings))
            {
                otherTowersSpawnData.Add(_structureSpawnDatas[structureSettings]);
            }
        }
        // The sums must be computed after both tables are complete, since the random draws in
        // SpawnStep use them as their upper bound.
        otherBuildingsSpawnDataWeightsSum = otherBuildingsSpawnData.Sum(x => x.weight);
        otherTowersSpawnDataWeightsSum = otherTowersSpawnData.Sum(x => x.weight);

        // Only sectors that carry a resource object are collected as mine targets.
        foreach (Sector sector in GameLogic.instance.sectorManager.sectors)
        {
            if (sector.sectorResource != null)
            {
                _availableSectorResources.Add(sector.sectorResource);
            }
        }
        // The resources and population are granted once, before any structure is placed.
        GameLogic.instance.player.resources.AddUsableResources(new UsableResources(usableResourceA, usableResourceB, usableResourceC));
        GameLogic.instance.player.resources.AddPopulation(population);
        GameLogic.instance.enemyManager.UnlockAllEnemyTypes();

        // The AI flag is switched off before the first Update, so hives stay inactive while
        // spawning runs.
        if (disableHivesAIOnSpawningStart)
        {
            GameLogic.instance.hiveManager.aiHivesEnabled = false;
        }
        // Logs the starting counters, which are all zero except the limit.
        Debug.Log($"[{GetType().Name}]: Air areas: {0}/{0}/{airAreasLimit}, Residential areas: {0}/{0}");
    }

    private void Update()
    {
        if (!doneSpawning)
        {
            // Counters are sampled before and after the spawn calls so that a log line is written
            // only when something changed this frame.
            int debugAirsCount = _airDatas.Count;
            int debugResidentialsCount = _residentialDatas.Count;
            // Number of air areas still missing from the done target; for example limit 20 with 12
            // done gives 8.
            int debugAirsDoneSpawning = airAreasLimit - airsDoneSpawning;
            int debugResidentialsDoneSpawning = _residentialDatas.Count - residentialsDoneSpawning;

            // Frames whose number is not a multiple of spawnEachNthFrame spawn nothing.
            if (Time.frameCount % spawnEachNthFrame == 0)
            {
                for (int i = 0; i < spawnsPerFrame; i++)
                {
                    SpawnStep();
                }
            }

            int debugAirsCount2 = _airDatas.Count;
            int debugResidentialsCount2 = _residentialDatas.Count;
            int debugAirsDoneSpawning2 = airAreasLimit - airsDoneSpawning;
            int debugResidentialsDoneSpawning2 = _residentialDatas.Count - residentialsDoneSpawning;

            // Logs done/total/limit for air areas and done/total for residential areas only when
            // one of the sampled values changed.
            if (debugAirsCount != debugAirsCount2 || debugResidentialsCount != debugResidentialsCount2
                || debugAirsDoneSpawning != debugAirsDoneSpawning2 || debugResidentialsDoneSpawning != debugResidentialsDoneSpawning2)
            {
                Debug.Log($"[{GetType().Name}]: Air areas: {airAreasLimit - debugAirsDoneSpawning2}/{debugAirsCount2}/{airAreasLimit}, Residential areas: {_residentialDatas.Count - debugResidentialsDoneSpawning2}/{_residentialDatas.Count}");
            }

            // Spawning ends once at least airAreasLimit air areas report done and no residential
            // area is still pending.
            doneSpawning = debugAirsDoneSpawning2 <= 0 && !(debugResidentialsDoneSpawning2 > 0);
            if (enableHivesAIOnSpawningEnd && doneSpawning)
            {
                GameLogic.instance.hiveManager.aiHivesEnabled = true;
            }
        }

        // Runs whether or not spawning is done, so the flag can be switched on during or after
        // spawning.
        if (runtimeForceEnableHivesAI)
        {
            GameLogic.instance.hiveManager.aiHivesEnabled = true;
        }

        // This can only happen after doneSpawning is set, since spawning keeps the component
        // running until then.
        if (doneSpawning && GameLogic.instance.hiveManager.aiHivesEnabled) // if done spawning and ai lair slayers allowed then disable this script
        {
            enabled = false;
        }
    }

    /// <summary>
    /// Marks this object's position, which is also the search center for the HQ, with a sphere of
    /// radius 10 in the editor.
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawSphere(transform.position, 10);
    }
    #endregion

    /// <summary>
    /// Makes at most one placement decision per call, in fixed priority: HQ, mines, relays, air
    /// structures, then a random choice between the building and tower branches. Branches return
    /// right after a structure is placed, because SpawnStructure may add to _airDatas while
    /// _airDatas.Values is being enumerated, and continuing that enumeration would throw.
    /// </summary>
    private void SpawnStep()
    {
        // This branch runs until some structure has registered both an Energy and an Air record;
        // the HQ is expected to provide both.
        if (_relayDatas.Count == 0 || _airDatas.Count == 0) // spawn air and terraformer
        {
            if (GameLogic.instance.player.structures.hq == null)
            {
                // Searches within three HQ radii of the ground point under this object; the first
                // attempt is the exact center, since the inner radius is zero.
                HQController hqController = SpawnStructureAround(hqSettings, GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, transform.position), hqSettings.radius * 3) as HQController;
                if (hqController != null)
                {
                    hqController.Land();
                    hqController.StartDeployed();
                    GameLogic.instance.player.structures.RegisterHQ(hqController);
                    // A single air record at this point belongs to the HQ, which gets the maximum
                    // relay and air counts so that each of its angular wedges, indexed by the
                    // count, is used once.
                    if (_airDatas.Count == 1)
                    {
                        var airData = _airDatas.Values.First();
                        airData.availableAirs = (int)minMaxAirsAroundAir.y;
                        airData.availableRelays = (int)minMaxRelaysAroundAir.y;
                    }
                }
            }
            else
            {
                // Also reached on the step after an HQ was spawned if that HQ did not register
                // both an Energy and an Air record.
                Debug.LogWarning($"[{GetType().Name}]: HQ already exists in scene, please remove it for this script to function properly");
                enabled = false;
            }
            return;
        }

        // mines
        foreach (var airData in _airDatas.Values)
        {
            // Each air area gets one pass over its resources: a resource that fails the checks is
            // dropped when the list is cleared below, and one that succeeds ends the step.
            if (spawnMines)
            {
                foreach (var sectorResource in airData.availableSectorResources)
                {
                    // Skips resources already mined from another overlapping air area.
                    if (!_availableSectorResources.Contains(sectorResource))
                        continue;

                    // Sectors with usable resources get a mine and sectors with only collectable
                    // resources get a mine portal; other sectors are skipped.
                    StructureSettings mineStructureSettings = null;
                    if (sectorResource.sector.hasUsableResources)
                        mineStructureSettings = mineSettings;
                    else if (sectorResource.sector.hasCollectableResources)
                        mineStructureSettings = minePortalSettings;
                    
                    if(mineStructureSettings != null && CanSpawnMineAt(mineStructureSettings, sectorResource, out var spawnPosition) && CanSpawnAnother(mineStructureSettings))
                    {
                        MineController mineController = SpawnStructure(mineStructureSettings, spawnPosition) as MineController;
                        mineController.RelocateOnResource(sectorResource, mineController.transform.rotation);
                        // remove sector resource from available resources, cause it was spawned, and don't use in future for spawning, since we know theres a mine on it
                        _availableSectorResources.Remove(sectorResource);
                        airData.availableSectorResources.Remove(sectorResource);
                        // Returning right after removing from airData.availableSectorResources
                        // keeps the foreach from moving on over the changed list.
                        return;
                    }
                }
            }
            // Reached only when no mine was placed from this area, so its remaining resources are
            // given up.
            airData.availableSectorResources.Clear();
        }

        // try finding power from some power outs
        foreach (var airData in _airDatas.Values)
        {
            // Areas are handled in the dictionary's enumeration order, and an area's pending
            // relays are served before its air structures; the first area with either pending ends
            // the step.
            if (0 < airData.availableRelays)
            {
                float angle;
                Vector2 angleDirection;
                // Around the HQ each relay gets its own wedge: with y = 3 the half-angle is 60,
                // and the direction is rotated by 120 times (count - 1), giving 240, 120 and 0
                // degrees for counts 3, 2 and 1. Other areas use 180, which accepts any direction.
                if (airData.structure is HQController)
                {
                    angle = (360 / minMaxRelaysAroundAir.y) / 2;
                    angleDirection = Vector2.up;
                    // The rotation turns Vector2.up within its own plane; the angle check later
                    // maps its x and y onto world x and z.
                    Quaternion rotation = Quaternion.AngleAxis(angle * 2 * (airData.availableRelays - 1), Vector3.forward);
                    angleDirection = rotation * angleDirection;
                }
                else
                {
                    angle = 180;
                    angleDirection = Vector2.up;
                }

                // The inner ring shrinks with failures: with influence radius 50 and ratio 0.7, 0
                // failures give 35, 5 give 17.5 and 9 give 3.5, which widens the ring and brings
                // positions closer to the center.
                float otherAirAreasDistanceReducerFromTries = (AirData.TRY_COUNTER_MAX - airData.trySpawnRelayCounter) / (float)(AirData.TRY_COUNTER_MAX);
                // The outer ring is the area's own influence radius, so new relays are placed
                // inside the air area.
                StructureController structure = SpawnStructureInsideRingAngleWithCondition(relaySettings, 
                    airData.position, 
                    airData.influenceOut.radius * relayAndAirMinDistanceRatioFromOtherAreasCenter * otherAirAreasDistanceReducerFromTries,
                    airData.influenceOut.radius, angleDirection, angle, 
                    spawnPosition => { return CheckIfRelaysFarEnough(spawnPosition, relaySettings.radius); });
                if (structure != null)
                {
                    structure.Land();
                    // A success resets the failure streak, so the inner ring returns to its full
                    // size for the next relay.
                    airData.trySpawnRelayCounter = 0;
                    airData.availableRelays--;
                }
                else
                {
                    // One failed search counts as one try, and ten failures in a row drop one
                    // pending relay.
                    airData.trySpawnRelayCounter++;
                    if (AirData.TRY_COUNTER_MAX <= airData.trySpawnRelayCounter)
                    {
                        airData.trySpawnRelayCounter = 0;
                        airData.availableRelays--;
                    }
                }

                // Only one relay attempt is made per step, whether it succeeded or not.
                return;
            }

            // if found too many airs then do not allow spawning new
            if (0 < airData.availableAirs)
            {
                // Once the air area limit is reached, this area's pending air structures are
                // zeroed instead of attempted.
                if (_airDatas.Count < airAreasLimit)
                {
                    float angle;
                    Vector2 angleDirection;
                    if (airData.structure is HQController)
                    {
                        angle = (360 / minMaxAirsAroundAir.y) / 2;
                        angleDirection = Vector2.up;
                        Quaternion rotation = Quaternion.AngleAxis(angle * 2 * (airData.availableAirs - 1), Vector3.forward);
                        angleDirection = rotation * angleDirection;
                    }
                    else
                    {
                        angle = 180;
                        angleDirection = Vector2.up;
                    }

                    // Same shrinking inner ring as for relays, driven by the air failure counter,
                    // with spacing checked against existing air areas.
                    float otherAirAreasDistanceReducerFromTries = (AirData.TRY_COUNTER_MAX - airData.trySpawnAirCounter) / (float)(AirData.TRY_COUNTER_MAX);
                    StructureController structure = SpawnStructureInsideRingAngleWithCondition(airSettings, airData.position, 
                        airData.influenceOut.radius * relayAndAirMinDistanceRatioFromOtherAreasCenter * otherAirAreasDistanceReducerFromTries,
                        airData.influenceOut.radius, angleDirection, angle, 
                        spawnPosition => { return CheckIfAirsFarEnough(spawnPosition, airSettings.radius); });
                    if (structure != null)
                    {
                        structure.Land();
                        airData.trySpawnAirCounter = 0;
                        airData.availableAirs--;
                    }
                    else
                    {
                        airData.trySpawnAirCounter++;
                        if (AirData.TRY_COUNTER_MAX <= airData.trySpawnAirCounter)
                        {
                            airData.trySpawnAirCounter = 0;
                            airData.availableAirs--;
                        }
                    }
                }
                else
                {
                    // Zeroing lets the area reach its done state even though its air structures
                    // were never placed.
                    airData.availableAirs = 0;
                }    
                return;
            }
        }

        // An equal or lower random value picks the building branch, otherwise the tower branch; if
        // the chosen branch has nothing pending, the step places nothing.
        if (UnityEngine.Random.value <= probabilityNextSpawnBuildingVsTower)
        {
            // buildings
            // find residential area with not spawned influences for population, spawn one
            foreach (var residentialData in _residentialDatas.Values)
            {
                // The search radius is the smallest influence radius of the structure being
                // placed, taken around the residential's position.
                foreach (var populationInfluenceStructure in residentialData.availablePopulationInfluences)
                {
                    if (CanSpawnAnother(populationInfluenceStructure))
                    {
                        // CanSpawnAnother is checked first so that structures at their count limit
                        // are not searched for.
                        StructureController structure = SpawnStructureAround(populationInfluenceStructure, residentialData.position,
                            populationInfluenceStructure.influencesOut.Min(x => x.radius));
                        if (structure != null)
                        {
                            structure.Land();
                            residentialData.trySpawnPopulationInfluenceCounter = 0;
                            residentialData.availablePopulationInfluences.Remove(populationInfluenceStructure);
                            return;
                        }
                    }
                }
                // A residential area that still has pending entries ends the step here, so areas
                // behind it in the dictionary wait until it is finished.
                if (0 < residentialData.availablePopulationInfluences.Count)
                {
                    // Spawn traitors destroy stuff, or soldiers, clear them so no more spawn when none under limit
                    if (residentialData.availablePopulationInfluences.All(x => !CanSpawnAnother(x)))
                    {
                        // When every pending entry is at its count limit, the whole list is
                        // dropped at once.
                        residentialData.availablePopulationInfluences.Clear();
                        return;
                    }
                    // start removing influences if last spawn residential data fails (possible e.g. when terraformer is without territory and population structure is near)
                    residentialData.trySpawnPopulationInfluenceCounter++;
                    // Ten failed rounds in a row drop the first pending entry, so a structure that
                    // cannot be placed cannot block the area forever.
                    if (ResidentialData.TRY_COUNTER_MAX <= residentialData.trySpawnPopulationInfluenceCounter)
                    {
                        residentialData.trySpawnPopulationInfluenceCounter = 0;
                        residentialData.availablePopulationInfluences.RemoveAt(0);
                    }
                    return;
                }
            }
            // if done spawning, spawn left over buildings so there are interesting buildings there
            foreach (var airData in _airDatas.Values)
            {
                // Only the first area in enumeration order with pending random buildings is served
                // in a step.
                if (0 < airData.availableOtherBuildings)
                {
                    // Makes up to as many weighted draws as buildings remain pending; the loop
                    // bound also shrinks as pending buildings are placed.
                    for (int guard = 0; guard < airData.availableOtherBuildings; guard++)
                    {
                        // not done spawning all, pick one randomly
                        StructureSettings chosenTowerSettings = null;
                        // Roulette pick: with weights 2, 3 and 5 the sum is 10, and a draw of 4.2
                        // passes 2, then reaches 5 and picks the second entry. An empty table
                        // leaves the pick null.
                        float rand = UnityEngine.Random.Range(0f, otherBuildingsSpawnDataWeightsSum);
                        float sum = 0f;
                        foreach (StructureSpawnData structureSpawnData in otherBuildingsSpawnData)
                        {
                            sum += structureSpawnData.weight;
                            // Using <= means a draw exactly at the upper bound still lands on the
                            // last entry.
                            if (rand <= sum)
                            {
                                chosenTowerSettings = structureSpawnData.structureSettings;
                                break;
                            }
                        }
                        if (chosenTowerSettings != null && CanSpawnAnother(chosenTowerSettings))
                        {
                            StructureController structure = SpawnStructureAround(chosenTowerSettings, airData.position,
                                airData.influenceOut.radius);
                            if (structure != null)
                            {
                                structure.Land();
                                airData.availableOtherBuildings--;
                                return;
                            }
                        }
                    }
                    // If every draw failed, one pending building is dropped anyway so the area
                    // keeps moving toward done.
                    airData.availableOtherBuildings--;
                    return;
                }
            }
        }
        else
        {
            // towers
            // find lair that hasnt been covered, spawn 1
            foreach (var airData in _airDatas.Values)
            {
                // Hive-covering towers come before random towers within an area, and the first
                // area with a pending count ends the step.
                if (0 < airData.availableLairSlayers)
                {
                    foreach (var hive in airData.availableHives)
                    {
                        // A destroyed hive compares equal to null, so it is skipped.
                        if (hive == null)
                            continue;
                        if (!CanSpawnAnother(lairSlayerSettings))
                            continue;
                        // Search radius = first-level attack range + hive radius - 2 * tower
                        // radius; for example 30 + 5 - 4 = 31.
                        StructureController structure = SpawnStructureAround(lairSlayerSettings, hive.transform.position,
                            lairSlayerSettings.levels.First().attackRangeRadius + hive.radius - 2 * lairSlayerSettings.radius);
                        if (structure != null)
                        {
                            structure.Land();
                            // The result is cast straight to TowerController, since every tower
                            // setting is spawned through SpawnTower.
                            if (UnityEngine.Random.value <= towerUpgradeProbability)
                            {
                                (structure as TowerController).Upgrade(true);
                            }
                            airData.availableHives.Remove(hive);
                            airData.availableLairSlayers--;
                            return;
                        }
                    }

                    // Spawn traitors destroy stuff, or soldiers, clear them so no more spawn when none under limit
                    if (!CanSpawnAnother(lairSlayerSettings))
                    {
                        // At the count limit no hive can get a tower, so all hives and the pending
                        // count are dropped.
                        airData.availableHives.Clear();
                        airData.availableLairSlayers = 0;
                    }
                    // Otherwise one hive and one pending tower are given up per failed step, so
                    // the area still reaches done.
                    if(0 < airData.availableHives.Count)
                    {
                        airData.availableHives.RemoveAt(0);
                    }
                    if (0 < airData.availableLairSlayers)
                    {
                        airData.availableLairSlayers--;
                    }
                    return;
                }
                else // if no lair slayers anymore to spawn, clear hives, so no more attempt are made in the future
                {
                    // Clearing the hives is needed for DoneSpawning, which also checks that the
                    // hive list is empty.
                    airData.availableHives.Clear();
                }

                if (0 < airData.availableOtherTowers)
                {
                    // Same weighted roulette and failure handling as for random buildings, over
                    // the tower table.
                    for (int guard = 0; guard < airData.availableOtherTowers; guard++)
                    {
                        // not done spawning all, pick one randomly
                        StructureSettings chosenTowerSettings = null;
                        float rand = UnityEngine.Random.Range(0f, otherTowersSpawnDataWeightsSum);
                        float sum = 0f;
                        foreach (StructureSpawnData structureSpawnData in otherTowersSpawnData)
                        {
                            sum += structureSpawnData.weight;
                            if (rand <= sum)
                            {
                                chosenTowerSettings = structureSpawnData.structureSettings;
                                break;
                            }
                        }
                        if (chosenTowerSettings != null && CanSpawnAnother(chosenTowerSettings))
                        {
                            StructureController structure = SpawnStructureAround(chosenTowerSettings, airData.position,
                                airData.influenceOut.radius);
                            if (structure != null)
                            {
                                structure.Land();
                                if (UnityEngine.Random.value <= towerUpgradeProbability)
                                {
                                    (structure as TowerController).Upgrade(true);
                                }
                                airData.availableOtherTowers--;
                                return;
                            }
                        }
                    }
                    // One pending tower is dropped after all draws fail, as in the building
                    // branch.
                    airData.availableOtherTowers--;
                    return;
                }
            }
        }
    }

    #region Structure spawning

    /// <summary>
    /// tryIndex is shared by ref with FindStructureSpawnPosition, so positions that pass placement
    /// but fail the condition also use up the numTryFindSpawnPosition budget.
    /// </summary>
    private StructureController SpawnStructureInsideRingWithCondition(StructureSettings structureSettings, Vector3 searchCenter, float searchRadiusInner, float searchRadiusOuter,
        Func<Vector3, bool> condition)
    {
        // When the ring is too narrow, FindStructureSpawnPosition sets tryIndex to the budget,
        // which ends this loop.
        int tryIndex = 0;
        while (tryIndex < numTryFindSpawnPosition)
        {
            if (FindStructureSpawnPosition(structureSettings, searchCenter, searchRadiusInner, searchRadiusOuter, out var spawnPos, ref tryIndex))
            {
                // Only the first position that passes both placement and the condition is spawned;
                // the result can still be null for settings that are neither building nor tower.
                if (condition(spawnPos))
                {
                    return SpawnStructure(structureSettings, spawnPos);
                }
            }
        }
        return null;
    }
    /// <summary>
    /// Accepts positions whose horizontal direction from the center is within maxAngle degrees of
    /// angleDirection, with the exact center always accepted.
    /// </summary>
    private StructureController SpawnStructureInsideRingAngle(StructureSettings structureSettings, Vector3 searchCenter, float searchRadiusInner, float searchRadiusOuter,
       Vector2 angleDirection, float maxAngle)
    {
        // Vector2.Angle returns 0 to 180 degrees, so a maxAngle of 180 accepts every direction.
        Func<Vector3, bool> condition = delegate(Vector3 spawnPosition)
        {
            Vector3 directionToSearchCenter = (spawnPosition - searchCenter).normalized;
            if (directionToSearchCenter == Vector3.zero) // = if spawn position in in center of structure
            {
                return true;
            }
            // angleDirection.x and y are compared against world x and z of the direction from the
            // center.
            float angle = Vector2.Angle(angleDirection.normalized, new Vector2(directionToSearchCenter.x, directionToSearchCenter.z));
            if (angle <= maxAngle)
            {
                return true;
            }
            return false;
        };
        return SpawnStructureInsideRingWithCondition(structureSettings, searchCenter, searchRadiusInner, searchRadiusOuter, condition);
    }
    /// <summary>
    /// Same wedge test as SpawnStructureInsideRingAngle, but the extra condition must also pass; it
    /// is checked only after the angle test passes.
    /// </summary>
    private StructureController SpawnStructureInsideRingAngleWithCondition(StructureSettings structureSettings, Vector3 searchCenter, float searchRadiusInner, float searchRadiusOuter,
      Vector2 angleDirection, float maxAngle, Func<Vector3, bool> additionalCondition)
    {
        Func<Vector3, bool> condition = delegate(Vector3 spawnPosition)
        {
            Vector3 directionToSearchCenter = (spawnPosition - searchCenter).normalized;
            if (directionToSearchCenter == Vector3.zero) // = if spawn position in in center of structure
            {
                return additionalCondition(spawnPosition);
            }
            float angle = Vector2.Angle(angleDirection.normalized, new Vector2(directionToSearchCenter.x, directionToSearchCenter.z));
            // The && short-circuits, so additionalCondition runs only for positions inside the
            // wedge.
            if (angle <= maxAngle && additionalCondition(spawnPosition))
            {
                return true;
            }
            return false;
        };
        return SpawnStructureInsideRingWithCondition(structureSettings, searchCenter, searchRadiusInner, searchRadiusOuter, condition);
    }
    /// <summary>
    /// Runs a single search with its own fresh budget and no extra condition.
    /// </summary>
    private StructureController SpawnStructureInsideRing(StructureSettings structureSettings, Vector3 searchCenter, float searchRadiusInner, float searchRadiusOuter)
    {
        if (FindStructureSpawnPosition(structureSettings, searchCenter, searchRadiusInner, searchRadiusOuter, out var spawnPos))
        {
            return SpawnStructure(structureSettings, spawnPos);
        }
        return null;
    }
    /// <summary>
    /// With an inner radius of zero, the first try tests the search center itself before any random
    /// offsets.
    /// </summary>
    private StructureController SpawnStructureAround(StructureSettings structureSettings, Vector3 searchCenter, float searchRadius)
    {
        return SpawnStructureInsideRing(structureSettings, searchCenter, 0, searchRadius);
    }

    /// <summary>
    /// Creates a building or tower with a random yaw and registers it in the relay, air and
    /// residential records according to its influence outputs; settings of any other kind return
    /// null and are not registered.
    /// </summary>
    private StructureController SpawnStructure(StructureSettings structureSettings, Vector3 position)
    {
        StructureInfluenceOut influenceOut;
        // Only the yaw is random; x and z rotation stay zero.
        Quaternion rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0);
        StructureController structureController;
        if (structureSettings is BuildingSettings)
        {
            structureController = GameLogic.instance.structureManager.SpawnBuilding(
                GameLogic.instance.player, structureSettings as BuildingSettings, position, rotation);
            spawnedBuildingsCount++;
        }
        else if (structureSettings is TowerSettings)
        {
            structureController = GameLogic.instance.structureManager.SpawnTower(
                GameLogic.instance.player, structureSettings as TowerSettings, position, rotation);
            spawnedTowersCount++;
        }
        else
        {
            // Nothing is counted or registered for this case.
            return null;
        }

        // A structure with an Energy output becomes a relay; the same structure can also become an
        // air area below.
        if (structureController.structureSettings.GetInfluenceOut(StructureInfluenceType.Energy, out influenceOut))
        {
            RelayData relayData = new RelayData();
            relayData.position = position;
            relayData.structure = structureController;
            relayData.influenceOut = influenceOut;
            _relayDatas.Add(structureController, relayData);
        }
        // The air record's pending lists are captured at creation, so resources and hives are
        // those present at that moment.
        if (structureController.structureSettings.GetInfluenceOut(StructureInfluenceType.Air, out influenceOut))
        {
            AirData airData = new AirData();
            airData.position = position;
            airData.structure = structureController;
            airData.influenceOut = influenceOut;
            // Keeps resources whose mine or portal footprint, depending on the sector type, lies
            // in the new area per UnitLocator.IsInArea with full overlap, taken from the resources
            // not yet mined.
            airData.availableSectorResources = _availableSectorResources
                .Where(x => UnitLocator.IsInArea(position, influenceOut.radius, x.transform.position, (x.sector.hasUsableResources ? mineSettings : minePortalSettings).radius, true))
                .ToList();
            // The + 1 makes the int upper bound inclusive, since UnityEngine.Random.Range excludes
            // the max for ints.
            airData.availableRelays = UnityEngine.Random.Range((int)minMaxRelaysAroundAir.x, (int)minMaxRelaysAroundAir.y + 1);
            airData.availableAirs = UnityEngine.Random.Range((int)minMaxAirsAroundAir.x, (int)minMaxAirsAroundAir.y + 1);
            airData.availableOtherBuildings = UnityEngine.Random.Range((int)minMaxOtherBuildingsAroundAir.x, (int)minMaxOtherBuildingsAroundAir.y + 1);
            // Hive search radius = influence radius + tower first-level attack range - 2 * tower
            // radius, matching the reach used when the tower is later placed around a hive;
            // off-scene hives are excluded and Distinct removes repeated entries.
            airData.availableHives = UnitLocator.ComponentsInArea<Hive>(structureController.transform.position, 
                influenceOut.radius + lairSlayerSettings.levels.First().attackRangeRadius - lairSlayerSettings.radius * 2, WorldUtils.HiveLayerMask)
                .Where(x => !x.isOffSceneHive).Distinct().ToList();
            airData.availableLairSlayers = UnityEngine.Random.Range((int)minMaxLairSlayersAroundLair.x, (int)minMaxLairSlayersAroundLair.y + 1);
            airData.availableOtherTowers = UnityEngine.Random.Range((int)minMaxOtherTowersAroundAir.x, (int)minMaxOtherTowersAroundAir.y + 1);
            _airDatas.Add(structureController, airData);

        }
        // Residential structures can be spawned by the random building branch, after which
        // SpawnStep serves them before further random buildings.
        if (structureController is ResidentialController)
        {
            ResidentialController residential = structureController as ResidentialController;
            ResidentialData residentialData = new ResidentialData();
            residentialData.position = position;
            residentialData.structure = structureController;
            // Takes known settings whose influence outputs, excluding Population and Energy, share
            // a type with this residential's essential population modifiers.
            residentialData.availablePopulationInfluences = _structureSpawnDatas.Values
                .Where(x => x.structureSettings.influencesOut.Select(y => y.type).Where(y => y != StructureInfluenceType.Population && y != StructureInfluenceType.Energy).Any(y =>
                    residential.populationProducerSettings.essentialPopulationModifiers.Any(z => z.type == y)))
                .Select(x => x.structureSettings).ToList();
            _residentialDatas.Add(structureController, residentialData);
        }

        return structureController;
    }

    /// <summary>
    /// Checks, in order, the movement boundary, distance from sector resources, required energy and
    /// air coverage, and a sphere cast; any failure returns false with a zero position, and success
    /// returns the ground point under the position.
    /// </summary>
    private bool CanSpawnStructureAt(StructureSettings structureSettings, Vector3 position, out Vector3 spawnPosition)
    {
        // Positions outside the movers' boundary are rejected first, before any cast is made.
        if (!GameLogic.instance.navigationManager.moverMovingBoundary.Contains(position))
        {
            spawnPosition = Vector3.zero;
            return false;
        }
        // Keeps structures off the spot reserved for a resource extractor.
        if (IsToCloseToResource(structureSettings, position))
        {
            spawnPosition = Vector3.zero;
            return false;
        }
        if (structureSettings.essentialInfluencesIn.Contains(StructureInfluenceType.Energy) && !WillHaveEnergy(structureSettings, position))
        {
            spawnPosition = Vector3.zero;
            return false;
        }
        if (structureSettings.essentialInfluencesIn.Contains(StructureInfluenceType.Air) && !WillHaveAir(structureSettings, position))
        {
            spawnPosition = Vector3.zero;
            return false;
        }
        // Any hit of the sphere cast against the structure's radius blocks the spot.
        RaycastHit[] raycastHits = GameLogic.instance.navigationManager.FlyingToGroundPointSphereCast(NavigationManager.SamplingType.TerrainRaycast, position, structureSettings.radius);
        if (0 < raycastHits.Length)
        {
            spawnPosition = Vector3.zero;
            return false;
        }
        // The tested position is then snapped to the terrain ground point.
        spawnPosition = GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, position);
        return true;
    }

    /// <summary>
    /// Like CanSpawnStructureAt but fixed to the resource's position and without the resource
    /// distance check, since the mine is meant to sit on the resource.
    /// </summary>
    private bool CanSpawnMineAt(StructureSettings structureSettings, SectorResource sectorResource, out Vector3 spawnPosition)
    {
        var position = sectorResource.transform.position;
        if (!GameLogic.instance.navigationManager.moverMovingBoundary.Contains(position))
        {
            spawnPosition = Vector3.zero;
            return false;
        }
        if (structureSettings.essentialInfluencesIn.Contains(StructureInfluenceType.Energy) && !WillHaveEnergy(structureSettings, position))
        {
            spawnPosition = Vector3.zero;
            return false;
        }
        if (structureSettings.essentialInfluencesIn.Contains(StructureInfluenceType.Air) && !WillHaveAir(structureSettings, position))
        {
            spawnPosition = Vector3.zero;
            return false;
        }
        // Unlike CanSpawnStructureAt, hits block only when their rigidbody carries IMover or
        // MoveDestination; other hits are allowed.
        RaycastHit[] raycastHits = GameLogic.instance.navigationManager.FlyingToGroundPointSphereCast(NavigationManager.SamplingType.TerrainRaycast, position, structureSettings.radius);
        foreach (RaycastHit raycastHit in raycastHits) // moving unit permits sharing buildings space, so units are manually collected
        {
            if (raycastHit.rigidbody != null)
            {
                if (raycastHit.rigidbody.gameObject.GetComponent<IMover>() != null || raycastHit.rigidbody.gameObject.GetComponent<MoveDestination>() != null)
                {
                    spawnPosition = Vector3.zero;
                    return false;
                }
            }
        }
        spawnPosition = GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, position);
        return true;
    }
    /// <summary>
    /// True when the horizontal distance to the resource of the sector containing the position is
    /// within the extractor radius plus the structure radius; for example 4 + 3 blocks anything
    /// within 7 units.
    /// </summary>
    private bool IsToCloseToResource(StructureSettings structureSettings, Vector3 position)
    {
        Sector sector = GameLogic.instance.sectorManager.GetSector(position);
        if (sector != null && sector.hasAnyResources)
        {
            // Only the sector that contains the position is checked, and y is zeroed so that only
            // horizontal distance counts.
            Vector3 structuresConnectVector = position - sector.sectorResource.transform.position;
            structuresConnectVector.y = 0;
            float distance = structuresConnectVector.magnitude;
            if (sector.hasUsableResources)
            {
                // Usable-resource sectors use the Driller radius and other resource sectors the
                // Excavator radius.
                return distance <= GameLogic.instance.gameSettings.Structure(EStructure.Driller).radius + structureSettings.radius;
            }
            else
            {
                return distance <= GameLogic.instance.gameSettings.Structure(EStructure.Excavator).radius + structureSettings.radius;
            }
        }
        return false;
    }

    /// <summary>
    /// A limit of 0 means unlimited; otherwise the current count must be below it, so limit 3 with
    /// 3 placed returns false.
    /// </summary>
    private bool CanSpawnAnother(StructureSettings structureSettings)
    {
        return structureSettings.structureCountLimit == 0 ||
            GameLogic.instance.player.structures.GetStructuresCount(structureSettings) < structureSettings.structureCountLimit;
    }

    /// <summary>
    /// Starts a fresh attempt budget for a single search.
    /// </summary>
    private bool FindStructureSpawnPosition(StructureSettings structureSettings, Vector3 searchCenter, float searchRadiusInner, float searchRadiusOuter, out Vector3 spawnPosition)
    {
        int tryIndex = 0;
        return FindStructureSpawnPosition(structureSettings, searchCenter, searchRadiusInner, searchRadiusOuter, out spawnPosition, ref tryIndex);
    }
    /// <summary>
    /// Returns the first valid ground position, advancing tryIndex by one per attempt, including
    /// the successful one, so callers can resume the same budget.
    /// </summary>
    private bool FindStructureSpawnPosition(StructureSettings structureSettings, Vector3 searchCenter, float searchRadiusInner, float searchRadiusOuter, out Vector3 spawnPosition, ref int tryIndex)
    {
        // The ring must be at least one structure diameter wide: inner 35, outer 50 and radius 8
        // give width 15 < 16, so the search fails at once.
        float searchRadius = searchRadiusOuter - searchRadiusInner;
        if (searchRadiusInner < 0 || searchRadius < (structureSettings.radius * 2))
        {
            spawnPosition = Vector3.zero;
            // Setting tryIndex to the budget makes callers that loop on it stop.
            tryIndex = numTryFindSpawnPosition;
            return false;
        }

        while (tryIndex < numTryFindSpawnPosition)
        {
            Vector3 testSearchCenter = searchCenter;
            // The exact center is tried only on the first attempt and only when the inner radius
            // is zero.
            if (tryIndex != 0 || searchRadiusInner != 0) // first iteration/try is for testing at center of search center
            {
                Vector2 randomDirection = Vector2.zero;
                while (randomDirection == Vector2.zero) // Get random xy vector and normalize (avoid 0 vector)
                {
                    randomDirection = UnityEngine.Random.insideUnitCircle;
                }
                randomDirection.Normalize();
                // The distance keeps the whole footprint inside the ring, from inner + radius to
                // outer - radius.
                float randomDistance = UnityEngine.Random.Range(searchRadiusInner + structureSettings.radius, searchRadiusOuter - structureSettings.radius);
                // The unit circle direction is laid onto the horizontal x-z plane.
                Vector3 randomPosition = new Vector3(randomDirection.x, 0, randomDirection.y) * randomDistance;
                testSearchCenter += randomPosition;
            }
            if (CanSpawnStructureAt(structureSettings, testSearchCenter, out spawnPosition))
            {
                // The try is counted before returning so a resumed search does not retest the same
                // attempt number.
                ++tryIndex;
                return true;
            }
            ++tryIndex;
        }

        spawnPosition = Vector3.zero;
        return false;
    }

    /// <summary>
    /// True if any live relay covers the footprint per UnitLocator.IsInArea with that relay's
    /// fullOverlap flag; records of destroyed relays are skipped.
    /// </summary>
    private bool WillHaveEnergy(StructureSettings structureSettings, Vector3 position)
    {
        foreach (RelayData x in _relayDatas.Values)
        {
            if (x.structure == null)
                continue;
            // Uses the relay's current transform position rather than the position stored when it
            // was spawned.
            if (UnitLocator.IsInArea(x.structure.transform.position, x.influenceOut.radius, position, structureSettings.radius, x.influenceOut.fullOverlap))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Same test as WillHaveEnergy, against live air areas.
    /// </summary>
    private bool WillHaveAir(StructureSettings structureSettings, Vector3 position)
    {
        foreach (AirData x in _airDatas.Values)
        {
            if (x.structure == null)
                continue;
            if (UnitLocator.IsInArea(x.structure.transform.position, x.influenceOut.radius, position, structureSettings.radius, x.influenceOut.fullOverlap))
            {
                return true;
            }
        }
        return false;
    }
    #endregion
    #region Condition method extensions

    /// <summary>
    /// Rejects a position whose footprint touches the scaled radius around any recorded relay; with
    /// radius 40 and ratio 0.7 each relay keeps a 28-unit zone clear.
    /// </summary>
    private bool CheckIfRelaysFarEnough(Vector3 structurePosition, float structureRadius)
    {
        foreach (RelayData x in _relayDatas.Values)
        {
            var influenceRadius = x.influenceOut.radius * relayAndAirMinDistanceRatioFromOtherAreasCenter;

            // Uses the stored spawn position and partial overlap, and the records include any
            // relay at the area center, such as an HQ with an Energy output.
            if(UnitLocator.IsInArea(x.position, influenceRadius, structurePosition, structureRadius,false))
            {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Same spacing rule as CheckIfRelaysFarEnough, applied to all recorded air areas.
    /// </summary>
    private bool CheckIfAirsFarEnough(Vector3 structurePosition, float structureRadius)
    {
        foreach (AirData x in _airDatas.Values)
        {
            var influenceRadius = x.influenceOut.radius * relayAndAirMinDistanceRatioFromOtherAreasCenter;

            if (UnitLocator.IsInArea(x.position, influenceRadius, structurePosition, structureRadius,false))
            {
                return false;
            }
        }
        return true;
    }
    #endregion
}
