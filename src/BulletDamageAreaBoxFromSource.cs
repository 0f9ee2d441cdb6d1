/*
 * Finds victims inside a box laid out from the hit point, in the direction opposite the hit
 * normal. Each victim gets a damage ratio from a falloff curve over its distance to the centre of
 * the box's near face. Results are merged with the victims already listed, keeping the highest
 * ratio per IHealth.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletDamageAreaBoxFromSource : BulletDamageAreaBase
{
    #region Variables

    [Tooltip("Size of the box. X is left and right, and Y is down and up.")]
    [SerializeField]
    private Vector2 widthHeight = new Vector2(1, 1);

    [Tooltip("Size of the box. X near, and Y is far.")]
    [SerializeField]
    private Vector2 nearFar = new Vector2(0, 1);

    [Tooltip("Ratio for damage applied at distance from box source (source is at (size.x/2, size.y/2, 0)). Keys go from 0 (box source) to 1 (box edge at size.z).")]
    [SerializeField]
    private AnimationCurve falloffRatio = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1));

    private Dictionary<IHealth, BulletControllerBase.VictimHit> hitDict = new Dictionary<IHealth, BulletControllerBase.VictimHit>();
    #endregion Variables

    #region Properties

    private Vector3 size
    {
        get
        {
            // Depth is far minus near: widthHeight (1,1) and nearFar (0,1) give a 1x1x1 box whose
            // centre is 0.5 ahead of the hit point.
            return new Vector3(widthHeight.x, widthHeight.y, nearFar.y - nearFar.x);
        }
    }


    private Vector3 extents
    {
        get
        {
            return size / 2;
        }
    }

    private Vector3 center
    {
        get
        {
            return new Vector3(0, 0, nearFar.x + (nearFar.y - nearFar.x) / 2);
        }
    }

    private Vector3 hitSource
    {
        get
        {
            // Centre of the near face; falloff distances are measured from this point.
            return new Vector3(0, 0, nearFar.x);
        }
    }

    public Vector3 Size
    {
        get { return size; }
    }

    public Vector3 Center
    {
        get { return center; }
    }
    #endregion Properties

    #region Methods

    public bool AnyVictims()
    {
        // Tests the box at this object's own pose rather than at a hit, and counts any collider on
        // the layers, with or without IHealth.
        var victims = Physics.OverlapBox(transform.position + transform.TransformDirection(center), extents, transform.rotation, damageLayerMask);
        return victims.Length > 0;
    }

    protected override void FindVictimsInternal(RaycastHit hit, List<BulletControllerBase.VictimHit> victimHits)
    {
        // Local +z points into the surface, so nearFar runs from the hit point inward.
        Quaternion rot = Quaternion.LookRotation(-hit.normal);
        Vector3 pos = hit.point + rot * center;
        Vector3 source = hit.point + rot * hitSource;
        Collider[] victims = Physics.OverlapBox(pos, extents, rot, damageLayerMask);
        if (victims.Length > 0)
        {
            // The reused dictionary is seeded from the current list; a victim listed twice there
            // would make Add throw.
            hitDict.Clear();
            foreach (var victimHit in victimHits)
            {
                hitDict.Add(victimHit.victim, victimHit);
            }
            foreach (var victim in victims)
            {
                var health = victim.gameObject.GetComponentInParent<IHealth>();
                if (health != null)
                {
                    // With depth 4 and the closest bounds point 2 from the near-face centre, the
                    // curve is read at 0.5; the default curve gives 1 everywhere.
                    var ratio = GetRatio(source, victim.ClosestPointOnBounds(source));
                    BulletControllerBase.VictimHit existingVictimHit;
                    if (!hitDict.TryGetValue(health, out existingVictimHit))
                    {
                        hitDict.Add(health, new BulletControllerBase.VictimHit(health, ratio));
                    }
                    else
                    {
                        if (ratio > existingVictimHit.ratio)
                        {
                            hitDict[health] = new BulletControllerBase.VictimHit(health, ratio);
                        }
                    }
                }
            }
            // The list is rebuilt only when something overlapped; otherwise it is left as passed
            // in.
            victimHits.Clear();
            victimHits.AddRange(hitDict.Values);
        }
    }

    private float GetRatio(Vector3 source, Vector3 target)
    {
        return falloffRatio.Evaluate(Mathf.Clamp01(Vector3.Distance(source, target) / size.z));
    }

    #endregion Methods
}
