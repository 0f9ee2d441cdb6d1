using System;
using System.Collections.Generic;
using Extensions.UnityEngine;
using UnityEngine;

/// <summary>
/// Keeps inactive instances of one prefab on a stack. Only instances handed back through
/// ReturnInstance are reused.
/// </summary>
public class Pool
{
    private GameObject _prefab;

    private Transform instanceContainer;
    private Stack<GameObject> instancePool;

    public Pool(GameObject prefab, int startSize = 0, Transform instanceContainer = null)
    {
        if (startSize < 0)
        {
            startSize = 0;
        }
        // Must be set before the prewarm loop, because CreateInstance reads it.
        this.prefab = prefab;
        instancePool = new Stack<GameObject>(startSize);
        this.instanceContainer = instanceContainer;

        for (int i = 0; i < startSize; i++)
        {
            var instance = CreateInstance();
            instancePool.Push(instance);
        }
    }

    public string name { get { return prefab != null ? prefab.name : null; } }

    public GameObject prefab
    {
        get { return _prefab; }
        private set { _prefab = value; }
    }

    /// <summary>
    /// Instantiate this <see cref="Pool"/>'s <see cref="prefab"/> into an inactive <see cref="GameObject"/>, or reuse an existing instance from the <see cref="Pool"/>.
    /// </summary>
    public GameObject TakeInactiveInstance()
    {
        // A popped instance stays inactive and under whatever parent it had. Callers must activate
        // it.
        GameObject instance;
        if (instancePool.Count > 0)
        {
            instance = instancePool.Pop();
        }
        else
        {
            instance = CreateInstance();
        }
        return instance;
    }

    /// <summary>
    /// Instantiate an instance from the <see cref="Pool"/>.
    /// </summary>
    /// <returns></returns>
    public GameObject TakeInstance()
    {
        // The empty initializer leaves the transform as it was when the instance was returned or
        // created.
        return TakeInstance(instance => { });
    }

    /// <summary>
    /// Instantiate an instance from the <see cref="Pool"/> with a specified position and orientation.
    /// </summary>
    /// <param name="position">World space position the <see cref="GameObject"/> will be instantiated with.</param>
    /// <param name="rotation">World space rotation the <see cref="GameObject"/> will be instantiated with.</param>
    /// <returns>A <see cref="GameObject"/> from this <see cref="Pool"/>.</returns>
    public GameObject TakeInstance(Vector3 position, Quaternion rotation)
    {
        return TakeInstance(instance =>
        {
            instance.transform.position = position;
            instance.transform.rotation = rotation;
        });
    }

    /// <summary>
    /// Instantiate an instance from the <see cref="Pool"/>.
    /// </summary>
    /// <param name="initializer">A method to use to set up initial information in regards to transformation relative to the parent or anything else the initializer so chooses.</param>
    /// <returns>A <see cref="GameObject"/> from this <see cref="Pool"/>.</returns>
    public GameObject TakeInstance(Action<GameObject> initializer)
    {
        var instance = TakeInactiveInstance();
        // Runs while the instance is still inactive, so the instance's own OnEnable sees the
        // values set here.
        initializer(instance);
        instance.SetActive(true);
        return instance;
    }

    /// <summary>
    /// Returns the specified instance to the pool.
    /// </summary>
    /// <param name="instance">Instance to return to the pool.</param>
    public void ReturnInstance(GameObject instance)
    {
        instance.SetActive(false);
        instancePool.Push(instance);
        if (instanceContainer != null)
        {
            // Passing false keeps local position, rotation and scale, so the world pose follows
            // the container.
            instance.transform.SetParent(instanceContainer, false);
        }
    }

    /// <summary>
    /// Destroy all instances associated with this pool.
    /// </summary>
    public void DestroyAllInstances()
    {
        // Only instances sitting in the pool are destroyed. Instances currently handed out are not
        // touched.
        while (instancePool.Count > 0)
        {
            var instance = instancePool.Pop();
            UnityEngine.Object.Destroy(instance);
        }
    }

    private GameObject CreateInstance()
    {
        // The prefab is switched off around the copy so the clone starts inactive, and its
        // OnEnable waits until it is taken. The prefab's own state is then restored.
        bool oldPrefabActiveState = prefab.activeSelf;
        prefab.SetActive(false);
        var instance = prefab.InstantiateWithSameName();
        prefab.SetActive(oldPrefabActiveState);
        
        if (instanceContainer != null)
        {
            instance.transform.SetParent(instanceContainer, false);
        }

        // A PooledMonoBehaviour already on the prefab is reused rather than added twice.
        PooledMonoBehaviour pooledBehaviour = instance.GetComponent<PooledMonoBehaviour>();
        if (pooledBehaviour == null)
        {
            pooledBehaviour = instance.AddComponent<PooledMonoBehaviour>();
        }
        // From now on, PooledMonoBehaviour.Destroy on this instance returns it to this pool.
        pooledBehaviour.destroyFunction = ReturnInstance;

        return instance;
    }
}
