/*
 * Spawns a set number of instances through the base spawn loop. The first waits out a start delay,
 * and each later one waits until the previous instance has moved a given distance from where it
 * appeared, or has been destroyed. StartSpawning resets the counters and enables the component.
 * The base Update then drives CanSpawn, OnSpawned and OnSpawnedAll, and OnSpawnedAll disables the
 * component again until the next StartSpawning call.
 */
using UnityEngine;

public class DistanceSpawnPointBehaviour : SpawnPointBehaviour
{
    [Tooltip("Distance of the new instance from spawned position after which a new instance is spawned")]
    public float distance;
    [Tooltip("Number of instances to spawn")]
    public uint count;
    [Tooltip("Start delay for spawning the first instance")]
    public float startDelay;

    [Header("Spawn point prefab")]
    public bool setSpawnPointPrefab;
    public GameObject prefab;

    public uint remainingCount { get; private set; }
    public float timeToStart { get; private set; }

    private bool firstSpawned = false;
    private GameObject lastInstanceSpawned = null;
    private Vector3 lastInstanceSpawnedSpawnPosition;

    protected virtual void Awake()
    {
        // Starts disabled so the base Update loop does not run until StartSpawning enables it.
        enabled = false;
    }

    protected override void OnUpdate()
    {
        // The base Update calls this before CanSpawn, so with a startDelay of 0.5 the first spawn
        // happens on the frame where the summed deltaTime reaches 0.5.
        timeToStart -= Time.deltaTime;
    }

    public void StartSpawning()
    {
        // Calling this during a run discards the progress so far and starts the full count again.
        remainingCount = count;
        timeToStart = startDelay;
        firstSpawned = false;
        lastInstanceSpawned = null;
        enabled = true;
    }

    protected override bool CanSpawn()
    {
        if (!DoneSpawning()) {
            if (!firstSpawned) {
                return timeToStart <= 0f;
            }
            else {
                // Unity's == null is also true for a destroyed instance, so destroying the last
                // instance lets the next spawn happen. Example: with distance 5, an instance
                // spawned at (0,0,0) that reaches (3,4,0) is exactly 5 away, so the next one
                // spawns.
                return lastInstanceSpawned == null
                    || Vector3.Distance(lastInstanceSpawned.transform.position, lastInstanceSpawnedSpawnPosition) >= distance;
            }
        }
        return false;
    }

    protected override bool DoneSpawning()
    {
        // With count 0 this is true on the first enabled Update, so nothing spawns and the base
        // loop goes straight to OnSpawnedAll.
        return remainingCount == 0;
    }

    protected override bool GetPrefab(out GameObject prefab)
    {
        // When true, the base Update writes this prefab onto the spawn point before every spawn,
        // replacing the prefab set there.
        if (setSpawnPointPrefab) {
            prefab = this.prefab;
            return true;
        }
        else {
            prefab = null;
            return false;
        }
    }

    protected override void OnSpawned(GameObject instance)
    {
        firstSpawned = true;
        lastInstanceSpawned = instance;
        // Stores where the instance appeared, so CanSpawn measures how far it has travelled since
        // then.
        lastInstanceSpawnedSpawnPosition = instance.transform.position;
        remainingCount -= 1;
    }

    protected override void OnSpawnedAll()
    {
        firstSpawned = false;
        lastInstanceSpawned = null;
        enabled = false;
    }
}
