/*
 * Takes over the Hive on the same object so it attacks in scripted waves built from the
 * waveEnemies list. Awake starts DelayedStart, which turns off AI hives in the hive manager, waits
 * startDelay and any load or save, then readies and activates the hive, saves its attack strategy
 * and subscribes to its state changes. DelayedStartAttacking is restarted whenever the hive
 * returns to ActiveIdle; it installs a freshly built wave as the hive's override and starts the
 * attack. OnDestroy unsubscribes, stops an attack in progress, restores the saved strategy and
 * re-enables AI hives once no live instance remains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(Hive))]
public class HiveForceWaves_test : MonoBehaviour
{
    [Serializable]
    public struct WaveGroup
    {
        public EnemySettings enemySettings;
        /// <summary>
        /// Number of enemies from this group added to each wave; zero adds none.
        /// </summary>
        public uint count;
    }

    public float startDelay = 5.0f;
    /// <summary>
    /// Extra seconds added only to the spawn time of the first enemy in a wave.
    /// </summary>
    public float startCountdown = 5.0f;

    [Header("Wave")]
    public float wavePause = 5.0f;
    public float waveSpawnInterval = 1.0f;
    /// <summary>
    /// Range for a random spacing used only by shuffled waves; it is treated as a distance and
    /// converted to a spawn time.
    /// </summary>
    public Vector2 waveSpawnIntervalShuffle = new Vector2(2, 15);
    public List<WaveGroup> waveEnemies = new List<WaveGroup>();
    public bool shuffleWave = false;

    public Hive hive { get { return GetComponent<Hive>(); } }

    /// <summary>
    /// Set once DelayedStart finds a hive manager; it gates the live rebuild in OnValidate and the
    /// cleanup in OnDestroy.
    /// </summary>
    bool started = false;
    
    private void Awake()
    {
        if (hive != null)
            StartCoroutine(DelayedStart());
    }
    
    void OnValidate()
    {
        // Rebuilds the wave override during play so inspector edits apply to the next wave.
        if (Application.isPlaying && started)
            GenerateAndAssignWaveOverride();
    }

    /// <summary>
    /// Read by other instances in their OnDestroy to tell whether any instance is still alive.
    /// </summary>
    bool destroyed = false;
    private void OnDestroy()
    {
        destroyed = true;

        if (started && hive != null)
        {
            StopCoroutine(DelayedStartAttacking());

            hive.stateChangedFromTo -= Hive_stateChangedFromTo;

            if (gameObject.activeSelf && hive.state == Hive.State.ActiveAttacking)
            {
                hive.StopAttacking();
                hive.Deactivate();
                hive.SetAttackStrategy(savedAttackStrategyType);
            }

            var hives = FindObjectsOfType<HiveForceWaves_test>();
            // AI hives come back on only when no instance is found or every one found has already
            // run OnDestroy.
            if (!hives.Any() || hives.All(x => x.destroyed))
                hive.hiveManager.aiHivesEnabled = true;
        }
    }

    IEnumerator DelayedStart()
    {
        if (hive.hiveManager != null)
        {
            hive.hiveManager.aiHivesEnabled = false;
            // Marked before the delay, so an instance destroyed while waiting still restores the
            // AI hive flag.
            started = true;

            yield return new WaitForSeconds(startDelay);
            while (GameLogic.isLoadingSaving) yield return new WaitWhileLoadingSaving();

            hive.MakeHiveReady();

            hive.Activate();
            hive.StopAttacking();
            // Saved before the switch to Normal so OnDestroy can put the original strategy back.
            savedAttackStrategyType = hive.attackStrategyType;
            hive.SetAttackStrategy(Hive.AttackStrategyType.Normal);

            // Every later return to ActiveIdle restarts the attack loop through this handler.
            hive.stateChangedFromTo += Hive_stateChangedFromTo;

            StopCoroutine(DelayedStartAttacking());
            StartCoroutine(DelayedStartAttacking());
        }
    }

    Hive.AttackStrategyType savedAttackStrategyType;
    /// <summary>
    /// The loop waits a frame after each try, so a hive that stays idle (no wave, or the attack
    /// did not start) is tried again on the next frame.
    /// </summary>
    IEnumerator DelayedStartAttacking()
    {
        while (hive.state == Hive.State.ActiveIdle)
        {
            while (GameLogic.isLoadingSaving) yield return new WaitWhileLoadingSaving();
            if (GenerateAndAssignWaveOverride())
            {
                hive.SetAttackStrategy(Hive.AttackStrategyType.Normal);
                hive.StartAttacking(Hive.AttackingState.Normal, wavePause);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Returns true after assigning a non-empty, read-only wave definition to the hive; otherwise
    /// it clears the override and returns false.
    /// </summary>
    bool GenerateAndAssignWaveOverride()
    {
        if (GameLogic.instanceExists)
        {
            //   Make sure the enemy definition is up-to-date in case the text config is changed by something
            for (int i = 0; i < waveEnemies.Count; i++)
            {
                var waveEnemy = waveEnemies[i];
                // Entries missing from the current enemy list are replaced with what Resolve
                // returns, and the copy must be written back because WaveGroup is a struct.
                if (!GameLogic.instance.gameSettings.Enemies().Contains(waveEnemy.enemySettings))
                {
                    waveEnemy.enemySettings = GameLogic.instance.gameSettings.Resolve(waveEnemy.enemySettings);
                    waveEnemies[i] = waveEnemy;
                }
            }
        }

        bool first = true;

        if (waveEnemies.Any(x => x.enemySettings != null))
        {
            var waveDef = new HiveWaveDefinition();

            if (!shuffleWave)
            {
                for (int i = 0; i < waveEnemies.Count; i++)
                {
                    var waveEnemyGroup = waveEnemies[i];
                    if (waveEnemyGroup.enemySettings != null)
                    {
                        for (uint k = 0; k < waveEnemyGroup.count; k++)
                        {
                            // For startCountdown 5, waveSpawnInterval 1 and groups of 2 and 1
                            // enemies, the three entries get 6, 1 and 1 seconds.
                            waveDef.Add(waveEnemyGroup.enemySettings, (first ? startCountdown : 0) + waveSpawnInterval);
                            first = false;
                        }
                    }
                }
            }
            else
            {
                var aiHives = GameLogic.instance.gameSettings.aiHives;

                List<EnemySettings> enemiesList = new List<EnemySettings>();
                for (int i = 0; i < waveEnemies.Count; i++)
                {
                    var waveEnemyGroup = waveEnemies[i];
                    if (waveEnemyGroup.enemySettings != null)
                    {
                        for (int k = 0; k < waveEnemies[i].count; k++)
                            enemiesList.Add(waveEnemies[i].enemySettings);
                    }
                }

                //  Shuffle
                for (int i = 0; i < enemiesList.Count; i++)
                {
                    var value = enemiesList[i];
                    // This is a Fisher–Yates step. The integer Random.Range excludes its maximum,
                    // so k lies in i..Count-1, and slot i is final before its spawn time is
                    // computed.
                    int k = UnityEngine.Random.Range(i, enemiesList.Count);
                    enemiesList[i] = enemiesList[k];
                    enemiesList[k] = value;

                    //  World space spawn interval
                    float wsSpawnInterval = UnityEngine.Random.Range(waveSpawnIntervalShuffle.x, waveSpawnIntervalShuffle.y);
                    //  Spawn distance for the current enemy
                    var manager = GameLogic.instance.hiveManager;
                    HiveManager.IEnemyWaveData waveData = manager.GetEnemyWaveData(enemiesList[i]);
                    // The spacing is the random shuffle distance plus a random variance from the
                    // aiHives settings.
                    float dist = wsSpawnInterval
                        //  Constant time plus random offset
                        + UnityEngine.Random.Range(-aiHives.spawnDistanceVariance, aiHives.spawnDistanceVariance);

                    dist = Mathf.Clamp(dist, aiHives.minMaxSpawnDistance.x, aiHives.minMaxSpawnDistance.y);
                    // The distance is clamped to the configured spawn distance range and then kept
                    // at least as large as the enemy's radius.
                    dist = Mathf.Max(enemiesList[i].radius, dist);

                    //  Compute enemy spawn time to approximately respect the World space spawn interval
                    float spawnTimeForCurrentEnemy;
                    // Below distanceToMaxSpeed the enemy is still accelerating, so t = sqrt(2d/a);
                    // for example, a distance of 4 at acceleration 2 gives 2 seconds. Otherwise
                    // the distance minus offsetForConstantSpeed is covered at full speed.
                    if (dist < waveData.distanceToMaxSpeed)
                        //  Based on accelerated movement
                        spawnTimeForCurrentEnemy = Mathf.Sqrt(2 * dist / enemiesList[i].acceleration);
                    else
                        //  Based on constant movement
                        spawnTimeForCurrentEnemy = (dist - waveData.offsetForConstantSpeed) / enemiesList[i].speed;

                    waveDef.Add(enemiesList[i], (first ? startCountdown : 0) + spawnTimeForCurrentEnemy);
                    first = false;
                }
            }

            if (waveDef.Count > 0)
            {
                waveDef.SetReadOnly();
                hive.HiveWaveDefinitionOverride = waveDef;
                return true;
            }
        }
        hive.HiveWaveDefinitionOverride = null;
        
        return false;
    }


    private void Hive_stateChangedFromTo(Hive hive, Hive.State oldState, Hive.State newState)
    {
        if (newState == Hive.State.ActiveIdle && isActiveAndEnabled)
        {
            StopCoroutine(DelayedStartAttacking());
            StartCoroutine(DelayedStartAttacking());
        }
    }
}
