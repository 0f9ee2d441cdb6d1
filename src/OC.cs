using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// Serialized through GetObjectData and the SerializationInfo constructor, so the key names and the
/// conditional layout of both must stay in step.
/// </summary>
[Serializable]

public class OC : ISerializable
{
    #region Enums
    /// <summary>
    /// OC return enums
    /// </summary>
    public enum EOCReturn
    {
        /// <summary>
        /// return ok
        /// </summary>
        OK,
        /// <summary>
        /// return duplicate: parameter/variable was already added to OC 
        /// </summary>
        Duplicate
    }

    /// <summary>
    /// Skip On Load variable
    /// </summary>
    public enum EOCSkipOnLoad
    {
        /// <summary>
        /// do not skip this override script
        /// </summary>
        DoNotSkip,
        /// <summary>
        /// skip this, SET.cs or STRUCT.cs should set object to variables and create it
        /// </summary>
        SkipOnLoadSet,
        /// <summary>
        /// same as skipOnLoadSet but object will be enabled automatically  
        /// </summary>
        SkipOnLoadAutoSet,
        /// <summary>
        /// same as SkipOnLoadSet, but sets flag to keep on loading scene

        /// </summary>
        SkipOnLoadSetKeep,
        /// <summary>
        /// same as skipOnLoadAutoSet, but sets flag to keep on loading scene

        /// </summary>
        SkipOnLoadAutoSetKeep,
        /// <summary>
        /// set while loading: the saved object was not found in the loaded scenes, so nothing is
        /// loaded into it
        /// </summary>
        SkipOnLoadDisable
    }

    /// <summary>
    /// What kind of value a container holds
    /// </summary>
    public enum EOCType
    {
        /// <summary>
        /// an object: a component or a class instance
        /// </summary>
        Container,
        /// <summary>
        /// an array or collection, whose fields are its elements
        /// </summary>
        Array,
        /// <summary>
        /// a struct value
        /// </summary>
        Struct
    }
    #endregion
    #region Dynamic
    /// <summary>
    /// Set only by the full constructor and never serialized, so a deserialized instance always
    /// keeps -1 here.
    /// </summary>
    int _parentContainerListIDX = -1;
    int _siblingContainerListIDX = -1;
    /// <summary>
    /// Set by the context manager while loading, to the index in its reference list of the game
    /// object this container's component was found on or instantiated as; -1 until then.
    /// </summary>
    int _objectParentIDX = -1;
    #endregion
    #region Serialized variables
    string _objectType = string.Empty;
    /// <summary>
    /// -2 stays as the location when the two-argument constructor is used, because it never assigns
    /// one.
    /// </summary>
    int _locationID = -2;
    string _objectID = string.Empty;
    int _SceneIDX = -1;
    int _siblingIDX;
    int _componentIDX; //Component IDX
    int _parentChildCount; //Parent Child Count

    string _prefabName = string.Empty;

    /// <summary>
    /// Cache for ObjectType; not serialized, so it is resolved again after load.
    /// </summary>
    Type _Type;

    EOCSkipOnLoad _skipOnLoad;

    bool _isPrefab;
    bool _isObjectVisible = true;
    bool _autoSetEnabled = true;
    Vector3 _transformPosition;
    Vector3 _transformRotation;
    Vector3 _transformScale;

    Dictionary<string, ObjectField> _ObjectFieldList = new Dictionary<string, ObjectField>();
    #endregion

