/*
 * Uses the hyperactiveRangeRadius of a Hive on the target or its parents as the decal radius, or
 * zero if there is none.
 */
using UnityEngine;

public class HiveHyperactiveRangeEffect : RadiusBaseEffect
{
    protected override float GetRadius(GameObject target)
    {
        var hive = target.GetComponentInParent<Hive>();
        return hive != null ? hive.hyperactiveRangeRadius : 0.0f;
    }
}
