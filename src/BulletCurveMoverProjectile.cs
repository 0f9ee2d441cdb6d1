/*
 * Flies a projectile along a vertical arc by making its EffectSettings home on a pooled, empty
 * "fake target" kept ahead of it on the arc. Init or LoadGame records the source and target
 * points, optionally drops the target to the ground and rescales the arc height, then takes a fake
 * target from the pool and points EffectSettings at it. On each updater tick the arc parameter t
 * is recovered from the projectile's actual position and the fake target is moved. Disabling
 * returns the fake target to the pool. Awake is guarded so Init and LoadGame can call it before
 * Unity does.
 */
using Extensions.UnityEngine;
using MathExt;
using MathExt.Curves;
using UnityEngine;

[RequireComponent(typeof(EffectSettings))]
[DisallowMultipleComponent]
public class BulletCurveMoverProjectile : MonoBehaviour, Updater.IElement, ISaveLoad
{
    /// <summary>
    /// Created once as an empty object that survives scene loads; it only serves as the prefab for
    /// the per-scene pool.
    /// </summary>
    private static GameObject _FakeTargetPrefab;

    [SerializeField] private bool followTarget;
    [SerializeField] private bool aimGround;
    [SerializeField] private float verticalScale = 1f;
    [SerializeField] private bool autoModifyVerticalScaleForRightAngle = true;
    [SerializeField] private AnimationCurve curve;

    #region Fields:
    
    private Vector3 source;
    private Vector3 target;
    private ITargetable targetable;
    private float startVerticalAngle;
    private float alteredVerticalScale = 1f;

    #endregion
    
    private Pool fakeTargetPool;
    private Transform fakeTarget;

    private EffectSettings effectSettings;
    private float effectSettingsMoveSpeed;

    private const float FAKE_TARGET_SPEED_TO_DISTANCE_MULTIPLIER = 10f;

    private bool awaked;

    /// <summary>
    /// One group shared by all instances, made by the first Awake; each instance registers its own
    /// element state in it.
    /// </summary>
    private static Updater.IGroup<BulletCurveMoverProjectile> _UpdaterGroup = null;
    private Updater.IElementState<BulletCurveMoverProjectile> _UpdaterElementState = null;

    protected void Awake()
    {
        // Init and LoadGame call Awake themselves, so this guard stops the setup from running a
        // second time.
        if (this.awaked)
        {
            return;
        }
        this.awaked = true;

        if (BulletCurveMoverProjectile._UpdaterGroup == null)
        {
            BulletCurveMoverProjectile._UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<BulletCurveMoverProjectile>();
        }
        this._UpdaterElementState = BulletCurveMoverProjectile._UpdaterGroup.CreateElementState(this);

        this.effectSettings = GetComponent<EffectSettings>();

        if (_FakeTargetPrefab == null)
        {
            _FakeTargetPrefab = new GameObject("FakeTargetHolder");
            DontDestroyOnLoad(_FakeTargetPrefab);
        }
            
        fakeTargetPool = PoolManager.instance.GetPool(gameObject.scene, _FakeTargetPrefab);
        effectSettingsMoveSpeed = effectSettings.MoveSpeed;

        // Slope angle in degrees at t = 0 of the arc drawn on a unit forward path; Init divides
        // the requested angle by it to rescale the arc height.
        Vector3 initialDirection = AnimationVertical.GetDirection(Vector3.zero, Vector3.forward, curve, 0, verticalScale);
        startVerticalAngle = Mathf.Atan2(initialDirection.y, initialDirection.z) * Mathf.Rad2Deg;
    }

    public void Init(BulletControllerProjectile bullet, Transform source, ITargetable target, float verticalAngleOffset)
    {
        this.Awake();
        
        this.source = source.position;
        this.target = target.aimTarget.transform.position;
        // Kept only when followTarget is set; with null, UpdaterUpdate leaves the aim point fixed.
        targetable = followTarget ? target : null;

        if (aimGround)
        {
            this.target = GetGroundPoint(this.target);
            // Adds the angle between the original aim line and the grounded aim line, so the
            // launch angle accounts for the lowered aim point.
            verticalAngleOffset += Vector3.Angle(target.aimTarget.transform.position - source.position, this.target - source.position);
        }

        // For example, a curve starting at 30° with a 60° offset gives alteredVerticalScale =
        // verticalScale × 2.
        alteredVerticalScale = autoModifyVerticalScaleForRightAngle ? verticalScale * (verticalAngleOffset / startVerticalAngle) : verticalScale;
        CreateFakeTarget();
        SetupEffectSettings();

        // CreateFakeTarget must come before SetupEffectSettings and UpdateFakeTarget, since both
        // read fakeTarget.
        UpdateFakeTarget(0);
    }

