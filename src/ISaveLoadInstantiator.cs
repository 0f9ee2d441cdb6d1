using UnityEngine;

/// <summary>
/// Creates the objects of a save game that are prefab instances. While loading, the save system
/// sets SaveLoadContextManager.ObjectData to the saved prefab entry and asks an instantiator for
/// the game object to load it into.
/// </summary>
public interface ISaveLoadInstantiator
{
    /// <summary>
    /// Transform of the instantiator (a component).
    /// </summary>
    Transform transform { get; }

    /// <summary>
    /// Returns the game object for the saved entry ctx.ObjectData, or null if this instantiator
    /// cannot make it.
    /// </summary>
    GameObject LoadGameInstantiator(SaveLoadContextManager ctx);
}
