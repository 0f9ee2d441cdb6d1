/*
 * Renders a sector's layout into a texture from overhead and projects that texture back onto the
 * world. Show swaps in a new sector. Tearing down the old one, CreateScene copies the sector's
 * meshes and box-shaped obstacles under a fresh root and frames an orthographic camera over them.
 * BindScene then links the camera and projector through a render texture and material. A
 * post-render hook switches the camera off after its first frame, so the texture is drawn once per
 * sector. All live projectors share a static list that keeps their copied scenes apart along x.
 */
using UnityEngine;
using System.Collections.Generic;

using Extensions.UnityEngine;

public class SectorProjector : MonoBehaviour
{
    /// <summary>
    /// Shader for the projector material that BindScene creates per sector.
    /// </summary>
    [SerializeField]
    Shader shader;
    [SerializeField]
    int renderQueue = 3000;
    public Color color = new Color(0, 0.44f, 0, 0.33f);
    public float edgeWidth = 0.5f;

    [SerializeField]
    GameObject sectorMeshPrefab;
    [SerializeField]
    GameObject cubeObstaclePrefab;
    Pool sectorMeshPool;
    Pool cubeObstaclePool;

    const string TEMP_LAYER_NAME = "Temp";

    /// <summary>
    /// Bounds padding in world units; Bounds.Expand adds half of each value to every side.
    /// </summary>
    const int BOUNDS_ADDITIONAL_EDGE = 4;
    const int BOUNDS_ADDITIONAL_HEIGHT = 400;

    /// <summary>
    /// Top-down orthographic camera whose output becomes the projector's texture.
    /// </summary>
    new Camera camera;
    Projector projector;
    Material projectorMaterial;

    Sector sector;
    GameObject sceneRoot;
    List<GameObject> sectorMeshInstances = new List<GameObject>();
    List<GameObject> cubeObstacleInstances = new List<GameObject>();
    RenderTexture sceneRenderTexture;

    int placementObstacleMask;


    /// <summary>
    /// Projectors currently shown, in the order Show added them; CreateScene places each new scene
    /// beside the last entry's scene.
    /// </summary>
    static List<SectorProjector> activeSectorProjectors = new List<SectorProjector>();


    /// <summary>
    /// The camera and projector share a square orthographic setup so the rendered texture maps
    /// one-to-one onto the projected area; the object faces straight down.
    /// </summary>
    void Awake()
    {
        camera = GetComponentInChildren<Camera>();
        projector = GetComponentInChildren<Projector>();
        placementObstacleMask = LayerMask.GetMask("Placement_Obstacle");

        sectorMeshPool = PoolManager.instance.GetPool(gameObject.scene, sectorMeshPrefab);
        cubeObstaclePool = PoolManager.instance.GetPool(gameObject.scene, cubeObstaclePrefab);

        camera.clearFlags = CameraClearFlags.SolidColor;
        camera.backgroundColor = Color.black;
        camera.aspect = 1f;
        camera.orthographic = true;
        camera.farClipPlane = BOUNDS_ADDITIONAL_HEIGHT;

        projector.aspectRatio = 1f;
        projector.orthographic = true;
        projector.farClipPlane = BOUNDS_ADDITIONAL_HEIGHT;

        transform.rotation = Quaternion.LookRotation(Vector3.down);
    }

    void OnDestroy()
    {
        Hide();
    }

    public void Show(Sector sector)
    {
        // Showing the same sector again only re-registers; nothing is rebuilt.
        if (this.sector != sector)
        {
            DestroyScene();

            this.sector = sector;
            if (sector != null)
            {
                CreateScene();

                BindScene();

                // Lets CameraOnPostRender disable the camera after it renders this sector once.
                Camera.onPostRender += CameraOnPostRender;
                camera.enabled = true;
                projector.enabled = true;
            }
        }

        // Registration comes after CreateScene, so this projector's own scene is not used as its
        // neighbour on first show.
        if (!activeSectorProjectors.Contains(this))
        {
            activeSectorProjectors.Add(this);
        }
    }

    /// <summary>
    /// Safe to call with nothing shown, since DestroyScene checks each resource before releasing
    /// it.
    /// </summary>
    public void Hide()
    {
        camera.enabled = false;
        projector.enabled = false;

        DestroyScene();

        sector = null;

        activeSectorProjectors.Remove(this);
    }

