/*
 * Finds no victims, so the list keeps exactly the victims it already held.
 */
using System.Collections.Generic;
using UnityEngine;

public class BulletDamageAreaNone : BulletDamageAreaBase
{

    protected override void FindVictimsInternal(RaycastHit hit, List<BulletControllerBase.VictimHit> victimHits)
    {
        // Nothing.
    }
}
