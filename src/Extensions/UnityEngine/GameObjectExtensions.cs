using UnityEngine;
using UnityObject = UnityEngine.Object;

namespace Extensions.UnityEngine
{
    /// <summary>
    /// Helpers for game objects: inactive instantiation and finding by tag.
    /// </summary>
    public static class GameObjectExtensions
    {
        /// <summary>
        /// Instantiates a prefab so that the copy starts inactive: it gets no Awake or OnEnable
        /// until the caller activates it. The prefab's own active state is left as it was.
        /// </summary>
        public static GameObject InstantiateInactive(this GameObject prefab)
        {
            return InstantiateInactive(prefab, null, false, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// Instantiates a prefab inactive and gives the copy the prefab's name.
        /// </summary>
        public static GameObject InstantiateInactiveWithSameName(this GameObject prefab)
        {
            return InstantiateInactive(prefab, prefab.name, false, Vector3.zero, Quaternion.identity);
        }

        /// <summary>
        /// Instantiates a prefab inactive at a position and rotation and gives the copy the
        /// prefab's name.
        /// </summary>
        public static GameObject InstantiateInactiveWithSameName(this GameObject prefab, Vector3 position, Quaternion rotation)
        {
            return InstantiateInactive(prefab, prefab.name, true, position, rotation);
        }

        /// <summary>
        /// Instantiates the game object of a prefab component inactive and returns the copy's
        /// component.
        /// </summary>
        public static T InstantiateInactive<T>(this T prefab) where T : Component
        {
            GameObject instance = InstantiateInactive(prefab.gameObject, null, false, Vector3.zero, Quaternion.identity);
            return instance.GetComponent<T>();
        }

        /// <summary>
        /// Finds the game object with the tag and returns its component of type T, or null.
        /// </summary>
        public static T FindComponentWithTag<T>(string tag) where T : Component
        {
            GameObject go = GameObject.FindWithTag(tag);
            return go != null ? go.GetComponent<T>() : null;
        }

        /// <summary>
        /// Returns the game object itself or its nearest parent that has the tag, or null.
        /// </summary>
        public static GameObject FindWithTagInParent(this GameObject go, string tag)
        {
            Transform t = go != null ? go.transform : null;
            while (t != null)
            {
                if (t.gameObject.CompareTag(tag))
                {
                    return t.gameObject;
                }
                t = t.parent;
            }
            return null;
        }

        static GameObject InstantiateInactive(GameObject prefab, string name, bool placed, Vector3 position, Quaternion rotation)
        {
            // The copy takes the prefab's active state, so the prefab is made inactive for the
            // moment of copying.
            bool wasActive = prefab.activeSelf;
            if (wasActive)
            {
                prefab.SetActive(false);
            }
            GameObject instance;
            try
            {
                instance = placed ? UnityObject.Instantiate(prefab, position, rotation) : UnityObject.Instantiate(prefab);
            }
            finally
            {
                if (wasActive)
                {
                    prefab.SetActive(true);
                }
            }
            if (name != null)
            {
                instance.name = name;
            }
            return instance;
        }
    }
}