    /// <summary>
    /// Example: extents (10, 5, 6) become (10, 205, 6) after the height pad, then (12, 207, 8)
    /// after the edge pad.
    /// </summary>
    Bounds GetBounds(Sector sector)
    {
        Bounds bounds = sector.sectorBounds;
        bounds.Expand(new Vector3(0, BOUNDS_ADDITIONAL_HEIGHT, 0));
        bounds.Expand(BOUNDS_ADDITIONAL_EDGE);

        return bounds;
    }

    MeshCollider[] GetMeshes(Sector sector)
    {
        return sector.sectorMeshes;
    }

    void CreateScene()
    {
        // Resetting to the origin first means the new root starts with zero local offset and then
        // follows this transform to the bounds top.
        transform.position = Vector3.zero;

        sceneRoot = new GameObject("SceneRoot");
        sceneRoot.transform.SetParent(transform);

        Bounds bounds = GetBounds(sector);

        // Continuing the example: size max(12, 8) = 12 and far clip 414, the full padded height
        // seen from the top face.
        camera.orthographicSize = Mathf.Max(bounds.extents.x, bounds.extents.z);
        camera.farClipPlane = bounds.extents.y * 2;
        projector.orthographicSize = camera.orthographicSize;
        projector.farClipPlane = camera.farClipPlane;

        transform.position = bounds.center + new Vector3(0, bounds.extents.y, 0);

        // SetParent keeps world pose, so copies sit exactly where the originals are relative to
        // the root.
        foreach (MeshCollider meshCollider in GetMeshes(sector))
        {
            GameObject meshDuplicate = CreateSectorMeshDuplicate(meshCollider);
            meshDuplicate.transform.SetParent(sceneRoot.transform);
        }

        GameObject[] obstacles = CreateSectorCollidersDuplicates(sector, bounds);
        foreach (GameObject obstacle in obstacles)
        {
            obstacle.transform.SetParent(sceneRoot.transform);
        }

        float z = -1024f;

        // Moving the root moves all copies away from the real world, so the camera renders only
        // them.
        if (activeSectorProjectors.Count == 0)
        {
            sceneRoot.transform.position = new Vector3(0, 0, z);
        }
        else
        {
            SectorProjector lastAProjectorInTheScene = activeSectorProjectors[activeSectorProjectors.Count - 1];
            // Offsetting by both half-widths puts this scene edge to edge with the previous
            // projector's scene.
            sceneRoot.transform.position = lastAProjectorInTheScene.sceneRoot.transform.position +
                new Vector3(lastAProjectorInTheScene.camera.orthographicSize + camera.orthographicSize, 0, 0);
        }

        // The root was at the bounds top before the move, so the camera keeps the same view of the
        // copies that it would have of the originals.
        camera.transform.position = sceneRoot.transform.position;
    }

    GameObject CreateSectorMeshDuplicate(MeshCollider sectorMesh)
    {
        // Pooled instances are tracked so DestroyScene can return them.
        GameObject instance = sectorMeshPool.TakeInstance();
        instance.transform.localScale = sectorMesh.transform.lossyScale;
        sectorMeshInstances.Add(instance);
        instance.transform.position = sectorMesh.transform.position;
        instance.transform.rotation = sectorMesh.transform.rotation;

        MeshFilter filter = instance.GetComponent<MeshFilter>();
        filter.sharedMesh = sectorMesh.sharedMesh;

        return instance;
    }

    /// <summary>
    /// Skips colliders under an IMover or MoveDestination, or ones matched by FindWithTagInParent
    /// with "PlacementPlane".
    /// </summary>
    bool IgnoreCollider(Collider collider)
    {
        return collider.GetComponentInParent<IMover>() != null ||
            collider.GetComponentInParent<MoveDestination>() != null ||
            collider.gameObject.FindWithTagInParent("PlacementPlane");
    }

