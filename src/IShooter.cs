using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The owner of bullets: towers, enemies and the weather hazards. Bullets spawn at its spawn points,
/// report whom they hit, and report when they go away. It is saved with the game, so bullets can
/// keep it as their source and pass it on as the damage source.
/// </summary>
public interface IShooter : ISaveLoad
{
    /// <summary>
    /// The spawn point with the given 1-based index, or null when there is none.
    /// </summary>
    Transform GetSpawnPoint(int index);

    /// <summary>
    /// Called by a bullet with the victims it damaged.
    /// </summary>
    void HandleVictimsHit(IEnumerable<IHealth> victimsHit);

    /// <summary>
    /// Called when a bullet of this shooter is deactivated.
    /// </summary>
    void BulletDeactivated(BulletControllerBase bullet);
}
