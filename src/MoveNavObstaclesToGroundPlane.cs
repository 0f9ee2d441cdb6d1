/*
 * Once at Start, shifts each child NavMeshObstacle's center vertically by this object's offset
 * from the ground navmesh height, then removes the component.
 */
using UnityEngine;
using UnityEngine.AI;

public class MoveNavObstaclesToGroundPlane : MonoBehaviour
{
	void Start ()
	{
		GameLogic gl = GameLogic.tryInstance;
		if (gl != null && gl.navigationManager != null) {
			var navObstacles = GetComponentsInChildren<NavMeshObstacle>();
			foreach (var navObstacle in navObstacles) {
				Vector3 pos = transform.position;
				float offset;
				if (gl.navigationManager.terrainBoundary.Contains(pos)) {
					offset = gl.navigationManager.GetGroundNavMeshPointYOffset(NavigationManager.SamplingType.TerrainRaycast, pos);
				} else {
					offset = (gl.navigationManager.GetGroundNavMeshPointY(pos) - pos.y);
				}
				
				Vector3 localOffset = new Vector3 (0f, offset, 0f);
				// The offset is in world space, so it is converted into the obstacle's rotation
				// and scale.
				navObstacle.center += navObstacle.transform.InverseTransformVector(localOffset);
			}
		}
		
		Destroy(this);
	}
}
