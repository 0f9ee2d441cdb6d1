// Stand-in for an outside Unity effects pack (EffectSettings and its projectile scripts) that is not here.
// EffectSettings keeps how a projectile moves and what it hits; its ProjectileCollisionBehaviour (on the
// projectile or a child) moves the EffectSettings' object each frame, along MoveVector or toward Target, casts
// ahead against LayerMask, and on a hit (or on reaching the target, with an empty hit) raises CollisionEnter
// once; then the effect is deactivated (raising EffectDeactivated) or destroyed as InstanceBehaviour says.
using System;
using UnityEngine;

public class CollisionInfo : EventArgs
{
    /// <summary>The physics hit; all zero when the projectile reached its target without touching a collider.</summary>
    public RaycastHit Hit;
}

public class EffectSettings : MonoBehaviour
{
    public enum DeactivationEnum
    {
        Deactivate,
        DestroyAfterTime,
        Nothing
    }

    public GameObject Target;
    public bool UseMoveVector;
    public Vector3 MoveVector = Vector3.forward;
    public float MoveSpeed = 1f;
    /// <summary>How far a projectile moving along MoveVector goes before it stops.</summary>
    public float MoveDistance = 20f;
    /// <summary>Follows the target as it moves; otherwise heads for where the target was first seen.</summary>
    public bool IsHomingMove;
    /// <summary>Radius of the projectile's cast; 0 casts a ray.</summary>
    public float ColliderRadius;
    public LayerMask LayerMask = -1;
    public DeactivationEnum InstanceBehaviour = DeactivationEnum.Deactivate;
    /// <summary>Seconds after the hit (or the end of the move) before deactivating or destroying.</summary>
    public float DeactivateTimeDelay = 4f;

    public event EventHandler<CollisionInfo> CollisionEnter;
    public event EventHandler EffectDeactivated;

    bool deactivating;
    float deactivateAt;

    /// <summary>Raises CollisionEnter, then ends the effect as InstanceBehaviour says.</summary>
    public void OnCollisionHandler(CollisionInfo info)
    {
        if (CollisionEnter != null)
            CollisionEnter(this, info);
        OnEffectEnded();
    }

    /// <summary>Ends the effect as InstanceBehaviour says.</summary>
    public void OnEffectEnded()
    {
        switch (InstanceBehaviour)
        {
            case DeactivationEnum.Deactivate:
                deactivating = true;
                deactivateAt = Time.time + DeactivateTimeDelay;
                break;
            case DeactivationEnum.DestroyAfterTime:
                Destroy(gameObject, DeactivateTimeDelay);
                break;
        }
    }

    void OnDisable()
    {
        deactivating = false;
    }

    void Update()
    {
        if (deactivating && Time.time >= deactivateAt)
        {
            deactivating = false;
            gameObject.SetActive(false);
            if (EffectDeactivated != null)
                EffectDeactivated(this, EventArgs.Empty);
        }
    }
}

/// <summary>Moves the projectile of the EffectSettings above it and detects what it hits.</summary>
public class ProjectileCollisionBehaviour : MonoBehaviour
{
    EffectSettings settings;
    bool finished;
    float travelled;
    bool aimTaken;
    Vector3 aimPoint;

    /// <summary>Starts a new flight, taking the target as it is now.</summary>
    void OnEnable()
    {
        settings = GetComponentInParent<EffectSettings>();
        finished = false;
        travelled = 0f;
        aimTaken = false;
    }

    void Update()
    {
        if (settings == null || finished || Time.deltaTime <= 0f)
            return;
        Transform mover = settings.transform;
        Vector3 position = mover.position;
        float step = settings.MoveSpeed * Time.deltaTime;
        Vector3 direction;
        float toTarget = float.PositiveInfinity;
        if (settings.UseMoveVector)
        {
            if (settings.MoveVector == Vector3.zero)
                return;
            direction = settings.MoveVector.normalized;
            step = Mathf.Min(step, Mathf.Max(0f, settings.MoveDistance - travelled));
        }
        else if (settings.Target != null)
        {
            if (settings.IsHomingMove || !aimTaken)
            {
                aimPoint = settings.Target.transform.position;
                aimTaken = true;
            }
            Vector3 offset = aimPoint - position;
            toTarget = offset.magnitude;
            direction = toTarget > 0f ? offset / toTarget : mover.forward;
        }
        else
        {
            return;
        }

        RaycastHit hit;
        if (Cast(position, direction, Mathf.Min(step, toTarget), out hit))
        {
            mover.position = position + direction * hit.distance;
            finished = true;
            settings.OnCollisionHandler(new CollisionInfo { Hit = hit });
            return;
        }
        if (toTarget <= step)
        {
            mover.position = aimPoint;
            finished = true;
            settings.OnCollisionHandler(new CollisionInfo());
            return;
        }
        mover.position = position + direction * step;
        mover.rotation = Quaternion.LookRotation(direction);
        travelled += step;
        if (settings.UseMoveVector && travelled >= settings.MoveDistance)
        {
            finished = true;
            settings.OnEffectEnded();
        }
    }

    /// <summary>The nearest hit along the way: a ray, or a sphere of ColliderRadius.</summary>
    bool Cast(Vector3 origin, Vector3 direction, float distance, out RaycastHit hit)
    {
        if (settings.ColliderRadius <= 0f)
            return Physics.Raycast(origin, direction, out hit, distance, settings.LayerMask);
        hit = new RaycastHit();
        bool found = false;
        foreach (RaycastHit h in Physics.SphereCastAll(origin, settings.ColliderRadius, direction, distance, settings.LayerMask))
        {
            if (!found || h.distance < hit.distance)
            {
                hit = h;
                found = true;
            }
        }
        return found;
    }
}