    /// <summary>
    /// init
    /// </summary>
    public OC(string objectID, int SceneID, int locationID, Type objectType, int siblingIDX, int componentIDX, int parentChildCount, int parentContainerListIDX, int siblingContainerListIDX)
    {
        _objectID = objectID;
        _SceneIDX = SceneID;
        _locationID = locationID;
        _objectType = objectType.FullName;
        _siblingIDX = siblingIDX;
        _componentIDX = componentIDX;
        _parentChildCount = parentChildCount;
        _parentContainerListIDX = parentContainerListIDX;
        _siblingContainerListIDX = siblingContainerListIDX;
    }
    /// <summary>
    /// init
    /// </summary>
    public OC(string objectID, Type objectType)
    {
        _objectID = objectID;
        _objectType = objectType.FullName;
    }
    /// <summary>
    /// Serialize constuctor
    /// </summary>
    public OC(SerializationInfo info, StreamingContext context) : base()
    {
        // Read first because the remaining keys depend on it: a skipped entry stores only the six
        // header values, and its type, ID, prefab data, component index and fields stay at their
        // defaults.
        _skipOnLoad = (EOCSkipOnLoad)Enum.ToObject(typeof(EOCSkipOnLoad), info.GetValue("S", typeof(byte)));
        _locationID = (int)info.GetValue("L", typeof(int));
        _SceneIDX = (int)info.GetValue("I", typeof(int));
        _siblingIDX = (int)info.GetValue("sI", typeof(int));
        _isPrefab = (bool)info.GetValue("P", typeof(bool));
        _parentChildCount = (int)info.GetValue("pC", typeof(int));

        if (_skipOnLoad == OC.EOCSkipOnLoad.DoNotSkip)
        {
            _objectType = (string)info.GetValue("oT", typeof(string));
            _objectID = (string)info.GetValue("oI", typeof(string));
            // Prefab placement keys exist only when P was written as true, matching GetObjectData.
            if (_isPrefab)
            {
                _prefabName = (string)info.GetValue("N", typeof(string));
                _transformPosition = new Vector3((float)info.GetValue("PX", typeof(float)), (float)info.GetValue("PY", typeof(float)), (float)info.GetValue("PZ", typeof(float)));
                _transformRotation = new Vector3((float)info.GetValue("RX", typeof(float)), (float)info.GetValue("RY", typeof(float)), (float)info.GetValue("RZ", typeof(float)));
                _transformScale = new Vector3((float)info.GetValue("SX", typeof(float)), (float)info.GetValue("SY", typeof(float)), (float)info.GetValue("SZ", typeof(float)));
                _isObjectVisible = (bool)info.GetValue("V", typeof(bool));
                _autoSetEnabled = (bool)info.GetValue("A", typeof(bool));
            }
            _componentIDX = (int)info.GetValue("cI", typeof(int));


            int count = (int)info.GetValue("C", typeof(int));
            // Fields come back by position: for entry i, "T"+i is the type, "V"+i the value and
            // i.ToString() the field name. Because "V" is also the visibility key and "V0", "V1"
            // start with it, all three prefixes must stay distinct from the header keys.
            _ObjectFieldList.Clear();
            ObjectField objF;
            for (int i = 0; i < count; i++)
            {
                objF = new ObjectField();

                objF.parameterType = (string)info.GetValue("T" + i, typeof(string));
                objF.parameterValue = (string)info.GetValue("V" + i, typeof(string));

                // Add throws if the stored names repeat, which AddField prevents on the saving
                // side.
                _ObjectFieldList.Add((string)info.GetValue(i.ToString(), typeof(string)), objF);
            }
        }
    }

    #region Variables, Properties
    /// <summary>
    /// How to skip on load
    /// </summary>
    public EOCSkipOnLoad SkipOnLoad
    {
        get { return _skipOnLoad; }
        set { _skipOnLoad = value; }
    }
    
    /// <summary>
    /// Is this a prefab
    /// </summary>
    public bool IsPrefab { get { return _isPrefab; } }
    /// <summary>
    /// Is this prefab active
    /// </summary>
    public bool IsPrefabActive { get { return _isObjectVisible; } }
    /// <summary>
    /// is autoSet for this prefab enabled
    /// </summary>
    public bool AutoSetEnabled { get { return _autoSetEnabled; } }
    /// <summary>
    /// name of prefab
    /// </summary>
    public string PrefabName { get { return _prefabName; } }
    /// <summary>
    /// local position of this prefab
    /// </summary>
    public Vector3 PrefabLocalPosition { get { return _transformPosition; } }
    /// <summary>
    ///  local scale of this prefab
    /// </summary>
    public Vector3 PrefabLocalScale { get { return _transformScale; } }
    /// <summary>
    ///  local rotation  this prefab
    /// </summary>
    public Vector3 PrefabLocalRotation { get { return _transformRotation; } }

    /// <summary>
    /// Type of object saved
    /// </summary>
    public Type ObjectType
    {
        get
        {
            // Resolved once and cached; a null result is not cached, so a failed lookup is retried
            // on each access.
            if (_Type == null)
            {
                //Hack to automatically find type
                _Type = Type.GetType(_objectType);

                if (_Type == null) _Type = Type.GetType(_objectType + ", UnityEngine");
                if (_Type == null) _Type = Type.GetType(_objectType + ", System");
                if (_Type == null) _Type = Type.GetType(_objectType + ", System.Core");
            }
            return _Type;
        }
    }
    /// <summary>
    /// Type of object saved as a string
    /// </summary>
    public string ObjectTypeString { get { return _objectType; } }

