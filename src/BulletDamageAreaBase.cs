/*
 * Base for components that, given a hit, add the damageable victims to a list owned by the caller.
 * FindVictims forwards to the subclass, and subclasses read the serialized layer mask to filter
 * colliders.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class BulletDamageAreaBase : MonoBehaviour
{
    #region Variables

    [Tooltip("Units with colliders on this layers will be damaged")]
    [SerializeField]
    private LayerMask _damageLayerMask = 0;
    #endregion Variables

    public LayerMask damageLayerMask
    {
        get { return _damageLayerMask; }
    }

    #region Methods

    public void FindVictims(RaycastHit hit, List<BulletControllerBase.VictimHit> victimHits)
    {
        FindVictimsInternal(hit, victimHits);
    }

	protected abstract void FindVictimsInternal(RaycastHit hit, List<BulletControllerBase.VictimHit> victimHits);

    #endregion Methods
}
