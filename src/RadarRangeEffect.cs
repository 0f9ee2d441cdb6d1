/*
 * Takes the decal radius from radarSubsettings.radarRange of a RadarController on the target or
 * its parents, or zero if there is none.
 */
using UnityEngine;

public class RadarRangeEffect : RadiusBaseEffect {

    protected override float GetRadius(GameObject target)
    {
        var radar = target.GetComponentInParent<RadarController>();
        return radar != null ? radar.radarSubsettings.radarRange : 0.0f;
    }
}