    GameObject[] CreateSectorCollidersDuplicates(Sector sector, Bounds bounds)
    {
        // Only triggerless colliders on the Placement_Obstacle layer inside the padded bounds are
        // copied.
        Collider[] colliders = Physics.OverlapBox(bounds.center, bounds.extents, Quaternion.identity, placementObstacleMask, QueryTriggerInteraction.Ignore);

        List<GameObject> instances = new List<GameObject>();
        foreach (Collider collider in colliders)
        {
            if (!IgnoreCollider(collider))
            {
                GameObject instance = CreateColliderDuplicate(collider);
                // Unsupported shapes give null and are dropped here.
                if (instance != null)
                {
                    instances.Add(instance);
                }
            }
        }

        return instances.ToArray();
    }

    GameObject CreateColliderDuplicate(Collider collider)
    {
        GameObject result = null;

        // The pooled cube's root copies the collider's transform, and its first child carries the
        // box's local center and size.
        if (collider is BoxCollider)
        {
            BoxCollider boxCollider = collider as BoxCollider;

            result = cubeObstaclePool.TakeInstance();
            cubeObstacleInstances.Add(result);
            result.transform.position = boxCollider.transform.position;
            result.transform.rotation = boxCollider.transform.rotation;
            result.transform.localScale = boxCollider.transform.lossyScale;
            Transform cubeTransform = result.transform.GetChild(0).transform;
            cubeTransform.localPosition = boxCollider.center;
            cubeTransform.localScale = boxCollider.size;
        }
        else if (collider is SphereCollider)
        {
            Debug.LogWarning("TexSectorProjectorTexGenerator: SphereCollider not supported yet.");
        }
        else if (collider is CapsuleCollider)
        {
            Debug.LogWarning("TexSectorProjectorTexGenerator: CapsuleCollider not supported yet.");
        }
        else if (collider is MeshCollider)
        {
            Debug.LogWarning("TexSectorProjectorTexGenerator: MeshCollider not supported yet.");
        }

        return result;
    }

    void BindScene()
    {
        // Example: orthographic size 12 gives a 24-unit view, so the texture is 32 by 32.
        int squareSize = Mathf.NextPowerOfTwo(Mathf.CeilToInt(camera.orthographicSize * 2));
        sceneRenderTexture = new RenderTexture(squareSize, squareSize, 16, RenderTextureFormat.ARGBHalf);
        sceneRenderTexture.filterMode = FilterMode.Trilinear;
        sceneRenderTexture.antiAliasing = 2;
        sceneRenderTexture.wrapMode = TextureWrapMode.Clamp;
        sceneRenderTexture.Create();
        camera.targetTexture = sceneRenderTexture;

        projectorMaterial = new Material(shader);
        projectorMaterial.renderQueue = renderQueue;
        projectorMaterial.color = color;
        projectorMaterial.mainTexture = sceneRenderTexture;
        projectorMaterial.SetInt("_SizeTex", squareSize);
        // Texels per world unit, for example 32 / 24 ≈ 1.33.
        projectorMaterial.SetFloat("_ScaleTex", squareSize / (camera.orthographicSize * 2));
        projectorMaterial.SetFloat("_EdgeWidth", edgeWidth);
        projector.material = projectorMaterial;
    }

    /// <summary>
    /// Pooled copies go back to their pools, while the texture, material and root are destroyed,
    /// leaving no sector state.
    /// </summary>
    void DestroyScene()
    {
        foreach (GameObject instance in sectorMeshInstances)
        {
            sectorMeshPool.ReturnInstance(instance);
        }
        sectorMeshInstances.Clear();

        foreach (GameObject instance in cubeObstacleInstances)
        {
            cubeObstaclePool.ReturnInstance(instance);
        }
        cubeObstacleInstances.Clear();

        if (camera.targetTexture != null)
        {
            Destroy(camera.targetTexture);
        }

        if (sceneRenderTexture != null)
        {
            Destroy(sceneRenderTexture);
            sceneRenderTexture = null;
        }

        if (projectorMaterial != null)
        {
            Destroy(projectorMaterial);
            projectorMaterial = null;
        }

        if (sceneRoot != null)
        {
            Destroy(sceneRoot);
            sceneRoot = null;
        }
    }


    /// <summary>
    /// Unity raises this for every camera, so the check limits it to this projector's camera before
    /// unsubscribing.
    /// </summary>
    void CameraOnPostRender(Camera camera)
    {
        if (this.camera == camera)
        {
            this.camera.enabled = false;
            Camera.onPostRender -= CameraOnPostRender;
        }
    }
}
