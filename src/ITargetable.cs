using UnityEngine;

/// <summary>
/// Something with health that towers, drones and enemies can aim at. Shooters aim at aimTarget
/// (a point on the model, often not its root) and move toward gameObject.
/// </summary>
public interface ITargetable : IHealth
{
    GameObject gameObject { get; }

    /// <summary>
    /// The object whose position is aimed at.
    /// </summary>
    GameObject aimTarget { get; }

    /// <summary>
    /// Tag that tells bullets and effects which kind of target was hit.
    /// </summary>
    string targetTag { get; }
}
