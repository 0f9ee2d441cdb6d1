using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Destroys the material instances of renderers when their game object is destroyed. Reading
/// Renderer.material(s) makes copies that belong to that renderer and that the engine does not
/// free with it; Register remembers them here.
/// </summary>
public class CleanupMaterialsOnDestroy : MonoBehaviour
{
    readonly List<Renderer> _renderers = new List<Renderer>();
    readonly List<Material> _materials = new List<Material>();

    /// <summary>
    /// Remembers the renderer's current material instances, to destroy them with the renderer's
    /// game object. Calling it again after the materials changed adds the new instances.
    /// </summary>
    public static void Register(Renderer renderer)
    {
        if (renderer == null)
        {
            return;
        }
        CleanupMaterialsOnDestroy cleanup = renderer.gameObject.GetComponent<CleanupMaterialsOnDestroy>();
        if (cleanup == null)
        {
            cleanup = renderer.gameObject.AddComponent<CleanupMaterialsOnDestroy>();
        }
        cleanup.Add(renderer);
    }

    void Add(Renderer renderer)
    {
        if (!_renderers.Contains(renderer))
        {
            _renderers.Add(renderer);
        }
        // The renderer's own instances, made when they were first read.
        Material[] materials = renderer.materials;
        for (int i = 0; i < materials.Length; i++)
        {
            if (materials[i] != null && !_materials.Contains(materials[i]))
            {
                _materials.Add(materials[i]);
            }
        }
    }

    void OnDestroy()
    {
        for (int i = 0; i < _materials.Count; i++)
        {
            if (_materials[i] != null)
            {
                Destroy(_materials[i]);
            }
        }
        _materials.Clear();
        _renderers.Clear();
    }
}
