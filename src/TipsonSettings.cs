/*
 * Adds inspector movement settings for wandering characters to UnitSettings: route mode, the speed
 * variance passed to the mover, and the radius for random targets.
 */
using UnityEngine;

public class TipsonSettings : UnitSettings
{
    public enum NavigationType
    {
        /// <summary>
        /// Line walks toward a target clipped by a NavMesh raycast. Path follows a planned route
        /// and stops it if any corner leaves the area.
        /// </summary>
        Line,
        Path,
    }

    #region Moving

    [Header("Moving")]

    [SerializeField]
    private NavigationType _navigationType = NavigationType.Path;

    [SerializeField]
    private float _walkingSpeedVariance = 0.15f;

    [SerializeField]
    private float _pathTargetRadius = 50f;

    public NavigationType navigationType
    {
        get { return _navigationType; }
    }

    public float walkingSpeedVariance
    {
        get { return _walkingSpeedVariance; }
    }

    public float pathTargetRadius
    {
        get { return _pathTargetRadius; }
    }

    #endregion
}
