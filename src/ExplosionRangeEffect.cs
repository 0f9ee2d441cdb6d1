/*
 * Supplies the decal radius from the blastRadius of an ObliteratorController on the target or its
 * parents, or zero if there is none.
 */
using UnityEngine;

public class ExplosionRangeEffect : RadiusBaseEffect
{
    protected override float GetRadius(GameObject target)
    {
        var obliteratorController = target.GetComponentInParent<ObliteratorController>();
        return obliteratorController != null ? obliteratorController.blastRadius : 0.0f;
    }
}
