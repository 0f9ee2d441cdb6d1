// Stand-in for ArcReactor, an outside Unity asset that is not here: its arc launchers. The game's copy of the
// asset's helper classes (in _TestScripts.cs) only names the launchers and their ray data, so these are holders.
using UnityEngine;

/// <summary>Launches 3D arcs.</summary>
public class ArcReactor_Launcher : MonoBehaviour
{
    /// <summary>One ray of an arc (the game only names it).</summary>
    public class RayInfo
    {
    }
}

/// <summary>Launches 2D arcs.</summary>
public class ArcReactor_Launcher2D : MonoBehaviour
{
    /// <summary>One ray of a 2D arc (the game only names it).</summary>
    public class RayInfo
    {
    }
}
