using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Extensions.UnityEngine
{
    /// <summary>
    /// Helpers for finding transforms and components below a transform. "InChildren" includes the
    /// transform itself, as the engine's GetComponentsInChildren does, and inactive children.
    /// </summary>
    public static class TransformExtensions
    {
        /// <summary>
        /// Returns every transform in the hierarchy below (and including) root whose name matches
        /// the pattern, parents before their children and children in sibling order.
        /// </summary>
        public static Transform[] FindTransformsInChildren(this Transform root, Regex pattern)
        {
            List<Transform> found = new List<Transform>();
            Collect(root, pattern, found, false);
            return found.ToArray();
        }

        /// <summary>
        /// Returns the first transform in the hierarchy below (and including) root whose name
        /// matches the pattern, or null.
        /// </summary>
        public static Transform FindInChildren(this Transform root, Regex pattern)
        {
            List<Transform> found = new List<Transform>(1);
            Collect(root, pattern, found, true);
            return found.Count > 0 ? found[0] : null;
        }

        /// <summary>
        /// Finds the child at the path ("Child/Grandchild") below root and returns its component
        /// of type T, or null when the child or the component is missing. An empty path means
        /// root itself.
        /// </summary>
        public static T FindComponent<T>(this Transform root, string path) where T : Component
        {
            if (root == null)
            {
                return null;
            }
            Transform child = string.IsNullOrEmpty(path) ? root : root.Find(path);
            return child != null ? child.GetComponent<T>() : null;
        }

        static bool Collect(Transform t, Regex pattern, List<Transform> found, bool firstOnly)
        {
            if (t == null)
            {
                return false;
            }
            if (pattern.IsMatch(t.name))
            {
                found.Add(t);
                if (firstOnly)
                {
                    return true;
                }
            }
            for (int i = 0; i < t.childCount; i++)
            {
                if (Collect(t.GetChild(i), pattern, found, firstOnly))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
