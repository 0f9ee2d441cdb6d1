/*
 * Draws the camera icon on the minimap as a 50 by 50 textured quad. The quad is rebuilt every
 * frame into one reused mesh and pushed to the CanvasRenderer, and the update is skipped while the
 * game loads or saves.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasRenderer))]
public class UIMiniMapCamera : MonoBehaviour {
    [SerializeField]
    private Sprite cameraIcon;
    private Mesh mesh;
    private CanvasRenderer canvasRenderer;

    void Awake() {
        canvasRenderer = GetComponent<CanvasRenderer>();
        mesh = new Mesh();
    }

    void Update() {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        // Corners go counter-clockwise from the bottom left in local canvas units. Their UVs run
        // from 0 to 1, so the whole texture spans the quad, and their normals face -z.
        Vector3[] normals = new Vector3[4];
        Vector3[] vertices = new Vector3[4];
        Vector2[] uv = new Vector2[4];

        for (int i = 0; i < vertices.Length; i++) {
            Vector3 vertex = new Vector3();
            Vector3 normal = new Vector3();
            Vector2 uvPos = new Vector2();

            switch (i) {
                // LEFT
                case 0:
                    vertex = new Vector3(0, 0); // bottom left
                    normal = new Vector3(0, 0, -1);
                    uvPos = new Vector2(0, 0);
                    break;
                // RIGHT
                case 1:
                    vertex = new Vector3(50, 0, 0); // bottom right
                    normal = new Vector3(0, 0, -1);
                    uvPos = new Vector2(1, 0);
                    break;
                // UP RIGHT
                case 2:
                    vertex = new Vector3(50, 50, 0); // up right
                    normal = new Vector3(0, 0, -1);
                    uvPos = new Vector2(1, 1);
                    break;
                // UP LEFT
                case 3:
                    vertex = new Vector3(0, 50, 0); // up left
                    normal = new Vector3(0, 0, -1);
                    uvPos = new Vector2(0, 1);
                    break;
            }
            vertices[i] = vertex;
            normals[i] = normal;
            uv[i] = uvPos;
		}
		

		mesh.vertices = vertices;
        mesh.normals = normals;
        mesh.uv = uv;
        // The two triangles share the 1–3 diagonal: bottom-left, top-left, bottom-right, then
        // bottom-right, top-right, top-left.
        mesh.triangles = new int[6] { 0, 3, 1, 1, 2, 3 };

        // The previous frame's geometry is cleared before the texture and mesh are set.
        canvasRenderer.Clear();
        canvasRenderer.SetTexture(cameraIcon.texture);
        canvasRenderer.SetMesh(mesh);
    }
}
