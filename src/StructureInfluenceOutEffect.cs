/*
 * Takes the decal radius from the radius that GetInfluenceOut returns for influenceType on a
 * StructureController on the target or its parents, or zero if there is none. Set influenceType
 * before init, because InitEffect reads it.
 */
using UnityEngine;

public class StructureInfluenceOutEffect : RadiusBaseEffect
{
    public StructureInfluenceType influenceType
    {
        get;
        set;
    }

    protected override float GetRadius(GameObject target)
    {
        var structure = target.GetComponentInParent<StructureController>();
        return structure != null ? structure.GetInfluenceOut(influenceType).radius : 0.0f;
    }
}
