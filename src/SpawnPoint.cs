/*
 * Creates instances of its prefab at its own position and rotation. It takes them from a pool when
 * a PoolManager exists and holds a pool for this scene and prefab, and otherwise instantiates a
 * copy. An optional initializer runs on each new instance, and then the spawned event reports the
 * spawn point and the instance.
 */
using UnityEngine;
using System;
using Extensions.UnityEngine;

public class SpawnPoint : MonoBehaviour
{
    public event Action<SpawnPoint, GameObject> spawned;

    public GameObject prefab;

    private PoolManager poolManager;

    public const float GIZMO_SPHERE_RADIUS = 3f;

    private void Awake()
    {
        // Looked up once; if no PoolManager is found at this point, every spawn instantiates a
        // copy.
        poolManager = PoolManager.tryInstance;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(transform.position, GIZMO_SPHERE_RADIUS);
    }

    public GameObject Spawn(Action<GameObject> initializer = null)
    {
        var instance = Instantiate(prefab, initializer);
        if (spawned != null) {
            spawned(this, instance);
        }
        return instance;
    }

    protected virtual GameObject Instantiate(GameObject prefab, Action<GameObject> initializer = null)
    {
        GameObject instance;
        Pool pool = null;

        if (poolManager != null) {
            poolManager.TryGetPool(gameObject.scene, prefab, out pool);
        }

        if (pool != null) {
            instance = pool.TakeInstance(inactiveInstance => {
                // Pooled instances are moved to this spawn point's pose before the caller's
                // initializer runs.
                inactiveInstance.transform.position = transform.position;
                inactiveInstance.transform.rotation = transform.rotation;
                if (initializer != null) {
                    initializer(inactiveInstance);
                }
            });
        }
        else {
            // Deactivating the prefab makes the clone start inactive, so its Awake and OnEnable
            // wait until the initializer has run and SetActive(true) is called. The prefab's own
            // active state is restored straight after.
            var prefabActive = prefab.activeSelf;
            prefab.SetActive(false);
            instance = ObjectExtensions.InstantiateWithSameName<GameObject>(prefab, transform.position, transform.rotation);
            prefab.SetActive(prefabActive);
            if (initializer != null) {
                initializer(instance);
            }
            instance.SetActive(true);
        }

        return instance;
    }
}
