/*
 * Finds every IHealth owner that has a collider on the damage layers within radius of the hit
 * point. Each is rated by a falloff curve over its closest-bounds distance. Results are merged
 * with the victims already listed, so each victim keeps its highest ratio.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletDamageAreaSphere : BulletDamageAreaBase
{
    #region Variables

    /// <summary>
    /// The AoE radius the of the weapon
    /// </summary>
    public float radius = 1f;

    [Tooltip("Ratio for damage applied at distance from sphere center. Keys go from 0 (sphere center) to 1 (sphere edge).")]
    [SerializeField]
    private AnimationCurve falloffRatio = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));

    private Dictionary<IHealth, BulletControllerBase.VictimHit> hitDict = new Dictionary<IHealth, BulletControllerBase.VictimHit>();
    #endregion Variables

    #region Methods
    protected override void FindVictimsInternal(RaycastHit hit, List<BulletControllerBase.VictimHit> victimHits)
    {
        // If nothing overlaps, the list is left untouched, including any victims added before.
        Collider[] victims = Physics.OverlapSphere(hit.point, radius, damageLayerMask);
        if (victims.Length > 0)
        {
            hitDict.Clear();
            foreach (var victimHit in victimHits)
            {
                // Seeds the reused dictionary from the current list; a victim listed twice there
                // would make Add throw.
                hitDict.Add(victimHit.victim, victimHit);
            }
            foreach (var victim in victims)
            {
                var health = victim.gameObject.GetComponentInParent<IHealth>();
                if (health != null)
                {
                    // With radius 2 and the closest bounds point 1 away, the curve is read at 0.5,
                    // where the default curve, falling from 1 to 0, gives 0.5. A collider that
                    // contains the hit point reads at 0, giving full ratio.
                    var ratio = GetRatio(hit.point, victim.ClosestPointOnBounds(hit.point));
                    BulletControllerBase.VictimHit existingVictimHit;
                    if (!hitDict.TryGetValue(health, out existingVictimHit))
                    {
                        hitDict.Add(health, new BulletControllerBase.VictimHit(health, ratio));
                    }
                    else
                    {
                        // A higher ratio replaces the earlier entry; an equal or lower one is
                        // ignored.
                        if (ratio > existingVictimHit.ratio)
                        {
                            hitDict[health] = new BulletControllerBase.VictimHit(health, ratio);
                        }
                    }
                }
            }
            victimHits.Clear();
            victimHits.AddRange(hitDict.Values);
        }
    }

    private float GetRatio(Vector3 source, Vector3 target)
    {
        return falloffRatio.Evaluate(Mathf.Clamp01(Vector3.Distance(source, target) / radius));
    }
    #endregion Methods
}
