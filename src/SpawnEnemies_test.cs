/*
 * Every enemiesSpawnTime seconds, spawns an enemy from the prefab on the ground below the spawn
 * point, optionally makes it targetable and tracks it. Each Update steers the tracked enemies
 * toward enemyTarget, and any enemy within 2 units of it is dropped from tracking and damaged by
 * its own health value.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpawnEnemies_test : MonoBehaviour
{
    public GameObject enemyPrefab;

    public Transform enemySpawnPoint;

    public Transform enemyTarget;

    public float enemiesSpawnTime = 3;

    public bool enableTargeting = true;

    private List<EnemyController> enemies = new List<EnemyController>();

    void Start ()
    {
        StartCoroutine(SpawnEnemiesDelayed(enemiesSpawnTime));
    }

    void Update ()
    {
        // The index advances only when nothing is removed, since Remove shifts the later enemies
        // down.
        for (int i = 0; i < enemies.Count;)
        {
            EnemyController current = enemies[i];
            if (UnitLocator.Distance(current.transform.position, enemyTarget.position) < 2.0f)
            {
                enemies.Remove(current);
                // The enemy is removed from tracking before the damage is dealt.
                current.Damage(current.HealthValue());
                continue;
            }
            else
            {
                // The destination is reissued only while the enemy is on the nav mesh and its
                // current destination is more than 2 units from the target, not every frame.
                if (current.GetComponent<CharacterMover>().isOnNavMesh && UnitLocator.Distance(current.GetComponent<CharacterMover>().destination, enemyTarget.position) > 2.0f)
                {
                    current.GetComponent<CharacterMover>().SetDestination(enemyTarget.position);
                    current.GetComponent<CharacterMover>().SetLookAt(enemyTarget.position);
                }
                i++;
            }
        }
    }

    IEnumerator SpawnEnemiesDelayed(float delay)
    {
        while (true)
        {
            // The first enemy appears only after one full delay.
            yield return new WaitForSeconds(delay);

            // Needed to delay spawning when loading game, enemy could otherwise not be placed on navmesh
            if (GameLogic.isLoadingSaving) yield return new WaitWhileLoadingSaving();

            EnemyController ec = GameLogic.instance.enemyManager.SpawnEnemy(null, enemyPrefab, GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, enemySpawnPoint.position), enemySpawnPoint.rotation);
            if (enableTargeting)
                ec.MakeTargetable();

            enemies.Add(ec);
        }
    }
}
