using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// The in-game minimap. The map image shows what the MiniMapRenderer's camera sees of the whole
/// level; zoomed in, it shows a part of it (its uvRect) centred on the camera's point of interest
/// and kept inside the level. The zoom toggle switches between the whole level and the zoomed
/// view, whose size the zoom slider sets (0 none, 1 the level's full zoom ratio); the change is
/// eased. Each frame the manager tells the renderer which part of the level is in view, so icons
/// outside it get edge arrows. Pressing the left or middle mouse button on the map moves the camera
/// there and keeps following the pointer while it is held, with the minimap cursor.
/// </summary>
public class UIMiniMapManager : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    [SerializeField]
    RawImage _MapImage;
    [SerializeField]
    UIFader _Fader;
    [SerializeField]
    [Tooltip("How fast the view eases to a new zoom: the share of the remaining change made per second is about 1 - e^-speed.")]
    float _zoomSpeed = 4f;

    UIManager _UIManager;
    GameLevelData _LevelData;
    RtsCamera _MainCamera;
    MiniMapRenderer _Renderer;

    bool _zoomedIn;
    float _zoomInAmount = 1f;
    float _currentScale = 1f;
    bool _initialized;
    PointerEventData.InputButton? _panButton;

    public UIFader Fader
    {
        get
        {
            if (_Fader == null)
                _Fader = GetComponentInChildren<UIFader>(true);
            return _Fader;
        }
    }

    RectTransform rectTransform { get { return transform as RectTransform; } }

    /// <summary>
    /// zoomInAmount is the saved zoom slider value (UIManager.minimapZoomRatio_Save).
    /// </summary>
    public void Init(UIManager ui, GameLevelData levelData, RtsCamera mainCamera, MiniMapRenderer miniMapRenderer, float zoomInAmount)
    {
        _UIManager = ui;
        _LevelData = levelData;
        _MainCamera = mainCamera;
        _Renderer = miniMapRenderer;
        _zoomInAmount = Mathf.Clamp01(zoomInAmount);
        _zoomedIn = false;
        _currentScale = 1f;
        _initialized = true;

        if (_MapImage == null)
            _MapImage = GetComponentInChildren<RawImage>(true);

        if (_Renderer != null)
        {
            _Renderer.ChangeZoom(_currentScale);
            _Renderer.ChangeMiniMapImage(false);
        }
        UpdateView();
    }

    /// <summary>
    /// The zoom toggle's handler: true shows the zoomed view, false the whole level.
    /// </summary>
    public void ZoomIn(bool zoomIn)
    {
        _zoomedIn = zoomIn;
        if (_UIManager != null)
            _UIManager.minimapZoom_Save = zoomIn;
        if (_Renderer != null)
            _Renderer.ChangeMiniMapImage(zoomIn);
    }

    /// <summary>
    /// The zoom slider's handler: how far the zoomed view zooms, 0 (not at all) to 1 (the level's
    /// zoom ratio).
    /// </summary>
    public void SetTargetZoomIn(float zoomInAmount)
    {
        _zoomInAmount = Mathf.Clamp01(zoomInAmount);
        if (_UIManager != null)
            _UIManager.minimapZoomRatio_Save = _zoomInAmount;
    }

    /// <summary>
    /// Puts the minimap at a world position (beside the HQ landing panel).
    /// </summary>
    public void MoveToPosition(Vector3 position)
    {
        transform.position = position;
    }

    /// <summary>
    /// Puts the minimap back at an anchored position (its game place is zero).
    /// </summary>
    public void MoveToAnchoredPosition(Vector2 anchoredPosition)
    {
        if (rectTransform != null)
            rectTransform.anchoredPosition = anchoredPosition;
        else
            transform.localPosition = anchoredPosition;
    }

    float targetScale
    {
        get
        {
            if (!_zoomedIn || _LevelData == null)
                return 1f;
            // With a zoom ratio of 4 and the slider at 1, a quarter of the level is in view; at
            // 0.5, 0.625 of it.
            return Mathf.Lerp(1f, 1f / Mathf.Max(1f, _LevelData.miniMapZoomRatio), _zoomInAmount);
        }
    }

    private void OnDisable()
    {
        StopPanning();
    }

    private void LateUpdate()
    {
        if (!_initialized || GameLogic.isLoadingSaving)
            return;

        float target = targetScale;
        if (_currentScale != target)
        {
            // Closes the same share of the remaining gap each frame, and snaps once it is tiny.
            _currentScale = Mathf.Lerp(_currentScale, target, 1f - (float)System.Math.Exp(-_zoomSpeed * Time.unscaledDeltaTime));
            if (Mathf.Abs(_currentScale - target) < 0.001f)
                _currentScale = target;
            if (_Renderer != null)
                _Renderer.ChangeZoom(_currentScale);
        }

        UpdateView();
    }

    /// <summary>
    /// Places the view on the map image and tells the renderer the level rectangle in view:
    /// (min x, min z, max x, max z) in world units.
    /// </summary>
    private void UpdateView()
    {
        if (_LevelData == null || _LevelData.levelBoundary == null)
            return;

        Vector2 center = new Vector2(0.5f, 0.5f);
        if (_MainCamera != null && _MainCamera.PointOfInterest != null)
            center = WorldToUV(_MainCamera.PointOfInterest.transform.position);

        // The view keeps inside the map: with half of the level in view, its centre stays between
        // 0.25 and 0.75.
        float half = _currentScale * 0.5f;
        center.x = Mathf.Clamp(center.x, half, 1f - half);
        center.y = Mathf.Clamp(center.y, half, 1f - half);
        Rect view = new Rect(center.x - half, center.y - half, _currentScale, _currentScale);

        if (_MapImage != null)
            _MapImage.uvRect = view;

        if (_Renderer != null)
        {
            Vector3 min = UVToWorld(view.min);
            Vector3 max = UVToWorld(view.max);
            _Renderer.InternalLateUpdate(new Vector4(min.x, min.z, max.x, max.z));
        }
    }

    /// <summary>
    /// The map covers the level boundary: uv (0,0) is its lower-left corner in x and z, (1,1) the
    /// upper-right.
    /// </summary>
    private Vector2 WorldToUV(Vector3 world)
    {
        RectTransform boundary = _LevelData.levelBoundary;
        Vector2 size = LevelSize;
        return new Vector2(
            (world.x - boundary.position.x) / size.x + 0.5f,
            (world.z - boundary.position.z) / size.y + 0.5f);
    }

    private Vector3 UVToWorld(Vector2 uv)
    {
        RectTransform boundary = _LevelData.levelBoundary;
        Vector2 size = LevelSize;
        return new Vector3(
            boundary.position.x + (uv.x - 0.5f) * size.x,
            boundary.position.y,
            boundary.position.z + (uv.y - 0.5f) * size.y);
    }

    Vector2 LevelSize
    {
        get
        {
            Vector2 size = _LevelData.levelBoundary.sizeDelta;
            return new Vector2(Mathf.Max(1f, size.x), Mathf.Max(1f, size.y));
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!_initialized || _panButton.HasValue)
            return;
        if (eventData.button != PointerEventData.InputButton.Left && eventData.button != PointerEventData.InputButton.Middle)
            return;

        _panButton = eventData.button;
        CursorManager cursorManager = CursorManager;
        if (cursorManager != null)
        {
            cursorManager.RegisterControl(
                eventData.button == PointerEventData.InputButton.Left ? CursorManager.CursorControl.MinimapPanLeftButton : CursorManager.CursorControl.MinimapPanMiddleButton,
                CursorManager.CursorState.Minimap);
        }
        MoveCameraTo(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (_panButton.HasValue && eventData.button == _panButton.Value)
            MoveCameraTo(eventData);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (_panButton.HasValue && eventData.button == _panButton.Value)
            StopPanning();
    }

    private void StopPanning()
    {
        if (!_panButton.HasValue)
            return;

        CursorManager cursorManager = CursorManager;
        if (cursorManager != null)
        {
            cursorManager.DeregisterControl(_panButton.Value == PointerEventData.InputButton.Left ?
                CursorManager.CursorControl.MinimapPanLeftButton : CursorManager.CursorControl.MinimapPanMiddleButton);
        }
        _panButton = null;
    }

    CursorManager CursorManager
    {
        get
        {
            if (GameLogic.instance == null || GameLogic.instance.MainLogic == null)
                return null;
            return GameLogic.instance.MainLogic.CursorManager;
        }
    }

    /// <summary>
    /// The point of the map under the pointer becomes the camera's point of interest; RtsCamera
    /// keeps it inside its bounds.
    /// </summary>
    private void MoveCameraTo(PointerEventData eventData)
    {
        if (_MapImage == null || _MainCamera == null || _LevelData == null || _LevelData.levelBoundary == null)
            return;

        RectTransform mapRect = _MapImage.rectTransform;
        Vector2 local;
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(mapRect, eventData.position, eventData.pressEventCamera, out local))
            return;

        Rect rect = mapRect.rect;
        Vector2 normalized = new Vector2(
            Mathf.Clamp01((local.x - rect.xMin) / Mathf.Max(1f, rect.width)),
            Mathf.Clamp01((local.y - rect.yMin) / Mathf.Max(1f, rect.height)));
        Rect view = _MapImage.uvRect;
        Vector2 uv = new Vector2(view.x + normalized.x * view.width, view.y + normalized.y * view.height);

        Vector3 world = UVToWorld(uv);
        // The camera's point of interest keeps its height; only x and z come from the map.
        world.y = _MainCamera.PointOfInterest.transform.position.y;
        _MainCamera.SetPointOfInterestPosition(world);
    }
}
