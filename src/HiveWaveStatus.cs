/*
 * Tracks one hive's current attack wave: one group status per distinct enemy type in the wave
 * definition, plus flags, a countdown and summed enemy counts. Group counts flow upward through
 * CountsChanged, which notifies this status's listeners and also the linked hive's wave status.
 * The "WithSupport" members merge in the other hive's wave status when the hive supports or is
 * supported by another hive. Save and load write the backing fields directly, so no change events
 * fire. OnLoadFinished must run after LoadGame to re-attach the handlers that loading does not
 * restore.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using System.Text;
using UnityEngine;

[Serializable]
public class HiveWaveStatus : IHiveWaveStatus, ISaveLoad
{
    /// <summary>
    /// Holds HiveWaveGroupStatus instances. Add and Remove keep the event subscriptions in step
    /// with list membership.
    /// </summary>
    private List<IHiveWaveGroupStatus> _groups = new List<IHiveWaveGroupStatus>();
    public event Action<IHiveWaveStatus, bool> activeChanged;

    public event Action<IHiveWaveStatus, bool> waveActiveChanged;

    public event Action<IHiveWaveStatus> OnCountsChanged;

    public event Action<IHiveWaveStatus, bool> OnShowCountsChanged;

    public event Action<IHiveWaveStatus, float> OnTimeToStartSecondsChanged;

    private bool _active;
    /// <summary>
    /// Like waveActive and showCounts, raises its event only when the value actually changes.
    /// </summary>
    public bool active
    {
        get
        {
            return _active;
        }
        set
        {
            if (_active != value)
            {
                _active = value;

                if (activeChanged != null)
                {
                    activeChanged(this, value);
                }
            }
        }
    }

    private bool _waveActive;
    public bool waveActive
    {
        get
        {
            return _waveActive;
        }
        set
        {
            if (_waveActive != value)
            {
                _waveActive = value;

                if (waveActiveChanged != null)
                {
                    waveActiveChanged(this, value);
                }
            }
        }
    }

    /// <summary>
    /// True only while the cycle is active and the hive reports ActiveAttacking with the
    /// Hyperactive attacking state.
    /// </summary>
    public bool hyperactive
    {
        get
        {
            return active &&
                hive.state == Hive.State.ActiveAttacking &&
                    hive.attackingState == Hive.AttackingState.Hyperactive;
        }
    }

    private bool _showCounts;
    public bool showCounts
    {
        get
        {
            return _showCounts;
        }
        set
        {
            if (_showCounts != value)
            {
                _showCounts = value;

                if (OnShowCountsChanged != null)
                {
                    OnShowCountsChanged(this, value);
                }
            }
        }
    }

    public Hive hive { get; private set; }

    private HiveWaveDefinition _waveDef;
    /// <summary>
    /// Replacing the definition removes every existing group, so each unsubscribes and raises a
    /// counts change. It then adds one group per distinct enemy entry. For example, Enemies [A, A,
    /// B] yields groups (A, 2) and (B, 1). Assigning the current definition again still rebuilds
    /// the groups. Groups receive the hive, which is null when the parameterless constructor was
    /// used.
    /// </summary>
    public HiveWaveDefinition waveDef
    {
        get
        {
            return _waveDef;
        }
        set
        {
            if (_groups.Count > 0)
            {
                // NOTE: Iterate backwards to avoid having to clone the list.
                for (int i = _groups.Count - 1; 0 <= i; --i)
                {
                    HiveWaveGroupStatus groupStatus = _groups[i] as HiveWaveGroupStatus;
                    Remove(groupStatus);
                }
            }

            _waveDef = value;

            if (_waveDef != null)
            {
                // GroupBy keeps first-seen order, so groups appear in the order their enemy types
                // first occur in Enemies.
                var waveDefEnemies = _waveDef.Enemies.GroupBy(x => x);
                foreach (var item in waveDefEnemies)
                {
                    Add(new HiveWaveGroupStatus(hive, item.Key, (uint)item.Count()));
                }
            }
        }
    }

    public Color color { get { return (hive != null) ? hive.color : Color.black; } }

    private float _timeToStart;
    /// <summary>
    /// Listeners hear only whole-second changes, plus the final arrival at exactly zero. For
    /// example, 3.7 to 3.2 is silent, 3.2 to 2.9 fires, and 0.4 to 0 fires through the second
    /// clause even though both truncate to 0.
    /// </summary>
    public float timeToStart
    {
        get
        {
            return _timeToStart;
        }
        set
        {
            if (_timeToStart != value)
            {
                float oldTimeToStart = _timeToStart;

                _timeToStart = value;

                if (OnTimeToStartSecondsChanged != null)
                {
                    if (((int)oldTimeToStart != (int)value) ||
                        (0f < oldTimeToStart && _timeToStart == 0f))
                    {
                        OnTimeToStartSecondsChanged(this, value);
                    }
                }
            }
        }
    }

    public float totalTimeToStart { get; set; }

    public uint count
    {
        get
        {
            // Sums the per-group values starting from 0u. aliveCount and deadCount below follow
            // the same pattern.
            return (_groups.Count <= 0) ? 0u : _groups.Aggregate(0u, (sum, groupStatus) => sum + groupStatus.count);
        }
    }

    public uint aliveCount
    {
        get
        {
            return (_groups.Count <= 0) ? 0u : _groups.Aggregate(0u, (sum, groupStatus) => sum + groupStatus.aliveCount);
        }
    }

    public uint deadCount
    {
        get
        {
            return (_groups.Count <= 0) ? 0u : _groups.Aggregate(0u, (sum, groupStatus) => sum + groupStatus.deadCount);
        }
    }

    /// <summary>
    /// Derived from the totals rather than summed per group.
    /// </summary>
    public uint remainingCount { get { return count - deadCount; } }

    public IEnumerable<IHiveWaveGroupStatus> groups { get { return _groups; } }

    public bool isSupported { get { return hive.isSupported; } }
    public IHiveWaveStatus supportingHiveWaveStatus { get { return hive.supportingHive.waveStatus; } }

    public bool isSupporting { get { return hive.isSupporting; } }
    public IHiveWaveStatus supportedHiveWaveStatus { get { return hive.supportedHive.waveStatus; } }

    /// <summary>
    /// In this and the following WithSupport members, the supported case is checked first, so it
    /// wins if both flags are set. Otherwise the linked hive's value is added to this hive's own
    /// value.
    /// </summary>
    public uint countWithSupport
    {
        get
        {
            if (isSupported)
            {
                return count + supportingHiveWaveStatus.count;
            }
            else if (isSupporting)
            {
                return count + supportedHiveWaveStatus.count;
            }
            return count;
        }
    }

    public uint aliveCountWithSupport
    {
        get
        {
            if (isSupported)
            {
                return aliveCount + supportingHiveWaveStatus.aliveCount;
            }
            else if (isSupporting)
            {
                return aliveCount + supportedHiveWaveStatus.aliveCount;
            }
            return aliveCount;
        }
    }

    public uint deadCountWithSupport
    {
        get
        {
            if (isSupported)
            {
                return deadCount + supportingHiveWaveStatus.deadCount;
            }
            else if (isSupporting)
            {
                return deadCount + supportedHiveWaveStatus.deadCount;
            }
            return deadCount;
        }
    }

    public uint remainingCountWithSupport
    {
        get
        {
            if (isSupported)
            {
                return remainingCount + supportingHiveWaveStatus.remainingCount;
            }
            else if (isSupporting)
            {
                return remainingCount + supportedHiveWaveStatus.remainingCount;
            }
            return remainingCount;
        }
    }

    public IEnumerable<IHiveWaveGroupStatus> groupsWithSupport
    {
        get
        {
            if (isSupported)
            {
                // When this hive is supported, its own groups come first. When it is supporting,
                // the supported hive's groups come first.
                return _groups.Concat(supportingHiveWaveStatus.groups);
            }
            else if (isSupporting)
            {
                return supportedHiveWaveStatus.groups.Concat(_groups);
            }
            return _groups;
        }
    }

    public HiveWaveStatus()
    {
    }

    public HiveWaveStatus(Hive hive)
    {
        this.hive = hive;

        RegisterOnEvents();
    }

    public bool AnyGroupStatusActive()
    {
        return groups.Any(groupStatus => groupStatus.active == true);
    }

    public bool AnyGroupStatusActiveWithSupport()
    {
        return groupsWithSupport.Any(groupStatus => groupStatus.active == true);
    }

    /// <summary>
    /// Forwards the spawn only to groups whose enemySettings compares equal to the enemy's
    /// settings. Every group is checked, not just the first match.
    /// </summary>
    public void Spawned(EnemyController enemy)
    {
        foreach (IHiveWaveGroupStatus groupStatus in groups)
        {
            HiveWaveGroupStatus status = groupStatus as HiveWaveGroupStatus;
            if (status.enemySettings == enemy.settings)
            {
                status.Spawned(enemy);
            }
        }
    }

    public void StoppedSpawning()
    {
        foreach (IHiveWaveGroupStatus groupStatus in groups)
        {
            HiveWaveGroupStatus status = groupStatus as HiveWaveGroupStatus;
            status.StoppedSpawning();
        }
    }

    public void DoneSpawning()
    {
        foreach (IHiveWaveGroupStatus groupStatus in groups)
        {
            HiveWaveGroupStatus status = groupStatus as HiveWaveGroupStatus;
            status.DoneSpawning();
        }
    }

    /// <summary>
    /// Appends a debug dump: state flags, the wave definition, times, combined counts, and one line
    /// per group. A group is labelled "self" when its hive is this hive, otherwise "support".
    /// </summary>
    public void GetStatsData(StringBuilder text)
    {
        text.AppendFormat("  State: cycle active {0} | wave active {1} | hyperactive {2}\n",
            active, waveActive, hyperactive);

        text.AppendFormat("  Support: supported {0} | supporting {1}\n",
            isSupported, isSupporting);

        if (_waveDef != null)
        {
            text.AppendFormat("  Wave Definition:\n");
            _waveDef.GetStatsData(text);
        }

        text.AppendFormat("  Wave Time: time to start {0} | max displayed time to start {1}\n",
            timeToStart, totalTimeToStart);

        text.AppendFormat("  Wave Counts (show {0}): all {1} | alive {2} | dead {3} | remaining {4}\n",
            showCounts, countWithSupport, aliveCountWithSupport, deadCountWithSupport, remainingCountWithSupport);

        foreach (IHiveWaveGroupStatus groupStatus in groupsWithSupport)
        {
            text.AppendFormat("    Enemy Counts ({0}, {1}: {2}): all {3} | alive {4} | dead {5} | remaining {6}\n",
                (groupStatus.hive == hive) ? "self" : "support",
                groupStatus.enemySettings.name,
                groupStatus.enemySettings.combatStrength,
                groupStatus.count,
                groupStatus.aliveCount,
                groupStatus.deadCount,
                groupStatus.remainingCount
            );
        }
    }

    /// <summary>
    /// Occurs when any group status active flag changed.
    /// </summary>
    public event Action<HiveWaveStatus, IHiveWaveGroupStatus, bool> groupActiveChanged;

    /// <summary>
    /// Subscribes before adding so the group's events reach this status as soon as it is in the
    /// list.
    /// </summary>
    private void Add(HiveWaveGroupStatus groupStatus)
    {
        groupStatus.activeChanged += OnGroupStatusActiveChanged;

        groupStatus.OnCountsChanged += OnCountsChanged_Handler;

        _groups.Add(groupStatus);

        CountsChanged();
    }

    /// <summary>
    /// Unsubscribes and notifies only if the group was actually in the list.
    /// </summary>
    private void Remove(HiveWaveGroupStatus groupStatus)
    {
        if (_groups.Remove(groupStatus))
        {
            groupStatus.activeChanged -= OnGroupStatusActiveChanged;

            groupStatus.OnCountsChanged -= OnCountsChanged_Handler;

            CountsChanged();
        }
    }

    /// <summary>
    /// Also notifies the linked hive's wave status, because its WithSupport totals include this
    /// hive's counts.
    /// </summary>
    private void CountsChanged()
    {
        NotifyOnCountsChanged();

        if (isSupported)
        {
            (supportingHiveWaveStatus as HiveWaveStatus).NotifyOnCountsChanged();
        }
        else if (isSupporting)
        {
            (supportedHiveWaveStatus as HiveWaveStatus).NotifyOnCountsChanged();
        }
    }

    private void NotifyOnCountsChanged()
    {
        if (OnCountsChanged != null)
        {
            OnCountsChanged(this);
        }
    }

    /// <summary>
    /// Both hive events are routed to the same handler, which refreshes the counts. OnLoadFinished
    /// calls this again after a load, since loading does not restore subscriptions.
    /// </summary>
    private void RegisterOnEvents()
    {
        hive.OnIsSupportedChanged += Hive_OnIsSupportedChanged;
        hive.OnIsSupportingChanged += Hive_OnIsSupportedChanged;
    }

    private void Hive_OnIsSupportedChanged(Hive hive, bool isSupported)
    {
        CountsChanged();
    }

    private void Hive_OnIsSupportingChanged(Hive hive, bool isSupporting)
    {
        CountsChanged();
    }

    #region EventHandler

    private void OnGroupStatusActiveChanged(IHiveWaveGroupStatus groupStatus, bool groupStatusActive)
    {
        if (groupActiveChanged != null)
        {
            groupActiveChanged(this, groupStatus, groupStatusActive);
        }
    }

    private void OnCountsChanged_Handler(IHiveWaveGroupStatus groupStatus)
    {
        CountsChanged();
    }

    #endregion EventHandler

    #region Save Load

    /// <summary>
    /// Keys here must match those read in LoadGame.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("hive", hive);

        ctx.Custom("_waveDef", _waveDef);

        ctx.Custom("totalTimeToStart", totalTimeToStart);

        ctx.Custom("_active", _active);
        ctx.Custom("_waveActive", _waveActive);
        ctx.Custom("_showCounts", _showCounts);
        ctx.Custom("_timeToStart", _timeToStart);

        ctx.Custom("_groups", _groups);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        // Assigns backing fields rather than properties, so no change events fire during load.
        hive = (Hive)ctx.Custom("hive", hive);

        // NOTE: Waveset should not be changed after the load (enemies might be in the map).
        _waveDef = (HiveWaveDefinition)ctx.Custom("_waveDef", _waveDef);

        totalTimeToStart = (float)ctx.Custom("totalTimeToStart");

        _active = (bool)ctx.Custom("_active");
        _waveActive = (bool)ctx.Custom("_waveActive");
        _showCounts = (bool)ctx.Custom("_showCounts");
        _timeToStart = (float)ctx.Custom("_timeToStart");

        _groups = (List<IHiveWaveGroupStatus>)ctx.Custom("_groups", _groups);
    }

    /// <summary>
    /// Restores the subscriptions that Add would normally make for every loaded group, then lets
    /// each group finish its own loading.
    /// </summary>
    public void OnLoadFinished()
    {
        RegisterOnEvents();

        for (int i = 0; i < _groups.Count; i += 1)
        {
            _groups[i].activeChanged += OnGroupStatusActiveChanged;
            _groups[i].OnCountsChanged += OnCountsChanged_Handler;

            _groups[i].OnLoadFinished();
        }
    }

    #endregion Save Load
}
