/*
 * Enemy that charges its target structure. While the navigation path to the target is within
 * _chargingDistance, it stops and winds up (PreCharging), then charges using separate nav-agent
 * values, hits the structure once with _chargeHitDamage, and settles into Charged, where base
 * behaviour takes over. Update_State drives this sub-state machine. SetSubState is the single
 * place that swaps nav-agent values, animator flags, invulnerability and visual events. Saving
 * stores the sub-state, the wind-up timer and the charge velocity. While loading, SetSubState
 * leaves the nav agent alone, and OnLoadFinished and DoLoadGameAnimator reapply the movement and
 * animation for the restored sub-state.
 */
using System;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Events;

public class RhinoController : EnemyController
{
    /// <summary>
    /// Snapshot of four mover parameters. _normalNavAgentData is captured from the mover in Init,
    /// and _chargingNavAgentData comes from the inspector and is applied only while Charging.
    /// </summary>
    [Serializable]
    private struct NavAgentData
    {
        public float speed;

        public float angularSpeed;

        public float acceleration;

        public int avoidancePriority;
    }

    /// <summary>
    /// Normal leads to PreCharging, then Charging, then Charged. Outside of loading, only OnEnable
    /// moves the enemy out of Charged again, because SetTarget and LureIntoTrap leave Charged
    /// untouched.
    /// </summary>
    private enum SubState
    {
        Normal,
        PreCharging,
        Charging,
        Charged
    }

    [SerializeField]
    [Header("Charging")]
    private bool _chargingInvulnerable;

    [SerializeField]
    private float _preChargingTime;

    [SerializeField]
    private float _chargingDistance;

    [SerializeField]
    private float _chargingAngle;

    [SerializeField]
    private Damage _chargeHitDamage = global::Damage.empty;

    [SerializeField]
    private NavAgentData _chargingNavAgentData;

    [SerializeField]
    private PooledMonoBehaviour _chargeHitEffectPrefab;

    [SerializeField]
    private float _animatorMinChargingSpeed = 0.1f;

    [SerializeField]
    private UnityEvent onStartCharging;

    [SerializeField]
    private UnityEvent onShowCharging;

    [SerializeField]
    private UnityEvent onHideCharging;

    [SerializeField]
    private UnityEvent onEndCharging;

    private SubState subState;

    private NavAgentData _normalNavAgentData;

    private Pool _chargeHitEffectPool;

    private float timeToStartCharging;

    private bool _animatorStartValuesSet;

    private float _defaultAnimatorChargingSpeed = 1f;

    /// <summary>
    /// Delays the next path-length check. It is set only when the path is still too long, otherwise
    /// it stays at or below 0 and the check runs every frame.
    /// </summary>
    private float _nextDistanceCheckTimer;

    private static int animStatePreChargingID = Animator.StringToHash(ANIM_STATE_PRECHARGING_NAME);

    private static int animStateChargingID = Animator.StringToHash(ANIM_STATE_CHARGING_NAME);

    private static int animChargingID = Animator.StringToHash(ANIM_CHARGING_NAME);

    private static int animPreChargingID = Animator.StringToHash(ANIM_PRECHARGING_NAME);

    private static int animChargingSpeedID = Animator.StringToHash(ANIM_CHARGING_SPEED_NAME);

    /// <summary>
    /// Reused buffer for GetCornersNonAlloc. Only the first two corners are needed, and index 1 is
    /// the next waypoint.
    /// </summary>
    private Vector3[] _chargeCorners = new Vector3[2];

    private const string ANIM_STATE_PRECHARGING_NAME = "PreCharging";

    private const string ANIM_STATE_CHARGING_NAME = "Charging";

    private const string ANIM_CHARGING_NAME = "charging";

    private const string ANIM_PRECHARGING_NAME = "precharging";

    private const string ANIM_CHARGING_SPEED_NAME = "charging_speed";

    private Vector3 _loadedCharacterMoverVelocity;

    private static Updater.IGroup<RhinoController> _UpdaterGroup = null;

    public RhinoSubsetting rhinoSubsettings
    {
        get;
        private set;
    }

