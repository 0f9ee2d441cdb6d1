/*
 * Lays a renderer-based area under an IMover, parented at the target's origin and scaled to the
 * mover's radius plus sizeOffset. When the renderer's material has a _Radius property, a
 * per-instance copy carries that radius and is destroyed in DeinitEffect.
 */
using UnityEngine;
using UnityEngine.UI;

public class MoverAreaEffect : Effect
{
    public float sizeOffset = 0.0f;

    private Renderer _Renderer;

    private Material sharedMaterial;
    Material material;

    protected override void AwakeEffect()
    {
        _Renderer = GetComponentInChildren<Renderer>();

        if (_Renderer != null && _Renderer.sharedMaterial.HasProperty("_Radius"))
        {
            sharedMaterial = _Renderer.sharedMaterial;
        }
    }

    protected override void InitEffect(GameObject target)
    {
        var mover = target.GetComponentInParent<IMover>();

        if (mover != null && _Renderer != null)
        {
            var radius = mover.radius + sizeOffset;
            var diameter = radius * 2.0f;

            // The copy is made only once, so later inits keep its old _Radius value until
            // DeinitEffect clears it; the transform scale is still updated each time.
            if (sharedMaterial != null && material == null)
            {
                material = new Material(sharedMaterial);
                material.SetFloat("_Radius", radius);

                _Renderer.material = material;
            }

            transform.SetParent(target.transform, false);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            // The scale uses the diameter: a radius of 4 with sizeOffset 1 gives 10 on x and z,
            // and y is kept.
            transform.localScale = new Vector3(diameter, transform.localScale.y, diameter);
        }
    }

    protected override void DeinitEffect()
    {
        if (material != null)
        {
            _Renderer.material = null;
            Destroy(material);
            material = null;
        }
    }
}