    /// <summary>
    /// name of comonent saved
    /// </summary>
    public string ComponentName { get { return ObjectType == null ? string.Empty : ObjectType.Name; } }
    /// <summary>
    /// ID of the object
    /// </summary>
    public string ObjectID { get { return _objectID; } }
    /// <summary>
    /// ID of location (transform)
    /// </summary>
    public int LocationID { get { return _locationID; } }
    /// <summary>
    /// ID of scene
    /// </summary>
    public int SceneID { get { return _SceneIDX; } }

    /// <summary>
    /// How many fields does this object have
    /// </summary>
    public int ObjectFieldCount { get { return _ObjectFieldList.Count; } }
    /// <summary>
    /// Fields of this object
    /// </summary>
    public System.Collections.IDictionary ObjectFieldList { get { return _ObjectFieldList; } }
    /// <summary>
    /// How many children does the parent transform have
    /// </summary>
    public int ParentChildCount { get { return _parentChildCount; } set { _parentChildCount = value; } }
    /// <summary>
    /// Component index of object
    /// </summary>
    public int ComponentIDX { get { return _componentIDX; } }
    /// <summary>
    /// Sibling IDX of location (transform)
    /// </summary>
    public int SiblingIDX { get { return _siblingIDX; } }
    /// <summary>
    /// ContainerListIRX of the parent transform
    /// needed to declare that the SiblingIDX were shifted
    /// </summary>
    public int ParentContainerListIDX { get { return _parentContainerListIDX; } }
    /// <summary>
    /// ContainerListIRX of the location (transform)
    /// needed to declare that the SiblingIDX were shifted
    /// </summary>
    public int SiblingContainerListIDX { get { return _siblingContainerListIDX; } }
    /// <summary>
    /// Index, in the context manager's reference list, of the game object this container's
    /// component was found on (or instantiated as) while loading; -1 when none was found, and
    /// for containers that were never placed in a scene (collections, class instances, structs).
    /// </summary>
    public int ObjectParentIDX { get { return _objectParentIDX; } set { _objectParentIDX = value; } }
    /// <summary>
    /// Index of the parent the load passes still connect this container to; -1 when there is
    /// none: a prefab instance (its instantiator has placed it already), a container whose object
    /// was not found, or one that was never placed in a scene.
    /// </summary>
    public int ParentIDX { get { return _isPrefab ? -1 : _objectParentIDX; } }
    /// <summary>
    /// True for the container of a component saved in place in a scene (found again by its
    /// location when loading); false for prefab instances and for values never placed in a scene.
    /// A component container without a parent is not loaded.
    /// </summary>
    public bool IsComponentContainer
    {
        get
        {
            return !_isPrefab && _locationID != -2 && ObjectType != null
                && typeof(Component).IsAssignableFrom(ObjectType) && !IsTransformContainer;
        }
    }
    /// <summary>
    /// True for the container of a Transform
    /// </summary>
    public bool IsTransformContainer { get { return ObjectType != null && typeof(Transform).IsAssignableFrom(ObjectType); } }
    /// <summary>
    /// True for the container of a struct value
    /// </summary>
    public bool IsStructContainer { get { return ObjectType != null && ObjectType.IsValueType; } }
    /// <summary>
    /// What kind of value this container holds
    /// </summary>
    public EOCType ContainerType
    {
        get
        {
            Type type = ObjectType;
            if (type != null && type.IsValueType) return EOCType.Struct;
            if (type != null && type != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(type)) return EOCType.Array;
            return EOCType.Container;
        }
    }
    /// <summary>
    /// Declared type of the field that refers to this container (a referenced value is saved
    /// under the type of its field)
    /// </summary>
    public Type FieldType { get { return ObjectType; } }
    #endregion
    #region Functions
    /// <summary>
    /// Key under which the container of this object's parent is looked up while loading: the
    /// parent's container list index, or an empty string when it is not known (it is not saved,
    /// so a loaded container has none).
    /// </summary>
    public string GetParentIDSearchKey()
    {
        return _parentContainerListIDX < 0 ? string.Empty : _parentContainerListIDX.ToString();
    }
    #region Serialization
    /// <summary>
    /// Serialize object
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        // The skip mode is cast to a byte, which covers all five enum values; the constructor
        // converts it back with Enum.ToObject.
        info.AddValue("S", (byte)_skipOnLoad, typeof(byte));
        info.AddValue("L", _locationID, typeof(int));
        info.AddValue("I", _SceneIDX, typeof(int));
        info.AddValue("sI", _siblingIDX, typeof(int));
        info.AddValue("P", _isPrefab, typeof(bool));
        info.AddValue("pC", _parentChildCount, typeof(int));

