/*
 * Draws a white box that fills this object's renderer bounds in the Scene view while the object is
 * selected.
 */
using UnityEngine;

public class WS_BoundingBoxGizmo : MonoBehaviour {
	
	private Renderer rend;
	
	void Start () {
		rend = GetComponent<Renderer>();
	}
	
	void OnDrawGizmosSelected(){

        // Looks the renderer up again here because gizmos can be drawn in the editor before Start
        // has run.
        if (rend == null) rend = GetComponent<Renderer>();
        if (rend == null) return;

        Vector3 boundsCenter = rend.bounds.center;
          
        Gizmos.color = Color.white;
		Gizmos.DrawCube(boundsCenter,rend.bounds.extents*2);
	}
}
