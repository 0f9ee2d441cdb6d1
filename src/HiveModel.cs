/*
 * Gives other code the hive's renderer bounds and a RendererEvents component, and swaps in a
 * per-hive copy of the low-health material, later restoring the original.
 */
using UnityEngine;


public class HiveModel : MonoBehaviour {
    public Renderer hiveRenderer;

    [Header("Low health")]
    public Material lowHealthMaterial;

    [Header("Destruction")]
    public DissolveRenderers destructionPrefab;

    private Material material;
    private Material oldMaterial;

    public RendererEvents CreateRendererEvents() {
        return ((hiveRenderer == null) ? gameObject : hiveRenderer.gameObject).AddComponent<RendererEvents>();
    }
    public Bounds GetRendererBounds() {
        return hiveRenderer == null ? new Bounds() : hiveRenderer.bounds;
    }

    public void ShowLowHealth() {
        // The material == null check makes repeat calls do nothing. Instantiating a copy means the
        // shared lowHealthMaterial asset is never changed.
        if (hiveRenderer != null && material == null && lowHealthMaterial != null) {
            oldMaterial = hiveRenderer.sharedMaterial;
            material = Instantiate(lowHealthMaterial);
            hiveRenderer.material = material;
        }
    }
    public void HideLowHealth() {
        // Restores the saved shared material and destroys only the copy this component created.
        if (material != null) {
            hiveRenderer.sharedMaterial = oldMaterial;
            oldMaterial = null;
            Destroy(material);
            material = null;
        }
    }
}
