/*
 * Scales each loaded prefab instance by the parent unit's radius times a per-axis ratio, or to
 * unit scale when Awake finds no IUnit in the parents.
 */
using UnityEngine;

public class PrefabLoaderUnitScaled : PrefabLoader
{
    IUnit unit;
    public Vector3 ratio = Vector3.one;

    protected override void Awake()
    {
        base.Awake();
        unit = GetComponentInParent<IUnit>();
    }

    protected override void OnLoad(GameObject inactiveInstance)
    {
        base.OnLoad(inactiveInstance);
        inactiveInstance.transform.localScale = unit == null ? Vector3.one : unit.radius * ratio;
    }
}
