/*
 * Holds a central table of physics layer names, their indices and single-bit masks, plus a helper
 * that removes objects in stages. Each index is looked up by name once, when the class is first
 * used, and cached in a static field. The mask properties shift 1 left by that index on every
 * read. DestroyGameObject moves an object far away at once. A coroutine on the same behaviour then
 * waits for physics steps, a fixed delay and any loading or saving, and finally runs a custom
 * destroy callback or destroys the object.
 */
using UnityEngine;
using System.Collections;

public static class WorldUtils
{
	public const string DEFAULT_LAYER = "Default";
	public const string UI_INTERACTION_LAYER_NAME = "UI_Interaction";
	public const string UI_BLOCK_LAYER_NAME = "UI_Block";
	public const string ENEMY_LAYER_NAME = "Enemy";
	public const string HIVE_LAYER_NAME = "Hive";
	public const string MESH_LAYER_NAME = "Mesh";
	public const string BUILDING_LAYER_NAME = "Building";
	public const string TOWER_LAYER_NAME = "Tower";
	public const string TERRAIN_NAVIGATOR_LAYER_NAME = "Terrain_Navigator";
	public const string STRUCTURE_ATTACK_RANGE_LAYER_NAME = "Structure_Attack_Range";
	public const string ENVIRONMENT_LAYER_NAME = "Environment";
	public const string RESOURCE_LAYER_NAME = "Resource";
	public const string TERRAIN_LAYER_NAME = "Terrain";
	public const string TERRAIN_RAYCAST_AREA_LAYER_NAME = "Terrain_Raycast_Area";
	public const string HOLOGRAM_LAYER_NAME = "Hologram";
	public const string PLACEMENT_OBSTACLE_LAYER_NAME = "Placement_Obstacle";

	/// <summary>
	/// Static initializers run once, on first access, so a layer renamed in project settings needs
	/// its name constant changed too. An unknown name gives -1.
	/// </summary>
	private static int _DefaultLayer = LayerMask.NameToLayer(DEFAULT_LAYER);
	private static int _UIInteractionLayer = LayerMask.NameToLayer(UI_INTERACTION_LAYER_NAME);
	private static int _UIBlockLayer = LayerMask.NameToLayer(UI_BLOCK_LAYER_NAME);
	private static int _EnemyLayer = LayerMask.NameToLayer(ENEMY_LAYER_NAME);
	private static int _HiveLayer = LayerMask.NameToLayer(HIVE_LAYER_NAME);
	private static int _MeshLayer = LayerMask.NameToLayer(MESH_LAYER_NAME);
	private static int _BuildingLayer = LayerMask.NameToLayer(BUILDING_LAYER_NAME);
	private static int _TowerLayer = LayerMask.NameToLayer(TOWER_LAYER_NAME);
	private static int _TerrainNavigatorLayer = LayerMask.NameToLayer(TERRAIN_NAVIGATOR_LAYER_NAME);
	private static int _StructureAttackRangeLayer = LayerMask.NameToLayer(STRUCTURE_ATTACK_RANGE_LAYER_NAME);
	private static int _EnvironmentLayer = LayerMask.NameToLayer(ENVIRONMENT_LAYER_NAME);
	private static int _ResourceLayer = LayerMask.NameToLayer(RESOURCE_LAYER_NAME);
	private static int _TerrainLayer = LayerMask.NameToLayer(TERRAIN_LAYER_NAME);
	private static int _TerrainRaycastAreaLayer = LayerMask.NameToLayer(TERRAIN_RAYCAST_AREA_LAYER_NAME);
	private static int _HologramLayer = LayerMask.NameToLayer(HOLOGRAM_LAYER_NAME);
	private static int _PlacementObstacleLayer = LayerMask.NameToLayer(PLACEMENT_OBSTACLE_LAYER_NAME);

