/*
 * Reports whether a raycast hit a collider whose layer is in the mask; returns false when nothing
 * was hit.
 */
using UnityEngine;
public static class UISceneInputUtilTerrain
{
	public static bool IsTerrainHit(RaycastHit hit, int colliderMask)
	{
		Collider collider = hit.collider;
		if (collider != null && WorldUtils.IsLayerInMask(((Component)collider).gameObject.layer, colliderMask))
		{
			return true;
		}
		return false;
	}
}
