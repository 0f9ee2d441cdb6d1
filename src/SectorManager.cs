/*
 * Sets up every Sector in the scene, and on a new game gives each one its resource. Collectable
 * spawn sites come first, then usable resources grouped by neighbourhood, with a proportional
 * fallback, and empty settings for whatever is left. Init must be called before GetSector or the
 * layer properties, because it stores the NavigationManager they read; it also chooses between
 * random generation and waiting for OnLoadFinished after a save. Sectors are set up through
 * InitSector, which takes a resource from the ResourceGenerator cache or a pool and maps each
 * sector collider back to its sector for raycast lookups. UpdateFlashing is driven once per frame
 * and reports whether it needs another call.
 */
using System.Collections.Generic;
using System.Linq;
using Extensions.System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only _collectableSectorList goes through ISaveLoad; sector resources are rebuilt in
/// OnLoadFinished from the settings each sector already carries.
/// </summary>
public class SectorManager : MonoBehaviour, ISaveLoad {

    /// <summary>
    /// Selects the branch of UpdateFlashing; any value outside these two makes it return false
    /// without touching any sector.
    /// </summary>
    public enum FlashingType {
        Emmision,   //  using sector's emmisive properties
        Highlight,  //  using highlight / outline effect
    }



    [Space (20)]
    [Tooltip ("Max distance in meters between neighbouring sectors ")]
    [SerializeField] private float _roadWidth = 10;
    /// <summary>
    /// Scales the per-neighbourhood target in the concentration pass, so only part of each
    /// resource's share is placed there and the fill pass places the rest.
    /// </summary>
    [SerializeField] [Range (0, 1)] [Tooltip ("Percent of resources that will be generated on the first pass.")] private float _firstPass = 0.8f;
    [SerializeField] private SectorProjector _sectorProjectorPrefab;
    /// <summary>
    /// When set, collectable spawn sites are permuted inside each block of
    /// collectableResourceTypes.Length entries before the list is trimmed.
    /// </summary>
    [SerializeField] private bool _shuffleCollectableResourceTypes;
    [Space (20)]
    [Header ("Flashing")]
    [SerializeField] private FlashingType _flashingType;
    /// <summary>
    /// Seconds. Used as the period of the emission sine wave, as the length of the fade or cooldown
    /// after flashing stops, and inverted for SetResourceFlashing.
    /// </summary>
    [SerializeField] private float _flashTime = 4.0f;
    [Header ("Flashing - emission")]
    [SerializeField] private Vector2 _minMaxFlashValue = new Vector2 (0.0f, 1.0f);
    [Header ("Flashing - highlight")]
    [SerializeField] private bool _flashingOverrideHighlightColor;
    [SerializeField] private Color _flashingHighlightColor = Color.white;

    private Pool _sectorProjectorPool;
    /// <summary>
    /// Filled by InitSector. Dictionary.Add throws on a key that is already present, so each sector
    /// collider can be registered once per manager.
    /// </summary>
    private Dictionary<Collider, Sector> meshToSectorDict = new Dictionary<Collider, Sector>();
    /// <summary>
    /// A plain List, so a sector registered twice stays in it until it is deregistered twice.
    /// </summary>
    private List<Sector> sectorsWithAreasShown = new List<Sector>();
    private List<Sector> _collectableSectorList = new List<Sector>();
    /// <summary>
    /// ResourceGenerator found by tag and used as a resource cache by InitSector. Its GameObject is
    /// destroyed after new-game generation, or after OnLoadFinished when loading.
    /// </summary>
    private ResourceGenerator _ResourcePool;
    private NavigationManager navigationManager;

    public SectorProjector sectorProjectorPrefab { get { return _sectorProjectorPrefab; } }
    public FlashingType flashingType { get { return _flashingType; } }

    public IEnumerable<Sector> sectors
    {
        get { return _sectors; }
    }

    public Pool sectorProjectorPool
    {
        get
        {
            // Created lazily on first access. It stays null while no prefab is assigned, and each
            // access then tries again.
            if (_sectorProjectorPool == null && sectorProjectorPrefab != null)
                _sectorProjectorPool = PoolManager.instance.GetPool(this.gameObject.scene, sectorProjectorPrefab.gameObject);
            return _sectorProjectorPool;
        }
    }

