/*
 * Adds a trigger CapsuleCollider to a given GameObject and drives its radius and height from a
 * single range value.
 */
using UnityEngine;

public class CapsuleRange
{
    private CapsuleCollider capsule;

    private const float CAPSULE_ADDITIONAL_HEIGHT = 100f;

    public float range
    {
        get
        {
            return capsule.radius;
        }

        set
        {
            // The height is the diameter plus 100, so range 5 gives radius 5 and height 110, which
            // keeps the capsule much taller than it is wide.
            capsule.height = value * 2f + CAPSULE_ADDITIONAL_HEIGHT;
            capsule.radius = value;
        }
    }
    
    public CapsuleRange(GameObject parent)
    {
        capsule = parent.AddComponent<CapsuleCollider>();
        capsule.isTrigger = true;
        
        range = 0;
    }

    public CapsuleRange(GameObject parent, float range)
    {
        capsule = parent.AddComponent<CapsuleCollider>();
        capsule.isTrigger = true;

        this.range = range;
    }
}
