/*
 * Keeps a HighlightingSwitch on a game object in step with a unit's selected, highlighted and
 * color state, and, for structures, with their multiple-selection state. The constructor reuses or
 * adds the switch and subscribes to the unit's change events. Each handler checks that the event
 * came from the tracked unit, then recomputes both color and visibility. When the unit is
 * destroyed, the highlight is hidden and every subscription the constructor added is removed.
 */
using Extensions.UnityEngine;
using UnityEngine;

public class UnitHighlightingSwitchController
{
    private IUnit _Unit;
    private HighlightingSwitch _HighlightingSwitch;

    public UnitHighlightingSwitchController(IUnit Unit, GameObject switchOwner)
    {
        _Unit = Unit;

        // With no unit, no switch is fetched and nothing is subscribed, so Show, Hide and SetColor
        // do nothing.
        if (!_Unit.IsNull())
        {
            _HighlightingSwitch = switchOwner.GetComponent<HighlightingSwitch>();

            if (_HighlightingSwitch == null)
            {
                _HighlightingSwitch = switchOwner.AddComponent<HighlightingSwitch>();
            }

            Unit.destroyed += Unit_destroyed;
            Unit.isSelectedChanged += Unit_isSelectedChanged;
            Unit.isHighlightedChanged += Unit_isHighlightedChanged;
            Unit.highlightColorChanged += Unit_highlightColorChanged;

            // Only structures get the multiple-selection subscription, which is what lets that
            // handler cast the unit to StructureController.
            StructureController structure = Unit as StructureController;

            if (structure != null)
            {
                structure.isMuiltipleSelectedChanged += Structure_isMultipleSelectedChanged;
            }
        }
    }

    private StructureController _Structure
    {
        get
        {
            return _Unit as StructureController;
        }
    }

    public void SetFlashing(bool enabled, float? freq = null)
    {
        _HighlightingSwitch.SetFlashing(enabled, freq);
    }

    // Show/Hide Highlighting

    private void Show()
    {
        if (_HighlightingSwitch != null)
        {
            _HighlightingSwitch.TurnOn();
        }
    }

    private void Hide()
    {
        if (_HighlightingSwitch != null)
        {
            _HighlightingSwitch.TurnOff();
        }
    }

    private void RefreshShow(bool selected, bool highlighted)
    {
        // Shown when the unit is selected, highlighted, or part of a structure multiple selection;
        // otherwise hidden.
        if (selected || highlighted || (_Structure != null && _Structure.isMultipleSelected))
        {
            Show();
        }
        else
        {
            Hide();
        }
    }

    // Set Highlighting Color

    private void SetColor(Color color)
    {
        if (_HighlightingSwitch != null)
        {
            _HighlightingSwitch.SetColor(color);
        }
    }

    private void RefreshColor(bool selected, bool highlighted)
    {
        // Selected takes the selected color first. When only highlighted, the unit's own color
        // wins, then the multiple-selection color, then the default highlighted color. When
        // neither, only a structure in a multiple selection gets a color; otherwise the old color
        // stays, since the highlight is hidden.
        if (selected)
        {
            SetColor(_Unit.settings.selectedHighlightColor);
        }
        else if (highlighted)
        {
            if (_Unit.highlightColor.HasValue)
            {
                SetColor(_Unit.highlightColor.Value);
            }
            else if (_Structure != null && _Structure.isMultipleSelected)
            {
                SetColor(_Structure.structureSettings.multipleSelectionNotSelectedHighlightColor);
            }
            else
            {
                SetColor(_Unit.settings.highlightedHighlightColor);
            }
        }
        else
        {
            if (_Structure != null && _Structure.isMultipleSelected)
            {
                SetColor(_Structure.structureSettings.multipleSelectionNotSelectedHighlightColor);
            }
        }
    }

    // Refresh all

    private void Refresh(bool selected, bool highlighted)
    {
        // The color is applied before the switch is turned on.
        RefreshColor(selected, highlighted);
        RefreshShow(selected, highlighted);
    }

    // Handle HighlightingSwitch material's reinit

    public void ReinitMaterials()
    {
        _HighlightingSwitch.ReinitMaterials();
    }

    // Unit events handlers

    private void Unit_destroyed(IUnit unit)
    {
        if (!_Unit.IsNull() && _Unit == unit)
        {
            Hide();
            // Removes the same handlers the constructor subscribed.
            _Unit.destroyed -= Unit_destroyed;
            _Unit.isSelectedChanged -= Unit_isSelectedChanged;
            _Unit.isHighlightedChanged -= Unit_isHighlightedChanged;
            _Unit.highlightColorChanged -= Unit_highlightColorChanged;

            StructureController structure = _Unit as StructureController;

            if (structure != null)
            {
                structure.isMuiltipleSelectedChanged -= Structure_isMultipleSelectedChanged;
            }
        }
    }

    private void Unit_isSelectedChanged(IUnit unit, bool isSelected)
    {
        if (!_Unit.IsNull() && _Unit == unit)
        {
            // The changed flag comes from the event argument, while the other state is read from
            // the unit.
            Refresh(isSelected, _Unit.isHighlighted);
        }
    }

    private void Unit_isHighlightedChanged(IUnit unit, bool isHighlighted)
    {
        if (!_Unit.IsNull() && _Unit == unit)
        {
            Refresh(_Unit.isSelected, isHighlighted);
        }
    }

    private void Unit_highlightColorChanged(IUnit unit, Color? highlightColor)
    {
        if (!_Unit.IsNull() && _Unit == unit)
        {
            Refresh(_Unit.isSelected, _Unit.isHighlighted);
        }
    }

    private void Structure_isMultipleSelectedChanged(StructureController structure, bool isMultipleSelected)
    {
        if (!_Unit.IsNull() && (StructureController)_Unit == structure)
        {
            Refresh(_Unit.isSelected, _Unit.isHighlighted);
        }
    }

} // class UnitHighlightingSwitchController
