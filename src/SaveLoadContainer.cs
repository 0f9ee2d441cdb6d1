/*
 * Component that the save-load system handles itself. FetchSaveableObjects collects it like any
 * other ISaveLoad component, but both interface methods throw NotSupportedException. Anything
 * handling the collected components must therefore deal with this type without calling SaveGame or
 * LoadGame on it.
 */
using UnityEngine;

/// <summary>
/// A systemclass used by the SaveLoadSystem
/// </summary>
public class SaveLoadContainer : MonoBehaviour, ISaveLoad
{
    #region ISaveLoad implementation

    /// <summary>
    /// Should not be called, the SaveLoadSystem does it self
    /// </summary>
    /// <param name="ctx">The SaveLoadContector</param>
    public void LoadGame(ISaveLoadContext ctx)
    {
        throw new System.NotSupportedException();
    }

    /// <summary>
    /// should not be called, the SaveLoadSystem does it self
    /// </summary>
    /// <param name="ctx">The SaveLoadContector</param>
    public void SaveGame(ISaveLoadContext ctx)
    {
        throw new System.NotSupportedException();
    }

    #endregion
}
