using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Bookkeeping for one container transform during load; childCount and sceneIDX start at -1 until a
/// load fills them in.
/// </summary>
public class LoadContainer : MonoBehaviour
{
    /// <summary>
    /// transform of the instance made for the container (its components are found on it)
    /// </summary>
    public Transform instanceReference;
    /// <summary>
    /// transform of container
    /// </summary>
    public Transform locationTransform;
    /// <summary>
    /// New childcount for container transform
    /// </summary>
    public int childCount = -1;
    /// <summary>
    /// ID of scene
    /// </summary>
    public int sceneIDX = -1;
    /// <summary>
    /// List of SiblingIDX that were skipped and are supposed to get created by a script
    /// </summary>
    public List<int> SkippedSiblingsList = new List<int>();
}
