// Stand-in for the Unity engine: navigation (UnityEngine.AI). There is no baked nav mesh: every point is on it, a path
// is the straight segment between its ends, and an agent moves straight toward its destination at its speed each frame.
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus
    {
        PathComplete = 0,
        PathPartial = 1,
        PathInvalid = 2
    }

    public enum NavMeshObstacleShape
    {
        Capsule = 0,
        Box = 1
    }

    public enum ObstacleAvoidanceType
    {
        NoObstacleAvoidance = 0,
        LowQualityObstacleAvoidance = 1,
        MedQualityObstacleAvoidance = 2,
        GoodQualityObstacleAvoidance = 3,
        HighQualityObstacleAvoidance = 4
    }

    public struct NavMeshHit
    {
        private Vector3 m_Position;
        private Vector3 m_Normal;
        private float m_Distance;
        private int m_Mask;
        private bool m_Hit;

        internal NavMeshHit(Vector3 position, float distance, int mask, bool hit)
        {
            m_Position = position;
            m_Normal = Vector3.up;
            m_Distance = distance;
            m_Mask = mask;
            m_Hit = hit;
        }

        public Vector3 position { get { return m_Position; } set { m_Position = value; } }

        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }

        public float distance { get { return m_Distance; } set { m_Distance = value; } }

        public int mask { get { return m_Mask; } set { m_Mask = value; } }

        public bool hit { get { return m_Hit; } set { m_Hit = value; } }
    }

    public sealed class NavMeshPath
    {
        private Vector3[] m_Corners = new Vector3[0];
        private NavMeshPathStatus m_Status = NavMeshPathStatus.PathInvalid;

        /// <summary>A copy of the corners, as in Unity.</summary>
        public Vector3[] corners { get { return (Vector3[])m_Corners.Clone(); } }

        public NavMeshPathStatus status { get { return m_Status; } }

        public int GetCornersNonAlloc(Vector3[] results)
        {
            int n = Mathf.Min(results.Length, m_Corners.Length);
            System.Array.Copy(m_Corners, results, n);
            return n;
        }

        public void ClearCorners()
        {
            m_Corners = new Vector3[0];
            m_Status = NavMeshPathStatus.PathInvalid;
        }

        internal void Set(Vector3[] corners, NavMeshPathStatus status)
        {
            m_Corners = corners;
            m_Status = status;
        }

        internal Vector3[] Corners { get { return m_Corners; } }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        private static int s_PathfindingIterationsPerFrame = 100;
        // Unity's three built-in areas; other names get the next free number when first asked for.
        private static readonly List<string> s_Areas = new List<string> { "Walkable", "Not Walkable", "Jump" };

        public static int pathfindingIterationsPerFrame
        {
            get { return s_PathfindingIterationsPerFrame; }
            set { s_PathfindingIterationsPerFrame = value; }
        }

        public static int GetAreaFromName(string areaName)
        {
            int index = s_Areas.IndexOf(areaName);
            if (index >= 0)
                return index;
            if (s_Areas.Count >= 32)
                return -1;
            s_Areas.Add(areaName);
            return s_Areas.Count - 1;
        }

        /// <summary>The nearest point on the nav mesh is the point itself.</summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit(sourcePosition, 0f, areaMask, true);
            return true;
        }

        /// <summary>Nothing blocks a straight line on the nav mesh: false, with the hit at the target.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit(targetPosition, (targetPosition - sourcePosition).magnitude, areaMask, false);
            return false;
        }

        /// <summary>The path is the straight segment from source to target, complete.</summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.Set(new Vector3[] { sourcePosition, targetPosition }, NavMeshPathStatus.PathComplete);
            return true;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        [SerializeField] private NavMeshObstacleShape m_Shape = NavMeshObstacleShape.Box;
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;
        [SerializeField] private bool m_Carving;
        [SerializeField] private bool m_CarveOnlyStationary = true;
        [SerializeField] private float m_CarvingMoveThreshold = 0.1f;

        public NavMeshObstacleShape shape { get { return m_Shape; } set { m_Shape = value; } }

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }

        /// <summary>One extent serves both shapes: the capsule's radius is half its width and its height is size.y.</summary>
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        public float radius
        {
            get { return Mathf.Max(m_Size.x, m_Size.z) * 0.5f; }
            set { m_Size = new Vector3(value * 2f, m_Size.y, value * 2f); }
        }

        public float height
        {
            get { return m_Size.y; }
            set { m_Size = new Vector3(m_Size.x, value, m_Size.z); }
        }

        public bool carving { get { return m_Carving; } set { m_Carving = value; } }

        public bool carveOnlyStationary { get { return m_CarveOnlyStationary; } set { m_CarveOnlyStationary = value; } }

        public float carvingMoveThreshold { get { return m_CarvingMoveThreshold; } set { m_CarvingMoveThreshold = value; } }
    }
}
