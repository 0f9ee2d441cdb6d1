/*
 * Runs a hive's attack behaviour in support of another hive: the target structure and
 * structure-damage reports are taken from or forwarded to _Hive.supportedHive, and its own enemies
 * come in support waves built from hiveWaveDef. StartSupportWave resets the counters and starts
 * the wave. While the strategy is active, Spawned_Handler counts each spawned enemy and subscribes
 * to its death. OnDied_Handler counts deaths, and once deaths reach the expected count it queues a
 * coroutine that raises OnSupportWaveFinished after any loading or saving has ended. Counters, the
 * alive set and whether a finish is pending are saved, and event subscriptions are rebuilt in
 * OnLoadFinished.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HiveSupportAttackStrategy : HiveAttackStrategy {
    // owner delegates
    public Action<HiveSupportAttackStrategy> OnSupportWaveFinished;
    public Action<HiveSupportAttackStrategy, EnemyController> OnEnemySpawned;

    // owner
    private Hive _Hive;
    private HiveEnemySpawner _HiveEnemySpawner;

    private int waveEnemiesCount;
    private int waveEnemiesSpawned;
    private int waveEnemiesDied;
    /// <summary>
    /// Handle of the pending DelayedSupportWaveFinished coroutine running on _Hive; it is non-null
    /// only while a finish is queued.
    /// </summary>
    private IEnumerator _SupportWaveFinishedCoroutine;

    /// <summary>
    /// This constructor leaves _Hive and _HiveEnemySpawner null; LoadGame assigns them, and most
    /// members dereference _Hive.
    /// </summary>
    public HiveSupportAttackStrategy() {
    }

    public HiveSupportAttackStrategy(Hive Hive, HiveEnemySpawner HiveEnemySpawner) {
        _Hive = Hive;
        _HiveEnemySpawner = HiveEnemySpawner;
    }

    // =========
    // interface

    public override StructureController targetStructure {
        get { return (supportedHive != null) ? supportedHive.targetStructure : null; }
    }

    public HiveWaveDefinition hiveWaveDef { get; set; }

    public bool IsSupportWaveFinished {
        // Reports finished whenever no wave is active, regardless of the backing flag, so the flag
        // matters only during a wave.
        get { return !IsWaveActive || _isSupportWaveFinished; }

        // hide backed value to not obstucate calls where it is expected #IsSupportWaveFinished value to be different from #_isSupportWaveFinished
        private set { _isSupportWaveFinished = value; }
    }

    public override StructurePriority CreateStructurePriority(EnemySettings enemySettings) {
        return CreateDefaultStructurePriority(_Hive, enemySettings);
    }

    public override void GetStatsData(StringBuilder text) {
        base.GetStatsData(text);

        text.AppendFormat("  State: supporting {0}\n", !IsSupportWaveFinished);
        text.AppendFormat("  Attack area: target structure {0}\n", targetStructure != null);
        // The alive figure is derived from the two counters rather than from
        // waveAliveEnemies.Count.
        text.AppendFormat("  Parameters wave enemies: spawned {0} | alive {1} | died {2}\n", waveEnemiesSpawned, waveEnemiesSpawned - waveEnemiesDied, waveEnemiesDied);
    }

    // ========
    // internal

    private HiveSettings hiveSettings { get { return _Hive.hiveSettings; } }

    private AIHivesSettings aiHivesSettings { get { return _Hive.aiHivesSettings; } }

    private AIHivesFinalBattleSubsettings aiHivesFinalBattleSubsettings { get { return aiHivesSettings.finalBattleSubsettings; } }

    private Hive supportedHive { get { return _Hive.supportedHive; } }

    /// <summary>
    /// Starts true so a strategy that has never run a wave reports itself finished.
    /// </summary>
    private bool _isSupportWaveFinished = true;

    private HashSet<EnemyController> waveAliveEnemies = new HashSet<EnemyController>();

    // ===============
    // Basic methods

    protected override void DoDrawGizmos() { }

    protected override void DoActivate() {
        _HiveEnemySpawner.spawned += Spawned_Handler;
    }
    protected override void DoDeactivate() {
        _HiveEnemySpawner.spawned -= Spawned_Handler;
    }

    protected override void DoDestroy() { }

    protected override bool DoStartAttacking() {
        return true;
    }

    protected override void DoStopAttacking() {
        IsSupportWaveFinished = true;
        // Clears the counters and drops death subscriptions so that enemies from this wave cannot
        // trigger a finish later.
        ResetEnemyCounts();
        UnqueueSupportWaveFinished();
    }

    protected override void DoStoppedSpawning() {
        if (IsWaveActive) {
            // If spawning stopped early, the expected count shrinks to what actually spawned, e.g.
            // 10 expected but 6 spawned gives 6. If all 6 are already dead, no further death event
            // will arrive, so the finish is queued here instead.
            if (waveEnemiesSpawned < waveEnemiesCount) {
                waveEnemiesCount = waveEnemiesSpawned;
                if (waveEnemiesDied == waveEnemiesCount && IsWaveActive) {
                    QueueSupportWaveFinished();
                }
            }
        } else {
            // A stop in spawning with no wave running ends the attack altogether.
            StopAttacking();
        }
    }

    // ... Basic methods

    public override void StructureDamaged(EnemyController enemy, StructureController structure) {
        if (supportedHive != null) {
            supportedHive.StructureDamaged(enemy, structure);
        }
        // else do nothing
    }

    public override void EnemyDamaged(TowerController tower, EnemyController enemy) { }

    public override void HiveDamaged(TowerController tower) { }

    public override void HiveDestroyed() { }

    public bool StartSupportWave() {
        // A wave starts only while attacking and with no wave running; otherwise this returns
        // false and leaves the state untouched.
        if (IsAttacking && !IsWaveActive) {
            IsSupportWaveFinished = true;
            ResetEnemyCounts();

            // A missing or empty definition leaves the counters reset and the flag finished, and
            // returns false.
            if (hiveWaveDef != null && 0 < hiveWaveDef.Count) {
                waveEnemiesCount = hiveWaveDef.Count;

                IsSupportWaveFinished = false;

                if (StartWave(hiveWaveDef)) {
                    return true;
                } else {
                    // When StartWave fails, the flag and the expected count are rolled back so the
                    // strategy reads as idle.
                    IsSupportWaveFinished = true;
                    waveEnemiesCount = 0;
                }
            }
        }

        return false;
    }

    public void EndSupportWave() {
        if (IsAttacking && IsWaveActive) {
            IsSupportWaveFinished = true;
            EndWave();
        }
    }

    private void ResetEnemyCounts() {
        waveEnemiesCount = 0;
        waveEnemiesSpawned = 0;
        waveEnemiesDied = 0;

        // Unsubscribes from still-living enemies so their later deaths are not counted toward the
        // next wave.
        foreach (var enemy in waveAliveEnemies) {
            enemy.died -= OnDied_Handler;
        }

        waveAliveEnemies.Clear();
    }

    //~~~~~~~~~~
    // Queueing #OnSupportWaveFinished() execution.
    // There is the only one instance of _SupportWaveFinishedCoroutine running at any moment in the game.
    
    private void QueueSupportWaveFinished() {
        // Stops any pending finish first, so at most one finish is ever queued.
        UnqueueSupportWaveFinished();
        CoroutineHelper.CheckedStartCoroutine(_Hive, out _SupportWaveFinishedCoroutine, DelayedSupportWaveFinished);
    }
    private void UnqueueSupportWaveFinished() {
        if(_SupportWaveFinishedCoroutine != null) {
            _Hive.StopCoroutine(_SupportWaveFinishedCoroutine);
            _SupportWaveFinishedCoroutine = null;
        }
    }

    IEnumerator DelayedSupportWaveFinished() {
        // Holds the finish back until loading or saving is over; the handle is cleared before the
        // check so that a later queue starts fresh.
        yield return new WaitWhileLoadingSaving();

        _SupportWaveFinishedCoroutine = null;

        // If the wave ended in the meantime, nothing is raised.
        if (IsWaveActive) {
            IsSupportWaveFinished = true;

            if (OnSupportWaveFinished != null)
                OnSupportWaveFinished(this);
        }
    }

    void OnDied_Handler(IHealth enemyHealth) {
        // Assumes the sender is an EnemyController, since Spawned_Handler subscribes only on
        // those.
        var enemy = enemyHealth as EnemyController;

        // One-shot subscription: it is removed on the first death so the enemy is never counted
        // twice.
        enemy.died -= OnDied_Handler;

        waveEnemiesDied++;
        waveAliveEnemies.Remove(enemy);

        // Exact equality: with a count of 5, the fifth death queues the finish. The IsWaveActive
        // check skips queuing once the wave has been ended.
        if (waveEnemiesDied == waveEnemiesCount && IsWaveActive) {
            QueueSupportWaveFinished();
        }
    }

    protected virtual void Spawned_Handler(HiveEnemySpawner spawner, EnemyController enemy) {
        // Each spawned enemy is tracked until it dies or the counts are reset.
        enemy.died += OnDied_Handler;

        waveEnemiesSpawned++;
        waveAliveEnemies.Add(enemy);

        if (OnEnemySpawned != null)
            OnEnemySpawned(this, enemy);
    }

    // SaveGameState/LoadGameState
    
    public override void SaveGame(ISaveLoadContext ctx) {
        base.SaveGame(ctx);

        ctx.Custom("hiveWaveDef", hiveWaveDef);
        ctx.Custom("_isSupportWaveFinished", _isSupportWaveFinished);

        ctx.Custom("_Hive", _Hive);
        ctx.Custom("_HiveEnemySpawner", _HiveEnemySpawner);

        ctx.Custom("waveEnemiesCount", waveEnemiesCount);
        ctx.Custom("waveEnemiesSpawned", waveEnemiesSpawned);
        ctx.Custom("waveEnemiesDied", waveEnemiesDied);

        ctx.Custom("waveAliveEnemies", waveAliveEnemies);
        // The coroutine itself is not saved, only whether one was pending; LoadGame queues a new
        // one when it was.
        ctx.Custom("Has_SupportWaveFinishedCoroutine", _SupportWaveFinishedCoroutine != null);
    }

    public override void LoadGame(ISaveLoadContext ctx) {
        base.LoadGame(ctx);

        hiveWaveDef = (HiveWaveDefinition)ctx.Custom("hiveWaveDef", hiveWaveDef);
        _isSupportWaveFinished = (bool)ctx.Custom("_isSupportWaveFinished");

        _Hive = (Hive)ctx.Custom("_Hive", _Hive);
        _HiveEnemySpawner = (HiveEnemySpawner)ctx.Custom("_HiveEnemySpawner", _HiveEnemySpawner);

        waveEnemiesCount = (int)ctx.Custom("waveEnemiesCount");
        waveEnemiesSpawned = (int)ctx.Custom("waveEnemiesSpawned");
        waveEnemiesDied = (int)ctx.Custom("waveEnemiesDied");

        waveAliveEnemies = (HashSet<EnemyController>)ctx.Custom("waveAliveEnemies", waveAliveEnemies);
        // Requeuing restarts the delay, which again waits for loading to finish before raising the
        // event.
        if ((bool)ctx.Custom("Has_SupportWaveFinishedCoroutine")) {
            QueueSupportWaveFinished();
        }
    }

    public override void OnLoadFinished() {
        base.OnLoadFinished();

        // restore subscriptions
        if (IsActive) {
            // Event subscriptions are not part of the save, so the spawner handler added by
            // DoActivate is re-added for active strategies.
            _HiveEnemySpawner.spawned += Spawned_Handler;
        }

        foreach (var enemy in waveAliveEnemies) {
            // Re-subscribes to deaths of the restored alive enemies so their deaths keep counting
            // toward the saved wave.
            enemy.died += OnDied_Handler;
        }
    }

    // ... SaveGameState/LoadGameState
}
