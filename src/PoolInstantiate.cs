using Extensions.UnityEngine;
using UnityEngine;

/// <summary>
/// When this <see cref="GameObject"/> is activated, take a <see cref="GameObject"/> instance from the source <see cref="prefab"/>'s pool instance.
/// When the <see cref="Pool"/> does not exist, just instantiate an instance from the <see cref="prefab"/>.
/// </summary>
public class PoolInstantiate : MonoBehaviour
{
    /// <summary>
    /// This should be a prefab asset.
    /// </summary>
    public GameObject prefab;

    private Pool pool;

    private GameObject container;

    private GameObject instance;

    private void Awake()
    {
        // Created in Awake so it exists before the first OnEnable.
        container = new GameObject("InstanceContainer");
        container.transform.SetParent(transform, false);

        var poolManager = PoolManager.tryInstance;
        if (poolManager != null)
        {
            pool = poolManager.GetPool(gameObject.scene, prefab);
        }
    }

    /// <summary>
    /// Each enable takes one instance, and OnDisable gives it back, so this component holds at most
    /// one at a time.
    /// </summary>
    private void OnEnable()
    {
        if (pool != null)
        {
            instance = pool.TakeInstance(Initializer);
        }
        else
        {
            // Same inactive-clone step as Pool.CreateInstance, so Initializer runs before the
            // clone's OnEnable.
            bool oldPrefabActiveState = prefab.activeSelf;
            prefab.SetActive(false);
            instance = prefab.InstantiateWithSameName();
            prefab.SetActive(oldPrefabActiveState);

            Initializer(instance);

            instance.SetActive(true);
        }
    }

    private void OnDisable()
    {
        if (instance != null)
        {
            if (pool != null)
            {
                pool.ReturnInstance(instance);
            }
            else
            {
                Destroy(instance);
            }
            instance = null;
        }
    }

    /// <summary>
    /// Local position and rotation are reset after parenting, so the instance sits at the
    /// container's origin.
    /// </summary>
    private void Initializer(GameObject instance)
    {
        instance.transform.SetParent(container.transform);
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
    }
}
