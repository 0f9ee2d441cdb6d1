/*
 * Resolves a raycast hit on a masked layer to an interactive unit or unit proxy, and returns null
 * otherwise.
 */
using UnityEngine;
public static class UISceneInputUtilUnit
{
	public static IUnit GetUnitHit(RaycastHit hit, int colliderMask)
	{
		Collider collider = hit.collider;
		IUnit iUnit = null;
		IUnitProxy unitProxy = null;
		if (collider != null && WorldUtils.IsLayerInMask(((Component)collider).gameObject.layer, colliderMask))
		{
			// If the collider has an attached rigidbody, only the rigidbody's object is searched.
			// Otherwise the search goes up the collider's parents.
			if (collider.attachedRigidbody != null)
			{
				GameObject rigidbodyObject = ((Component)collider.attachedRigidbody).gameObject;
				iUnit = rigidbodyObject.GetComponent<IUnit>();
				// When no unit component is found, a proxy's unit is used in its place.
				if (iUnit == null)
				{
					unitProxy = rigidbodyObject.GetComponent<IUnitProxy>();
					if (unitProxy != null)
					{
						iUnit = unitProxy.unit;
					}
				}
			}
			else
			{
				GameObject colliderObject = ((Component)collider).gameObject;
				iUnit = colliderObject.GetComponentInParent<IUnit>();
				if (iUnit == null)
				{
					unitProxy = colliderObject.GetComponentInParent<IUnitProxy>();
					if (unitProxy != null)
					{
						iUnit = unitProxy.unit;
					}
				}
			}
		}
		// A non-interactive unit counts as no hit.
		if (iUnit == null || !iUnit.isInteractive)
		{
			return null;
		}
		return iUnit;
	}

	public static IUnitProxy GetUnitProxyHit(RaycastHit hit, int colliderMask)
	{
		Collider collider = hit.collider;
		IUnitProxy iUnitProxy = null;
		if (collider != null && WorldUtils.IsLayerInMask(((Component)collider).gameObject.layer, colliderMask))
		{
			if (collider.attachedRigidbody != null)
			{
				GameObject rigidbodyObject = ((Component)collider.attachedRigidbody).gameObject;
				iUnitProxy = rigidbodyObject.GetComponent<IUnitProxy>();
			}
			else
			{
				GameObject colliderObject = ((Component)collider).gameObject;
				iUnitProxy = colliderObject.GetComponentInParent<IUnitProxy>();
			}
		}
		// A proxy is returned only when its unit exists and is interactive.
		if (iUnitProxy == null || iUnitProxy.unit == null || !iUnitProxy.unit.isInteractive)
		{
			return null;
		}
		return iUnitProxy;
	}
}
