using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Settings of multiple-structure selection (drag select, shift-click, control groups): the
/// MultipleStructuresUnit's unit settings and how many structures one may hold. GameSettings finds
/// it under "Units/MultipleStructures".
/// </summary>
public class MultipleStructuresSettings : UnitSettings
{
    /// <summary>
    /// The multiple-selection panel shows one cell a structure, so this should not exceed its cell
    /// count.
    /// </summary>
    [Tooltip("Most structures one multiple selection can hold.")]
    [SerializeField]
    private int _maxMultipleStructuresCount = 12;

    public int maxMultipleStructuresCount { get { return _maxMultipleStructuresCount; } }

    /// <summary>
    /// A selection of fewer than two structures is no multiple selection, so the limit is kept at
    /// two or more.
    /// </summary>
    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        _maxMultipleStructuresCount = Mathf.Max(2, _maxMultipleStructuresCount);
    }
}
