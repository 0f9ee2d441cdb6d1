/*
 * Holds one Pool per prefab for a single scene and creates pools on first request. Each pool
 * parents its instances under a per-prefab child of a root object moved into that scene. Those
 * instances are then unloaded with the scene. GetPool creates on demand, while TryGetPool only
 * reads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

public class ScenePoolManager
{
    private Transform poolContainer;

    private const string POOL_CONTAINER_NAME_PREFIX = "Pools_";

    private Dictionary<GameObject, Pool> scenePoolsDict = new Dictionary<GameObject, Pool>();

    public ScenePoolManager(Scene scene)
    {
        this.scene = scene;

        poolContainer = new GameObject(POOL_CONTAINER_NAME_PREFIX + scene.name).transform;
        // A new GameObject lands in the active scene, so this move ties the container to the scene
        // this manager serves.
        SceneManager.MoveGameObjectToScene(poolContainer.gameObject, scene);

        poolContainer.gameObject.AddComponent<SaveLoadUniqueSearchContainer>();
    }

    public Scene scene { get; private set; }

    /// <summary>
    /// Get a pool for the given prefab. When one doesn't exist, we create it automatically.
    /// </summary>
    /// <param name="prefab">Prefab to use as key.</param>
    /// <returns></returns>
    public Pool GetPool(GameObject prefab)
    {
        Pool pool;
        // Prefab references are the keys, so two prefab assets with the same name get separate
        // pools.
        if (prefab != null && TryGetPool(prefab, out pool))
        {
            return pool;
        }

        pool = CreatePool(prefab);
        // The key is the same reference passed in, so the next GetPool for this prefab finds this
        // pool.
        scenePoolsDict.Add(pool.prefab, pool);

        return pool;
    }

    /// <summary>
    /// Gets the pool for the specified prefab.
    /// </summary>
    /// <param name="prefab"></param>
    /// <param name="pool"></param>
    /// <returns></returns>
    public bool TryGetPool(GameObject prefab, out Pool pool)
    {
        if (prefab != null)
        {
            return scenePoolsDict.TryGetValue(prefab, out pool);
        }

        pool = null;
        return false;
    }

    private Pool CreatePool(GameObject prefab, int startSize = 0)
    {
        if (prefab != null)
        {
            Transform container = null;
            // Iterating a Transform visits its direct children. Matching by name reuses an
            // existing child, so same-named prefabs share one container.
            foreach (Transform t in poolContainer)
            {
                if (t.name == prefab.name)
                {
                    container = t;
                    break;
                }
            }

            if (container == null)
            {
                container = new GameObject(prefab.name).transform;
                container.SetParent(poolContainer, false);
            }

            // Start size is zero, so instances are created only as they are taken.
            return new Pool(prefab, startSize, container);
        }

        return null;
    }
}
