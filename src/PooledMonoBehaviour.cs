using System;
using UnityEngine;

/// <summary>
/// This component is added to a <see cref="GameObject"/> instantiated from a <see cref="Pool"/>.
/// </summary>
public class PooledMonoBehaviour : MonoBehaviour
{
    [HideInInspector]
    public Action<GameObject> destroyFunction;

    /// <summary>
    /// A single delegate to Object.Destroy, shared by all instances.
    /// </summary>
    private static Action<GameObject> _Destroy;

    /// <summary>
    /// By default the object is destroyed. Pool replaces this with ReturnInstance right after
    /// getting or adding the component.
    /// </summary>
    public PooledMonoBehaviour()
    {
        if (_Destroy == null)
            _Destroy = new Action<GameObject>(UnityEngine.Object.Destroy);
        destroyFunction = _Destroy;
    }

    /// <summary>
    /// Use when our script needs to destroy this <see cref="GameObject"/>.
    /// It will attempt to destroy with the <see cref="destroyFunction"/> or, if it has none specified, will just call <see cref="UnityEngine.Object.Destroy(UnityEngine.Object)"/> with <see cref="Component.gameObject"/>.
    /// </summary>
    public virtual void Destroy()
    {
        if (destroyFunction != null)
        {
            destroyFunction(gameObject);
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
