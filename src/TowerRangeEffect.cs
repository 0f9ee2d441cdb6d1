/*
 * Takes the decal radius from levelData.attackRangeRadius of a TowerController on the target or
 * its parents, or zero if there is none.
 */
using UnityEngine;

public class TowerRangeEffect : RadiusBaseEffect
{
    protected override float GetRadius(GameObject target)
    {
        var towerController = target.GetComponentInParent<TowerController>();
        return towerController != null ? towerController.levelData.attackRangeRadius : 0.0f;
    }
}
