/*
 * After timeToStart seconds, snaps each source transform onto the ground nav mesh, then computes
 * repetitions paths between pairs of those points in a single frame. It logs the total time taken
 * and disables itself. Paths that cannot be found are logged by their source and destination
 * indices.
 */
using UnityEngine;
using System.Diagnostics;
using UnityEngine.AI;
using Debug = UnityEngine.Debug;

public class PathCalculator_test : MonoBehaviour
{
    public Transform[] _sources;
    private Vector3[] sources;

    public float timeToStart = 5;
    public float repetitions = 100;
    
    void Awake()
    {
        // A path needs two points, so fewer than two sources disables the component.
        if (_sources.Length <= 1)
            enabled = false;
    }

	void Update ()
    {
        timeToStart -= Time.deltaTime;
        if (timeToStart <= 0)
        {
            ProcesSources();
            CalculateSync();
            enabled = false;
        }
	}

    void ProcesSources()
    {
        sources = new Vector3[_sources.Length];
        for (int i = 0; i < _sources.Length; i++)
            sources[i] = GameLogic.instance.navigationManager.GetGroundNavMeshPoint(_sources[i].position);
    }

    void CalculateSync()
    {
        NavMesh.pathfindingIterationsPerFrame = int.MaxValue;
        Stopwatch timer = new Stopwatch();
        timer.Start();
        int srcIndex = 0, dstIndex = 0;
        for (int k = 0; k < repetitions; k++)
        {
            dstIndex++;
            // Steps through ordered pairs and skips self-pairs. With 3 sources the order is (0,1),
            // (0,2), (1,0), (1,2), (2,0), (2,1), then back to (0,1).
            if (dstIndex == srcIndex)
                dstIndex++;
            if (sources.Length <= dstIndex)
            {
                dstIndex = 0;
                srcIndex++;
                if (sources.Length <= srcIndex)
                {
                    srcIndex = 0;
                    dstIndex = 1;
                }
            }

            NavMeshPath path = new NavMeshPath();
            Vector3 source = sources[srcIndex], destination = sources[dstIndex];
            Vector3 previous = source;
            do
            {
                // An area mask of -1 allows every nav mesh area.
                if (!NavMesh.CalculatePath(source, destination, -1, path))
                {
                    Debug.Log(string.Format("Cannot find path from {0} to {1}", srcIndex, dstIndex));
                    break;
                }

                previous = source;
                // A partial path is continued from its last corner. The loop ends when the path is
                // no longer partial or that corner stopped moving.
                if (path.corners.Length > 0)
                    source = path.corners[path.corners.Length - 1];

                // Corners and segment midpoints are spawned as sphere gizmos only when repetitions
                // is 1.
                if (repetitions == 1)
                {
                    Debug.Log(path.status);
                    for (int i = 0; i < path.corners.Length; i++)
                    {
                        Vector3 point = path.corners[i];
                        GameObject dot = new GameObject("edge");
                        dot.transform.position = point;
                        dot.AddComponent<SphereGizmo>().color = Color.black;
                    }
                    for (int i = 0; i < path.corners.Length - 1; i++)
                    {
                        var prev = path.corners[i];
                        var next = path.corners[i + 1];
                        GameObject dot = new GameObject("path");
                        dot.transform.position = Vector3.Lerp(prev, next, 0.5f);
                        dot.AddComponent<SphereGizmo>().color = Color.blue;
                    }
                }
            }
            while (path.status == NavMeshPathStatus.PathPartial && source != previous);
        }
        timer.Stop();
        Debug.Log(string.Format("Time taken: {0}", timer.Elapsed));
    }
}