        // Only DoNotSkip entries carry type, ID, component index and field data; every skip mode
        // saves just the header, because another script recreates that object on load.
        if (_skipOnLoad == OC.EOCSkipOnLoad.DoNotSkip)
        {
            info.AddValue("oT", _objectType, typeof(string));
            info.AddValue("oI", _objectID, typeof(string));
            if (_isPrefab)
            {
                info.AddValue("N", _prefabName, typeof(string));
                info.AddValue("PX", _transformPosition.x, typeof(float));
                info.AddValue("PY", _transformPosition.y, typeof(float));
                info.AddValue("PZ", _transformPosition.z, typeof(float));
                info.AddValue("RX", _transformRotation.x, typeof(float));
                info.AddValue("RY", _transformRotation.y, typeof(float));
                info.AddValue("RZ", _transformRotation.z, typeof(float));
                info.AddValue("SX", _transformScale.x, typeof(float));
                info.AddValue("SY", _transformScale.y, typeof(float));
                info.AddValue("SZ", _transformScale.z, typeof(float));
                info.AddValue("V", _isObjectVisible, typeof(bool));
                info.AddValue("A", _autoSetEnabled, typeof(bool));
            }
            info.AddValue("cI", _componentIDX, typeof(int));

            // The count must precede the entries because the constructor loops up to it; for
            // example, 3 fields are written as T0..T2, V0..V2 and keys "0".."2".
            info.AddValue("C", _ObjectFieldList.Count, typeof(int));

            int i = 0;
            // The index follows dictionary enumeration order, which is fine because the name
            // travels with each entry.
            foreach (var item in _ObjectFieldList)
            {
                info.AddValue("T" + i, item.Value.parameterType, typeof(string));
                info.AddValue("V" + i, item.Value.parameterValue, typeof(string));

                info.AddValue(i.ToString(), item.Key, typeof(string));
                i++;
            }
        }
    }

    #endregion

    #region Backwards incompatible Stuff?
    /// <summary>
    /// Add field to save (only supports types that can be saved)
    /// </summary>
    public EOCReturn AddField(string parameterName, Type parameterType, object parameterValue)
    {
        // The first value stored under a name wins; later adds are rejected and leave it
        // unchanged.
        if (_ObjectFieldList.ContainsKey(parameterName))
            return OC.EOCReturn.Duplicate;

        // Stores the full type name and ToString of the value, so only types whose string form can
        // be parsed back round-trip. A null value or type throws here.
        ObjectField objF = new ObjectField(parameterType.FullName.ToString(), parameterValue.ToString());
        _ObjectFieldList.Add(parameterName, objF);

        return OC.EOCReturn.OK;
    }
    /// <summary>
    /// Find field saved
    /// </summary>
    /// <param name="name">Field name to find</param>
    /// <returns>Returns the object with given field name</returns>
    public ObjectField GetSavedField(string name)
    {
        // Returns null for an unknown name, so callers must check before use.
        if (_ObjectFieldList.ContainsKey(name))
            return _ObjectFieldList[name];

        return null;
    }
    #endregion

    /// <summary>
    /// Sets prefab variables
    /// </summary>
    /// <param name="prefabName">The prefab name</param>
    /// <param name="transform">The transform to be saved</param>
    /// <param name="autoSetEnabled">Is autoSet On</param>
    public void SetPrefab(string prefabName, Transform transform, bool autoSetEnabled)
    {
        // An empty name leaves the entry as a non-prefab and ignores the transform. A null name
        // passes this check and stores null, which would then be serialized as the prefab name.
        if (prefabName != string.Empty)
        {
            _isPrefab = true;
            _prefabName = prefabName;
            // Local values are saved, so they are only meaningful relative to the same parent on
            // restore; rotation is kept as Euler angles.
            _transformPosition = transform.localPosition;
            _transformRotation = transform.localEulerAngles;
            _transformScale = transform.localScale;
            // activeSelf ignores the parents' state, so an object hidden only by an inactive
            // parent is still saved as visible.
            _isObjectVisible = transform.gameObject.activeSelf;
            _autoSetEnabled = autoSetEnabled;
        }
    }
    #endregion
}
