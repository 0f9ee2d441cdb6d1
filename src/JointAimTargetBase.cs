using System;
using UnityEngine;

/// <summary>
/// An aiming joint of a model (a tower's turret, barrel...): while aiming it turns its transform
/// toward the target's aim point, at its angular speed, in LateUpdate so it overrides the animated
/// pose. Angles are measured from the joint's rest rotation (its local rotation at start): yaw
/// about the rest frame's Y axis (positive turns toward +X), elevation about its X axis (positive
/// raises the forward axis). Which angles a joint drives is up to the subclass. The joint is locked
/// while every angle it drives is within the lock angle of where the target asks it to be.
/// </summary>
public abstract class JointAimTargetBase : MonoBehaviour, ISaveLoad
{
    [Header("Aiming")]
    [Tooltip("Turning speed in degrees per second.")]
    [SerializeField]
    private float _angularSpeed = 90f;
    [Tooltip("The joint counts as locked on the target within this angle, in degrees.")]
    [SerializeField]
    private float _lockAngle = 2f;

    private bool _initialized;
    private Quaternion _restLocalRotation = Quaternion.identity;
    private float _speedRatio = 1f;

    public ITargetable target { get; private set; }
    public bool isAiming { get; private set; }
    public bool isTargetLocked { get; private set; }

    /// <summary>
    /// Raised on each change of isTargetLocked.
    /// </summary>
    public event Action<JointAimTargetBase, bool> isTargetLockedChanged;

    /// <summary>
    /// Current yaw from the rest rotation, in degrees (-180 to 180).
    /// </summary>
    protected float yaw { get; set; }

    /// <summary>
    /// Current elevation from the rest rotation, in degrees.
    /// </summary>
    protected float elevation { get; set; }

    /// <summary>
    /// Degrees the joint turns this frame at its speed, scaled by the speed ratio.
    /// </summary>
    protected float maxDegreesDelta { get { return Mathf.Max(0f, _angularSpeed * _speedRatio) * Time.deltaTime; } }

    protected float lockAngle { get { return Mathf.Max(0f, _lockAngle); } }

    /// <summary>
    /// Elevation the joint adds above the straight line to the target (for arcing shots); zero for
    /// joints that aim straight.
    /// </summary>
    public virtual float verticalAngleOffset { get { return 0f; } }

    /// <summary>
    /// Horizontal distance at which the vertical angle offset is at its full value.
    /// </summary>
    public virtual float maxVerticalAngleOffsetDistance { get; set; }

    protected virtual void Awake() {
        Initialize();
    }

    private void Initialize() {
        if (_initialized) {
            return;
        }
        _initialized = true;
        _restLocalRotation = transform.localRotation;
        yaw = 0f;
        elevation = 0f;
    }

    /// <summary>
    /// Starts turning toward the target. The lock is worked out at once from the current pose, so
    /// a joint already pointing at the new target stays locked.
    /// </summary>
    public void StartAim(ITargetable target) {
        Initialize();
        this.target = target;
        isAiming = true;
        Vector3 aimPoint;
        SetTargetLocked(TryGetAimPoint(out aimPoint) && IsLockedOn(aimPoint));
    }

    /// <summary>
    /// Stops turning; the joint keeps its current pose.
    /// </summary>
    public void StopAim() {
        target = null;
        isAiming = false;
        SetTargetLocked(false);
    }

    /// <summary>
    /// Speed ratio 1 is the joint's own speed; 0.5 turns at half of it.
    /// </summary>
    public void SetAngularSpeedRatio(float ratio) {
        _speedRatio = Mathf.Max(0f, ratio);
    }

    public void ResetAngularSpeed() {
        _speedRatio = 1f;
    }

    /// <summary>
    /// Takes the current angles back from the transform, after something else (the animator) has
    /// posed it.
    /// </summary>
    public void RefreshRotation() {
        Initialize();
        var relative = Quaternion.Inverse(_restLocalRotation) * transform.localRotation;
        var euler = relative.eulerAngles;
        ReadAngles(Mathf.DeltaAngle(0f, euler.y), -Mathf.DeltaAngle(0f, euler.x));
    }

    /// <summary>
    /// Works out the lock from the current pose without raising isTargetLockedChanged (after a
    /// load, when the owner's state already matches it).
    /// </summary>
    public void InitTargetLocked() {
        Vector3 aimPoint;
        isTargetLocked = isAiming && TryGetAimPoint(out aimPoint) && IsLockedOn(aimPoint);
    }

    /// <summary>
    /// After a load: the saved angles are put back on the transform; a target that went away
    /// while saved ends the aiming.
    /// </summary>
    public void OnLoadFinished() {
        Initialize();
        ApplyRotation();
        if (isAiming && IsGone(target)) {
            target = null;
        }
    }