    public LayerMask sectorLayer
    {
        // Reads navigationManager, which is null until Init has run.
        get { return navigationManager.sectorLayer; }
    }

    public LayerMask sectorMask
    {
        get { return navigationManager.sectorMask; }
    }

    public IEnumerable<Sector> collectableSectors { get { return _collectableSectorList; } }

    private Sector[] _sectors;
    private bool _flashing = false;
    /// <summary>
    /// A negative value means no fade or cooldown is pending; it is set to _flashTime on the frame
    /// flashing stops.
    /// </summary>
    private float _flashingCooldown = -1;
    private float _flashingStartTime;
    /// <summary>
    /// _flashingSectors holds the sectors affected last frame, and the double buffer is rebuilt
    /// each frame. Sectors in the first set but not the second have left view and are reset; then
    /// the two sets are swapped.
    /// </summary>
    private HashSet<Sector> _flashingSectors;
    private HashSet<Sector> _flashingSectorsDoubleBuffer;
    private bool awaked = false;
    private SectorResourceProducerManager _SectorResourceProducerManager;

    void Awake () {
        // Init calls Awake explicitly and may run before Unity does. The guard stops a second scan
        // and stops a new producer manager from replacing one that already holds registrations.
        if (awaked)
            return;
        awaked = true;
        // FindObjectsOfType returns only active objects, so inactive sectors are never generated,
        // flashed or saved through this manager.
        _sectors = FindObjectsOfType<Sector>();
        _SectorResourceProducerManager = new SectorResourceProducerManager ();
    }

    // gameLoading - indicates that the game was loaded from a save
    // gameSettings - game settings
    public void Init (bool gameLoading, GameSettings gameSettings, NavigationManager navigationManager) {
        // Makes sure _sectors exists even when Init runs before Unity's Awake.
        Awake();

        this.navigationManager = navigationManager;

        // If no object has the tag, _ResourcePool stays null and InitSector takes every resource
        // from prefab pools.
        var poolObj = GameObject.FindGameObjectWithTag("ResourcesPool");
        if (poolObj != null) {
            _ResourcePool = poolObj.GetComponent<ResourceGenerator>();
        }

        // generate the world map
        if (!gameLoading) {   // if we load from a save we should skip the random generation
            // When loading, generation is skipped and the pool object is kept, because
            // OnLoadFinished still draws resources from it and destroys it afterwards.
            InitSectors(gameSettings);

            // dispose of the resources pool
            if (_ResourcePool != null)
                Destroy (_ResourcePool.gameObject);
        }
    }

