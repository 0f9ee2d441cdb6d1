using UnityEngine;

/// <summary>
/// Material Reference
/// </summary>
public class MaterialReference : MonoBehaviour
{
    public Material material;
}
