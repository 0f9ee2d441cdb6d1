/*
 * Settings object that exposes the layer mask bullets hit. Data saved under the name _layerMask
 * still loads, and initialization does nothing.
 */
using UnityEngine;
using UnityEngine.Serialization;
using System.Collections.Generic;

public class BulletSettings : BaseSettings
{
    [SerializeField, FormerlySerializedAs("_layerMask")]
    private LayerMask _hitLayerMask;

    public LayerMask hitLayerMask { get { return _hitLayerMask; } }

    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
    }
}
