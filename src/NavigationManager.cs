/*
 * Resolves Unity layer and NavMesh area indices and masks, caches the positions of three tagged
 * planes and the active terrain's extent, and answers height queries for ground and flying
 * objects. Awake does all setup once, guarded by a flag so that Init can run it early; Init then
 * binds a PlayerProfile, copies its terrain quality values onto the terrain and keeps them in sync
 * through an event that OnDestroy unsubscribes. Ground heights come from the private
 * GetGroundPointY, which either raycasts down through the terrain's height range or samples the
 * heightmap. Flying heights add flyHeight to a ground height found with a wider mask, while the
 * NavMesh "point" methods just return the cached Y of the fly or ground plane.
 */
using UnityEngine;
using UnityEngine.AI;

public class NavigationManager : MonoBehaviour
{
    #region Constants

    public const string BUILDING_LAYER_NAME = "Building";
    public const string TOWER_LAYER_NAME = "Tower";
    public const string ENEMY_LAYER_NAME = "Enemy";

    public const float LIFTING_TO_FLYING_HEIGHT_TOLERANCE = 1f;
    public const string FLY_PLANE_TAG = "FlyPlane";
    public const string GROUND_PLANE_TAG = "GroundPlane";
    public const string PLACEMENT_PLANE_TAG = "PlacementPlane";

    public const string TERRAIN_LAYER_NAME = "Terrain";
    public const string TERRAIN_FOR_FLYING_LAYER_NAME = "Terrain_For_Flying";
    public const string PLACEMENT_OBSTACLE_LAYER_NAME = "Placement_Obstacle";
    public const string SECTOR_LAYER_NAME = "Sector";

    public const string FLYABLE_AREA_NAME = "Flyable";
    public const string ROAD_AREA_NAME = "Road";
    public const string SECTOR_AREA_NAME = "Sector";

    /// <summary>
    /// Bounds are expanded on y by twice this value, so each boundary grows by this amount both
    /// above and below.
    /// </summary>
    private const float BOUNDS_VERTICAL_TOLERANCE = 2f;
    /// <summary>
    /// The downward ray starts this far above the terrain top and ends this far below its base;
    /// e.g. a terrain at y=0 with height 100 gives a source of 105 and a distance of 110, reaching
    /// y=-5.
    /// </summary>
    private const float RAYCAST_HEIGHT_TOLERANCE = 5f;

    #endregion

    #region NavMesh Agent

    [Header("NavMesh")]
    [SerializeField] private float _navMeshAgentRadius = 1f;
    /// <summary>
    /// Used here only in the NavMeshMaxEdge calculation.
    /// </summary>
    [SerializeField] private float _navMeshVoxelSize = 0.334f;

    public float navMeshAgentRadius => _navMeshAgentRadius;
    public float navMeshVoxelSize => _navMeshVoxelSize;

    #endregion

    #region Profile

    [Header("Flying")]
    [SerializeField]
    [Tooltip("How high above the terrain will game objects fly")]
    private float flyHeight;

    #endregion

    /// <summary>
    /// Physics layer bit masks for raycasts and sphere casts; filled in Awake.
    /// </summary>
    private int _terrainMask;
    private int _placementObstacleMask;
    private int _sectorMask;
    private int _groundForFlyingRaycastMask;
    private int _groundRaycastMask;

    public LayerMask terrainMask => _terrainMask;
    public LayerMask placementObstacleMask => _placementObstacleMask;
    public LayerMask sectorMask => _sectorMask;
    public LayerMask groundForFlyingMask => _groundForFlyingRaycastMask;
    public LayerMask groundMask => _groundRaycastMask;

    /// <summary>
    /// Layer indices from LayerMask.NameToLayer, which gives -1 for a name that is not defined.
    /// </summary>
    private int _buildingLayer;
    private int _towerLayer;
    private int _enemyLayer;

    private int _terrainLayer;
    private int _terrainForFlyingLayer;
    private int _placementObstacleLayer;
    private int _sectorLayer;

