/*
 * An ordered wave of enemy types, each paired with an absolute spawn time measured from the start
 * of the wave, plus a running WavePower sum of their combat strengths. Add turns a delay into a
 * cumulative time, while Split and SplitAndGroup build two new waves from one by enemy type.
 * SetReadOnly makes later adds return false. The list and time fields are saved and loaded as they
 * are.
 */
using UnityEngine;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;


public class HiveWaveDefinition : ISaveLoad {
    public HiveWaveDefinition() {
        this.IsReadOnly = false;
        this._Enemies = new List<EnemySettings>();
        this._SpawnTimes = new List<float>();
    }
    public HiveWaveDefinition(int capacity) {
        this.IsReadOnly = false;
        this._Enemies = new List<EnemySettings>(capacity);
        this._SpawnTimes = new List<float>(capacity);
    }

    /// <summary>
    /// _Enemies and _SpawnTimes are parallel lists of equal length, so Count covers both.
    /// </summary>
    public int Count { get { return this._Enemies.Count; } }
    public bool IsReadOnly { get; private set; }
    public float WavePower { get; private set; }

    private List<EnemySettings> _Enemies;
    public IEnumerable<EnemySettings> Enemies { get { return this._Enemies; } }

    private List<float> _SpawnTimes;
    public IEnumerable<float> SpawnTimes { get { return this._SpawnTimes; } }

    /// <summary>
    /// A negative delay becomes 0, so times never decrease. Example: Add(a, 5), Add(b, 3) and
    /// Add(c, -2) give times 5, 8 and 8.
    /// </summary>
    public bool Add(EnemySettings enemy, float timeFromPrevoius) {
        timeFromPrevoius = Mathf.Max(0, timeFromPrevoius);
        if (!this.IsReadOnly) {
            this._Enemies.Add(enemy);
            if (this._SpawnTimes.Count == 0) {
                this._SpawnTimes.Add(timeFromPrevoius);
            } else {
                this._SpawnTimes.Add(this._SpawnTimes[this._SpawnTimes.Count - 1] + timeFromPrevoius);
            }
            this.WavePower += enemy.combatStrength;
            return true;
        }
        return false;
    }

    public void SetReadOnly() {
        this.IsReadOnly = true;
    }

	public EnemySettings GetEnemy(int index) {
		return this._Enemies[index];
	}
	public float GetSpawnTime(int index) {
		return this._SpawnTimes[index];
	}

    /// <summary>
    /// Shifts every time by value and clamps at 0; with times 5, 8, 8 and value -6 the result is 0,
    /// 2, 2.
    /// </summary>
    public void ModifySpawnTimes(float value) {
        for (int i = 0; i < Count; i++) {
            this._SpawnTimes[i] = Mathf.Max(0f, this._SpawnTimes[i] + value);
        }
    }

    /// <summary>
    /// Keeps each enemy's absolute time. Contains runs against enemiesA for every entry, and
    /// duplicates in the wave all go to the same side.
    /// </summary>
    public void Split(IEnumerable<EnemySettings> enemiesA, out HiveWaveDefinition waveDefA, out HiveWaveDefinition waveDefB) {
        waveDefA = new HiveWaveDefinition(Count);
        waveDefB = new HiveWaveDefinition(Count);
        for (int i = 0; i < Count; ++i) {
            EnemySettings e = this._Enemies[i];
            float st = this._SpawnTimes[i];
            if (enemiesA.Contains(e)) {
                waveDefA.AddWithAbsoluteSpawnTime(e, st);
            } else {
                waveDefB.AddWithAbsoluteSpawnTime(e, st);
            }
        }
    }

    /// <summary>
    /// Each output starts at its first enemy's original time, then advances by the gap to the
    /// previous enemy of the whole wave, whichever side that enemy went to. Example: A at 0, B at
    /// 10, A at 12 gives A at 0 and 2, and B at 10.
    /// </summary>
    public void SplitAndGroup(IEnumerable<EnemySettings> enemiesA, out HiveWaveDefinition waveDefA, out HiveWaveDefinition waveDefB) {
        waveDefA = new HiveWaveDefinition(Count);
        waveDefB = new HiveWaveDefinition(Count);

        // -1 means no enemy yet; real times are clamped to 0 or more, so they never collide with
        // it.
        float prevSpawnTimeA = -1f;
        float prevSpawnTimeB = -1f;
        float prevSpawnTime = -1f;

        for (int i = 0; i < Count; ++i) {
            EnemySettings e = this._Enemies[i];
            float st = this._SpawnTimes[i];

            // For the first entry this is st + 1, but it is used only once a side already holds an
            // enemy.
            float stDelta = st - prevSpawnTime;

            if (enemiesA.Contains(e)) {
                if (prevSpawnTimeA < 0f) {
                    waveDefA.AddWithAbsoluteSpawnTime(e, st);
                    prevSpawnTimeA = st;
                } else {
                    float nSt = prevSpawnTimeA + stDelta;
                    waveDefA.AddWithAbsoluteSpawnTime(e, nSt);
                    prevSpawnTimeA = nSt;
                }
            } else {
                if (prevSpawnTimeB < 0f) {
                    waveDefB.AddWithAbsoluteSpawnTime(e, st);
                    prevSpawnTimeB = st;
                } else {
                    float nSt = prevSpawnTimeB + stDelta;
                    waveDefB.AddWithAbsoluteSpawnTime(e, nSt);
                    prevSpawnTimeB = nSt;
                }
            }

            prevSpawnTime = st;
        }
    }

    public void GetStatsData(StringBuilder text) {
        text.AppendFormat("    Power: wave power {0} | count {1}\n", this.WavePower, Count);
    }

    /// <summary>
    /// Stores spawnTime as the time itself rather than a delay, clamped at 0; WavePower grows the
    /// same way as in Add.
    /// </summary>
    private bool AddWithAbsoluteSpawnTime(EnemySettings enemy, float spawnTime) {
        spawnTime = Mathf.Max(0, spawnTime);
        if (!this.IsReadOnly) {
            this._Enemies.Add(enemy);
            this._SpawnTimes.Add(spawnTime);
            this.WavePower += enemy.combatStrength;
            return true;
        }
        return false;
    }

#region Save/Load

    public void SaveGame(ISaveLoadContext ctx) {
        ctx.Custom("IsReadOnly", IsReadOnly);
        ctx.Custom("WavePower", WavePower);
        ctx.Custom("_Enemies", _Enemies);
        ctx.Custom("_SpawnTimes", _SpawnTimes);
    }

    public void LoadGame(ISaveLoadContext ctx) {
        IsReadOnly = (bool)ctx.Custom("IsReadOnly");
        WavePower = (float)ctx.Custom("WavePower");
        _Enemies = (List<EnemySettings>)ctx.Custom("_Enemies", _Enemies);
        _SpawnTimes = (List<float>)ctx.Custom("_SpawnTimes", _SpawnTimes);
    }

#endregion // Save/Load
}
