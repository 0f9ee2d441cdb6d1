/*
 * Plays four optional effects for a flying mover, lift, fly and two landing stages, each drawn
 * from a scene pool for its prefab. Awake looks up the pools and gives each effect its own child
 * container. Enabling takes an instance placed under that container at the configured local
 * position and scale, and disabling or OnDisable hands it back.
 */
using UnityEngine;
using System;

public class MoverFlyFX : MonoBehaviour
{
	[Serializable]
	private struct PrefabData
	{
		public GameObject prefab;
		public Pool pool 					{ get; set; }
		public Vector3 localPosition;
		public Vector3 localScale;
		public Transform instanceContainer	{ get; set; }
		public GameObject instance 			{ get; set; }
	}
	
	[UnityEngine.Serialization.FormerlySerializedAs("_liftoff")]
	[SerializeField]
	private PrefabData _lift;
	
	[SerializeField]
	private PrefabData _fly;
	[SerializeField]
	private PrefabData _land1;
	[SerializeField]
	private PrefabData _land2;

	private void Awake ()
	{
		AwakeEffect(ref _lift);
		AwakeEffect(ref _fly);
		AwakeEffect(ref _land1);
		AwakeEffect(ref _land2);
	}
	
	private void OnDisable ()
	{
		// Forced so that instances with DestroyAfterTime are returned too when this object is
		// disabled.
		HandleEffect(ref _lift, false, true);
		HandleEffect(ref _fly, false, true);
		HandleEffect(ref _land1, false, true);
		HandleEffect(ref _land2, false, true);
	}
	
	public void Lift (bool enabled)
	{
		HandleEffect(ref _lift, enabled);
	}
	
	public void Fly (bool enabled)
	{
		HandleEffect(ref _fly, enabled);
	}
	
	public void Land1 (bool enabled)
	{
		HandleEffect(ref _land1, enabled);
	}
	
	public void Land2 (bool enabled)
	{
		HandleEffect(ref _land2, enabled);
	}
	
	public void All (bool enabled)
	{
		Lift(enabled);
		Fly(enabled);
		Land1(enabled);
		Land2(enabled);
	}
	
	private void AwakeEffect(ref PrefabData prefabData)
	{
		prefabData.pool = PoolManager.instance.GetPool(gameObject.scene, prefabData.prefab);
		
		GameObject container = new GameObject("container");
		prefabData.instanceContainer = container.transform;
		prefabData.instanceContainer.SetParent(transform, false);
	}
	
	/// <summary>
	/// Enabling while an instance is held first force-returns it, so each slot holds at most one.
	/// Disabling returns the instance only if it is still under its container and, unless forced,
	/// has no DestroyAfterTime component; such an instance stays out and the slot keeps it. An
	/// instance moved elsewhere is just forgotten.
	/// </summary>
	private void HandleEffect (ref PrefabData prefabData, bool enabled, bool force = false)
	{
		if (enabled) {
			if (prefabData.instance != null) {
				HandleEffect(ref prefabData, false, true);
			}
			// Copied into locals because a ref parameter cannot be used inside the lambda.
			Transform instanceContainerTransform = prefabData.instanceContainer;
			Vector3 localPosition = prefabData.localPosition;
			Vector3 localScale = prefabData.localScale;
			prefabData.instance = prefabData.pool.TakeInstance(
				(inactiveInstance) => {
					Transform transform = inactiveInstance.transform;
					transform.SetParent(instanceContainerTransform, false);
					transform.localPosition = localPosition;
					transform.localScale = localScale;
				});
		} else {
			if (prefabData.instance == null) {
				return;
			}
			
			if (prefabData.instance.transform.parent == prefabData.instanceContainer) {
				if (force || prefabData.instance.GetComponent<DestroyAfterTime>() == null) {
					prefabData.pool.ReturnInstance(prefabData.instance);
					prefabData.instance = null;
				}
			} else {
				prefabData.instance = null;
			}
		}
	}
}
