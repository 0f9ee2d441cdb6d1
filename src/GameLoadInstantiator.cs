/*
 * Creates objects during a load from the Resources prefab named in the context's object data.
 * LoadGameInstantiator returns a new instance, or null when nothing at that path loads as a
 * GameObject.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameLoadInstantiator : MonoBehaviour, ISaveLoadInstantiator
{
    public List<GameObject> prefabs = new List<GameObject>();

    #region Logic
    public GameObject LoadGameInstantiator(SaveLoadContextManager ctx)
    {
        object o = Resources.Load(ctx.ObjectData.PrefabName);
        if (o != null && o is GameObject)
        {
            return Instantiate<GameObject>(o as GameObject);
        }

        return null;
    }
    #endregion
}
