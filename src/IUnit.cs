using System;
using UnityEngine;

/// <summary>
/// A unit the player can point at, select and highlight: structures, enemies, hives, sector
/// resources, tipsons and the other selectable things of the game. The events are raised on each
/// change of the matching state, with the unit as the first argument.
/// </summary>
public interface IUnit : IIdentifiable
{
    /// <summary>
    /// The settings asset of the unit (icon, name, unit type...).
    /// </summary>
    UnitSettings settings { get; }

    /// <summary>
    /// Footprint radius, used to keep movers and drones at a distance from the unit.
    /// </summary>
    float radius { get; }

    /// <summary>
    /// Where the action menu of the unit is shown, in world space.
    /// </summary>
    Vector3 actionsPosition { get; }

    /// <summary>
    /// False while the unit can't be selected or acted on (dying, buried, being printed...).
    /// </summary>
    bool isInteractive { get; }
    event Action<IUnit> isInteractiveChanged;

    bool isSelected { get; }
    event Action<IUnit, bool> isSelectedChanged;
    void Select();
    void Deselect();

    bool isHighlighted { get; }
    event Action<IUnit, bool> isHighlightedChanged;
    void Highlight();
    void Dehighlight();

    /// <summary>
    /// Colour of the highlight, null for the default one.
    /// </summary>
    Color? highlightColor { get; set; }
    event Action<IUnit, Color?> highlightColorChanged;

    /// <summary>
    /// Raised when the unit leaves the game for good, so holders of it can let it go.
    /// </summary>
    event Action<IUnit> destroyed;
}
