/*
 * Centres a Projector on an IUnit, with its orthographic size set to the unit's radius plus
 * sizeOffset. When the projector's material has a _Radius property, each init gives the projector
 * a fresh copy carrying that size, and DeinitEffect destroys it.
 */
using UnityEngine;

public class UnitProjectorEffect : Effect {

    public float sizeOffset = 0.0f;

    private Projector projector;

    private Material sharedMaterial;

    protected override void AwakeEffect()
    {
        projector = GetComponentInChildren<Projector>();

        if(projector != null && projector.material.HasProperty("_Radius"))
        {
            // The material found at awake is kept as the template for every later copy.
            sharedMaterial = projector.material;
        }
    }

    protected override void InitEffect(GameObject target)
    {
        var unit = target.GetComponentInParent<IUnit>();

        if(projector != null && unit != null)
        {
            // For example, a unit radius of 1.5 with sizeOffset 0.5 gives a size of 2, which is
            // also written to _Radius.
            projector.orthographicSize = unit.radius + sizeOffset;

            if(sharedMaterial != null)
            {
                projector.material = Instantiate(sharedMaterial);
                projector.material.SetFloat("_Radius", projector.orthographicSize);
            }

            transform.SetParent(target.transform, false);
            transform.localPosition  = Vector3.zero;
            transform.localRotation  = Quaternion.identity;
        }
    }

    protected override void DeinitEffect()
    {
        if(projector != null && sharedMaterial != null && projector.material != sharedMaterial)
        {
            // Only copies are destroyed, never the template, which stays in place when no copy
            // was made.
            Destroy(projector.material);
            projector.material = null;
        }
    }
}
