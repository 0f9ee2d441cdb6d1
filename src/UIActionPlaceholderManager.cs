/*
 * Keeps a pointer-following placeholder with a child "ActionEffect" holder, and parks one inactive
 * instance of each registered effect prefab under that holder. SetPosition moves the whole
 * placeholder and SetActive toggles it. SetAction switches which parked instance is visible, and
 * SpawnClickAction takes a pooled one-shot effect at the placeholder's pose. An effect must be
 * added with AddAction before SetAction can show it.
 */
using Extensions.UnityEngine;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIActionPlaceholderManager
{
    GameObject clickActionPlaceholder;
    GameObject actionPlaceholder;
    /// <summary>
    /// Maps each registered prefab to its single parked instance; because it is keyed by prefab,
    /// AddAction ignores a prefab that is already present.
    /// </summary>
    Dictionary<GameObject, GameObject> actions = new Dictionary<GameObject, GameObject>();
    /// <summary>
    /// Records the last requested prefab even when it had no instance, while activeAction holds the
    /// instance actually shown, or null.
    /// </summary>
    GameObject activeActionPrefab;
    GameObject activeAction;

    public UIActionPlaceholderManager(GameObject pointerAction)
    {
        clickActionPlaceholder = pointerAction;
        actionPlaceholder = new GameObject("ActionEffect");
        // Passing worldPositionStays false keeps the holder at the placeholder's origin, so
        // SetActionOffset acts as a pure local offset.
        actionPlaceholder.transform.SetParent(clickActionPlaceholder.transform, false);
    }

    /// <summary>
    /// Builds a new placeholder under the same parent as other's and copies its prefab-to-instance
    /// map, so both managers look up the same parked instances.
    /// </summary>
    public UIActionPlaceholderManager(UIActionPlaceholderManager other)
    {
        clickActionPlaceholder = new GameObject(other.clickActionPlaceholder.name);
        clickActionPlaceholder.transform.SetParent(other.clickActionPlaceholder.transform.parent);
        actionPlaceholder = new GameObject("ActionEffect");
        actionPlaceholder.transform.SetParent(clickActionPlaceholder.transform, false);
        SetActionOffset(other.clickActionPlaceholder.transform.position - other.clickActionPlaceholder.transform.position);
        actions = other.actions.ToDictionary(p => p.Key, p => p.Value);
    }

    public void SetActive(bool active)
    {
        clickActionPlaceholder.SetActive(active);
    }

    public void SetPosition(Vector3 position)
    {
        clickActionPlaceholder.transform.position = position;
    }

    public void SetActionOffset(Vector3 localOffset)
    {
        actionPlaceholder.transform.localPosition = localOffset;
    }

    public void AddAction(GameObject actionPrefab)
    {
        if (actionPrefab != null && !actions.ContainsKey(actionPrefab))
        {
            GameObject instance = actionPrefab.InstantiateInactive();
            if (instance != null)
            {
                // The instance is parented without keeping its world pose, so it sits at the
                // holder plus its own local transform.
                instance.transform.SetParent(actionPlaceholder.transform, false);
                actions.Add(actionPrefab, instance);
            }
        }
    }

    /// <summary>
    /// Hides the current instance and shows the one for the new prefab; null or an unregistered
    /// prefab leaves nothing shown. Work happens only for a differing prefab, so repeating a prefab
    /// that was added after it was first requested shows nothing until another prefab is set in
    /// between.
    /// </summary>
    public void SetAction(GameObject actionPrefab)
    {
        if (actionPrefab != activeActionPrefab)
        {
            if (activeAction != null)
            {
                activeAction.SetActive(false);
            }
            activeActionPrefab = actionPrefab;
            if (actionPrefab != null)
            {
                if (actions.TryGetValue(actionPrefab, out activeAction))
                {
                    activeAction.SetActive(true);
                } else
                {
                    activeAction = null;
                }
            } else
            {
                activeAction = null;
            }
        }
    }

    public void SpawnClickAction(PooledMonoBehaviour clickActionPrefab)
    {
        if (clickActionPrefab != null)
        {
            // With no pool manager, nothing is spawned.
            if (PoolManager.instanceExists)
            {
                Pool pool = PoolManager.instance.GetPool(clickActionPlaceholder.scene, clickActionPrefab.gameObject);
                // The callback places the pooled instance at the placeholder's current world
                // position and rotation.
                pool.TakeInstance(inactiveInstance =>
                {
                    inactiveInstance.transform.position = clickActionPlaceholder.transform.position;
                    inactiveInstance.transform.rotation = clickActionPlaceholder.transform.rotation;
                });
            }
        }
    }
}
