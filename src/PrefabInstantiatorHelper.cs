using UnityEngine;

/// <summary>
/// Helper that will instantiator prefabs that uses <see cref="PrefabInstantiator"/>.
/// Use this for when the prefab has a hierarchy setup with the instantiator,
/// as well as useful for when children of the hierarchy are triggered by external source.
/// </summary>
public class PrefabInstantiatorHelper : MonoBehaviour
{
}