    private void InitSectors(GameSettings gameSettings) {
        // Every value of each enum; these lengths set how many collectable sites are picked and
        // how the shuffle blocks are sized.
        var collectableResourceTypes       = (GameResources.CollectableResourceType[])System.Enum.GetValues(typeof(GameResources.CollectableResourceType));
        var usableResourceTypes            = (GameResources.UsableResourceType[])System.Enum.GetValues(typeof(GameResources.UsableResourceType));
        var collectableResourceSpawnDefs   = (Sector.CollectableResourceSpawnDefinition[])System.Enum.GetValues(typeof(Sector.CollectableResourceSpawnDefinition));
        // Types with no settings are dropped, so settingsArray and usableSettingsArray can be
        // shorter than the enums.
        var collectableSettings            = collectableResourceTypes.Select(type => gameSettings.Resource(GameResources.CollectableResourceTypeToResourceType(type))).Where(settings => settings != null);
        var usableSettings                 = usableResourceTypes.Select(type => gameSettings.Resource(GameResources.UsableResourceTypeToResourceType(type))).Where(settings => settings != null);
        var settingsArray                  = collectableSettings.ToArray();
        var usableSettingsArray            = usableSettings.ToArray();
        var playerSettings                 = gameSettings.player;
        Sector[] sectorsCollectable, sectorsUsable;
        // Works on a copy so the order of _sectors, which other loops depend on, is left
        // unchanged.
        var sectorsShuffled                = (Sector[])_sectors.Clone ();
        sectorsShuffled.Shuffle ();

        // initialize collectable resources spawn definitions
        
        var sectorsThatHaveRandomCollectableSpawnDef = sectorsShuffled.Where(sector => sector.canHaveCollectableResource).ToLookup(sector => sector.collectableResourceSpawnDefinition);
        // First throws when a spawn definition has no eligible sector. The catch then empties both
        // arrays, which sends generation to the branch that gives every sector no resource.
        try {
            // pick sectors with collectable resources
            sectorsCollectable = new Sector[collectableResourceSpawnDefs.Length];
            // One site per spawn definition: the first eligible sector in shuffled order.
            for (int i = 0; i < sectorsCollectable.Length; ++i)
                sectorsCollectable[i] = sectorsThatHaveRandomCollectableSpawnDef[collectableResourceSpawnDefs[i]].First();

            if (_shuffleCollectableResourceTypes) {
                // make selection of collectable resources spawn locations random
                for (int i = 0; i < collectableResourceTypes.Length - 1; ++i) {
                    // Random.Range with ints excludes the upper bound. With 3 types and 6 sites:
                    // at i = 0 with r = 2, positions 0 and 2 are swapped, then 3 and 5. At i = 1,
                    // r is in [0, 2) and swaps 1 with 1 + r, then 4 with 4 + r, giving the same
                    // permutation in each block.
                    int randomInterval = Random.Range(0, collectableResourceTypes.Length - i);
                    int index = i;
                    while (index + randomInterval < sectorsCollectable.Length) {
                        var tmp = sectorsCollectable[index];
                        sectorsCollectable[index] = sectorsCollectable[index + randomInterval];
                        sectorsCollectable[index + randomInterval] = tmp;
                        index += collectableResourceTypes.Length;
                    }
                }
            }

            // take the firsts and randomized sectors as collectable resource spawners. Other sectors can have any resources or none at all.
            sectorsCollectable = sectorsCollectable.Take(collectableResourceTypes.Length + GameLogic.instance.difficultySettings.AdditionalCollectableResourceLocations).ToArray();
            // sectorsCollectable has just been cut to the type count plus the difficulty's extra
            // locations. Usable candidates are the remaining eligible sectors in shuffled order,
            // so a collectable site never also gets a usable resource.
            sectorsUsable      = sectorsShuffled.Where(sector => sector.canHaveUsableResource).Except(sectorsCollectable).ToArray();
        } catch (System.Exception) {
            sectorsCollectable = new Sector[0];
            sectorsUsable      = new Sector[0];
        }

        // Generation only runs if there is at least one site per collectable type; an empty array
        // from the catch falls to the else branch.
        if (collectableResourceTypes.Length <= sectorsCollectable.Length) {
            // place collectable resources

            for (int i = 0; i < sectorsCollectable.Length; ++i) {
                // Settings are cycled by index rather than by spawn definition. With 3 settings
                // and 5 sites, sites 0 to 4 get settings 0, 1, 2, 0, 1.
                var settings = settingsArray[i % settingsArray.Length];
                var sector   = sectorsCollectable[i];
                InitSector(false, sector, settings, playerSettings);
                _collectableSectorList.Add (sector);
            }

            if (usableSettingsArray.Length > 0 && sectorsUsable.Length > 0) {
                bool fail = false;
                // Both arrays are indexed by the int value of ResourceType, which assumes that
                // enum's values run from 0 up to its count.
                int[] resourceCount        = new int[System.Enum.GetValues(typeof(GameResources.ResourceType)).Length];
                int[] desiredResourceCount = new int[resourceCount.Length];

                // determine desired count for more concentrated resources
                for (int i = 0; i < usableSettingsArray.Length - 1; ++i) {
                    // Inner loop only finds the slot for this setting's type. With 20 usable
                    // sectors, p = 0.3 gives RoundToInt(6.0) = 6 and p = 0.2 gives 4.
                    for (int j = 0; j < desiredResourceCount.Length; ++j)
                        if ((int)usableSettingsArray[i].resourceType == j)
                            desiredResourceCount[j] = Mathf.RoundToInt(sectorsUsable.Length * usableSettingsArray[i].spawnProbability);
                }
                // determine desired count for resource type with autofill left
                int sum = sectorsUsable.Length;
                for (int i = 0; i < desiredResourceCount.Length; ++i) 
                    sum -= desiredResourceCount[i];
                // The last usable setting gets whatever is left: 20 - 6 - 4 = 10 in the example
                // above. This makes the desired counts add up to sectorsUsable.Length.
                desiredResourceCount[(int)usableSettingsArray[usableSettingsArray.Length - 1].resourceType] = sum;

                // 15 is only the initial capacity; the list grows as needed.
                var resourceSpawnChances = new List<Sector>(15);
                var resourceCountNearby = new int[resourceCount.Length];
                for (int i = 0; i < sectorsUsable.Length; ++i) {
                    var neighbours = sectorsUsable[i].NeighbourUsableArray;
                    // A sector without a neighbour array stops the concentration pass, and the
                    // proportional fallback is used instead.
                    if (neighbours != null) {
                        resourceSpawnChances.Clear();
                        // count how much resources are there in this sector's neighbourhood
                        for (int j = 0; j < resourceCountNearby.Length; ++j)
                            resourceCountNearby[j] = 0;

                        for (int j = 0; j < neighbours.Length; ++j) {
                            if (neighbours[j].hasAnyResources)
                                ++resourceCountNearby[(int)neighbours[j].resourceSettings.resourceType];
                            else
                                resourceSpawnChances.Add(neighbours[j]);
                        }
                        // The sector itself counts as part of its own neighbourhood and is also a
                        // candidate if it is empty.
                        if (sectorsUsable[i].hasAnyResources)
                            ++resourceCountNearby[(int)sectorsUsable[i].resourceSettings.resourceType];
                        else
                            resourceSpawnChances.Add(sectorsUsable[i]);

                        // Candidates are shuffled and then taken from the end, so which empty
                        // neighbour receives a resource is random.
                        resourceSpawnChances.Shuffle();

                        // try to keep resources concentrated in the same sectors based on their probability and desired count, stop when reach first empty neighbour
                        for (int j = 0; j < usableSettingsArray.Length; ++j) {
                            // Truncated target for this neighbourhood. With p = 0.3, _firstPass =
                            // 0.8 and 4 neighbours: 0.3 * 0.8 * 5 = 1.2, which gives 1.
                            var timesItShouldBeSpawned = (int)(usableSettingsArray[j].spawnProbability * _firstPass * (neighbours.Length + 1));
                            var currentResourceTypeIdx = (int)usableSettingsArray[j].resourceType;

                            // Iterating backwards lets RemoveAt(k) drop the used candidate without
                            // shifting the indices still to be visited.
                            for (int k = resourceSpawnChances.Count - 1; 0 <= k; --k) {
                                // Stops as soon as the neighbourhood holds enough of this type, or
                                // the map-wide desired count for it is reached, so the global
                                // totals are never exceeded here.
                                if (resourceCountNearby[currentResourceTypeIdx] >= timesItShouldBeSpawned ||              // currently we have enough of this resource nearby
                                    resourceCount[currentResourceTypeIdx] == desiredResourceCount[currentResourceTypeIdx])     // we already have as much resources of this type as we need, so no need to generate new
                                    break;
                                InitSector(false, resourceSpawnChances[k], usableSettingsArray[j], playerSettings);
                                resourceSpawnChances.RemoveAt(k);
                                ++resourceCountNearby[currentResourceTypeIdx];
                                ++resourceCount[currentResourceTypeIdx];
                            }
                        }
                    } else {
                        // Sectors already given resources in earlier iterations keep them; the
                        // fallback below skips occupied sectors.
                        fail = true;
                        break;
                    }
                }
                if (!fail) {
                    // fill the rest spawn locations
                    var sectorIdx = 0;
                    // sectorIdx is shared across settings and only moves forward. Each type takes
                    // the next empty usable sectors until it reaches its desired count, and this
                    // single walk depends on the counts adding up to sectorsUsable.Length.
                    for (int i = 0; i < usableSettingsArray.Length; ++i) {
                        var currentResourceTypeIdx = (int)usableSettingsArray[i].resourceType;
                        while (desiredResourceCount[currentResourceTypeIdx] > resourceCount[currentResourceTypeIdx]) {
                            if (!sectorsUsable[sectorIdx].hasAnyResources) {
                                InitSector(false, sectorsUsable[sectorIdx], usableSettingsArray[i], playerSettings);
                                ++resourceCount[currentResourceTypeIdx];
                            }
                            ++sectorIdx;
                        }
                    }
                } else {
                    // something went wrong while doing concentrated generation, we just sprinkle resources randomly
                    float spawnProbabilitySum = usableSettingsArray.Sum(settings => settings.spawnProbability);
                    // Shares proportional to probability, truncated. With probabilities 0.5, 0.3,
                    // 0.2 and 11 sectors: 5.5, 3.3 and 2.2 become 5, 3 and 2.
                    int[] sectorsWithResource = usableSettingsArray.Select(settings => (int)((settings.spawnProbability / spawnProbabilitySum) * sectorsUsable.Length)).ToArray();

                    // Truncation leaves the sum short; the last setting takes the gap, so 5, 3, 2
                    // becomes 5, 3, 3 = 11.
                    if (sectorsUsable.Length > sectorsWithResource.Sum()) {
                        // fixing precision error
                        sectorsWithResource[sectorsWithResource.Length - 1] += sectorsUsable.Length - sectorsWithResource.Sum();
                    }

                    // Only fills when the shares exactly cover the sectors, so the contiguous
                    // blocks below stay inside the array.
                    if (sectorsUsable.Length == sectorsWithResource.Sum()) {
                        // in case there is no error with spawnProbabilities try to fill the map
                        int sectorIdx = 0;
                        for (int i = 0; i < usableSettingsArray.Length; ++i) {
                            var currentResourceSettings = usableSettingsArray[i];
                            int amount = sectorsWithResource[i];
                            for (int j = 0; j < amount; ++j) {
                                // Each setting owns a contiguous block of sectorsUsable. Sectors
                                // already filled by the first pass are skipped, so a block can end
                                // up with fewer of its type.
                                var sector = sectorsUsable[sectorIdx + j];
                                if (!sector.hasAnyResources)
                                    InitSector(false, sector, currentResourceSettings, playerSettings);
                            }
                            sectorIdx += amount;
                        }
                    }
                }
            }

            // init the rest of sectors
            foreach (var sector in _sectors.Where(x => !x.hasUsableResources && !x.hasCollectableResources)) {
                // Every sector left without a resource still goes through InitSector, so its
                // colliders are registered and its resource is null.
                InitSector(false, sector, null, null);
            }
        } else {
            // There is no collectable resources, this is a new game in the tutorial mode
            foreach (var sector in _sectors) {
                // With no collectable sites, every sector is initialised without resources.
                InitSector(false, sector, null, null);
            }
        }
    }
    // flashing logic
    // flash - whether to flash this frame
    // returns whether it should be called next frame
    public bool UpdateFlashing (bool flash) {
        // Called once per frame with whether flashing is wanted. It returns false once all effects
        // have been undone, so the caller can stop calling until the next flash request. A first
        // call with flash false also returns false, because _flashingSectors is still null.
        switch (_flashingType) {
            case FlashingType.Emmision:
                if (flash) { // flash this frame
                    // First flashing frame: creates the tracking sets, records the sine phase
                    // origin and hides resource tooltips until flashing fully ends.
                    if (!_flashing) {   // if its the first frame of flashing
                        _flashing = true;
                        _flashingStartTime = Time.time;
                        _flashingSectors = new HashSet<Sector>();
                        _flashingSectorsDoubleBuffer = new HashSet<Sector>();

                        foreach (var sector in _sectors) {
                            if (sector.sectorResource != null) {
                                sector.sectorResource.showTooltip = false;
                            }
                        }
                    }
                    _flashing = true;

                    // Sine mapped to 0..1 with a period of _flashTime. With _flashTime = 4, one
                    // second in gives sin(π/2) = 1, which is the max value; three seconds in gives
                    // the min value.
                    var newFlashValue = Mathf.Lerp (_minMaxFlashValue.x, _minMaxFlashValue.y, (Mathf.Sin ((Time.time - _flashingStartTime) * Mathf.PI * 2.0f / _flashTime) * 0.5f) + 0.5f);
                    // update resource emission
                    foreach (var sector in _sectors) {
                        // Only visible usable-resource sectors pulse. During flashing,
                        // _flashingSectors only grows, so the fade-out later covers every sector
                        // that has pulsed.
                        if (sector.hasUsableResources && sector.sectorResource != null && sector.sectorResource.resourceRenderer.isVisible) {
                            _flashingSectors.Add (sector);
                            sector.SetResourceEmission (newFlashValue);
                        }
                    }
                } else {    // don't flash current frame
                    if (_flashing) {
                        _flashing = false;
                        // Starts the fade-out on the first frame flash is false.
                        _flashingCooldown = _flashTime;
                    }

                    _flashingCooldown -= Time.deltaTime;
                    if (0.0f < _flashingCooldown) {
                        var newFlashValue       = Mathf.Lerp (_minMaxFlashValue.x, _minMaxFlashValue.y, (Mathf.Sin ((Time.time - _flashingStartTime) * Mathf.PI * 2.0f / _flashTime) * 0.5f) + 0.5f);
                        // cooldownRatio rises from 0 toward 1 as the cooldown runs down. Adding it
                        // pushes the value upward; for example, 0.5 + 0.25 = 0.75 one second into
                        // a 4-second fade.
                        float cooldownRatio     = 1.0f - _flashingCooldown / _flashTime;
                        newFlashValue           += cooldownRatio;
                        _flashingSectorsDoubleBuffer.Clear ();

                        // flashing time is not ended yet - we should apply emission changes
                        // update resource emission
                        foreach (var sector in _sectors) {
                            if (sector.hasUsableResources && sector.sectorResource != null && sector.sectorResource.resourceRenderer.isVisible) {
                                _flashingSectorsDoubleBuffer.Add (sector);
                                sector.SetResourceEmission (newFlashValue);
                            }
                        }

                        // restore emission for sectors that are not visible this frame
                        foreach (var sector in _flashingSectors) {
                            // Sectors that dropped out of view get their normal emission back
                            // instead of freezing at a mid-flash value.
                            if (!_flashingSectorsDoubleBuffer.Contains (sector)) {
                                sector.RefreshResourceEmission ();
                            }
                        }

                        // swap containers while they are not emitted
                        var tmp = _flashingSectors;
                        // After the swap, _flashingSectors holds only this frame's visible
                        // sectors; the other set is cleared and reused next frame.
                        _flashingSectors = _flashingSectorsDoubleBuffer;
                        _flashingSectorsDoubleBuffer = tmp;

                        // verify whether the flashing has faded out
                        if (1.0f <= newFlashValue)
                            _flashingCooldown = -1;
                    } else {
                        // end of flashing - set default values of emission
                        if (_flashingSectors != null) {
                            foreach (var sector in _flashingSectors) {
                                sector.RefreshResourceEmission ();
                            }
                            foreach (var sector in _sectors) {
                                if (sector.sectorResource != null) {
                                    sector.sectorResource.showTooltip = true;
                                }
                            }
                            _flashingSectors = null;
                            _flashingSectorsDoubleBuffer = null;
                        }

                        // With both sets null, later calls with flash false keep returning false
                        // here without touching any sector.
                        return false;
                    }
                }

                // new frame should be drawn
                return true;
            case FlashingType.Highlight:
                if (flash) { // flash this frame
                    // First frame: highlights visible usable-resource sectors and starts their
                    // flashing, passing 1 / _flashTime (0.25 for the default 4 seconds).
                    if (!_flashing) {   // if its the first frame of flashing
                        _flashing = true;
                        _flashingSectors = new HashSet<Sector>();
                        _flashingSectorsDoubleBuffer = new HashSet<Sector>();

                        foreach (var sector in _sectors) {
                            if (sector.sectorResource != null) {
                                sector.sectorResource.showTooltip = false;
                            }
                            if (sector.hasUsableResources && sector.sectorResource != null && sector.sectorResource.resourceRenderer.isVisible) {
                                _flashingSectors.Add (sector);
                                if (_flashingOverrideHighlightColor) {
                                    sector.SetResourceHighlightColor (_flashingHighlightColor);
                                }
                                sector.HighlightResource ();
                                sector.SetResourceFlashing (true, 1.0f / _flashTime);
                            }
                        }
                    } else {
                        // Later frames compare this frame's visible set with the previous one.
                        // Newly visible sectors start flashing, and those that left view are fully
                        // reset.
                        _flashingSectorsDoubleBuffer.Clear ();

                        // update resource state
                        foreach (var sector in _sectors) {
                            if (sector.hasUsableResources && sector.sectorResource != null && sector.sectorResource.resourceRenderer.isVisible) {
                                _flashingSectorsDoubleBuffer.Add (sector);
                                if (!_flashingSectors.Contains (sector)) {
                                    if (_flashingOverrideHighlightColor) {
                                        sector.SetResourceHighlightColor (_flashingHighlightColor);
                                    }
                                    sector.HighlightResource ();
                                    sector.SetResourceFlashing (true, 1.0f / _flashTime);
                                }
                            }
                        }
                        foreach (var sector in _flashingSectors) {
                            // A sector no longer visible loses its colour override, flashing and
                            // highlight at once.
                            if (!_flashingSectorsDoubleBuffer.Contains (sector)) {
                                if (_flashingOverrideHighlightColor) {
                                    sector.SetResourceHighlightColor (null);
                                }
                                sector.SetResourceFlashing (false);
                                sector.DehighlightResource ();
                            }
                        }

                        // swap containers while they are not updated
                        var tmp = _flashingSectors;
                        _flashingSectors = _flashingSectorsDoubleBuffer;
                        _flashingSectorsDoubleBuffer = tmp;
                    }
                } else if (_flashing) {    // stop the flash
                    // Flashing stops but the highlight is kept until the cooldown of _flashTime
                    // seconds has passed.
                    _flashing = false;

                    foreach (var sector in _flashingSectors) {
                        sector.SetResourceFlashing (false);
                    }

                    _flashingCooldown = _flashTime;
                } else {
                    // cooldown after flash
                    _flashingCooldown -= Time.deltaTime;
                    // When the cooldown runs out, the remaining highlights are removed, tooltips
                    // come back and the sets are dropped, so further calls return false
                    // immediately.
                    if (_flashingCooldown <= 0) {
                        if (_flashingSectors != null) {
                            foreach (var sector in _flashingSectors) {
                                if (_flashingOverrideHighlightColor) {
                                    sector.SetResourceHighlightColor (null);
                                }
                                sector.DehighlightResource ();
                            }
                            foreach (var sector in _sectors) {
                                if (sector.sectorResource != null) {
                                    sector.sectorResource.showTooltip = true;
                                }
                            }
                            _flashingSectors = null;
                            _flashingSectorsDoubleBuffer = null;
                        }

                        return false;
                    }
                }

                // new frame should be drawn
                return true;
            default:
                // An unknown flashing type needs no further frames.
                return false;
        }
    }

