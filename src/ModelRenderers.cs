/*
 * Groups a model's LOD renderers and an optional shadow renderer so they can be switched on and
 * off together, given extra per-renderer material instances, and measured. Init must run first,
 * because it fills the LOD array that every renderer enumeration reads. It also caches the
 * renderer count and computes bounds relative to the given position. AddMaterial appends an
 * instance of a material to each normal renderer and remembers those instances under the source
 * material. RemoveMaterial later strips exactly those instances, walking the renderers in the same
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
public struct ModelRenderers
{
    [System.Flags]
    public enum InitFlags
    {
        None = 0,
        NoRendererShadow = 1 << 0,
    }

    [SerializeField] LODGroup _lodGroup;
    [SerializeField] Renderer _rendererShadow;
    /// <summary>
    /// Maps each source material passed to AddMaterial to the instances created for it, one per
    /// normal renderer in renderersNormal order; null while nothing is added.
    /// </summary>
    Dictionary<Material, Material[]> _addedMaterials;

    public LODGroup lodGroup { get { return _lodGroup; } }
    public Renderer rendererShadow { get { return _rendererShadow; } }
    public bool hasLods { get { return 0 < _lods.Length; } }
    public IEnumerable<LOD> lods { get { return _lods; } }
    /// <summary>
    /// Flattens every LOD's renderers in order, so a renderer listed in several LODs appears once
    /// per LOD.
    /// </summary>
    public IEnumerable<Renderer> renderersNormal { get { return _lods.SelectMany(x => x.renderers); } }
    public IEnumerable<Renderer> renderersAll { get { return (_rendererShadow == null) ? renderersNormal : renderersNormal.Concat(new[] { _rendererShadow }); } }
    public Bounds localBounds { get { return _localBounds; } }
    public int renderersNormalCount { get; private set; }
    public RendererEventsGroup rendererEventsGroup { get; private set; }

    LOD[] _lods;
    Bounds _localBounds;

    public void Init(UnityEngine.Object ctx, Vector3 position, InitFlags flags = InitFlags.None)
    {
        // With NoRendererShadow the serialized shadow renderer is dropped, so it is left out of
        // renderersAll and is never enabled or disabled.
        if ((flags & InitFlags.NoRendererShadow) != 0)
            _rendererShadow = null;
        if (_lodGroup != null)
        {
            _lods = _lodGroup.GetLODs();
        }
        else
        {
            _lods = new LOD[0];
        }

        // Cached because AddMaterial sizes its instance array from it.
        renderersNormalCount = renderersNormal.Count();
        CalcBoundsAndCreateRendererEvents(position);
    }

    public void EnableRenderers()
    {
        if (_lodGroup != null)
        {
            _lodGroup.enabled = true;
            if (_rendererShadow != null)
                _rendererShadow.enabled = true;
            foreach (var r in renderersNormal)
                r.enabled = true;
        }
    }

    public void DisableRenderers()
    {
        if (_lodGroup != null)
        {
            foreach (var r in renderersNormal)
                r.enabled = false;
            _lodGroup.enabled = false;
            if (_rendererShadow != null)
                _rendererShadow.enabled = false;
        }
    }

    public void AddMaterial(Material material, List<Material> createdMaterials = null)
    {
        // One slot per normal renderer; the index walks renderersNormal in the same order that
        // RemoveMaterial replays.
        var materials = new Material[renderersNormalCount];
        int index = 0;
        foreach (var renderer in this.renderersNormal)
        {
            AddMaterial(renderer, material, out materials[index]);
            index++;
        }

        if (_addedMaterials == null) _addedMaterials = new Dictionary<Material, Material[]>();
        // Adding the same source material again replaces its entry, so only the newest instances
        // stay tracked for removal.
        _addedMaterials[material] = materials;
        if (createdMaterials != null)
        {
            createdMaterials.Clear();
            createdMaterials.AddRange(materials);
        }
    }

    public void RemoveMaterial(Material material)
    {
        Material[] materials;
        // A material that was never added, or was already removed, leaves the renderers untouched.
        if (_addedMaterials != null && _addedMaterials.TryGetValue(material, out materials))
        {
            int index = 0;
            foreach (var renderer in this.renderersNormal)
            {
                RemoveMaterial(renderer, materials[index]);
                index++;
            }
            _addedMaterials.Remove(material);
            if(_addedMaterials.Count == 0)
            {
                _addedMaterials = null;
            }
        }
    }

    public int AddMaterial(Renderer renderer, Material material, out Material newMaterial)
    {
        var oldMaterials = renderer.materials;
        var newMaterials = new Material[oldMaterials.Length + 1];
        int isertionPointIndex = newMaterials.Length - 1;
        oldMaterials.CopyTo(newMaterials, 0);
        newMaterials[isertionPointIndex] = material;
        renderer.materials = newMaterials;
        // This is read back from the renderer rather than taken from the argument, because Unity's
        // materials getter hands out the renderer's own instances, and RemoveMaterial matches by
        // that reference.
        newMaterial = renderer.materials[isertionPointIndex];
        CleanupMaterialsOnDestroy.Register(renderer);
        return isertionPointIndex;
    }

    public int RemoveMaterial(Renderer renderer, Material material)
    {
        var oldMaterials = renderer.materials;
        var newMaterials = new Material[oldMaterials.Length - 1];
        int removedIndex = -1;
        int newMaterialIndex = 0;
        for (int i = 0; i < oldMaterials.Length; i++)
        {
            if (oldMaterials[i] != material)
            {
                // The bound check keeps the copy inside the shorter array when the material is not
                // found; that array is then discarded because removedIndex stays -1.
                if (newMaterialIndex < newMaterials.Length)
                {
                    newMaterials[newMaterialIndex] = oldMaterials[i];
                    newMaterialIndex++;
                }
            }
            else
                removedIndex = i;
        }
        // Example: for materials [A,B,C], removing B assigns [A,C], destroys B and returns 1.
        if (0 <= removedIndex)
        {
            renderer.materials = newMaterials;
            UnityEngine.Object.Destroy(material);
        }
        CleanupMaterialsOnDestroy.Register(renderer);
        return removedIndex;
    }

    void CalcBoundsAndCreateRendererEvents(Vector3 position)
    {
        if (_lods != null)
        {
            rendererEventsGroup = new RendererEventsGroup();
            bool first = true;
            foreach (var r in renderersNormal)
            {
                if (first)
                {
                    first = false;
                    // Renderer bounds are world-space boxes; the first one seeds the box and the
                    // rest grow it.
                    _localBounds = r.bounds;
                }
                else
                    _localBounds.Encapsulate(r.bounds);
                rendererEventsGroup.Add(r);
            }
            // Only the center is shifted, which turns the world box into one relative to position;
            // with no renderers the box stays zero-sized and centered at minus position.
            _localBounds.center -= position;
        }
        else
        {
            _localBounds = new Bounds();
            rendererEventsGroup = new RendererEventsGroup();
        }
    }
}
