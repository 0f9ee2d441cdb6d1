using UnityEngine;

/// <summary>
/// What an ISaveLoad object sees of the save system. The same calls save while a game is being
/// saved and load while it is being loaded, so SaveGame and LoadGame can share one body.
/// SaveLoadContext is the implementation.
/// </summary>
public interface ISaveLoadContext
{
    /// <summary>
    /// Version of the save game being written or read (the context version of its header).
    /// </summary>
    int Version { get; }

    /// <summary>
    /// Saves/Loads a field or property of the object under its own name.
    /// </summary>
    /// <param name="variable">Field or property name</param>
    void Field(string variable);

    /// <summary>
    /// Saves/Loads the position (world), rotation and scale (local) of a transform under a custom
    /// name. The flags must be the same when loading as when saving.
    /// </summary>
    void Trans(string customName, Transform reference, bool savePosition = true, bool saveRotation = false, bool saveScale = false);

    /// <summary>
    /// Saves/Loads the transform of a game object under a custom name.
    /// </summary>
    void Trans(string customName, GameObject reference, bool savePosition = true, bool saveRotation = false, bool saveScale = false);

    /// <summary>
    /// Saves a value under a custom name and gives the value back; when loading, returns the
    /// stored value (a reference object passed in is filled when it has the saved type).
    /// </summary>
    T Custom<T>(string customName, T parameterValue);

    /// <summary>
    /// Returns the value stored under a custom name (load only).
    /// </summary>
    object Custom(string customName);

    /// <summary>
    /// Records that the object is an instance of the named prefab, so that loading creates it.
    /// </summary>
    void Prefab(string prefabName, bool autoSetEnabled = true);

    /// <summary>
    /// Declares that the object stores nothing, so an empty save of it is no error.
    /// </summary>
    void Empty();

    /// <summary>
    /// Marks the object to be skipped when loading (something else recreates it); keepObject
    /// keeps the object in the loaded scene.
    /// </summary>
    void SkipOnLoad(bool condition = true, bool keepObject = false);
}
