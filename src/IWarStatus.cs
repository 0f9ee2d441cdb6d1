using System;
using System.Collections.Generic;

/// <summary>
/// The war as a whole: the wave statuses of the hives taking part, and whether any of them is
/// active (wartime). WarStatus implements it; HiveManager adds and removes hives as their waves
/// are shown and hidden.
/// </summary>
public interface IWarStatus
{
    event Action<IWarStatus, bool> activeChanged;
    event Action<IWarStatus, IHiveWaveStatus> hiveAdded;
    event Action<IWarStatus, IHiveWaveStatus> hiveRemoved;

    /// <summary>
    /// True while at least one hive's wave status is active.
    /// </summary>
    bool active { get; }

    IEnumerable<IHiveWaveStatus> hives { get; }
}
