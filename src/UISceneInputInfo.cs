/*
 * Carries per-frame pointer raycast hits and controller state into the scene input handlers.
 */
using UnityEngine;

public class UISceneInputInfo
{
    public RaycastHit mouseHit;
    public RaycastHit mouseTerrainHit;
    public Vector3 controllerPosition;
    public IUnit controllerUnit;
    public Vector3 controllerTerrainPosition;
    public bool keyboardInput = true;
}
