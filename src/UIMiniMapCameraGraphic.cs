/*
 * Draws, inside the minimap UI, the patch of ground the main RTS camera currently sees. At Start
 * it finds the UIMiniMapController among its parents and reads the main camera and minimap from
 * it. Each frame it marks its vertices dirty so the canvas rebuilds the mesh. The rebuild projects
 * the camera's view corners onto a horizontal plane and scales them from world units into minimap
 * UI units.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UIMiniMapCameraGraphic : MaskableGraphic
{
  public Sprite image;

  /// <summary>
  /// Found once in Start. While it is null, mainCamera also returns null and every member here does
  /// nothing.
  /// </summary>
  private UIMiniMapController miniMapController;

  private RtsCamera mainCamera
  {
    get { return miniMapController != null ? miniMapController.mainCamera : null; }
  }

  protected override void Start()
  {
    base.Start();

    miniMapController = GetComponentInParent<UIMiniMapController>();
  }

  private void Update()
  {
    if (GameLogic.isLoadingSaving == true)
      return;

    if (mainCamera != null)
    {
      // Makes OnPopulateMesh run on the next canvas rebuild, so the quad follows the camera every
      // frame.
      SetVerticesDirty();
    }
  }

  protected override void UpdateMaterial()
  {
    if (mainCamera != null)
    {
      // With a sprite set, its texture is drawn over the quad using the UVs from OnPopulateMesh.
      // Without a camera the material is not updated at all.
      if (image != null)
      {
        canvasRenderer.SetMaterial(material, image.texture);
      }
      else
      {
        base.UpdateMaterial();
      }
    }
  }

  protected override void OnPopulateMesh(VertexHelper vh)
  {
    if (mainCamera != null && miniMapController != null && miniMapController.miniMap != null && miniMapController.miniMap.MMCamera != null && miniMapController.miniMap.MMUIRoot != null)
    {
      var miniMapArea = miniMapController.miniMap.MMUIRoot;

      float miniMapWidth = miniMapController.miniMap.MMCamera.orthographicSize * 2.0f;
      float miniMapHeight = miniMapWidth;

      // Minimap UI units per world unit, divided by IconScaler. Example: a 200-wide root and
      // orthographic size 50 show 100 world units, giving 2; with IconScaler 2 the ratio is 1.
      Vector2 ratio = new Vector2(miniMapArea.rect.width / miniMapWidth / miniMapController.miniMap.IconScaler,
                                  miniMapArea.rect.height / miniMapHeight / miniMapController.miniMap.IconScaler);

      Vector3[] quadrilateral = GetMainCameraViewQuad(mainCamera);

      for (int i = 0; i < quadrilateral.Length; i++)
      {
        var temp = quadrilateral[i];
        // World x maps to UI x and world z to UI y. The corners remain offsets from the main
        // camera, so the quad is placed relative to this graphic's origin.
        quadrilateral[i] = new Vector3(temp.x * ratio.x, temp.z * ratio.y, 0);
      }

      vh.Clear();

      UIVertex vert = UIVertex.simpleVert;
      vert.position = new Vector2(quadrilateral[0].x, quadrilateral[0].y);
      // UVs follow the corner order bottom-left, top-left, top-right, bottom-right, so the texture
      // stretches over the projected, usually trapezoidal, shape.
      vert.uv0 = new Vector2(0, 0);
      vert.normal = new Vector3(0, 0, -1);
      vert.color = color;
      vh.AddVert(vert);
      vert.position = new Vector2(quadrilateral[1].x, quadrilateral[1].y);
      vert.uv0 = new Vector2(0, 1);
      vert.normal = new Vector3(0, 0, -1);
      vert.color = color;
      vh.AddVert(vert);
      vert.position = new Vector2(quadrilateral[2].x, quadrilateral[2].y);
      vert.uv0 = new Vector2(1, 1);
      vert.normal = new Vector3(0, 0, -1);
      vert.color = color;
      vh.AddVert(vert);
      vert.position = new Vector2(quadrilateral[3].x, quadrilateral[3].y);
      vert.uv0 = new Vector2(1, 0);
      vert.normal = new Vector3(0, 0, -1);
      vert.color = color;
      vh.AddVert(vert);

      vh.AddTriangle(0, 1, 2);
      vh.AddTriangle(2, 3, 0);
    }
  }

  private void OnDrawGizmosSelected()
  {
    if (mainCamera != null)
    {
      var quadrilateral = GetMainCameraViewQuad(mainCamera);

      Gizmos.color = Color.red;
      // Corners are offsets from the camera, so adding its position places the outline in world
      // space.
      Gizmos.DrawLine(mainCamera.transform.position + quadrilateral[0], mainCamera.transform.position + quadrilateral[1]);
      Gizmos.DrawLine(mainCamera.transform.position + quadrilateral[1], mainCamera.transform.position + quadrilateral[2]);
      Gizmos.DrawLine(mainCamera.transform.position + quadrilateral[2], mainCamera.transform.position + quadrilateral[3]);
      Gizmos.DrawLine(mainCamera.transform.position + quadrilateral[3], mainCamera.transform.position + quadrilateral[0]);
    }
  }

  /// <summary>
  /// Casts rays from the origin through the four view corners and returns where they meet a
  /// horizontal plane currentHeight below. The results are camera-relative offsets ordered
  /// bottom-left, top-left, top-right, bottom-right, and distance times direction is already the
  /// offset. Each corner ray must point down to the plane, since the Raycast return value is not
  /// used.
  /// </summary>
  private Vector3[] GetMainCameraViewQuad(RtsCamera rtsCamera)
  {
    var camera = rtsCamera.GetComponent<Camera>();

    float landDistance = rtsCamera.currentHeight;
    Plane landPlane = new Plane(Vector3.up, Vector3.down * landDistance);
    Ray ray = new Ray();
    ray.origin = Vector3.zero;

    float fieldOfView = camera.fieldOfView;
    float aspectRatio = camera.aspect;

    float tanFoVHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

    // In camera space, (±tan(fov/2)·aspect, ±tan(fov/2), 1) points at a view corner. fieldOfView
    // is vertical, so only x takes the aspect ratio.
    float factorX = tanFoVHalf * aspectRatio;
    float factorY = tanFoVHalf;

    float dist;

    var result = new Vector3[4];

    ray.direction = camera.transform.TransformDirection(new Vector3(-factorX, -factorY, 1).normalized);
    landPlane.Raycast(ray, out dist);
    result[0] = ray.direction * dist;

    ray.direction = camera.transform.TransformDirection(new Vector3(-factorX, factorY, 1).normalized);
    landPlane.Raycast(ray, out dist);
    result[1] = ray.direction * dist;

    ray.direction = camera.transform.TransformDirection(new Vector3(factorX, factorY, 1).normalized);
    landPlane.Raycast(ray, out dist);
    result[2] = ray.direction * dist;

    ray.direction = camera.transform.TransformDirection(new Vector3(factorX, -factorY, 1).normalized);
    landPlane.Raycast(ray, out dist);
    result[3] = ray.direction * dist;

    return result;
  }
}
