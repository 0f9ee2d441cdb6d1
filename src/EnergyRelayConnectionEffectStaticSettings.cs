/*
 * Exposes two Inspector-assigned materials as read-only properties, one for the active state and
 * one for the inactive state, so other scripts can swap between them.
 */
using UnityEngine;

public class EnergyRelayConnectionEffectStaticSettings : MonoBehaviour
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
