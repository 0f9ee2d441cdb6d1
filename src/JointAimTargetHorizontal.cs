using UnityEngine;

/// <summary>
/// Aiming joint that only turns sideways: yaw about its local Y axis (a turret's base), without
/// limits.
/// </summary>
public class JointAimTargetHorizontal : JointAimTargetBase
{
    protected override void TurnToward(Vector3 aimPoint) {
        var desiredYaw = YawOf(DirectionInRestFrame(aimPoint));
        yaw = Mathf.DeltaAngle(0f, Mathf.MoveTowardsAngle(yaw, desiredYaw, maxDegreesDelta));
    }

    protected override bool IsLockedOn(Vector3 aimPoint) {
        var desiredYaw = YawOf(DirectionInRestFrame(aimPoint));
        return Mathf.Abs(Mathf.DeltaAngle(yaw, desiredYaw)) <= lockAngle;
    }

    protected override void ReadAngles(float yawFromTransform, float elevationFromTransform) {
        yaw = yawFromTransform;
    }
}