    protected override void Awake()
    {
        if (awaked)
        {
            return;
        }
        // Static, so a single updater group is created on the first Awake and reused by every
        // later rhino.
        if (_UpdaterGroup == null)
        {
            _UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<RhinoController>();
        }
        _UpdaterElementState = _UpdaterGroup.CreateElementState(this);
        base.Awake();
        if (_chargeHitEffectPrefab != null && PoolManager.instanceExists)
        {
            _chargeHitEffectPool = PoolManager.instance.GetPool(base.gameObject.scene, _chargeHitEffectPrefab.gameObject);
        }
        // Starts with the charging visuals hidden when the renderer is not visible at wake-up.
        if (onHideCharging != null && !rendererEvents.isVisible)
        {
            onHideCharging.Invoke();
        }
    }

    public override void Init(bool gameLoading, Hive hive, NavigationManager navigationManager, StructurePriority structurePriority, EnemySettings enemySettings, BulletSettings bulletSettings, GamePlayerSettings.Difficulty difficulty)
    {
        base.Init(gameLoading, hive, navigationManager, structurePriority, enemySettings, bulletSettings, difficulty);
        rhinoSubsettings = enemySettings.GetSubsettings<RhinoSubsetting>();
        // Runs after base.Init, so the normal snapshot holds whatever values base.Init left on the
        // mover. RestoreNavAgentState later writes those values back.
        SaveNavAgentState();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // A reused or re-enabled rhino starts again from Normal, except while a save is being
        // loaded, where DoLoadGame sets the sub-state instead.
        if (!_gameLoading)
        {
            SetSubState(SubState.Normal);
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void Update_State(float deltaTime)
    {
        if (state != State.Alive)
        {
            base.Update_State(deltaTime);
            return;
        }
        switch (subState)
        {
            case SubState.Normal:
                // remainingDistance is a cheap first filter. The true path length is then summed
                // over the corners, for example corners at (0,0,0), (3,0,4) and (3,0,10) give 5 +
                // 6 = 11.
                if (isTargetable && isSpawned && state == State.Alive && !luredIntoTrap && !isWandering)
                {
                    _nextDistanceCheckTimer -= deltaTime;
                    if (_nextDistanceCheckTimer <= 0f)
                    {
                        bool canAttackTarget = targetStructure != null && targetStructure.CanBeAttacked();
                        if (canAttackTarget && !characterMover.pathPending && characterMover.pathStatus == NavMeshPathStatus.PathComplete && characterMover.isMovingToDestination && characterMover.remainingDistance <= _chargingDistance)
                        {
                            Vector3[] corners = characterMover.path.corners;
                            float pathLength = 0f;
                            for (int i = 1; i < corners.Length; i++)
                            {
                                pathLength += Vector3.Distance(corners[i - 1], corners[i]);
                            }
                            if (pathLength <= _chargingDistance)
                            {
                                timeToNextAttack = attackInterval;
                                timeToStartCharging = _preChargingTime;
                                SetSubState(SubState.PreCharging);
                                UpdateAnimatorChargingSpeed();
                                // Leaves without calling base.Update_State, so on the frame the
                                // wind-up starts the base state logic does not run.
                                break;
                            }
                            // Schedules the next check for when the rhino could at the earliest be
                            // within range. With a path of 30, a charging distance of 20 and a
                            // speed of 5, the next check comes in 2 s.
                            _nextDistanceCheckTimer = (pathLength - _chargingDistance) / characterMover.speed;
                        }
                    }
                }
                base.Update_State(deltaTime);
                break;
            case SubState.PreCharging:
                // Updating the target can call SetTarget, which resets the sub-state to Normal, so
                // the sub-state is checked again before going on.
                Update_UpdateTarget(deltaTime);
                if (subState != SubState.PreCharging)
                {
                    break;
                }
                UpdateRotation2D(deltaTime);
                UpdateAnimatorChargingSpeed();
                {
                    if (targetStructure != null && targetStructure.CanBeAttacked())
                    {
                        // The wind-up is scaled by speedRatio. With speedRatio 0.5, a 2 s wind-up
                        // takes 4 s.
                        timeToStartCharging -= deltaTime * speedRatio;
                        if (timeToStartCharging <= 0f)
                        {
                            // Sets the destination first, then switches to the charging nav
                            // values, then seeds the acceleration from the current velocity.
                            MoveToAttackRange(_chargingAngle);
                            SetSubState(SubState.Charging);
                            UpdateNavAgentAcceleration();
                        }
                    }
                    else
                    {
                        // The target is gone or can no longer be attacked, so the rhino runs one
                        // base update and drops back to Normal.
                        base.Update_State(deltaTime);
                        SetSubState(SubState.Normal);
                    }
                    break;
                }
            case SubState.Charging:
                {
                    Update_UpdateTarget(deltaTime);
                    if (subState != SubState.Charging)
                    {
                        break;
                    }
                    UpdateNavAgentAcceleration();
                    UpdateAnimatorChargingSpeed();
                    bool canAttackTarget = targetStructure != null && targetStructure.CanBeAttacked();
                    if (canAttackTarget)
                    {
                        if (targetStructureInRange)
                        {
                            // The charge deals its damage once, resets the attack timer and moves
                            // on to Charged. targetStructure is checked for null again before the
                            // structure is notified.
                            HitStructureWithDamage(targetStructure, _chargeHitDamage, _chargeHitEffectPool);
                            timeToNextAttack = attackInterval;
                            PlayChargeAttackSound();
                            if (targetStructure != null)
                            {
                                targetStructure.StructureAttacked(this);
                            }
                            SetSubState(SubState.Charged);
                        }
                        else if (TryToMove(deltaTime))
                        {
                            // Refreshes the destination while the charge moves toward the target.
                            MoveToAttackRange(_chargingAngle);
                        }
                    }
                    else
                    {
                        base.Update_State(deltaTime);
                        SetSubState(SubState.Normal);
                    }
                    break;
                }
            case SubState.Charged:
                base.Update_State(deltaTime);
                break;
        }
    }

    public override bool LureIntoTrap(PrisonTrap trap)
    {
        // A charging rhino cannot be trapped. In any other sub-state except Charged, it first
        // leaves the charge before the base trap logic runs.
        if (subState == SubState.Charging)
        {
            return false;
        }
        if (subState != SubState.Charged)
        {
            SetSubState(SubState.Normal);
        }
        return base.LureIntoTrap(trap);
    }

    protected override void SetTarget(StructureController structure)
    {
        if (structure != targetStructure && subState != SubState.Charged)
        {
            // Switching to another target cancels the wind-up or charge and sets the timer to 0,
            // so the next frame checks the path at once.
            SetSubState(SubState.Normal);
            _nextDistanceCheckTimer = 0f;
        }
        base.SetTarget(structure);
    }

    protected override void Die(bool killedByPlayer, bool showDeath)
    {
        // Leaves the charge first, which restores the normal nav values, clears invulnerability
        // and fires onEndCharging if needed, before the base death logic runs.
        SetSubState(SubState.Charged);
        base.Die(killedByPlayer, showDeath);
    }

    protected override void OnRendererBecameVisibleInternal()
    {
        if (subState == SubState.PreCharging)
        {
            if (!animator.enabled)
            {
                animator.enabled = true;
                if (0f < _preChargingTime)
                {
                    // Resumes the animation at the fraction of the wind-up still remaining: with
                    // 0.5 s left of 2 s, the normalized time is 0.25. The random time is used when
                    // _preChargingTime is 0, which also avoids dividing by zero. Update(0) applies
                    // the pose right away.
                    animator.Play(animStatePreChargingID, 0, timeToStartCharging / _preChargingTime);
                }
                else
                {
                    animator.Play(animStatePreChargingID, 0, UnityEngine.Random.Range(0f, 1f));
                }
                animator.Update(0f);
            }
            if (onShowCharging != null)
            {
                onShowCharging.Invoke();
            }
        }
        else if (subState == SubState.Charging)
        {
            if (!animator.enabled)
            {
                animator.enabled = true;
                animator.Play(animStateChargingID, 0, UnityEngine.Random.Range(0f, 1f));
                animator.Update(0f);
            }
            if (onShowCharging != null)
            {
                onShowCharging.Invoke();
            }
        }
        else
        {
            base.OnRendererBecameVisibleInternal();
        }
    }

    protected override void OnRendererBecameInvisibleInternal()
    {
        base.OnRendererBecameInvisibleInternal();
        if (onHideCharging != null)
        {
            onHideCharging.Invoke();
        }
    }

    protected void UpdateRotation2D(float deltaTime)
    {
        Vector3 position = base.transform.position;
        // Turns only in the XZ plane, toward the next path corner, at the mover's angular speed.
        // It does nothing when there are fewer than two corners, or when the rhino already stands
        // on the corner and the direction would be undefined.
        if (2 <= characterMover.path.GetCornersNonAlloc(_chargeCorners))
        {
            Vector2 position2D = new Vector2(position.x, position.z);
            Vector2 corner2D = new Vector2(_chargeCorners[1].x, _chargeCorners[1].z);
            if (!Mathf.Approximately(Vector2.Distance(position2D, corner2D), 0f))
            {
                Vector2 direction2D = (corner2D - position2D).normalized;
                Vector3 forward = new Vector3(direction2D.x, 0f, direction2D.y);
                Quaternion to = Quaternion.LookRotation(forward);
                base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, to, characterMover.angularSpeed * deltaTime);
            }
        }
    }

    private void SetSubState(SubState newSubState)
    {
        // Repeating the current sub-state is ignored, so each transition fires its events only
        // once.
        if (subState == newSubState)
        {
            return;
        }
        // While loading or saving, the nav agent is left alone; OnLoadFinished applies it after
        // the load completes.
        bool loadingOrSaving = GameLogic.isLoadingSaving;
        switch (newSubState)
        {
            case SubState.Normal:
                {
                    if (!loadingOrSaving)
                    {
                        RestoreNavAgentState();
                        CheckNavAgentVelocity();
                    }
                    animator.SetBool(animPreChargingID, false);
                    animator.SetBool(animChargingID, false);
                    isInvulnerable = false;
                    if (!rendererEvents.isVisible)
                    {
                        break;
                    }
                    // onEndCharging fires only when leaving PreCharging or Charging while visible.
                    // subState still holds the previous value here, because it is assigned at the
                    // end of the method.
                    if (subState == SubState.PreCharging || subState == SubState.Charging)
                    {
                        if (onEndCharging != null)
                        {
                            onEndCharging.Invoke();
                        }
                    }
                    break;
                }
            case SubState.PreCharging:
                if (!loadingOrSaving)
                {
                    RestoreNavAgentState();
                    CheckNavAgentVelocity();
                    // The normal values are restored first, then speed is set to 0 so the rhino
                    // stands still during the wind-up while UpdateRotation2D still turns it.
                    characterMover.speed = 0f;
                }
                animator.SetBool(animPreChargingID, true);
                animator.SetBool(animChargingID, false);
                isInvulnerable = false;
                if (rendererEvents.isVisible)
                {
                    if (onStartCharging != null)
                    {
                        onStartCharging.Invoke();
                    }
                }
                break;
            case SubState.Charging:
                if (!loadingOrSaving)
                {
                    SetNavAgentState(_chargingNavAgentData);
                    // Unfreezes the rhino as the charge starts, and Freeze ignores new freezes
                    // while in PreCharging or Charging.
                    Unfreeze();
                }
                animator.SetBool(animPreChargingID, false);
                animator.SetBool(animChargingID, true);
                isInvulnerable = _chargingInvulnerable;
                break;
            case SubState.Charged:
                if (!loadingOrSaving)
                {
                    RestoreNavAgentState();
                    CheckNavAgentVelocity();
                }
                animator.SetBool(animPreChargingID, false);
                animator.SetBool(animChargingID, false);
                isInvulnerable = false;
                if (!rendererEvents.isVisible)
                {
                    break;
                }
                if (subState == SubState.PreCharging || subState == SubState.Charging)
                {
                    if (onEndCharging != null)
                    {
                        onEndCharging.Invoke();
                    }
                }
                break;
        }
        subState = newSubState;
    }

    private void SetNavAgentState(NavAgentData navAgentData)
    {
        characterMover.speed = navAgentData.speed;
        characterMover.angularSpeed = navAgentData.angularSpeed;
        characterMover.acceleration = navAgentData.acceleration;
        characterMover.avoidancePriority = navAgentData.avoidancePriority;
    }

    private void SaveNavAgentState()
    {
        _normalNavAgentData.speed = characterMover.speed;
        _normalNavAgentData.angularSpeed = characterMover.angularSpeed;
        _normalNavAgentData.acceleration = characterMover.acceleration;
        _normalNavAgentData.avoidancePriority = characterMover.avoidancePriority;
    }

    private void RestoreNavAgentState()
    {
        SetNavAgentState(_normalNavAgentData);
    }

    private void CheckNavAgentVelocity()
    {
        Vector3 velocity = characterMover.velocity;
        float magnitude = velocity.magnitude;
        // Acts only when the mover is moving faster than its restored speed. The check on the
        // magnitude also keeps the division away from zero.
        if (characterMover.speed < magnitude && 0f < magnitude)
        {
            characterMover.velocity = velocity / magnitude * characterMover.speed;
            characterMover.velocity = Vector3.zero;
        }
    }

    private void UpdateNavAgentAcceleration()
    {
        float magnitude = characterMover.velocity.magnitude;
        // Acceleration grows with the share of charging speed already reached, limited between the
        // normal and the charging acceleration. With normal acceleration 8, charging speed 20,
        // charging acceleration 40 and current velocity 10, the result is 10 / 20 × 40 = 20. If
        // the normal acceleration is larger than the charging one, the result is the charging
        // acceleration.
        characterMover.acceleration = Mathf.Min(Mathf.Max(_normalNavAgentData.acceleration, magnitude / _chargingNavAgentData.speed * _chargingNavAgentData.acceleration), _chargingNavAgentData.acceleration);
    }

    private void UpdateAnimatorChargingSpeed()
    {
        if (!_animatorStartValuesSet)
        {
            _animatorStartValuesSet = true;
            // The animator's original charging_speed is read once and kept as the base for all
            // later scaling.
            _defaultAnimatorChargingSpeed = animator.GetFloat(animChargingSpeedID);
        }
        float magnitude = characterMover.velocity.magnitude;
        {
            float value = magnitude / _chargingNavAgentData.speed;
            // The speed is scaled by the share of charging speed reached. With a base of 1 and a
            // velocity of 5 out of 20 the result is 0.25, while standing still gives
            // _animatorMinChargingSpeed, which is 0.1 by default.
            animator.SetFloat(animChargingSpeedID, Mathf.Max(_animatorMinChargingSpeed, _defaultAnimatorChargingSpeed * value));
        }
    }

    private void PlayChargeAttackSound()
    {
        if (rhinoSubsettings.onChargeAttackSound != null)
        {
            AL.SoundManager.SoundManager.instance.PlaySoundEffect(rhinoSubsettings.onChargeAttackSound, base.transform.position);
        }
    }

    public override void Freeze(EnemyBuffFreeze.Parameters parameters)
    {
        if (subState != SubState.PreCharging && subState != SubState.Charging)
        {
            base.Freeze(parameters);
        }
    }

    protected override void DoSaveGame(ISaveLoadContext ctx)
    {
        base.DoSaveGame(ctx);
        ctx.Custom("subState", subState);
        ctx.Custom("timeToStartCharging", timeToStartCharging);
        // The velocity is saved only mid-charge. Loading reads it under the same key and falls
        // back to the current velocity.
        if (subState == SubState.Charging)
        {
            ctx.Custom("characterMover.velocity", characterMover.velocity);
        }
    }

    protected override void DoLoadGame(ISaveLoadContext ctx)
    {
        base.DoLoadGame(ctx);
        // If GameLogic.isLoadingSaving is set during this call, SetSubState only updates the
        // animator flags, invulnerability and events. The saved velocity is kept for
        // OnLoadFinished.
        SetSubState((SubState)ctx.Custom("subState"));
        timeToStartCharging = (float)ctx.Custom("timeToStartCharging");
        if (subState == SubState.Charging)
        {
            _loadedCharacterMoverVelocity = (Vector3)ctx.Custom("characterMover.velocity", characterMover.velocity);
        }
    }

    protected override void DoLoadGameAnimator()
    {
        if (subState == SubState.PreCharging)
        {
            // The animator is enabled just long enough to play and apply the restored pose, then
            // it is enabled again only if the rhino is visible.
            animator.enabled = true;
            if (0f < _preChargingTime)
            {
                animator.Play(animStatePreChargingID, 0, timeToStartCharging / _preChargingTime);
            }
            else
            {
                animator.Play(animStatePreChargingID, 0, UnityEngine.Random.Range(0f, 1f));
            }
            animator.Update(0f);
            animator.enabled = rendererEvents.isVisible;
        }
        else if (subState == SubState.Charging)
        {
            animator.enabled = true;
            animator.Play(animStateChargingID, 0, UnityEngine.Random.Range(0f, 1f));
            animator.Update(0f);
            animator.enabled = rendererEvents.isVisible;
        }
        else
        {
            base.DoLoadGameAnimator();
        }
    }

    public override void OnLoadFinished()
    {
        base.OnLoadFinished();
        // Reapplies the movement side of the restored sub-state that SetSubState skipped during
        // loading: zero speed for the wind-up, and the charging values plus the saved velocity for
        // a charge.
        if (state != State.Dead)
        {
            if (subState == SubState.PreCharging)
            {
                characterMover.speed = 0f;
            }
            else if (subState == SubState.Charging)
            {
                SetNavAgentState(_chargingNavAgentData);
                characterMover.velocity = _loadedCharacterMoverVelocity;
                if (rendererEvents.isVisible && onShowCharging != null)
                {
                    onShowCharging.Invoke();
                }
            }
        }
    }
}
