using UnityEngine;
using UnityObject = UnityEngine.Object;

namespace Extensions.UnityEngine
{
    /// <summary>
    /// Helpers for engine objects and for interface references that may hold them.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Null check that also knows the engine's objects: a destroyed object, held through an
        /// interface or a type parameter, compares unequal to null there although the engine
        /// treats it as gone. Returns true for null and for such destroyed objects.
        /// </summary>
        public static bool IsNull<T>(this T obj)
        {
            object o = obj;
            if (o == null)
            {
                return true;
            }
            UnityObject unityObject = o as UnityObject;
            if ((object)unityObject != null)
            {
                // The engine's equality treats a destroyed object as null.
                return unityObject == null;
            }
            return false;
        }

        /// <summary>
        /// Instantiates the original and gives the copy the original's name (without the "(Clone)"
        /// suffix).
        /// </summary>
        public static T InstantiateWithSameName<T>(this T original) where T : UnityObject
        {
            return InstantiateWithName(original, original.name);
        }

        /// <summary>
        /// Instantiates the original at a position and rotation and gives the copy the original's
        /// name.
        /// </summary>
        public static T InstantiateWithSameName<T>(this T original, Vector3 position, Quaternion rotation) where T : UnityObject
        {
            return InstantiateWithName(original, original.name, position, rotation);
        }

        /// <summary>
        /// Instantiates the original and names the copy.
        /// </summary>
        public static T InstantiateWithName<T>(this T original, string name) where T : UnityObject
        {
            T instance = UnityObject.Instantiate(original);
            SetName(instance, name);
            return instance;
        }

        /// <summary>
        /// Instantiates the original at a position and rotation and names the copy.
        /// </summary>
        public static T InstantiateWithName<T>(this T original, string name, Vector3 position, Quaternion rotation) where T : UnityObject
        {
            T instance = UnityObject.Instantiate(original, position, rotation);
            SetName(instance, name);
            return instance;
        }

        /// <summary>
        /// Names an instance; a component's name is its game object's name.
        /// </summary>
        static void SetName(UnityObject instance, string name)
        {
            Component component = instance as Component;
            if (component != null)
            {
                component.gameObject.name = name;
            }
            else if (instance != null)
            {
                instance.name = name;
            }
        }
    }
}
