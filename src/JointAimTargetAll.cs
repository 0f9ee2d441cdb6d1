/*
 * Turns a joint on both axes at once toward the target's aim point. Each frame TurnToward steps
 * yaw and clamped elevation by at most maxDegreesDelta, then IsLockedOn checks both against the
 * unclamped wanted angles. Elevation adds the vertical joint's distance-based arc offset, and each
 * calculation stores it for verticalAngleOffset.
 */
using UnityEngine;

/// <summary>
/// Aiming joint that turns both ways at once: yaw about its local Y axis and elevation about its
/// local X axis (a ball turret), with the elevation limits and arc offset of the vertical joint.
/// </summary>
public class JointAimTargetAll : JointAimTargetBase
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

    /// <summary>
    /// Last offset worked out by DesiredElevation, in TurnToward or IsLockedOn; it stays 0 until
    /// one of them runs.
    /// </summary>
    private float _verticalAngleOffset;

    public override float verticalAngleOffset { get { return _verticalAngleOffset; } }

    protected override void TurnToward(Vector3 aimPoint) {
        var direction = DirectionInRestFrame(aimPoint);
        var desiredYaw = YawOf(direction);
        var desiredElevation = Mathf.Clamp(DesiredElevation(direction), _minElevation, _maxElevation);
        // DeltaAngle wraps the result into -180 to 180: from 178 toward -170 at 5 degrees,
        // MoveTowardsAngle gives 183, which is kept as -177.
        yaw = Mathf.DeltaAngle(0f, Mathf.MoveTowardsAngle(yaw, desiredYaw, maxDegreesDelta));
        elevation = Mathf.MoveTowards(elevation, desiredElevation, maxDegreesDelta);
    }

    protected override bool IsLockedOn(Vector3 aimPoint) {
        var direction = DirectionInRestFrame(aimPoint);
        // Elevation is compared with the unclamped wanted value, so a target beyond the limits
        // never locks.
        return Mathf.Abs(Mathf.DeltaAngle(yaw, YawOf(direction))) <= lockAngle
            && Mathf.Abs(elevation - DesiredElevation(direction)) <= lockAngle;
    }

    protected override void ReadAngles(float yawFromTransform, float elevationFromTransform) {
        yaw = yawFromTransform;
        elevation = elevationFromTransform;
    }

    private float DesiredElevation(Vector3 direction) {
        _verticalAngleOffset = JointAimTargetVertical.OffsetForDistance(HorizontalDistance(direction), _maxVerticalAngleOffset, maxVerticalAngleOffsetDistance);
        return ElevationOf(direction) + _verticalAngleOffset;
    }
}