    public int buildingLayer => _buildingLayer;
    public int towerLayer => _towerLayer;
    public int enemyLayer => _enemyLayer;
    public int terrainLayer => _terrainLayer;
    public int terrainForFlyingLayer => _terrainForFlyingLayer;
    public int placementObstacleLayer => _placementObstacleLayer;
    public int sectorLayer => _sectorLayer;

    /// <summary>
    /// NavMesh area indices; each matching mask below is the single bit 1 &lt;&lt; index.
    /// </summary>
    private int _flyableArea;
    private int _roadArea;
    private int _sectorArea;

    private int _flyableAreaMask;
    private int _roadAreaMask;
    private int _sectorAreaMask;
    private int _groundAreaMask;

    public int flyableArea => _flyableArea;
    public int roadArea => _roadArea;
    public int sectorArea => _sectorArea;

    public int flyableAreaMask => _flyableAreaMask;
    public int roadAreaMask => _roadAreaMask;
    public int sectorAreaMask => _sectorAreaMask;
    public int groundAreaMask => _groundAreaMask;

    private Terrain _terrain;
    private Vector3 _terrainPosition;
    private float _terrainPositionY;
    private Vector3 _terrainCenter;
    private Vector3 _terrainSize;
    private Bounds _terrainBoundary;
    /// <summary>
    /// Starts equal to the terrain boundary and is replaced when UseLevelData is called.
    /// </summary>
    private Bounds _moverMovingBoundary;
    private float _raycastSourceY;
    private float _raycastDistance;

    public Terrain terrain => _terrain;
    public Vector3 terrainPosition => _terrainPosition;
    public Vector3 terrainCenter => _terrainCenter;
    public Vector3 terrainSize => _terrainSize;
    public Bounds terrainBoundary => _terrainBoundary;
    public Bounds moverMovingBoundary => _moverMovingBoundary;

    /// <summary>
    /// Only the plane positions are read, once in Awake, so moving a plane later does not change
    /// any query result.
    /// </summary>
    private GameObject flyPlane;
    private Vector3 flyPlanePosition;
    private float flyPlanePositionY;

    private GameObject groundPlane;
    private Vector3 groundPlanePosition;
    private float groundPlanePositionY;

    private GameObject placementPlane;
    private Vector3 placementPlanePosition;
    private float placementPlanePositionY;

    /// <summary>
    /// Set once in Awake from the agent radius and voxel size.
    /// </summary>
    public float NavMeshMaxEdge { get; private set; }

    private PlayerProfile _Profile;