    private void OnEnable()
    {
        this._UpdaterElementState.Enabled = true;
    }

    private void OnDisable()
    {
        this._UpdaterElementState.Enabled = false;
        DestroyFakeTarget();
    }

    public void UpdaterUpdate(Updater.Time time)
    {
        // The live target is re-read only when following and not aiming at the ground; a ground
        // point is computed once in Init.
        if (!targetable.IsNull() && aimGround == false)
        {
            target = targetable.aimTarget.transform.position;
        }
            
        // t comes from where the projectile actually is, clamped to 0..1, so the fake target
        // follows real progress rather than elapsed time.
        UpdateFakeTarget(GetTFromPosition(transform.position));
    }

    public void UpdaterLateUpdate(Updater.Time time)
    {
    }
    
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;

        Gizmos.DrawLine(GetPosition(0f), GetPosition(1f));
        // Besides the start-to-end chord drawn above, draws ten segments, from t = 0 to t = 1 in
        // steps of 0.1.
        for (float t = 0f; t <= 0.95f; t += 0.1f)
        {
            Gizmos.DrawLine(GetPosition(t), GetPosition(t + 0.1f));
        }
    }
    
    private void CreateFakeTarget()
    {
        if (fakeTarget == null)
        {
            fakeTarget = fakeTargetPool.TakeInstance().transform;
        }
    }

    private void DestroyFakeTarget()
    {
        if (fakeTarget != null)
        {
            fakeTargetPool.ReturnInstance(fakeTarget.gameObject);
            fakeTarget = null;
        }
    }
    
    private Vector3 GetPosition(float t)
    {
        return AnimationVertical.GetPosition(source, target, curve, t, alteredVerticalScale);
    }

    private Vector3 GetDirection(float t)
    {
        return AnimationVertical.GetDirection(source, target, curve, t, alteredVerticalScale);
    }

    private float GetTFromPosition(Vector3 position)
    {
        return Mathf.Clamp(AnimationVertical.GetT(source, target, curve, position), 0, 1);
    }

    private Vector3 GetGroundPoint(Vector3 position)
    {
        return GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, position);
    }

    private void UpdateFakeTarget(float t)
    {
        Vector3 direction = GetDirection(t);
        Vector3 position = GetPosition(t);
        // Leads along the tangent by ten times the move speed; for example, a speed of 2 puts the
        // point 20 units ahead.
        Vector3 newPosition = position + direction * (effectSettingsMoveSpeed * FAKE_TARGET_SPEED_TO_DISTANCE_MULTIPLIER);
        // A projectile below the arc gives a positive gap, and ten times that gap raises the fake
        // target, steering the projectile back up.
        float oldToFakeTargetY = position.y - transform.position.y;
        newPosition.y += oldToFakeTargetY * FAKE_TARGET_SPEED_TO_DISTANCE_MULTIPLIER;
        // From t = 0.75 to 0.95 the lead point blends into the real target; for example, t = 0.85
        // gives an even mix, and from 0.95 on it sits on the target.
        if (t >= 0.75f)
        {
            float tLerp = ((t - 0.75f) / (0.95f - 0.75f));
            tLerp = Mathf.Clamp(tLerp, 0f, 1f);
            newPosition = (1f - tLerp) * newPosition + tLerp * target;
        }
        fakeTarget.position = newPosition;
    }

    private void SetupEffectSettings()
    {
        // Switches EffectSettings from moving along a fixed vector to homing on the fake target.
        effectSettings.UseMoveVector = false;
        effectSettings.IsHomingMove = true;
        effectSettings.Target = fakeTarget.gameObject;
    }
    
    //-- Save / load:
    
    public void SaveGame(ISaveLoadContext ctx)
    {
        // startVerticalAngle is not saved because Awake recomputes it.
        ctx.Custom("source", this.source);
        ctx.Custom("target", this.target);
        ctx.Custom("targetable", this.targetable);
        ctx.Custom("alteredVerticalScale", this.alteredVerticalScale);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        this.Awake();
        
        this.source = (Vector3) ctx.Custom("source");
        this.target = (Vector3) ctx.Custom("target");
        this.targetable = ctx.Custom<ITargetable>("targetable", this.targetable);
        this.alteredVerticalScale = (float) ctx.Custom("alteredVerticalScale");
        CreateFakeTarget();
        SetupEffectSettings();

        // Places the fake target from the projectile's restored position rather than from t = 0 as
        // Init does.
        this.UpdateFakeTarget(this.GetTFromPosition(this.transform.position));
    }
}
