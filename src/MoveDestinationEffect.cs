/*
 * Draws a radius decal sized by an IMover's radius. It adds an optional rotation marker that is
 * hidden on each init and whose x and z scale follow the mover's radius relative to defaultRadius,
 * clamped to a range.
 */
using UnityEngine;

public class MoveDestinationEffect : RadiusBaseEffect
{
    public float defaultRadius = 10.0f;
    public float sizeOffset = 0.0f;
    public Vector2 minMaxRotationGameObjectScale = new Vector2(0.5f, 3.0f);
    [SerializeField]
    private GameObject rotationGameObject;

    /// <summary>
    /// Reads false when no rotation object is assigned, and setting it then does nothing.
    /// </summary>
    public bool showRotation
    {
        get
        {
            return rotationGameObject != null && rotationGameObject.activeSelf;
        }
        set
        {
            if (rotationGameObject != null)
            {
                rotationGameObject.SetActive(value);
            }
        }
    }

    protected override void AwakeEffect()
    {
        base.AwakeEffect();

        // Forcing a positive value keeps the division in InitEffect from dividing by zero or
        // flipping the sign.
        if (defaultRadius <= 0.0f)
        {
            defaultRadius = 0.001f;
        }

        // Orders the range so that x is at least 0 and y is at least x, as Mathf.Clamp expects.
        minMaxRotationGameObjectScale.x = Mathf.Max(0.0f, minMaxRotationGameObjectScale.x);
        minMaxRotationGameObjectScale.y = Mathf.Max(minMaxRotationGameObjectScale.x, minMaxRotationGameObjectScale.y);
    }

    protected override void InitEffect(GameObject target)
    {
        base.InitEffect(target);

        showRotation = false;

        if (target != null)
        {
            var mover = target.GetComponentInParent<IMover>();

            if (mover != null && rotationGameObject != null)
            {
                // Example: a radius of 25 with defaultRadius 10 gives 2.5, which lies inside the
                // default range of 0.5 to 3; a radius of 40 would give 4 and be clamped to 3.
                var rotatioGameObjectScale = Mathf.Clamp(mover.radius / defaultRadius, minMaxRotationGameObjectScale.x, minMaxRotationGameObjectScale.y);
                rotationGameObject.transform.localScale = new Vector3(rotatioGameObjectScale, 1.0f, rotatioGameObjectScale);
            }
        }
    }

    protected override float GetRadius(GameObject target)
    {
        var mover = target.GetComponentInParent<IMover>();
        return mover == null ? 0.0f : mover.radius;
    }
}
