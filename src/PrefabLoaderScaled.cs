/*
 * Loads like its base, but sets the instance's local scale under the container before activation.
 */
using UnityEngine;

public class PrefabLoaderScaled : PrefabLoader
{
    public Vector3 scale = Vector3.one;

    public PrefabLoaderScaled() : base()
    {
    }

    protected override void OnLoad(GameObject inactiveInstance)
    {
        base.OnLoad(inactiveInstance);
        inactiveInstance.transform.localScale = scale;
    }
}
