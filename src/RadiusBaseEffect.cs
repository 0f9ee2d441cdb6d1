/*
 * Base for effects that draw an EasyDecal circle around a target. Subclasses only supply
 * GetRadius, and InitEffect scales the decal's x and z to the diameter and parents this effect at
 * the target's origin. If the decal material has a _Radius property, it is held as a template;
 * each instance then shows its own copy with the radius set, and DeinitEffect destroys that copy.
 */
using ch.sycoforge.Decal;
using UnityEngine;

public abstract class RadiusBaseEffect : Effect {

    private EasyDecal _Decal;

    private Material material;
    private Material sharedMaterial;

    private bool _firstUpdateDone = false;
    private float _updateSetRadius = 0.0f;

    protected abstract float GetRadius(GameObject target);

    #region Monobehaviour functions

    protected override void AwakeEffect()
    {
        _Decal = GetComponentInChildren<EasyDecal>();

        if (_Decal != null && _Decal.DecalMaterial.HasProperty("_Radius"))
        {
            sharedMaterial = _Decal.DecalMaterial;
            // The decal shows no material until a copy is assigned.
            _Decal.DecalMaterial = null;

            _firstUpdateDone = false;
        }

        // Update only runs when InitEffect turns it on to create a deferred copy.
        enabled = false;
    }

    void Update()
    {
        if (_Decal != null && sharedMaterial != null && material == null)
        {
            material = new Material(sharedMaterial);
            material.SetFloat("_Radius", _updateSetRadius);

            _Decal.DecalMaterial = material;
        }
        _firstUpdateDone = true;
        enabled = false;
    }

    #endregion Monobehaviour functions

    protected override void InitEffect(GameObject target)
    {
        if (_Decal != null && target != null)
        {
            var radius = GetRadius(target);
            var diameter = radius * 2.0f;

            _Decal.transform.localScale = new Vector3(diameter, _Decal.transform.localScale.y, diameter);

            if (sharedMaterial != null && material == null)
            {
                // Before any Update has run, the copy is deferred: the radius is stored, and on
                // the next frame Update makes the copy and then disables itself.
                if (_firstUpdateDone)
                {
                    material = new Material(sharedMaterial);
                    material.SetFloat("_Radius", radius);

                    _Decal.DecalMaterial = material;
                }
                else
                {
                    _updateSetRadius = radius;
                    enabled = true;
                }
            }

            transform.SetParent(target.transform, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }
    }

    protected override void DeinitEffect()
    {
        if (material != null && _firstUpdateDone)
        {
            _Decal.DecalMaterial = null;
            Destroy(material);
            material = null;
        }
    }
}