    private bool awaked;
    private void Awake()
    {
        // Init calls Awake directly, so Init can run before Unity does; without this flag a second
        // call would repeat all setup.
        if (awaked)
        {
            return;
        }
        awaked = true;

        NavMesh.pathfindingIterationsPerFrame = 1000;

        _terrainMask = LayerMask.GetMask(TERRAIN_LAYER_NAME);
        _placementObstacleMask = LayerMask.GetMask(PLACEMENT_OBSTACLE_LAYER_NAME);
        _sectorMask = LayerMask.GetMask(SECTOR_LAYER_NAME);
        // Flying objects also collide with the Terrain_For_Flying layer, so they rise over
        // geometry that ground queries ignore.
        _groundForFlyingRaycastMask = _terrainMask | LayerMask.GetMask(TERRAIN_FOR_FLYING_LAYER_NAME);
        _groundRaycastMask = _terrainMask;

        _buildingLayer = LayerMask.NameToLayer(BUILDING_LAYER_NAME);
        _towerLayer = LayerMask.NameToLayer(TOWER_LAYER_NAME);
        _enemyLayer = LayerMask.NameToLayer(ENEMY_LAYER_NAME);

        _terrainLayer = LayerMask.NameToLayer(TERRAIN_LAYER_NAME);
        _terrainForFlyingLayer = LayerMask.NameToLayer(TERRAIN_FOR_FLYING_LAYER_NAME);
        _placementObstacleLayer = LayerMask.NameToLayer(PLACEMENT_OBSTACLE_LAYER_NAME);
        _sectorLayer = LayerMask.NameToLayer(SECTOR_LAYER_NAME);

        _flyableArea = NavMesh.GetAreaFromName(FLYABLE_AREA_NAME);
        _roadArea = NavMesh.GetAreaFromName(ROAD_AREA_NAME);
        _sectorArea = NavMesh.GetAreaFromName(SECTOR_AREA_NAME);

        _flyableAreaMask = 1 << flyableArea;
        _roadAreaMask = 1 << roadArea;
        _sectorAreaMask = 1 << sectorArea;
        _groundAreaMask = _roadAreaMask | _sectorAreaMask;

        // Each of the three tagged planes must exist when Awake runs, because their transforms are
        // read a few lines below.
        flyPlane = GameObject.FindWithTag(FLY_PLANE_TAG);
        groundPlane = GameObject.FindWithTag(GROUND_PLANE_TAG);
        placementPlane = GameObject.FindWithTag(PLACEMENT_PLANE_TAG);

        // An active terrain is required here, since its position and data are read below without a
        // null check.
        _terrain = Terrain.activeTerrain;

        flyPlanePosition = flyPlane.transform.position;
        flyPlanePositionY = flyPlanePosition.y;

        groundPlanePosition = groundPlane.transform.position;
        groundPlanePositionY = groundPlanePosition.y;

        placementPlanePosition = placementPlane.transform.position;
        placementPlanePositionY = placementPlanePosition.y;

        _terrainPosition = terrain.GetPosition();
        _terrainPositionY = _terrainPosition.y;
        _terrainSize = terrain.terrainData.size;
        // GetPosition is the terrain's minimum corner; e.g. position (0,0,0) and size
        // (500,100,500) give a center of (250,50,250).
        _terrainCenter = terrainPosition + terrainSize / 2f;
        _terrainBoundary = new Bounds(terrainCenter, terrainSize);
        _terrainBoundary.Expand(new Vector3(0f, BOUNDS_VERTICAL_TOLERANCE * 2f, 0f));
        _raycastSourceY = _terrainPosition.y + _terrainSize.y + RAYCAST_HEIGHT_TOLERANCE;
        _raycastDistance = _terrainSize.y + RAYCAST_HEIGHT_TOLERANCE * 2f;

        // Example: radius 1 and voxel 0.334 give Max(1.334, 1.415) = 1.415.
        NavMeshMaxEdge = Mathf.Max(navMeshAgentRadius + navMeshVoxelSize, 1.415f * navMeshAgentRadius);
        _moverMovingBoundary = terrainBoundary;
    }

    /// <summary>
    /// Runs Awake if needed, applies the profile's terrain settings right away, then subscribes so
    /// later profile changes are applied too.
    /// </summary>
    public void Init(PlayerProfile Profile)
    {
        Awake();
        _Profile = Profile;
        UpdateTerrainSettings();

        _Profile.OnTerrainSettingsChanged += UpdateTerrainSettings;
    }

    /// <summary>
    /// Unsubscribes so the profile does not keep calling into a destroyed manager.
    /// </summary>
    void OnDestroy()
    {
        if (_Profile != null) { _Profile.OnTerrainSettingsChanged -= UpdateTerrainSettings; }
    }

    public void UseLevelData(GameLevelData levelData)
    {
        // The horizontal center and size come from the level boundary, with sizeDelta.y used as
        // the z extent; the vertical center and height come from the terrain, so only the
        // footprint changes.
        _moverMovingBoundary = new Bounds(new Vector3(levelData.levelBoundary.transform.position.x, terrainCenter.y, levelData.levelBoundary.transform.position.z),
            new Vector3(levelData.levelBoundary.sizeDelta.x, terrainSize.y, levelData.levelBoundary.sizeDelta.y));
        _moverMovingBoundary.Expand(new Vector3(0f, BOUNDS_VERTICAL_TOLERANCE * 2f, 0f));
    }

