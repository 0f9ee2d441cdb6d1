/*
 * Base for settings components, one per GameObject. Init runs the subclass's own setup first, then
 * initializes every subsettings component on the same object, passing this object and the shared
 * prefab-to-instance map.
 */
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public abstract class BaseSettings : MonoBehaviour {
    protected abstract void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict);

    /// <summary>
    /// The subclass's state is set before any subsettings runs, so subsettings can read from their
    /// owner during their own Init.
    /// </summary>
    public void Init(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict) {
        InitInternal(prefabToInstanceDict);

        foreach (var subsettings in GetComponents<BaseSubsettings>()) {
            subsettings.Init(this, prefabToInstanceDict);
        }
    }
    
    public T Subsettings<T>() where T : BaseSubsettings {
        return GetComponent<T>();
    }
    
    /// <summary>
    /// Delegates to the static lookup and passes this object as the context argument.
    /// </summary>
    public TSettings Resolve<TSettings>(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict, TSettings prefab) where TSettings : BaseSettings {
        return GameSettings.Resolve(prefabToInstanceDict, prefab, this);
    }

    public T GetSubsettings<T>() where T : BaseSubsettings {
        return GetComponent<T>();
    }
}
