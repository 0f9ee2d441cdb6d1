/*
 * Copies an object's fields and properties into a saved container, or reads them back, using
 * reflection and routing each value by its type to a value, struct, or reference/collection
 * handler. One instance works on one object at a time. It uses the public Active* fields and a set
 * of scratch fields that every step overwrites, so each field goes through lookup, then type
 * dispatch, then a handler, then the store or apply step, in that order. References, collections
 * and structs are stored as an integer ID from the context manager, with -1 for null. Their
 * contents are written or read by a second context taken from the manager and handed back to its
 * idle stack afterwards. The public calls choose between saving and loading from the manager's
 * CTXState.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;



/// <summary>
/// Instances are handed out by the context manager and reused, and every scratch field below is
/// overwritten per field, so one instance must not be driven for two objects at the same time.
/// </summary>
public class SaveLoadContext : ISaveLoadContext
{

    /// <summary>
    /// Instance members of any visibility and no statics; GetFields does not return private fields
    /// declared on base classes, which is why the bulk methods and the name lookups walk BaseType
    /// themselves.
    /// </summary>
    private const BindingFlags BINDING_FLAGS = BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic;
    private const BindingFlags BINDING_FLAGS_PUBLIC_ONLY = BindingFlags.Public;

    /// <summary>
    /// Only ClassInterface versus the two collection kinds changes behaviour: collection kinds also
    /// get their elements saved or loaded through a nested context, while a plain reference only
    /// stores or resolves its ID.
    /// </summary>
    private enum EReferenceFieldType
    {
        ClassInterface,
        NormalCollection,
        KVPCollection
    }


    private SaveLoadContextManager _SLCM;
	private SaveLoadManager SLM;

    /// <summary>
    /// Set by whoever drives this context, the manager or a parent context in the collection and
    /// struct helpers, before any save or load call runs.
    /// </summary>
    public OC ActiveObjectContainer;
    public object ActiveObjectReference;
    public System.Type ActiveObjectType;

    private string fieldName = string.Empty;

    /// <summary>
    /// Scratch state for the field being processed; each step reads what the previous one left
    /// here, so the order of calls within a field matters.
    /// </summary>
    private System.Type FieldType;
    private object FieldObject;
    private object ValueObject;
    private object ReturnObject;
    /// <summary>
    /// Holds a FieldInfo, a PropertyInfo or null; null marks a custom value, and then
    /// ApplyFieldValue hands the result back through ReturnObject instead of writing to the object.
    /// </summary>
    private object FieldInfo;
    private ObjectField SavedFieldData;

    /// <summary>
    /// Counts the fields handled for the current object; on load it is compared with the
    /// container's saved field count, and both callers reset it.
    /// </summary>
    private int _addedFields;
    /// <summary>
    /// Cleared by Empty() so an object that intentionally stores nothing does not raise the
    /// empty-object error.
    /// </summary>
    private bool _AtLeastOneFieldRequired = true;

    /// <summary>
    /// Result of the last AddField, kept so a duplicate field name can be reported.
    /// </summary>
    private OC.EOCReturn addReturn;

    //-----------------------------------------------------------------------
    // Main - constructor and context
    //-----------------------------------------------------------------------

    /// <summary>
    /// Initializes a new instance of the SaveLoadContext class
    /// </summary>
    /// <param name="SLContextManager">Reference to context manager</param>
    public SaveLoadContext(SaveLoadContextManager SLContextManager)
    {
        _SLCM = SLContextManager;
        SLM = _SLCM.SLM;
    }

    //-----------------------------------------------------------------------
    // Loading
    //-----------------------------------------------------------------------

    /// <summary>
    /// Main FIELD/PROPERTY loading procedure
    /// </summary>
    public void LoadCaller()
    {
        // Reset per object because the instance is reused across objects.
        _addedFields = 0;
        _AtLeastOneFieldRequired = true;

        if (SLM.fullDebugMode) SLM.Log("LOAD " + ActiveObjectType.Name + "\r\nLocation: " + _SLCM.GetLocationFromID(ActiveObjectContainer.LocationID) + ActiveObjectContainer.ObjectID);
        (ActiveObjectReference as ISaveLoad).LoadGame(this);

        // For example, the container holds 3 fields and LoadGame asks for 3 names, but one of them
        // was never saved: it is not counted, so 2 != 3 and this error fires alongside the
        // missing-field error.
        if (ActiveObjectContainer.ObjectFieldCount != _addedFields)
        {
            SLM.LogError("The number of loaded fields does not match the number of saved fields!: " + _SLCM.GetLocationFromID(ActiveObjectContainer.LocationID) + ActiveObjectContainer.ObjectID + "/" + ActiveObjectContainer.ComponentName, ActiveObjectReference);
        }

        if (SLM.fullDebugMode)
        {
            // Names are collected with a leading comma, and Substring(1) removes it, so ",hp,name"
            // is reported as "hp,name".
            string nWasRead = string.Empty;

            try
            {
                // Entries are read as DictionaryEntry with ObjectField values; any cast or
                // enumeration failure is caught and only logged, because this block is a
                // debug-only check.
                foreach (System.Collections.DictionaryEntry item in ActiveObjectContainer.ObjectFieldList)
                {
                    if (!((ObjectField)item.Value).CheckIfWasRead()) { nWasRead = nWasRead + "," + item.Key; }
                }
                if (nWasRead != string.Empty) { SLM.LogError("The following fields were saved but not loaded: " + nWasRead.Substring(1) + "\r\n" + ActiveObjectContainer.ObjectID + "/" + ActiveObjectContainer.ComponentName, ActiveObjectReference); }
            }
            catch { SLM.LogError("LoadCaller() check loaded fields exception! " + ActiveObjectContainer.ObjectID + "/" + ActiveObjectContainer.ComponentName, ActiveObjectReference); }
        }

        // Skipped when Empty() was called during LoadGame.
        if (_addedFields == 0 && _AtLeastOneFieldRequired)
        {
            SLM.LogError("LOAD called on an empty object: " + ActiveObjectContainer.ObjectID + "/" + ActiveObjectContainer.ComponentName, ActiveObjectReference);
        }

        // The blank line separates objects in the debug log.
        if (SLM.fullDebugMode) SLM.Log(string.Empty);
    }

    /// <summary>
    /// Walks from the object's type up the inheritance chain and stops before MonoBehaviour, so
    /// Unity's own component members are never touched; plain classes end after object.
    /// </summary>
    void LoadAllFieldsAndProperties()
    {
        Type mySelf = ActiveObjectType;
        while (mySelf != null && mySelf != typeof(MonoBehaviour))
        {
            var fields = mySelf.GetFields(BINDING_FLAGS);
            foreach (var fi in fields)
            {
                // Presetting FieldInfo lets LoadField skip the by-name lookup, which only searches
                // types that implement ISaveLoad.
                FieldInfo = fi;
                LoadField(fi.Name);
            }
			var properties = mySelf.GetProperties(BINDING_FLAGS);
			foreach (var pi in properties)
			{
                FieldInfo = pi;
				LoadField(pi.Name);
			}
			mySelf = mySelf.BaseType;
        }
    }

    /// <summary>
    /// Same walk as LoadAllFieldsAndProperties but without properties; LoadStructData uses it for
    /// structs that do not implement ISaveLoad.
    /// </summary>
    void LoadAllFields()
    {
        Type mySelf = ActiveObjectType;
        while (mySelf != null && mySelf != typeof(MonoBehaviour))
        {
            var fields = mySelf.GetFields(BINDING_FLAGS);
            foreach (var fi in fields)
            {
                FieldInfo = fi;
                LoadField(fi.Name);
            }
            mySelf = mySelf.BaseType;
        }
    }

    /// <summary>
    /// Loads one named member: it finds the saved entry, resolves the member if no FieldInfo was
    /// preset, reads the current value into FieldObject so an existing instance can be reused, then
    /// dispatches by type.
    /// </summary>
    private void LoadField(string varName)
    {
        fieldName = varName;
        // A null entry means the name was not in the saved data; the member is then left untouched
        // and not counted.
        SavedFieldData = ActiveObjectContainer.GetSavedField(fieldName);

        if (SavedFieldData == null)
        {
            SLM.LogError("The variable '" + fieldName + "' has not been saved!", ActiveObjectReference);
            return;
        }
        
        // Counted before the member lookup, so a name that was saved but no longer exists on the
        // type still matches the saved count.
        _addedFields = _addedFields + 1;

        // Only logged: the value is still applied again.
        if (SavedFieldData.CheckIfWasRead())
        {
            SLM.LogError("FIELD/PROPERTY LOADED MULTIPLE TIMES: " + fieldName, ActiveObjectReference);
        }
        // A field is tried before a property, so a field wins when both share a name.
        if (FieldInfo == null)
        {
            FieldInfo = GetFieldInfo(ActiveObjectType);
            if (FieldInfo == null)
            {
                FieldInfo = GetPropertyInfo(ActiveObjectType);
                if (FieldInfo == null)
                {
                    SLM.LogError("FIELD/PROPERTY DOES NOT EXIST: " + fieldName, ActiveObjectReference);
                    return;
                }
            }
        }
        // FieldObject is the member's current value; UseItemFromLoadedList reuses it when its type
        // and array length match the saved data.
        if (FieldInfo is FieldInfo)
        {
            FieldType = (FieldInfo as FieldInfo).FieldType;
            FieldObject = (FieldInfo as FieldInfo).GetValue(ActiveObjectReference);
        }
        else
        {
            FieldType = (FieldInfo as PropertyInfo).PropertyType;
            FieldObject = (FieldInfo as PropertyInfo).GetValue(ActiveObjectReference, null);
        }
        
        ProcessLoadFieldData();
        // Cleared so the next Field call by name does a fresh lookup instead of reusing this
        // member.
        FieldInfo = null;
    }

    /// <summary>
    /// Loads a value that is not bound to a member: the saved ParameterType drives dispatch and,
    /// with FieldInfo null, the result comes back through ReturnObject; fieldObject is both the
    /// instance to reuse and the value returned when nothing was saved.
    /// </summary>
    private object LoadCustomField(string varName, object fieldObject = null)
    {
        fieldName = varName;
        SavedFieldData = ActiveObjectContainer.GetSavedField(fieldName);

        if (SavedFieldData == null)
        {
            SLM.LogError("The variable '" + fieldName + "' has not been saved!", ActiveObjectReference);
            // Returning the caller's value keeps things such as Trans leaving the current
            // transform unchanged when an entry is missing.
            return fieldObject;
        }

        _addedFields = _addedFields + 1;

        if (SavedFieldData.CheckIfWasRead()) SLM.LogError("FIELD/PROPERTY LOADED MULTIPLE TIMES: " + fieldName, ActiveObjectReference);
        FieldInfo = null;
        // The stored runtime type is used, so a value saved as a derived type loads as that type.
        FieldType = SavedFieldData.ParameterType;
        FieldObject = fieldObject;
        ProcessLoadFieldData();

        return ReturnObject;
    }

    //----------------------------------

    private void ProcessLoadFieldData()
    {
        // Same routing as ProcessFieldData so each value takes the same path on load as it did on
        // save: List<int> and int[] go to the collection path, Dictionary<,> to key/value, a class
        // to ClassInterface, Vector3 to the struct path, and int, enums and strings to the value
        // path.
        if (!FieldType.IsValueType && FieldType != typeof(string)) // IReferenceable
        {
            if (FieldType.IsGenericType) // IReferenceable - NormalCollection/KVPCollection/OtherCollection
            {
                var genTypeDef = FieldType.GetGenericTypeDefinition();

                if (genTypeDef == typeof(List<>))
                {
                    LoadHandlerReference(EReferenceFieldType.NormalCollection);
                }
                else if (genTypeDef == typeof(Dictionary<,>))
                {
                    LoadHandlerReference(EReferenceFieldType.KVPCollection);
                }
                else if (genTypeDef == typeof(LinkedList<>)
                    || genTypeDef == typeof(HashSet<>)
                    || genTypeDef == typeof(Queue<>)
                    || genTypeDef == typeof(Stack<>))
                {
                    LoadHandlerReference(EReferenceFieldType.NormalCollection);
                }
                else
                {
                    // Other generic reference types are only reported; ApplyFieldValue does not
                    // run, so the member keeps its current value.
                    DisplayUnhandledWarning(fieldName, SavedFieldData.parameterType);
                }
            }
            else if (FieldType.IsArray) // IReferenceable - NormalCollection
            {
                LoadHandlerReference(EReferenceFieldType.NormalCollection);
            }
            else if (FieldType.IsClass || FieldType.IsInterface) // IReferenceable - ClassInterface
            {
                LoadHandlerReference(EReferenceFieldType.ClassInterface);
            }
            else //---    This should not happen
            {
                DisplayUnhandledWarning(fieldName, SavedFieldData.parameterType);
            }
        }
        else if (FieldType.IsValueType || FieldType == typeof(string)) // ValueType or String
        {
            if (FieldType.IsPrimitive || FieldType.IsEnum || FieldType == typeof(string)) // Value (handles strings as a reference because of immutability)
            {
                LoadHandlerValue();
            }
            else // ValueStruct
            {
                LoadHandlerStruct();
            }
        }
        else //---    This should not happen
        {
            DisplayUnhandledWarning(fieldName, SavedFieldData.parameterType);
        }
    }

    private void LoadHandlerReference(EReferenceFieldType refFieldType)
    {
        // parameterValue is a string, so "7" converts to ID 7 and "-1" means a null reference was
        // saved.
        int foundReferenceID = (int)System.Convert.ChangeType(SavedFieldData.parameterValue, typeof(int));

        if (foundReferenceID != -1)
        {
            // Resolves or creates the instance registered under the ID, so several fields saved
            // with the same ID end up pointing at one object.
            UseItemFromLoadedList(foundReferenceID);
			// For a class or interface reference only the instance is resolved; its own fields are
			// not read by this call.
			if (refFieldType != EReferenceFieldType.ClassInterface)
			{
				LoadCollectionData(foundReferenceID);
			}
        }
        else
        {
            ValueObject = null;
        }

        ApplyFieldValue();
    }

    private void LoadHandlerValue()
    {
        if (FieldType.IsEnum)
        {
            // Enum.Parse accepts either the member name or its numeric text.
            ValueObject = System.Enum.Parse(FieldType, SavedFieldData.parameterValue);
        }
        else if (FieldType.IsPrimitive || FieldType == typeof(string))
        {
            // Converts the saved string to the primitive or string type of the field.
            ValueObject = System.Convert.ChangeType(SavedFieldData.parameterValue, FieldType);
        }
        else if (FieldType == null)
		{
            DisplayUnhandledWarning(fieldName, "TYPE == null");
        }
        else
        {
            DisplayUnhandledWarning(fieldName, SavedFieldData.parameterType);
        }

        ApplyFieldValue();
    }

    /// <summary>
    /// Structs are stored like references, by ID: a new boxed instance is created, filled by a
    /// nested context, then assigned.
    /// </summary>
    void LoadHandlerStruct()
    {
        int foundReferenceID = (int)System.Convert.ChangeType(SavedFieldData.parameterValue, typeof(int));

        if (foundReferenceID != -1)
        {
            // The struct is boxed in ValueObject, and the nested context's reflective SetValue
            // changes that box, so the filled value is what ApplyFieldValue writes.
            UseStructFromLoadedList(foundReferenceID);
            LoadStructData(foundReferenceID);
        }
        else
        {
            ValueObject = null;
        }

        ApplyFieldValue();
    }

    /// <summary>
    /// Ends every handler: writes ValueObject to the member, or when FieldInfo is null leaves it in
    /// ReturnObject; collection loading reads ValueObject directly after dispatch.
    /// </summary>
    private void ApplyFieldValue()
    {
        if (FieldInfo == null)
        {
            ReturnObject = ValueObject;
        }
        else
        {
            if (FieldInfo is FieldInfo)
            {
                (FieldInfo as FieldInfo).SetValue(ActiveObjectReference, ValueObject);
            }
            else
            {
                (FieldInfo as PropertyInfo).SetValue(ActiveObjectReference, ValueObject, null);
            }
        }
		// Debug trace of the saved type and text for each applied field.
		if (SLM.fullDebugMode) SLM.Log(string.Concat(new object[] { fieldName, " (", SavedFieldData.parameterType, ") = ", SavedFieldData.parameterValue }));
    }

    //----------------------------------

    public void UseItemFromLoadedList(int referenceID)
    {
        // An ID already materialised by an earlier field is reused as is; otherwise an instance is
        // chosen, created if needed, and registered under the ID.
        ValueObject = _SLCM.GetSavedObjectReferenceItem(referenceID);
        if (ValueObject == null)
        {
            if (FieldObject != null)
            {
                // When the member currently holds a different runtime type than was saved, a new
                // instance of the saved type replaces it.
                if (SavedFieldData.ParameterType != FieldObject.GetType())
                {
                    SLM.LogError("Creating new instance (current type != saved type): " + ActiveObjectContainer.ObjectTypeString + "/" + ActiveObjectContainer.ObjectID + "/" + ActiveObjectContainer.ComponentName + ": " + SavedFieldData.parameterType, ActiveObjectReference);
                    try
                    {
                        ValueObject = System.Activator.CreateInstance(SavedFieldData.ParameterType);
                    }
                    catch
                    {
                        SLM.LogError("Creating new instance error: " + ActiveObjectContainer.ObjectTypeString + "/" + ActiveObjectContainer.ObjectID + "/" + ActiveObjectContainer.ComponentName + ": " + SavedFieldData.parameterType, ActiveObjectReference);
                    }
                }
                else if (FieldType.IsArray)
                {
                    // The referenced container's field count is the saved element count; for
                    // example, a field holding int[3] with 5 saved elements gets a new int[5],
                    // while int[5] is reused and overwritten.
                    int arrayLenChecker = _SLCM.GetObjectContainer(referenceID).ObjectFieldCount;
                    if ((FieldObject as Array).Length != arrayLenChecker)
                    {
                        ValueObject = Array.CreateInstance(FieldType.GetElementType(), arrayLenChecker);
                    }
                    else
                    {
                        ValueObject = FieldObject;
                    }
                }
                else
                {
                    ValueObject = FieldObject;
                }
            }
			else if (FieldType.IsInterface || FieldType.IsAbstract)
			{
				try
				{
					ValueObject = System.Activator.CreateInstance(SavedFieldData.ParameterType);
				}
				catch
				{
					SLM.LogError("Creating new instance error: " + ActiveObjectContainer.ObjectTypeString + "/" + ActiveObjectContainer.ObjectID + "/" + ActiveObjectContainer.ComponentName + ": " + SavedFieldData.parameterType, ActiveObjectReference);
				}
			}
            else if (FieldType.IsArray)
            {
                ValueObject = Array.CreateInstance(FieldType.GetElementType(), _SLCM.GetObjectContainer(referenceID).ObjectFieldCount);
            }
            else
            {
                // Activator.CreateInstance needs a public parameterless constructor on the
                // declared type.
                ValueObject = System.Activator.CreateInstance(FieldType);
            }
            // Registered before the collection contents are loaded, so a reference back to this ID
            // while its contents load resolves to the same instance.
            _SLCM.SetSavedObjectReferenceItem(referenceID, ValueObject);
        }
    }
    
    /// <summary>
    /// Registers a StructContainer under the ID instead of the struct itself and creates a default
    /// instance of the field's type, which Activator can do for any struct.
    /// </summary>
    void UseStructFromLoadedList(int referenceID)
    {
        StructContainer structContainer = new StructContainer();
        _SLCM.SetSavedObjectReferenceItem(referenceID, structContainer);

        ValueObject = System.Activator.CreateInstance(FieldType);
    }

    /// <summary>
    /// Fills the resolved collection in a separate context bound to the referenced container; this
    /// context's ValueObject still holds the collection afterwards for ApplyFieldValue.
    /// </summary>
    private void LoadCollectionData(int referenceID)
    {
        SaveLoadContext cObj = _SLCM.AddNewSaveLoadContextProcedure();
        cObj.ActiveObjectContainer = _SLCM.GetObjectContainer(referenceID);
        cObj.ActiveObjectReference = ValueObject;
        cObj.ActiveObjectType = FieldType;
        cObj.LoadCollection();
        _SLCM.MoveContextProcedureOnIdleStack(cObj);
    }
    
    /// <summary>
    /// Loads the struct's fields into the boxed ValueObject; a struct that implements ISaveLoad
    /// runs its own LoadGame through LoadCaller with its field-count checks, while any other struct
    /// has all fields loaded by reflection.
    /// </summary>
    void LoadStructData(int referenceID)
    {
        SaveLoadContext cObj = _SLCM.AddNewSaveLoadContextProcedure();
        cObj.ActiveObjectContainer = _SLCM.GetObjectContainer(referenceID);
        cObj.ActiveObjectReference = ValueObject;
        cObj.ActiveObjectType = FieldType;
        if (FieldType.GetInterface("ISaveLoad") == null) { cObj.LoadAllFields(); } else { cObj.LoadCaller(); }
        _SLCM.MoveContextProcedureOnIdleStack(cObj);
    }

    /// <summary>
    /// Elements are stored under "0", "1", and so on, and dictionary values under "V0", "V1";
    /// generic collections are cleared first and read until the first missing index, and any
    /// exception is logged, which can leave a collection partly filled.
    /// </summary>
    public void LoadCollection()
    {
        try
        {
            int iCount = 0;

            if (ActiveObjectType.IsGenericType)
            {
                Type genTypeDef = ActiveObjectType.GetGenericTypeDefinition();

                if (genTypeDef == typeof(Dictionary<,>))
                {
                    var methodInfo = ActiveObjectType.GetMethod("Clear");
                    methodInfo.Invoke(ActiveObjectReference, null);
                    methodInfo = ActiveObjectType.GetMethod("Add");
                    Type keyType = ActiveObjectType.GetGenericArguments()[0];
                    Type valueType = ActiveObjectType.GetGenericArguments()[1];
                    // For example, {"a":1,"b":2} was saved as "0"="a", "V0"=1, "1"="b", "V1"=2;
                    // the loop reads pairs until "2" is missing.
                    fieldName = iCount.ToString();
                    SavedFieldData = ActiveObjectContainer.GetSavedField(fieldName);
                    while (SavedFieldData != null)
                    {
                        FieldType = keyType;
                        ProcessLoadFieldData();
                        // Copied at once because the next ProcessLoadFieldData overwrites
                        // ValueObject.
                        object getKey = ValueObject;
                        fieldName = "V" + iCount.ToString();
                        SavedFieldData = ActiveObjectContainer.GetSavedField(fieldName);
                        FieldType = valueType;
                        ProcessLoadFieldData();
                        object getValue = ValueObject;
                        methodInfo.Invoke(ActiveObjectReference, new object[] { getKey, getValue });
                        iCount++;
                        fieldName = iCount.ToString();
                        SavedFieldData = ActiveObjectContainer.GetSavedField(fieldName);
                    }
                }
                else if (genTypeDef == typeof(Stack<>)) // STACK PROCESSING (the only one to work backwards, as we need the array order of saved items)
                {
                    var methodInfo = ActiveObjectType.GetMethod("Clear");
                    methodInfo.Invoke(ActiveObjectReference, null);
                    methodInfo = ActiveObjectType.GetMethod("Push");
                    FieldType = ActiveObjectType.GetGenericArguments()[0];
                    fieldName = iCount.ToString();
                    SavedFieldData = ActiveObjectContainer.GetSavedField(fieldName);
                    // All entries are gathered first because they must be pushed in reverse.
                    List<ObjectField> comKey = new List<ObjectField>();

                    while (SavedFieldData != null)
                    {
                        comKey.Add(SavedFieldData);
                        iCount++;
                        fieldName = iCount.ToString();
                        SavedFieldData = ActiveObjectContainer.GetSavedField(fieldName);
                    }

                    iCount = 0;
                    for (int i = comKey.Count - 1; i >= 0; i--)
                    {
                        // fieldName is only used in messages here.
                        fieldName = iCount.ToString();
                        SavedFieldData = comKey[i];
                        ProcessLoadFieldData();
                        methodInfo.Invoke(ActiveObjectReference, new object[] { ValueObject });
                        iCount++;
                    }
                }
                else
                {
                    var methodInfo = ActiveObjectType.GetMethod("Clear");
                    methodInfo.Invoke(ActiveObjectReference, null);
                    if (genTypeDef == typeof(List<>) || genTypeDef == typeof(HashSet<>))
                    {
                        methodInfo = ActiveObjectType.GetMethod("Add");
                    }
                    else if (genTypeDef == typeof(LinkedList<>))
                    {
                        // GetMethod("AddLast") would be ambiguous because LinkedList<T> has more
                        // than one AddLast overload, so the first method with that name is taken.
                        methodInfo = ActiveObjectType.GetMethods().Where(m => m.Name == "AddLast").FirstOrDefault();
                    }
                    else // Queue<>
                    {
                        methodInfo = ActiveObjectType.GetMethod("Enqueue");
                    }
                    FieldType = ActiveObjectType.GetGenericArguments()[0];
                    fieldName = iCount.ToString();
                    SavedFieldData = ActiveObjectContainer.GetSavedField(fieldName);
                    while (SavedFieldData != null)
                    {
                        ProcessLoadFieldData();
                        methodInfo.Invoke(ActiveObjectReference, new object[] { ValueObject });
                        iCount++;
                        fieldName = iCount.ToString();
                        SavedFieldData = ActiveObjectContainer.GetSavedField(fieldName);
                    }
                }
            }
            else if (ActiveObjectType.IsArray)
            {
                // Arrays are not cleared: exactly ObjectFieldCount slots are overwritten, and
                // UseItemFromLoadedList already sized the array to that count.
                FieldType = ActiveObjectType.GetElementType();
                Array setArray = ActiveObjectReference as Array;
                iCount = 0;
                while (iCount < ActiveObjectContainer.ObjectFieldCount)
                {
                    fieldName = iCount.ToString();
                    SavedFieldData = ActiveObjectContainer.GetSavedField(fieldName);
                    ProcessLoadFieldData();
                    setArray.SetValue(ValueObject, iCount);
                    iCount++;
                }
            }
        }
        catch (Exception ex)
        {
            SLM.LogError("LoadCollection() Exception: " + ex.Message + ": " + ActiveObjectType.Name, ActiveObjectReference);
        }
    }

    //-----------------------------------------------------------------------
    // Saving
    //-----------------------------------------------------------------------

    /// <summary>
    /// Main FIELD/PROPERTY saving procedure
    /// </summary>
    public void SaveCaller()
    {
        // Same per-object reset as LoadCaller.
        _addedFields = 0;
        _AtLeastOneFieldRequired = true;

        if (SLM.fullDebugMode) SLM.Log("SAVE " + ActiveObjectType.Name + "\r\nLocation: " + ActiveObjectContainer.ObjectID);
        (ActiveObjectReference as ISaveLoad).SaveGame(this);

        // An object marked to skip on load is exempt, because the public save calls return early
        // in that state and zero fields is expected.
        if (_addedFields == 0 && _AtLeastOneFieldRequired && ActiveObjectContainer.SkipOnLoad == OC.EOCSkipOnLoad.DoNotSkip)
        {
            SLM.LogError("SAVE called on an empty object! " + ActiveObjectContainer.ObjectID + "/" + ActiveObjectContainer.ComponentName, ActiveObjectReference);
        }

        if (SLM.fullDebugMode) SLM.Log(string.Empty);
    }

    /// <summary>
    /// Mirrors LoadAllFieldsAndProperties, walking the same types in the same order so the saved
    /// names match what loading asks for.
    /// </summary>
    void SaveAllFieldsAndProperties()
    {
        Type mySelf = ActiveObjectType;
        while (mySelf != null && mySelf != typeof(MonoBehaviour))
        {
            var fields = mySelf.GetFields(BINDING_FLAGS);
            foreach (var fi in fields)
            {
                FieldInfo = fi;
                SaveField(fi.Name);
            }
			var properties = mySelf.GetProperties(BINDING_FLAGS);
			foreach (var pi in properties)
			{
                FieldInfo = pi;
				SaveField(pi.Name);
			}
			mySelf = mySelf.BaseType;
        }
    }

    /// <summary>
    /// Mirrors LoadAllFields for saving.
    /// </summary>
    void SaveAllFields()
    {
        Type mySelf = ActiveObjectType;
        while (mySelf != null && mySelf != typeof(MonoBehaviour))
        {
            var fields = mySelf.GetFields(BINDING_FLAGS);
            foreach (var fi in fields)
            {
                FieldInfo = fi;
                SaveField(fi.Name);
            }
            mySelf = mySelf.BaseType;
        }
    }

    /// <summary>
    /// Counts as a field so an object that only saves its prefab does not trigger the empty-object
    /// error; ActiveObjectReference must be a Component, since its GameObject's transform is passed
    /// on.
    /// </summary>
    void SavePrefabData(string prefabName, bool autoSetEnabled)
    {
        _addedFields = _addedFields + 1;

        ActiveObjectContainer.SetPrefab(prefabName, (ActiveObjectReference as Component).gameObject.transform, autoSetEnabled);
        if (SLM.fullDebugMode) SLM.Log("Prefab set: " + prefabName);
    }

    /// <summary>
    /// Resolves the member unless the bulk loops preset it, reads its declared type and current
    /// value, then dispatches; unlike LoadField, a member that does not exist is not counted.
    /// </summary>
    void SaveField(string variable)
    {
        fieldName = variable;
        if (FieldInfo == null)
        {
            FieldInfo = GetFieldInfo(ActiveObjectType);
            if (FieldInfo == null)
            {
                FieldInfo = GetPropertyInfo(ActiveObjectType);
                if (FieldInfo == null)
                {
                    SLM.LogError("FIELD/PROPERTY DOES NOT EXIST: " + fieldName, ActiveObjectReference);
                    return;
                }
            }
        }
        if (FieldInfo is FieldInfo)
        {
            FieldType = (FieldInfo as FieldInfo).FieldType;
            FieldObject = (FieldInfo as FieldInfo).GetValue(ActiveObjectReference);
        }
        else
        {
            FieldType = (FieldInfo as PropertyInfo).PropertyType;
            FieldObject = (FieldInfo as PropertyInfo).GetValue(ActiveObjectReference, null);
        }
        _addedFields = _addedFields + 1;
		// Records each distinct module name of a saved field's type in the manager's unik list.
		if(!_SLCM.unik.Contains(FieldType.Module.Name))
		{
			_SLCM.unik.Add(FieldType.Module.Name);
		}
        ProcessFieldData();
        FieldInfo = null;
    }

    /// <summary>
    /// The caller supplies the type, so a value with no backing member, such as a transform
    /// component, is saved under any name.
    /// </summary>
    void SaveCustomField(string cFieldName, Type cFieldType, object cFieldValue)
    {
        fieldName = cFieldName;
        FieldType = cFieldType;
        FieldObject = cFieldValue;
		if(!_SLCM.unik.Contains(FieldType.Module.Name)) _SLCM.unik.Add(FieldType.Module.Name);
		_addedFields = _addedFields + 1;
        ProcessFieldData();
    }

    //----------------------------------

    void ProcessFieldData()
    {
		// Types routed to DisplayUnhandledWarning are not written, so a later load reports the
		// name as not saved.
		if (!FieldType.IsValueType && FieldType != typeof(string)) // IReferenceable
		{
            if (FieldType.IsGenericType) // IReferenceable - NormalCollection/KVPCollection/OtherCollection
            {
                var genTypeDef = FieldType.GetGenericTypeDefinition();
                if (genTypeDef == typeof(List<>))
                {
                    HandleReferenceField(EReferenceFieldType.NormalCollection);
                }
                else if (genTypeDef == typeof(Dictionary<,>))
                {
                    HandleReferenceField(EReferenceFieldType.KVPCollection);
                }
                else if (genTypeDef == typeof(LinkedList<>)
                    || genTypeDef == typeof(HashSet<>)
                    || genTypeDef == typeof(Queue<>)
                    || genTypeDef == typeof(Stack<>))
                {
                    HandleReferenceField(EReferenceFieldType.NormalCollection);
                }
                else
                {
                    DisplayUnhandledWarning(fieldName, FieldType.Name);
                }
            }
            else if (FieldType.IsArray) // IReferenceable - NormalCollection
            {
                HandleReferenceField(EReferenceFieldType.NormalCollection);
            }
            else if (FieldType.IsClass || FieldType.IsInterface) // IReferenceable - ClassInterface
            {
                HandleReferenceField(EReferenceFieldType.ClassInterface);
            }
            else //---    This should not happen
            {
                DisplayUnhandledWarning(fieldName, FieldType.Name);
            }
        }
        else if (FieldType.IsValueType || FieldType == typeof(string)) // ValueType or String
        {
			if (FieldType.IsPrimitive || FieldType.IsEnum || FieldType == typeof(string)) // Value (handles strings as a reference because of immutability)
			{
                HandleValueField();
            }
            else // ValueStruct
            {
                HandleStructField();
            }
        }
        else //---    This should not happen
        {
            DisplayUnhandledWarning(fieldName, FieldType.Name);
        }
    }

    //----------------------------------

    private void HandleReferenceField(EReferenceFieldType refFieldType)
    {
        // -1 is written for null, for a non-ISaveLoad class reference and for a destroyed Unity
        // object, so each of these loads back as null.
        int foundReferenceID = -1;

        // Only plain class or interface references must implement ISaveLoad; collections and
        // arrays are exempt.
        if (refFieldType == EReferenceFieldType.ClassInterface && FieldObject is ISaveLoad == false && FieldObject != null)
        {
            DisplayISaveLoadWarning(fieldName, FieldType.Name);
        }
        else if (FieldObject != null)
        {
            // UnityEngine.Object overrides Equals so a destroyed object equals null while its C#
            // reference is still non-null.
            if (!FieldObject.Equals(null))
            {
                foundReferenceID = _SLCM.UseItemFromSavedList(FieldObject, FieldType);
                if (refFieldType != EReferenceFieldType.ClassInterface)
                {
                    // The collection's elements are saved by a nested context into the container
                    // that belongs to this ID.
                    SaveCollectionData(foundReferenceID);
                }
            }
            else
            {
                SLM.LogError(string.Format("Trying to save an object that Equals( null ) but is not null (null will be saved)! Owner: '{0}', Type: {1}.", ActiveObjectReference, FieldType), null);
            }
        }

        // Only the ID is stored in this container; the referenced object's data lives under the
        // ID.
        ValueObject = foundReferenceID;
        AddFieldToContainer();
    }

    /// <summary>
    /// Primitives, enums and strings are stored directly as the field's value.
    /// </summary>
    private void HandleValueField()
    {
        ValueObject = FieldObject;
        AddFieldToContainer();
    }

    /// <summary>
    /// A boxed struct is never null, so null reaches this handler only for an empty
    /// Nullable&lt;T&gt; and is stored as -1.
    /// </summary>
    void HandleStructField()
    {
        int foundReferenceID = -1;
        if (FieldObject != null)
        {
            foundReferenceID = _SLCM.UseStructFromSavedList(FieldObject, FieldType);
            SaveStructData(foundReferenceID);
        }
        ValueObject = foundReferenceID;
        AddFieldToContainer();
    }

    /// <summary>
    /// Stores one entry, recording the value's runtime type when the declared type is an interface
    /// or abstract; for example, an IWeapon field holding a Sword records Sword, which loading then
    /// instantiates.
    /// </summary>
    private void AddFieldToContainer()
    {
        if (FieldObject != null && (FieldType.IsInterface || FieldType.IsAbstract))
        {
            addReturn = ActiveObjectContainer.AddField(fieldName, FieldObject.GetType(), ValueObject);
            // The type's full name is added to the manager's unik list once.
            if (!_SLCM.unik.Contains(FieldObject.GetType().FullName)) _SLCM.unik.Add(FieldObject.GetType().FullName);
        }
        else
        {
            addReturn = ActiveObjectContainer.AddField(fieldName, FieldType, ValueObject);
            if(!_SLCM.unik.Contains(FieldType.FullName)) _SLCM.unik.Add(FieldType.FullName);
        }

        // The same name added twice to one container is reported, for example a member listed both
        // by Field and by AllFields.
        if (addReturn == OC.EOCReturn.Duplicate)
        {
            SLM.LogError("FIELD IS ADDED to SAVE MULTIPLE TIMES: " + fieldName + " (" + FieldType.Name + ")", ActiveObjectReference);
        }
        if (SLM.fullDebugMode) SLM.Log(fieldName + " (" + FieldType.Name + ") = " + ValueObject);
    }

    /// <summary>
    /// Mirrors LoadCollectionData: FieldObject is the live collection whose elements the nested
    /// context writes.
    /// </summary>
    private void SaveCollectionData(int referenceID)
    {
        SaveLoadContext cObj = _SLCM.AddNewSaveLoadContextProcedure();
        cObj.ActiveObjectContainer = _SLCM.GetObjectContainer(referenceID);
        cObj.ActiveObjectReference = FieldObject;
        cObj.ActiveObjectType = FieldType;
        cObj.SaveCollection();
        _SLCM.MoveContextProcedureOnIdleStack(cObj);
    }

    /// <summary>
    /// Mirrors LoadStructData, using SaveCaller for ISaveLoad structs and SaveAllFields for any
    /// other struct.
    /// </summary>
    void SaveStructData(int referenceID)
    {
        SaveLoadContext cObj = _SLCM.AddNewSaveLoadContextProcedure();
        cObj.ActiveObjectContainer = _SLCM.GetObjectContainer(referenceID);
        cObj.ActiveObjectReference = FieldObject;
        cObj.ActiveObjectType = FieldType;
        if (FieldType.GetInterface("ISaveLoad") == null) { cObj.SaveAllFields(); } else { cObj.SaveCaller(); }
        _SLCM.MoveContextProcedureOnIdleStack(cObj);
    }
    
    /// <summary>
    /// Writes elements under the index names that LoadCollection reads back; the non-generic
    /// IDictionary gives each pair as a DictionaryEntry.
    /// </summary>
    public void SaveCollection()
    {
        int iCount = 0;

        if (ActiveObjectType.IsGenericType)
        {
            Type genTypeDef = ActiveObjectType.GetGenericTypeDefinition();

            if (genTypeDef == typeof(Dictionary<,>))
            {
                Type keyType = ActiveObjectType.GetGenericArguments()[0];
                Type valueType = ActiveObjectType.GetGenericArguments()[1];

                foreach (System.Collections.DictionaryEntry item in ActiveObjectReference as System.Collections.IDictionary)
                {
                    fieldName = iCount.ToString();
                    FieldType = keyType;
                    FieldObject = item.Key;
                    ProcessFieldData();
                    fieldName = "V" + iCount.ToString();
                    FieldType = valueType;
                    FieldObject = item.Value;
                    ProcessFieldData();
                    iCount++;
                }
            }
            else
            {
                // List, HashSet, LinkedList, Queue and Stack are saved in their enumeration order;
                // for Stack that is top first, which LoadCollection reverses.
                FieldType = ActiveObjectType.GetGenericArguments()[0];
				foreach (object item in ActiveObjectReference as System.Collections.IEnumerable)
                {
                    fieldName = iCount.ToString();
                    FieldObject = item;
                    ProcessFieldData();
                    iCount++;
                }
            }
        }
        else if (ActiveObjectType.IsArray)
        {
            // Enumerating an Array visits every element, so the number of saved entries equals
            // Length, which loading uses to size the array.
            FieldType = ActiveObjectType.GetElementType();
            foreach (object item in ActiveObjectReference as Array)
            {
                fieldName = iCount.ToString();
                FieldObject = item;
                ProcessFieldData();
                iCount++;
            }
        }
    }

    //-----------------------------------------------------------------------
    // No context - Required by ISaveLoadContext
    //-----------------------------------------------------------------------

    public int Version
    {
        get
        {
            // Passed through from the manager so ISaveLoad implementations can branch on it.
            return _SLCM.Version;
        }
    }

    //-----------------------------------------------------------------------
    // Reset - No context
    //-----------------------------------------------------------------------

    /// <summary>
    /// Sets all class fields to default.
    /// Required by context manager.
    /// </summary>
    public void Reset()
    {
        // _addedFields and _AtLeastOneFieldRequired are not cleared here; SaveCaller and
        // LoadCaller reset them.
        ActiveObjectContainer = null;
        ActiveObjectReference = null;
        ActiveObjectType = null;

        fieldName = string.Empty;
        FieldType = null;
        FieldObject = null;
        ValueObject = null;
        ReturnObject = null;
        FieldInfo = null;
        SavedFieldData = null;
    }

    //-----------------------------------------------------------------------
    // Public methods
    //-----------------------------------------------------------------------

    /// <summary>
    /// Saves/Loads a variable
    /// </summary>
    /// <param name="variable">Variable name to save/load</param>
    public void Field(string variable)
    {
        // While saving, an object marked to skip on load saves nothing; loading always reads.
        if (_SLCM.CTXState == SaveLoadContextManager.ECTXState.Saving)
        {
            if (ActiveObjectContainer.SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip) return;
            SaveField(variable);
        }
        else
        {
            LoadField(variable);
        }
    }

	/// <summary>
	/// Saves/Loads a transform under a custom name
	/// </summary>
	/// <param name="customName">The new variable name</param>
	/// <param name="reference">The transform to save/load</param>
	/// <param name="savePosition">[Transform] Save the position</param>
	/// <param name="saveRotation">[Transform] Save the rotation</param>
	/// <param name="saveScale">[Transform] Save the scale</param>
	public void Trans(string customName, Transform reference, bool savePosition = true, bool saveRotation = false, bool saveScale = false)
    {
		// Entries are named with the suffixes "_#P", "_#R" and "_#S": position is world space,
		// while rotation and scale are local. Loading must pass the same flags as saving, for
		// example Trans("door", t, true, true) both times.
		if (_SLCM.CTXState == SaveLoadContextManager.ECTXState.Saving)
        {
			if (ActiveObjectContainer.SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip) return;
			if(savePosition)
			{
				Vector3 position = reference.position;
				SaveCustomField(customName + "_#P", typeof(Vector3), position);
			}
			if(saveRotation)
			{
				Quaternion rotation = reference.localRotation;
				SaveCustomField(customName + "_#R", typeof(Quaternion), rotation);
			}
			if(saveScale)
			{
				Vector3 scale = reference.localScale;
				SaveCustomField(customName + "_#S", typeof(Vector3), scale);
			}
        }
        else
        {
			if(savePosition)
			{
				// The current value is passed in so the transform keeps it when the entry is
				// missing.
				Vector3 position = (Vector3)LoadCustomField(customName + "_#P", reference.position);
				reference.position = position;
			}
			if(saveRotation)
			{
				Quaternion rotation = (Quaternion)LoadCustomField(customName + "_#R", reference.localRotation);
				reference.localRotation = rotation;
			}
			if(saveScale)
			{
				Vector3 scale = (Vector3)LoadCustomField(customName + "_#S", reference.localScale);
				reference.localScale = scale;
			}
        }
    }

	/// <summary>
	/// Convenience overload that uses the GameObject's transform.
	/// </summary>
	public void Trans(string fieldName, GameObject reference, bool savePosition = true, bool saveRotation = false, bool saveScale = false)
	{
		Trans(fieldName, reference.transform, savePosition, saveRotation, saveScale);
	}

    /// <summary>
    /// Saves/Loads variable under a new name
    /// </summary>
    /// <param name="customName">The new variable name</param>
    /// <param name="parameterValue">The variable to save</param>
    public object Custom<T>(string customName, T parameterValue)
    {
        // Saving records the runtime type, so an argument held as a base type saves as its derived
        // type, and typeof(T) is used only when the value is null; saving returns null, while
        // loading returns the stored value or the passed one when nothing was saved.
        if (_SLCM.CTXState == SaveLoadContextManager.ECTXState.Saving)
        {
            if (ActiveObjectContainer.SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip) return null;
            Type parameterType;
            if (parameterValue == null)
            {
                parameterType = typeof(T);
            }
            else
            {
                parameterType = parameterValue.GetType();
            }
            SaveCustomField(customName, parameterType, parameterValue);
            return null;
        }
        else
        {
            return LoadCustomField(customName, parameterValue);
        }
    }

    /// <summary>
    /// The typed form callers assign from: saving leaves the caller's value as it is, loading gives
    /// the stored one.
    /// </summary>
    T ISaveLoadContext.Custom<T>(string customName, T parameterValue)
    {
        object value = Custom(customName, parameterValue);
        if (_SLCM.CTXState == SaveLoadContextManager.ECTXState.Saving)
            return parameterValue;
        // A stored value of another type than T throws InvalidCastException here.
        return value == null ? default(T) : (T)value;
    }

    /// <summary>
    /// Load-only form with no current value to reuse; saving has nothing to write, so it only logs
    /// an error.
    /// </summary>
    public object Custom(string customName)
    {
        if (_SLCM.CTXState == SaveLoadContextManager.ECTXState.Saving)
        {
            if (ActiveObjectContainer.SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip) return null;
            SLM.LogError("CUSTOM FIELD (" + customName + ") value parameter missing!", ActiveObjectReference);
            return null;
        }
        return LoadCustomField(customName);
    }

    /// <summary>
    /// Saves prefab reference
    /// </summary>
    /// <param name="prefabName">The custom prefab name [must be unique in its own itemplate!]</param>
    /// <param name="autoSetEnabled">Automatic clone activation from prefab parent save flag</param>
    public void Prefab(string prefabName, bool autoSetEnabled = true)
    {
        // Runs the same way whether the manager is saving or loading.
        SavePrefabData(prefabName, autoSetEnabled);
    }

    /// <summary>
    /// Saves/Loads all class public and non-public non-static fields and properties
    /// </summary>
    public void AllFieldsAndProperties()
    {
        // Saving is skipped entirely for objects marked to skip on load.
        if (_SLCM.CTXState == SaveLoadContextManager.ECTXState.Saving)
        {
            if (ActiveObjectContainer.SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip) return;
            SaveAllFieldsAndProperties();
        }
        else
        {
            LoadAllFieldsAndProperties();
        }
    }

    /// <summary>
    /// Saves/Loads all class public and non-public non-static fields
    /// </summary>
    public void AllFields()
    {
        // Same skip rule as AllFieldsAndProperties.
        if (_SLCM.CTXState == SaveLoadContextManager.ECTXState.Saving)
        {
            if (ActiveObjectContainer.SkipOnLoad != OC.EOCSkipOnLoad.DoNotSkip) return;
            SaveAllFields();
        }
        else
        {
            LoadAllFields();
        }
    }

    /// <summary>
    /// Disables the check that at least one field is saved/loaded for the current object.
    /// </summary>
    public void Empty()
    {
        // Must be called during SaveGame or LoadGame, because SaveCaller and LoadCaller reset the
        // flag before calling them.
        _AtLeastOneFieldRequired = false;
    }

    /// <summary>
    /// Prefabs and interface methods
    /// </summary>
    /// <param name="condition">Skip condition</param>
    public void SkipOnLoad(bool condition = true, bool keepObject = false)
    {
        // Has an effect only while saving, and never overrides the automatically set skip states.
        // Field, Custom, Trans and the bulk calls return early once the state is not DoNotSkip, so
        // calling this before them turns the object's later saves into no-ops.
        if (_SLCM.CTXState == SaveLoadContextManager.ECTXState.Saving)
        {
			if ( ActiveObjectContainer.SkipOnLoad != OC.EOCSkipOnLoad.SkipOnLoadAutoSet
				&& ActiveObjectContainer.SkipOnLoad != OC.EOCSkipOnLoad.SkipOnLoadAutoSetKeep )
			{
				if (condition)
				{
					ActiveObjectContainer.SkipOnLoad = keepObject ? OC.EOCSkipOnLoad.SkipOnLoadSetKeep : OC.EOCSkipOnLoad.SkipOnLoadSet;
				}
				else
				{
					ActiveObjectContainer.SkipOnLoad = OC.EOCSkipOnLoad.DoNotSkip;
				}
			}
        }
    }

    //-----------------------------------------------------------------------
    // Display warnings
    //-----------------------------------------------------------------------

    void DisplayUnhandledWarning(string fieldName, string fieldType)
    {
        // Logged with the owning object so the message can be traced to it.
        SLM.LogError(string.Format("UNSUPPORTED FIELD TYPE: {0} ({1})", fieldName, fieldType), ActiveObjectReference);
    }

    /// <summary>
    /// Raised when a class or interface reference does not implement ISaveLoad; -1 is then saved
    /// for it.
    /// </summary>
    void DisplayISaveLoadWarning(string fieldName, string fieldType)
    {
        SLM.LogError(string.Format("Reference does not implement ISaveLoad: {0} ({1})", fieldName, fieldType), ActiveObjectReference);
    }

    //-----------------------------------------------------------------------
    // Get reflectionInfo
    //-----------------------------------------------------------------------

    /// <summary>
    /// Getting ReflectionInfo - main method and it's recursive iterations
    /// </summary>
    /// <param name="ContainerObjectType">The object type</param>
    /// <returns>The object type's reflection info</returns>
    FieldInfo GetFieldInfo(Type ContainerObjectType)
    {
        // Walks up the base types, which reaches private fields declared on base classes;
        // GetInterface matches by simple name and includes inherited interfaces, so the walk ends
        // at the first ancestor that does not implement ISaveLoad, such as MonoBehaviour.
        if (ContainerObjectType.GetInterface("ISaveLoad") == null || ContainerObjectType == null) return null;
        FieldInfo m_GetField = ContainerObjectType.GetField(fieldName, SaveLoadContext.BINDING_FLAGS);
        if (m_GetField != null) return m_GetField;
        return GetFieldInfo(ContainerObjectType.BaseType);
    }

    /// <summary>
    /// Getting ReflectionInfo - main method and it's recursive iterations
    /// </summary>
    /// <param name="ContainerObjectType">The object type</param>
    /// <returns>The object type's reflection info</returns>
    PropertyInfo GetPropertyInfo(Type ContainerObjectType)
    {
        // Same walk as GetFieldInfo, searching properties.
        if (ContainerObjectType.GetInterface("ISaveLoad") == null || ContainerObjectType == null) return null;
        PropertyInfo m_GetField = ContainerObjectType.GetProperty(fieldName, SaveLoadContext.BINDING_FLAGS);
        if (m_GetField != null) return m_GetField;
        return GetPropertyInfo(ContainerObjectType.BaseType);
    }
}
