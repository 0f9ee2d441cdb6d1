/*
 * Lets a spectator camera and an RTS camera share one rig and swaps between them on Left Alt + 2,
 * using the static selectedCameraType to decide which component to deactivate and which to
 * activate. Deactivating a camera stores the position and rotation of its parent and grandparent
 * and disables it. Activating one puts those transforms back and enables it, so each camera
 * resumes where it was left. It also keeps a static window-focus flag, raises
 * OnWindowFocusedChanged on every focus change, and confines the cursor again when focus returns
 * in fullscreen.
 */
using UnityEngine;
using System.Collections;
using System;

public class BaseCamera : MonoBehaviour
{
    public static event Action<bool> OnWindowFocusedChanged;

    public enum CameraType
    {
        Spectator,
        Rts
    }
    protected static CameraType selectedCameraType = CameraType.Rts;

    public static KeyCode enableButton = KeyCode.Alpha2;    // Left Alt + 2 enables/disables camera
    public static KeyCode enableButtonAlt = KeyCode.LeftAlt;

    protected Vector3 lastCamPos;
    protected Vector3 lastEulerAngles;
    protected Vector3 lastParentPos;
    protected Vector3 lastParentEulerAngles;

    public static bool isWindowFocused = true;

    private void CameraActivated()
    {
        // Restores the grandparent before the parent, so the parent's world position and rotation
        // are set relative to the restored rig; this needs both transforms to exist.
        this.transform.parent.parent.position = this.lastParentPos;
        this.transform.parent.parent.eulerAngles = this.lastParentEulerAngles;
        this.transform.parent.position = this.lastCamPos;
        this.transform.parent.eulerAngles = this.lastEulerAngles;
        this.enabled = true;
    }

    private void CameraDeactivated()
    {
        // Snapshot taken before disabling, so a later CameraActivated on this same component
        // restores this camera's own pose.
        this.lastParentEulerAngles = this.transform.parent.parent.eulerAngles;
        this.lastParentPos = this.transform.parent.parent.position;
        this.lastCamPos = this.transform.parent.position;
        this.lastEulerAngles = this.transform.parent.eulerAngles;
        this.enabled = false;
    }
    /// <summary>
    /// Toggles between the spec and rts cams.
    /// </summary>
    private void ToggleCamera()
    {
        SpectatorCamera spec = GetComponent<SpectatorCamera>();
        RtsCamera rts = GetComponent<RtsCamera>();
        // With Rts selected the RTS component is deactivated and the spectator activated, and the
        // reverse for Spectator; the null checks let a rig carry only one of the two.
        switch (selectedCameraType)
        {
            case (CameraType.Rts):
                if (rts != null)
                    rts.CameraDeactivated();
                if (spec != null)
                    spec.CameraActivated();
                break;
            case (CameraType.Spectator):
                if (spec != null)
                    spec.CameraDeactivated();
                if (rts != null)
                    rts.CameraActivated();
                break;
        }
    }
    /// <summary>
    /// Checks keyboard input and toggles between the cameras if the correct keys are pressed.
    /// </summary>
    public void CheckCameraActivation()
    {
        // Alt must already be held in the frame that 2 goes down; pressing 2 first and then Alt
        // does nothing.
        if (Input.GetKeyDown(enableButton) && Input.GetKey(enableButtonAlt))
        {
            ToggleCamera();
        }
    }

    public IEnumerator LockCursorConfined()
    {
        // The cursor is released first, and after a one-frame yield it is confined only if the
        // game is still fullscreen.
        Cursor.lockState = CursorLockMode.None;
        yield return null;
        if (Screen.fullScreen)
            Cursor.lockState = CursorLockMode.Confined;
    }

    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            isWindowFocused = true;
            if (Screen.fullScreen)
                StartCoroutine(LockCursorConfined());
        }
        else
        {
            isWindowFocused = false;
        }
        // Raised for both gain and loss after isWindowFocused is updated, so subscribers reading
        // the static flag see the new value.
        OnWindowFocusedChanged?.Invoke(hasFocus);
    }
}
