/*
 * Records every saved object as a descriptor (OC) in _ObjectList, with the live object in
 * _SavedObjectsReferenceList at the same index, and keeps a shared string table of scene names,
 * object names and hierarchy paths. When saving, AddObjectToSave and the reference helpers grow
 * both lists together. SaveAddedContent then runs a pooled SaveLoadContext over each ISaveLoad
 * entry, and GetObjectData writes the descriptors and the string table. When loading, the
 * serialization constructor restores the descriptors and strings, or only the header.
 * ConnectObjectsToLoad then resolves each descriptor to a scene transform, component, prefab
 * instance or asset in three passes, and LoadSavedContent lets a context load each resolved
 * object. Both coroutines give up the frame whenever a real-time budget runs out, and they report
 * progress through properties.
 */
using UnityEngine;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine.SceneManagement;

[System.Serializable]
public partial class SaveLoadContextManager : ISerializable
{
    #region Main Variables and Objects
    /// <summary>
    /// Used for all error and debug logging and for its fullDebugMode flag. It is dereferenced
    /// unconditionally in the save and load paths, so it must be assigned before either coroutine
    /// runs.
    /// </summary>
    public SaveLoadManager SLM;
    /// <summary>
    /// Index i here always pairs with index i in _SavedObjectsReferenceList. Every add path appends
    /// to both lists, and descriptors point at each other by these indices, for example through
    /// ObjectParentIDX. The two lists must therefore stay the same length and order.
    /// </summary>
    List<OC> _ObjectList = new List<OC>();
    /// <summary>
    /// While saving, this holds the live objects being written. While loading, the serialization
    /// constructor fills it with nulls, and ConnectObjectsToLoad replaces them with resolved scene
    /// objects, components or assets.
    /// </summary>
    List<object> _SavedObjectsReferenceList = new List<object>();

    /// <summary>
    /// Each entry is an array of indices into _ObjectList. An OC's ParentContainerListIDX and
    /// SiblingContainerListIDX select an entry here, and the skip-on-load propagation during saving
    /// walks it. It is not part of GetObjectData.
    /// </summary>
    public List<int[]> checkContainerIDXList = new List<int[]>();
    /// <summary>
    /// Collects the distinct module names and full type names of every object passed to
    /// AddObjectToSave, in first-seen order. Duplicates are filtered with a linear Contains check.
    /// </summary>
    public List<string> unik = new List<string>();
    #endregion

    public enum ECTXState
    {
        Saving,
        Loading
    }
    /// <summary>
    /// Stays null when the parameterless constructor is used. In that case Version reports 0,
    /// GetHeaderParameters returns null, and SetHeaderParameters does nothing.
    /// </summary>
    Header _header = null;
    ECTXState _ctxState = ECTXState.Saving;

    #region special variables

    public SaveLoadContextManager()
    {
    }
    public SaveLoadContextManager(Header header)
    {
        _header = header;
    }

    /// <summary>
    /// Stores a version number and a flat parameter array. Each parameter is written as two
    /// strings: its runtime type name and its ToString text. On reading, it is rebuilt with
    /// Type.GetType and Convert.ChangeType, so only types whose name resolves that way and that
    /// convert from a string survive the round trip. Keys used: ctxV, hPC, hPT{i}, hPV{i}.
    /// </summary>
    [System.Serializable]
    public class Header : ISerializable
    {
        public Header(){
        }
        public Header(int version, object[] parameters)
        {
            Version = version;
            Parameters = parameters;
        }
        /// <summary>
        /// Mirrors GetObjectData. Example: parameters {5, null} were written as hPC=2, hPT0 = the
        /// Int32 type name, hPV0="5", hPT1="NULL" and hPV1 empty. They are read back as the integer
        /// 5 followed by null.
        /// </summary>
        public Header(SerializationInfo info, StreamingContext context)
        {
            string type = string.Empty;
            Version = (int)info.GetValue("ctxV", typeof(int));

            int count = (int)info.GetValue("hPC", typeof(int));
            // A count of 0 passes this check and still produces an empty array through the loop.
            // Only a negative count reaches the else branch.
            if (0 <= count)
            {
                Parameters = new object[count];
                for (int i = 0; i < count; i++)
                {
                    type = (string)info.GetValue("hPT" + i.ToString(), typeof(string));
                    if (type == "NULL")
                    {
                        Parameters[i] = null;
                        continue;
                    }
                    // Type.GetType receives the plain type name produced by Type.ToString, without
                    // an assembly qualifier. The name must therefore be one that Type.GetType can
                    // resolve on its own.
                    System.Type paramType = System.Type.GetType(type);
                    Parameters[i] = Convert.ChangeType((string)info.GetValue("hPV" + i.ToString(), typeof(string)), paramType);
                }
            }
            else
            {
                Parameters = new object[0];
            }
        }

        public int Version { get; private set; }
        public object[] Parameters { get; private set; }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("ctxV", Version, typeof(int));

            // A null Parameters array is written as a count of 0, so reading it back gives an
            // empty array rather than null.
            info.AddValue("hPC", (Parameters != null ? Parameters.Length : 0), typeof(int));
            
            if(Parameters != null)
            for (int i = 0; i < Parameters.Length; i++)
            {
                if (Parameters[i] == null)
                {
                    info.AddValue("hPT" + i.ToString(), "NULL", typeof(string));
                    info.AddValue("hPV" + i.ToString(), string.Empty, typeof(string));
                    continue;
                }
                info.AddValue("hPT" + i.ToString(), Parameters[i].GetType().ToString(), typeof(string));
                info.AddValue("hPV" + i.ToString(), Parameters[i].ToString(), typeof(string));
            }
        }

