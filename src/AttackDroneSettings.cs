using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Settings of an attacking drone (the drone tower's drones): each level adds the bullet the drone
/// fires. Drone tower levels are paired with these levels by index.
/// </summary>
public class AttackDroneSettings : DroneSettings
{
    [Serializable]
    public class AttackDroneLevelData : LevelData
    {
        [Header("Attack")]
        [Tooltip("Bullet prefab")]
        public BulletControllerBase bulletPrefab;
    }

    [Header("Attack levels")]
    [SerializeField]
    private List<AttackDroneLevelData> _attackDroneLevels = new List<AttackDroneLevelData>();

    public IEnumerable<AttackDroneLevelData> attackDroneLevels { get { return _attackDroneLevels; } }

    /// <summary>
    /// The attack levels are the drone's levels.
    /// </summary>
    public override IEnumerable<LevelData> levels { get { return _attackDroneLevels.Cast<LevelData>(); } }
}
