/*
 * Tracks where the mouse or controller points on the terrain while a mover is selected, and from
 * that point works out a target position, a facing rotation, and whether the mover can move or
 * land there. UpdateHitPoint sets hitPoint and Update then reads it, so each frame must call them
 * in that order. Update uses the same hit point to drive three visual aids: a pooled
 * pointer-destination marker bound to the current mover, the highlighted sector under the pointer,
 * and the hyperactive ranges of nearby lair hives. The caller's land delegate fills the overlap
 * lists, which are passed to the marker and cleared whenever the marker is hidden or released.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

public class UISceneInputUtilMoving {
    /// <summary>
    /// Returns whether the mover can land near position, gives the adjusted landPosition, and fills
    /// the two lists the caller passes in; Update discards both overlap flags.
    /// </summary>
    public delegate bool CanLandDelegate(IMover mover, Vector3 position, out Vector3 landPosition, out bool overlappingMover,
                                                     out bool overlappingLandDestination, IList<IMover> overlappingMovers, IList<MoveDestination> overlappingLandDestinations);
    public delegate bool CanMoveDelegate(IMover mover, Vector3 position, out Vector3 movePosition);
    /// <summary>
    /// Optional; Update applies it last, so the caller can replace the computed facing before it
    /// reaches the marker.
    /// </summary>
    public delegate Quaternion GetLandRotationDelegate(IMover mover, Quaternion desiredLandRotation);

    /// <summary>
    /// The setter re-sends targetRotation to the marker only when the value changes; while it is
    /// false, Update passes a null rotation to the marker.
    /// </summary>
    public bool showRotation {
        get {
            return _showRotation;
        }
        set {
            if (_showRotation != value) {
                _showRotation = value;

                if (pointerDestination != null) {
                    pointerDestination.ShowRotation(targetRotation);
                }
            }
        }
    }
    public bool sectorHighlightingEnabled { get; private set; }
    public bool hiveRangesHighlightingEnabled { get; private set; }
    public bool pointerDestinationEnabled { get; private set; }
    public bool canMove { get; private set; }
    public bool canLand { get; private set; }
    /// <summary>
    /// Recomputed on every UpdateHiveRanges call; it is true when the mover's circle at hitPoint
    /// reaches into any tracked hive range, meaning the edge distance is 0 or less.
    /// </summary>
    public bool insideHyperactiveRange { get; private set; }
    public Vector3? hitPoint { get; private set; }
    public Vector3? targetPosition { get; private set; }
    public Quaternion? targetRotation { get; private set; }
    public Transform pointerDestinationTransform {
        get {
            return pointerDestination != null ? pointerDestination.transform : null;
        }
    }
    public IMover mover { get; private set; }

    private Sector _lastSectorUnderPointer;

    /// <summary>
    /// Records whether _lastSectorUnderPointer's areas are shown, so show and hide calls are never
    /// doubled.
    /// </summary>
    private bool sectorUnderPointerHighlighted;

    /// <summary>
    /// Point around which the tracked hives were last gathered; null means no hives are tracked.
    /// </summary>
    private Vector3? _hivesCenter;
    private bool _showRotation = true;

    /// <summary>
    /// Each detected lair hive, mapped to whether its hyperactive range is currently shown.
    /// </summary>
    private Dictionary<Hive, bool> _hivesAroundHivesCenter = new Dictionary<Hive, bool>();
    private float _hivesDetectRadius;
    private float _hivesMaxHyperactiveRadius;
    private const float HIVE_SHOW_RANGE_OFFSET = 10f;
    private const float HIVE_MAX_HYPERACTIVE_RADIUS_DETECT_MULTIPLIER = 2f;

    private float _moverRadius;

    private List<IMover> overlappingMovers = new List<IMover>();
    private List<MoveDestination> overlappingLandDestinations = new List<MoveDestination>();

    private SectorManager sectorManager;
    private Pool pointerDestinationPool;
    private UIPointerMoveDestination pointerDestination;
    private bool showPointerDestination;

    private UISceneInputUtilMoving() {
    }

    public UISceneInputUtilMoving(GameSettings gameSettings, SectorManager sectorManager, Pool pointerDestinationPool) {
        // Enumerable.Max throws if the settings list no hives.
        _hivesMaxHyperactiveRadius = gameSettings.Hives().Max(x => x.hyperactiveRangeRadius);
        // Example: if the largest hyperactive radius is 30, the detect radius is 30 * 2 + 10 = 70.
        _hivesDetectRadius = _hivesMaxHyperactiveRadius * HIVE_MAX_HYPERACTIVE_RADIUS_DETECT_MULTIPLIER + HIVE_SHOW_RANGE_OFFSET;
        this.sectorManager = sectorManager;
        this.pointerDestinationPool = pointerDestinationPool;
    }

    public void EnableSectorHighlighting() {
        // With no sectorManager, sector highlighting stays off permanently.
        if (!sectorHighlightingEnabled && sectorManager != null) {
            sectorHighlightingEnabled = true;
            HighlightSectors();
        }
    }

    public void DisableSectorHighlighting() {
        if (sectorHighlightingEnabled && sectorManager != null) {
            sectorHighlightingEnabled = false;
            DehighlightSectors();
        }
    }

    public void EnableHiveRangesHighlighting() {
        if (!hiveRangesHighlightingEnabled) {
            hiveRangesHighlightingEnabled = true;
            HighlightHiveRanges();
        }
    }

    public void DisableHiveRangesHighlighting() {
        if (hiveRangesHighlightingEnabled) {
            hiveRangesHighlightingEnabled = false;
            DehighlightHiveRanges();
        }
    }

    public void EnablePointerDestination() {
        if (!pointerDestinationEnabled) {
            pointerDestinationEnabled = true;
            UpdateShowPointerDestination();
        }
    }

    public void DisablePointerDestination() {
        if (pointerDestinationEnabled) {
            pointerDestinationEnabled = false;
            UpdateShowPointerDestination();
        }
    }

    /// <summary>
    /// With mouse input, a terrain hit on colliderLayer from the general mouse ray is preferred,
    /// and the dedicated terrain ray is the fallback. Controller input uses its terrain position
    /// directly. Outside the scene, hitPoint is null.
    /// </summary>
    public void UpdateHitPoint(bool pointerInsideScene, UISceneInputInfo uiSceneInputInfo, int colliderLayer) {
        if (uiSceneInputInfo.keyboardInput) {
            if (pointerInsideScene && UISceneInputUtilTerrain.IsTerrainHit(uiSceneInputInfo.mouseHit, colliderLayer)) {
                hitPoint = uiSceneInputInfo.mouseHit.point;
            } else if (pointerInsideScene && uiSceneInputInfo.mouseTerrainHit.collider != null) {
                hitPoint = uiSceneInputInfo.mouseTerrainHit.point;
            } else {
                hitPoint = null;
            }
        } else {
            if (pointerInsideScene) {
                hitPoint = uiSceneInputInfo.controllerTerrainPosition;
            } else {
                hitPoint = null;
            }
        }
    }

    /// <summary>
    /// relocating selects the landing test; otherwise the move test decides. Visuals are updated
    /// before the target is computed, and the sector check runs in both branches.
    /// </summary>
    public void Update(bool relocating, bool pointerInsideScene, CanMoveDelegate canMoveDelegate, CanLandDelegate canLandDelegate, GetLandRotationDelegate getLandRotationDelegate = null) {
        if (pointerInsideScene && hitPoint != null) {
            showPointerDestination = true;
            UpdateShowPointerDestination();
            UpdateHiveRanges(hitPoint);

            bool canLandWhereMoved = false;

            if (relocating) {
                // landPos becomes the target even when canLand is false.
                canLand = canLandDelegate(mover, hitPoint.Value, out Vector3 landPos, out bool _, out bool _, overlappingMovers, overlappingLandDestinations);
                canMove = false;

                targetPosition = landPos;
            } else {
                canMove = canMoveDelegate(mover, hitPoint.Value, out Vector3 movePos);
                canLand = false;

                if (canMove) {
                    // A reachable move point is still tested for landing only to learn what it
                    // overlaps. Its result becomes the canLandWhereMoved flag, not canLand.
                    canLandWhereMoved = canLandDelegate(mover, hitPoint.Value, out Vector3 _, out bool _, out bool _, overlappingMovers, overlappingLandDestinations);
                } else {
                    // Cleared so the marker does not show overlaps left over from an earlier
                    // frame.
                    overlappingMovers.Clear();
                    overlappingLandDestinations.Clear();
                }

                // movePos is used even when canMove is false.
                targetPosition = movePos;
            }

            bool mouseRotationRequest = false;

            // With the mouse, if the cursor is at least the drag threshold away from the projected
            // hit point, the facing follows that drag. Otherwise the mover faces from its own
            // location toward the target.
            if (MainLogic.KeyboardInput) {
                Vector3 currentTargetPosition = Camera.main.WorldToScreenPoint(hitPoint.Value);
                Vector2 currentPoint2D = new Vector2(currentTargetPosition.x, currentTargetPosition.y);
                Vector3 screenPosition = Input.mousePosition;
                Vector2 mousePosition2D = new Vector2(screenPosition.x, screenPosition.y);
                Vector2 dragDiff2D = mousePosition2D - currentPoint2D;

                if (EventSystem.current.pixelDragThreshold <= dragDiff2D.magnitude) {
                    Camera cam = Camera.main;
                    Ray ray = cam.ScreenPointToRay(screenPosition);
                    Ray rayPrev = cam.ScreenPointToRay(currentTargetPosition);

                    // Both rays are intersected with a horizontal plane at the target's height, so
                    // the drag direction is measured on the ground.
                    Plane steerPlane = new Plane(Vector3.up, targetPosition.Value);

                    steerPlane.Raycast(ray, out float enter);
                    steerPlane.Raycast(rayPrev, out float prevEnter);

                    var hitPosition = ray.GetPoint(enter);
                    var prevHitPosition = rayPrev.GetPoint(prevEnter);

                    var dir = hitPosition - prevHitPosition;
                    var dir2d = new Vector2(dir.x, dir.z);

                    // Vector2.Angle is unsigned (0 to 180) and measured from world +Z; the sign of
                    // x makes it a yaw. Example: dir2d (1,0) gives 90 and (-1,0) gives -90.
                    float angle = Vector2.Angle(Vector2.up, dir2d) * Mathf.Sign(dir2d.x);
                    targetRotation = Quaternion.Euler(0f, angle, 0f);

                    mouseRotationRequest = true;
                }

                if (!mouseRotationRequest) {
                    if (mover != null) {
                        var currentMoverLocation = UnitLocator.Location(mover.gameObject.transform.position);
                        var currentTargetLocation = UnitLocator.Location(targetPosition.Value);

                        var dir = currentTargetLocation - currentMoverLocation;
                        float angle = Vector2.Angle(Vector2.up, dir) * Mathf.Sign(dir.x);
                        targetRotation = Quaternion.Euler(0f, angle, 0f);
                    } else {
                        targetRotation = null;
                    }
                }
            } else {
                if (InputManager.GetControllerButton("ButtonA")) {
                    var directionAxis2D = new Vector2(InputManager.GetControllerAxisRaw("Horizontal"), InputManager.GetControllerAxisRaw("Vertical"));

                    // Dead zone: if both axes lie within ±0.5, the input counts as none and the
                    // previous targetRotation is kept.
                    if (-0.5f < directionAxis2D.x && directionAxis2D.x < 0.5f && -0.5f < directionAxis2D.y && directionAxis2D.y < 0.5f) {
                        directionAxis2D = Vector2.zero;
                    }

                    if (directionAxis2D != Vector2.zero) {
                        // Atan2 measures the stick angle counterclockwise from +X; subtracting it
                        // from the camera yaw and adding 90 gives a world yaw. Example: stick up
                        // (0,1) gives 90, so the angle equals the camera yaw. Stick right (1,0)
                        // gives 0, so the angle is the camera yaw + 90.
                        float angle = (float)Math.Atan2(directionAxis2D.y, directionAxis2D.x) * Mathf.Rad2Deg;
                        angle = GameLogic.instance.mainCamera.PointOfInterest.transform.localRotation.eulerAngles.y - angle + 90;
                        // A single +360 is enough because the lowest possible value is 0 - 180 +
                        // 90 = -90.
                        if (angle < 0) {
                            angle += 360;
                        }

                        targetRotation = Quaternion.Euler(0f, angle, 0f);
                    }
                }

                // targetRotation persists between frames while the pointer stays in the scene;
                // only the first frame falls back to the identity rotation.
                if (targetRotation == null) {
                    targetRotation = Quaternion.Euler(0f, 0f, 0f);
                }
            }

            if (targetRotation != null && getLandRotationDelegate != null) {
                targetRotation = getLandRotationDelegate(mover, targetRotation.Value);
            }

            if (pointerDestination != null) {
                // targetPosition is set on both branches above, so .Value is present here.
                pointerDestination.UpdateState(relocating, canMove, canLand, canLandWhereMoved, targetPosition.Value, showRotation ? targetRotation : null, overlappingMovers, overlappingLandDestinations);
            }
        } else {
            // Leaving the scene or losing the hit resets the targets and move flags and hides the
            // marker.
            targetPosition = null;
            targetRotation = null;
            showPointerDestination = false;
            UpdateShowPointerDestination();
            UpdateHiveRanges(hitPoint);
            canMove = false;
            canLand = false;
        }

        // The highlight switches only when a sector is found, so over empty ground the last sector
        // stays lit until ClearSectors.
        if (sectorManager != null) {
            if (pointerInsideScene && hitPoint != null) {
                Sector sectorUnderPointer = sectorManager.GetSector(hitPoint.Value);

                if (sectorUnderPointer != null) {
                    SetSector(ref _lastSectorUnderPointer, sectorUnderPointer, ref sectorUnderPointerHighlighted);
                }
            }
        }
    }

    public void ClearSectors() {
        SetSector(ref _lastSectorUnderPointer, null, ref sectorUnderPointerHighlighted);
    }

    /// <summary>
    /// The marker is released and taken again so that it is bound to the new mover. Hive detection
    /// is forced because the detect radius includes the mover radius.
    /// </summary>
    public void SetMover(IMover newMover) {
        if (newMover != mover) {
            DestroyPointerDestination();

            mover = newMover;
            _moverRadius = mover == null ? 0f : mover.radius;

            CreatePointerDestination();
            UpdateShowPointerDestination();

            // Redetect hives, to also consider mover radius.
            UpdateHiveRanges(_hivesCenter, true);
        }
    }

    public void ClearHiveRanges() {
        UpdateHiveRanges(null);
    }

    public void ClearMover() {
        SetMover(null);
    }

    private void HighlightSectors() {
        HighlightSector(_lastSectorUnderPointer, ref sectorUnderPointerHighlighted);
    }

    private void DehighlightSectors() {
        DehighlightSector(_lastSectorUnderPointer, ref sectorUnderPointerHighlighted);
    }

    /// <summary>
    /// Highlighting requires the feature to be enabled, but dehighlighting does not, so disabling
    /// the feature still hides a lit sector.
    /// </summary>
    private void HighlightSector(Sector sector, ref bool highlighted) {
        if (!highlighted && sectorHighlightingEnabled && sector != null) {
            highlighted = true;
            sector.ShowArea();
            sector.ShowMoversAreas();
        }
    }

    private void DehighlightSector(Sector sector, ref bool highlighted) {
        if (highlighted && sector != null) {
            highlighted = false;
            sector.HideArea();
            sector.HideMoversAreas();
        }
    }

    private void HighlightHiveRanges() {
        UpdateHiveRanges(hitPoint);
    }

    private void DehighlightHiveRanges() {
        UpdateHiveRanges(null);
    }

    /// <summary>
    /// Re-detection is skipped until the center drifts beyond the detect radius minus (max range +
    /// mover radius). Example: with a detect radius of 70, a max range of 30 and a mover radius of
    /// 5, the threshold is 35. Any hive whose range can reach the pointer then lies within 35 + 35
    /// = 70 of the old center, which is inside the 75 used for detection.
    /// </summary>
    private void UpdateHiveRanges(Vector3? center = null, bool force = false) {
        if (hiveRangesHighlightingEnabled && center != null) {
            if (force || _hivesCenter == null || _hivesDetectRadius - (_hivesMaxHyperactiveRadius + _moverRadius) < UnitLocator.Distance(center.Value, _hivesCenter.Value)) {
                DetectHives(center);
            }
        } else {
            DetectHives(null);
        }

        insideHyperactiveRange = false;

        // Keys are copied because values are written during the loop.
        foreach (var key in _hivesAroundHivesCenter.Keys.ToList()) {
            // Unity's equality check makes a destroyed hive compare equal to null, so such entries
            // are skipped.
            if (key != null) {
                float distanceFromAreaEdge = float.PositiveInfinity;
                if (hitPoint != null) {
                    distanceFromAreaEdge = UnitLocator.DistanceFromAreaEdge(hitPoint.Value, _moverRadius, key.transform.position, key.hyperactiveRangeRadius, false);
                }

                if (distanceFromAreaEdge <= 0f) {
                    insideHyperactiveRange = true;
                }

                // A range is shown when the mover's edge is within 10 units of it. Example: an
                // edge distance of 4 shows it, and 12 hides it.
                bool show = distanceFromAreaEdge <= HIVE_SHOW_RANGE_OFFSET;
                bool shown = _hivesAroundHivesCenter[key];

                if (show != shown) {
                    if (show) key.ShowHyperactiveRange();
                    else key.HideHyperactiveRange();

                    _hivesAroundHivesCenter[key] = show;
                }
            }
        }
    }

    /// <summary>
    /// Ranges that are currently shown are hidden before the map is cleared, so none stays visible
    /// after tracking drops it. New entries start false, and UpdateHiveRanges then decides which to
    /// show.
    /// </summary>
    private void DetectHives(Vector3? center) {
        if (_hivesCenter != null) {
            foreach (var pair in _hivesAroundHivesCenter) {
                var key = pair.Key;
                var value = pair.Value;
                if (key != null && value) {
                    key.HideHyperactiveRange();
                }
            }

            _hivesAroundHivesCenter.Clear();
        }

        _hivesCenter = center;

        if (center != null) {
            // The mover radius is added so that a larger mover finds hives farther out.
            foreach (Hive hive in UnitLocator.ComponentsInArea<Hive>(center.Value, _hivesDetectRadius + _moverRadius, WorldUtils.HiveLayerMask)) {
                if (hive is LairHive && !_hivesAroundHivesCenter.ContainsKey(hive)) {
                    _hivesAroundHivesCenter.Add(hive, false);
                }
            }
        }
    }

    private void UpdateShowPointerDestination() {
        if (pointerDestinationEnabled && showPointerDestination) {
            ShowPointerDestination();
        } else {
            HidePointerDestination();
        }
    }

    private void CreatePointerDestination() {
        // A marker exists only while a pool and a mover are present.
        if (pointerDestination == null && pointerDestinationPool != null && mover != null) {
            pointerDestination = pointerDestinationPool.TakeInactiveInstance().GetComponent<UIPointerMoveDestination>();
            pointerDestination.SetMover(mover);
        }
    }

    /// <summary>
    /// Unbinds the mover before returning the marker to the pool, and drops the overlap lists that
    /// belonged to the marker.
    /// </summary>
    private void DestroyPointerDestination() {
        if (pointerDestination != null) {
            pointerDestination.SetMover(null);
            pointerDestinationPool.ReturnInstance(pointerDestination.gameObject);
            pointerDestination = null;

            overlappingMovers.Clear();
            overlappingLandDestinations.Clear();
        }
    }

    private void ShowPointerDestination() {
        if (pointerDestination != null) {
            pointerDestination.gameObject.SetActive(true);
        }
    }

    private void HidePointerDestination() {
        if (pointerDestination != null) {
            pointerDestination.gameObject.SetActive(false);

            // The overlap lists are cleared so a hidden marker leaves no stale overlaps for its
            // next display.
            overlappingMovers.Clear();
            overlappingLandDestinations.Clear();
        }
    }

    /// <summary>
    /// Does nothing when the sector is unchanged, which avoids re-running the area show and hide
    /// calls every frame.
    /// </summary>
    private void SetSector(ref Sector oldSector, Sector newSector, ref bool highlighted) {
        if (newSector != oldSector) {
            DehighlightSector(oldSector, ref highlighted);
            oldSector = newSector;
            HighlightSector(newSector, ref highlighted);
        }
    }
}
