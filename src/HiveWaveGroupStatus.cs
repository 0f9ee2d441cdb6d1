/*
 * Tracks one enemy type spawned by a hive: the planned count, the living enemies and how many have
 * died. Spawned subscribes to each enemy's died event, and OnDied removes the enemy, counts it and
 * unsubscribes. Once deadCount equals count, the group turns inactive. After a load,
 * OnLoadFinished must run to reattach the died handlers, because subscriptions are not saved.
 */
using UnityEngine;
using System;
using System.Collections.Generic;


public class HiveWaveGroupStatus : IHiveWaveGroupStatus, ISaveLoad {

    public event Action<IHiveWaveGroupStatus, bool> activeChanged;
    public event Action<IHiveWaveGroupStatus> OnCountsChanged;

    public HiveWaveGroupStatus() { }
    /// <summary>
    /// A new group starts active with no deaths; count is the planned number, not the number
    /// spawned.
    /// </summary>
    public HiveWaveGroupStatus(Hive hive, EnemySettings enemySettings, uint count) {
        this.hive = hive;
        this.enemySettings = enemySettings;
        this.count = count;
        this.deadCount = 0;
        this._active = true;
        if (OnCountsChanged != null) {
            OnCountsChanged(this);
        }
    }

    public bool active {
        get { return _active; }
        private set {
            // Only a change from true to false is applied and announced, so the setter can
            // deactivate the group but never reactivate it.
            if (value != _active && !value) {
                _active = value;
                if (activeChanged != null) {
                    activeChanged(this, value);
                }
            }
        }
    }
    private bool _active = false;

    public Hive hive { get; private set; }
    public uint count { get; private set; }
    public uint aliveCount { get { return (uint)_aliveEnemyList.Count; } }
    public uint deadCount { get; private set; }
    /// <summary>
    /// Unsigned subtraction, so it relies on deadCount not exceeding count.
    /// </summary>
    public uint remainingCount { get { return count - deadCount; } }
    public EnemySettings enemySettings { get; private set; }
    
    private List<EnemyController> _aliveEnemyList = new List<EnemyController>();
    public IList<EnemyController> aliveEnemyList { get { return _aliveEnemyList.AsReadOnly(); } }


    public void Spawned(EnemyController enemy) {
        _aliveEnemyList.Add(enemy);
        enemy.died += OnDied;
        if (OnCountsChanged != null) {
            OnCountsChanged(this);
        }
    }

    public void StoppedSpawning() {
        // Shrinks the planned count to the enemies actually spawned. Example: count 10 with 3
        // alive and 4 dead becomes 7, and the group turns inactive only once all 7 are dead.
        count = aliveCount + deadCount;
        if (OnCountsChanged != null) {
            OnCountsChanged(this);
        }
        if (deadCount == count) {
            active = false;
        }
    }

    public void DoneSpawning() {
    }

    private void OnDied(IHealth enemyIHealth) {
        EnemyController enemy = enemyIHealth as EnemyController;
        _aliveEnemyList.Remove(enemy);
        ++deadCount;
        // Unsubscribing keeps a later died event from counting this enemy twice.
        enemy.died -= OnDied;

        if (OnCountsChanged != null) {
            OnCountsChanged(this);
        }

        if (deadCount == count) {
            active = false;
        }
    }

    public void SaveGame(ISaveLoadContext ctx) {
        ctx.Custom("hive", hive);

        ctx.Custom("count", count);
        ctx.Custom("deadCount", deadCount);

        ctx.Custom("enemySettings", enemySettings);

        ctx.Custom("_active", _active);
        ctx.Custom("_aliveEnemyList", _aliveEnemyList);
    }

    public void LoadGame(ISaveLoadContext ctx) {
        hive = (Hive)ctx.Custom("hive", hive);

        count = (uint)ctx.Custom("count");
        deadCount = (uint)ctx.Custom("deadCount");

        enemySettings = (EnemySettings)ctx.Custom("enemySettings", enemySettings);

        _active = (bool)ctx.Custom("_active");
        _aliveEnemyList = (List<EnemyController>)ctx.Custom("_aliveEnemyList", _aliveEnemyList);
    }

    public void OnLoadFinished() {
        // Reattaches the died handler for every enemy alive at save time, so deaths after loading
        // are counted again.
        foreach (EnemyController enemy in this.aliveEnemyList) {
            enemy.died += OnDied;
        }
    }
}
