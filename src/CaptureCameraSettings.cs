/*
 * Serializable plain data with capture-mode flags, tunable speeds, and paired current and target
 * speeds for movement, zoom and rotation; it has no behaviour of its own.
 */
using UnityEngine;
[System.Serializable]
public class CaptureCameraSettings
{


    public bool captureModeOn = false;
    public bool captureModeEnding = false;

    public float captureMovementSpeed = 10;
    public float captureMovementTransitionSpeed = 10;
    public float speedX = 0;
    public float targetSpeedX = 0;
    public float speedZ = 0;
    public float targetSpeedZ = 0;

    public float speedXWorld = 0;
    public float targetSpeedXWorld = 0;
    public float speedZWorld = 0;
    public float targetSpeedZWorld = 0;

    public float captureZoomSpeed = 5;
    public float captureZoomTransitionSpeed = 5;
    public float zoomSpeed = 0;
    public float targetZoomSpeed = 0;

    public float captureRotateSpeed = 15;
    public float captureRotateTransitionSpeed = 15;
    public float rotateSpeed = 0;
    public float targetRotateSpeed = 0;

    /// <summary>
    /// Defaults to the J key; because the class is serializable, Unity can save this field and show
    /// it in the inspector.
    /// </summary>
    public KeyCode captureKey = KeyCode.J;


}
