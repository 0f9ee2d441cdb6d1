/*
 * Runs a hive's attack in the final battle. It keeps one player structure as the main target, plus
 * the attackable structures within a radius of it, and sends waves of enemies taken from a lair
 * pool that the hive manager shares. Waves chain through a timer coroutine: a spawn or death event
 * that completes the wave queues the next one, and each later wave starts after a random pause. A
 * second coroutine retries the target search 5 to 10 seconds later when nothing suitable is found.
 * A limited-damage helper filters which structures may be targeted, driven by the final-battle
 * countdown. Both timers are stored as absolute play times so they can be saved and then restarted
 * in OnLoadFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
public class HiveFinalBattleAttackStrategy : HiveAttackStrategy
{
    /// <summary>
    /// Reading this property can start a search when no target is set, and that search may queue
    /// the retry timer, so even GetStatsData can change state.
    /// </summary>
    public override StructureController targetStructure
    {
        get
        {
            if (_targetStructure == null)
            {
                FindAndSetNextTargetStructure();
            }
            return _targetStructure;
        }
    }
    /// <summary>
    /// Delay in seconds before the first wave, passed as the start time by DoStartAttacking; it is
    /// saved and loaded with the rest of the state.
    /// </summary>
    public float attackingCountdown
    {
        get;
        set;
    }
    HiveSettings hiveSettings
    {
        get
        {
            return _Hive.hiveSettings;
        }
    }
    AIHivesSettings aiHivesSettings
    {
        get
        {
            return _Hive.aiHivesSettings;
        }
    }
    AIHivesFinalBattleSubsettings aiHivesFinalBattleSubsettings
    {
        get
        {
            return aiHivesSettings.finalBattleSubsettings;
        }
    }
    /// <summary>
    /// Builds no limited-damage helper. An instance restored through LoadGame gets its helper in
    /// OnLoadFinished.
    /// </summary>
    public HiveFinalBattleAttackStrategy()
    {
    }
    public HiveFinalBattleAttackStrategy(GameLogic gameLogic, HiveManager HiveManager, Hive Hive, HiveEnemySpawner HiveEnemySpawner)
    {
        _GameLogic = gameLogic;
        _HiveManager = HiveManager;
        _Hive = Hive;
        _HiveEnemySpawner = HiveEnemySpawner;
        // CreateLimitedDamageHelper reads settings through _Hive, so _Hive must be assigned before
        // this call.
        CreateLimitedDamageHelper();
    }
    public override StructurePriority CreateStructurePriority(EnemySettings enemySettings)
    {
        return CreateDefaultStructurePriority(_Hive, enemySettings);
    }
    public override void GetStatsData(StringBuilder text)
    {
        base.GetStatsData(text);
        // When no wave is queued, _nextWaveIngameTime is -1, so the difference is negative and Max
        // clamps it to 0.
        text.AppendFormat("  Next wave: time to start {0}\n", Mathf.Max(0f, (float)(_nextWaveIngameTime - _GameLogic.playTime)));
        text.AppendFormat("  Attack area: target structure {0}\n", targetStructure != null);
        text.AppendFormat("  Parameters wave enemies: spawned {0} | alive {1} | died {2}\n", waveEnemiesSpawned, waveEnemiesSpawned - waveEnemiesDied, waveEnemiesDied);
    }
    protected override void DoDrawGizmos()
    {
    }
    protected override void DoActivate()
    {
        // These subscriptions are undone in DoDeactivate and made again in OnLoadFinished when the
        // instance is active.
        _GameLogic.player.structures.landedStructuresStructureAdded += OnLandedStructuresStructureAdded_Handler;
        _GameLogic.player.structures.landedStructuresStructureRemoved += OnLandedStructuresStructureRemoved_Handler;
        _LimitedDamageHelper.RandomizeModifier();
        _HiveEnemySpawner.spawned += Spawned_Handler;
        FindAndSetNextTargetStructure();
    }
    protected override void DoDeactivate()
    {
        _GameLogic.player.structures.landedStructuresStructureAdded -= OnLandedStructuresStructureAdded_Handler;
        _GameLogic.player.structures.landedStructuresStructureRemoved -= OnLandedStructuresStructureRemoved_Handler;
        _LimitedDamageHelper.ResetModifier();
        _HiveEnemySpawner.spawned -= Spawned_Handler;
        // Passing null unhooks the health handlers of the area structures and empties the area
        // list. The unqueue call then stops any pending retry.
        SetTargetStructure(null);
        UnqueueFindAndSetNextTargetStructure();
    }
    protected override void DoDestroy()
    {
    }
    protected override bool DoStartAttacking()
    {
        // For the first wave this returns false only when the hive is not alive. Every other path
        // returns true, including the one that only queues a retry.
        return HandleNextWave(true, attackingCountdown);
    }
    protected override void DoStopAttacking()
    {
        // Hands the lair enemies still alive back to the pool before the timer is cancelled.
        ResetEnemyCounts();
        UnqueueHandleNextWave();
    }
    /// <summary>
    /// Trims a wave whose spawning stopped early. Example: a count of 6 with 4 spawned and 4 dead
    /// returns 2 to the pool, sets the count to 4, and queues the next wave right away because died
    /// now equals count. With no wave active, the attack ends.
    /// </summary>
    protected override void DoStoppedSpawning()
    {
        if (IsWaveActive)
        {
            if (waveEnemiesSpawned < waveEnemiesCount)
            {
                _HiveManager.FinalBattleReturnLairEnemies(waveEnemiesCount - waveEnemiesSpawned);
                waveEnemiesCount = waveEnemiesSpawned;
                if (waveEnemiesDied == waveEnemiesCount)
                    QueueHandleNextWave();
            }
        }
        else
            StopAttacking();
    }
    void CreateLimitedDamageHelper()
    {
        // The progress function is the countdown divided by its maximum, and it yields 0 when the
        // maximum is 0 to avoid dividing by zero. Each configured ratio is reduced by 1 before
        // being passed, so a ratio of 1.2 reaches the helper as 0.2.
        _LimitedDamageHelper = new HiveAttackStrategyLimitedDamageHelper(
            aiHivesFinalBattleSubsettings.limitedDamageStructureTypes, 
            delegate
            {
                return 0 < _GameLogic.finalBattleMaxCountdown ? (_GameLogic.finalBattleCountdown / _GameLogic.finalBattleMaxCountdown) : 0;
            },
            aiHivesFinalBattleSubsettings.minMaxLimitedDamageRatio.x - 1f,
            aiHivesFinalBattleSubsettings.minMaxLimitedDamageRatio.y - 1f
        );
        _LimitedDamageHelper.noLimitedDamage = !aiHivesFinalBattleSubsettings.useLimitedDamage;
    }
    public override void StructureDamaged(EnemyController enemy, StructureController structure)
    {
        // Only Chaos-strategy enemies whose priority object belongs to this strategy are
        // redirected. Each hit sends them to a random area structure; force makes that happen even
        // when random targeting is turned off in settings.
        var hStructurePriority = enemy.structurePriority as HiveStructurePriority;
        if (IsAttacking && hStructurePriority != null && hStructurePriority.attackStrategy == this && enemy.enemySettings.attackStrategy == EnemySettings.AttackStrategy.Chaos)
            hStructurePriority.overrideTarget = GetTargetStructureInAttackArea(true);
    }
    public override void EnemyDamaged(TowerController tower, EnemyController enemy)
    {
    }
    public override void HiveDamaged(TowerController tower)
    {
    }
    public override void HiveDestroyed()
    {
    }
    /// <summary>
    /// Alive enemies go back to the lair pool, and their death handler is removed so a later death
    /// can neither return them twice nor change the counters.
    /// </summary>
    void ResetEnemyCounts()
    {
        waveEnemiesCount = 0;
        waveEnemiesSpawned = 0;
        waveEnemiesDied = 0;
        _HiveManager.FinalBattleReturnLairEnemies(waveAliveEnemies.Count);
        foreach (EnemyController eEnemy in waveAliveEnemies)
            eEnemy.died -= OnDied_Handler;
        waveAliveEnemies.Clear();
    }
    bool HandleNextWave(bool firstWave = false, float start = 0)
    {
        // A first wave starts from zeroed counters. Later calls end the running wave and keep the
        // counters, so counts add up across the waves of one attack. Example: waves of 4 and then
        // 3 give a waveEnemiesCount of 7.
        if (firstWave)
            ResetEnemyCounts();
        else if (IsWaveActive)
            EndWave();
        // When a later wave finds the attack over, it stops attacking itself. A first wave only
        // reports false and leaves stopping to the caller.
        if ((!firstWave && !IsAttacking) || !_Hive.IsAlive())
        {
            if (!firstWave)
                StopAttacking();
            return false;
        }
        start = (firstWave ? start : UnityEngine.Random.Range(aiHivesFinalBattleSubsettings.minMaxWavePauseTimeInSec.x, aiHivesFinalBattleSubsettings.minMaxWavePauseTimeInSec.y));
        // The int overload of Random.Range excludes its upper bound, hence the +1. For example,
        // x=3 and y=5 draws 3, 4 or 5.
        int lairCount = UnityEngine.Random.Range((int)aiHivesFinalBattleSubsettings.lairMinMaxWaveEnemies.x, (int)(aiHivesFinalBattleSubsettings.lairMinMaxWaveEnemies.y + 1));
        // The manager may grant fewer enemies than asked, and the rest of this method works with
        // the granted number.
        lairCount = _HiveManager.FinalBattleRequestLairEnemies(lairCount);
        // An elite is requested only when the grant reaches the configured minimum.
        var requestLair = (
            0 < lairCount &&
            aiHivesFinalBattleSubsettings.lairMinMaxWaveEnemies.x <= lairCount
        );
        var waveParameters = new Hive.GenerateWaveParameters {
            count = lairCount,
            targetWavePower = null,
            start = start,
            addOneElite = requestLair && _HiveManager.FinalBattleRequestEliteEnemy(),
        };
        // The elite takes one slot, so a grant of 4 with an elite asks the hive for 3 regular
        // enemies.
        if (waveParameters.addOneElite)
            waveParameters.count = waveParameters.count - 1;
        var wave = _Hive.GenerateWave(waveParameters);
        if (wave != null && 0 < wave.Count)
        {
            waveEnemiesCount += wave.Count;
            var lairUsed =  wave.Count;
            if (StartWave(wave))
            {
                // Granted enemies the wave did not use go back to the pool. For example, a grant
                // of 5 and a wave of 3 returns 2; the used ones are returned one by one in OnDied.
                _HiveManager.FinalBattleReturnLairEnemies(lairCount - lairUsed);
                return true;
            }
            // StartWave failed, so the count added above is undone.
            waveEnemiesCount -= wave.Count;
        }
        // On failure the whole grant is returned and, when an elite was requested, that request is
        // withdrawn.
        _HiveManager.FinalBattleReturnLairEnemies(lairCount);
        if (requestLair)
            _HiveManager.FinalBattleDerequestEliteEnemy();
        // A failed first wave retries after a random pause instead of the initial countdown.
        if (firstWave)
            start = UnityEngine.Random.Range(aiHivesFinalBattleSubsettings.minMaxWavePauseTimeInSec.x, aiHivesFinalBattleSubsettings.minMaxWavePauseTimeInSec.y);
        QueueHandleNextWave(start);
        return true;
    }
    void QueueHandleNextWave()
    {
        QueueHandleNextWave(0);
    }
    /// <summary>
    /// Replaces any pending wave timer. The deadline is an absolute play time, which lets it be
    /// saved and resumed.
    /// </summary>
    void QueueHandleNextWave(float time)
    {
        UnqueueHandleNextWave();
        _nextWaveIngameTime = _GameLogic.playTime + time;
        CoroutineHelper.CheckedStartCoroutine(_Hive, out _HandleNextWaveCoroutine, DelayedHandleNextWave);
    }
    void UnqueueHandleNextWave()
    {
        if (null != _HandleNextWaveCoroutine)
        {
            _Hive.StopCoroutine(_HandleNextWaveCoroutine);
            _HandleNextWaveCoroutine = null;
            // -1 marks "nothing queued" for GetStatsData, SaveGame and OnLoadFinished.
            _nextWaveIngameTime = -1;
        }
    }
    IEnumerator DelayedHandleNextWave()
    {
        // The deadline is checked again after each wait, so the coroutine keeps waiting until
        // playTime really reaches it, and it also waits out any loading or saving in progress.
        while (_nextWaveIngameTime > _GameLogic.playTime)
        {
            yield return new WaitForSeconds((float)(_nextWaveIngameTime - _GameLogic.playTime));
            while (GameLogic.isLoadingSaving)
            {
                yield return new WaitWhileLoadingSaving();
            }
        }
        // The handle is cleared first, because HandleNextWave may queue a new timer and store its
        // handle here.
        _HandleNextWaveCoroutine = null;
        _nextWaveIngameTime = -1;
        if (IsAttacking)
            HandleNextWave();
    }
    public StructureController GetTargetStructureInAttackArea(bool force = false)
    {
        // Only one random pick is tried; if that structure cannot be targeted, the main target is
        // returned.
        if (aiHivesFinalBattleSubsettings.useRandomTargetInAttackArea || force)
        {
            if (0 < _targetAreaStructures.Count)
            {
                var structure = _targetAreaStructures[UnityEngine.Random.Range(0, _targetAreaStructures.Count)];
                if (_LimitedDamageHelper.CanStructureBeTargeted(structure))
                    return structure;
            }
        }
        return _targetStructure;
    }
    /// <summary>
    /// Rejects a structure that cannot be attacked, and a limited-damage structure that cannot be
    /// targeted now, by returning false. Null is always accepted and clears the target area.
    /// Setting the current target again returns true without any work.
    /// </summary>
    bool SetTargetStructure(StructureController structure)
    {
        if (structure != null && !structure.CanBeAttacked())
            return false;
        if (_targetStructure != structure)
        {
            var isLimitedTarget = false;
            if (structure != null)
            {
                if (_LimitedDamageHelper.IsLimitedDamageStructure(structure) && !_LimitedDamageHelper.CanLimitedDamageStructureBeTargeted(structure))
                    return false;
            }
            if (_targetStructure != null)
            {
                // Records whether the outgoing target was a limited-damage structure. If it was,
                // alive wave enemies refresh their targets after the switch.
                isLimitedTarget = _LimitedDamageHelper.IsLimitedDamageStructure(_targetStructure);
            }
            // Handlers on the old area are removed before the list is rebuilt, so no structure
            // stays subscribed twice or after it leaves the area.
            foreach (var sStructure in _targetAreaStructures)
                sStructure.healthValueChanged -= TargetAreaStructure_healthValueChanged;
            _targetStructure = structure;
            _targetStructurePosition = _targetStructure != null ? (Vector3?)_targetStructure.transform.position : null;
            _targetAreaStructures.Clear();
            if (_targetStructurePosition.HasValue)
            {
                // The area is gathered around the new target's position. Only its limited-damage
                // members are watched for health changes, since only they can stop being
                // targetable.
                var structures = UnitLocator.StructuresInArea(_targetStructurePosition.Value, aiHivesFinalBattleSubsettings.attackAreaRadius, false);
                foreach (var sstructure in structures)
                {
                    if (sstructure.CanBeAttacked())
                    {
                        _targetAreaStructures.Add(sstructure);
                        if (_LimitedDamageHelper.IsLimitedDamageStructure(sstructure))
                            sstructure.healthValueChanged += TargetAreaStructure_healthValueChanged;
                    }
                }
            }
            if (isLimitedTarget)
            {
                foreach (var eEnemy in waveAliveEnemies)
                    eEnemy.RefreshTarget();
            }
            return true;
        }
        return true;
    }
    bool FindAndSetNextTargetStructure()
    {
        var foundStructure = false;
        var validStructure = true;
        // No search is made when the player has no landed structures or none the helper allows.
        if (_GameLogic.player.structures.landedStructures.Count == 0)
            validStructure = false;
        else if (!_GameLogic.player.structures.landedStructures.Any(x => _LimitedDamageHelper.CanStructureBeTargeted(x)))
            validStructure = false;
        if (validStructure)
        {
            if (_targetStructure != null)
            {
                // With a current target, the search looks near that target; otherwise it tries the
                // structure closest to the hive, then a nearby search from the hive's position.
                foundStructure = FindAndSetNearbyNextTargetStructure(_targetStructure.transform.position);
            }
            else
            {
                var closestStructure = _Hive.GetClosestStructure<StructureController>(true);
                if (closestStructure != null)
                {
                    if (SetTargetStructure(closestStructure))
                        foundStructure = true;
                    else
                        foundStructure = FindAndSetNearbyNextTargetStructure(_Hive.worldPosition);
                }
            }
        }
        if (foundStructure)
            UnqueueFindAndSetNextTargetStructure();
        else
        {
            SetTargetStructure(null);
            // A retry that is already pending keeps its deadline instead of being pushed back.
            if (!IsQueuedFindAndSetNextTargetStructure())
                QueueFindAndSetNextTargetStructure();
        }
        return foundStructure;
    }
    bool FindAndSetNearbyNextTargetStructure(Vector3 position)
    {
        // Searches with the larger of the final-battle and hive attack radii.
        var sphereRadius = Mathf.Max(aiHivesFinalBattleSubsettings.attackAreaRadius, _Hive.attackAreaRadius);
        var radius = sphereRadius;
        var structures = UnitLocator.StructuresByDistance(position, radius, sphereRadius, 50, false);
        var structuresChecked = 0;
        foreach (var candidate in structures)
        {
            if (candidate.CanBeAttacked() && SetTargetStructure(candidate))
                return true;
            // Stops after checking as many candidates as the player has landed structures.
            if(++structuresChecked == _GameLogic.player.structures.landedStructuresCount)
                break;
        }
        return false;
    }
    bool IsQueuedFindAndSetNextTargetStructure()
    {
        return null != _FindAndSetNextTargetStructureCoroutine;
    }
    void QueueFindAndSetNextTargetStructure()
    {
        UnqueueFindAndSetNextTargetStructure();
        // The retry fires after a random 5 to 10 seconds of play time.
        _findNextTargetIngameTime = _GameLogic.playTime + UnityEngine.Random.Range(5f, 10f);
        CoroutineHelper.CheckedStartCoroutine(_Hive, out _FindAndSetNextTargetStructureCoroutine, FindAndSetNextTargetStructureCoroutine);
    }
    void UnqueueFindAndSetNextTargetStructure()
    {
        if (null != _FindAndSetNextTargetStructureCoroutine)
        {
            _Hive.StopCoroutine(_FindAndSetNextTargetStructureCoroutine);
            _FindAndSetNextTargetStructureCoroutine = null;
            _findNextTargetIngameTime = -1;
        }
    }
    IEnumerator FindAndSetNextTargetStructureCoroutine()
    {
        while (_findNextTargetIngameTime > _GameLogic.playTime)
        {
            yield return new WaitForSeconds((float)(_findNextTargetIngameTime - _GameLogic.playTime));
            while (GameLogic.isLoadingSaving)
            {
                yield return new WaitWhileLoadingSaving();
            }
        }
        _FindAndSetNextTargetStructureCoroutine = null;
        _findNextTargetIngameTime = -1;
        // The retry searches only if the strategy is still active.
        if (IsActive)
            FindAndSetNextTargetStructure();
    }
    void OnLandedStructuresStructureAdded_Handler(PlayerStructures playerStructures, IList<StructureController> structures, StructureController addedStructure, int index)
    {
        // Keeps the area list current when a newly landed structure lies within the radius of the
        // target position and can be attacked. The Contains check prevents a double subscription.
        if (_targetStructurePosition.HasValue && UnitLocator.IsInArea(_targetStructurePosition.Value, aiHivesFinalBattleSubsettings.attackAreaRadius, addedStructure, false) && addedStructure.CanBeAttacked())
        {
            if (!_targetAreaStructures.Contains(addedStructure))
            {
                if (_LimitedDamageHelper.IsLimitedDamageStructure(addedStructure))
                    addedStructure.healthValueChanged += TargetAreaStructure_healthValueChanged;
                _targetAreaStructures.Add(addedStructure);
            }
        }
    }
    void OnLandedStructuresStructureRemoved_Handler(PlayerStructures playerStructures, IList<StructureController> structures, StructureController removedStructure, int index)
    {
        if (_targetStructurePosition.HasValue && UnitLocator.IsInArea(_targetStructurePosition.Value, aiHivesFinalBattleSubsettings.attackAreaRadius, removedStructure, false))
        {
            // Only structures that were in the area list are unhooked. Losing the main target
            // starts a new search.
            if (_targetAreaStructures.Remove(removedStructure))
            {
                removedStructure.healthValueChanged -= TargetAreaStructure_healthValueChanged;
                if (removedStructure == _targetStructure)
                    FindAndSetNextTargetStructure();
            }
        }
    }
    void OnDied_Handler(IHealth enemyHealth)
    {
        var enemy = enemyHealth as EnemyController;
        // Each death returns one lair enemy. When the cumulative died count reaches the cumulative
        // wave count, the next wave is queued with no delay.
        enemy.died -= OnDied_Handler;
        ++waveEnemiesDied;
        _HiveManager.FinalBattleReturnLairEnemies(1);
        waveAliveEnemies.Remove(enemy);
        if (waveEnemiesDied == waveEnemiesCount && IsAttacking)
            QueueHandleNextWave();
    }
    void Spawned_Handler(HiveEnemySpawner spawner, EnemyController enemy)
    {
        // When the last enemy of the wave spawns, the next wave is queued at once, and
        // HandleNextWave then supplies its random pause as the wave's start time.
        enemy.died += OnDied_Handler;
        ++waveEnemiesSpawned;
        waveAliveEnemies.Add(enemy);
        if (waveEnemiesSpawned == waveEnemiesCount && IsAttacking)
            QueueHandleNextWave();
    }
    void TargetAreaStructure_healthValueChanged(IHealth structureHealth, float healthValue)
    {
        var sStructure = structureHealth as StructureController;
        // A limited-damage structure that has become untargetable loses main-target status.
        // Enemies overriding onto it are cleared, and every alive enemy refreshes its target.
        if (!_LimitedDamageHelper.CanLimitedDamageStructureBeTargeted(sStructure))
        {
            if (sStructure == _targetStructure)
                FindAndSetNextTargetStructure();
            foreach (var eEnemy in waveAliveEnemies)
            {
                var enemyStructurePriority = eEnemy.structurePriority as HiveStructurePriority;
                if (enemyStructurePriority != null && enemyStructurePriority.overrideTarget == sStructure)
                    enemyStructurePriority.overrideTarget = null;
                eEnemy.RefreshTarget();
            }
        }
    }
    /// <summary>
    /// Absolute play time of the pending wave; -1 when none is pending. _findNextTargetIngameTime
    /// works the same way for the retry.
    /// </summary>
    double _nextWaveIngameTime = -1;
    double _findNextTargetIngameTime = -1;
    HiveAttackStrategyLimitedDamageHelper _LimitedDamageHelper;
    List<StructureController> _targetAreaStructures = new List<StructureController>();
    StructureController _targetStructure;
    /// <summary>
    /// Cached so the landed-structure handlers can test area membership against the position where
    /// the target stood.
    /// </summary>
    Vector3? _targetStructurePosition;
    /// <summary>
    /// Enemies spawned in this attack that have not yet died. They are used to return lair enemies
    /// and to unhook or rehook death handlers.
    /// </summary>
    HashSet<EnemyController> waveAliveEnemies = new HashSet<EnemyController>();
    int waveEnemiesCount;
    int waveEnemiesSpawned;
    int waveEnemiesDied;
    GameLogic _GameLogic;
    HiveManager _HiveManager;
    Hive _Hive;
    HiveEnemySpawner _HiveEnemySpawner;
    IEnumerator _HandleNextWaveCoroutine;
    IEnumerator _FindAndSetNextTargetStructureCoroutine;

    public override void SaveGame(ISaveLoadContext ctx)
    {
        base.SaveGame(ctx);
        ctx.Custom("_targetStructure", _targetStructure);
        // The position is written only when present, behind a flag that LoadGame reads first.
        ctx.Custom("has_targetStructurePosition", _targetStructurePosition.HasValue);
        if (_targetStructurePosition.HasValue)
            ctx.Custom("_targetStructurePosition", _targetStructurePosition);
        ctx.Custom("_targetAreaStructures", _targetAreaStructures);
        ctx.Custom("attackingCountdown", attackingCountdown);
        ctx.Custom("_Hive", _Hive);
        ctx.Custom("_HiveEnemySpawner", _HiveEnemySpawner);
        ctx.Custom("waveEnemiesCount", waveEnemiesCount);
        ctx.Custom("waveEnemiesSpawned", waveEnemiesSpawned);
        ctx.Custom("waveEnemiesDied", waveEnemiesDied);
        ctx.Custom("waveAliveEnemies", waveAliveEnemies);
        ctx.Custom("_nextWaveIngameTime", _nextWaveIngameTime);
        ctx.Custom("_findNextTargetIngameTime", _findNextTargetIngameTime);
    }
    public override void LoadGame(ISaveLoadContext ctx)
    {
        base.LoadGame(ctx);
        _targetStructure = (StructureController)ctx.Custom("_targetStructure", _targetStructure);
        if ((bool)ctx.Custom("has_targetStructurePosition"))
            _targetStructurePosition = (Vector3)ctx.Custom("_targetStructurePosition");
        _targetAreaStructures = (List<StructureController>)ctx.Custom("_targetAreaStructures", _targetAreaStructures);
        attackingCountdown = (float)ctx.Custom("attackingCountdown");
        _Hive = (Hive)ctx.Custom("_Hive", _Hive);
        _HiveEnemySpawner = (HiveEnemySpawner)ctx.Custom("_HiveEnemySpawner", _HiveEnemySpawner);
        waveEnemiesCount = (int)ctx.Custom("waveEnemiesCount");
        waveEnemiesSpawned = (int)ctx.Custom("waveEnemiesSpawned");
        waveEnemiesDied = (int)ctx.Custom("waveEnemiesDied");
        waveAliveEnemies = (HashSet<EnemyController>)ctx.Custom("waveAliveEnemies", waveAliveEnemies);
        _nextWaveIngameTime = (double)ctx.Custom("_nextWaveIngameTime");
        _findNextTargetIngameTime = (double)ctx.Custom("_findNextTargetIngameTime");
        // The game and manager references are not saved; they are taken from the global GameLogic
        // instance.
        _GameLogic = GameLogic.instance;
        _HiveManager = _GameLogic.hiveManager;
    }
    public override void OnLoadFinished()
    {
        base.OnLoadFinished();
        CreateLimitedDamageHelper();
        // Queued timers are resumed from their saved absolute deadlines, including one already
        // due; -1 (nothing queued) starts nothing.
        if (0 <= _nextWaveIngameTime)
            CoroutineHelper.CheckedStartCoroutine(_Hive, out _HandleNextWaveCoroutine, DelayedHandleNextWave);
        if (0 <= _findNextTargetIngameTime)
            CoroutineHelper.CheckedStartCoroutine(_Hive, out _FindAndSetNextTargetStructureCoroutine, FindAndSetNextTargetStructureCoroutine);
        // Event subscriptions are not part of the saved state, so they are made again here. The
        // landed-structure and spawn handlers are hooked only for an active strategy, the same as
        // DoActivate.
        if (IsActive)
        {
            _GameLogic.player.structures.landedStructuresStructureAdded += OnLandedStructuresStructureAdded_Handler;
            _GameLogic.player.structures.landedStructuresStructureRemoved += OnLandedStructuresStructureRemoved_Handler;
            _HiveEnemySpawner.spawned += Spawned_Handler;
        }
        // Health handlers are rehooked for the limited-damage area structures, and death handlers
        // for the alive wave enemies.
        foreach (var structure in _targetAreaStructures)
        {
            if (_LimitedDamageHelper.IsLimitedDamageStructure(structure))
                structure.healthValueChanged += TargetAreaStructure_healthValueChanged;
        }
        foreach (var eEnemy in waveAliveEnemies)
            eEnemy.died += OnDied_Handler;
    }
}
