/*
 * Base spawning loop for components that drive a SpawnPoint. Each Update, skipped while
 * GameLogic.isLoadingSaving is set, calls OnUpdate. It then spawns repeatedly while the subclass
 * reports CanSpawn and not DoneSpawning, reporting each instance through OnSpawned and the spawned
 * event. Once DoneSpawning holds, it calls OnSpawnedAll and raises spawnedAll.
 */
using UnityEngine;
using System;

public abstract class SpawnPointBehaviour : MonoBehaviour
{
    public event Action<SpawnPointBehaviour, GameObject> spawned;
    public event Action<SpawnPointBehaviour> spawnedAll;

    public SpawnPoint spawnPoint;

    /// <summary>
    /// Caps spawns at 10 per frame, so a CanSpawn that stays true cannot loop without end within
    /// one frame.
    /// </summary>
    private const int UPDATE_MAX_SPAWN = 10;

    private void OnDrawGizmosSelected()
    {
        if (enabled) {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, SpawnPoint.GIZMO_SPHERE_RADIUS + .5f);
        }
    }

    private void Update()
    {
        if (GameLogic.isLoadingSaving) {
            return;
        }

        // Runs before the spawn checks so that subclass timers are already advanced this frame.
        OnUpdate();

        int spawnCount = 0;

        while (!DoneSpawning() && CanSpawn() && spawnCount < UPDATE_MAX_SPAWN) {
            ++spawnCount;

            GameObject instance;
            bool useInstance = GetPrefab(out instance);

            // With no spawnPoint assigned, passes still count toward the cap but nothing spawns.
            if (spawnPoint != null) {
                if (useInstance) {
                    spawnPoint.prefab = instance;
                }
                var spawned = spawnPoint.Spawn(InstanceInitializer);
                OnSpawned(spawned);
                if (this.spawned != null) {
                    this.spawned(this, spawned);
                }
            }
        }

        // Runs on every Update in which DoneSpawning is true, so a subclass that stays enabled
        // gets OnSpawnedAll and spawnedAll every frame.
        if (DoneSpawning()) {
            OnSpawnedAll();
            if (spawnedAll != null) {
                spawnedAll(this);
            }
        }
    }

    protected virtual bool GetPrefab(out GameObject prefab)
    {
        prefab = null;
        return false;
    }

    protected virtual void OnUpdate()
    {
        // NOP
    }

    protected virtual void OnSpawned(GameObject instance)
    {
        // NOP
    }

    protected virtual void OnSpawnedAll()
    {
        // NOP
    }

    protected virtual void InstanceInitializer(GameObject instance)
    {
        // NOP
    }

    protected abstract bool CanSpawn();

    protected abstract bool DoneSpawning();
}
