using UnityEngine;

/// <summary>
/// Aiming joint that only tilts: elevation about its local X axis (a barrel), within its limits.
/// Joints of arcing guns add an elevation offset that grows with the horizontal distance to the
/// target, from zero at the joint to maxVerticalAngleOffset at maxVerticalAngleOffsetDistance (the
/// tower's attack range) and beyond.
/// </summary>
public class JointAimTargetVertical : JointAimTargetBase
{
    [Header("Limits")]
    [Tooltip("Lowest elevation, in degrees (negative aims down).")]
    [SerializeField]
    private float _minElevation = -45f;
    [Tooltip("Highest elevation, in degrees.")]
    [SerializeField]
    private float _maxElevation = 85f;

    [Header("Arc")]
    [Tooltip("Elevation added above the line to the target at the full offset distance, in degrees; 0 aims straight.")]
    [SerializeField]
    private float _maxVerticalAngleOffset = 0f;

    private float _verticalAngleOffset;

    public override float verticalAngleOffset { get { return _verticalAngleOffset; } }

    protected override void TurnToward(Vector3 aimPoint) {
        var desired = Mathf.Clamp(DesiredElevation(aimPoint), _minElevation, _maxElevation);
        elevation = Mathf.MoveTowards(elevation, desired, maxDegreesDelta);
    }

    /// <summary>
    /// A target outside the limits is never locked on.
    /// </summary>
    protected override bool IsLockedOn(Vector3 aimPoint) {
        return Mathf.Abs(elevation - DesiredElevation(aimPoint)) <= lockAngle;
    }

    protected override void ReadAngles(float yawFromTransform, float elevationFromTransform) {
        elevation = elevationFromTransform;
    }

    /// <summary>
    /// Elevation of the target plus the offset for its distance; the offset is kept for bullets.
    /// </summary>
    private float DesiredElevation(Vector3 aimPoint) {
        var direction = DirectionInRestFrame(aimPoint);
        _verticalAngleOffset = OffsetForDistance(HorizontalDistance(direction), _maxVerticalAngleOffset, maxVerticalAngleOffsetDistance);
        return ElevationOf(direction) + _verticalAngleOffset;
    }

    /// <summary>
    /// Example: a maximum of 40 degrees at 20 units gives 10 degrees at 5 units. Without a distance
    /// the full offset is used.
    /// </summary>
    public static float OffsetForDistance(float distance, float maxOffset, float maxDistance) {
        if (maxOffset == 0f) {
            return 0f;
        }
        if (maxDistance <= 0f) {
            return maxOffset;
        }
        return maxOffset * Mathf.Clamp01(distance / maxDistance);
    }
}
