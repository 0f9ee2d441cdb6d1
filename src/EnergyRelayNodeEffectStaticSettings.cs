/*
 * Exposes an active and an inactive material, both assigned in the Inspector, as read-only
 * properties that other scripts read when switching state.
 */
using UnityEngine;

public class EnergyRelayNodeEffectStaticSettings : MonoBehaviour
{
    [SerializeField]
    private Material _activeMaterial;
    [SerializeField]
    private Material _inactiveMaterial;

    public Material activeMaterial
    {
        get
        {
            return _activeMaterial;
        }
    }

    public Material inactiveMaterial
    {
        get
        {
            return _inactiveMaterial;
        }
    }
}