    // register sector area that is shown
    //  area will be refreshed on map change when oopened.
    public void RegisterSectorAreaShown (Sector sector) {
        // RefreshShownSectorAreas refreshes only sectors registered here.
        sectorsWithAreasShown.Add (sector);
    }

    // deregister sector area that is hidden
    //  area will not be refreshed on map change when closed.
    public void DeregisterSectorAreaShown (Sector sector) {
        sectorsWithAreasShown.Remove (sector);
    }

    // refresh all shown areas
    public void RefreshShownSectorAreas () {
        foreach (var sector in sectorsWithAreasShown) {
            // Each registered entry is refreshed, so a sector added twice is refreshed twice.
            sector.RefreshShownArea ();
        }
    }

    /// <summary>
    /// Null resourceSettings gives a sector with no resource object.
    /// </summary>
    private void InitSector(bool gameLoading, Sector sector, GameResourceSettings resourceSettings, GamePlayerSettings playerSettings) {
        // generate the world map, try to get the resource from the cache
        SectorResource resource = null;
        if (_ResourcePool != null && resourceSettings != null) {
            // The generator cache is tried first; this only happens while _ResourcePool exists,
            // which is during generation or before OnLoadFinished finishes.
            resource = _ResourcePool.GetResource(resourceSettings);
        }

        // if no resource was retrieved from the cache, take one from the prefab's pool
        if (resource == null && resourceSettings != null) {
            // Falls back to a pooled instance of the settings prefab, which must carry a
            // SectorResource component.
            resource = PoolManager.instance.GetPool(this.gameObject.scene, resourceSettings.prefab).TakeInstance().GetComponent<SectorResource>();
        }

        sector.Init(gameLoading, this, resourceSettings, playerSettings, resource);

        // save the mech collider to the sector instance for a future use
        foreach (var mesh in sector.sectorMeshes) {
            // A second call for the same sector would try to add the same colliders again.
            meshToSectorDict.Add (mesh, sector);
        }
    }