	public static int DefaultLayer { get { return _DefaultLayer; } }
	public static int UIInteractionLayer { get { return _UIInteractionLayer; } }
	/// <summary>
	/// Unlike the other masks, this one also sets the Enemy and Resource bits, so one raycast with
	/// it can hit UI interaction objects, enemies and resources.
	/// </summary>
	public static int UIInteractionLayerMask { get { return (1 << UIInteractionLayer) | EnemyLayerMask | ResourceLayerMask; } }
	public static int UIBlockLayer { get { return _UIBlockLayer; } }
	public static int UIBlockLayerMask { get { return (1 << UIBlockLayer); } }
	public static int EnemyLayer { get { return _EnemyLayer; } }
	/// <summary>
	/// Each mask is a single bit: a layer at index 8 gives 1 &lt;&lt; 8, which is 256.
	/// </summary>
	public static int EnemyLayerMask { get { return (1 << EnemyLayer); } }
	public static int HiveLayer { get { return _HiveLayer; } }
	public static int HiveLayerMask { get { return (1 << HiveLayer); } }
	public static int MeshLayer { get { return _MeshLayer; } }
	public static int MeshLayerMask { get { return (1 << MeshLayer); } }
	public static int BuildingLayer { get { return _BuildingLayer; } }
	public static int BuildingLayerMask { get { return (1 << BuildingLayer); } }
	public static int TowerLayer { get { return _TowerLayer; } }
	public static int TowerLayerMask { get { return (1 << TowerLayer); } }
	public static int TerrainNavigatorLayer { get { return _TerrainNavigatorLayer; } }
	public static int TerrainNavigatorLayerMask { get { return (1 << TerrainNavigatorLayer); } }
	public static int StructureAttackRangeLayer { get { return _StructureAttackRangeLayer; } }
	public static int StructureAttackRangeLayerMask { get { return (1 << StructureAttackRangeLayer); } }
	public static int EnvironmentLayer { get { return _EnvironmentLayer; } }
	public static int EnvironmentLayerMask { get { return (1 << EnvironmentLayer); } }
	public static int ResourceLayer { get { return _ResourceLayer; } }
	public static int ResourceLayerMask { get { return (1 << ResourceLayer); } }
	public static int TerrainLayer { get { return _TerrainLayer; } }
	public static int TerrainLayerMask { get { return (1 << TerrainLayer); } }
	public static int TerrainRaycastAreaLayer { get { return _TerrainRaycastAreaLayer; } }
	public static int TerrainRaycastAreaLayerMask { get { return (1 << TerrainRaycastAreaLayer); } }
	public static int HologramLayer { get { return _HologramLayer; } }
	public static int PlacementObstacleLayer { get { return _PlacementObstacleLayer; } }
	public static int PlacementObstacleLayerMask { get { return (1 << PlacementObstacleLayer); } }

	/// <summary>
	/// Tests one bit. Layer 3 against mask 10 (binary 1010) gives 8 &amp; 10 = 8, so true; layer 2
	/// gives 4 &amp; 10 = 0, so false.
	/// </summary>
	public static bool IsLayerInMask(int layer, int mask) { return ((1 << layer) & mask) != 0; }

	/// <summary>
	/// Both values are mutable statics, so changing either one affects every later
	/// DestroyGameObject call.
	/// </summary>
	public static Vector3 UNIT_DESTROY_POSITION = new Vector3(0, 10000, 0);
	public static float UNIT_DESTROY_DELAY = 5f;
	public static void DestroyGameObject(MonoBehaviour behaviour, System.Action destroyFunc = null)
	{
		// The object leaves the play area immediately, even though destruction comes later.
		behaviour.transform.position = UNIT_DESTROY_POSITION;
		// The coroutine runs on the given behaviour. Deactivating its GameObject or destroying the
		// behaviour before the waits finish stops the coroutine, and nothing is destroyed.
		behaviour.StartCoroutine(DelayedDestroy(behaviour.gameObject, destroyFunc));
	}

	private static IEnumerator DelayedDestroy(GameObject gameObject, System.Action destroyFunc)
	{
		// Two physics steps run with the object at its far position before the timed wait starts.
		yield return new WaitForFixedUpdate();
		yield return new WaitForFixedUpdate();
		yield return new WaitForSeconds(UNIT_DESTROY_DELAY);
		// Destruction also waits out any loading or saving, checked again after each wait.
		while (GameLogic.isLoadingSaving)
			yield return new WaitWhileLoadingSaving();

		// A supplied destroyFunc replaces Object.Destroy entirely, so the caller becomes
		// responsible for removing the object.
		if (destroyFunc != null)
			destroyFunc();
		else
			Object.Destroy(gameObject);
	}
}