    public float GetFlyHeight() => flyHeight;

    public float GetFlyingNavMeshHeight() => flyPlanePositionY;
    public float GetGroundNavMeshHeight() => groundPlanePositionY;
    /// <summary>
    /// Vertical gap between the two NavMesh planes; it is positive when the fly plane is above the
    /// ground plane.
    /// </summary>
    public float GetGroundToFlyingNavMeshHeight() => flyPlanePositionY - groundPlanePositionY;

    /// <summary>
    /// Height of the position above the ground under it; a negative value means the position is
    /// below the ground.
    /// </summary>
    public float GetHeight(SamplingType samplingType, Vector3 position)
    {
        return position.y - GetGroundPointY(samplingType, position);
    }

    /// <summary>
    /// The position is ignored; every flying NavMesh point lies on the fly plane's cached height.
    /// </summary>
    public float GetFlyingNavMeshPointY(Vector3 position)
    {
        return flyPlanePositionY;
    }

    public Vector3 GetFlyingNavMeshPoint(Vector3 position)
    {
        return new Vector3(position.x, GetFlyingNavMeshPointY(position), position.z);
    }

    /// <summary>
    /// How far the fly plane lies above the height this object should fly at; e.g. fly plane 20 and
    /// flying point 13 give 7.
    /// </summary>
    public float GetFlyingNavMeshPointYOffset(SamplingType samplingType, Vector3 position)
    {
        return GetFlyingNavMeshPointY(position) - GetFlyingPointY(samplingType, position);
    }

    /// <summary>
    /// Ground found with the flying mask plus the configured fly height; e.g. ground 3 and
    /// flyHeight 10 give 13.
    /// </summary>
    public float GetFlyingPointY(SamplingType samplingType, Vector3 position)
    {
        return GetGroundForFlyingPointY(samplingType, position) + flyHeight;
    }

    public Vector3 GetFlyingPoint(SamplingType samplingType, Vector3 position)
    {
        return new Vector3(position.x, GetFlyingPointY(samplingType, position), position.z);
    }

    public bool IsGroundNavMeshPoint(Vector3 position, int areaMask = 0)
    {
        // A mask of 0 matches no area, so 0 is taken to mean the default road-plus-sector ground
        // mask.
        if(areaMask == 0)
            areaMask = groundAreaMask;

        NavMeshHit hit; 
        // Succeeds only if a NavMesh point of an allowed area lies within 0.1 units of the
        // position.
        return NavMesh.SamplePosition(position, out hit, 0.1f, areaMask);
    }

    public float GetGroundNavMeshPointY(Vector3 position)
    {
        return groundPlanePositionY;
    }

    public Vector3 GetGroundNavMeshPoint(Vector3 position)
    {
        return new Vector3(position.x, GetGroundNavMeshPointY(position), position.z);
    }

    public float GetGroundNavMeshPointYOffset(SamplingType samplingType, Vector3 position)
    {
        return GetGroundNavMeshPointY(position) - GetGroundPointY(samplingType, position);
    }

    /// <summary>
    /// Returns the same cached value as GetGroundNavMeshPointY.
    /// </summary>
    public float GetGroundPlanePointY(Vector3 position)
    {
        return groundPlanePositionY;
    }

    public Vector3 GetGroundPlanePoint(Vector3 position)
    {
        return new Vector3(position.x, GetGroundPlanePointY(position), position.z);
    }

    public float GetGroundPlanePointYOffset(SamplingType samplingType, Vector3 position)
    {
        return GetGroundPlanePointY(position) - GetGroundPointY(samplingType, position);
    }

    /// <summary>
    /// Gets ground height for buildings
    /// </summary>
    public float GetGroundPointY(SamplingType samplingType, Vector3 position)
    {
        return GetGroundPointY(samplingType, _groundRaycastMask, position);
    }

