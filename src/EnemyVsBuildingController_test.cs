/*
 * Sets up a scene that pits one player structure against a ring of enemies. Awake attaches a
 * GameSceneController wired to the GameLogic and UIManager singletons. Start clears fog over the
 * terrain and spawns the structure at this object's position. After a delay and any load/save, a
 * coroutine places enemies evenly around the structure, all facing it. The public flags can set
 * the structure's health, make it invulnerable, or add a placement-obstacle trigger.
 */
using System.Collections;
using UnityEngine;

public class EnemyVsBuildingController_test : MonoBehaviour
{
    #region Structure
    [Header("Structure")]
    public StructureController structurePrefab;
    public bool overrideStructureMaxHealth = false;
    public float structureMaxHealth = 5000f;
    public bool structureInvulnerable = false;
    public bool simulateSectorEdge = false;
    #endregion

    #region Enemies
    [Header("Enemies")]
    public EnemyController enemyPrefab;
    public int numberOfEnemies;
    public float distanceFromStructure = 20f;
    #endregion

    private StructureController structure;
    private EnemyController[] enemies;
    private GameSceneController sceneController;

    private GameLogic gameLogic { get { return sceneController.gameLogic; } }

    private void Awake()
    {
        // The object is inactive while the component is added, so Unity defers the new component's
        // Awake until reactivation, after its gameLogic and userInterface fields are assigned.
        gameObject.SetActive(false);

        sceneController = gameObject.AddComponent<GameSceneController>();
        sceneController.gameLogic = GameLogic.instance;
        sceneController.userInterface = UIManager.instance;

        gameObject.SetActive(true);
    }

    private void Start()
    {
        FogManager fog = gameLogic.fogManager;
        // The radius is the larger terrain dimension around the terrain center, e.g. a 200 by 300
        // terrain gives a 300-unit radius, which reaches past every edge.
        fog.InstantClearArea(gameLogic.navigationManager.terrainCenter, Mathf.Max(gameLogic.navigationManager.terrainSize.x, gameLogic.navigationManager.terrainSize.y));

        SpawnStructure();
        StartCoroutine(SpawnEnemiesDelayed(5f));

        SphereGizmo location = GetComponent<SphereGizmo>();
        if (location != null)
        {
            Destroy(location);
        }
    }

    private void SpawnStructure()
    {
        if (simulateSectorEdge)
        {
            // A 1-unit trigger box at this object's position, placed on the placement-obstacle
            // layer.
            BoxCollider sectorOccupier = gameObject.AddComponent<BoxCollider>();
            sectorOccupier.size = new Vector3(1f, 1f, 1f);
            sectorOccupier.isTrigger = true;
            sectorOccupier.gameObject.layer = gameLogic.navigationManager.placementObstacleLayer;
        }

        // Only prefabs with a BuildingController or TowerController are spawned; for any other
        // prefab structure stays null and the setup below is skipped.
        if (structurePrefab.GetComponent<BuildingController>() != null)
        {
            structure = gameLogic.structureManager.SpawnBuilding(gameLogic.player, structurePrefab.gameObject, transform.position, Quaternion.identity, false);
        }
        else if (structurePrefab.GetComponent<TowerController>() != null)
        {
            structure = gameLogic.structureManager.SpawnTower(gameLogic.player, structurePrefab.gameObject, transform.position, Quaternion.identity, false);
        }

        if (structure != null)
        {
            structure.ForceLand();

            if (overrideStructureMaxHealth)
            {
                // Both values are set, so the structure starts at full health under the new
                // maximum.
                structure.SetMaxHealthValue(structureMaxHealth);
                structure.SetHealthValue(structureMaxHealth);
            }

            if (structureInvulnerable)
            {
                structure.GetComponent<Health>().isInvulnerable = true;
            }
        }
    }

    private IEnumerator SpawnEnemiesDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);

        // Enemies are not spawned until any load or save in progress has finished.
        while (GameLogic.isLoadingSaving)
        {
            yield return new WaitWhileLoadingSaving();
        }

        if (numberOfEnemies > 0)
        {
            enemies = new EnemyController[numberOfEnemies];

            // Enemies are spread by equal angles, e.g. 4 enemies gives 90 degrees, so they sit at
            // 0, 90, 180 and 270 degrees around the structure.
            float step = 360f / (float)numberOfEnemies;

            for (int i = 0; i < numberOfEnemies; i++)
            {
                // The offset rotates the +X axis by i*step around Y and scales it by
                // distanceFromStructure plus the structure radius, e.g. 20 + 5 = 25 units out.
                Vector3 spawnPos = Quaternion.Euler(0f, step * (float)i, 0f) * Vector3.right * (distanceFromStructure + structure.radius);
                // The rotation is taken from the offset before the structure position is added, so
                // each enemy faces back toward the center.
                Quaternion spawnRotation = Quaternion.LookRotation(-spawnPos);
                spawnPos += transform.position;

                EnemyController enemy = gameLogic.enemyManager.SpawnEnemy(null, enemyPrefab.gameObject, spawnPos, spawnRotation);
                enemy.MakeTargetable();
                enemies[i] = enemy;
            }
        }
    }
}
