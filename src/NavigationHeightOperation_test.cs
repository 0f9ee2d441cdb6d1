/*
 * Measures the cost of three ways to find ground height over the navigation terrain. Start lays a
 * jittered grid across the terrain bounds, casts a long downward ray from the top at each point
 * and places a short ray around where it hits, then shuffles the grid. Each Update runs the
 * selected operation (terrain height sampling, short raycasts or long raycasts) over every point
 * and warns if any raycast missed. When drawGizmos is on and the object is selected, both sets of
 * rays are drawn.
 */
using UnityEngine;

public class NavigationHeightOperation_test : MonoBehaviour
{
    public enum Operation
    {
        TerrainSample = 0,
        ShortRaycast = 1,
        LongRaycast = 2,
    }

    [Header("Runtime")]
    public Operation operation;
    public bool drawGizmos = false;

    [Header("Static (Raycast)")]
    public LayerMask layerMask;

    [Header("Static")]
    public int gridPointsSquareRoot = 100;
    public float shortRayLength = 5.0f;
    
    NavigationManager navManager;
    /// <summary>
    /// Full height of the terrain bounds, so a ray cast down from the top can reach the bottom.
    /// </summary>
    float longRayLength;
    struct TestData
    {
        public Vector3 position;
        public Ray shortRay;
        public Ray longRay;
    }
    TestData[,] testDatas;

    void Awake()
    {
        // Clamped to at least 1 so the grid is never empty and the short rays have real length.
        gridPointsSquareRoot = Mathf.Max(1, gridPointsSquareRoot);
        shortRayLength = Mathf.Max(1, shortRayLength);

        // An empty mask falls back to the terrain layer mask.
        if (layerMask == 0)
            layerMask = WorldUtils.TerrainLayerMask;
    }

    void Start()
    {
        navManager = GameLogic.instance.navigationManager;
        Vector3 terrainMin = navManager.terrainBoundary.min, terrainMax = navManager.terrainBoundary.max;

        // Dividing by points + 1 keeps the points inside the bounds. For x from 0 to 100 with 4
        // points, cells are 20 wide and the points sit near 80, 60, 40 and 20, each jittered by up
        // to half a cell.
        float cellWidth = (terrainMax.x - terrainMin.x) / (gridPointsSquareRoot + 1);
        float cellHeight = (terrainMax.z - terrainMin.z) / (gridPointsSquareRoot + 1);
        longRayLength = terrainMax.y - terrainMin.y;

        Debug.Log("Terraing bounds: " + navManager.terrainBoundary + "\n");
        Debug.Log("Grid: Points(" + gridPointsSquareRoot * gridPointsSquareRoot + ") CellSize( " + cellWidth + ", " + cellHeight + ")\n");
        Debug.Log("Short ray length: " + shortRayLength + "\n");
        Debug.Log("Long ray length: " + longRayLength + "\n");

        testDatas = new TestData[gridPointsSquareRoot, gridPointsSquareRoot];

        for (int i = 0; i < gridPointsSquareRoot; i++)
        {
            for (int k = 0; k < gridPointsSquareRoot; k++)
            {
                TestData data = new TestData();
                float randomXOffset = cellWidth  + Random.Range(-cellWidth  / 2, cellWidth  / 2);
                float randomZOffset = cellHeight + Random.Range(-cellHeight / 2, cellHeight / 2);
                // Positions start at the top of the terrain bounds and step away from the maximum
                // corner in x and z.
                data.position = terrainMax - new Vector3(randomXOffset  + i * cellWidth, 0, randomZOffset + k * cellHeight);

                data.longRay = new Ray(data.position, Vector3.down);
                RaycastHit hitInfo;
                if (Physics.Raycast(data.longRay, out hitInfo, longRayLength, layerMask, QueryTriggerInteraction.Ignore))
                {
                    // The short ray starts half its length above the hit, so the ground lies
                    // mid-ray.
                    data.shortRay = new Ray(hitInfo.point + new Vector3(0, shortRayLength / 2, 0), Vector3.down);
                }
                else
                {
                    data.shortRay = new Ray();
                    Debug.LogWarning("Could not raycast hit at: " + data.longRay);
                }

                testDatas[i, k] = data;
            }
        }

        for (int i = 0; i < gridPointsSquareRoot; i++)
        {
            // Each cell is swapped with a random cell at or after its row and column, so the
            // Update loops visit points out of grid order.
            int r = Random.Range(i, gridPointsSquareRoot);
            for (int k = 0; k < gridPointsSquareRoot; k++)
            {
                int t = Random.Range(k, gridPointsSquareRoot);
                var index_i_k = testDatas[i, k];
                testDatas[i, k] = testDatas[r, t];
                testDatas[r, t] = index_i_k;
            }
        }
    }

    void Update()
    {
        bool raycastError = false;
        switch(operation)
        {
            case Operation.TerrainSample:
                // The sampled heights are discarded; only the cost of the calls matters.
                foreach (var data in testDatas)
                    navManager.terrain.SampleHeight(data.position);
                break;
            case Operation.ShortRaycast:
                float shortRayLength_ = shortRayLength;
                foreach (var data in testDatas)
                {
                    RaycastHit hitInfo;
                    // Any miss sets raycastError, which is reported once after the loop.
                    raycastError |= Physics.Raycast(data.shortRay, out hitInfo, shortRayLength_, layerMask, QueryTriggerInteraction.Ignore) == false;
                }
                break;
            case Operation.LongRaycast:
                float longRayLength_ = longRayLength;
                foreach (var data in testDatas)
                {
                    RaycastHit hitInfo;
                    raycastError |= Physics.Raycast(data.longRay, out hitInfo, longRayLength_, layerMask, QueryTriggerInteraction.Ignore) == false;
                }
                break;
            default:
                Debug.LogError("Invalid operation");
                break;
        }
        if (raycastError)
            Debug.LogWarning("Error at testing");
    }
    
    void OnValidate()
    {
        if (layerMask == 0)
            layerMask = WorldUtils.TerrainLayerMask;
    }

    void OnDrawGizmosSelected()
    {
        if (drawGizmos && testDatas != null)
        {
            Gizmos.color = Color.red;
            foreach (var data in testDatas)
                Gizmos.DrawLine(data.longRay.origin, data.longRay.origin + data.longRay.direction * longRayLength);
            Gizmos.color = Color.yellow;
            foreach (var data in testDatas)
                Gizmos.DrawLine(data.shortRay.origin, data.shortRay.origin + data.shortRay.direction * shortRayLength);
        }
    }
}