        /// <summary>
        /// Replaces the whole array reference without copying it. SetHeaderParameters on the
        /// context turns null into an empty array before calling this.
        /// </summary>
        public void SetParameters(object[] parameters)
        {
            Parameters = parameters;
        }
    }

    /// <summary>
    /// StreamingContext.Context selects the read mode. If it carries a Header, that header is used
    /// and no header keys are read. Otherwise the header is rebuilt from the same keys
    /// Header.GetObjectData writes. A bool true stops after the header, leaving the object and
    /// location lists empty. Objects are then read from keys "0".."dc-1", and locations from
    /// "L0".."L{lc-1}".
    /// </summary>
    public SaveLoadContextManager(SerializationInfo info, StreamingContext context)
    {
        if (context.Context is Header)
        {
            _header = (Header)context.Context;
        }

        if (_header == null)
        {
            bool skipRead = false;
            if (context.Context is bool)
            {
                skipRead = (bool)context.Context;
            }

            string type = string.Empty;

            int count = (int)info.GetValue("hPC", typeof(int));
            object[] hParams;
            // A zero or negative count both give an empty array here, so the result matches what
            // the Header deserialization constructor produces.
            if (count > 0)
            {
                hParams = new object[count];
                for (int i = 0; i < count; i++)
                {
                    type = (string)info.GetValue("hPT" + i.ToString(), typeof(string));
                    if (type == "NULL")
                    {
                        hParams[i] = null;
                        continue;
                    }
                    System.Type paramType = System.Type.GetType(type);
                    hParams[i] = Convert.ChangeType((string)info.GetValue("hPV" + i.ToString(), typeof(string)), paramType);
                }
            }
            else
            {
                hParams = new object[0];
            }
            int ctxV = (int)info.GetValue("ctxV", typeof(int));
            _header = new Header(ctxV, hParams);

            // A header-only read. Callers can inspect Version and the parameters without paying
            // for the object list.
            if (skipRead)
            {
                return;
            }
        }


        // Read Object list
        int objectCount = (int)info.GetValue("dc", typeof(int));

        // Presetting the capacity avoids repeated regrowth when thousands of descriptors are read.
        _ObjectList.Clear();
        _SavedObjectsReferenceList.Clear();
        _ObjectList.Capacity = objectCount;
        _SavedObjectsReferenceList.Capacity = objectCount;

        // Each descriptor gets a null reference slot at the same index. This keeps both lists
        // aligned before ConnectObjectsToLoad fills the slots.
        for (int i = 0; i < objectCount; i++)
        {
            _ObjectList.Add((OC)info.GetValue(i.ToString(), typeof(OC)));
            _SavedObjectsReferenceList.Add(null);
        }

        // Read Location list
        objectCount = (int)info.GetValue("lc", typeof(int));

        // Order must match the saved order exactly. Location IDs stored in descriptors and inside
        // path strings are positions in this list.
        _locationList.Clear();
        _locationList.Capacity = objectCount;

        for (int i = 0; i < objectCount; i++)
        {
            _locationList.Add((string)info.GetValue("L" + i.ToString(), typeof(string)));
        }
    }
    #endregion

    #region Connect saved objects to actual objects in the scene
    /// <summary>
    /// Ranges from 0 to 1. Set to 0 at the start of ConnectObjectsToLoad and to 1 when it finishes,
    /// including the LoadSavedContent stage.
    /// </summary>
    public float LoadingProgress { get; private set; }
    Dictionary<int, LoadContainer> _skipableLocationsDictionary = new Dictionary<int, LoadContainer>();
    /// <summary>
    /// First calls LocateObjectsToLoad, then makes three full passes over all descriptors. Pass 0
    /// maps transforms, prefab instances and plain containers onto scene objects by parent slot and
    /// sibling index, creating GameObjects that are missing. Pass 1 resolves the components, struct
    /// holders and asset links on those objects. Pass 2 restores prefab local transforms and writes
    /// reference fields. A descriptor reads its parent's slot, so a parent must appear earlier in
    /// the list or be handled in an earlier pass. yieldTime is real-time seconds per frame slice.
    /// </summary>
    public IEnumerator ConnectObjectsToLoad(float yieldTime)
    {
        // Prefab names already reported as missing. Each missing resource is logged once, however
        // many descriptors use it.
        List<string> unkResourceObjects = new List<string>();

        LoadingProgress = 0f;
        int passCount = 0;
        OC activeObjectContainer;
        // Real-time deadline for the current frame slice. The loop yields once it has passed.
        float yieldTimeCheck = Time.realtimeSinceStartup + yieldTime;
        ISaveLoadInstantiator saveLoadInstantiator;
        Transform currTransform;
        Transform childTransform;
        object fieldValue = null;
        // Maps a ParentContainerListIDX to the LoadContainer found for it in pass 0. Later
        // descriptors with the same index take that container's instanceReference in passes 0 and
        // 1. Pass 2 removes the entry once the prefab's local transform has been restored.
        Dictionary<int, LoadContainer> skipableLocationsDictionary = new Dictionary<int, LoadContainer>();
        LocateObjectsToLoad();
        for (; passCount < 3; passCount++)
        {
            for (int i = 0; i < _ObjectList.Count; i++)
            {
                activeObjectContainer = _ObjectList[i];

                // who's my daddy?
                if (activeObjectContainer.ParentIDX == -1)
                {
                    // Descriptors with no parent get no reference in any pass. Component
                    // containers among them are marked SkipOnLoadDisable, so LoadSavedContent
                    // skips them. This continue also skips the progress update and the yield check
                    // for that entry.
                    if (activeObjectContainer.IsComponentContainer)
                    {
                        activeObjectContainer.SkipOnLoad = OC.EOCSkipOnLoad.SkipOnLoadDisable;
                    }
                    continue;
                }

                switch (passCount)
                {
                    case 0:
                        {
                            // 2019.1 HACK: Bug in 2019.1, when calling SetSiblingIndex the components are reset on GameObject! So first set the Transforms to valid values and later set the components.
                            if (activeObjectContainer.IsTransformContainer)
                            {
                                // AutoSet descriptors were marked during saving as depending on a
                                // skipped prefab, so they are left unresolved.
                                if (activeObjectContainer.SkipOnLoad == OC.EOCSkipOnLoad.SkipOnLoadAutoSet)
                                {
                                    continue;
                                }

                                if (activeObjectContainer != null && _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] != null)
                                {
                                    // What happens depends on the parent's resolved object. An
                                    // instantiator always gets a fresh child. A Transform reuses
                                    // its child at SiblingIDX, or creates one there. Anything else
                                    // is treated as a scene root and looked up by name.
                                    if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is ISaveLoadInstantiator)
                                    {
                                        // if the parent is an instantiator, just create new transform
                                        saveLoadInstantiator = _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as ISaveLoadInstantiator;
                                        _SavedObjectsReferenceList[i] = CreateChildTransform((_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as ISaveLoadInstantiator).transform, activeObjectContainer.ObjectID, activeObjectContainer.SiblingIDX);
                                    }else
                                    if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is Transform)
                                    {
                                        // parent is a transform, check for the children
                                        currTransform = _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as Transform;

                                        // if the child doesn't exist in this instance, create it
                                        if (currTransform.childCount > activeObjectContainer.SiblingIDX)
                                        {
                                            childTransform = currTransform.GetChild(activeObjectContainer.SiblingIDX);
                                        }
                                        else
                                        {
                                            childTransform = null;
                                        }
                                        currTransform = null;

                                        if (childTransform == null)
                                        {
                                            _SavedObjectsReferenceList[i] = CreateChildTransform((_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as Transform), activeObjectContainer.ObjectID, activeObjectContainer.SiblingIDX);
                                        }
                                        else
                                        {
                                            _SavedObjectsReferenceList[i] = childTransform;
                                        }

                                        childTransform = null;

                                    }
                                    else 
                                    {
                                        // FindRootTransform searches the roots of the scene given
                                        // by LocationID and creates a new root GameObject if no
                                        // name matches.
                                        _SavedObjectsReferenceList[i] = FindRootTransform(activeObjectContainer.ObjectID, activeObjectContainer.SiblingIDX, activeObjectContainer.LocationID);
                                        // we have a struct root container! Load, or create the object in the current scene
                                    }
                                }
                                // The slot stays null. Children of this transform then fail the
                                // parent-null checks further down and log REFERENCE OBJECT
                                // MISSING.
                                if (_SavedObjectsReferenceList[i] == null)
                                {
                                    Debug.LogErrorFormat("Missing Child: {0}", activeObjectContainer.ObjectID);
                                    continue;
                                }
                            } else
                            // CREATE STRUCT ROOTS
                            if (activeObjectContainer.IsStructContainer)
                            {
                                // do nothing, structs will be created on demand
                                _SavedObjectsReferenceList[i] = null;
                            }else
                            if (activeObjectContainer.IsPrefab)
                            {
                                if (passCount != 0)
                                    continue;

                                // find prefab to instantiate
                                if (activeObjectContainer.SkipOnLoad == OC.EOCSkipOnLoad.SkipOnLoadAutoSet)
                                {
                                    continue;
                                }

                                GameObject go;
                                // A ParentContainerListIDX of -1 marks a top-level prefab
                                // instance. Any other value means the instance is nested under an
                                // already resolved parent.
                                if (activeObjectContainer.ParentContainerListIDX != -1)
                                {
                                    /* UNITY2019 FIX - Instantiate with parent or inside Scene */
                                    if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] == null)
                                    {
                                        SLM.LogError(string.Format("REFERENCE OBJECT MISSING. Trying to connect to a null object: {0}/{1}/{2} [{3},{4}]",
                                            activeObjectContainer.ObjectID, activeObjectContainer.ObjectFieldCount, activeObjectContainer.ComponentName,
                                            activeObjectContainer.SiblingIDX, activeObjectContainer.ComponentIDX));
                                        continue;
                                    }
                                    if( _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is Transform)
                                    {
                                        // Assigning transform.parent keeps the world pose, and
                                        // SetSiblingIndex restores the saved order among siblings.
                                        // The saved local position, rotation and scale are applied
                                        // later, in pass 2.
                                        go = UnityEngine.Object.Instantiate(Resources.Load(activeObjectContainer.PrefabName, activeObjectContainer.ObjectType)) as GameObject;
                                        go.transform.parent = (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as Transform);
                                        go.transform.SetSiblingIndex(activeObjectContainer.SiblingIDX);
                                    }
                                    else
                                    if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is ISaveLoadInstantiator)
                                    {
                                        // Instantiating with the instantiator's transform as
                                        // parent places the instance under it in one step.
                                        go = UnityEngine.Object.Instantiate(Resources.Load(activeObjectContainer.PrefabName, activeObjectContainer.ObjectType), (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as ISaveLoadInstantiator).transform) as GameObject;
                                    }
                                    else
                                    {
                                        SLM.LogError("Unkown object type");
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Instantiate without a parent puts the object in the active
                                    // scene, so the scene recorded by LocationID is made active
                                    // first. The instance is then marked SkipOnLoadSetKeep, which
                                    // excludes it from LoadSavedContent.
                                    SceneManager.SetActiveScene(GetSceneFromID(activeObjectContainer.LocationID));
                                    go = UnityEngine.Object.Instantiate(Resources.Load(activeObjectContainer.PrefabName, activeObjectContainer.ObjectType)) as GameObject;
                                    activeObjectContainer.SkipOnLoad = OC.EOCSkipOnLoad.SkipOnLoadSetKeep;
                                }

                                // save reference to instantiated object
                                _SavedObjectsReferenceList[i] = go.transform;
                                if (_SavedObjectsReferenceList[i] == null)
                                {
                                    if (unkResourceObjects.Contains(activeObjectContainer.PrefabName) == false)
                                    {
                                        SLM.LogError(string.Format("REFERENCE OBJECT MISSING. Trying to instantiate from Resource folder prefab, which is NULL: {0}/{1}", activeObjectContainer.ObjectID, activeObjectContainer.PrefabName));
                                        unkResourceObjects.Add(activeObjectContainer.PrefabName);
                                    }
                                    continue;
                                }
                            }
                            else
                            {
                                // Plain containers and components need their parent already
                                // resolved in this pass or an earlier one. Otherwise the error is
                                // logged and the slot stays null.
                                if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] == null)
                                {
                                    SLM.LogError(string.Format("REFERENCE OBJECT MISSING. Trying to connect to a null object: {0}/{1}/{2} [{3},{4}]",
                                        activeObjectContainer.ObjectID, activeObjectContainer.ObjectFieldCount, activeObjectContainer.ComponentName, 
                                        activeObjectContainer.SiblingIDX, activeObjectContainer.ComponentIDX));
                                    continue;
                                }

                                // A Transform parent works like the transform case above. A newly
                                // created child skips the component hookup below through this
                                // continue, but a reused child goes on to it.
                                if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is Transform)
                                {
                                    currTransform = _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as Transform;
                                    childTransform = null;
                                    if (currTransform.childCount > activeObjectContainer.SiblingIDX)
                                    {
                                        childTransform = currTransform.GetChild(activeObjectContainer.SiblingIDX);
                                    }
                                    currTransform = null;
                                    if (childTransform == null)
                                    {
                                        _SavedObjectsReferenceList[i] = CreateChildTransform((_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as Transform), activeObjectContainer.ObjectID, activeObjectContainer.SiblingIDX);
                                        continue;
                                    }
                                    _SavedObjectsReferenceList[i] = childTransform;
                                    childTransform = null;
                                }
                                else 
                                if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is Component)
                                {
                                    // this should never happen
                                    SLM.LogError("Should never get this!");
                                    continue;
                                }
                                else 
                                if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is ISaveLoadInstantiator)
                                {
                                    // Under an instantiator, the container shares the
                                    // instantiator's own reference.
                                    _SavedObjectsReferenceList[i] = _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX];
                                }
                                else 
                                if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is GameObject)
                                {
                                    // Under a GameObject, the reference comes from the
                                    // LoadContainer registered earlier for the same
                                    // ParentContainerListIDX. An empty search key leaves the slot
                                    // untouched. An unregistered index nulls the slot and, in full
                                    // debug mode, logs the dictionary size.
                                    string parentIDSearchKey = activeObjectContainer.GetParentIDSearchKey();
                                    if (parentIDSearchKey == string.Empty)
                                    {
                                        continue;
                                    }
                                    LoadContainer componentContainer;
                                    if (skipableLocationsDictionary.ContainsKey(activeObjectContainer.ParentContainerListIDX))
                                    {
                                        componentContainer = skipableLocationsDictionary[activeObjectContainer.ParentContainerListIDX];
                                        _SavedObjectsReferenceList[i] = componentContainer.instanceReference;
                                    } else
                                    {
                                        if (SLM.fullDebugMode)
                                        {
                                            Debug.LogErrorFormat("Missing entry in: ParentContainerListID: {0}, skipableLocationsDictionary: {1}", activeObjectContainer.ParentContainerListIDX, skipableLocationsDictionary.Count);
                                        }
                                        _SavedObjectsReferenceList[i] = null;
                                        continue;
                                    }
                                }
                            }

                            // connect Script object to parent
                            if (activeObjectContainer.ObjectParentIDX != -1 && _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is ISaveLoadInstantiator)
                            {
                                ISaveLoadInstantiator ISLI = _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as ISaveLoadInstantiator;
                                Component cmp = ISLI.transform.GetComponent(activeObjectContainer.ObjectType);
                                if (!(cmp is ISaveLoad))
                                {
                                    cmp = ISLI.transform.gameObject.AddComponent(activeObjectContainer.ObjectType);
                                }
                                _SavedObjectsReferenceList[i] = cmp;
                                ISLI = null;
                            } else
                            if (activeObjectContainer.ObjectParentIDX != -1 && _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is StructContainer)
                            {
                                
                            } else 
                            if (activeObjectContainer.ObjectParentIDX != -1 && _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] != null
                            && (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is Transform || _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is GameObject))
                            {
                                // For a Transform or GameObject parent, the slot is overwritten
                                // with the component of ObjectType found on the parent's
                                // GameObject. This replaces any transform chosen above.
                                Component cmp = (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as Component).gameObject.GetComponent(activeObjectContainer.ObjectType);
                                _SavedObjectsReferenceList[i] = cmp;
                                if (cmp == null)
                                {
                                    SLM.LogError("Container component monobehaviour not found! this shouldn't happen! !!! " + activeObjectContainer.ObjectType.ToString());
                                    continue;
                                }
                                // LoadContainer components are registered under their
                                // ParentContainerListIDX. A duplicate key keeps the newest
                                // container and only logs in full debug mode.
                                if (cmp is LoadContainer)
                                {
                                    
                                    if (skipableLocationsDictionary.ContainsKey(activeObjectContainer.ParentContainerListIDX))
                                    {
                                        if (SLM.fullDebugMode)
                                        {
                                            Debug.LogErrorFormat("CONTAINER key already exists!!");
                                        }
                                        skipableLocationsDictionary[activeObjectContainer.ParentContainerListIDX] = cmp as LoadContainer;
                                    }
                                    else
                                    {
                                        skipableLocationsDictionary.Add(activeObjectContainer.ParentContainerListIDX, cmp as LoadContainer);
                                    }
                                }
                            } else
                            if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is StructContainer)
                            {
                                _SavedObjectsReferenceList[i] = GetSavedObjectReferenceItem(activeObjectContainer.ObjectParentIDX);
                            }
                            else
                            {
                                _SavedObjectsReferenceList[i] = null;
                            }
                        }
                        break;
                    case 1:
                        {
                            // Struct containers are bound to the ISaveLoad of their type, looked
                            // up on the parent slot taken as a GameObject. Transforms and structs
                            // need nothing more after this point.
                            if (activeObjectContainer.IsStructContainer)
                            {
                                _SavedObjectsReferenceList[i] = SaveLoadManager.GetSaveAndLoadMonoInterface(_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as GameObject, activeObjectContainer.ObjectType);
                            }
                            if (activeObjectContainer.IsTransformContainer || activeObjectContainer.IsStructContainer)
                            {
                                continue;
                            }else
                            if (activeObjectContainer.IsPrefab)
                            {
                                // connect Script object to parent
                                if (activeObjectContainer.ParentContainerListIDX != -1)
                                {
                                    string parentIDSearchKey = activeObjectContainer.GetParentIDSearchKey();
                                    if (parentIDSearchKey == string.Empty)
                                    {
                                        continue;
                                    }
                                    LoadContainer componentContainer = skipableLocationsDictionary[activeObjectContainer.ParentContainerListIDX];

                                    Component cmp = componentContainer.instanceReference.GetComponent(activeObjectContainer.ObjectType);
                                    if (cmp == null)
                                    {
                                        if(SLM.fullDebugMode)
                                        {
                                            Debug.LogFormat("Component: {0}, added!", activeObjectContainer.ObjectType);
                                        }
                                        cmp = componentContainer.instanceReference.gameObject.AddComponent(activeObjectContainer.ObjectType);
                                    }

                                    _SavedObjectsReferenceList[i] = cmp;
                                }
                                else
                                {
                                    // this is an asset from asset database reference it directly
                                    PrefabObjectContainer pOC = (PrefabObjectContainer)activeObjectContainer;
                                    _SavedObjectsReferenceList[i] = SaveLoadManager.CreateLinkToPrefab(pOC.prefabLinkString);

                                    if (_SavedObjectsReferenceList[i] == null)
                                    {
                                        if (unkResourceObjects.Contains(((PrefabObjectContainer)activeObjectContainer).PrefabName) == false)
                                        {
                                            SLM.LogError(string.Format("REFERENCE OBJECT MISSING. Can't find asset on drive: {0}/{1}", activeObjectContainer.ObjectID, ((PrefabObjectContainer)activeObjectContainer).PrefabName));
                                            unkResourceObjects.Add(((PrefabObjectContainer)activeObjectContainer).PrefabName);
                                        }
                                    }

                                    continue;
                                }
                            }else
                            if (_SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] is Transform)
                            {
                                currTransform = _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as Transform;
                                childTransform = null;
                                if (currTransform.childCount > activeObjectContainer.SiblingIDX)
                                {
                                    childTransform = currTransform.GetChild(activeObjectContainer.SiblingIDX);
                                }
                                currTransform = null;
                                if (childTransform == null)
                                {
                                    SLM.LogError (string.Format ("Cannot find connection to Parent child: {0}/{1}({2},{3})", activeObjectContainer.ObjectID, activeObjectContainer.ComponentName, activeObjectContainer.SiblingIDX, activeObjectContainer.ComponentIDX));
                                    continue;
                                }

                                _SavedObjectsReferenceList[i] = SaveLoadManager.GetSaveAndLoadMonoInterface (childTransform, activeObjectContainer.ObjectType);
                                childTransform = null;
                                if (_SavedObjectsReferenceList[i] == null)
                                {
                                    SLM.LogError("Container component monobehaviour not found and could not be added to container! " + activeObjectContainer.ObjectType.ToString());
                                    continue;
                                }
                            }
                            // PMC_LocationString has the form "TypeName~index", for example
                            // "SomeType~12", meaning type SomeType at slot 12. If slot 12 holds an
                            // instantiator, the slot is replaced by that type's component on the
                            // instantiator. PMC_TypeResult becomes 1 when the type is Transform
                            // and 0 otherwise.
                            if (activeObjectContainer is PMCObjectContainer)
                            {
                                PMCObjectContainer pmcContainer = activeObjectContainer as PMCObjectContainer;
                                string[] pmcLocComponents = pmcContainer.PMC_LocationString.Split('~');
                                System.Type pmcLocType = System.Type.GetType(pmcLocComponents[0]);
                                int locationMemberREF = int.Parse(pmcLocComponents[1]);
                                object pmcRef = GetSavedObjectReferenceItem(locationMemberREF);
                                // Because the "as" cast yields null for anything that is not an
                                // ISaveLoad, this is true exactly when the slot holds an
                                // ISaveLoadInstantiator.
                                if ((pmcRef as ISaveLoad) is ISaveLoadInstantiator)
                                {
                                    pmcRef = (pmcRef as ISaveLoadInstantiator).transform.GetComponent(pmcLocType);
                                    if (pmcRef == null)
                                        Debug.LogError("PMC Problem! " + pmcLocType);
                                }
                                pmcContainer.PMC_TypeResult = System.Convert.ToInt32(typeof(Transform) == pmcLocType);
                                _SavedObjectsReferenceList[locationMemberREF] = pmcRef;
                            }
                        }
                        break;
                    case 2:
                        {
                            // Pass 2 acts on the object in the descriptor's parent slot, not its
                            // own slot. Parents that do not implement ISaveLoad are skipped.
                            ISaveLoad activeObjectReference = _SavedObjectsReferenceList[activeObjectContainer.ObjectParentIDX] as ISaveLoad;
                            if (activeObjectReference == null)
                                continue;
                            
                            // processes components of the script object
                            if (activeObjectReference is ISaveLoadInstantiator || activeObjectReference is Transform ||
                                    activeObjectReference is StructContainer)
                            {
                                // do nothing with these containers
                            }else 
                            if (activeObjectReference is Component || activeObjectReference is GameObject)
                            {
                                // Only Container descriptors do work here. Struct descriptors are
                                // a no-op, and component containers are left alone.
                                switch (activeObjectContainer.ContainerType)
                                {
                                    case OC.EOCType.Container:
                                        if (activeObjectContainer.IsComponentContainer)
                                        {
                                        }else
                                        if (activeObjectContainer.IsPrefab)
                                        {
                                            /* UNITY2019 FIX - Keep transform local attributes */
                                            if (!(activeObjectReference is GameObject))
                                            {
                                                (activeObjectReference as Component).transform.localPosition = activeObjectContainer.PrefabLocalPosition;
                                                (activeObjectReference as Component).transform.localEulerAngles = activeObjectContainer.PrefabLocalRotation;
                                                (activeObjectReference as Component).transform.localScale = activeObjectContainer.PrefabLocalScale;

                                                skipableLocationsDictionary.Remove(activeObjectContainer.ParentContainerListIDX);
                                            }
                                        }
                                        else
                                        {
                                            if (activeObjectContainer.ContainerType == OC.EOCType.Array)
                                            {
                                                continue;
                                            }
                                            // SyncReferenceField rebuilds the referenced value
                                            // from the descriptor. A null result leaves the field
                                            // unchanged. Otherwise SetFieldValue writes the value
                                            // into the parent object.
                                            fieldValue = SyncReferenceField(activeObjectContainer.ContainerType, null, activeObjectContainer, null);

                                            if (fieldValue == null)
                                            {
                                                continue;
                                            }
                                            SaveLoadManager.CreateLinkToPrefab(fieldValue);
                                            
                                            SetFieldValue(activeObjectContainer.FieldType, activeObjectReference, fieldValue, activeObjectContainer);
                                        }
                                        break;
                                    case OC.EOCType.Struct:
                                        break;
                                }
                            }
                        }
                        break;
                }

                LoadingProgress = 0.66f * (passCount / 3) + 0.33f * ( (float)i / (float)_ObjectList.Count );
                
                // Time slicing: once the deadline passes, one frame is yielded and a new deadline
                // is set. With yieldTime 0, the coroutine yields after every descriptor that
                // reaches this point.
                if (yieldTimeCheck <= Time.realtimeSinceStartup)
                {
                    yield return null;
                    yieldTimeCheck = Time.realtimeSinceStartup + yieldTime;
                }
            }
        }
        // LoadSavedContent is pumped inline, and each of its yields is forwarded, so the caller
        // drives a single coroutine. LoadSavedContent updates LoadingProgress itself while it
        // runs.
        IEnumerator loadSavedContent = LoadSavedContent(yieldTime);
        while (loadSavedContent.MoveNext()) yield return loadSavedContent.Current;
        LoadingProgress = 1f;
    }
    /// <summary>
    /// Caches Scene values by location ID. The first lookup maps the ID to a name through the
    /// string table and asks SceneManager for a loaded scene with that name. The result is cached
    /// whether or not it is valid.
    /// </summary>
    Dictionary<int, Scene> _SceneDictionary = new Dictionary<int, Scene>();
    Scene GetSceneFromID(int sceneIDX)
    {
        if (_SceneDictionary.ContainsKey(sceneIDX))
        {
            return _SceneDictionary[sceneIDX];
        }
        Scene tmpScene = SceneManager.GetSceneByName(GetSceneNameFromID(sceneIDX));
        _SceneDictionary.Add(sceneIDX, tmpScene);
        return tmpScene;
    }
    /// <summary>
    /// Checks each loaded scene separately and logs every root name seen more than once in it. Root
    /// lookup by name returns the first match, so duplicates are ambiguous. Example: roots A, B, A
    /// give one error, for the second A.
    /// </summary>
    void CheckDuplicateRoots()
    {
        GameObject[] rootNodes;
        List<string> rootNames = new List<string>();

        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scenn = SceneManager.GetSceneAt(i);
            rootNodes = scenn.GetRootGameObjects();
            rootNames.Clear();
            for (int j = 0; j < rootNodes.Length; j++)
            {
                if (rootNames.Contains(rootNodes[j].name) == true)
                {
                    SLM.LogError(string.Format("Duplicate root objects ({0}) in scene {1}!", rootNodes[j].name, SceneManager.GetSceneAt(i).name));
                }
                else
                {
                    rootNames.Add(rootNodes[j].name);
                }
            }
        }
    }
    /// <summary>
    /// Returns the first root GameObject whose name matches, in the scene for sceneIDX. If the
    /// scene is invalid or nothing matches, it creates a new GameObject when createIfNotFound is
    /// set, and otherwise returns null.
    /// </summary>
    Transform FindRootTransform(string name, int siblingIDX, int sceneIDX, bool createIfNotFound = true)
    {
        Scene currentScene;
        currentScene = GetSceneFromID(sceneIDX);
        GameObject node;

        if (currentScene.IsValid())
        {
            GameObject[] rootNodes;
            rootNodes = currentScene.GetRootGameObjects();
            for (int j = 0; j < rootNodes.Length; j++)
            {
                node = rootNodes[j];
                if (node.name == name )
                {
                    return node.transform;
                }
            }
        }
        if (createIfNotFound)
        {
            node = new GameObject(name);
            return node.transform;
        }
        else
        {
            return null;
        }
    }
    /// <summary>
    /// Creates an empty named GameObject, parents it and places it at siblingIDX among its
    /// siblings. It is used whenever the saved hierarchy has a child the scene lacks.
    /// </summary>
    Transform CreateChildTransform(Transform parentTransform, string name, int siblingIDX)
    {
        GameObject goChild = new GameObject(name);
        goChild.transform.parent = parentTransform;
        goChild.transform.SetSiblingIndex(siblingIDX);
        return goChild.transform;
    }

    /// <summary>
    /// Final load stage. Each descriptor still marked DoNotSkip whose slot holds an ISaveLoad gets
    /// a pooled context, with container, reference and runtime type set, and LoadCaller runs on it.
    /// The context then goes back to the idle stack. Null slots are logged, and non-ISaveLoad slots
    /// are ignored. Progress is only updated when the coroutine yields.
    /// </summary>
    IEnumerator LoadSavedContent(float yieldTime)
    {
        float yieldTimeCheck = Time.realtimeSinceStartup + yieldTime;
        OC activeObjectContainer;
        object activeObjectReference;
        for (int i = 0; i < _ObjectList.Count; i++)
        {
            activeObjectContainer = _ObjectList[i];
            activeObjectReference = _SavedObjectsReferenceList[i];
            // Any skip state set while saving or in pass 0 excludes the entry entirely, including
            // the missing-reference report.
            if (activeObjectContainer.SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip)
            {
                continue;
            }
            if (activeObjectReference != null)
            {
                // connect and load the Script object
                // only go here for Monobehaviour scripts!
                if (activeObjectReference is ISaveLoad)
                {                    
                    SaveLoadContext slc = AddNewSaveLoadContextProcedure();
                    slc.ActiveObjectContainer = activeObjectContainer;
                    slc.ActiveObjectReference = activeObjectReference;
                    slc.ActiveObjectType = slc.ActiveObjectReference.GetType();
        
                    slc.LoadCaller();

                    MoveContextProcedureOnIdleStack(slc);
                }
            }
            else
            {
                SLM.LogError(
                    string.Format("REFERENCE OBJECT MISSING. Trying to load a null object: {0}/{1}({2},{3})",
                        activeObjectContainer.ObjectID, activeObjectContainer.ComponentName,
                        activeObjectContainer.SiblingIDX, activeObjectContainer.ComponentIDX));
            }

            if (yieldTimeCheck <= Time.realtimeSinceStartup)
            {
                LoadingProgress = (float)i / (float)_ObjectList.Count;
                yield return null;
                yieldTimeCheck = Time.realtimeSinceStartup + yieldTime;
            }
        }
        LoadingProgress = 1f;
    }

    /// <summary>
    /// Reference lookup by descriptor index, shared with SaveLoadContext. An index outside the list
    /// throws.
    /// </summary>
    public object GetSavedObjectReferenceItem(int referenceID)
    {
        return _SavedObjectsReferenceList[referenceID];
    }

    /// <summary>
    /// Lets a context store a resolved object at a descriptor index. The index must already exist,
    /// because this never grows the list.
    /// </summary>
    public void SetSavedObjectReferenceItem(int referenceID, object obj)
    {
        _SavedObjectsReferenceList[referenceID] = obj;
    }

    public OC GetObjectContainer(int idx)
    {
        return _ObjectList[idx];
    }
    #endregion

    #region Create and AddSavedData
    /// <summary>
    /// Ranges from 0 to 1. Only updated when the save loop yields, and set to 1 when it finishes.
    /// </summary>
    public float SavingProgress { get; private set; }
    /// <summary>
    /// Saves every ISaveLoad in the reference list with a pooled context. Count is re-read on each
    /// iteration, so entries appended while the loop runs are also visited. Container objects are
    /// skipped because AddObjectToSave marked them SkipOnLoadSetKeep.
    /// </summary>
    public IEnumerator SaveAddedContent(float yieldTime)
    {
        float yieldTimeCheck = Time.realtimeSinceStartup + yieldTime;
        SavingProgress = 0;

        for (int i = 0; i < _SavedObjectsReferenceList.Count; i++)
        {
            if (SLM.fullDebugMode)
            {
                SLM.Log("ID: " + i);
            }
            if (_SavedObjectsReferenceList[i] is SaveLoadContainer || _SavedObjectsReferenceList[i] is SaveLoadUniqueSearchContainer)
            {
                continue;
            }
            if (_SavedObjectsReferenceList[i] is ISaveLoad)
            {
                SaveLoadContext slc = AddNewSaveLoadContextProcedure();
                slc.ActiveObjectContainer = _ObjectList[i];
                slc.ActiveObjectReference = _SavedObjectsReferenceList[i] as ISaveLoad;
                slc.ActiveObjectType = slc.ActiveObjectReference.GetType();

                // Order matters. A skip inherited from the parent containers is applied before
                // SaveCaller. The descriptor's own skip state is pushed to its siblings after
                // SaveCaller.
                HandleSkipOnLoadParentComponents(slc.ActiveObjectContainer);

                slc.SaveCaller();
                
                HandleSkipOnLoadSiblingComponents(slc.ActiveObjectContainer);

                MoveContextProcedureOnIdleStack(slc);
            }
            
            if (yieldTimeCheck <= Time.realtimeSinceStartup)
            {
                SavingProgress = (float)i / (float)_SavedObjectsReferenceList.Count;
                yield return null;
                yieldTimeCheck = Time.realtimeSinceStartup + yieldTime;
            }
        }
        SavingProgress = 1;
    }
    /// <summary>
    /// Applies only to a descriptor still at DoNotSkip that has a container list. The first prefab
    /// in that list with a skip state decides the new state: Set or AutoSet gives AutoSet, any
    /// other skip state gives AutoSetKeep. Example: list [4, 7], where 7 is a prefab marked
    /// SkipOnLoadSetKeep, gives AutoSetKeep.
    /// </summary>
    void HandleSkipOnLoadParentComponents(OC ActiveObjectContainer)
    {
        if (ActiveObjectContainer.SkipOnLoad == OC.EOCSkipOnLoad.DoNotSkip && ActiveObjectContainer.ParentContainerListIDX > -1)
        {
            int[] parentContainerList = checkContainerIDXList[ActiveObjectContainer.ParentContainerListIDX];
            OC tmpOC = null;
            for (int j = 0; j < parentContainerList.Length; j++)
            {
                tmpOC = _ObjectList[parentContainerList[j]];
                if (tmpOC.SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip && tmpOC.IsPrefab)
                {
                    if (tmpOC.SkipOnLoad == OC.EOCSkipOnLoad.SkipOnLoadSet || tmpOC.SkipOnLoad == OC.EOCSkipOnLoad.SkipOnLoadAutoSet)
                    {
                        ActiveObjectContainer.SkipOnLoad = OC.EOCSkipOnLoad.SkipOnLoadAutoSet;
                    }else
                    {
                        ActiveObjectContainer.SkipOnLoad = OC.EOCSkipOnLoad.SkipOnLoadAutoSetKeep;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// A skipped prefab passes its state to every sibling still at DoNotSkip. Set or AutoSet
    /// becomes AutoSet, anything else becomes AutoSetKeep. Siblings that already have a skip state
    /// keep it.
    /// </summary>
    void HandleSkipOnLoadSiblingComponents(OC ActiveObjectContainer)
    {
        if (ActiveObjectContainer.IsPrefab && ActiveObjectContainer.SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip && ActiveObjectContainer.SiblingContainerListIDX > -1)
        {
            int[] siblingContainerList = checkContainerIDXList[ActiveObjectContainer.SiblingContainerListIDX];
            OC siblingOC;
            OC.EOCSkipOnLoad newLoadState = OC.EOCSkipOnLoad.SkipOnLoadAutoSetKeep;
            if(ActiveObjectContainer.SkipOnLoad == OC.EOCSkipOnLoad.SkipOnLoadSet || ActiveObjectContainer.SkipOnLoad == OC.EOCSkipOnLoad.SkipOnLoadAutoSet)
            {
                newLoadState = OC.EOCSkipOnLoad.SkipOnLoadAutoSet;
            }
            for (int j = 0; j < siblingContainerList.Length; j++)
            {
                siblingOC = _ObjectList[siblingContainerList[j]];
                if (siblingOC.SkipOnLoad == OC.EOCSkipOnLoad.DoNotSkip)
                {
                    siblingOC.SkipOnLoad = newLoadState;
                }
            }
        }
    }

    /// <summary>
    /// Returns the descriptor index for obj, adding a new entry named after FieldType the first
    /// time obj is seen. Repeated references to the same object share one index. An error is logged
    /// when the target is skipped, since LoadSavedContent never loads skipped entries.
    /// </summary>
    public int UseItemFromSavedList(object obj, Type FieldType)
    {
        int idx = _SavedObjectsReferenceList.IndexOf(obj);
        if (idx == -1)
        {
            idx = AddReferenceToList(obj, FieldType);
        }
        if (idx != -1 && _ObjectList[idx].SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip)
        {
            SLM.LogError(string.Format("Reference set to object with SkipOnLoad: {0}/{1}", _ObjectList[idx].ObjectID, _ObjectList[idx].ComponentName));
        }
        return idx;
    }
    /// <summary>
    /// Always appends a new StructContainer entry. Two calls with equal values therefore get two
    /// different indices, and fieldValue itself is not stored here.
    /// </summary>
    public int UseStructFromSavedList(object fieldValue, Type FieldType)
    {
        StructContainer sC = new StructContainer();

        return AddReferenceToList(sC, FieldType);
    }
    
    /// <summary>
    /// Appends obj and a descriptor named after FieldType to both lists together, and returns their
    /// shared index, which is the new last position.
    /// </summary>
    public int AddReferenceToList(object obj, Type FieldType)
    {
        _SavedObjectsReferenceList.Add(obj);
        _ObjectList.Add(new OC(FieldType.Name, FieldType));
        int idx = _SavedObjectsReferenceList.Count - 1;
        if (idx == -1)
        {
            SLM.LogError("WE SHOULD NEVER SEE THIS!!! Missing referenced object: " + FieldType.Name);
        }
        return idx;
    }

    /// <summary>
    /// Components must implement ISaveLoad. The cast to Component throws for anything else.
    /// Containers record their own GameObject path and its child count, with sibling and component
    /// index 0. Other components record their sibling index, component index and parent path, or -1
    /// at the root. The returned index is the same in both lists.
    /// </summary>
    public int AddObjectToSave(ISaveLoad objectWithInterface, int parentChildCount, int parentContainerListIDX, int siblingContainerListIDX)
    {
        Type objectType = objectWithInterface.GetType();

        Component componentObject = (Component)objectWithInterface;
        Transform t = componentObject.gameObject.transform;
        int siblingIDX = 0;
        int componentIDX = 0; // only for transforms and components
        int parentIDX = -1;
        if (objectWithInterface is SaveLoadContainer || objectWithInterface is SaveLoadUniqueSearchContainer)
        {
            // parentIDX here is an ID in the location string table for the path text, not an index
            // into _ObjectList.
            parentIDX = GetIDFromLocation(GetGameObjectPath(t));
            parentChildCount = t.childCount;
        }
        else
        {
            siblingIDX = t.GetSiblingIndex();
            componentIDX = GetComponentIndex(componentObject);
            if (t.parent != null)
            {
                parentIDX = GetIDFromLocation(GetGameObjectPath(t.parent));
            }
        }

        _SavedObjectsReferenceList.Add (objectWithInterface);

        // The scene is stored by ID of its name in the same string table. Later, GetSceneFromID
        // looks it up through GetSceneNameFromID.
        OC activeObjectContainer = new OC(t.name, GetIDFromLocation(componentObject.gameObject.scene.name), parentIDX, objectType, siblingIDX, componentIDX, parentChildCount, parentContainerListIDX, siblingContainerListIDX);
        
        if (unik.Contains(objectType.Module.Name) == false)
            unik.Add(objectType.Module.Name);
        if (unik.Contains(objectType.FullName) == false)
            unik.Add(objectType.FullName);

        if (objectWithInterface is SaveLoadContainer || objectWithInterface is SaveLoadUniqueSearchContainer)
        {
            activeObjectContainer.SkipOnLoad = OC.EOCSkipOnLoad.SkipOnLoadSetKeep;
        }

        _ObjectList.Add(activeObjectContainer);

        return _ObjectList.Count - 1;
    }

    /// <summary>
    /// Builds the path recursively from the root down. Each segment is "nameID~siblingIndex", and
    /// segments are joined by "/". Example: root World at sibling 0 with child Door at sibling 2,
    /// with World as ID 3 and Door as ID 5, gives "3~0/5~2". As a side effect, the names are added
    /// to the string table.
    /// </summary>
    string GetGameObjectPath(Transform current)
    {
        if (current.parent == null)
        {
            return string.Format("{0}~{1}", GetIDFromLocation(current.name).ToString(), current.GetSiblingIndex());
        }
        return string.Format("{0}/{1}~{2}", GetGameObjectPath(current.parent), GetIDFromLocation(current.name), current.GetSiblingIndex());
    }
    /// <summary>
    /// Position of the component in GetComponents order, or 0 when it is not found.
    /// </summary>
    int GetComponentIndex(object obj)
    {
        Component comp = (Component)obj;
        Component[] components = comp.gameObject.GetComponents(typeof(Component));
        for (int i = 0; i < components.Length; i++)
        {
            if (components[i] == comp)
            {
                return i;
            }
        }
        return 0;
    }
    #endregion

    /// <summary>
    /// Falls back to 0 when the context has no header.
    /// </summary>
    public int Version { get { return _header != null ? _header.Version : 0; } }
    public ECTXState CTXState { get { return _ctxState; } set { _ctxState = value; } }
    int _loadPrefabIndex = 0;
    public int ObjectCount { get { return _ObjectList.Count; } }
    /// <summary>
    /// Returns the descriptor at _loadPrefabIndex, so it throws while the object list is empty.
    /// </summary>
    public OC ObjectData { get { return _ObjectList[_loadPrefabIndex]; } }

    #region GetObjectData and Header (need to implement ISerializable for these to work)
    /// <summary>
    /// Writes the same keys the serialization constructor reads: descriptors under "0".."n-1", the
    /// count under dc, then lc and L{i} for the string table. The header, the reference list,
    /// checkContainerIDXList and unik are not written here. SerializeHeader writes the header
    /// separately.
    /// </summary>
    public void GetObjectData(SerializationInfo info, StreamingContext context)
    {
        for (int i = 0; i < _ObjectList.Count; i++)
        {
            info.AddValue(i.ToString(), _ObjectList[i], typeof(OC));
        }

        // add objects entry count
        info.AddValue("dc", _ObjectList.Count, typeof(int));

        // Location List
        info.AddValue("lc", _locationList.Count, typeof(int));
        for (int i = 0; i < _locationList.Count; i++)
        {
            info.AddValue("L" + i.ToString(), _locationList[i], typeof(string));
        }
    }
    #endregion

    #region Output Stats
    /// <summary>
    /// Builds one text dump of the header, every descriptor with its prefab transform and saved
    /// fields, and, if includeRawData is set, every OC field read by reflection in name order plus
    /// the string table. The result is logged through SLM as a single string. The builder starts
    /// with room for 20 MB of characters.
    /// </summary>
    public void OutputStats(bool includeRawData = false)
    {
        StringBuilder sb = new StringBuilder(20 * 1024 * 1024);

        if (_header != null)
        {
            sb.AppendLine("--- Version ----");
            sb.AppendLine(_header.Version.ToString());
            sb.AppendLine("--- Header ----");
            for (int i = 0; i < _header.Parameters.Length; i++)
            {
                sb.AppendLine(_header.Parameters[i] == null ? "null" : _header.Parameters[i].ToString());
            }
        }

        BindingFlags bf = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        FieldInfo[] attributes = typeof(OC).GetFields(bf).OrderBy(x => x.Name).ToArray();

        sb.AppendLine("--- Object List ----");
        for (int i = 0; i < _ObjectList.Count; i++)
        {
            var ocEntry = _ObjectList[i];
            sb.AppendLine("------------------------------------");
            sb.AppendLine(i.ToString());
            sb.Append("TYPE: (");
            sb.Append(ocEntry.ObjectFieldCount);
            sb.Append(") ");
            sb.AppendLine(ocEntry.ObjectTypeString);
            sb.Append("ID: ");
            sb.Append(ocEntry.ObjectID);
            sb.Append("/");
            sb.AppendLine(ocEntry.ComponentName);
            if (ocEntry.IsPrefab)
            {
                sb.Append("Prefab: ");
                sb.AppendLine(ocEntry.PrefabName);

                sb.Append("pos: ");
                sb.Append(ocEntry.PrefabLocalPosition.x);
                sb.Append(", ");
                sb.Append(ocEntry.PrefabLocalPosition.y);
                sb.Append(", ");
                sb.AppendLine(ocEntry.PrefabLocalPosition.z.ToString());
                sb.Append("rot: ");
                sb.Append(ocEntry.PrefabLocalRotation.x);
                sb.Append(", ");
                sb.Append(ocEntry.PrefabLocalRotation.y);
                sb.Append(", ");
                sb.AppendLine(ocEntry.PrefabLocalRotation.z.ToString());
                sb.Append("scale: ");
                sb.Append(ocEntry.PrefabLocalScale.x);
                sb.Append(", ");
                sb.Append(ocEntry.PrefabLocalScale.y);
                sb.Append(", ");
                sb.AppendLine(ocEntry.PrefabLocalScale.z.ToString());
            }

            // ObjectFieldList is enumerated as DictionaryEntry values, so each value must be an
            // ObjectField.
            foreach(DictionaryEntry o in ocEntry.ObjectFieldList)
            {
                ObjectField savedField = o.Value as ObjectField;
                sb.Append(o.Key);
                sb.Append(" (");
                sb.Append(savedField.parameterType);
                sb.Append(") = ");
                sb.AppendLine(savedField.parameterValue);
            }

            if (includeRawData && ocEntry != null)
            {
                sb.AppendLine("++++++++++++++++++++++++++++++++++++");
                foreach (var attr in attributes)
                {
                    object value = attr.GetValue(ocEntry);
                    sb.Append(attr.Name);
                    sb.Append(": ");
                    sb.AppendLine(value == null ? "null" : value.ToString());
                }
            }
        }
        if (includeRawData)
        { 
            sb.AppendLine("--- Location List ----");
            for (int i = 0; i < _locationList.Count; i++)
            {
                string ls = _locationList[i];
                sb.Append(i);
                sb.Append(": ");
                sb.AppendLine(ls);
            }
        }
        SLM.Log(sb.ToString());
    }
    #endregion

    public Header GetHeader()
    {
        return _header;
    }

    /// <summary>
    /// Returns the header's own array, not a copy, or null when there is no header.
    /// </summary>
    public object[] GetHeaderParameters()
    {
        if (_header != null)
        {
            return _header.Parameters;
        }
        return null;
    }

    /// <summary>
    /// Does nothing without a header. A null array is stored as an empty one, so the header
    /// serializes with a count of 0.
    /// </summary>
    public void SetHeaderParameters(object[] headerParameters)
    {
        if (_header != null)
        {
            if (headerParameters == null)
            {
                headerParameters = new object[0];
            }
            _header.SetParameters(headerParameters);
        }
    }

    /// <summary>
    /// BinaryFormatter writes only the header, through Header.GetObjectData, at the stream's
    /// current position.
    /// </summary>
    public void SerializeHeader(MemoryStream stream)
    {
        var _headerFormatter = new BinaryFormatter();
        _headerFormatter.Serialize(stream, _header);
    }

    /// <summary>
    /// Pool of SaveLoadContext objects. A context is in the active list while it is in use and on
    /// the idle stack once it is returned.
    /// </summary>
    List<SaveLoadContext> _ContextLoaderActiveList = new List<SaveLoadContext>();
    Stack<SaveLoadContext> _ContextLoaderIdleStack = new Stack<SaveLoadContext>();
    /// <summary>
    /// Reuses an idle context after calling Reset, or creates one bound to this manager. The caller
    /// must hand it back through MoveContextProcedureOnIdleStack, or it stays in the active list.
    /// </summary>
    public SaveLoadContext AddNewSaveLoadContextProcedure()
    {
        SaveLoadContext slc;
        if (_ContextLoaderIdleStack.Count > 0)
        {
            slc = _ContextLoaderIdleStack.Pop();
            slc.Reset();
        }
        else
        {
            slc = new SaveLoadContext(this);
        }
        _ContextLoaderActiveList.Add(slc);
        return slc;
    }
    public void MoveContextProcedureOnIdleStack(SaveLoadContext ctx)
    {
        _ContextLoaderActiveList.Remove(ctx);
        _ContextLoaderIdleStack.Push(ctx);
    }
    #region Location string operations
    /// <summary>
    /// Interned strings: scene names, object names and encoded paths. A string's ID is its
    /// position, and the same string always maps to the same ID.
    /// </summary>
    List<string> _locationList = new List<string>();
    /// <summary>
    /// Shared buffer that both GetLocationFromID overloads clear and refill. Each call's result is
    /// copied out with ToString before it returns.
    /// </summary>
    StringBuilder _sb = new StringBuilder(256);

    /// <summary>
    /// Returns the raw table entry for an ID. A negative ID logs an error and returns an empty
    /// string. An ID past the end throws.
    /// </summary>
    public string GetSceneNameFromID(int locationID)
    {
        if ( locationID > -1 )
        {
            return _locationList[locationID];
        }
        else
        {
            SLM.LogError("Cannot find scene from ID: " + locationID);
            return string.Empty;
        }
    }

    /// <summary>
    /// Decodes a stored path back to names. Example: the entry "3~0/5~2", with entry 3 = World and
    /// entry 5 = Door, returns "World/Door/", with a trailing slash.
    /// </summary>
    public string GetLocationFromID(int locationID)
    {
        if ( locationID > -1 )
        {
            string[] tmpPaths = _locationList[locationID].Split('/');
            _sb.Length = 0;
            for (int i = 0; i < tmpPaths.Length; i++)
            {
                var x = tmpPaths[i];
                string[] pathWithSiblingID = x.Split('~');
                
                _sb.Append(_locationList[Convert.ToInt32(pathWithSiblingID[0])]);
                _sb.Append("/");
            }
            return _sb.ToString();
        }
        else
        {
            SLM.LogError("Cannot find location from ID: " + locationID);
            return string.Empty;
        }
    }
    /// <summary>
    /// Same decoding, but also fills pathSibIDX with each segment's sibling index, giving [0, 2]
    /// for the example above. The array is only replaced when it is too short, so a longer one
    /// keeps its old values after the path length.
    /// </summary>
    public string GetLocationFromID(int locationID, ref int[] pathSibIDX)
    {
        if (locationID > -1)
        {
            string[] tmpPaths = _locationList[locationID].Split('/');
            if (pathSibIDX.Length < tmpPaths.Length)
            {
                pathSibIDX = new int[tmpPaths.Length];
            }
            _sb.Length = 0;
            string[] pathWithSiblingID;
            for (int i = 0; i < tmpPaths.Length; i++)
            {
                pathWithSiblingID = tmpPaths[i].Split('~');
                pathSibIDX[i] = Convert.ToInt32(pathWithSiblingID[1]);
                _sb.Append(_locationList[Convert.ToInt32(pathWithSiblingID[0])]);
                _sb.Append("/");
            }
            return _sb.ToString();
        }
        else
        {
            SLM.LogError("Cannot find location from ID: " + locationID);
            return string.Empty;
        }
    }

    /// <summary>
    /// Returns the ID of an existing string, or appends it and returns the new last index. The
    /// search is linear.
    /// </summary>
    int GetIDFromLocation(string location)
    {
        int idx = _locationList.IndexOf(location);
        if (idx == -1)
        {
            _locationList.Add(location);
            idx = _locationList.Count - 1;
        }
        return idx;
    }
    #endregion
}