    // return the sector that is located under the given position
    public Sector GetSector (Vector3 position) {
        // The ray starts 1 unit above the ground-plane point and is 2 units long, so it hits
        // sector colliders within 1 unit above or below the plane. Trigger colliders count.
        Vector3 rayOrigin = navigationManager.GetGroundPlanePoint (position) + new Vector3 (0, 1, 0);
        RaycastHit hit;

        // cast a ray from origin to its orthogonal projection on the ground
        Physics.Raycast (rayOrigin, Vector3.down, out hit, 2, sectorMask, QueryTriggerInteraction.Collide);
        // hit stays default when nothing is hit, so its collider is null. A hit on a collider not
        // registered by InitSector returns null from TryGetValue.
        if (hit.collider != null) {
            // get the sector from the collider
            Sector selectedSector = null;
            meshToSectorDict.TryGetValue (hit.collider, out selectedSector);

            return selectedSector;
        }
        return null;
    }

    // return a list of position of the specified resource type
    public List<Vector3> GetCollectableResourcePositions(GameResources.CollectableResourceType Resource)
    {
        List<Vector3> resList = new List<Vector3>();
        for (int i = 0; i < _collectableSectorList.Count; ++i)
        {
            // Matches by the sector's spawn definition, not by the settings it was given, and
            // reads the position of the sector's resource object.
            if (Sector.GetCollectableResourceFromSpawnDefinition(_collectableSectorList[i].collectableResourceSpawnDefinition) == Resource)
                resList.Add(_collectableSectorList[i].sectorResource.transform.position);
        }
        return resList;
    }

