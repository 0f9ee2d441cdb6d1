/*
 * Creates one child copy of a prefab per component, in Awake or on demand. The static helper runs
 * every instantiator under a root and collects the copies.
 */
using Extensions.UnityEngine;
using UnityEngine;

/// <summary>
/// Use when we need to instantiate a <see cref="prefab"/> at awake.
/// </summary>
public class PrefabInstantiator : MonoBehaviour
{
    public bool autoInstantiate = true;

    public GameObject prefab;

    private bool instantiated;
    private GameObject instance;

    void Awake()
    {
        if (autoInstantiate)
        {
            InstantiatePrefab();
        }
    }

    public GameObject InstantiatePrefab()
    {
        if (!instantiated)
        {
            // Set before the prefab check, so a missing prefab also marks this done and later
            // calls return null.
            instantiated = true;
            if (prefab != null)
            {
                instance = prefab.InstantiateInactive();
                instance.name = prefab.name;

                // Passing false keeps the copy's local transform values, so they become relative
                // to this object.
                instance.transform.SetParent(transform, false);

                instance.SetActive(true);

                // Removes only this component, and Unity defers that to the end of the frame. The
                // copy and the returned reference stay valid.
                Destroy(this);
            }
        }

        return instance;
    }

    /// <summary>
    /// Instantiate all prefabs managed by this instantiator.
    /// </summary>
    /// <param name="root"></param>
    /// <returns></returns>
    public static GameObject[] InstantiatePrefabsInChildren(Transform root)
    {
        // This includes root itself and, by default, skips inactive objects.
        var handlers = root.GetComponentsInChildren<PrefabInstantiator>();
        var instances = new GameObject[handlers.Length];

        int i = 0;
        foreach (var handler in handlers)
        {
            instances[i] = handler.InstantiatePrefab();
            i++;
        }

        return instances;
    }
}
