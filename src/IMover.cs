using UnityEngine;

/// <summary>
/// Something that can be relocated on the map and shows its footprint while doing so: structures,
/// prison traps, mole esters. The area is the footprint shown while moving; the overlap area is
/// shown instead while the footprint overlaps another mover or destination.
/// </summary>
public interface IMover
{
    GameObject gameObject { get; }

    /// <summary>
    /// Footprint radius on the ground.
    /// </summary>
    float radius { get; }

    void ShowArea();
    void HideArea();
    void ShowAreaOverlap();
    void HideAreaOverlap();

    /// <summary>
    /// False while the mover flies (lifted, relocating in the air).
    /// </summary>
    bool IsOnGround();
}
