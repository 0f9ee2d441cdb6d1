/*
 * Gives each derived type a single scene instance, located by tag. Static fields belong to each
 * closed generic type, so every TSingleton has its own cached instance and awaked flag. Lookups
 * return the cached reference, or search for a component with the tag and run AwakeSingleton on it
 * once. A component whose own Awake finds a different instance destroys itself. OnDestroy of the
 * current instance clears the cache, so the next lookup searches the scene again.
 */
using UnityEngine;
using Extensions.UnityEngine;

public abstract class SingletonMonoBehaviour<TSingleton> : MonoBehaviour
where TSingleton : SingletonMonoBehaviour<TSingleton>
{
    private static bool awaked = false;
    private static TSingleton singleton = null;

    protected static TSingleton Instance(string tag)
    {
        if (!singleton.IsNull()) {
            return singleton;
        }

        FindInstance(tag);

        return singleton;
    }

    protected static TSingleton TryInstance(string tag)
    {
        if (!singleton.IsNull()) {
            return singleton;
        }

        FindInstance(tag);

        return singleton;
    }

    protected static bool InstanceExists(string tag)
    {
        return !TryInstance(tag).IsNull();
    }

    protected void Awake()
    {
        // Uses this GameObject's own tag. If nothing is cached yet, the search may find and
        // initialise this very component. Otherwise this component is not the instance and removes
        // itself.
        if (IsValidSingleton(tag)) {
            AwakeInstance();
        }
        else {
            enabled = false;
            Destroy(this);
        }
    }

    /// <summary>
    /// Destroying the instance clears the static reference, so the next lookup searches the
    /// scene again.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (ReferenceEquals(singleton, this)) {
            ResetInstance();
        }
    }

    protected abstract void AwakeSingleton();

    private void AwakeInstance()
    {
        // Either a lookup or Unity's Awake can reach an instance first, in either order, so this
        // flag keeps AwakeSingleton from running twice.
        if (!awaked) {
            awaked = true;
            AwakeSingleton();
        }
    }

    private static void FindInstance(string tag)
    {
        if (singleton.IsNull()) {

            singleton = GameObjectExtensions.FindComponentWithTag<TSingleton>(tag);
            if (!singleton.IsNull()) {
                singleton.AwakeInstance();
            }
            else {
                singleton = null;
            }
        }
    }

    private void ResetInstance()
    {
        singleton = null;
        awaked = false;
    }

    private bool IsValidSingleton(string tag)
    {
        return (TryInstance(tag) == this);
    }
}
