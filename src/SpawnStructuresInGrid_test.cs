/*
 * Test setup that fills a sideCount by sideCount square of structures centered on center, once
 * loading and saving are done. Cells are spaced by the prefab agent's diameter plus padding. The
 * coroutine waits a second, works out the grid's corner from the agent radius, and can wall the
 * grid in with carving nav-mesh obstacles. After a second wait it spawns each cell as a building
 * or a tower through the structure manager and forces it to land. Each wall is one long obstacle
 * and collider along a side, plus a row of 45°-rotated unit boxes about one unit apart, pushed
 * outward. A prefab without a NavMeshAgent spawns nothing.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class SpawnStructuresInGrid_test : MonoBehaviour {
	public GameObject structurePrefab;
	public Vector3 center;
	public int sideCount = 5;
	public float padding = 0.01f;
	public bool includeEdge = true;

	void Start () {
		StartCoroutine(Spawn());
	}
	IEnumerator Spawn () {
		yield return new WaitForSeconds(1);
		while (GameLogic.isLoadingSaving) {
			yield return new WaitWhileLoadingSaving();
		}

		GameLogic game = GameLogic.instance;

		NavMeshAgent agent = structurePrefab.GetComponentInChildren<NavMeshAgent>();
		if (agent != null) {
			float diameter = agent.radius * 2;
			float distance = diameter + padding;
			// Corner of the grid: with sideCount 5, radius 1 and padding 0.01, distance is 2.01
			// and the offset is 2.01 * 4 / 2 = 4.02, so cells run from center - 4.02 to center +
			// 4.02 on x and z.
			Vector3 start = new Vector3(center.x - (distance * (sideCount - 1) / 2), center.y, center.z - (distance * (sideCount - 1) / 2));
			if (includeEdge) {
				// The diameter is passed, not the spacing; SpawnEdgeObstacles adds padding itself
				// to get the same cell spacing.
				SpawnEdgeObstacles(start, diameter, padding);
			}
			yield return new WaitForSeconds(1f);
			while (GameLogic.isLoadingSaving) {
				yield return new WaitWhileLoadingSaving();
			}
			for (int i = 0; i < sideCount; ++i) {
				for (int j = 0; j < sideCount; ++j) {
					Vector3 pos = new Vector3(start.x + (distance * i), start.y, start.z + (distance * j));
					StructureController structure = null;
					// Buildings are checked before towers, the reverse of the single-spawn test.
					if (structurePrefab.GetComponent<BuildingController>() != null) {
						structure = game.structureManager.SpawnBuilding(game.player, structurePrefab, pos, Quaternion.identity, false);
					}
					else if (structurePrefab.GetComponent<TowerController>() != null) {
						structure = game.structureManager.SpawnTower(game.player, structurePrefab, pos, Quaternion.identity, false);
					}
					structure.ForceLand();
				}
			}
		}
	}

	void SpawnEdgeObstacles (Vector3 source, float distance, float padding) {
		float width = 1f; // Arbitrary edge width
		// Each side lies half a cell beyond the outer cell centers. The four segments trace the
		// square's edges in turn, and each centerDirection points away from the grid.
		float dist = distance + padding;
		// Create edge nav mesh obstacles
		// Left
		SpawnObstacles(
			source - (Vector3.forward * dist * 0.5f),
			source + ((sideCount - 1) * dist * Vector3.right) - (Vector3.forward * dist * 0.5f),
			width,
			-Vector3.forward);
		// Top
		SpawnObstacles(
			source + ((sideCount - 1) * dist * Vector3.right) + (Vector3.right * dist * 0.5f),
			source + ((sideCount - 1) * dist * Vector3.right) + ((sideCount - 1) * dist * Vector3.forward) + (Vector3.right * dist * 0.5f),
			width,
			Vector3.right);
		// Right
		SpawnObstacles(
			source + ((sideCount - 1) * dist * Vector3.right) + ((sideCount - 1) * dist * Vector3.forward) + (Vector3.forward * dist * 0.5f),
			source + ((sideCount - 1) * dist * Vector3.forward) + (Vector3.forward * dist * 0.5f),
			width,
			Vector3.forward);
		// Bottom
		SpawnObstacles(
			source + ((sideCount - 1) * dist * Vector3.forward) - (Vector3.right * dist * 0.5f),
			source - (Vector3.right * dist * 0.5f),
			width,
			Vector3.left);
	}
	void SpawnObstacles (Vector3 start, Vector3 end, float width, Vector3 centerDirection) {
		// Spawn the center thing
		GameObject center = new GameObject("Sector edge");
		center.transform.SetParent(transform, false);
		center.transform.position = Vector3.Lerp(start, end, 0.5f);
		// Spawn the nav mesh obstacle
		GameObject obstacleGo = new GameObject("Obstacle");
		obstacleGo.transform.SetParent(center.transform, false);
		obstacleGo.transform.localPosition = new Vector3(0, -100, 0);
		NavMeshObstacle obstacle = obstacleGo.AddComponent<NavMeshObstacle>();
		obstacle.shape = NavMeshObstacleShape.Box;
		obstacle.carving = true;
		// Shifting the center half a width along centerDirection puts the whole wall outside the
		// line between start and end.
		obstacle.center = centerDirection * (width / 2);
		// The wall spans the side's length on its own axis and is at least width on the others;
		// e.g. a side 8.04 long on x with width 1 gives a size of (8.04, 1, 1).
		obstacle.size = new Vector3(
			Mathf.Max(width, Mathf.Abs(start.x - end.x)),
			Mathf.Max(width, Mathf.Abs(start.y - end.y)),
			Mathf.Max(width, Mathf.Abs(start.z - end.z))
		);
		// Spawn the collider thing
		GameObject colGo = new GameObject("Collider");
		colGo.transform.SetParent(center.transform, false);
		colGo.layer = GameLogic.instance.navigationManager.placementObstacleLayer;
		BoxCollider box = colGo.AddComponent<BoxCollider>();
		box.center = obstacle.center;
		box.size = obstacle.size;
		// Calculate amount of rotated cubes there will be
		float dist = (end - start).magnitude;
		// Steps of about one world unit along the side; a side 8.04 long gives an interval of
		// about 0.124 and around nine boxes. With sideCount 1 the length is zero, the interval is
		// infinite, and a single box is spawned.
		float interval = 1f / dist;
		// Calculate offset points
		Vector3 realStart = start + (centerDirection * (width / 2) * 1.415f);
		Vector3 realEnd = end + (centerDirection * (width / 2) * 1.415f);
		// Spawn cubes
		for (float i = 0; i <= 1; i += interval) {
			SpawnObstacleBox(center.transform, Vector3.Lerp(realStart, realEnd, i));
		}
	}
	void SpawnObstacleBox (Transform parent, Vector3 position) {
		// Spawn the center thing
		GameObject center = new GameObject("Obstacle box");
		center.transform.SetParent(transform, false);
		center.transform.position = position;
		center.transform.localRotation = Quaternion.Euler(0, 45, 0);
		// Spawn the nav mesh obstacle
		GameObject obstacleGo = new GameObject("Obstacle");
		obstacleGo.transform.SetParent(center.transform, false);
		obstacleGo.transform.localPosition = new Vector3(0, -100, 0);
		NavMeshObstacle obstacle = obstacleGo.AddComponent<NavMeshObstacle>();
		obstacle.shape = NavMeshObstacleShape.Box;
		obstacle.carving = true;
		// Unit size matches the width of 1 used for the outward offset.
		obstacle.size = Vector3.one;
		// Spawn the collider thing
		GameObject colGo = new GameObject("Collider");
		colGo.transform.SetParent(center.transform, false);
		colGo.layer = GameLogic.instance.navigationManager.placementObstacleLayer;
		BoxCollider box = colGo.AddComponent<BoxCollider>();
		box.size = obstacle.size;
	}
}
