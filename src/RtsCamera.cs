/*
 * Drives an overhead strategy camera. A yaw-only pivot object sits on the ground, a container
 * child is offset back and up from it and kept looking at it, and the camera sits at the
 * container's origin. Each frame Update turns mouse, screen-edge, keyboard or controller input (or
 * capture mode's eased speeds) into a pivot move, a yaw and a target height, then clamps the pivot
 * to bounds. It then recomputes the wanted container offset with downward ground raycasts and
 * eases the container toward it. Init must run after creation so the profile speed multipliers and
 * key axes exist, and loading parks the container far away until OnLoadFinished puts it back.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class RtsCamera : BaseCamera, ISaveLoad
{
    /// <summary>
    /// Transform that is moved by the controller's second stick while the left thumbstick is held;
    /// when the stick is released the pivot jumps to its position.
    /// </summary>
    public Transform MinimapIndicator;

    /// <summary>
    /// Container height above the pivot, including any ground correction, read while the container
    /// may still be easing toward localPositionSet.
    /// </summary>
    public float currentHeight
    {
        get { return CameraContainer.transform.localPosition.y; }
    }

    /// <summary>
    /// Handle returned by the minimap renderer's ShowIcon; non-null means the indicator icon is
    /// currently shown and must be removed later.
    /// </summary>
    private object minimapIconRef;

    public GameObject PointOfInterest;
    public GameObject CameraContainer;

    private CameraShaker CameraShaker;
    /// <summary>
    /// Counter rather than flag: Update does nothing while it is above zero, so several independent
    /// lockers can hold it at once.
    /// </summary>
    public int cameraLockAll;
    public bool ignoreInput; //bool switches to allow cutscenes etc.
    public bool zoomLock;
    public bool rotationLock;
    private bool ignoreEdgeScroll;
    private bool _edgeScrollEnabled;
    public LayerMask layerMask;
    public float noCollisionZeroHeight; //Sets height from collision used when no collision is detected.
    public bool moveAtScreenBorder;
    /// <summary>
    /// Zoom height above the pivot chosen by the player, clamped to minHeight..maxHeight by
    /// ZoomCamera; ground correction is added on top of it, not stored in it.
    /// </summary>
    private float setHeight;
    /// <summary>
    /// Set once in Awake, so later changes to topAngle or bottomAngle do not reach
    /// RecalcCamPanParameters.
    /// </summary>
    private float panAngleDiff;
    private float camDistance;
    private float currentAutoRotateSpeed;
    private KeyBindingAxis horizontalAxis;
    private KeyBindingAxis veritcalAxis;
    /// <summary>
    /// Per-frame movement input: keyboard axes, or cubed controller stick values.
    /// </summary>
    private Vector2 move;
    /// <summary>
    /// Container offset from the pivot, in the pivot's local space. It is built by
    /// RecalcCamPanParameters and its y is corrected by RecalcCamHeightParameters. Update eases the
    /// container toward it.
    /// </summary>
    private Vector3 localPositionSet;

    [Tooltip("Enables capture mode by holding tab key while moving the camera.")]
    [Space(20)]
    public bool captureCameraEnabled;
    CaptureCameraSettings Capture;
    private bool translate; //If a camera translation has taken place.
    private bool rotate; //If a camera rotation has taken place.
    /// <summary>
    /// Screen-edge direction flags (-1, 0 or 1) written by isCameraOnBorder and read by MoveCamera
    /// in the same frame.
    /// </summary>
    private int borderMoveX;
    private int borderMoveY;
    /// <summary>
    /// World units per second that the minimap indicator moves at full deflection of the
    /// controller's second stick.
    /// </summary>
    public float minimapMoveSpeed = 1000;
    public bool snapToCollision = true;
    [Space(20)]
    public float startHeight = 200f;
    public float minHeight = 150f;
    public float maxHeight = 500f;
    [Space(10)]
    public float bottomAngle = 45f;
    public float topAngle = 70f;

    [Space(20)]
    public int ScrollArea = 25;
    public int ScrollSpeed = 250;
    [Space(20)]
    public float AutoRotateSpeed = 180f;
    [Space(20)]
    public Rect PointOfInterestBounds = new Rect(-float.MaxValue, -float.MaxValue, float.PositiveInfinity, float.PositiveInfinity);
    public int DragSpeed = 500;
    public float MoveSpeed = 500f;
    public float RotateSpeed = 200f;
    public int ZoomSpeed = 1000;
    public int SmoothSpeed = 2;
    [Space]
    public float maxCameraShakeDistance = 100;
    /// <summary>
    /// Multipliers from the player profile, refreshed by UpdateCameraControls; they stay at 1 until
    /// Init runs.
    /// </summary>
    private float _DragSpeedMultiplier = 1;
    private float _MoveSpeedMultiplier = 1;
    private float _RotateSpeedMultiplier = 1;
    private float _ZoomSpeedMultiplier = 1;
    private float _EdgeScrollSpeedMultiplier = 1;

    private PlayerProfile _Profile;
    private bool _awoken;

    /// <summary>
    /// Container local pose captured by Init when a game is loading, and put back by
    /// OnLoadFinished; it stays at zero and identity if Init was never called with gameLoading
    /// true.
    /// </summary>
    private Vector3 _containerLocalPosition_Save;
    private Quaternion _containerLocalRotation_Save;

    void Awake()
    {
		// Init calls Awake directly, and Unity may also call it, so this guard keeps the pivot and
		// container objects from being created twice.
		if (_awoken) return;
        _awoken = true;
        
        // Example: 100 becomes 10000, so a shake source 50 units away gives 2500 / 10000 and a
        // strength of 0.75.
        maxCameraShakeDistance *= maxCameraShakeDistance;

        CameraShaker = GetComponent<CameraShaker>();
        lastCamPos = transform.position;
        lastEulerAngles = transform.eulerAngles;

        //Generate camera PointOfInterest
        PointOfInterest = new GameObject("CameraPointOfInterest");
        PointOfInterest.transform.position = transform.position;
        // The pivot takes the camera's former parent, so the whole rig stays where the camera used
        // to be in the hierarchy.
        PointOfInterest.transform.parent = transform.parent;

        //Generate CameraContainer
        CameraContainer = new GameObject("CameraContainer");
        CameraContainer.transform.position = transform.position;
        CameraContainer.transform.rotation = transform.rotation;

        //Parent relationships
        CameraContainer.transform.parent = PointOfInterest.transform;
        // Resulting chain is pivot, then container, then camera; the camera is then zeroed so the
        // container's pose alone places the view.
        transform.parent = CameraContainer.transform;

        //Reset
        transform.localRotation = Quaternion.identity;
        transform.localPosition = Vector3.zero;
        // Only the original yaw is kept on the pivot; pitch comes from the container looking at
        // the pivot.
        PointOfInterest.transform.eulerAngles = new Vector3(0, lastEulerAngles.y, 0);

        panAngleDiff = topAngle - bottomAngle;
        setHeight = startHeight;

        borderMoveX++;
        borderMoveY++;
        
        if (captureCameraEnabled)
        {
            Capture = new CaptureCameraSettings();
        }
    }
    
    public void Init(bool gameLoading, PlayerProfile Profile)
    {
        Awake();
        
        _Profile = Profile;
        // Multipliers are applied once now and again whenever the profile raises its change event;
        // OnDestroy removes that subscription.
        UpdateCameraControls();
        _Profile.OnCameraControlsChanged += UpdateCameraControls;

        veritcalAxis = InputManager.CreateAxis(EKeyBinding.MoveCameraUp, EKeyBinding.MoveCameraDown, 3, gameObject);
        horizontalAxis = InputManager.CreateAxis(EKeyBinding.MoveCameraRight, EKeyBinding.MoveCameraLeft, 3, gameObject);

        if (gameLoading)
        {
            // Saves the container pose before parking it far from the scene during loading;
            // OnLoadFinished restores exactly these values.
            _containerLocalPosition_Save = CameraContainer.transform.localPosition;
            _containerLocalRotation_Save = CameraContainer.transform.localRotation;

            CameraContainer.transform.position = new Vector3(-1000,1000,-1000);
            CameraContainer.transform.rotation = Quaternion.Euler(new Vector3(0,-135,0));
        }
    }

    private void OnEnable()
    {
        if (Screen.fullScreen)
            LockCursor();

        RaycastHit hit;
        BaseCamera.selectedCameraType = CameraType.Rts;

        // Casts from ten times maxHeight above the pivot with unlimited range, so the first
        // collider on layerMask sets the pivot's ground point.
        if (snapToCollision && Physics.Raycast(PointOfInterest.transform.position + Vector3.up * maxHeight * 10, Vector3.down, out hit, Mathf.Infinity, layerMask.value))
        {
            // Keeps the hit x and z but raises y to noCollisionZeroHeight when the ground lies
            // below it.
            PointOfInterest.transform.position = hit.point.y > noCollisionZeroHeight ? hit.point : new Vector3(hit.point.x, noCollisionZeroHeight, hit.point.z);
        }
        else
        {
            // With no hit, or with snapping off, the pivot is moved to the world origin at
            // noCollisionZeroHeight, not just lowered in place.
            PointOfInterest.transform.position = new Vector3(0, noCollisionZeroHeight, 0);
        }

        // Order matters: the pan step builds the offset from setHeight, and the height step then
        // casts at that offset's horizontal position, so the offset is applied after each.
        RecalcCamPanParameters();
        CameraContainer.transform.localPosition = localPositionSet;

        RecalcCamHeightParameters();
        CameraContainer.transform.localPosition = localPositionSet;

        // Turns the container to face the pivot so the camera, at the container's origin, looks at
        // the pivot.
        CameraContainer.transform.LookAt(PointOfInterest.transform, Vector3.up);
    }

    void OnDestroy()
    {
        if (_Profile != null)
            _Profile.OnCameraControlsChanged -= UpdateCameraControls;
    }

    public void LockCursor()
    {
        StartCoroutine(LockCursorConfined());
    }

    public void SetPointOfInterestPosition(Vector3 position)
    {
        // Clamps the pivot, then the pos recalc re-grounds it and refreshes the height offset. The
        // container is moved by Update's easing, not here.
        PointOfInterest.transform.position = GetClampedPointOfInterestPosition(position);
        RecalcCamPosParameters();
    }

    public void ShakeCamera(Vector3 sourcePosition, float magnitudeMultiplier = 1f)
    {
        if (CameraShaker == null)
        {
            Log.LogWarning("CameraShaker script needed in order to shake the camera.");
            return;
        }

        // Distance is measured from the camera's parent, which after Awake is the container.
        float dist = (sourcePosition - transform.parent.position).sqrMagnitude;

        // Falls off linearly with squared distance, so sources at or beyond maxCameraShakeDistance
        // give zero or negative strength and are skipped.
        float strenght = 1 - dist / maxCameraShakeDistance;

        if (strenght > 0)
        {
            CameraShaker.DefaultShake(strenght * magnitudeMultiplier);
        }
    }

    /// <summary>
    /// Snaps the pivot's y onto the ground below it, never lower than noCollisionZeroHeight,
    /// keeping x and z, then refreshes the height offset for the new pivot height.
    /// </summary>
    void RecalcCamPosParameters()
    {
        RaycastHit hit;
        // Ray starts maxHeight above the pivot and reaches maxHeight*4, so ground up to three
        // maxHeights below the pivot is found.
        if (snapToCollision && Physics.Raycast(PointOfInterest.transform.position + Vector3.up * maxHeight,
            Vector3.down,
            out hit,
            maxHeight * 4,
            layerMask.value))
        {
            PointOfInterest.transform.position = new Vector3(
                PointOfInterest.transform.position.x,
                Mathf.Max(hit.point.y, noCollisionZeroHeight),
                PointOfInterest.transform.position.z);
        }
        else
        {
            PointOfInterest.transform.position = new Vector3(
                PointOfInterest.transform.position.x,
                noCollisionZeroHeight,
                PointOfInterest.transform.position.z);
        }

        RecalcCamHeightParameters();
    }

    /// <summary>
    /// Raises the wanted container height so the camera keeps setHeight above the ground under the
    /// camera itself, not just above the pivot.
    /// </summary>
    void RecalcCamHeightParameters()
    {
        RaycastHit hit;
        // Origin is the camera's intended world position (pivot plus the rotated offset), lifted
        // by maxHeight, so terrain under the camera is sampled.
        if (snapToCollision && Physics.Raycast(PointOfInterest.transform.position +
            PointOfInterest.transform.rotation * localPositionSet + Vector3.up * maxHeight,
            Vector3.down,
            out hit,
            maxHeight * 4,
            layerMask.value))
        {
            // Example: pivot y 0, ground under the camera at y 30, setHeight 200 gives a local y
            // of 230; ground lower than the pivot adds nothing.
            float newLocalPositionY = Mathf.Max(hit.point.y - PointOfInterest.transform.position.y, 0) + setHeight;
            localPositionSet.y = newLocalPositionY;
        }
        else
        {
            localPositionSet.y = setHeight;
        }
    }

    /// <summary>
    /// Derives the container offset from setHeight. The camera's pitch is interpolated from
    /// bottomAngle at minHeight to topAngle at maxHeight, and the horizontal distance behind the
    /// pivot follows from that pitch.
    /// </summary>
    void RecalcCamPanParameters()
    {
        float heightPercent = (setHeight - minHeight) / ( maxHeight - minHeight );
        float curAngle = bottomAngle + panAngleDiff * heightPercent;

        // Worked with the defaults: setHeight 200 gives 50/350 = 0.143, an angle of about 48.6
        // degrees and a distance of about 200/1.134 = 176; setHeight 150 gives 45 degrees and 150.
        camDistance = setHeight / Mathf.Tan(curAngle * Mathf.Deg2Rad);

        Vector3 newLocalPosition = Vector3.back * camDistance;
        newLocalPosition.y = setHeight;
        // Replaces the whole offset, dropping any ground correction on y, so callers follow with a
        // height recalc when terrain matters.
        localPositionSet = newLocalPosition;
    }

    /// <summary>
    /// Clamps only x and z, using the Rect's x range for world x and its y range for world z;
    /// height is left to the ground snapping.
    /// </summary>
    public Vector3 GetClampedPointOfInterestPosition(Vector3 position)
    {
        return new Vector3(
            Mathf.Clamp(position.x, PointOfInterestBounds.xMin, PointOfInterestBounds.xMax),
            position.y,
            Mathf.Clamp(position.z, PointOfInterestBounds.yMin, PointOfInterestBounds.yMax));
    }

    void Update ()
    {
        if (GameLogic.isLoadingSaving)
            return;

        if (cameraLockAll > 0)
            return;

        // With a controller, holding the A button while the UI is moving or relocating something
        // leaves the camera untouched for this frame.
        if (!MainLogic.KeyboardInput)
        {
            if (InputManager.GetControllerButton("ButtonA"))
            {
                if (UIManager.instance.mode == UISceneInput.Mode.Moving ||
                    UIManager.instance.mode == UISceneInput.Mode.Relocating)
                    return;
            }
        }
        // Evaluated once so the move, rotate and ease steps all see the same drag-select and
        // radial-menu state for this frame.
        bool shouldUpdateCamera = CanUpdateCamera();

        // Flags are reset each frame and set by the move, rotate and zoom steps. Below they choose
        // between a full position recalc and a height-only recalc.
        translate = false;
        rotate = false;
        Vector3 camTranslateDelta = Vector3.zero;

        // Pressing the controller's left thumbstick starts a minimap jump: the indicator starts at
        // the pivot and its icon is shown until release.
        if (!MainLogic.KeyboardInput && InputManager.GetControllerButtonDown("LeftThumbstick"))
        {
            MinimapIndicator.position = PointOfInterest.transform.position;
            minimapIconRef = GameLogic.instance.miniMapRenderer.ShowIcon(MinimapIndicator, 20, 
                MiniMapRenderer.EMiniMapIcon.FLYING_STRUCTURE,
                MiniMapRenderer.EArrayOffset.FLYING_STRUCTURE, 
                true);
        }
        if (captureCameraEnabled)
        {
            HandleCaptureTransition();

            if (Capture.captureModeOn)
            {
                if (shouldUpdateCamera)
                {
                    camTranslateDelta = MoveCapture();
                    RotateCapture();
                    ZoomCapture();
                }
            }
            else
            {
                if (shouldUpdateCamera)
                {
                    camTranslateDelta = MoveCamera();
                    RotateCamera();
                    ZoomCamera();
                }
            }
        }
        else
        {
            if (shouldUpdateCamera)
            {
                camTranslateDelta = MoveCamera();
                RotateCamera();
                ZoomCamera();
            }
        }

        if (camTranslateDelta != Vector3.zero)
        {
            PointOfInterest.transform.position += camTranslateDelta;
            translate = true;
        }

        // Parsed as (controller and stick released) or (stick not held and icon shown), so an icon
        // left over after switching to keyboard is also cleared.
        if (!MainLogic.KeyboardInput && InputManager.GetControllerButtonUp("LeftThumbstick") ||
            !InputManager.GetControllerButton("LeftThumbstick") && minimapIconRef != null)
        {
            // The pivot jumps to where the indicator was steered, and the clamp just below keeps
            // it within bounds.
            PointOfInterest.transform.position = MinimapIndicator.position;

            GameLogic.instance.miniMapRenderer.RemoveIcon(minimapIconRef);
            minimapIconRef = null;
        }

        // Clamping after all moves catches every source of motion; a change counts as a
        // translation so ground snapping follows.
        Vector3 positionClamped = GetClampedPointOfInterestPosition(PointOfInterest.transform.position);
        if (PointOfInterest.transform.position != positionClamped)
        {
            PointOfInterest.transform.position = positionClamped;
            translate = true;
        }

        // Rotation lock is not applied in capture mode.
        if (Capture == null || !Capture.captureModeOn)
        {
            if (shouldUpdateCamera)
            {
                // With rotation lock on, the yaw springs back toward zero unless the player is
                // rotating or panning. When input is ignored it always springs back.
                if (rotationLock &&
                    (ignoreInput || (!Input.GetMouseButton(1) && !Input.GetMouseButton(2) && !DPadController.leftBtnHeld && !DPadController.rightBtnHeld)))
                {
                    float curAngle = PointOfInterest.transform.eulerAngles.y;

                    // Folds the yaw into a distance from zero within 0..180: 10 and 350 degrees
                    // both give 10.
                    float angleDist = 180 - Mathf.Abs(180 - curAngle) % 180;

                    if (0.05f <= angleDist)
                    {
                        // Small offsets still take at least a quarter second; a half-turn takes
                        // one second, capped at AutoRotateSpeed degrees per second.
                        float duration = Mathf.Max(0.25f, angleDist / 180);

                        PointOfInterest.transform.eulerAngles = new Vector3(
                            0, 
                            Mathf.SmoothDampAngle(curAngle, 0, ref currentAutoRotateSpeed, duration, AutoRotateSpeed), 0);

                        rotate = true;
                    }
                    else if (PointOfInterest.transform.forward != Vector3.forward)
                    {
                        PointOfInterest.transform.forward = Vector3.forward;
                        rotate = true;
                    }
                }
                else
                {
                    // Clearing the damping velocity keeps a later spring-back from starting with
                    // leftover speed.
                    currentAutoRotateSpeed = 0;
                }
            }
        }

        // A translation may put the pivot on different ground, so it needs the full re-grounding.
        // A rotation or zoom only moves the camera over other terrain, so the height check is
        // enough.
        if (translate)
        {
            RecalcCamPosParameters();
        }
        else if (rotate)
        {
            RecalcCamHeightParameters();
        }

        if (shouldUpdateCamera && CameraContainer.transform.localPosition != localPositionSet)
        {
            // Frame-rate dependent easing: at SmoothSpeed 2 and 60 fps each frame covers about
            // 3.3% of the remaining gap.
            Vector3 newPosition = Vector3.Lerp(CameraContainer.transform.localPosition,
                localPositionSet,
                Time.deltaTime * SmoothSpeed);

            // Snaps the last 0.1 units so the inequality check above eventually stops the easing.
            if (Vector3.Distance(newPosition, localPositionSet) < 0.1f)
            {
                newPosition = localPositionSet;
            }

            CameraContainer.transform.localPosition = newPosition;
            // Re-aiming each step keeps the pivot centred while the offset changes.
            CameraContainer.transform.LookAt(PointOfInterest.transform, Vector3.up);
        }
    }

    void LateUpdate()
    {
        if (GameLogic.isLoadingSaving)
            return;

        CheckCameraActivation();
    }

    /// <summary>
    /// Camera input and easing pause while a drag selection is in progress or the radial menu is
    /// open.
    /// </summary>
    private bool CanUpdateCamera()
    {
        return !UIManager.instance.UIDragSelect.dragging &&
            !UIManager.instance.RadialMenuPC.isShown;
    }

    /// <summary>
    /// Reports whether the mouse is within ScrollArea pixels of a screen edge, counting up to
    /// ScrollArea pixels outside it. It fills borderMoveX and borderMoveY with the direction; y
    /// uses screen coordinates, so -1 is the bottom edge.
    /// </summary>
    private bool isCameraOnBorder()
    {
        int x = (int)Input.mousePosition.x;
        int y = (int)Input.mousePosition.y;

        bool ret = false;
        borderMoveX = 0;
        borderMoveY = 0;

        // Example with ScrollArea 25 and width 1920: x from -24 to 24 scrolls left, x from 1896 to
        // 1944 scrolls right.
        if (x < ScrollArea && x > -ScrollArea)
        {
            ret = true;
            borderMoveX = -1;
        }
        else if (x > Screen.width - ScrollArea && x < Screen.width + ScrollArea)
        {
            ret = true;
            borderMoveX = 1;
        }
        if (y < ScrollArea && y > -ScrollArea)
        {
            ret = true;
            borderMoveY = -1;
        }
        else if (y > Screen.height - ScrollArea && y < Screen.height + ScrollArea)
        {
            ret = true;
            borderMoveY = 1;
        }

        return ret;
    }

    /// <summary>
    /// Builds this frame's pivot translation from edge scrolling, movement axes and middle-mouse
    /// dragging. Directions use the pivot's yaw, so forward is always away from the camera on the
    /// ground plane. The minimap indicator is moved here too, but the pivot is not.
    /// </summary>
    Vector3 MoveCamera()
    {
        Vector3 deltaTranslate = Vector3.zero;

        if (_edgeScrollEnabled && MainLogic.KeyboardInput)
        {
            // Rotating or dragging with the mouse suppresses edge scrolling until the cursor
            // leaves the border zone, where the else branch clears the flag.
            if (Input.GetMouseButton(1) || Input.GetMouseButton(2))
            {
                ignoreEdgeScroll = true;
            }
            else if (moveAtScreenBorder && isCameraOnBorder() && isWindowFocused)
            {
                if (!ignoreEdgeScroll)
                {
                    // Picks the edge-scroll cursor for the eight directions. The final else covers
                    // right-up, because both flags cannot be zero once isCameraOnBorder returned
                    // true.
                    if (borderMoveX == 1 && borderMoveY == 0)
                    {
                        GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.EdgeScroll, CursorManager.CursorState.Right);
                    }
                    else if (borderMoveX == 1 && borderMoveY == -1)
                    {
                        GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.EdgeScroll, CursorManager.CursorState.RightDown);
                    }
                    else if (borderMoveX == 0 && borderMoveY == -1)
                    {
                        GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.EdgeScroll, CursorManager.CursorState.Down);
                    }
                    else if (borderMoveX == -1 && borderMoveY == -1)
                    {
                        GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.EdgeScroll, CursorManager.CursorState.LeftDown);
                    }
                    else if (borderMoveX == -1 && borderMoveY == 0)
                    {
                        GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.EdgeScroll, CursorManager.CursorState.Left);
                    }
                    else if (borderMoveX == -1 && borderMoveY == 1)
                    {
                        GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.EdgeScroll, CursorManager.CursorState.LeftUp);
                    }
                    else if (borderMoveX == 0 && borderMoveY == 1)
                    {
                        GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.EdgeScroll, CursorManager.CursorState.Up);
                    }
                    else
                    {
                        GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.EdgeScroll, CursorManager.CursorState.RightUp);
                    }
                    deltaTranslate += PointOfInterest.transform.right * ScrollSpeed * _EdgeScrollSpeedMultiplier * borderMoveX * Time.deltaTime;
                    deltaTranslate += PointOfInterest.transform.forward * ScrollSpeed * _EdgeScrollSpeedMultiplier * borderMoveY * Time.deltaTime;
                }
            }
            else
            {
                ignoreEdgeScroll = false;
                GameLogic.instance.CursorManager.DeregisterControl(CursorManager.CursorControl.EdgeScroll);
            }
        }
        if (MainLogic.KeyboardInput)
        {
            move.x = horizontalAxis.Axis;
            move.y = veritcalAxis.Axis;
        }
        else
        {
            move.x = Input.GetAxis("Horizontal");
            move.y = Input.GetAxis("Vertical");

            if (move.x != 0)
            {
                // Cubic response gives fine control near the stick centre: half deflection yields
                // 0.0375, full deflection 0.3.
                move.x = 0.3f * Mathf.Pow(move.x, 3);
            }
            if (move.y != 0)
            {
                move.y = 0.3f * Mathf.Pow(move.y, 3);
            }
        }

        if (!MainLogic.KeyboardInput && InputManager.GetControllerButton("LeftThumbstick"))
        {
            MinimapIndicator.position += MinimapIndicator.right * minimapMoveSpeed
                * InputManager.GetControllerAxisRaw("Horizontal2") * Time.deltaTime;

            MinimapIndicator.position += MinimapIndicator.forward * minimapMoveSpeed
                * InputManager.GetControllerAxisRaw("Vertical2") * Time.deltaTime;

            // Clamped with the pivot's bounds so the jump target is always reachable.
            MinimapIndicator.position = GetClampedPointOfInterestPosition(MinimapIndicator.position);
        }
        else if (move != Vector2.zero && !UIManager.instance.IsAnyWindowShown)
        {
            if (MainLogic.KeyboardInput || !RadialMenuCon.isAnyRadialMenuShown)
            {
                deltaTranslate += PointOfInterest.transform.right * MoveSpeed * _MoveSpeedMultiplier * move.x * Time.deltaTime;
                deltaTranslate += PointOfInterest.transform.forward * MoveSpeed * _MoveSpeedMultiplier * move.y * Time.deltaTime;
            }
        }

        // Only mouse dragging is skipped when input is ignored; the edge and axis movement above
        // still applies.
        if (ignoreInput)
        {
            return deltaTranslate;
        }

        if (Input.GetMouseButton(2))
        {
            GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.CamPan, CursorManager.CursorState.Pan);
            // Subtracting makes the ground follow the cursor. No deltaTime factor is used, since
            // mouse axes are already per-frame motion.
            deltaTranslate -= PointOfInterest.transform.right * DragSpeed * _DragSpeedMultiplier * Input.GetAxis("Mouse X");
            deltaTranslate -= PointOfInterest.transform.forward * DragSpeed * _DragSpeedMultiplier * Input.GetAxis("Mouse Y");
        }
        else
        {
            GameLogic.instance.CursorManager.DeregisterControl(CursorManager.CursorControl.CamPan);
        }

        return deltaTranslate;
    }

    /// <summary>
    /// Capture-mode movement: each key press steps a target speed up or down, and the actual speed
    /// eases toward it. Motion therefore continues after the key is released until the opposite key
    /// is pressed or capture mode ends.
    /// </summary>
    Vector3 MoveCapture()
    {
        if (ignoreInput)
            return Vector3.zero;
        
        Vector3 deltaTranslate = Vector3.zero;

        // At or past any bound, every capture speed and target is zeroed so the clamp in Update
        // does not leave the camera pushing against the edge.
        if (PointOfInterest.transform.position.x <= PointOfInterestBounds.xMin ||
            PointOfInterest.transform.position.x >= PointOfInterestBounds.xMax ||
            PointOfInterest.transform.position.z <= PointOfInterestBounds.yMin ||
            PointOfInterest.transform.position.z >= PointOfInterestBounds.yMax)
        {
            Capture.targetSpeedX = 0;
            Capture.speedX = 0;
            Capture.targetSpeedZ = 0;
            Capture.speedZ = 0;

            Capture.targetSpeedXWorld = 0;
            Capture.speedXWorld = 0;
            Capture.targetSpeedZWorld = 0;
            Capture.speedZWorld = 0;
        }

        // While capture mode is ending no new key presses are taken, so the targets set to zero in
        // HandleCaptureTransition stay put.
        if (!Capture.captureModeEnding)
        {
            // Uses key-down events, so tapping A twice sets a target two steps to the left.
            if (Input.GetKeyDown(KeyCode.A))
            {
                Capture.targetSpeedX -= Capture.captureMovementSpeed;
            }
            if (Input.GetKeyDown(KeyCode.D))
            {
                Capture.targetSpeedX += Capture.captureMovementSpeed;
            }

            // Holding both opposite keys cancels the target to zero.
            if (Input.GetKey(KeyCode.A) && Input.GetKey(KeyCode.D))
            {
                Capture.targetSpeedX = 0;
            }

            if (Input.GetKeyDown(KeyCode.W))
            {
                Capture.targetSpeedZ += Capture.captureMovementSpeed;
            }
            if (Input.GetKeyDown(KeyCode.S))
            {
                Capture.targetSpeedZ -= Capture.captureMovementSpeed;
            }

            if (Input.GetKey(KeyCode.W) && Input.GetKey(KeyCode.S))
            {
                Capture.targetSpeedZ = 0;
            }
        }

        float speedXDelta = GetTransitionDelta(Capture.captureMovementSpeed, Capture.targetSpeedX, Capture.speedX, Capture.captureMovementTransitionSpeed);
        Capture.speedX = Mathf.MoveTowards(Capture.speedX, Capture.targetSpeedX, Time.deltaTime * speedXDelta);

        float speedZDelta = GetTransitionDelta(Capture.captureMovementSpeed, Capture.targetSpeedZ, Capture.speedZ, Capture.captureMovementTransitionSpeed);
        Capture.speedZ = Mathf.MoveTowards(Capture.speedZ, Capture.targetSpeedZ, Time.deltaTime * speedZDelta);

        // WASD speeds move along the pivot's own axes; the arrow-key speeds below move along fixed
        // world axes.
        deltaTranslate += PointOfInterest.transform.right * Capture.speedX * Time.deltaTime;
        deltaTranslate += PointOfInterest.transform.forward * Capture.speedZ * Time.deltaTime;

        if (!Capture.captureModeEnding)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow))
            {
                Capture.targetSpeedXWorld -= Capture.captureMovementSpeed;
            }
            if (Input.GetKeyDown(KeyCode.RightArrow))
            {
                Capture.targetSpeedXWorld += Capture.captureMovementSpeed;
            }

            if (Input.GetKey(KeyCode.LeftArrow) && Input.GetKey(KeyCode.RightArrow))
            {
                Capture.targetSpeedXWorld = 0;
            }

            if (Input.GetKeyDown(KeyCode.UpArrow))
            {
                Capture.targetSpeedZWorld += Capture.captureMovementSpeed;
            }
            if (Input.GetKeyDown(KeyCode.DownArrow))
            {
                Capture.targetSpeedZWorld -= Capture.captureMovementSpeed;
            }

            if (Input.GetKey(KeyCode.UpArrow) && Input.GetKey(KeyCode.DownArrow))
            {
                Capture.targetSpeedZWorld = 0;
            }
        }

        speedXDelta = GetTransitionDelta(Capture.captureMovementSpeed, Capture.targetSpeedXWorld, Capture.speedXWorld, Capture.captureMovementTransitionSpeed);
        Capture.speedXWorld = Mathf.MoveTowards(Capture.speedXWorld, Capture.targetSpeedXWorld, Time.deltaTime * speedXDelta);

        speedZDelta = GetTransitionDelta(Capture.captureMovementSpeed, Capture.targetSpeedZWorld, Capture.speedZWorld, Capture.captureMovementTransitionSpeed);
        Capture.speedZWorld = Mathf.MoveTowards(Capture.speedZWorld, Capture.targetSpeedZWorld, Time.deltaTime * speedZDelta);

        deltaTranslate += Vector3.right * Capture.speedXWorld * Time.deltaTime;
        deltaTranslate += Vector3.forward * Capture.speedZWorld * Time.deltaTime;
        return deltaTranslate;
    }

    /// <summary>
    /// Right mouse drag turns the pivot about world up; otherwise a held D-pad side turns it by a
    /// fixed 0.4 times the rotate speed each frame, with left giving a positive angle.
    /// </summary>
    void RotateCamera()
    {
        if (ignoreInput)
        {
            return;
        }

        if (Input.GetMouseButton(1))
        {
            GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.CamRotate, CursorManager.CursorState.Rotate);
            PointOfInterest.transform.Rotate(Vector3.up, Input.GetAxis("Mouse X") * RotateSpeed * _RotateSpeedMultiplier, Space.World);
            rotate = true;
        }
        else if (!UIManager.instance.IsAnyWindowShown && (DPadController.leftBtnHeld || DPadController.rightBtnHeld))
        {
            GameLogic.instance.CursorManager.RegisterControl(CursorManager.CursorControl.CamRotate, CursorManager.CursorState.Rotate);
            PointOfInterest.transform.Rotate(Vector3.up, (DPadController.leftBtnHeld ? 0.4f : -0.4f) * RotateSpeed * _RotateSpeedMultiplier, Space.World);
            rotate = true;
        }
        else
        {
            GameLogic.instance.CursorManager.DeregisterControl(CursorManager.CursorControl.CamRotate);
        }
    }

    /// <summary>
    /// Eased yaw for capture mode, driven by Q and E steps in the same way as movement. Speeds
    /// within 0.001 of zero are treated as stopped so rotate is not flagged every frame.
    /// </summary>
    void RotateCapture()
    {
        if (ignoreInput)
        {
            return;
        }

        if (!Capture.captureModeEnding)
        {
            if (Input.GetKeyDown(KeyCode.Q))
            {
                Capture.targetRotateSpeed -= Capture.captureRotateSpeed;
            }
            if (Input.GetKeyDown(KeyCode.E))
            {
                Capture.targetRotateSpeed += Capture.captureRotateSpeed;
            }

            if (Input.GetKey(KeyCode.Q) && Input.GetKey(KeyCode.E))
            {
                Capture.targetRotateSpeed = 0;
            }
        }

        float speedDelta = GetTransitionDelta(Capture.captureRotateSpeed, Capture.targetRotateSpeed, Capture.rotateSpeed, Capture.captureRotateTransitionSpeed);
        Capture.rotateSpeed = Mathf.MoveTowards(Capture.rotateSpeed, Capture.targetRotateSpeed, Time.deltaTime * speedDelta);

        if (Mathf.Abs(Capture.rotateSpeed) > 0.001f)
        {
            PointOfInterest.transform.Rotate(Vector3.up, Capture.rotateSpeed * Time.deltaTime, Space.World);
            rotate = true;
        }
    }

    /// <summary>
    /// Turns the scroll wheel or the D-pad up and down into a change of setHeight. Positive scroll
    /// lowers the camera. Example: scroll 0.1, ZoomSpeed 1000 and 0.016 s give 0.1 * 1000 * 0.016 *
    /// 10 = 16 units lower.
    /// </summary>
    void ZoomCamera()
    {
        if (ignoreInput)
            return;

        float scroll = 0;
        if (MainLogic.KeyboardInput)
        {
            scroll = Input.GetAxis("Mouse ScrollWheel") * ZoomSpeed * _ZoomSpeedMultiplier * Time.deltaTime * 10.0f;
        }
        else
        {
            if (!UIManager.instance.IsAnyWindowShown && (DPadController.upBtnHeld || DPadController.downBtnHeld))
            {
                scroll = (DPadController.upBtnHeld ? 0.1f : -0.1f) * ZoomSpeed * _ZoomSpeedMultiplier * Time.deltaTime * 10.0f;
            }
        }

        if (scroll != 0 && !zoomLock)
        {
            setHeight = Mathf.Clamp(setHeight - scroll, minHeight, maxHeight);
            // The offset is rebuilt for the new height, and rotate is set so Update re-applies
            // ground correction to it.
            RecalcCamPanParameters();
            rotate = true;
        }
    }

    /// <summary>
    /// Eased zoom for capture mode, driven by PageUp and PageDown steps. Reaching minHeight or
    /// maxHeight also zeroes the target speed so the zoom stops there.
    /// </summary>
    void ZoomCapture()
    {
        if (ignoreInput)
        {
            return;
        }
        if (!Capture.captureModeEnding)
        {
            if (Input.GetKeyDown(KeyCode.PageUp))
            {
                Capture.targetZoomSpeed += Capture.captureZoomSpeed;
            }
            if (Input.GetKeyDown(KeyCode.PageDown))
            {
                Capture.targetZoomSpeed -= Capture.captureZoomSpeed;
            }

            if (Input.GetKey(KeyCode.PageUp) && Input.GetKey(KeyCode.PageDown))
            {
                Capture.targetZoomSpeed = 0;
            }
        }

        float speedDelta = GetTransitionDelta(Capture.captureZoomSpeed, Capture.targetZoomSpeed, Capture.zoomSpeed, Capture.captureZoomTransitionSpeed);
        Capture.zoomSpeed = Mathf.MoveTowards(Capture.zoomSpeed, Capture.targetZoomSpeed, Time.deltaTime * speedDelta);

        float scroll = Capture.zoomSpeed * Time.deltaTime;

        if (scroll != 0 && !zoomLock)
        {
            setHeight -= scroll;
            if (setHeight > maxHeight)
            {
                setHeight = maxHeight;
                Capture.targetZoomSpeed = 0;
            }
            else if (setHeight < minHeight)
            {
                setHeight = minHeight;
                Capture.targetZoomSpeed = 0;
            }
            setHeight = Mathf.Clamp(setHeight - scroll, minHeight, maxHeight);
            RecalcCamPanParameters();
            rotate = true;
        }
    }

    /// <summary>
    /// Runs the capture mode state machine. Holding the capture key and pressing any move, rotate
    /// or zoom key enters it with all current speeds at zero. Pressing any key while the capture
    /// key is up starts the ending phase, which zeroes every target. The mode switches off once no
    /// key is held.
    /// </summary>
    void HandleCaptureTransition()
    {
        if (Capture.captureModeOn)
        {
            if (Capture.captureModeEnding)
            {
                if (!Input.anyKey)
                {
                    Capture.captureModeOn = false;
                    Capture.captureModeEnding = false;
                }
            }
            else
            {
                if (!Input.GetKey(Capture.captureKey) && Input.anyKeyDown)
                {
                    Capture.captureModeEnding = true;
                    Capture.targetSpeedX = 0;
                    Capture.targetSpeedZ = 0;

                    Capture.targetSpeedXWorld = 0;
                    Capture.targetSpeedZWorld = 0;

                    Capture.targetRotateSpeed = 0;

                    Capture.targetZoomSpeed = 0;
                }
            }
        }
        else
        {
            if (Input.GetKey(Capture.captureKey))
            {
                if (Input.GetKeyDown(KeyCode.W) ||
                    Input.GetKeyDown(KeyCode.A) ||
                    Input.GetKeyDown(KeyCode.S) ||
                    Input.GetKeyDown(KeyCode.D) ||

                    Input.GetKeyDown(KeyCode.UpArrow) ||
                    Input.GetKeyDown(KeyCode.LeftArrow) ||
                    Input.GetKeyDown(KeyCode.DownArrow) ||
                    Input.GetKeyDown(KeyCode.RightArrow) ||

                    Input.GetKeyDown(KeyCode.E) ||
                    Input.GetKeyDown(KeyCode.Q) ||

                    Input.GetKeyDown(KeyCode.PageUp) ||
                    Input.GetKeyDown(KeyCode.PageDown)
                    )
                {
                    Capture.captureModeOn = true;
                    Capture.speedX = 0;
                    Capture.speedZ = 0;

                    Capture.speedXWorld = 0;
                    Capture.speedZWorld = 0;

                    Capture.rotateSpeed = 0;

                    Capture.zoomSpeed = 0;
                }
            }
        }
    }

    /// <summary>
    /// Rate for MoveTowards that grows with the gap to the target: the rate is the gap over one
    /// step, times two, times minDelta, but never less than minDelta. Example: step 10, gap 10
    /// gives 2 * minDelta; a gap of 3 gives minDelta.
    /// </summary>
    private float GetTransitionDelta(float stepSpeed, float targetSpeed, float currentSpeed, float minDelta)
    {
        float delta = Mathf.Abs(targetSpeed - currentSpeed) / stepSpeed * 2;

        return Mathf.Max(delta * minDelta, minDelta);
    }

    /// <summary>
    /// Converts the profile's slider values into speed multipliers and copies the edge scroll
    /// setting; it needs the profile set by Init.
    /// </summary>
    void UpdateCameraControls()
    {
        _DragSpeedMultiplier = SliderValueToSpeedMultiplier(_Profile.mouseCameraDragSpeed);
        _MoveSpeedMultiplier = SliderValueToSpeedMultiplier(_Profile.keysCameraDragSpeed);
        _RotateSpeedMultiplier = SliderValueToSpeedMultiplier(_Profile.mouseCameraRotateSpeed);
        _ZoomSpeedMultiplier = SliderValueToSpeedMultiplier(_Profile.mouseCameraZoomSpeed);
        _EdgeScrollSpeedMultiplier = SliderValueToSpeedMultiplier(_Profile.edgeScrollSpeed);

        _edgeScrollEnabled = _Profile.edgeScrollEnabled;
    }

    /// <summary>
    /// Maps a slider value from 1 to 100 onto a cubic curve: 1 gives 0.1, 52 gives 1.1 and 100
    /// gives about 7.41.
    /// </summary>
    float SliderValueToSpeedMultiplier(float value)
    {
        value = Mathf.Clamp(value, 1, 100);
        return Mathf.Pow((value-1)/51.0000f, 3) + 0.1f; //51 gives a cube root of 1
    }

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("rotationLock", rotationLock);
        // Stores the pivot transform with the context's Trans helper; LoadGame reads it back
        // through the same call and key.
        ctx.Trans("PointOfInterest", PointOfInterest, true, true, false);

        ctx.Custom("setHeight", setHeight);
    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        rotationLock = (bool)ctx.Custom("rotationLock");
        ctx.Trans("PointOfInterest", PointOfInterest, true, true, false);
        
        setHeight = (float)ctx.Custom("setHeight");

        // Parks the container far away with a fixed yaw while loading continues; OnLoadFinished
        // restores it.
        CameraContainer.transform.position = new Vector3(-1000, 1000, -1000);
        CameraContainer.transform.rotation = Quaternion.Euler(new Vector3(0, -135, 0));
    }
    /// <summary>
    /// Finishes a load. It restores the container pose saved in Init, then re-clamps and re-grounds
    /// the loaded pivot and rebuilds the offset from the loaded setHeight. The pan step resets the
    /// offset, so the height step is run again after it.
    /// </summary>
    public void OnLoadFinished()
    {
        CameraContainer.transform.localPosition = _containerLocalPosition_Save;
        CameraContainer.transform.localRotation = _containerLocalRotation_Save;

        SetPointOfInterestPosition(PointOfInterest.transform.position);
        RecalcCamPanParameters();
        RecalcCamPosParameters();
        RecalcCamHeightParameters();
    }
}
