using UnityEngine;
public static class UISceneInputUtilUnit
{
	/// <summary>
	/// Looks for the unit on the rigidbody object, or up the collider's parents when there is no
	/// rigidbody, falling back to a proxy's unit. Returns null for non-interactive units.
	/// </summary>
	public static IUnit GetUnitHit(RaycastHit hit, int colliderMask)
	{
		Collider collider = hit.collider;
		IUnit iUnit = null;
		IUnitProxy unitProxy = null;
		if (collider != null && WorldUtils.IsLayerInMask(((Component)collider).gameObject.layer, colliderMask))
		{
			if (collider.attachedRigidbody != null)
			{
				GameObject gameObject = ((Component)collider.attachedRigidbody).gameObject;
				iUnit = gameObject.GetComponent<IUnit>();
				if (iUnit == null)
				{
					unitProxy = gameObject.GetComponent<IUnitProxy>();
					if (unitProxy != null)
					{
						iUnit = unitProxy.unit;
					}
				}
			}
			else
			{
				GameObject gameObject2 = ((Component)collider).gameObject;
				iUnit = gameObject2.GetComponentInParent<IUnit>();
				if (iUnit == null)
				{
					unitProxy = gameObject2.GetComponentInParent<IUnitProxy>();
					if (unitProxy != null)
					{
						iUnit = unitProxy.unit;
					}
				}
			}
		}
		if (iUnit == null || !iUnit.isInteractive)
		{
			return null;
		}
		return iUnit;
	}

	/// <summary>
	/// Same lookup as GetUnitHit but returns the proxy; a proxy whose unit is missing or not
	/// interactive gives null.
	/// </summary>
	public static IUnitProxy GetUnitProxyHit(RaycastHit hit, int colliderMask)
	{
		Collider collider = hit.collider;
		IUnitProxy iUnitProxy = null;
		if (collider != null && WorldUtils.IsLayerInMask(((Component)collider).gameObject.layer, colliderMask))
		{
			if (collider.attachedRigidbody != null)
			{
				GameObject gameObject = ((Component)collider.attachedRigidbody).gameObject;
				iUnitProxy = gameObject.GetComponent<IUnitProxy>();
			}
			else
			{
				GameObject gameObject2 = ((Component)collider).gameObject;
				iUnitProxy = gameObject2.GetComponentInParent<IUnitProxy>();
			}
		}
		if (iUnitProxy == null || iUnitProxy.unit == null || !iUnitProxy.unit.isInteractive)
		{
			return null;
		}
		return iUnitProxy;
	}
}
