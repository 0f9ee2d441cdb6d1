using System;
using UnityEngine;

/// <summary>
/// This struct creates a usable <see cref="UnityEngine.LayerMask"/> that can be easily selected and received from the Unity Editor.
/// </summary>
[Serializable]
public struct Layer
{
    [SerializeField]
    private int _layer;

    public Layer(int layer)
    {
        _layer = layer;
    }

    public int value
    {
        get { return _layer; }
        set { _layer = value; }
    }

    public LayerMask mask
    {
        // A negative index gives an empty mask. Layer 5 gives mask 32.
        get { return _layer < 0 ? 0 : 1 << _layer; }
    }
}
