/*
 * Spawns one hive wave over play time and tracks its enemies until they can be targeted.
 * StartSpawning freezes a HiveWaveDefinition, records the start time and enables the component.
 * Each Update then spawns the next enemy once its cumulative spawn time has passed, and keeps it
 * untargetable until it moves far enough from the spawn transform. When updateWaveStatus is set,
 * the same loop drives a shared HiveWaveStatus: its countdown, its active and showCounts flags
 * (aligned with a supporting or supported hive) and per-enemy spawn notices. StopSpawning ends the
 * wave or keeps only the status running, and all of this state is saved and restored.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


public class HiveEnemySpawner : MonoBehaviour, ISaveLoad {
    [SerializeField]
    private Transform spawnPoint;

    /// <summary>
    /// The egg's spawn transform while an egg is assigned, otherwise the serialized spawnPoint; if
    /// this is null, SpawnEnemy falls back to this object's transform.
    /// </summary>
    public Transform spawn {
        get {
            if (eggSpawn != null) {
                return eggSpawn.spawnTransform;
            }
            return spawnPoint;
        }
    }

    [HideInInspector]
    public TreeHiveEgg eggSpawn;

    public GameLogic gameLogic { get; set; }
    public Hive hive { get; set; }
    public HiveWaveStatus waveStatus { get; set; }
    private HiveWaveDefinition waveDef = null;
    /// <summary>
    /// Play time when the wave started; enemy i spawns once playTime reaches this plus
    /// waveDef.GetSpawnTime(i).
    /// </summary>
    private float spawningStartTime = 0f;
    private int nextEnemyIndexToSpawn = 0;
    private float makeTargetableDistance = 0f;
    /// <summary>
    /// Spawned enemies still waiting to become targetable, in spawn order. An entry leaves once the
    /// enemy is targetable, dead or destroyed, or has moved makeTargetableDistance away from the
    /// spawn.
    /// </summary>
    private LinkedList<EnemyController> enemiesSpawnedNotTargetable = new LinkedList<EnemyController>();
    public bool updateWaveStatus { get; set; }
    public float countdownShowTime { get; set; }
    public bool showFullWaveInfo { get; set; }
    /// <summary>
    /// Set on the first Update that marks the status wave active, so that marking happens once per
    /// wave; StartSpawning and StopSpawning(false) reset it.
    /// </summary>
    private bool waveStatusWaveSetActive = false;
    public event Action<HiveEnemySpawner, EnemyController> spawned;
    private bool onlyUpdateWaveStatus = false;

	private void Awake () {
        // Update reads waveStatus and waveDef, so the component stays off until StartSpawning has
        // set them up.
        enabled = false;
	}
	
	private void Update () {
        // Nothing spawns or changes status while a save or load is running.
        if (GameLogic.isLoadingSaving) {
            return;
        }
        if (updateWaveStatus) {
            UpdateWaveStatus();
            // On the first status frame, a status that is already active takes its current
            // countdown as the total, so a progress display starts full.
            if (!waveStatusWaveSetActive) {
                waveStatusWaveSetActive = true;
                if (waveStatus.active) {
                    waveStatus.totalTimeToStart = waveStatus.timeToStart;
                }
                waveStatus.waveActive = true;
            }
        }
        if (!onlyUpdateWaveStatus) {
            // The check is an if, not a loop, so enemies due at the same time come out on
            // consecutive frames. Example: start 100 and spawn times 0, 0, 4 give two spawns on
            // the first two frames at or after 100, and a third once playTime reaches 104.
            if (nextEnemyIndexToSpawn < waveDef.Count && spawningStartTime + waveDef.GetSpawnTime(nextEnemyIndexToSpawn) <= gameLogic.playTime) {
                SpawnEnemy();
                ++nextEnemyIndexToSpawn;
                if (updateWaveStatus && waveDef.Count <= nextEnemyIndexToSpawn) {
                    waveStatus.DoneSpawning();
                }
            }

            // The next node is read before Remove because a removed node no longer links into the
            // list.
            var i = enemiesSpawnedNotTargetable.First;
            while (i != null) {
                var nextI = i.Next;

                EnemyController enemy = i.Value;
                if (enemy == null || !enemy.IsAlive() || enemy.isTargetable) {
                    enemiesSpawnedNotTargetable.Remove(i);
                } else if (makeTargetableDistance <= UnitLocator.Distance(spawn.position, enemy.transform.position)) {
                    enemy.MakeTargetable();
                    enemiesSpawnedNotTargetable.Remove(i);
                }

                i = nextI;
            }
        }
        // Turns off once the countdown is over and either only status is being updated, or every
        // enemy has spawned and none is still waiting to become targetable.
        if (waveStatus.timeToStart <= 0f && (onlyUpdateWaveStatus || (waveDef.Count <= nextEnemyIndexToSpawn && enemiesSpawnedNotTargetable.Count == 0))) {
            enabled = false;
        }
	}

    /// <summary>
    /// StopSpawning(false) clears any running wave first. The new definition is frozen with
    /// SetReadOnly and timed from the current play time. The status countdown is computed with
    /// canMakeActive false, so it becomes active only from Update or the first spawn.
    /// </summary>
    public void StartSpawning(HiveWaveDefinition hiveWaveDef, float makeTargetableDistance) {
        StopSpawning(false);
        if (waveDef == null) {
            spawningStartTime = (float)gameLogic.playTime;
            waveDef = hiveWaveDef;
            waveDef.SetReadOnly();
            waveStatusWaveSetActive = false;
            this.makeTargetableDistance = makeTargetableDistance;
            nextEnemyIndexToSpawn = 0;
            if (updateWaveStatus) {
                UpdateWaveStatus(false);
            }
            enabled = true;
        }
    }

    /// <param name="keepUpdatingWaveStatus">if true then only wave status is updated, no spawns happens till next StartSpawning call</param>
    public void StopSpawning(bool keepUpdatingWaveStatus = false) {
        // With false, a running wave is dropped and the component disabled. With true, waveDef and
        // the spawn index stay, so Update keeps the countdown going but skips spawning until the
        // next StartSpawning. Both paths make pending enemies targetable and report
        // StoppedSpawning.
        onlyUpdateWaveStatus = keepUpdatingWaveStatus;
        if (!keepUpdatingWaveStatus) {
            if (waveDef != null) {
                waveDef = null;
                MakeSpawnedEnemiesTargetable();
                enabled = false;
                if (updateWaveStatus) {
                    waveStatus.StoppedSpawning();
                }
                waveStatusWaveSetActive = false;
            }
        } else {
            MakeSpawnedEnemiesTargetable();
            if (updateWaveStatus) {
                waveStatus.StoppedSpawning();
            }
        }
    }

    /// <summary>
    /// Skips destroyed, dead or already targetable entries, then empties the list, so none is
    /// promoted again by Update.
    /// </summary>
    public void MakeSpawnedEnemiesTargetable() {
        foreach (var enemy in enemiesSpawnedNotTargetable) {
            if (enemy != null && enemy.IsAlive() && !enemy.isTargetable) {
                enemy.MakeTargetable();
            }
        }
        enemiesSpawnedNotTargetable.Clear();
    }

    /// <summary>
    /// Only shortens the wait. Example: playTime 100, spawningStartTime 90 and first spawn time 30
    /// give an old countdown of 20. A new value of 5 moves spawningStartTime to 75, so the first
    /// enemy comes at 105, and every later enemy shifts by the same amount.
    /// </summary>
    public void LowerCountdown(float newCountdownTime) {
        if (waveDef != null && 0 < waveDef.Count) {
            float oldCountdownTime = Mathf.Max(0f, spawningStartTime + waveDef.GetSpawnTime(0) - (float)gameLogic.playTime);
            if (newCountdownTime < oldCountdownTime) {
                spawningStartTime = (float)gameLogic.playTime - waveDef.GetSpawnTime(0) + newCountdownTime;
            }
        }
    }

    /// <summary>
    /// Runs only before the first enemy has spawned; after that the countdown and flags are left as
    /// they are.
    /// </summary>
    private void UpdateWaveStatus(bool canMakeActive = true) {
        if (updateWaveStatus && nextEnemyIndexToSpawn == 0) {
            Hive otherHive = null;
            if (hive.isSupported) {
                otherHive = hive.supportingHive;
            } else if (hive.isSupporting) {
                otherHive = hive.supportedHive;
            }
            if (otherHive == null) {
                // Without a linked hive, the countdown is the time until this wave's first spawn,
                // clamped at 0; an empty wave counts as 0.
                waveStatus.timeToStart = (waveDef.Count <= 0) ? 0f : Mathf.Max(0f, spawningStartTime + waveDef.GetSpawnTime(0) - (float)gameLogic.playTime);
            } else {
                // With a linked hive, the countdown is the earlier of the two first-spawn times,
                // each measured from this spawner's spawningStartTime.
                float thisHiveWakeUp = (waveDef.Count <= 0) ? float.PositiveInfinity : Mathf.Max(0f, spawningStartTime + waveDef.GetSpawnTime(0) - (float)gameLogic.playTime);
                float otherHiveWakeUp = (otherHive.waveStatus.waveDef == null || otherHive.waveStatus.waveDef.Count <= 0) ? float.PositiveInfinity : Mathf.Max(0f, spawningStartTime + otherHive.waveStatus.waveDef.GetSpawnTime(0) - (float)gameLogic.playTime);
                waveStatus.timeToStart = Mathf.Min(thisHiveWakeUp, otherHiveWakeUp);
                // Infinity here means neither wave has an enemy, so the countdown reads 0.
                if (waveStatus.timeToStart == float.PositiveInfinity) {
                    waveStatus.timeToStart = 0f;
                }
            }

            if (canMakeActive && !waveStatus.active) {
                // A supporting hive never activates on its own threshold. Others activate when the
                // countdown falls within countdownShowTime (negative counts as 0) or when full
                // wave info is shown.
                if (!hive.isSupporting && (waveStatus.timeToStart <= Mathf.Max(0f, countdownShowTime) || showFullWaveInfo)) {
                    waveStatus.totalTimeToStart = waveStatus.timeToStart;
                    waveStatus.active = true;
                }
                // Adopting the linked hive's active state and total time keeps both hives showing
                // the same countdown.
                if (otherHive != null && otherHive.waveStatus.active) {
                    waveStatus.totalTimeToStart = otherHive.waveStatus.totalTimeToStart;
                    waveStatus.active = true;
                }
            }
            // showCounts follows the same rule: set directly for a non-supporting hive with full
            // info, or copied from the linked hive.
            if (!waveStatus.showCounts) {
                if (!hive.isSupporting && showFullWaveInfo) {
                    waveStatus.showCounts = true;
                }
                if (otherHive != null && otherHive.waveStatus.showCounts) {
                    waveStatus.showCounts = true;
                }
            }
        }
    }

    private void SpawnEnemy() {
        // A spawn forces the status active with counts visible even if the threshold was never
        // reached. UpdateWaveStatus runs before Update advances the index, so the first spawn
        // still refreshes the countdown.
        if (updateWaveStatus) {
            if (!waveStatus.active) {
                waveStatus.totalTimeToStart = waveStatus.timeToStart;
                waveStatus.active = true;
            }
            waveStatus.showCounts = true;
            UpdateWaveStatus();
        }
        Transform enemyTransform = (spawn == null) ? transform : spawn;
        // A null entry spawns nothing, but Update still advances past it.
        EnemySettings enemySettings = waveDef.GetEnemy(nextEnemyIndexToSpawn);
        if (enemySettings != null) {
            EnemyController enemy = gameLogic.enemyManager.SpawnEnemy(hive, enemySettings, hive.CreateStructurePriority(enemySettings), enemyTransform.position, enemyTransform.rotation);
            if (enemy != null) {
                enemiesSpawnedNotTargetable.AddLast(enemy);
                if (updateWaveStatus) {
                    waveStatus.Spawned(enemy);
                }
                if (spawned != null) {
                    spawned(this, enemy);
                }
            }
        }
    }

#region Save/Load

    public void SaveGame(ISaveLoadContext ctx) {
        // Each key here is read back under the same name in LoadGame; gameLogic and
        // showFullWaveInfo are not written.
        ctx.Custom("enabled", enabled);

        ctx.Custom("eggSpawn", eggSpawn == null ? null : eggSpawn);

        ctx.Custom("hive", hive);
        ctx.Custom("waveStatus", waveStatus);
        ctx.Custom("updateWaveStatus", updateWaveStatus);
        ctx.Custom("countdownShowTime", countdownShowTime);

        ctx.Custom("waveDef", waveDef);
        ctx.Custom("spawningStartTime", spawningStartTime);
        ctx.Custom("nextEnemyIndexToSpawn", nextEnemyIndexToSpawn);
        ctx.Custom("makeTargetableDistance", makeTargetableDistance);
        ctx.Custom("waveStatusWaveSetActive", waveStatusWaveSetActive);
        ctx.Custom("enemiesSpawnedNotTargetable", enemiesSpawnedNotTargetable);
        ctx.Custom("onlyUpdateWaveStatus", onlyUpdateWaveStatus);
    }

    public void LoadGame(ISaveLoadContext ctx) {
        enabled = (bool)ctx.Custom("enabled");

        eggSpawn = (TreeHiveEgg)ctx.Custom("eggSpawn", eggSpawn);

        hive = (Hive)ctx.Custom("hive", hive);
        waveStatus = (HiveWaveStatus)ctx.Custom("waveStatus", waveStatus);
        updateWaveStatus = (bool)ctx.Custom("updateWaveStatus");
        countdownShowTime = (float)ctx.Custom("countdownShowTime");

        waveDef = (HiveWaveDefinition)ctx.Custom("waveDef", waveDef);
        spawningStartTime = (float)ctx.Custom("spawningStartTime");
        nextEnemyIndexToSpawn = (int)ctx.Custom("nextEnemyIndexToSpawn");
        makeTargetableDistance = (float)ctx.Custom("makeTargetableDistance");
        waveStatusWaveSetActive = (bool)ctx.Custom("waveStatusWaveSetActive");
        enemiesSpawnedNotTargetable = (LinkedList<EnemyController>)ctx.Custom("enemiesSpawnedNotTargetable", enemiesSpawnedNotTargetable);
        onlyUpdateWaveStatus = (bool)ctx.Custom("onlyUpdateWaveStatus");

        // gameLogic is not in the save, so it is reattached from the global instance.
        gameLogic = GameLogic.instance;
    }

#endregion // Save/Load
}
