/*
 * Test setup that spawns one structure prefab at the world origin once the game is not loading or
 * saving. A coroutine waits a second and then checks the prefab. A tower or a building that has a
 * NavMeshAgent first gets two carving nav-mesh obstacle boxes placed in front of and behind the
 * origin, then a further wait, then is spawned through the structure manager and forced to land. A
 * prefab that is neither is instantiated directly and activated, and gets no obstacles because
 * radius -1 fails the check. Each obstacle box pairs a NavMeshObstacle, set 100 units lower, with
 * a BoxCollider on the placement-obstacle layer.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class SpawnObstacleWithEdge_test : MonoBehaviour {
	public GameObject obstaclePrefab;
	public Transform edgeContainer;
	public float edgeCubeSize = 10;
	public bool includeEdge = true;

	void Start () {
		StartCoroutine(Spawn());
	}
	IEnumerator Spawn () {
		yield return new WaitForSeconds(1);
		while (GameLogic.isLoadingSaving) {
			yield return new WaitWhileLoadingSaving();
		}

		// Towers are checked before buildings, so a prefab carrying both controllers is spawned as
		// a tower.
		if (obstaclePrefab.GetComponent<TowerController>()) {
			NavMeshAgent agent = obstaclePrefab.GetComponentInChildren<NavMeshAgent>();
			if (agent != null) {
				InitNavMeshObstacles(agent.radius);
				yield return new WaitForSeconds(1f);
				while (GameLogic.isLoadingSaving) {
					yield return new WaitWhileLoadingSaving();
				}
			}
			SpawnTower();
		}
		else if (obstaclePrefab.GetComponent<BuildingController>()) {
			NavMeshAgent agent = obstaclePrefab.GetComponentInChildren<NavMeshAgent>();
			if (agent != null) {
				InitNavMeshObstacles(agent.radius);
				yield return new WaitForSeconds(1f);
				while (GameLogic.isLoadingSaving) {
					yield return new WaitWhileLoadingSaving();
				}
			}
			SpawnBuilding();
		}
		else {
			InitNavMeshObstacles(-1);
			GameObject go = Instantiate(obstaclePrefab, Vector3.zero, Quaternion.identity);
			go.SetActive(true);
		}
	}

	void SpawnBuilding () {
		BuildingController building = GameLogic.instance.structureManager.SpawnBuilding(GameLogic.instance.player, obstaclePrefab, Vector3.zero, Quaternion.identity, false);
		building.ForceLand();
	}
	void SpawnTower () {
		TowerController tower = GameLogic.instance.structureManager.SpawnTower(GameLogic.instance.player, obstaclePrefab, Vector3.zero, Quaternion.identity, false);
		tower.ForceLand();
	}

	void InitNavMeshObstacles (float radius) {
		if (includeEdge && radius >= 0 && edgeContainer != null) {
			// The box is turned 45°, so its corner reaches size/2 * √2 (about 1.415) along the
			// axis; with radius 1 and size 10, distance = 1 + 7.075 = 8.075, which puts the corner
			// just at the agent radius.
			float distance = radius + (edgeCubeSize / 2 * 1.415f); // The 1.415 comes from pythagorean theorem
			SpawnObstacleBox(edgeContainer, Vector3.forward * distance, edgeCubeSize);
			SpawnObstacleBox(edgeContainer, -Vector3.forward * distance, edgeCubeSize);
		}
	}
	void SpawnObstacleBox (Transform parent, Vector3 position, float size) {
		// Spawn the center thing
		GameObject center = new GameObject("Obstacle box");
		center.transform.SetParent(edgeContainer, false);
		// Parenting with worldPositionStays false and then setting position puts the box at that
		// point in world space, not relative to the container.
		center.transform.position = position;
		center.transform.localRotation = Quaternion.Euler(0, 45, 0);
		// Spawn the nav mesh obstacle
		GameObject obstacleGo = new GameObject("Obstacle");
		obstacleGo.transform.SetParent(center.transform, false);
		obstacleGo.transform.localPosition = new Vector3(0, -100, 0);
		NavMeshObstacle obstacle = obstacleGo.AddComponent<NavMeshObstacle>();
		obstacle.shape = NavMeshObstacleShape.Box;
		obstacle.carving = true;
		obstacle.carveOnlyStationary = false;
		// With carveOnlyStationary off and a tiny move threshold, the carve is updated on almost
		// any movement of the obstacle.
		obstacle.carvingMoveThreshold = 0.0001f;
		obstacle.size = Vector3.one * size;
		// Spawn the collider thing
		GameObject colGo = new GameObject("Collider");
		colGo.transform.SetParent(center.transform, false);
		colGo.layer = GameLogic.instance.navigationManager.placementObstacleLayer;
		BoxCollider box = colGo.AddComponent<BoxCollider>();
		// Collider and obstacle share the same local size and rotated parent, so both cover the
		// same box.
		box.size = obstacle.size;
	}
}
