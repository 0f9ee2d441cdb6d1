/*
 * Keeps one prefab instance under a child container while this component is enabled. The instance
 * comes from the scene's pool if one was found in Awake; otherwise it is instantiated and later
 * destroyed. Subclasses adjust it in OnLoad before it activates and in OnUnload before it is
 * released.
 */
using Extensions.UnityEngine;
using UnityEngine;

public class PrefabLoader : MonoBehaviour
{
    /// <summary>
    /// This should be a prefab asset.
    /// </summary>
    public GameObject prefab;

    private Pool pool;

    private Transform container;
    private GameObject instance;

    public GameObject Instance { get { return instance; } }

    protected virtual void Awake()
    {
        // The pool is chosen once here, so a prefab assigned after Awake loads without pooling.
        if (PoolManager.instanceExists && prefab != null)
        {
            pool = PoolManager.instance.GetPool(gameObject.scene, prefab);
        }

        // Awake runs before the first OnEnable, so the container exists when Load first runs. The
        // container check covers earlier calls.
        var containerGo = new GameObject("Container");
        container = containerGo.transform;
        container.SetParent(transform, false);
    }

    private void OnEnable()
    {
        Load();
    }

    private void OnDisable()
    {
        Unload();
    }

    public void Load()
    {
        // Checking instance means repeated Load calls keep a single instance.
        if (container != null && instance == null && prefab != null)
        {
            if (pool != null)
            {
                // The pool's TakeInstance runs this initializer first and activates the instance
                // afterwards, so OnLoad sees it inactive.
                instance = pool.TakeInstance(inactiveInstance =>
                {
                    inactiveInstance.transform.SetParent(container, false);
                    OnLoad(inactiveInstance);
                });
            }
            else
            {
                instance = prefab.InstantiateInactive();
                instance.transform.SetParent(container, false);
                OnLoad(instance);

                instance.SetActive(true);
            }
        }
    }

    public void Unload()
    {
        if (instance != null)
        {
            // OnUnload runs while the instance is still active, before it is pooled or destroyed.
            OnUnload(instance);
            if (pool != null)
            {
                pool.ReturnInstance(instance);
            }
            else
            {
                Destroy(instance);
            }

            // Cleared so a later Load takes or creates a fresh instance.
            instance = null;
        }
    }

    protected virtual void OnLoad(GameObject inactiveInstance)
    {
    }

    protected virtual void OnUnload(GameObject activeInstance)
    {
    }
}
