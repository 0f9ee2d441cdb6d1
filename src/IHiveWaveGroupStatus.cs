using System;

/// <summary>
/// The enemies of one type in a hive's wave: how many the wave holds, how many are alive and how
/// many died. A group stays active until all of its enemies are dead. HiveWaveGroupStatus
/// implements it.
/// </summary>
public interface IHiveWaveGroupStatus
{
    /// <summary>
    /// Raised when the group ends (all of its enemies dead).
    /// </summary>
    event Action<IHiveWaveGroupStatus, bool> activeChanged;

    /// <summary>
    /// Raised on each spawn and death in the group and when the group's total shrinks.
    /// </summary>
    event Action<IHiveWaveGroupStatus> OnCountsChanged;

    bool active { get; }

    /// <summary>
    /// The hive whose wave the group belongs to (a supporting hive's groups name that hive).
    /// </summary>
    Hive hive { get; }

    uint count { get; }
    uint aliveCount { get; }
    uint deadCount { get; }
    uint remainingCount { get; }
    EnemySettings enemySettings { get; }

    /// <summary>
    /// Called once the game is loaded, to subscribe again to the deaths of the living enemies.
    /// </summary>
    void OnLoadFinished();
}