    public void UpdateSectorResourceProducers (float deltaTime) {
        // Advances all registered producers by the given time step.
        _SectorResourceProducerManager.Update (deltaTime);
    }

    public void RegisterResourceProducer (Sector sectorResourceProducer) {
        _SectorResourceProducerManager.RegisterProducer (sectorResourceProducer);
    }
    public void DeregisterResourceProducer (Sector sectorResourceProducer) {
        _SectorResourceProducerManager.DeregisterProducer (sectorResourceProducer);
    }

    public void SaveGame(ISaveLoadContext ctx)
    {
        // Only this list is written; all other state is rebuilt when the game loads.
        ctx.Custom("_collectableSectorList", _collectableSectorList);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        // The stored list replaces the current one; the current list is passed as the second
        // argument.
        _collectableSectorList = (List<Sector>)ctx.Custom("_collectableSectorList", _collectableSectorList);
    }

    public void OnLoadFinished(GamePlayerSettings playerSettings)
    {
        for (int i = 0; i < _sectors.Length; ++i)
        {
            if (_sectors[i].resourceSettings != null)
            {
                // gameLoading is true, and each sector is initialised again with the settings it
                // already carries. Because _ResourcePool is still alive here, the cache can be
                // used.
                InitSector(true, _sectors[i], _sectors[i].resourceSettings, playerSettings);
            }
            else
            {
                InitSector(true, _sectors[i], null, null);
            }

            // Called only after the sector has its resource and manager reference.
            _sectors[i].OnLoadFinished();
        }

        // dispose of the resources pool
        if (_ResourcePool != null)
            Destroy(_ResourcePool.gameObject);
    }
}
