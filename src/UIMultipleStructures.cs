/*
 * Shows one cell per structure in a multi-structure selection, keeping the list position of each
 * cell equal to its structure's index. Add, remove and selection events from the unit drive the
 * cells. Update refreshes each cell's can-lift state every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIMultipleStructures : UIUnitControlBlock
{
    /// <summary>
    /// This is the index of the cell drawn as selected. It starts at 0 and is only replaced by an
    /// in-range index.
    /// </summary>
    private int _selected;
    private MultipleStructuresUnit multipleStructuresUnit;
    private List<UIMultipleStructuresCell> structureCells = new List<UIMultipleStructuresCell>();

    public MultipleStructuresUnit MultipleStructuresUnit { get { return multipleStructuresUnit; } }

    private void Awake()
    {
        // Passing true includes inactive cells, so the pool also holds cells that are hidden at
        // startup.
        structureCells.AddRange(GetComponentsInChildren<UIMultipleStructuresCell>(true)); // true -> include inactive
        for (int i = 0; i < structureCells.Count; ++i)
            structureCells[i].Init(this);
    }

    void Update()
    {
        if (multipleStructuresUnit == null)
            return;

        // Indexes cells by structure index, so there must be at least as many cells as structures.
        for (int i = 0; i < multipleStructuresUnit.structures.Count; ++i)
            structureCells[i].RefreshCanLift(multipleStructuresUnit.structures[i].CanLift());
    }

    public override void SetUnit(IUnit unit)
    {
        if (multipleStructuresUnit != null)
        {
            multipleStructuresUnit.OnStructuresStructureAdded -= OnStructuresStructureAdded_Handler;
            multipleStructuresUnit.OnStructuresStructureRemoved -= OnStructuresStructureRemoved_Handler;
            multipleStructuresUnit.OnSelectedStructureChanged -= OnSelectedStructureChanged_Handler;
            // The old unit is released and every cell cleared before switching. Reference and
            // Dereference are paired across successive SetUnit calls.
            multipleStructuresUnit.Dereference();

            for (int i = 0; i < structureCells.Count; ++i)
                structureCells[i].SetStructure(null);
        }
        multipleStructuresUnit = unit as MultipleStructuresUnit;
        if (multipleStructuresUnit != null)
        {
            multipleStructuresUnit.Reference();
            multipleStructuresUnit.OnStructuresStructureAdded += OnStructuresStructureAdded_Handler;
            multipleStructuresUnit.OnStructuresStructureRemoved += OnStructuresStructureRemoved_Handler;
            multipleStructuresUnit.OnSelectedStructureChanged += OnSelectedStructureChanged_Handler;

            RefreshButtons();
        }
    }

    /// <summary>
    /// Fills the first cells with the structures in order, then hides the rest, and marks the
    /// unit's selected index.
    /// </summary>
    private void RefreshButtons()
    {
        int i = 0;
        for (; i < multipleStructuresUnit.structures.Count; ++i)
            structureCells[i].SetStructure(multipleStructuresUnit.structures[i]);
        for (; i < structureCells.Count; ++i)
            structureCells[i].SetStructure(null);

        SelectButton(multipleStructuresUnit.selectedIndex);
    }

    private void ShowCell(StructureController sc, int idx)
    {
        structureCells[idx].SetStructure(sc);
    }

    /// <summary>
    /// Moves the hidden cell to the end of the list and the hierarchy. Later cells shift down by
    /// one to match the structures' new indices. For example, removing index 1 from [c0, c1, c2]
    /// gives [c0, c2, c1], and c2 now shows the structure at index 1.
    /// </summary>
    private void HideCell(int idx)
    {
        var button = structureCells[idx];
        button.SetStructure(null);
        button.transform.SetAsLastSibling();
        button.SetSelected(false);
        structureCells.RemoveAt(idx);
        structureCells.Add(button);
    }

    /// <summary>
    /// The old cell is always deselected first. An out-of-range index such as -1 leaves no cell
    /// marked and keeps the old _selected value.
    /// </summary>
    private void SelectButton(int idx)
    {
        structureCells[_selected].SetSelected(false);
        if (0 <= idx && idx < structureCells.Count)
        {
            _selected = idx;
            structureCells[_selected].SetSelected(true);
        }
    }

    private void OnStructuresStructureAdded_Handler(MultipleStructuresUnit msUnit, IList<StructureController> structures, StructureController structure, int index)
    {
        ShowCell(structure, index);
    }

    private void OnStructuresStructureRemoved_Handler(MultipleStructuresUnit msUnit, IList<StructureController> structures, StructureController structure, int index)
    {
        HideCell(index);
    }

    private void OnSelectedStructureChanged_Handler(MultipleStructuresUnit msUnit, StructureController structure, int index)
    {
        SelectButton(index);
    }
}
