/*
 * Holds a level's inspector settings (boundaries, start point, mini map pictures and debug flags)
 * and exposes them through read-only properties. Init builds a level boundary from the terrain
 * when none is assigned, and the camera boundary falls back to the level boundary.
 */
using UnityEngine;

public class GameLevelData : MonoBehaviour
{
  public string levelName { get { return _levelName; } }
  public RectTransform levelBoundary { get { return _levelBoundary; } }
  public RectTransform cameraBoundary { get { return _cameraBoundary; } }
  /// <summary>
  /// The stored 2D point lies on the ground plane: its y becomes world z, and the height is 0.
  /// </summary>
  public Vector3 levelStartPoint { get { return new Vector3(_levelStartPoint.x, 0, _levelStartPoint.y); } }
  public bool levelDebug { get { return _levelDebug; } }
  public bool disableTutorial { get { return _disableTutorial; } }
  public bool disableHQLandingAnimation { get { return _disableHQLandingAnimation; } }
  public bool addSceneStructuresToGame { get { return _addSceneStructuresToGame; } }
  public bool addSceneEnemiesToGame { get { return _addSceneEnemiesToGame; } }
  public bool autoLandStructures { get { return _autoLandStructures; } }
  public Texture miniMapSmallPicture { get { return _miniMapSmallPicture; } }
  public Texture miniMapBigPicture { get { return _miniMapBigPicture; } }
  public float miniMapZoomRatio { get { return _miniMapZoomRatio; } }
  /// <summary>
  /// Half the longer boundary side, or 1 without a boundary. For example, 800 by 600 gives 400, and
  /// with a ratio of 2 the minimum size is 200.
  /// </summary>
  public float miniMapZoomMaxSize
  {
    get
    {
      return (levelBoundary != null) ? Mathf.Max(levelBoundary.sizeDelta.x, levelBoundary.sizeDelta.y) / 2 : 1;
    }
  }
  public float miniMapZoomMinSize { get { return miniMapZoomMaxSize / miniMapZoomRatio; } }

  [SerializeField]
  private RectTransform _levelBoundary;
  [SerializeField]
  private RectTransform _cameraBoundary;

  [Header("Mini Map")]
  [SerializeField]
  private Texture _miniMapSmallPicture;
  [SerializeField]
  private Texture _miniMapBigPicture;

  [SerializeField]
  private string _levelName = string.Empty;
  [SerializeField]
  private Vector2 _levelStartPoint = Vector2.zero;

  [Header("Debug")]

  [Tooltip("If true no HQ will be spawned at level start point")]
  [SerializeField]
  private bool _levelDebug = true;
  [SerializeField]
  private bool _disableTutorial = true;
  [SerializeField]
  private bool _disableHQLandingAnimation = true;

  [Header("Units (debug)")]

  [SerializeField]
  private bool _addSceneStructuresToGame = true;
  [SerializeField]
  private bool _addSceneEnemiesToGame = true;
  [SerializeField]
  private bool _autoLandStructures = true;

  [SerializeField]
  private float _miniMapZoomRatio = 2;

  private void Awake()
  {
    // Clamped to at least 1 so the minimum zoom size never exceeds the maximum.
    _miniMapZoomRatio = Mathf.Max(1, miniMapZoomRatio);
  }

  public void Init(NavigationManager navigationManager)
  {
    // The generated boundary is a child of this object, turned 90 degrees on X to lie flat,
    // centered on the terrain and sized by the terrain's x and z extents.
    if ((levelBoundary == null) && (navigationManager != null))
    {
      var levelBoundaryObject = new GameObject("LevelBoundary", typeof(RectTransform));
      _levelBoundary = levelBoundaryObject.GetComponent<RectTransform>();
      levelBoundary.SetParent(transform, false);

      levelBoundary.rotation = Quaternion.Euler(90, 0, 0);
      levelBoundary.position = navigationManager.terrainCenter;
      levelBoundary.sizeDelta = new Vector2(navigationManager.terrainSize.x, navigationManager.terrainSize.z);
    }
    // Without its own boundary, the camera shares the level boundary object, which is still null
    // if no navigationManager was given.
    if (cameraBoundary == null)
    {
      _cameraBoundary = levelBoundary;
    }
  }
}
