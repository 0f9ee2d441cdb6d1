/*
 * Drives a hive's final-battle attack as a series of waves. Each wave borrows a random number of
 * tree enemies from the HiveManager, has the Hive generate and start it, and hands every borrowed
 * enemy back when it dies or the wave is reset. Each spawned enemy gets an override target picked
 * semi-randomly among the player's landed structures. It may switch target after dealing a random
 * amount of damage, while enemies without a target are retried every five seconds. A shared index
 * from structure to attacking enemies keeps targets consistent when structures are removed or
 * become untargetable. After the last enemy of a wave dies, the next wave is queued on play time.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;

public class HiveFinalBattleRandomAttackStrategy : HiveAttackStrategy
{
    private GameLogic _GameLogic;
    private HiveManager _HiveManager;
    private Hive _Hive;
    private HiveEnemySpawner _HiveEnemySpawner;
    /// <summary>
    /// Holds no saved state: it is rebuilt from the final-battle subsettings in the constructor and
    /// again in OnLoadFinished.
    /// </summary>
    private HiveAttackStrategyLimitedDamageHelper _LimitedDamageHelper;

    /// <summary>
    /// Enemies expected in the current wave; it can shrink in DoStoppedSpawning. The wave is
    /// finished once waveEnemiesDied reaches this value.
    /// </summary>
    private int waveEnemiesCount;
    private int waveEnemiesSpawned;
    private int waveEnemiesDied;
    /// <summary>
    /// One entry per spawned enemy of this wave that is still alive; added in Spawned_Handler,
    /// removed in OnDied_Handler or ResetEnemyCounts.
    /// </summary>
    private Dictionary<EnemyController, EnemyData> waveEnemiesData = new Dictionary<EnemyController, EnemyData>();
    /// <summary>
    /// Enemies for which no target could be found; RefreshNoTargetEnemiesCoroutine retries them
    /// while this set is non-empty.
    /// </summary>
    private HashSet<EnemyController> noTargetEnemies = new HashSet<EnemyController>();
    /// <summary>
    /// Reverse index of override targets. An enemy appears in at most one list here or in
    /// noTargetEnemies, and a key is dropped once its list empties. While a key exists for a
    /// limited-damage structure, its healthValueChanged is subscribed.
    /// </summary>
    private Dictionary<StructureController, List<EnemyController>> overrideTargetEnemies = new Dictionary<StructureController, List<EnemyController>>();

    private IEnumerator _HandleNextWaveCoroutine;
    /// <summary>
    /// Play time at which the queued next wave fires; -1 means nothing is queued.
    /// </summary>
    private double _nextWaveIngameTime = -1;

    private IEnumerator _RefreshNoTargetEnemiesCoroutine;

    /// <summary>
    /// Assigns nothing; LoadGame restores _Hive and the spawner and fetches the game and hive
    /// manager, and OnLoadFinished builds the damage helper.
    /// </summary>
    public HiveFinalBattleRandomAttackStrategy()
    {
    }
    public HiveFinalBattleRandomAttackStrategy(GameLogic gameLogic, HiveManager HiveManager, Hive Hive, HiveEnemySpawner HiveEnemySpawner)
    {
        _GameLogic = gameLogic;
        _HiveManager = HiveManager;
        _Hive = Hive;
        _HiveEnemySpawner = HiveEnemySpawner;

        // Must follow the _Hive assignment, because the helper is built from settings read through
        // _Hive.
        CreateLimitedDamageHelper();
    }

    /// <summary>
    /// Per-enemy state: the structure it was sent to and how much damage it may deal there before a
    /// target switch is considered.
    /// </summary>
    private class EnemyData : ISaveLoad
    {
        public StructureController target;
        public float targetMaxDamage;
        public float targetDamageDealt;
        
        public EnemyData()
        {

        }

        #region ISaveLoad

        public void SaveGame(ISaveLoadContext ctx)
        {
            ctx.Custom("target", target);
            ctx.Custom("targetMaxDamage", targetMaxDamage);
            ctx.Custom("targetDamageDealt", targetDamageDealt);
        }
        public void LoadGame(ISaveLoadContext ctx)
        {
            target = ctx.Custom("target", target) as StructureController;
            targetMaxDamage = (float)ctx.Custom("targetMaxDamage");
            targetDamageDealt = (float)ctx.Custom("targetDamageDealt");
        }

        #endregion //ISaveLoad
    }

    #region HiveAttackStrategy - Parameters

    /// <summary>
    /// No shared target; each enemy gets its own through its HiveStructurePriority.overrideTarget.
    /// </summary>
    public override StructureController targetStructure
    {
        get { return null; }
    }

    /// <summary>
    /// Delay in seconds before the first wave, passed to HandleNextWave as its start time; saved
    /// and loaded.
    /// </summary>
    public float attackingCountdown { get; set; }

    #endregion //HiveAttackStrategy - Parameters

    #region HiveAttackStrategy - Derived

    private HiveSettings hiveSettings
    {
        get { return _Hive.hiveSettings; }
    }
    private AIHivesSettings aiHivesSettings
    {
        get { return _Hive.aiHivesSettings; }
    }
    private AIHivesFinalBattleSubsettings aiHivesFinalBattleSubsettings
    {
        get { return aiHivesSettings.finalBattleSubsettings; }
    }

    #endregion //HiveAttackStrategy - Derived

    #region HiveAttackStrategy - Statistics

    public override void GetStatsData(StringBuilder text)
    {
        base.GetStatsData(text);
        // Clamped at 0 because _nextWaveIngameTime is -1 when nothing is queued.
        text.AppendFormat("  Next wave: time to start {0}\n", Mathf.Max(0, (float)(_nextWaveIngameTime - _GameLogic.playTime)));

        text.AppendFormat("  Parameters wave enemies: spawned {0} | alive {1} | died {2}\n", waveEnemiesSpawned, waveEnemiesSpawned - waveEnemiesDied, waveEnemiesDied);
        // The first number sums the enemies over every target list; the second is the number of
        // distinct targeted structures.
        text.AppendFormat("  Parameters wave targets: enemies on targets {0} (targets #{1}), enemies on no targets {2}\n", overrideTargetEnemies.Values.SelectMany(x => x).Count(), overrideTargetEnemies.Count, noTargetEnemies.Count);
    }

    #endregion //HiveAttackStrategy - Statistics
    
    public override StructurePriority CreateStructurePriority(EnemySettings enemySettings)
    {
        return CreateDefaultStructurePriority(_Hive, enemySettings);
    }

    protected override void DoDrawGizmos()
    {

    }

    #region Activate, Destroy, Start & Stop attacking

    protected override void DoActivate()
    {
        // DoDeactivate mirrors these steps, so each subscription here is undone there.
        _LimitedDamageHelper.RandomizeModifier();

        _GameLogic.player.structures.landedStructuresStructureRemoved += OnLandedStructuresStructureRemoved_Handler;
        _HiveEnemySpawner.spawned += Spawned_Handler;
    }
    protected override void DoDeactivate()
    {
        _LimitedDamageHelper.ResetModifier();

        _GameLogic.player.structures.landedStructuresStructureRemoved -= OnLandedStructuresStructureRemoved_Handler;
        _HiveEnemySpawner.spawned -= Spawned_Handler;
    }
    protected override void DoDestroy()
    {

    }

    protected override bool DoStartAttacking()
    {
        // On the first wave, false comes back only when the hive is dead. Every other path returns
        // true, even when no wave could be generated and a retry was queued.
        return HandleNextWave(true, attackingCountdown);
    }
    protected override void DoStopAttacking()
    {
        // Hands back the tree enemies still held by living wave enemies, then cancels any queued
        // wave.
        ResetEnemyCounts();

        UnqueueHandleNextWave();
    }

    protected override void DoStoppedSpawning()
    {
        // If spawning stops early, the unspawned enemies are returned and the expected count
        // shrinks so the wave can still end. Example: count 8, spawned 5, died 5: 3 are returned,
        // the count becomes 5, and the next wave is queued right away.
        if (IsWaveActive)
        {
            if (waveEnemiesSpawned < waveEnemiesCount)
            {
                _HiveManager.FinalBattleReturnTreeEnemies(waveEnemiesCount - waveEnemiesSpawned);
                waveEnemiesCount = waveEnemiesSpawned;

                if (waveEnemiesDied == waveEnemiesCount)
                {
                    QueueHandleNextWave();
                }
            }
        }
        else
        {
            StopAttacking();
        }
    }

    #endregion //Activate, Destroy, Start & Stop attacking

    #region Limited Damage

    private void CreateLimitedDamageHelper()
    {
        // Progress is finalBattleCountdown / finalBattleMaxCountdown, with 0 when the max is 0 to
        // avoid dividing by zero. Both ratio bounds are shifted down by one, so a configured 1.2
        // is passed as 0.2.
        _LimitedDamageHelper = new HiveAttackStrategyLimitedDamageHelper(aiHivesFinalBattleSubsettings.limitedDamageStructureTypes, () => 0 < _GameLogic.finalBattleMaxCountdown ? _GameLogic.finalBattleCountdown / _GameLogic.finalBattleMaxCountdown : 0, aiHivesFinalBattleSubsettings.minMaxLimitedDamageRatio.x - 1, aiHivesFinalBattleSubsettings.minMaxLimitedDamageRatio.y - 1);
        _LimitedDamageHelper.noLimitedDamage = !aiHivesFinalBattleSubsettings.useLimitedDamage;
    }

    #endregion //Limited Damage

    #region Attacked

    public override void StructureDamaged(EnemyController enemy, StructureController structure)
    {
        HiveStructurePriority structurePriority = enemy.structurePriority as HiveStructurePriority;
        // Damage is counted only while attacking and only for enemies whose priority belongs to
        // this strategy.
        if (IsAttacking && structurePriority != null && structurePriority.attackStrategy == this)
        {
            EnemyData enemyData;
            // Hits on any structure other than the tracked target do not count toward the switch
            // budget.
            if (waveEnemiesData.TryGetValue(enemy, out enemyData) && enemyData.target == structure)
            {
                enemyData.targetDamageDealt += enemy.damageOnAttack;
                // Once the budget is reached, damage keeps accumulating, so each later hit
                // re-checks the structure ratio below.
                if (enemyData.targetMaxDamage <= enemyData.targetDamageDealt)
                {
                    float currentStructuresRatio = _GameLogic.player.structures.structuresCount / (float)_HiveManager.finalBattleStartStructuresCount;
                    // Switches only when the player has lost structures faster than the countdown.
                    // Example: 30 of 100 starting structures left gives 0.3; with a countdown
                    // ratio of 0.25 and an offset of 0.1 the threshold is 0.35, so the enemy is
                    // retargeted.
                    if (currentStructuresRatio < _GameLogic.finalBattleCountdownRatio + aiHivesFinalBattleSubsettings.activePasiveTresholdOffset)
                    {
                        SetNewTarget(enemy);
                    }
                }
            }
        }
    }
    public override void EnemyDamaged(TowerController tower, EnemyController enemy)
    {
        //Not implemented
    }
    public override void HiveDamaged(TowerController tower)
    {
        //Not implemented
    }
    public override void HiveDestroyed()
    {
        //Not implemented
    }

    #endregion //Attacked

    #region Wave & Reset

    /// <summary>
    /// Each tracked enemy still holds one borrowed tree enemy, so waveEnemiesData.Count is returned
    /// before the map is cleared.
    /// </summary>
    private void ResetEnemyCounts()
    {
        waveEnemiesCount = 0;
        waveEnemiesSpawned = 0;
        waveEnemiesDied = 0;

        _HiveManager.FinalBattleReturnTreeEnemies(waveEnemiesData.Count);

        foreach (EnemyController toRemove in waveEnemiesData.Keys)
        {
            // Unsubscribed so that later deaths of these enemies no longer touch the counters of a
            // new wave.
            toRemove.died -= OnDied_Handler;
        }
        waveEnemiesData.Clear();

        ClearTargets();
    }

    /// <summary>
    /// Ends the current wave, resets all tracking, then requests, generates and starts a new one.
    /// If the hive is dead, or attacking stopped before a later wave, it stops instead.
    /// </summary>
    private bool HandleNextWave(bool firstWave = false, float start = 0)
    {
        if (firstWave)
        {
            //Not implemented
        }
        else if (IsWaveActive)
        {
            EndWave();
        }
        ResetEnemyCounts();

        if (((firstWave == false) && (IsAttacking == false)) || (_Hive.IsAlive() == false))
        {
            if (firstWave == false)
            {
                // Only later waves stop attacking here; a failed first wave just reports false to
                // DoStartAttacking.
                StopAttacking();
            }
            return false;
        }

        // prepare next wave
        start = firstWave ? start : Random.Range(aiHivesFinalBattleSubsettings.minMaxWavePauseTimeInSec.x, aiHivesFinalBattleSubsettings.minMaxWavePauseTimeInSec.y);
        // Later waves wait a random pause, while the first uses the caller's start. Random.Range
        // with ints excludes its upper bound, so the +1 makes the maximum reachable: x=3, y=6
        // gives 3 to 6.
        int enemiesCount = Random.Range((int)aiHivesFinalBattleSubsettings.treeMinMaxWaveEnemies.x, (int)(aiHivesFinalBattleSubsettings.treeMinMaxWaveEnemies.y + 1));
        // The manager may grant fewer than requested; every granted enemy must eventually be
        // returned.
        enemiesCount = _HiveManager.FinalBattleRequestTreeEnemies(enemiesCount);

        Hive.GenerateWaveParameters waveParameters = new Hive.GenerateWaveParameters
        {
            count = enemiesCount,
            targetWavePower = null,
            start = start,
            addOneElite = false,
        };

        var wave = _Hive.GenerateWave(waveParameters);

        // start next wave
        if ((wave != null) && (0 < wave.Count))
        {
            // Set before StartWave; it falls back to 0 below when the wave cannot start.
            waveEnemiesCount = wave.Count;

            if (StartWave(wave))
            {
                // Surplus between granted and generated goes back at once. Example: 6 granted, 4
                // generated, so 2 are returned; the other 4 come back one per death or in
                // ResetEnemyCounts.
                _HiveManager.FinalBattleReturnTreeEnemies(enemiesCount - wave.Count);

                return true;
            }
        }

        // no more next wave
        _HiveManager.FinalBattleReturnTreeEnemies(enemiesCount);
        // On failure all granted enemies are returned and a retry is queued after a random pause.
        // For the first wave this replaces the initial countdown.
        waveEnemiesCount = 0;
        if (firstWave)
        {
            start = Random.Range(aiHivesFinalBattleSubsettings.minMaxWavePauseTimeInSec.x, aiHivesFinalBattleSubsettings.minMaxWavePauseTimeInSec.y);
        }
        QueueHandleNextWave(start);
        return true;
    }

    private void QueueHandleNextWave()
    {
        // Zero delay: both wait loops in DelayedHandleNextWave are skipped.
        QueueHandleNextWave(0);
    }
    private void QueueHandleNextWave(float time)
    {
        // Cancels any pending timer first, so at most one next-wave coroutine runs.
        UnqueueHandleNextWave();
        // Measured in game play time, so saving and loading can restore the remaining wait.
        _nextWaveIngameTime = _GameLogic.playTime + time;

        CoroutineHelper.CheckedStartCoroutine(_Hive, out _HandleNextWaveCoroutine, DelayedHandleNextWave);
    }
    private void UnqueueHandleNextWave()
    {
        if (_HandleNextWaveCoroutine != null)
        {
            _Hive.StopCoroutine(_HandleNextWaveCoroutine);
            _HandleNextWaveCoroutine = null;
            _nextWaveIngameTime = -1;
        }
    }
    private IEnumerator DelayedHandleNextWave()
    {
        // Sleeps for the remaining play time and re-checks afterwards, rather than trusting a
        // single wait.
        while (_GameLogic.playTime < _nextWaveIngameTime)
        {
            yield return new WaitWhileLoadingSaving();
            yield return new WaitForSeconds((float)(_nextWaveIngameTime - _GameLogic.playTime));
        }
        while (_GameLogic.playTime < _nextWaveIngameTime)
        {
            yield return new WaitWhileLoadingSaving();
        }

        // Cleared before HandleNextWave, so a QueueHandleNextWave called from inside it does not
        // stop this coroutine while it is running.
        _HandleNextWaveCoroutine = null;
        _nextWaveIngameTime = -1;

        if (IsAttacking)
        {
            HandleNextWave();
        }
    }

    #endregion //Wave & Reset

    #region Targets

    /// <summary>
    /// Draws 4 random landed structures (repeats possible) and keeps the nearest one the damage
    /// helper allows. It returns null when there are no landed structures or none of the draws
    /// qualifies.
    /// </summary>
    private StructureController GetSemiRandomStructure(EnemyController enemy)
    {
        StructureController targetStructure = null;
        float distance = float.PositiveInfinity;

        int randomCount = _GameLogic.player.structures.landedStructuresCount;
        if (0 < randomCount)
        {
            IList<StructureController> randomStructures = _GameLogic.player.structures.landedStructures;
            //get semi random structure
            for (int i = 0; i < 4; ++i)
            {
                StructureController randomStructure = randomStructures[Random.Range(0, randomCount)];
                if (_LimitedDamageHelper.CanStructureBeTargeted(randomStructure))
                {
                    float newDistance = UnitLocator.Distance(enemy.transform.position, randomStructure.transform.position);
                    if ((targetStructure == null) || (newDistance < distance))
                    {
                        targetStructure = randomStructure;
                        distance = newDistance;
                    }
                }
            }
        }

        return targetStructure;
    }

    /// <summary>
    /// Requires the enemy to be in waveEnemiesData and to have a HiveStructurePriority; otherwise
    /// the indexer or the cast dereference throws. A null result clears the override and files the
    /// enemy under noTargetEnemies.
    /// </summary>
    private bool SetNewTarget(EnemyController enemy)
    {
        RemoveEnemyFromTargeting(enemy);

        StructureController targetStructure = GetSemiRandomStructure(enemy);
        (enemy.structurePriority as HiveStructurePriority).overrideTarget = targetStructure;

        AddEnemyToTargeting(enemy, targetStructure);

        EnemyData enemyData = waveEnemiesData[enemy];
        if (targetStructure != null)
        {
            enemyData.target = targetStructure;
            enemyData.targetDamageDealt = 0;
            // The new switch budget is drawn from the configured range; for a range of (50, 150)
            // it could be 90 damage.
            enemyData.targetMaxDamage = Random.Range(aiHivesFinalBattleSubsettings.minMaxDamageChangeTarget.x, aiHivesFinalBattleSubsettings.minMaxDamageChangeTarget.y);
        }
        else
        {
            enemyData.target = null;
            enemyData.targetDamageDealt = 0;
            enemyData.targetMaxDamage = 0;
        }

        if (0 < noTargetEnemies.Count)
        {
            // Starting is a no-op while the retry coroutine already runs.
            StartRefreshNoTargetEnemiesCoroutine();
        }

        return targetStructure != null;
    }
    /// <summary>
    /// Used on death: clears the override and drops the enemy from the index, and stops the retry
    /// coroutine when nobody is left waiting.
    /// </summary>
    private void UnsetTarget(EnemyController enemy)
    {
        (enemy.structurePriority as HiveStructurePriority).overrideTarget = null;
        RemoveEnemyFromTargeting(enemy);

        if (noTargetEnemies.Count == 0)
        {
            StopRefreshNoTargetEnemiesCoroutine();
        }
    }

    private void RefreshNoTargetEnemies()
    {
        // Iterates a copy because SetNewTarget removes and may re-add entries in noTargetEnemies.
        foreach (EnemyController enemy in noTargetEnemies.ToList())
        {
            SetNewTarget(enemy);
        }
    }

    private void StartRefreshNoTargetEnemiesCoroutine()
    {
        if (_RefreshNoTargetEnemiesCoroutine == null)
            CoroutineHelper.CheckedStartCoroutine(_Hive, out _RefreshNoTargetEnemiesCoroutine, RefreshNoTargetEnemiesCoroutine);
    }
    private void StopRefreshNoTargetEnemiesCoroutine()
    {
        if (_RefreshNoTargetEnemiesCoroutine != null)
        {
            _Hive.StopCoroutine(_RefreshNoTargetEnemiesCoroutine);
            _RefreshNoTargetEnemiesCoroutine = null;
        }
    }
    private IEnumerator RefreshNoTargetEnemiesCoroutine()
    {
        while (0 < noTargetEnemies.Count)
        {
            yield return new WaitWhileLoadingSaving();
            // Waits five seconds of Unity scaled time between retries, and exits by itself once
            // every waiting enemy has found a target.
            yield return new WaitForSeconds(5);
            RefreshNoTargetEnemies();
        }
        _RefreshNoTargetEnemiesCoroutine = null;
    }

    #endregion //Targets

    #region Overrided targets

    private void AddStructureToOverrideTargets(StructureController structure)
    {
        // Subscribes only when the structure is first indexed, so each structure gets at most one
        // handler.
        if (overrideTargetEnemies.ContainsKey(structure) == false)
        {
            overrideTargetEnemies.Add(structure, new List<EnemyController>());
            if (_LimitedDamageHelper.IsLimitedDamageStructure(structure))
            {
                structure.healthValueChanged += LimitedDamageStructure_healthValueChanged;
            }
        }
    }
    private void RemoveStructureFromOverrideTargets(StructureController structure)
    {
        if (_LimitedDamageHelper.IsLimitedDamageStructure(structure))
        {
            structure.healthValueChanged -= LimitedDamageStructure_healthValueChanged;
        }
        overrideTargetEnemies.Remove(structure);
    }

    private void AddEnemyToTargeting(EnemyController enemy, StructureController overrideTarget)
    {
        if (overrideTarget != null)
        {
            AddStructureToOverrideTargets(overrideTarget);
            overrideTargetEnemies[overrideTarget].Add(enemy);
        }
        else
        {
            noTargetEnemies.Add(enemy);
        }
    }
    private void RemoveEnemyFromTargeting(EnemyController enemy)
    {
        // An enemy is in either the no-target set or one target list, so a hit here ends the
        // search.
        if (noTargetEnemies.Remove(enemy))
        {
            return;
        }

        StructureController toRemove = null;
        List<EnemyController> removeList = null;
        foreach (KeyValuePair<StructureController, List<EnemyController>> pair in overrideTargetEnemies)
        {
            if (pair.Value.Remove(enemy))
            {
                toRemove = pair.Key;
                removeList = pair.Value;
                break;
            }
        }

        // The last attacker leaving a structure drops its key and health subscription.
        if ((toRemove != null) && (removeList != null) && (removeList.Count == 0))
        {
            RemoveStructureFromOverrideTargets(toRemove);
        }
    }

    private void ClearTargets()
    {
        // Unsubscribes before clearing, so no structure keeps a handler after leaving the index.
        foreach (StructureController item in overrideTargetEnemies.Keys)
        {
            if (_LimitedDamageHelper.IsLimitedDamageStructure(item))
            {
                item.healthValueChanged -= LimitedDamageStructure_healthValueChanged;
            }
        }

        noTargetEnemies.Clear();
        overrideTargetEnemies.Clear();

        StopRefreshNoTargetEnemiesCoroutine();
    }

    #endregion //Overrided targets

    #region Handlers

    private void OnLandedStructuresStructureRemoved_Handler(PlayerStructures playerStructures, IList<StructureController> structures, StructureController removedStructure, int index)
    {
        List<EnemyController> list;
        // Each attacker of the removed structure is retargeted, and then the key is dropped;
        // RemoveStructureFromOverrideTargets is a no-op if retargeting already emptied it.
        if (overrideTargetEnemies.TryGetValue(removedStructure, out list))
        {
            foreach (EnemyController enemy in list.ToList())
            {
                SetNewTarget(enemy);
            }
            RemoveStructureFromOverrideTargets(removedStructure);
        }
    }

    private void OnDied_Handler(IHealth enemyHealth)
    {
        // Gives up this enemy's tracking and returns its borrowed tree enemy.
        EnemyController enemy = enemyHealth as EnemyController;

        enemy.died -= OnDied_Handler;
        waveEnemiesDied++;

        UnsetTarget(enemy);
        _HiveManager.FinalBattleReturnTreeEnemies(1);
        waveEnemiesData.Remove(enemy);

        // The last death of a wave queues the next one with no delay.
        if ((waveEnemiesDied == waveEnemiesCount) && IsAttacking)
        {
            QueueHandleNextWave();
        }
    }

    private void Spawned_Handler(HiveEnemySpawner spawner, EnemyController enemy)
    {
        // Every spawned enemy gets its first target immediately and joins waveEnemiesData before
        // SetNewTarget reads it.
        enemy.died += OnDied_Handler;
        ++waveEnemiesSpawned;

        waveEnemiesData.Add(enemy, new EnemyData());
        SetNewTarget(enemy);
    }

    private void LimitedDamageStructure_healthValueChanged(IHealth structureHealth, float healthValue)
    {
        StructureController structure = structureHealth as StructureController;

        List<EnemyController> list;
        // Only acts when the helper says the structure may no longer be targeted; its attackers
        // then move elsewhere and the structure leaves the index.
        if ((!_LimitedDamageHelper.CanLimitedDamageStructureBeTargeted(structure)) &&
            (overrideTargetEnemies.TryGetValue(structure, out list)))
        {
            foreach (EnemyController enemy in list.ToList())
            {
                SetNewTarget(enemy);
            }
            RemoveStructureFromOverrideTargets(structure);
        }
    }

    #endregion //Handlers

    #region ISaveLoad

    public override void SaveGame(ISaveLoadContext ctx)
    {
        // Saves references and collections; the damage helper and the event subscriptions are not
        // part of the saved state.
        base.SaveGame(ctx);

        ctx.Custom("attackingCountdown", attackingCountdown);
        ctx.Custom("_Hive", _Hive);
        ctx.Custom("_HiveEnemySpawner", _HiveEnemySpawner);

        ctx.Custom("waveEnemiesCount", waveEnemiesCount);
        ctx.Custom("waveEnemiesSpawned", waveEnemiesSpawned);
        ctx.Custom("waveEnemiesDied", waveEnemiesDied);
        ctx.Custom("waveEnemiesData", waveEnemiesData);
        ctx.Custom("noTargetEnemies", noTargetEnemies);
        ctx.Custom("overrideTargetEnemies", overrideTargetEnemies);

        ctx.Custom("_nextWaveIngameTime", _nextWaveIngameTime);
    }
    public override void LoadGame(ISaveLoadContext ctx)
    {
        base.LoadGame(ctx);

        attackingCountdown = (float)ctx.Custom("attackingCountdown");
        _Hive = ctx.Custom("_Hive", _Hive) as Hive;
        _HiveEnemySpawner = ctx.Custom("_HiveEnemySpawner", _HiveEnemySpawner) as HiveEnemySpawner;

        waveEnemiesCount = (int)ctx.Custom("waveEnemiesCount");
        waveEnemiesSpawned = (int)ctx.Custom("waveEnemiesSpawned");
        waveEnemiesDied = (int)ctx.Custom("waveEnemiesDied");
        waveEnemiesData = ctx.Custom("waveEnemiesData", waveEnemiesData) as Dictionary<EnemyController, EnemyData>;
        noTargetEnemies = ctx.Custom("noTargetEnemies", noTargetEnemies) as HashSet<EnemyController>;
        overrideTargetEnemies = ctx.Custom("overrideTargetEnemies", overrideTargetEnemies) as Dictionary<StructureController, List<EnemyController>>;

        _nextWaveIngameTime = (double)ctx.Custom("_nextWaveIngameTime");

        // The game and hive manager are not saved and are fetched again from the game singleton.
        _GameLogic = GameLogic.instance;
        _HiveManager = _GameLogic.hiveManager;
    }
    public override void OnLoadFinished()
    {
        base.OnLoadFinished();

        // Rebuilt from the loaded hive's settings.
        CreateLimitedDamageHelper();

        // Any queued wave timer is restarted, including one already due; -1 (nothing queued)
        // starts nothing.
        if (0 <= _nextWaveIngameTime)
        {
            CoroutineHelper.CheckedStartCoroutine(_Hive, out _HandleNextWaveCoroutine, DelayedHandleNextWave);
        }

        if (0 < noTargetEnemies.Count)
        {
            StartRefreshNoTargetEnemiesCoroutine();
        }

        // Subscribes only when active, matching DoActivate.
        if (IsActive)
        {
            _GameLogic.player.structures.landedStructuresStructureRemoved += OnLandedStructuresStructureRemoved_Handler;
            _HiveEnemySpawner.spawned += Spawned_Handler;
        }

        foreach (StructureController item in overrideTargetEnemies.Keys)
        {
            if (_LimitedDamageHelper.IsLimitedDamageStructure(item))
            {
                item.healthValueChanged += LimitedDamageStructure_healthValueChanged;
            }
        }

        // Restores the death tracking that ResetEnemyCounts and OnDied_Handler rely on to
        // unsubscribe.
        foreach (EnemyController item in waveEnemiesData.Keys)
        {
            item.died += OnDied_Handler;
        }
    }

    #endregion //ISaveLoad
}
