/*
 * Stores an IUnit reference and exposes it read-write through the IUnitProxy unit property.
 */
using UnityEngine;

public class UnitProxy : MonoBehaviour, IUnitProxy
{
    [SerializeField]
    private IUnit _unit;

    public IUnit unit
    {
        get
        {
            return _unit;
        }
        set
        {
            _unit = value;
        }
    }
}
