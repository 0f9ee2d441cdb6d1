/*
 * Places a new copy of a prefab at this object's position each time it is enabled or Spawn is
 * called, optionally copying rotation and world scale. No reference to the copies is kept, so they
 * are never returned or destroyed here. Subclasses adjust each inactive copy in OnSpawn.
 */
using Extensions.UnityEngine;
using UnityEngine;

public class PrefabSpawner : MonoBehaviour
{
    [SerializeField]
    private GameObject prefab;

    [SerializeField]
    private bool useRotation = true;

    [SerializeField]
    private bool useScale = false;

    private Pool pool;

    protected virtual void Awake()
    {
        // A prefab assigned after Awake spawns without pooling.
        if (PoolManager.instanceExists && prefab != null)
        {
            pool = PoolManager.instance.GetPool(gameObject.scene, prefab);
        }
    }

    private void OnEnable()
    {
        Spawn();
    }

    public void Spawn()
    {
        if (prefab != null)
        {
            if (pool != null)
            {
                // The copy is not reparented, so a pooled one stays under its pool container and
                // only its world pose is set.
                pool.TakeInstance(inactiveInstance =>
                {
                    inactiveInstance.transform.position = transform.position;
                    if (useRotation)
                    {
                        inactiveInstance.transform.rotation = transform.rotation;
                    }
                    if (useScale)
                    {
                        // World scale is written as local scale. The two match only when the
                        // copy's parent is unscaled, for example scale (2,2,2) under a parent of
                        // (2,2,2) gives (4,4,4).
                        inactiveInstance.transform.localScale = transform.lossyScale;
                    }
                    OnSpawn(inactiveInstance);
                });
            }
            else
            {
                var inactiveInstance = prefab.InstantiateInactive();
                inactiveInstance.transform.position = transform.position;
                if (useRotation)
                {
                    inactiveInstance.transform.rotation = transform.rotation;
                }
                if (useScale)
                {
                    inactiveInstance.transform.localScale = transform.lossyScale;
                }
                OnSpawn(inactiveInstance);

                // Activated only after OnSpawn, the same order as the pooled path, where
                // TakeInstance activates after the initializer.
                inactiveInstance.SetActive(true);
            }
        }
    }

    protected virtual void OnSpawn(GameObject inactiveInstance)
    {
    }
}
