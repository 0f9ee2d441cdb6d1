/*
 * Keeps the list of live enemies, watches them for getting stuck or losing their route, and
 * decides when new enemy types become unlocked. Enemies enter through SpawnEnemy or, during a
 * load, GetLoadingInstance; both go through InstantiateEnemy, which uses a pool when one exists.
 * An enemy leaves the list when its died event fires. Update first checks pending unlocks, then
 * alternates between a 5-second wait and a sweep of enemyList at three entries per frame. The
 * sweep changes the avoidance priority of stuck enemies through _StuckList and re-targets enemies
 * near their final destination. The unlock state is kept in two slots, one set by play time and
 * one by wave power ratio, and is saved and restored through ISaveLoad.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using Extensions.UnityEngine;

public class EnemyManager : MonoBehaviour, ISaveLoad
{
    /// <summary>
    /// Per-enemy record used by the stuck sweep. position is where the enemy stood at its last
    /// check while it had a path, and destination is the destination seen at its last check while
    /// its path was pending. Because this is a struct, Update copies an entry, changes the copy and
    /// writes it back into the list.
    /// </summary>
    private struct EnemyWithData
    {
        public EnemyController enemy;
        public Vector3 position;
        public Vector3 destination;

        public EnemyWithData(EnemyController enemy, Vector3 position, Vector3 destination)
        {
            this.enemy = enemy;
            this.position = position;
            this.destination = destination;
        }
    }

    /// <summary>
    /// Entry of _StuckList. oldPriority is the avoidance priority before AddStuck changed it, so
    /// RemoveStuck can restore it. newPriority is the value that was assigned. position is where
    /// the enemy stood when it was added, which AddStuck uses to drop entries that have moved more
    /// than 20 units.
    /// </summary>
    private struct EnemyPositionPriority
    {
        public EnemyController enemy;
        public Vector3 position;
        public int newPriority;
        public int oldPriority;

        public EnemyPositionPriority(EnemyController enemy, Vector3 position, int oldPriority, int newPriority)
        {
            this.enemy = enemy;
            this.position = position;
            this.oldPriority = oldPriority;
            this.newPriority = newPriority;
        }
    }


    private GameLogic gameLogic;
    private PoolManager poolManager;


    /// <summary>
    /// Enemies created by a spawn, or restored by LoadGame, in the order they were added. Remove
    /// shifts _stuckIndex so that the sweep resumes at the same enemy.
    /// </summary>
    private List<EnemyWithData> enemyList = new List<EnemyWithData>();
    /// <summary>
    /// Seconds of waiting between sweeps. An enemy that moved 2 units or less (x plus z distance)
    /// since its last check counts as stuck.
    /// </summary>
    private const float STUCK_CHECK_TIME = 5;
    private const float STUCK_MANHATTAN_DISTANCE = 2;
    /// <summary>
    /// Only enemies within this x plus z distance of their final destination get the path checks in
    /// Update.
    /// </summary>
    private const float CHECK_PATH_NOT_FOUND_MANHATTAN_DISTANCE = 200;
    /// <summary>
    /// Next enemyList entry the sweep will check. _stuckWait is true during the wait phase.
    /// </summary>
    private int _stuckIndex;
    private float _stuckTimer;
    private bool _stuckWait = true;
    /// <summary>
    /// Enemies whose avoidance priority was changed, kept in ascending order of newPriority.
    /// </summary>
    private List<EnemyPositionPriority> _StuckList = new List<EnemyPositionPriority>();


    /// <summary>
    /// Pending unlock candidates, null when no candidate is queued. A time of -1 means not
    /// scheduled. For the wave-power slot, the time stays -1 until the hive manager's
    /// maxWavePowerRatio reaches the drawn threshold.
    /// </summary>
    private EnemySettings _nextTimeUnlockEnemy;
    private EnemySettings _nextWavePowerRatioUnlockEnemy;
    private float _nextTimeUnlockTime = -1.0f;
    private float _nextWavePowerRatioUnlockTime = -1.0f;
    private float _nextWavePowerRatioUnlockWavePowerRatio = -1.0f;
    private const float UNLOCK_WAIT_FOR_PEACE_TIME_INTERVAL = 30.0f;
    /// <summary>
    /// Delay before retrying an unlock that became due outside peace. It stays 1 second unless Init
    /// finds hive settings.
    /// </summary>
    private float unlockWaitForPeaceTimeInterval = 1.0f;
    private List<EnemySettings> _unlockedEnemyTypes = new List<EnemySettings>();
    /// <summary>
    /// Enemies created by GetLoadingInstance during a load. OnLoadFinished processes them and then
    /// clears the list.
    /// </summary>
    private List<EnemyController> _loadedEnemies;

    /// <summary>
    /// Highest combatStrength among the unlocked types, or 1 when no type is unlocked.
    /// </summary>
    public float maxUnlockedEnemyTypeCombatStrength { get; private set; }
    public GameSettings gameSettings { get; private set; }
    public AIHivesSettings aiHivesSettings { get; private set; }
    public NavigationManager navigationManager { get; private set; }
    public StructureManager structureManager { get; private set; }
    public IEnumerable<EnemySettings> unlockedEnemyTypes { get { return _unlockedEnemyTypes; } }
    public int unlockedEnemyCount { get { return _unlockedEnemyTypes.Count; } }

    public event Action<EnemyManager, EnemySettings> OnEnemyTypeUnlocked;

    public bool IsSpring { get; private set; }
    public event Action<EnemyManager> OnSpringEntered;

    void Update()
    {
        // Nothing runs while the game is loading or saving, including the unlock checks.
        if (GameLogic.isLoadingSaving) return;
        TryUnlockNextEnemyType();

        // The timer is not reset when a sweep ends. Time spent sweeping therefore counts toward
        // the next wait: a sweep that lasts 2 seconds leaves 3 seconds of waiting.
        _stuckTimer += Time.deltaTime;
        if (_stuckWait)
        {
            if (_stuckTimer >= STUCK_CHECK_TIME)
            {
                _stuckWait = false;
                _stuckTimer = 0;
            }
        }
        else
        {
            // Up to three entries are checked per frame, so 30 enemies take 10 frames. The break
            // below can end a frame's checks early.
            const int PER_FRAME_CHECK_AMOUNT = 3;
            for (int i = 0; i < PER_FRAME_CHECK_AMOUNT; i++)
            {
                if (_stuckIndex < enemyList.Count)
                {
                    var enemyData = enemyList[_stuckIndex];
                    EnemyController enemy = enemyData.enemy;
                    Vector3 pos = enemy.transform.position;
                    var newEnemyData = enemyData;
                    // Only enemies with a path are compared. Their recorded position is refreshed
                    // on each check. Right after Add or LoadGame the recorded position is the zero
                    // vector, so the first comparison is made against the origin.
                    if (enemy.hasPath)
                    {
                        newEnemyData.position = pos;
                        enemyList[_stuckIndex] = newEnemyData;
                        var manhattanDistance = Mathf.Abs(pos.x - enemyData.position.x) + Mathf.Abs(pos.z - enemyData.position.z);
                        if (manhattanDistance <= STUCK_MANHATTAN_DISTANCE) AddStuck(enemy);
                    }

                    // Near the final destination, a path that does not reach it leads to a new
                    // target at the sector center. A path that is still pending for the same
                    // destination as at the last check gets a forced recalculation.
                    var finalDistination = enemy.finalDestination;
                    if (finalDistination != null)
                    {
                        var manhattanDistance = Mathf.Abs(pos.x - finalDistination.Value.x) + Mathf.Abs(pos.z - finalDistination.Value.z);
                        if (manhattanDistance <= CHECK_PATH_NOT_FOUND_MANHATTAN_DISTANCE)
                        {
                            if (enemy.hasPath)
                            {
                                if (!newEnemyData.enemy.isPathToDestination) SetNewPathDestination(newEnemyData.enemy);
                            }
                            else if (enemy.pathPending)
                            {
                                // The destination is recorded each time the path is found pending.
                                // If it equals the previous record, the path stayed pending across
                                // two sweeps without the target changing.
                                newEnemyData.destination = enemyData.enemy.destination;
                                enemyList[_stuckIndex] = newEnemyData;
                                if (enemyData.destination == newEnemyData.destination)
                                {
                                    enemy.ForcePathRecalc(true);
                                    if (!newEnemyData.enemy.isForcedPathToDestination) SetNewPathDestination(newEnemyData.enemy);
                                    // The index is advanced here because the break skips the
                                    // increment below, and the rest of this frame's checks are
                                    // dropped.
                                    ++_stuckIndex;
                                    break;
                                }
                            }
                        }
                    }
                    ++_stuckIndex;
                }
            }
            // The sweep ends when the index passes the end, which happens at once for an empty
            // list, and then the wait phase starts again.
            if (_stuckIndex >= enemyList.Count)
            {
                _stuckIndex = 0;
                _stuckWait = true;
            }
        }
    }

    /// <summary>
    /// Stores the shared references. On a new game it unlocks every startUnlocked type without
    /// queuing after each one, then computes the strength and queues once. When loading, the unlock
    /// state comes from LoadGame and the queueing from OnLoadFinished.
    /// </summary>
    public void Init(bool gameLoading, GameLogic gameLogic, GameSettings gameSettings, NavigationManager navigationManager, StructureManager structureManager)
    {
        this.gameSettings = gameSettings;
        this.aiHivesSettings = gameSettings.aiHives;
        this.gameLogic = gameLogic;
        this.navigationManager = navigationManager;
        this.structureManager = structureManager;
        poolManager = PoolManager.tryInstance;
        maxUnlockedEnemyTypeCombatStrength = 1.0f;
        // The peace retry delay is capped at 30 seconds and at three quarters of the minimum peace
        // time, so a retry can fall inside the next peace phase. Without hive settings the default
        // interval is kept.
        if (aiHivesSettings != null)
            unlockWaitForPeaceTimeInterval = Mathf.Min(UNLOCK_WAIT_FOR_PEACE_TIME_INTERVAL, aiHivesSettings.minMaxPeaceTime.x * 0.75f);

        if (aiHivesSettings != null && !gameLoading)
        {
            foreach (var enemyData in aiHivesSettings.enemyList)
            {
                if (enemyData.startUnlocked) UnlockEnemyType(enemyData.enemySettings, false);
            }
            UpdateMaxUnlockedEnemyTypeCombatStrength();
            QueueNextEnemyTypeUnlock();
        }
    }

    /// <summary>
    /// Builds an enemy from a pool if one exists for the prefab, or else from the prefab directly.
    /// During a load the instance is not parented, placed, activated, registered in enemyList or
    /// subscribed to died, and gets a null structure priority; OnLoadFinished subscribes it later.
    /// Otherwise, a missing structure priority defaults to ClosestToEnemyStructurePriority, and an
    /// enemy without a hive is made targetable.
    /// </summary>
    private EnemyController InstantiateEnemy(bool gameLoading, Hive hive, EnemySettings enemySettings,
        StructurePriority structurePriority, Vector3 position, Quaternion rotation)
    {
        Action<GameObject> initialize = inactiveInstance =>
        {
            if (!gameLoading)
            {
                inactiveInstance.transform.SetParent(transform);
                inactiveInstance.transform.position = position;
                inactiveInstance.transform.rotation = rotation;
            }

            EnemyController enemy = inactiveInstance.GetComponent<EnemyController>();
            if (enemy != null)
            {
                enemy.Init(gameLoading, hive, navigationManager, (gameLoading) ? null : (structurePriority ?? new ClosestToEnemyStructurePriority(enemy, structureManager)), enemySettings, gameSettings.bullet, gameLogic.difficultySettings);
                if (!gameLoading)
                {
                    if (hive == null)
                        enemy.MakeTargetable();

                    Add(enemy);
                    enemy.died += OnEnemyDied;
                }
            }
        };

        Pool pool = null;
        if (poolManager != null)
            pool = poolManager.GetPool(gameObject.scene, enemySettings.prefab);
        GameObject instance;
        if (pool != null)
        {
            if (!gameLoading)
                instance = pool.TakeInstance(initialize);
            else
            {
                instance = pool.TakeInactiveInstance();
                initialize(instance);
            }
        }
        else
        {
            // Without a pool the instance is created inactive, so initialize runs before it
            // becomes active, and it is activated only outside a load.
            instance = enemySettings.prefab.InstantiateInactive();
            instance.name = enemySettings.prefab.name;
            if (initialize != null) initialize(instance);
            if (!gameLoading)
                instance.SetActive(true);
        }

        return instance.GetComponent<EnemyController>();
    }

    public EnemyController SpawnEnemy(Hive hive, EnemySettings enemySettings, Vector3 position, Quaternion rotation)
    {
        return SpawnEnemy(hive, enemySettings, null, position, rotation);
    }

    /// <summary>
    /// Returns null and spawns nothing when the settings or their prefab are missing.
    /// </summary>
    public EnemyController SpawnEnemy(Hive hive, EnemySettings enemySettings, StructurePriority structurePriority, Vector3 position, Quaternion rotation)
    {
        if (enemySettings == null || enemySettings.prefab == null) return null;
        return InstantiateEnemy(false, hive, enemySettings, structurePriority, position, rotation);
    }

    public EnemyController SpawnEnemy(Hive hive, GameObject prefab, Vector3 position, Quaternion rotation)
    {
        // Settings are looked up by prefab name. Without gameSettings, null settings are passed
        // on, so no enemy is spawned.
        return SpawnEnemy(hive, gameSettings ? gameSettings.Enemy(prefab.name) : null, position, rotation);
    }

    /// <summary>
    /// Re-targets the enemy to the center of the sector that holds its final destination, projected
    /// onto the ground navmesh and sampled within 2 units for the enemy's area mask. If sampling
    /// fails, it uses a point beside a structure within 2 units of the center. It tries structures
    /// from StructuresInArea first, then any StructureController on the placement obstacle layers.
    /// The destination is set only when the final hit has its hit flag set.
    /// </summary>
    private void SetNewPathDestination(EnemyController enemy)
    {
        if (enemy.finalDestination == null) return;
        Sector sector = GameLogic.instance.sectorManager.GetSector(enemy.finalDestination.Value);
        if (sector == null) return;
        Vector3 destinationPosition = sector.sectorCenter;
        Vector3 navMeshPoint = navigationManager.GetGroundNavMeshPoint(destinationPosition);
        NavMeshHit hit;
        if (!NavMesh.SamplePosition(navMeshPoint, out hit, 2f, enemy.areaMask))
        {
            var structures = UnitLocator.StructuresInArea<StructureController>(destinationPosition, 2f, false);
            bool result = GetPointNextToStructure(structures, navMeshPoint, out hit, enemy);
            if (!result)
            {
                structures = UnitLocator.ComponentsInArea<StructureController>(destinationPosition, 2f, WorldUtils.PlacementObstacleLayerMask);
                result = GetPointNextToStructure(structures, navMeshPoint, out hit, enemy);
            }
            if(!result)
                Debug.LogError("Something wrong with sector center of " + sector.name);
        }
        if (hit.hit) enemy.SetDestination(hit.position);
    }

    /// <summary>
    /// Uses only the first structure enumerated. It places a point one structure radius away from
    /// the structure's navmesh point, toward the sector center, or along +Z when the two points are
    /// within about 0.32 units (a squared distance of 0.1). It then raycasts over the navmesh back
    /// to the structure. The method returns true whenever there is at least one structure, whatever
    /// the raycast found.
    /// </summary>
    private bool GetPointNextToStructure(IEnumerable<StructureController> structures, Vector3 sectorCenterOnNavMesh, out NavMeshHit hit, EnemyController enemy)
    {
        foreach (var structure in structures)
        {
            var structureOnNavMesh = navigationManager.GetGroundNavMeshPoint(structure.transform.position);
            var direction = sectorCenterOnNavMesh - structureOnNavMesh;
            var pos = Vector3.SqrMagnitude(direction) > 0.1f
                ? structureOnNavMesh + direction.normalized * structure.radius
                : structureOnNavMesh + Vector3.forward * structure.radius;
            NavMesh.Raycast(pos, structureOnNavMesh, out hit, enemy.areaMask);
            return true;
        }
        hit = default(NavMeshHit);
        return false;
    }

    private bool Contains(EnemyController enemy)
    {
        for (int i = 0; i < enemyList.Count; i++)
        {
            if (enemy == enemyList[i].enemy) return true;
        }
        return false;
    }

    /// <summary>
    /// Removes the first matching entry. If that entry was before the sweep index, the index drops
    /// by one so the next entry is not skipped. For example, with _stuckIndex 5 and entry 2
    /// removed, the old entry 5 is now at 4 and the index becomes 4. The enemy's avoidance priority
    /// is also restored through RemoveStuck.
    /// </summary>
    private bool Remove(EnemyController enemy)
    {
        for (int i = 0; i < enemyList.Count; i++)
        {
            if (enemy == enemyList[i].enemy)
            {
                enemyList.RemoveAt(i);
                if (i < _stuckIndex && _stuckIndex > 0) _stuckIndex--;
                RemoveStuck(enemy);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The zero vectors are placeholders until the sweep records real values.
    /// </summary>
    private void Add(EnemyController enemy)
    {
        enemyList.Add(new EnemyWithData(enemy, Vector3.zero, Vector3.zero));
    }

    private bool RemoveStuck(EnemyController enemy)
    {
        for (int i = 0; i < _StuckList.Count; i++)
        {
            if (enemy == _StuckList[i].enemy)
            {
                EnemyPositionPriority enemyData = _StuckList[i];
                // Puts back the avoidance priority the enemy had before AddStuck changed it.
                enemyData.enemy.avoidancePriority = _StuckList[i].oldPriority;
                _StuckList.RemoveAt(i);
                return true;
            }
        }
        return false;
    }

    private void AddStuck(EnemyController enemy)
    {
        // The reverse scan also prunes entries that no longer have a path or have moved more than
        // 20 units (x plus z) from where they were added. It returns early if the enemy is already
        // listed, but only after pruning the entries above its index.
        for (int i = _StuckList.Count - 1; i >= 0; i--)
        {
            EnemyPositionPriority enemyData = _StuckList[i];
            if (enemyData.enemy == enemy) return;

            EnemyPositionPriority stuckEnemy = _StuckList[i];
            if (!stuckEnemy.enemy.hasPath)
                _StuckList.RemoveAt(i);
            else
            {
                EnemyPositionPriority stuckEnemyData = _StuckList[i];
                var pos = stuckEnemyData.enemy.transform.position;
                var manhattanDistance = Mathf.Abs(pos.x - _StuckList[i].position.x) + Mathf.Abs(pos.z - _StuckList[i].position.z);
                const float stuckCheckManhattanDistance = 20;
                if (manhattanDistance > stuckCheckManhattanDistance) _StuckList.RemoveAt(i);
            }
        }

        int oldPriority = enemy.avoidancePriority;
        EnemyPositionPriority inputStuckEnemyData = new EnemyPositionPriority(enemy, enemy.transform.position, oldPriority, oldPriority);

        // _StuckList stays sorted by newPriority.
        int idx = 0, idxPriority = 0, foundPriority = -1, foundIndex = -1;
        // Looks for the free priority closest to the enemy's current one. For example, with old
        // priority 50 and entries [0,1,3], the gap 2 is found, and then last+1 = 4 is closer to
        // 50. Since 4 is below 50, the result is 50, inserted at the end, giving [0,1,3,50]. With
        // an empty list the enemy keeps its own priority at index 0.
        if (_StuckList.Count > 0)
        {
            for (; idx < _StuckList.Count; idx++)
            {
                EnemyPositionPriority stuckEnemyData = _StuckList[idx];
                if (stuckEnemyData.newPriority == idxPriority)
                    ++idxPriority;
                else
                {
                    EnemyPositionPriority stuckEnemyNewData = _StuckList[idx];
                    if (stuckEnemyNewData.newPriority > idxPriority)
                    {
                        if (foundPriority == -1 || Mathf.Abs(idxPriority - oldPriority) < Mathf.Abs(foundPriority - oldPriority))
                        {
                            foundPriority = idxPriority;
                            foundIndex = idx;
                            //check next because could be smaller then foundPriority
                            --idx;
                            ++idxPriority;
                        }
                    }
                }
                // Stops the scan once the candidate priority reaches 99.
                if (idxPriority == 99) break;
            }

            EnemyPositionPriority lastElement = _StuckList[_StuckList.Count - 1];
            // Appending after the last entry is considered only while the result stays at 98 or
            // below.
            if (lastElement.newPriority < 98)
            {
                EnemyPositionPriority lastStuckEnemyData = _StuckList[_StuckList.Count - 1];
                if (Mathf.Abs(lastStuckEnemyData.newPriority + 1 - oldPriority) < Mathf.Abs(foundPriority - oldPriority))
                {
                    EnemyPositionPriority lastStuckEnemyNewData = _StuckList[_StuckList.Count - 1];
                    foundPriority = lastStuckEnemyNewData.newPriority + 1;
                    foundIndex = _StuckList.Count;
                    if (foundPriority < oldPriority) foundPriority = oldPriority;
                }
            }
        }
        else
        {
            foundPriority = oldPriority;
            foundIndex = 0;
        }

        // If no gap or append position was chosen, a random priority from 0 to 98 is used. It is
        // inserted before the first larger entry, so the list stays in order.
        if (foundPriority == -1)
        {
            foundPriority = UnityEngine.Random.Range(0, 99); foundIndex = 0;
            for (; foundIndex < _StuckList.Count; foundIndex++)
            {
                if (_StuckList[foundIndex].newPriority > foundPriority) break;
            }
        }

        inputStuckEnemyData.newPriority = foundPriority;
        inputStuckEnemyData.enemy.avoidancePriority = foundPriority;
        _StuckList.Insert(foundIndex, inputStuckEnemyData);
    }
    #region ENEMY TYPE UNLOCK MANAGEMENT

    /// <summary>
    /// Takes effect only once. It unlocks one named type through the public overload, which also
    /// queues the next unlock, then raises OnSpringEntered, adds to an achievement and reveals two
    /// hidden research entries.
    /// </summary>
    public void EnterSpringTime()
    {
        if (IsSpring) return;
        IsSpring = true;
        UnlockEnemyType(GameLogic.instance.gameSettings.Enemy("SpitFly"));

        if (OnSpringEntered != null)
            OnSpringEntered(this);

        AchievementManager.instance.AddAmount(EAchievement.SpringtimeForHaya, 1);
        GameLogic.instance.ResearchManager.ShowHiddenResearch(new EResearch[] { EResearch.Droner, EResearch.DronerUpgrade });
    }

    public void UnlockEnemyType(EnemySettings enemy)
    {
        UnlockEnemyType(enemy, true);
    }

    /// <summary>
    /// Does nothing for a type that is already unlocked. Any pending slot that pointed at this type
    /// is cleared, so a later queue call can fill it. The event fires after the strength update and
    /// after any queueing.
    /// </summary>
    private void UnlockEnemyType(EnemySettings enemy, bool queueNextOne)
    {
        if (!_unlockedEnemyTypes.Contains(enemy))
        {
            _unlockedEnemyTypes.Add(enemy);
            if (_nextTimeUnlockEnemy == enemy)
            {
                _nextTimeUnlockEnemy = null;
                _nextTimeUnlockTime = -1.0f;
            }
            if (_nextWavePowerRatioUnlockEnemy == enemy)
            {
                _nextWavePowerRatioUnlockEnemy = null;
                _nextWavePowerRatioUnlockTime = -1.0f;
                _nextWavePowerRatioUnlockWavePowerRatio = -1.0f;
            }
            UpdateMaxUnlockedEnemyTypeCombatStrength();
            if (queueNextOne) QueueNextEnemyTypeUnlock();
            if (OnEnemyTypeUnlocked != null)
                OnEnemyTypeUnlocked.Invoke(this, enemy);
        }
    }

    /// <summary>
    /// Passes false, so nothing is queued here. Slots that pointed at types unlocked here are
    /// cleared by UnlockEnemyType.
    /// </summary>
    public void UnlockAllEnemyTypes()
    {
        foreach (var enemyData in aiHivesSettings.enemyList)
        {
            if (!_unlockedEnemyTypes.Contains(enemyData.enemySettings)) UnlockEnemyType(enemyData.enemySettings, false);
        }
    }

    /// <summary>
    /// Fills only empty slots. Candidates must have settings, not be unlocked, and not be marked
    /// ignoreUnlock or startUnlocked. The time slot takes the candidate with the smallest
    /// minMaxUnlockTimeInMin.x and draws its time from minMaxUnlockTime. The wave-power slot takes
    /// the smallest minMaxUnlockWavePowerRatio.x and draws a threshold in that range. Ties go to
    /// the earlier list entry. Both slots can hold the same type, and when no candidate remains a
    /// slot stays null.
    /// </summary>
    private void QueueNextEnemyTypeUnlock()
    {
        if (_nextTimeUnlockEnemy != null && _nextWavePowerRatioUnlockEnemy != null) return;

        AIHivesSettings.EnemyData? nextTimeEnemyData = null, nextWPREnemyData = null;
        foreach (var enemyData in aiHivesSettings.enemyList)
        {
            if (enemyData.enemySettings != null && !_unlockedEnemyTypes.Contains(enemyData.enemySettings) && !enemyData.ignoreUnlock && !enemyData.startUnlocked)
            {
                if (_nextTimeUnlockEnemy == null && (nextTimeEnemyData == null || enemyData.minMaxUnlockTimeInMin.x < nextTimeEnemyData.Value.minMaxUnlockTimeInMin.x))
                    nextTimeEnemyData = enemyData;

                if (_nextWavePowerRatioUnlockEnemy == null && (nextWPREnemyData == null || enemyData.minMaxUnlockWavePowerRatio.x < nextWPREnemyData.Value.minMaxUnlockWavePowerRatio.x))
                    nextWPREnemyData = enemyData;
            }
        }

        if (nextTimeEnemyData != null)
        {
            _nextTimeUnlockEnemy = nextTimeEnemyData.Value.enemySettings;
            _nextTimeUnlockTime = UnityEngine.Random.Range(nextTimeEnemyData.Value.minMaxUnlockTime.x, nextTimeEnemyData.Value.minMaxUnlockTime.y);
        }
        if (nextWPREnemyData != null)
        {
            _nextWavePowerRatioUnlockEnemy = nextWPREnemyData.Value.enemySettings;
            _nextWavePowerRatioUnlockTime = -1.0f;
            _nextWavePowerRatioUnlockWavePowerRatio = UnityEngine.Random.Range(nextWPREnemyData.Value.minMaxUnlockWavePowerRatio.x, nextWPREnemyData.Value.minMaxUnlockWavePowerRatio.y);
        }
    }

    /// <summary>
    /// An unlock that comes due is applied only in the Peace state after at least one war cycle.
    /// Otherwise it is pushed back by the retry interval from the current play time.
    /// </summary>
    private void TryUnlockNextEnemyType()
    {
        if (_nextTimeUnlockEnemy != null)
        {
            var currentTime = (float)gameLogic.playTime;
            if (_nextTimeUnlockTime <= currentTime)
            {
                //avoid such unlock if not in peace or just started to fight (so that player could feel as new enemy type becomes unlocked)
                if (gameLogic.hiveManager.state == HiveManager.State.Peace && 0 < gameLogic.hiveManager.WarCycleCount)
                    UnlockEnemyType(_nextTimeUnlockEnemy, true);
                else _nextTimeUnlockTime = currentTime + unlockWaitForPeaceTimeInterval;
            }
        }
        if (_nextWavePowerRatioUnlockEnemy != null)
        {
            var currentTime = (float)gameLogic.playTime;
            // Stage one records the play time at which maxWavePowerRatio first reaches the
            // threshold, and only once play time is above zero. Because that recorded time is
            // already due, stage two can unlock on the next frame if the peace condition holds.
            if (_nextWavePowerRatioUnlockTime < 0) //wpr not accomplished yet
            {
                if (_nextWavePowerRatioUnlockWavePowerRatio <= gameLogic.hiveManager.maxWavePowerRatio && 0 < currentTime)
                    _nextWavePowerRatioUnlockTime = currentTime;
            }
            else if (_nextWavePowerRatioUnlockTime <= currentTime)
            {
                //avoid such unlock if not in peace or just started to fight (so that player could feel as new enemy type becomes unlocked)
                if (gameLogic.hiveManager.state == HiveManager.State.Peace && 0 < gameLogic.hiveManager.WarCycleCount)
                    UnlockEnemyType(_nextWavePowerRatioUnlockEnemy, true);
                else _nextWavePowerRatioUnlockTime = currentTime + unlockWaitForPeaceTimeInterval;
            }
        }
    }

    public bool IsEnemyUnlocked(EnemySettings Enemy)
    {
        for (int i = 0; i < _unlockedEnemyTypes.Count; i++)
        {
            if (Enemy == _unlockedEnemyTypes[i]) return true;
        }

        return false;
    }

    private void UpdateMaxUnlockedEnemyTypeCombatStrength()
    {
        // Falls back to 1 when no type is unlocked, because Max throws on an empty sequence.
        maxUnlockedEnemyTypeCombatStrength = (_unlockedEnemyTypes.Count > 0) ? _unlockedEnemyTypes.Max(x => x.combatStrength) : 1.0f;
    }

    /// <summary>
    /// Unsubscribes first so the handler runs once per death, then drops the enemy from the sweep
    /// and stuck lists.
    /// </summary>
    void OnEnemyDied(IHealth enemyHealth)
    {
        EnemyController enemyController = enemyHealth as EnemyController;
        enemyController.died -= OnEnemyDied;
        Remove(enemyController);
    }

    #endregion

    #region Save/Load
    /// <summary>
    /// Saves only the enemy references. The sweep records and _StuckList are rebuilt after loading.
    /// The keys must match those read in LoadGame.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom<bool>("IsSpring", IsSpring);
        ctx.Custom("enemyList", enemyList.Select(x => x.enemy).ToList());
        ctx.Custom("_unlockedEnemyTypes", _unlockedEnemyTypes);
        ctx.Custom("_nextTimeUnlockTime", _nextTimeUnlockTime);
        ctx.Custom("_nextTimeUnlockEnemy", _nextTimeUnlockEnemy);
        ctx.Custom("_nextWavePowerRatioUnlockTime", _nextWavePowerRatioUnlockTime);
        ctx.Custom("_nextWavePowerRatioUnlockWavePowerRatio", _nextWavePowerRatioUnlockWavePowerRatio);
        ctx.Custom("_nextWavePowerRatioUnlockEnemy", _nextWavePowerRatioUnlockEnemy);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        // The enemy records come back with zero vectors, so each enemy's first sweep check
        // compares against the origin. The current unlocked list is passed as the fallback for its
        // key.
        IsSpring = (bool)ctx.Custom("IsSpring");
        enemyList = ((List<EnemyController>)ctx.Custom("enemyList")).Select(x => new EnemyWithData(x, Vector3.zero, Vector3.zero)).ToList();
        _unlockedEnemyTypes = ctx.Custom<List<EnemySettings>>("_unlockedEnemyTypes", _unlockedEnemyTypes);
        _nextTimeUnlockTime = (float)ctx.Custom("_nextTimeUnlockTime");
        _nextTimeUnlockEnemy = (EnemySettings)ctx.Custom("_nextTimeUnlockEnemy");
        _nextWavePowerRatioUnlockTime = (float)ctx.Custom("_nextWavePowerRatioUnlockTime");
        _nextWavePowerRatioUnlockWavePowerRatio = (float)ctx.Custom("_nextWavePowerRatioUnlockWavePowerRatio");
        _nextWavePowerRatioUnlockEnemy = (EnemySettings)ctx.Custom("_nextWavePowerRatioUnlockEnemy");
        // The maximum strength is recomputed from the restored list instead of being read from the
        // save.
        UpdateMaxUnlockedEnemyTypeCombatStrength();
        if (enemyList != null)
        {
            for (int i = 0; i < enemyList.Count; i++)
            {
                var enemyData = enemyList[i];
                enemyData.position = Vector3.zero;
                enemyList[i] = enemyData;
            }
        }
    }

    /// <summary>
    /// Subscribes died only for enemies that are still alive, forwards OnLoadFinished to every
    /// loaded enemy, and then queues unlocks, because Init skips queueing when loading.
    /// </summary>
    public void OnLoadFinished()
    {
        if (_loadedEnemies != null)
        {
            for (int i = 0; i < _loadedEnemies.Count; i++)
            {
                if (_loadedEnemies[i].IsAlive())
                {
                    _loadedEnemies[i].died += OnEnemyDied;
                }
                _loadedEnemies[i].OnLoadFinished();
            }
        }
        _loadedEnemies = null;
        QueueNextEnemyTypeUnlock();
    }


    /// <summary>
    /// Resolves the settings from the saved prefab name and returns null for an unknown name or a
    /// missing prefab. Otherwise it creates an inactive, unplaced enemy and records it for
    /// OnLoadFinished.
    /// </summary>
    public GameObject GetLoadingInstance(SaveLoadContextManager ctx)
    {
        EnemySettings enemySettings = gameLogic.gameSettings.Enemy(ctx.ObjectData.PrefabName);
        if (enemySettings == null || enemySettings.prefab == null) return null;
        var enemy = InstantiateEnemy(true, null, gameLogic.gameSettings.Enemy(ctx.ObjectData.PrefabName), null, Vector3.zero, Quaternion.identity);

        if (_loadedEnemies == null) _loadedEnemies = new List<EnemyController>();
        _loadedEnemies.Add(enemy);

        return enemy.gameObject;
    }
    #endregion
}
