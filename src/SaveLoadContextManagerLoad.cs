using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loading half of the context manager: finds the saved objects again in the loaded scenes (or has
/// the prefab instances among them made again) before the connection passes of
/// ConnectObjectsToLoad run, and fills reference fields for them.
/// </summary>
public partial class SaveLoadContextManager
{
    private const BindingFlags FIELD_BINDING_FLAGS = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;

    /// <summary>
    /// Transforms of the saved game objects already found, by saved location path.
    /// </summary>
    Dictionary<string, Transform> _locatedPaths = new Dictionary<string, Transform>();
    /// <summary>
    /// Instances made for saved prefab objects, by the saved location path of the prefab object
    /// (objects saved below it are found inside the instance).
    /// </summary>
    Dictionary<string, Transform> _instancePaths = new Dictionary<string, Transform>();
    /// <summary>
    /// Instances made for saved prefab objects, by parent path, sibling index and name of the
    /// prefab object (other components saved on it are found on the instance).
    /// </summary>
    Dictionary<string, Transform> _instanceKeys = new Dictionary<string, Transform>();
    /// <summary>
    /// The ISaveLoadInstantiator components of the loaded scenes, found at the first prefab
    /// instance of a load.
    /// </summary>
    List<MonoBehaviour> _instantiators;

    /// <summary>
    /// Finds the game object of every component saved in a scene, and makes the saved prefab
    /// instances again through an ISaveLoadInstantiator. Each container found gets its component
    /// in the reference list and the game object as its ObjectParentIDX; the connection passes
    /// disable the component containers left without one.
    /// </summary>
    void LocateObjectsToLoad()
    {
        _locatedPaths.Clear();
        _instancePaths.Clear();
        _instanceKeys.Clear();
        _instantiators = null;
        _SceneDictionary.Clear();
        CheckDuplicateRoots();
        // An object placed in a scene from a prefab the save makes again (an ISaveLoad whose prefab loads by its
        // name) is the save's to make: one the save holds comes back below, one it lacks stays gone.
        foreach (MonoBehaviour placed in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (placed != null && placed is ISaveLoad && Resources.Load(placed.name) is GameObject)
            {
                UnityEngine.Object.DestroyImmediate(placed.gameObject);
            }
        }
        // Instances are made in their saved scenes; the active scene is put back afterwards.
        Scene activeScene = SceneManager.GetActiveScene();

        // Prefab instances first, so that the components saved on them and below them are looked
        // for in the new instances.
        for (int i = 0; i < _ObjectList.Count; i++)
        {
            OC oc = _ObjectList[i];
            oc.ObjectParentIDX = -1;
            if (!oc.IsPrefab || !IsPlacedComponent(oc) || oc.SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip)
            {
                continue;
            }
            string key = GetSavedObjectKey(oc);
            Transform instance;
            if (!_instanceKeys.TryGetValue(key, out instance))
            {
                GameObject go = InstantiatePrefabToLoad(i, oc);
                if (go == null)
                {
                    SLM.LogError(string.Format("REFERENCE OBJECT MISSING. No instance could be made of prefab: {0}/{1}", oc.ObjectID, oc.PrefabName));
                    oc.SkipOnLoad = OC.EOCSkipOnLoad.SkipOnLoadDisable;
                    continue;
                }
                instance = go.transform;
                _instanceKeys[key] = instance;
                string path = GetSavedObjectPath(oc);
                if (path != null)
                {
                    _instancePaths[path] = instance;
                }
                ApplyPrefabState(oc, instance);
            }
            ConnectLocatedObject(i, oc, instance.gameObject);
        }
        if (activeScene.IsValid())
        {
            SceneManager.SetActiveScene(activeScene);
        }

        // Then the components saved in place in the scenes.
        for (int i = 0; i < _ObjectList.Count; i++)
        {
            OC oc = _ObjectList[i];
            if (oc.IsPrefab || !IsPlacedComponent(oc))
            {
                continue;
            }
            Transform t = FindSavedObject(oc);
            if (t == null)
            {
                if (oc.SkipOnLoad == OC.EOCSkipOnLoad.DoNotSkip)
                {
                    SLM.LogWarning(string.Format("Saved object not found in the loaded scenes: {0}{1}/{2}", oc.LocationID >= 0 ? GetLocationFromID(oc.LocationID) : string.Empty, oc.ObjectID, oc.ComponentName));
                }
                continue;
            }
            ConnectLocatedObject(i, oc, t.gameObject);
        }
    }

    /// <summary>
    /// A container of a component saved with its place in a scene (not a referenced value).
    /// </summary>
    static bool IsPlacedComponent(OC oc)
    {
        return oc.LocationID != -2 && oc.ObjectType != null && typeof(Component).IsAssignableFrom(oc.ObjectType);
    }

    /// <summary>
    /// A container component (SaveLoadContainer, SaveLoadUniqueSearchContainer) is saved with its
    /// own path as its location.
    /// </summary>
    static bool IsLocationContainer(OC oc)
    {
        return oc.ObjectType == typeof(SaveLoadContainer) || oc.ObjectType == typeof(SaveLoadUniqueSearchContainer);
    }

    /// <summary>
    /// Registers the game object a container was found on and the container's component in it.
    /// </summary>
    void ConnectLocatedObject(int index, OC oc, GameObject go)
    {
        _SavedObjectsReferenceList.Add(go);
        oc.ObjectParentIDX = _SavedObjectsReferenceList.Count - 1;
        _SavedObjectsReferenceList[index] = FindSavedComponent(go, oc);
    }

    /// <summary>
    /// The component of the container's type on the game object: the one at the saved component
    /// index when it has that type, else the first of that type, else a new one.
    /// </summary>
    object FindSavedComponent(GameObject go, OC oc)
    {
        Component[] components = go.GetComponents(typeof(Component));
        if (oc.ComponentIDX >= 0 && oc.ComponentIDX < components.Length && components[oc.ComponentIDX] != null
            && components[oc.ComponentIDX].GetType() == oc.ObjectType)
        {
            return components[oc.ComponentIDX];
        }
        for (int i = 0; i < components.Length; i++)
        {
            if (components[i] != null && components[i].GetType() == oc.ObjectType)
            {
                return components[i];
            }
        }
        return SaveLoadManager.GetSaveAndLoadMonoInterface(go, oc.ObjectType);
    }

    /// <summary>
    /// Makes the game object for a saved prefab object: the ISaveLoadInstantiator above its saved
    /// place (or any in the loaded scenes) is asked first, with ObjectData set to the container;
    /// without one, the resource of the prefab's name is instantiated at the saved place.
    /// </summary>
    GameObject InstantiatePrefabToLoad(int index, OC oc)
    {
        _loadPrefabIndex = index;
        Transform parent = oc.LocationID >= 0 ? ResolveLocation(_locationList[oc.LocationID], oc.SceneID) : null;
        Scene scene = GetSceneFromID(oc.SceneID);
        if (scene.IsValid())
        {
            SceneManager.SetActiveScene(scene);
        }

        GameObject go = null;
        ISaveLoadInstantiator instantiator = FindInstantiator(parent, scene);
        if (instantiator != null)
        {
            go = instantiator.LoadGameInstantiator(this);
        }
        if (go == null)
        {
            GameObject prefab = Resources.Load(oc.PrefabName) as GameObject;
            if (prefab != null)
            {
                go = UnityEngine.Object.Instantiate(prefab, parent);
                go.name = oc.ObjectID;
            }
        }
        return go;
    }

    /// <summary>
    /// The instantiator on or above the parent, else the first one in the object's scene, else the
    /// first one anywhere; null when there is none.
    /// </summary>
    ISaveLoadInstantiator FindInstantiator(Transform parent, Scene scene)
    {
        if (parent != null)
        {
            ISaveLoadInstantiator above = parent.GetComponentInParent<ISaveLoadInstantiator>();
            if (above != null)
            {
                return above;
            }
        }
        if (_instantiators == null)
        {
            // Looked up once a load: the instantiators are part of the scenes, not of the save.
            _instantiators = new List<MonoBehaviour>();
            MonoBehaviour[] behaviours = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>();
            for (int i = 0; i < behaviours.Length; i++)
            {
                if (behaviours[i] is ISaveLoadInstantiator)
                {
                    _instantiators.Add(behaviours[i]);
                }
            }
        }
        ISaveLoadInstantiator anywhere = null;
        for (int i = 0; i < _instantiators.Count; i++)
        {
            if (_instantiators[i] == null)
            {
                continue;
            }
            if (scene.IsValid() && _instantiators[i].gameObject.scene == scene)
            {
                return (ISaveLoadInstantiator)_instantiators[i];
            }
            if (anywhere == null)
            {
                anywhere = (ISaveLoadInstantiator)_instantiators[i];
            }
        }
        return anywhere;
    }

    /// <summary>
    /// Puts a new prefab instance where it was saved: its saved parent when the instantiator left
    /// it at the root, the saved local position, rotation and scale, and (with autoSet) the saved
    /// active state.
    /// </summary>
    void ApplyPrefabState(OC oc, Transform instance)
    {
        if (instance.parent == null && oc.LocationID >= 0)
        {
            Transform parent = ResolveLocation(_locationList[oc.LocationID], oc.SceneID);
            if (parent != null)
            {
                instance.SetParent(parent, false);
            }
        }
        instance.localPosition = oc.PrefabLocalPosition;
        instance.localEulerAngles = oc.PrefabLocalRotation;
        instance.localScale = oc.PrefabLocalScale;
        if (oc.AutoSetEnabled && instance.gameObject.activeSelf != oc.IsPrefabActive)
        {
            instance.gameObject.SetActive(oc.IsPrefabActive);
        }
    }

    /// <summary>
    /// Key of a saved game object: its parent's location path, its sibling index and its name.
    /// </summary>
    string GetSavedObjectKey(OC oc)
    {
        string parentPath = oc.LocationID >= 0 ? _locationList[oc.LocationID] : string.Empty;
        return string.Format("{0}|{1}|{2}|{3}", oc.SceneID, parentPath, oc.SiblingIDX, oc.ObjectID);
    }

    /// <summary>
    /// Saved location path of the game object itself ("nameID~sibling/..."), or null when its name
    /// is not in the location list (nothing was saved below it).
    /// </summary>
    string GetSavedObjectPath(OC oc)
    {
        if (IsLocationContainer(oc))
        {
            return oc.LocationID >= 0 ? _locationList[oc.LocationID] : null;
        }
        int nameID = _locationList.IndexOf(oc.ObjectID);
        if (nameID < 0)
        {
            return null;
        }
        string segment = string.Format("{0}~{1}", nameID, oc.SiblingIDX);
        return oc.LocationID >= 0 ? _locationList[oc.LocationID] + "/" + segment : segment;
    }

    /// <summary>
    /// The game object a saved component was on, found in the loaded scenes (or in an instance
    /// made for a saved prefab object): by name and sibling index, or by name alone when the
    /// siblings have moved.
    /// </summary>
    Transform FindSavedObject(OC oc)
    {
        if (IsLocationContainer(oc))
        {
            return oc.LocationID >= 0 ? ResolveLocation(_locationList[oc.LocationID], oc.SceneID) : null;
        }
        Transform instance;
        if (_instanceKeys.TryGetValue(GetSavedObjectKey(oc), out instance))
        {
            return instance;
        }
        if (oc.LocationID < 0)
        {
            return FindRoot(oc.SceneID, oc.ObjectID, oc.SiblingIDX);
        }
        Transform parent = ResolveLocation(_locationList[oc.LocationID], oc.SceneID);
        return parent != null ? FindChild(parent, oc.ObjectID, oc.SiblingIDX) : null;
    }

    /// <summary>
    /// Follows a saved location path ("nameID~sibling/nameID~sibling/...") from a root of the
    /// scene, or from an instance made for a saved prefab object on the way.
    /// </summary>
    Transform ResolveLocation(string path, int sceneIDX)
    {
        string cacheKey = sceneIDX + "|" + path;
        Transform found;
        if (_locatedPaths.TryGetValue(cacheKey, out found) && found != null)
        {
            return found;
        }
        string[] segments = path.Split('/');
        Transform current = null;
        string prefix = string.Empty;
        for (int i = 0; i < segments.Length; i++)
        {
            prefix = i == 0 ? segments[0] : prefix + "/" + segments[i];
            Transform instance;
            if (_instancePaths.TryGetValue(prefix, out instance) && instance != null)
            {
                current = instance;
                continue;
            }
            string[] nameAndSibling = segments[i].Split('~');
            int nameID;
            int siblingIDX;
            if (nameAndSibling.Length != 2 || !int.TryParse(nameAndSibling[0], out nameID) || !int.TryParse(nameAndSibling[1], out siblingIDX)
                || nameID < 0 || nameID >= _locationList.Count)
            {
                return null;
            }
            string name = _locationList[nameID];
            current = i == 0 ? FindRoot(sceneIDX, name, siblingIDX) : FindChild(current, name, siblingIDX);
            if (current == null)
            {
                return null;
            }
        }
        _locatedPaths[cacheKey] = current;
        return current;
    }

    /// <summary>
    /// The root game object of that name in the saved scene (the one at the saved root index when
    /// its name matches), else in any loaded scene.
    /// </summary>
    Transform FindRoot(int sceneIDX, string name, int siblingIDX)
    {
        Scene scene = GetSceneFromID(sceneIDX);
        Transform found = scene.IsValid() ? FindByName(scene.GetRootGameObjects(), name, siblingIDX) : null;
        for (int i = 0; found == null && i < SceneManager.sceneCount; i++)
        {
            Scene other = SceneManager.GetSceneAt(i);
            if (other != scene)
            {
                found = FindByName(other.GetRootGameObjects(), name, siblingIDX);
            }
        }
        return found;
    }

    static Transform FindByName(GameObject[] roots, string name, int siblingIDX)
    {
        if (siblingIDX >= 0 && siblingIDX < roots.Length && roots[siblingIDX] != null && roots[siblingIDX].name == name)
        {
            return roots[siblingIDX].transform;
        }
        for (int i = 0; i < roots.Length; i++)
        {
            if (roots[i] != null && roots[i].name == name)
            {
                return roots[i].transform;
            }
        }
        return null;
    }

    /// <summary>
    /// The child of that name (the one at the saved sibling index when its name matches).
    /// </summary>
    static Transform FindChild(Transform parent, string name, int siblingIDX)
    {
        if (siblingIDX >= 0 && siblingIDX < parent.childCount && parent.GetChild(siblingIDX).name == name)
        {
            return parent.GetChild(siblingIDX);
        }
        for (int i = 0; i < parent.childCount; i++)
        {
            if (parent.GetChild(i).name == name)
            {
                return parent.GetChild(i);
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the value for a field that refers to a saved container: the object already loaded
    /// for the container, else the field's current value when it has the saved type (an array
    /// also the saved length), else a new instance (an array of the saved length). The value is
    /// registered for the container, so other fields referring to it get the same object.
    /// </summary>
    /// <param name="containerType">Kind of the container</param>
    /// <param name="currentValue">Value the field holds now, or null</param>
    /// <param name="container">The saved container the field refers to</param>
    /// <param name="owner">Object that holds the field (for error messages)</param>
    object SyncReferenceField(OC.EOCType containerType, object currentValue, OC container, object owner)
    {
        int index = _ObjectList.IndexOf(container);
        if (index < 0)
        {
            return null;
        }
        object value = _SavedObjectsReferenceList[index];
        if (value != null && !(value is StructContainer))
        {
            return value;
        }
        Type type = container.ObjectType;
        if (type == null)
        {
            SLM.LogError("Unknown saved type: " + container.ObjectTypeString, owner);
            return null;
        }
        if (containerType == OC.EOCType.Struct)
        {
            value = System.Activator.CreateInstance(type);
        }
        else if (type.IsArray)
        {
            Array currentArray = currentValue as Array;
            value = currentArray != null && currentArray.GetType() == type && currentArray.Length == container.ObjectFieldCount
                ? currentArray
                : Array.CreateInstance(type.GetElementType(), container.ObjectFieldCount);
        }
        else if (currentValue != null && currentValue.GetType() == type)
        {
            value = currentValue;
        }
        else if (typeof(UnityEngine.Object).IsAssignableFrom(type))
        {
            // Engine objects are not made with a constructor; a prefab asset is found by its link.
            value = SaveLoadManager.CreateLinkToPrefab(container.PrefabName);
        }
        else
        {
            try
            {
                value = System.Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                SLM.LogError("Creating new instance error: " + container.ObjectTypeString + ": " + ex.Message, owner);
                return null;
            }
        }
        if (containerType != OC.EOCType.Struct)
        {
            _SavedObjectsReferenceList[index] = value;
        }
        return value;
    }

    /// <summary>
    /// Sets the value into the owner's field or property that was saved as a reference to the
    /// container (its saved value is the container's index).
    /// </summary>
    void SetFieldValue(Type fieldType, ISaveLoad owner, object value, OC container)
    {
        int ownerIndex = _SavedObjectsReferenceList.IndexOf(owner);
        int containerIndex = _ObjectList.IndexOf(container);
        if (ownerIndex < 0 || ownerIndex >= _ObjectList.Count || containerIndex < 0)
        {
            return;
        }
        string reference = containerIndex.ToString();
        foreach (DictionaryEntry entry in _ObjectList[ownerIndex].ObjectFieldList)
        {
            ObjectField saved = (ObjectField)entry.Value;
            if (saved.parameterValue != reference)
            {
                continue;
            }
            string name = (string)entry.Key;
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, FIELD_BINDING_FLAGS);
                if (field != null && IsAssignable(field.FieldType, fieldType, value))
                {
                    field.SetValue(owner, value);
                    break;
                }
                PropertyInfo property = type.GetProperty(name, FIELD_BINDING_FLAGS);
                if (property != null && property.CanWrite && IsAssignable(property.PropertyType, fieldType, value))
                {
                    property.SetValue(owner, value, null);
                    break;
                }
            }
        }
    }

    static bool IsAssignable(Type memberType, Type savedType, object value)
    {
        if (value != null)
        {
            return memberType.IsInstanceOfType(value);
        }
        return !memberType.IsValueType && (savedType == null || memberType.IsAssignableFrom(savedType) || savedType.IsAssignableFrom(memberType));
    }
}
