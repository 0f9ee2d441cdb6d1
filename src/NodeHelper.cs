/*
 * Serializable pairs of node and arrow transforms, held in an inspector-set array on NodeHelper.
 */
using System;
using UnityEngine;

[Serializable]
public class NodeHelperTrfCombo
{
    public Transform nodeTransform;
    public Transform arrowTransform;
}

public class NodeHelper : MonoBehaviour
{
    public NodeHelperTrfCombo[] nodeTransforms;
}