    private void LateUpdate() {
        if (GameLogic.isLoadingSaving || !isAiming) {
            return;
        }

        Vector3 aimPoint;
        if (!TryGetAimPoint(out aimPoint)) {
            // The target went away: the joint holds its pose until it is given another one.
            SetTargetLocked(false);
            return;
        }

        TurnToward(aimPoint);
        ApplyRotation();
        SetTargetLocked(IsLockedOn(aimPoint));
    }

    private bool TryGetAimPoint(out Vector3 aimPoint) {
        aimPoint = Vector3.zero;
        if (IsGone(target)) {
            return false;
        }
        var aimObject = target.aimTarget;
        if (aimObject == null) {
            aimObject = target.gameObject;
        }
        if (aimObject == null) {
            return false;
        }
        aimPoint = aimObject.transform.position;
        return true;
    }

    /// <summary>
    /// The direction to the point in the joint's rest frame (its parent's rotation times its rest
    /// rotation), from the joint's pivot.
    /// </summary>
    protected Vector3 DirectionInRestFrame(Vector3 point) {
        var parentRotation = transform.parent != null ? transform.parent.rotation : Quaternion.identity;
        var restFrame = parentRotation * _restLocalRotation;
        return Quaternion.Inverse(restFrame) * (point - transform.position);
    }

    /// <summary>
    /// Yaw of a rest-frame direction, in degrees; keeps the current yaw for a direction straight up
    /// or down.
    /// </summary>
    protected float YawOf(Vector3 direction) {
        if (direction.x * direction.x + direction.z * direction.z < 1e-8f) {
            return yaw;
        }
        return Mathf.Atan2(direction.x, direction.z) * Mathf.Rad2Deg;
    }

    /// <summary>
    /// Elevation of a rest-frame direction above the joint's horizontal plane, in degrees.
    /// </summary>
    protected static float ElevationOf(Vector3 direction) {
        var horizontal = Mathf.Sqrt(direction.x * direction.x + direction.z * direction.z);
        if (horizontal < 1e-4f && Mathf.Abs(direction.y) < 1e-4f) {
            return 0f;
        }
        return Mathf.Atan2(direction.y, horizontal) * Mathf.Rad2Deg;
    }

    protected static float HorizontalDistance(Vector3 direction) {
        return Mathf.Sqrt(direction.x * direction.x + direction.z * direction.z);
    }

    private void ApplyRotation() {
        transform.localRotation = _restLocalRotation * Quaternion.Euler(-elevation, yaw, 0f);
    }

    private void SetTargetLocked(bool locked) {
        if (locked != isTargetLocked) {
            isTargetLocked = locked;
            if (isTargetLockedChanged != null) {
                isTargetLockedChanged(this, locked);
            }
        }
    }

    private static bool IsGone(object obj) {
        if (obj == null) {
            return true;
        }
        var unityObject = obj as UnityEngine.Object;
        return !ReferenceEquals(unityObject, null) && unityObject == null;
    }

    /// <summary>
    /// Turns the driven angles toward the point, by at most maxDegreesDelta each.
    /// </summary>
    protected abstract void TurnToward(Vector3 aimPoint);

    /// <summary>
    /// True when every driven angle is within the lock angle of where the point asks it to be.
    /// </summary>
    protected abstract bool IsLockedOn(Vector3 aimPoint);

    /// <summary>
    /// Keeps the angles read from the transform that the joint drives.
    /// </summary>
    protected abstract void ReadAngles(float yawFromTransform, float elevationFromTransform);

    #region ISaveLoad

    public virtual void SaveGame(ISaveLoadContext ctx) {
        ctx.Custom("isAiming", isAiming);
        ctx.Custom("target", target);
        ctx.Custom("yaw", yaw);
        ctx.Custom("elevation", elevation);
        ctx.Custom("_speedRatio", _speedRatio);
        ctx.Custom("maxVerticalAngleOffsetDistance", maxVerticalAngleOffsetDistance);
    }

    public virtual void LoadGame(ISaveLoadContext ctx) {
        Initialize();
        isAiming = (bool)ctx.Custom("isAiming");
        target = (ITargetable)ctx.Custom("target", target);
        yaw = (float)ctx.Custom("yaw");
        elevation = (float)ctx.Custom("elevation");
        _speedRatio = (float)ctx.Custom("_speedRatio");
        maxVerticalAngleOffsetDistance = (float)ctx.Custom("maxVerticalAngleOffsetDistance");
        isTargetLocked = false;
    }

    #endregion
}
