/*
 * Builds and drives the minimap for a level. Init, called from outside, wires the action-bar
 * toggles and instantiates the minimap prefab. It configures the map from the level data as a
 * static picture or a real-time render and hooks clicks on the interactive graphic. Afterwards
 * Update applies the zoom height and mirrors the camera lock, and LateUpdate moves the minimap
 * camera after the main camera's point of interest and refreshes icon scale and items. Clicks send
 * the main camera to the clicked ground point, and all per-frame work pauses while a load or save
 * runs.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Extensions.UnityEngine;

public class UIMiniMapController : MonoBehaviour
{
    /// <summary>
    /// Both are set in Init and read by UIMiniMapCameraGraphic. miniMap stays null when the prefab
    /// is missing or has no bl_MiniMap.
    /// </summary>
    public RtsCamera mainCamera { get; private set; }
    public bl_MiniMap miniMap { get; private set; }

    [Header("MiniMap")]
    [SerializeField]
    private GameObject miniMapPrefab;
    [SerializeField]
    private Graphic interactiveGraphic;

    [Header("bl_MiniMap data")]
    [SerializeField]
    private RectTransform MMUIRoot;
    [SerializeField]
    private Image PlayerIcon;

    /// <summary>
    /// Lower bound for IconScaler; clamped to at least 0 in Awake.
    /// </summary>
    [SerializeField]
    private float minIconScaleRatio = 0.2f;

    private NavigationManager navigationManager;
    private GameObject miniMapGameObject;
    private GameLevelData levelData;
    private Camera mainCameraCameraComponent;
    private Toggle tglMiniMapCameraLock;
    private bool zoomIn;
    /// <summary>
    /// Vertical margin that places the minimap camera above the map or the terrain top.
    /// </summary>
    private const float CAMERA_HEIGHT_TOLERANCE = 10.0f;

    private bool awaked;
    /// <summary>
    /// Init calls this first because Unity does not run Awake on an inactive object. The flag keeps
    /// the body from running again when Unity later calls it.
    /// </summary>
    private void Awake()
    {
        if (awaked == true)
            return;

        awaked = true;

        minIconScaleRatio = Mathf.Max(0, minIconScaleRatio);
    }

    public void Init(RtsCamera mainCamera, GameLevelData levelData, NavigationManager navigationManager, UIActionBarManager actionBar)
    {
        Awake();

        this.mainCamera = mainCamera;
        this.levelData = levelData;
        this.navigationManager = navigationManager;

        // isOn is set before AddListener, so these assignments do not fire the handlers. The lock
        // toggle is later resynced from rotationLock in Update.
        if (actionBar != null)
        {
            if (mainCamera != null)
            {
                mainCameraCameraComponent = mainCamera.GetComponent<Camera>();

                if (actionBar.tglMiniMapCameraLock != null)
                {
                    actionBar.tglMiniMapCameraLock.isOn = mainCamera.rotationLock;
                }
            }

            if (actionBar.tglMiniMapZoom != null)
            {
                actionBar.tglMiniMapZoom.isOn = false;
                actionBar.tglMiniMapZoom.onValueChanged.AddListener(TglMiniMapZoom_onValueChanged);
            }

            if (actionBar.tglMiniMapCameraLock != null)
            {
                actionBar.tglMiniMapCameraLock.isOn = true;
                actionBar.tglMiniMapCameraLock.onValueChanged.AddListener(TglMiniMapCameraLock_onValueChanged);
                tglMiniMapCameraLock = actionBar.tglMiniMapCameraLock;
            }
        }

        CreateMiniMap();

        // If any of these is missing, the minimap object stays inactive and neither click handling
        // nor item setup happens.
        if (miniMap != null && mainCamera != null &&
            levelData != null && levelData.levelBoundary != null &&
            navigationManager != null)
        {
            miniMap.m_MapType = bl_MiniMap.MapType.World;
            miniMap.LevelName = levelData.levelName;
            miniMap.WorldSpace = levelData.levelBoundary;

            miniMap.minHeight = 1f;
            miniMap.maxHeight = levelData.miniMapZoomMaxSize;
            miniMap.DefaultHeight = miniMap.maxHeight;

            if (levelData.miniMapSmallPicture != null && levelData.miniMapBigPicture != null)
            {
                miniMap.m_Type = bl_MiniMap.RenderType.Picture;
                miniMap.MapTexture = levelData.miniMapSmallPicture;

                // Picture mode: the camera sits 10 above the boundary, and a far plane of 20
                // reaches 10 below it.
                miniMap.MMCamera.transform.position = new Vector3(
                    levelData.levelBoundary.position.x,
                                                levelData.levelBoundary.position.y + CAMERA_HEIGHT_TOLERANCE,
                    levelData.levelBoundary.position.z
                );
                miniMap.MMCamera.farClipPlane = 20.0f;
            }
            else
            {
                miniMap.m_Type = bl_MiniMap.RenderType.RealTime;
                // Real-time mode: the camera sits 10 above the terrain top, and a far plane of
                // height+20 reaches 10 below the terrain base. Example: terrain at y 0 and 50 high
                // puts the camera at 60 and clips at 70, reaching down to y −10.
                miniMap.MMCamera.transform.position = new Vector3(
                    levelData.levelBoundary.position.x,
                    navigationManager.terrainPosition.y + navigationManager.terrainSize.y + CAMERA_HEIGHT_TOLERANCE,
                    levelData.levelBoundary.position.z
                );

                miniMap.MMCamera.farClipPlane = navigationManager.terrainSize.y + 20.0f;
            }

            miniMap.SetTarget(mainCamera.gameObject);

            // Mouse click interaction
            CreateMiniMapCallbacks(mainCamera);

            miniMapGameObject.SetActive(true);

            // The coroutine waits out a pending load or save before touching the target's minimap
            // item.
            StartCoroutine(InitTargetMiniMapItem());
        }
    }

    private void Update()
    {
        if (GameLogic.isLoadingSaving == true)
            return;

        if (tglMiniMapCameraLock != null && mainCamera != null)
        {
            tglMiniMapCameraLock.isOn = mainCamera.rotationLock;
        }

        if (miniMap != null)
        {
            // Reapplied every frame, so the zoom toggle only has to flip zoomIn.
            if (zoomIn == false)
            {
                miniMap.DefaultHeight = levelData.miniMapZoomMaxSize;
            }
            else
            {
                miniMap.DefaultHeight = levelData.miniMapZoomMinSize;
            }
        }
    }

    private void LateUpdate()
    {
        if (GameLogic.isLoadingSaving == true)
            return;

        if (miniMap != null)
        {
            // Follows the point of interest, clamped so the view stays inside the level boundary.
            miniMap.MMCamera.transform.position = GetZoomTarget(mainCamera.PointOfInterest.transform.position);

            miniMap.RecalculateSpacingAndRatio();
            // World-to-UI scale: the larger side of the UI root over the world span shown, never
            // below minIconScaleRatio. Example: a 200×150 root and orthographic size 50 give
            // 200/100 = 2; at size 500 it would be 0.2.
            miniMap.IconScaler = Mathf.Max(
                minIconScaleRatio,
                Mathf.Max(miniMap.MMUIRoot.rect.size.x, miniMap.MMUIRoot.rect.size.y) / (miniMap.MMCamera.orthographicSize * 2.0f));

            foreach (var item in bl_MiniMapItem.MiniMapItemList)
            {
                item.InternalUpdate();
            }
        }
    }

    private void CreateMiniMap()
    {
        if (miniMapPrefab != null)
        {
            // Created inactive so MMUIRoot and PlayerIcon are assigned before its components run.
            // Parenting with false keeps its local transform under the hierarchy root.
            miniMapGameObject = miniMapPrefab.gameObject.InstantiateInactive();

            miniMapGameObject.transform.SetParent(transform.root, false);

            miniMap = miniMapGameObject.GetComponentInChildren<bl_MiniMap>();
            if (miniMap != null)
            {
                miniMap.MMUIRoot = MMUIRoot;
                miniMap.PlayerIcon = PlayerIcon;
            }
            else
            {
                // miniMap stays null, so Init skips all further setup.
                Destroy(miniMapGameObject);
            }
        }
    }

    private void CreateMiniMapCallbacks(RtsCamera mainCamera)
    {
        if (mainCamera != null && interactiveGraphic != null)
        {
            // Each call adds a new EventTrigger, so the click handler is registered once per call
            // to Init.
            var eventTrigger = interactiveGraphic.gameObject.AddComponent<EventTrigger>();
            var pointerDownEntry = new EventTrigger.Entry();
            pointerDownEntry.eventID = EventTriggerType.PointerClick;
            pointerDownEntry.callback.AddListener(interactiveGraphic_onPointerClick);
            eventTrigger.triggers.Add(pointerDownEntry);
        }
    }

    private IEnumerator InitTargetMiniMapItem()
    {
        yield return new WaitWhileLoadingSaving();
        // Requires the target to carry a bl_MiniMapItem. Its icon is cleared, and OffScreen and
        // isInteractable are turned off.
        bl_MiniMapItem targetMMItem = miniMap.Target.GetComponent<bl_MiniMapItem>();
        targetMMItem.SetIcon(null);
        targetMMItem.OffScreen = false;
        targetMMItem.isInteractable = false;
    }

    /// <summary>
    /// Keeps the minimap camera's height and clamps x and z so the square of half-size
    /// orthographicSize stays within the boundary rect, whose sizeDelta.y spans world z. Example:
    /// centre x 0, width 400 and size 50 give x in [−150, 150].
    /// </summary>
    private Vector3 GetZoomTarget(Vector3 desiredTarget)
    {
        float cameraSize = miniMap.MMCamera.orthographicSize;

        Vector3 targetZoomPos = new Vector3(desiredTarget.x, miniMap.MMCamera.transform.position.y, desiredTarget.z);

        targetZoomPos.x = Mathf.Clamp(
            targetZoomPos.x,
            levelData.levelBoundary.transform.position.x - levelData.levelBoundary.sizeDelta.x / 2.0f + cameraSize,
            levelData.levelBoundary.transform.position.x + levelData.levelBoundary.sizeDelta.x / 2.0f - cameraSize);

        targetZoomPos.z = Mathf.Clamp(
            targetZoomPos.z,
            levelData.levelBoundary.transform.position.z - levelData.levelBoundary.sizeDelta.y / 2.0f + cameraSize,
            levelData.levelBoundary.transform.position.z + levelData.levelBoundary.sizeDelta.y / 2.0f - cameraSize);

        return targetZoomPos;
    }

    /// <summary>
    /// Returns half the distance between the ground hits of the two top view corners, which is half
    /// the far edge of the main camera's footprint. The ground is taken at the camera's local
    /// height below it. Without a Camera component it falls back to miniMapZoomMaxSize.
    /// </summary>
    private float GetMainCameraViewSize()
    {
        if (mainCameraCameraComponent != null)
        {
            float fieldOfView = mainCameraCameraComponent.fieldOfView;
            float aspectRatio = mainCameraCameraComponent.aspect;

            float tanFoVHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

            float factorX = tanFoVHalf * aspectRatio;
            float factorY = tanFoVHalf;

            float dist;

            float landDistance = mainCameraCameraComponent.transform.localPosition.y;
            Plane landPlane = new Plane(Vector3.up, Vector3.down * landDistance);

            Ray ray = new Ray();
            ray.origin = Vector3.zero;

            ray.direction = mainCameraCameraComponent.transform.TransformDirection(new Vector3(-factorX, factorY, 1).normalized);
            landPlane.Raycast(ray, out dist);
            Vector3 point1 = ray.direction * dist;

            ray.direction = mainCameraCameraComponent.transform.TransformDirection(new Vector3(factorX, factorY, 1).normalized);
            landPlane.Raycast(ray, out dist);
            Vector3 point2 = ray.direction * dist;

            return (Vector3.Distance(point1, point2) / 2.0f);
        }
        else
        {
            return levelData.miniMapZoomMaxSize;
        }
    }

    private void MiniMapZoomIn()
    {
        zoomIn = true;
        // Only the texture swap depends on a big picture being set; the height change comes from
        // Update reading zoomIn.
        AL.SoundManager.SoundManager.instance.PlaySoundEffect("map_zoom");

        if (miniMap != null && levelData != null && levelData.miniMapBigPicture != null)
        {
            miniMap.SetMapTexture(levelData.miniMapBigPicture);
        }
    }

    private void MiniMapZoomOut()
    {
        zoomIn = false;
        AL.SoundManager.SoundManager.instance.PlaySoundEffect("map_zoom");

        if (miniMap != null && levelData != null && levelData.miniMapSmallPicture != null)
        {
            miniMap.SetMapTexture(levelData.miniMapSmallPicture);
        }
    }

    private void interactiveGraphic_onPointerClick(BaseEventData baseData)
    {
        var pointerData = baseData as PointerEventData;
        if (pointerData != null && mainCamera != null && miniMap != null && miniMap.MMCamera != null && interactiveGraphic != null &&
            pointerData.button == PointerEventData.InputButton.Left)
        {
            // Converts the press position, not the release position, into the graphic's local
            // space.
            Vector3 localPoint = interactiveGraphic.rectTransform.InverseTransformPoint(new Vector3(pointerData.pressPosition.x, pointerData.pressPosition.y, 0));
            Vector2 localPoint2d = new Vector2(localPoint.x, localPoint.y);
            var deltaVector2 = localPoint2d - (interactiveGraphic.rectTransform.rect.min);
            // Ratio is world units per local unit, and subtracting orthographicSize makes the
            // offset relative to the minimap camera's centre. Example: a 200×200 rect, size 50 and
            // a press 150,100 from the rect's bottom-left give ratio 0.5 and offset (25, 0, 0).
            var ratio = new Vector2(miniMap.MMCamera.orthographicSize * 2.0f / interactiveGraphic.rectTransform.rect.size.x,
                                    miniMap.MMCamera.orthographicSize * 2.0f / interactiveGraphic.rectTransform.rect.size.y);
            var deltaVector = new Vector3(
                deltaVector2.x * ratio.x - miniMap.MMCamera.orthographicSize,
                0,
                deltaVector2.y * ratio.y - miniMap.MMCamera.orthographicSize);

            var worldPoint = miniMap.MMCamera.transform.position + deltaVector;
            // Snaps the point to ground height before the main camera is sent there.
            worldPoint = navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, worldPoint);

            mainCamera.SetPointOfInterestPosition(worldPoint);
        }
    }

    private void TglMiniMapZoom_onValueChanged(bool isOn)
    {
        if (isOn == true)
        {
            MiniMapZoomIn();
        }
        else
        {
            MiniMapZoomOut();
        }
    }

    private void TglMiniMapCameraLock_onValueChanged(bool isOn)
    {
        if (mainCamera != null)
        {
            // Toggle and lock stay in sync both ways: this handler writes the camera, and Update
            // writes the toggle back.
            mainCamera.rotationLock = isOn;
        }
    }
}
