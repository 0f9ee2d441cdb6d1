/*
 * Deactivates a target object at start and keeps it active only while a renderer on this object is
 * visible to some camera; it deactivates the target again once no camera sees it.
 */
using UnityEngine;

public class GameObjectVisibilityToggler : MonoBehaviour
{
    public GameObject targetGameObject;

    void Start()
    {
        if (targetGameObject != null)
        {
            targetGameObject.SetActive(false);
        }
    }
    public void OnBecameVisible()
    {
        if (targetGameObject == null)
        {
            return;
        }

        targetGameObject.SetActive(true);
    }

    public void OnBecameInvisible()
    {
        if (targetGameObject == null)
        {
            return;
        }

        targetGameObject.SetActive(false);
    }
}
