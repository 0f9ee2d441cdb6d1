using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The wave of one hive as the war status and the interface see it: whether the hive's wave cycle
/// is shown (active) and running (waveActive), the countdown to its first enemy, and the enemy
/// counts, one group per enemy type. A hive that is supported by another (or supports one) also
/// reports the partner's counts and groups in the WithSupport members. HiveWaveStatus implements
/// it; the hive's spawner feeds it.
/// </summary>
public interface IHiveWaveStatus
{
    /// <summary>
    /// Raised when the wave cycle of the hive is shown or hidden (active).
    /// </summary>
    event Action<IHiveWaveStatus, bool> activeChanged;

    /// <summary>
    /// Raised when the wave starts or stops running (waveActive).
    /// </summary>
    event Action<IHiveWaveStatus, bool> waveActiveChanged;

    /// <summary>
    /// Raised on any change of the counts of this hive or of its support partner.
    /// </summary>
    event Action<IHiveWaveStatus> OnCountsChanged;

    event Action<IHiveWaveStatus, bool> OnShowCountsChanged;

    /// <summary>
    /// Raised when the whole seconds of the countdown change, and when it reaches zero.
    /// </summary>
    event Action<IHiveWaveStatus, float> OnTimeToStartSecondsChanged;

    bool active { get; }
    bool waveActive { get; }

    /// <summary>
    /// True while the wave is an attack of a hyperactive lair.
    /// </summary>
    bool hyperactive { get; }

    /// <summary>
    /// Whether the enemy counts are shown, not only the countdown.
    /// </summary>
    bool showCounts { get; }

    Hive hive { get; }
    HiveWaveDefinition waveDef { get; }

    /// <summary>
    /// The hive's colour, which marks its wave in the interface.
    /// </summary>
    Color color { get; }

    /// <summary>
    /// Seconds until the first enemy of the wave comes out.
    /// </summary>
    float timeToStart { get; }

    /// <summary>
    /// The countdown's length when it was first shown, the scale of the countdown bar.
    /// </summary>
    float totalTimeToStart { get; }

    uint count { get; }
    uint aliveCount { get; }
    uint deadCount { get; }
    uint remainingCount { get; }
    IEnumerable<IHiveWaveGroupStatus> groups { get; }

    bool isSupported { get; }
    IHiveWaveStatus supportingHiveWaveStatus { get; }
    bool isSupporting { get; }

    uint countWithSupport { get; }
    uint remainingCountWithSupport { get; }
    IEnumerable<IHiveWaveGroupStatus> groupsWithSupport { get; }
}
