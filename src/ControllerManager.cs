using UnityEngine;

/// <summary>
/// The controller side of the game scene's input. Every frame it reads the pad's axis buttons
/// (d-pad, stick directions, triggers) so their presses and releases are seen on the right frame,
/// and in controller mode it aims through the crosshair at the middle of the screen: the unit and
/// the point under it go to UISceneInputInfo, which UISceneInput hands to the scene input handlers
/// in place of the mouse hits. UIManager calls Init.
/// </summary>
public class ControllerManager : MonoBehaviour
{
    /// <summary>
    /// Where the crosshair sits on the screen, as a fraction of its width and height.
    /// </summary>
    [SerializeField]
    Vector2 _CrosshairViewportPosition = new Vector2(0.5f, 0.5f);

    readonly UISceneInputInfo _UISceneInputInfo = new UISceneInputInfo { keyboardInput = false };
    bool _Initialized;
    int _AimFrame = -1;

    /// <summary>
    /// This frame's aim: controllerUnit is the interactive unit under the crosshair (or null) and
    /// controllerPosition the point hit (or the camera's point of interest when nothing is hit).
    /// keyboardInput is false.
    /// </summary>
    public UISceneInputInfo UISceneInputInfo
    {
        get
        {
            UpdateAim();
            return _UISceneInputInfo;
        }
    }

    public void Init()
    {
        MainLogic.OnInputModeChanged -= OnInputModeChanged_Handler;
        MainLogic.OnInputModeChanged += OnInputModeChanged_Handler;
        _Initialized = true;
        ClearAim();
    }

    void OnDestroy()
    {
        MainLogic.OnInputModeChanged -= OnInputModeChanged_Handler;
    }

    void Update()
    {
        DPadController.UpdateState();
        ThumbstickController.UpdateState();
        InputManager.UpdateControllerButtons();
        UpdateAim();
    }

    void OnInputModeChanged_Handler(bool keyboardInput)
    {
        ClearAim();
    }

    void ClearAim()
    {
        _UISceneInputInfo.keyboardInput = false;
        _UISceneInputInfo.controllerUnit = null;
        _UISceneInputInfo.controllerPosition = Vector3.zero;
        _UISceneInputInfo.mouseHit = new RaycastHit();
        _UISceneInputInfo.mouseTerrainHit = new RaycastHit();
        _AimFrame = -1;
    }

    /// <summary>
    /// Casts once a frame from the main camera through the crosshair, against what the mouse
    /// pointer is cast against (interactive units, terrain and UI blockers).
    /// </summary>
    void UpdateAim()
    {
        if (!_Initialized || MainLogic.KeyboardInput || _AimFrame == Time.frameCount)
        {
            return;
        }
        _AimFrame = Time.frameCount;

        _UISceneInputInfo.keyboardInput = false;
        Camera camera = Camera.main;
        if (camera == null)
        {
            _UISceneInputInfo.controllerUnit = null;
            return;
        }

        Vector3 screenPoint = new Vector3(camera.pixelWidth * _CrosshairViewportPosition.x, camera.pixelHeight * _CrosshairViewportPosition.y, 0f);
        Ray ray = camera.ScreenPointToRay(screenPoint);
        int pointerMask = WorldUtils.UIInteractionLayerMask | WorldUtils.TerrainLayerMask | WorldUtils.UIBlockLayerMask;
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, camera.farClipPlane, pointerMask))
        {
            _UISceneInputInfo.controllerPosition = hit.point;
            _UISceneInputInfo.controllerUnit = UISceneInputUtilUnit.GetUnitHit(hit, WorldUtils.UIInteractionLayerMask);
        }
        else
        {
            _UISceneInputInfo.controllerUnit = null;
            if (GameLogic.instanceExists)
            {
                RtsCamera rtsCamera = GameLogic.instance.mainCamera;
                if (rtsCamera != null && rtsCamera.PointOfInterest != null)
                {
                    _UISceneInputInfo.controllerPosition = rtsCamera.PointOfInterest.transform.position;
                }
            }
        }
    }
}
