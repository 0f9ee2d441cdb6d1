/*
 * Takes the decal radius from settings.trapRange of a PrisonTrap on the target or its parents, or
 * zero if there is none.
 */
using UnityEngine;

public class PrisonTrapRangeEffect : RadiusBaseEffect
{
    protected override float GetRadius(GameObject target)
    {
        var trap = target.GetComponentInParent<PrisonTrap>();
        return trap != null ? trap.settings.trapRange : 0.0f;
    }
}