    /// <summary>
    /// Gets ground height for buildings
    /// </summary>
    public Vector3 GetGroundPoint(SamplingType samplingType, Vector3 position)
    {
        return new Vector3(position.x, GetGroundPointY(samplingType, position), position.z);
    }

    public float GetPlacementPlaneY()
    {
        return placementPlanePositionY;
    }

    public RaycastHit[] FlyingToGroundPointSphereCast(SamplingType samplingType, Vector3 position, float radius)
    {
        float placementPlanePositionY = GetPlacementPlaneY();
        Vector3 source = GetFlyingPoint(samplingType, position);
        // The cast starts no lower than the placement plane and, two lines below, the ground is
        // taken no higher than it, so the cast always spans that plane.
        source.y = Mathf.Max(source.y, placementPlanePositionY);
        float groundHeight = GetGroundPointY(samplingType, position);
        groundHeight = Mathf.Min(groundHeight, placementPlanePositionY);
        // Example: flying Y 12, placement plane 3 and ground 2 give a distance of 10 and a cast
        // length of 15; the minimum of 1 keeps the cast from collapsing when source and ground
        // coincide.
        float distance = Mathf.Max(1f, source.y - groundHeight);
        return Physics.SphereCastAll(
            source,
            radius,
            Vector3.down,
            distance * 1.5f,
            placementObstacleMask,
            QueryTriggerInteraction.Ignore
        );
    }

    /// <summary>
    /// Gets ground height for flying game objects
    /// </summary>
    private float GetGroundForFlyingPointY(SamplingType samplingType, Vector3 position)
    {
        return GetGroundPointY(samplingType, _groundForFlyingRaycastMask, position);
    }

    /// <summary>
    /// Shared by the ground and flying queries; only the raycast mask differs between them.
    /// </summary>
    private float GetGroundPointY(SamplingType samplingType, int raycastMask, Vector3 position)
    {
        switch(samplingType)
        {
            case SamplingType.TerrainRaycast:
                Vector3 origin = new Vector3(position.x, _raycastSourceY, position.z);
                // Triggers are ignored, so only solid colliders on the masked layers count as
                // ground.
                if (Physics.Raycast(
                    origin,
                    Vector3.down,
                    out RaycastHit hitInfo,
                    _raycastDistance,
                    raycastMask,
                    QueryTriggerInteraction.Ignore
                ))
                {
                    return hitInfo.point.y;
                }
                else
                {
                    // With no hit in range, the heightmap is used instead, which may differ from
                    // the ground found by colliders on the masked layers.
                    if (_terrain != null)
                    {
                        return _terrainPositionY + _terrain.SampleHeight(position);
                    }
                    // Gives 0 when there is neither a hit nor a terrain, so the result cannot be
                    // told apart from real ground at y=0.
                    return 0f;
                }
            case SamplingType.TerrainData:
                if (_terrain != null)
                {
                    return _terrainPositionY + _terrain.SampleHeight(position);
                }
                return 0f;
            default:
                return 0f;
        }
    }

    public bool IsPointInsideTerrain(Vector3 point)
    {
        // Checks x and z only and counts points on an edge as inside; y is ignored, and the level
        // boundary from UseLevelData is not used.
        if (point.x > _terrainCenter.x + _terrainSize.x / 2f || point.x < _terrainCenter.x - _terrainSize.x / 2f ||
            point.z > _terrainCenter.z + _terrainSize.z / 2f || point.z < _terrainCenter.z - _terrainSize.z / 2f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Copies the profile's current quality values onto the terrain; _Profile must be set, which
    /// Init does before the first call.
    /// </summary>
    private void UpdateTerrainSettings()
    {
        terrain.heightmapPixelError = _Profile.actualTerrainPixelError;
        terrain.basemapDistance = _Profile.actualTerrainBasemapDistance;
    }

    /// <summary>
    /// TerrainData reads the heightmap directly, while TerrainRaycast hits colliders and falls back
    /// to the heightmap.
    /// </summary>
    public enum SamplingType { TerrainData, TerrainRaycast }
}
