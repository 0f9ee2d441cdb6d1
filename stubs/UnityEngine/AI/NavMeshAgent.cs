// Stand-in for the Unity engine: NavMeshAgent (UnityEngine.AI). The agent keeps a position on the nav mesh (its
// transform's position less baseOffset) and each frame moves it straight toward its destination at its speed (no
// acceleration, no avoidance); with updatePosition/updateRotation it carries its transform along.
namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        // Below this distance the destination counts as reached.
        private const float Arrived = 0.01f;

        [SerializeField] private float m_Speed = 3.5f;
        [SerializeField] private float m_AngularSpeed = 120f;
        [SerializeField] private float m_Acceleration = 8f;
        [SerializeField] private float m_StoppingDistance;
        [SerializeField] private float m_Radius = 0.5f;
        [SerializeField] private float m_Height = 2f;
        [SerializeField] private float m_BaseOffset;
        [SerializeField] private int m_AvoidancePriority = 50;
        [SerializeField] private int m_AreaMask = NavMesh.AllAreas;
        [SerializeField] private bool m_AutoBraking = true;
        [SerializeField] private ObstacleAvoidanceType m_ObstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
        private bool m_UpdatePosition = true;
        private bool m_UpdateRotation = true;

        private bool m_Placed;
        private Vector3 m_Position;         // on the nav mesh
        private Vector3 m_Written;          // the transform position last written or read
        private bool m_HasPath;
        private bool m_Stopped;
        private Vector3 m_Destination;
        private Vector3 m_Velocity;
        private NavMeshPathStatus m_PathStatus = NavMeshPathStatus.PathComplete;

        public float speed { get { return m_Speed; } set { m_Speed = value; } }

        public float angularSpeed { get { return m_AngularSpeed; } set { m_AngularSpeed = value; } }

        /// <summary>
        /// Acceleration, radius, height, avoidance priority, area mask, auto braking and obstacle
        /// avoidance type are only stored. Update never reads them, while Unity's agent uses them
        /// for steering and path finding.
        /// </summary>
        public float acceleration { get { return m_Acceleration; } set { m_Acceleration = value; } }

        public float stoppingDistance { get { return m_StoppingDistance; } set { m_StoppingDistance = value; } }

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        public float height { get { return m_Height; } set { m_Height = value; } }

        public int avoidancePriority { get { return m_AvoidancePriority; } set { m_AvoidancePriority = value; } }

        public int areaMask { get { return m_AreaMask; } set { m_AreaMask = value; } }

        public bool autoBraking { get { return m_AutoBraking; } set { m_AutoBraking = value; } }

        public ObstacleAvoidanceType obstacleAvoidanceType { get { return m_ObstacleAvoidanceType; } set { m_ObstacleAvoidanceType = value; } }

        public float baseOffset
        {
            get { return m_BaseOffset; }
            set
            {
                Sync();
                m_BaseOffset = value;
                WriteTransform();
            }
        }

        public bool updatePosition { get { return m_UpdatePosition; } set { m_UpdatePosition = value; } }

        public bool updateRotation { get { return m_UpdateRotation; } set { m_UpdateRotation = value; } }

        /// <summary>Every point is on the nav mesh, so an active agent always is.</summary>
        public bool isOnNavMesh { get { return isActiveAndEnabled; } }

        /// <summary>Paths are straight segments, found at once.</summary>
        public bool pathPending { get { return false; } }

        public bool isPathStale { get { return false; } }

        public bool hasPath { get { return m_HasPath; } }

        public bool isStopped { get { return m_Stopped; } set { m_Stopped = value; } }

        public NavMeshPathStatus pathStatus { get { return m_PathStatus; } }

        public Vector3 destination
        {
            get { return m_Destination; }
            set { SetDestination(value); }
        }

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }

        /// <summary>The simulated position on the nav mesh (the transform follows it when updatePosition).</summary>
        public Vector3 nextPosition
        {
            get
            {
                Sync();
                return m_Position;
            }
            set
            {
                Sync();
                m_Position = value;
                WriteTransform();
            }
        }

        public float remainingDistance
        {
            get
            {
                Sync();
                return m_HasPath ? (m_Destination - m_Position).magnitude : 0f;
            }
        }

        /// <summary>The current path: the straight segment from the agent to its destination.</summary>
        public NavMeshPath path
        {
            get
            {
                Sync();
                NavMeshPath p = new NavMeshPath();
                if (m_HasPath)
                    p.Set(new Vector3[] { m_Position, m_Destination }, m_PathStatus);
                return p;
            }
            set
            {
                Vector3[] corners = value.Corners;
                if (corners.Length == 0 || !isOnNavMesh)
                    return;
                Sync();
                // Only the last corner is used, and the agent walks straight to it; Unity's agent
                // follows every corner of the assigned path.
                m_Destination = corners[corners.Length - 1];
                m_PathStatus = value.status;
                m_HasPath = true;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            if (!isOnNavMesh)
            {
                Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
                return false;
            }
            Sync();
            // The target is kept exactly as given; Unity's agent moves the destination to the
            // nearest point it can reach on the nav mesh.
            m_Destination = target;
            m_PathStatus = NavMeshPathStatus.PathComplete;
            m_HasPath = true;
            return true;
        }

        public void Stop()
        {
            m_Stopped = true;
            m_Velocity = Vector3.zero;
        }

        public void Resume()
        {
            m_Stopped = false;
        }

        public void ResetPath()
        {
            m_HasPath = false;
            m_Velocity = Vector3.zero;
        }

        /// <summary>Puts the agent at a position at once; the path is cleared.</summary>
        public bool Warp(Vector3 newPosition)
        {
            m_Position = newPosition;
            m_Placed = true;
            m_HasPath = false;
            m_Velocity = Vector3.zero;
            WriteTransform();
            // Always succeeds here; Unity's Warp returns false when no nav mesh lies near
            // newPosition.
            return true;
        }

        /// <summary>Moves the agent by an offset, keeping its path.</summary>
        public void Move(Vector3 offset)
        {
            Sync();
            // The offset is applied as given; Unity's agent keeps the result on the nav mesh.
            m_Position += offset;
            WriteTransform();
        }

        private void OnEnable()
        {
            Place();
            m_HasPath = false;
        }

        private void OnDisable()
        {
            m_Placed = false;
            m_HasPath = false;
            m_Velocity = Vector3.zero;
        }

        private void Update()
        {
            if (!isOnNavMesh)
                return;
            Sync();
            if (!m_HasPath || m_Stopped)
            {
                m_Velocity = Vector3.zero;
                return;
            }
            Vector3 toGo = m_Destination - m_Position;
            float distance = toGo.magnitude;
            if (distance <= Mathf.Max(m_StoppingDistance, Arrived))
            {
                if (distance <= Arrived)
                    m_Position = m_Destination;
                // Arrived: the path ends, as the game's arrival checks (no path, none pending) expect.
                m_HasPath = false;
                m_Velocity = Vector3.zero;
                WriteTransform();
                return;
            }
            float dt = Time.deltaTime;
            float step = Mathf.Min(m_Speed * dt, distance);
            Vector3 direction = toGo / distance;
            m_Position += direction * step;
            m_Velocity = dt > 0f ? direction * (step / dt) : Vector3.zero;
            WriteTransform();
            Vector3 flat = new Vector3(direction.x, 0f, direction.z);
            if (m_UpdateRotation && flat.sqrMagnitude > 1e-8f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), m_AngularSpeed * dt);
        }

        private void Place()
        {
            m_Position = transform.position - Vector3.up * m_BaseOffset;
            m_Written = transform.position;
            m_Placed = true;
        }

        /// <summary>Takes up a move of the transform made by others (when the transform follows the agent).</summary>
        private void Sync()
        {
            if (!m_Placed)
                Place();
            else if (m_UpdatePosition && transform.position != m_Written)
                Place();
        }

        private void WriteTransform()
        {
            if (!m_Placed || !m_UpdatePosition || !isActiveAndEnabled)
                return;
            transform.position = m_Position + Vector3.up * m_BaseOffset;
            m_Written = transform.position;
        }
    }
}
