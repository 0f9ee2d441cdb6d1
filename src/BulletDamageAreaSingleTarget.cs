/*
 * Uses only the collider the hit actually struck. When the list is still empty and that collider's
 * layer is in the mask, it adds the IHealth found on the struck rigidbody's object, or else on the
 * collider's object or its parents.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletDamageAreaSingleTarget : BulletDamageAreaBase
{
    protected override void FindVictimsInternal(RaycastHit hit, List<BulletControllerBase.VictimHit> victimHits)
    {
        // If there's a victim already in the list, do nothing.
        // This is to prevent mines to stack up damages (usually).
        if (victimHits.Count == 0)
        {
            var collider = hit.collider;
            if (collider != null)
            {
                var layer = collider.gameObject.layer;
                // Layer 8 gives bit 256, so the test passes only when the mask includes layer 8.
                if (((1 << layer) & damageLayerMask) != 0)
                {
                    var rigidBody = hit.rigidbody;
                    IHealth victim;
                    if (rigidBody != null)
                    {
                        // Only the rigidbody's own object is searched here, not its parents.
                        victim = rigidBody.gameObject.GetComponent<IHealth>();
                    }
                    else
                    {
                        victim = collider.gameObject.GetComponentInParent<IHealth>();
                    }
                    if (victim != null)
                    {
                        if (!victimHits.Exists(x => x.victim == victim))
                        {
                            victimHits.Add(new BulletControllerBase.VictimHit(victim));
                        }
                    }
                }
            }
        }
    }
}
