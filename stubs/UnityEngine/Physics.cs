// Stand-in for the Unity engine: Physics queries (ray and sphere casts, overlap tests) against the enabled colliders
// of active objects, with layer masks and trigger filtering; Physics.Simulate, run each fixed step, moves the bodies
// that were given a velocity and sends OnTriggerEnter/Stay/Exit from overlap tests between layers that collide (the
// layer collision matrix: IgnoreLayerCollision).
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum QueryTriggerInteraction
    {
        UseGlobal = 0,
        Ignore = 1,
        Collide = 2
    }

    /// <summary>
    /// Only point, normal, distance, collider, rigidbody and transform are carried here, while
    /// Unity's RaycastHit also has members such as barycentricCoordinate, triangleIndex and
    /// textureCoord.
    /// </summary>
    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }

        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }

        public float distance { get { return m_Distance; } set { m_Distance = value; } }

        public Collider collider { get { return m_Collider; } }

        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }

        /// <summary>The body's transform when the collider has one, else the collider's.</summary>
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null)
                    return body.transform;
                return m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        // Every collider and body made (AddComponent and Instantiate run their constructors); destroyed ones drop out.
        private static readonly List<Collider> s_Colliders = new List<Collider>();
        private static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();

        static Physics()
        {
            Engine.FixedStep += () =>
            {
                if (s_AutoSimulation)
                    Simulate(Time.fixedDeltaTime);
            };
            Engine.OnReset += () =>
            {
                s_Colliders.Clear();
                s_Bodies.Clear();
                s_Contacts.Clear();
                System.Array.Clear(s_IgnoredLayers, 0, s_IgnoredLayers.Length);
                s_Gravity = new Vector3(0f, -9.81f, 0f);
                s_QueriesHitTriggers = true;
                s_AutoSimulation = true;
            };
        }

        internal static void Register(Collider collider)
        {
            s_Colliders.Add(collider);
        }

        internal static void Register(Rigidbody body)
        {
            s_Bodies.Add(body);
        }

        private static Vector3 s_Gravity = new Vector3(0f, -9.81f, 0f);
        private static bool s_QueriesHitTriggers = true;
        private static bool s_AutoSimulation = true;

        // The layer collision matrix: bit j of entry i set when layers i and j ignore each other.
        private static readonly int[] s_IgnoredLayers = new int[32];

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore)
            {
                s_IgnoredLayers[layer1] |= 1 << layer2;
                s_IgnoredLayers[layer2] |= 1 << layer1;
            }
            else
            {
                s_IgnoredLayers[layer1] &= ~(1 << layer2);
                s_IgnoredLayers[layer2] &= ~(1 << layer1);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return (s_IgnoredLayers[layer1] & (1 << layer2)) != 0;
        }

        public static Vector3 gravity { get { return s_Gravity; } set { s_Gravity = value; } }

        public static bool queriesHitTriggers { get { return s_QueriesHitTriggers; } set { s_QueriesHitTriggers = value; } }

        /// <summary>When true the frame loop calls Simulate once each fixed step.</summary>
        public static bool autoSimulation { get { return s_AutoSimulation; } set { s_AutoSimulation = value; } }

        // ---------------------------------------------------------------- ray and sphere casts

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
                                   int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Nearest(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
                                   int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Nearest(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction, out hitInfo);
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
                                              QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return All(ray.origin, ray.direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity,
                                                 int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return All(origin, direction, radius, maxDistance, layerMask, queryTriggerInteraction);
        }

        private static bool Nearest(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
                                    QueryTriggerInteraction query, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            bool found = false;
            foreach (RaycastHit hit in Casts(origin, direction, radius, maxDistance, layerMask, query))
            {
                if (!found || hit.distance < hitInfo.distance)
                    hitInfo = hit;
                found = true;
            }
            return found;
        }

        private static RaycastHit[] All(Vector3 origin, Vector3 direction, float radius, float maxDistance, int layerMask,
                                        QueryTriggerInteraction query)
        {
            return new List<RaycastHit>(Casts(origin, direction, radius, maxDistance, layerMask, query)).ToArray();
        }

        private static IEnumerable<RaycastHit> Casts(Vector3 origin, Vector3 direction, float radius, float maxDistance,
                                                     int layerMask, QueryTriggerInteraction query)
        {
            if (direction.sqrMagnitude < 1e-12f)
                yield break;
            direction = direction.normalized;
            foreach (Collider c in Candidates(layerMask, query))
            {
                float distance;
                Vector3 normal;
                if (!c.Cast(origin, direction, maxDistance, radius, out distance, out normal))
                    continue;
                // A sphere cast that starts overlapping touches at distance 0, at its origin.
                Vector3 point = distance <= 0f ? origin : origin + direction * distance - normal * radius;
                yield return new RaycastHit(c, point, normal, distance);
            }
        }

        // ---------------------------------------------------------------- overlap tests

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
                                               QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlapping(PhysicsVolume.Round(position, position, radius), layerMask, queryTriggerInteraction).ToArray();
        }

        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers,
                                                QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            List<Collider> found = Overlapping(PhysicsVolume.Round(position, position, radius), layerMask, queryTriggerInteraction);
            int n = Mathf.Min(found.Count, results.Length);
            found.CopyTo(0, results, 0, n);
            return n;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers,
                                       QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlapping(PhysicsVolume.Round(position, position, radius), layerMask, queryTriggerInteraction).Count > 0;
        }

        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers,
                                                QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlapping(PhysicsVolume.Round(point0, point1, radius), layerMask, queryTriggerInteraction).ToArray();
        }

        /// <summary>
        /// Here the orientation must always be passed, while Unity's OverlapBox defaults it to
        /// Quaternion.identity, so calls that leave it out do not compile against this stub.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask = AllLayers,
                                            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Overlapping(PhysicsVolume.Box(center, orientation, Collider.Abs(halfExtents)), layerMask, queryTriggerInteraction).ToArray();
        }

        private static List<Collider> Overlapping(PhysicsVolume query, int layerMask, QueryTriggerInteraction queryTrigger)
        {
            List<Collider> found = new List<Collider>();
            Bounds qb = query.Bounds();
            foreach (Collider c in Candidates(layerMask, queryTrigger))
            {
                if (c.bounds.Intersects(qb) && c.Overlaps(query))
                    found.Add(c);
            }
            return found;
        }

        /// <summary>The live colliders on the mask's layers, without triggers when the query ignores them.</summary>
        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            bool triggers = query == QueryTriggerInteraction.Collide
                         || (query == QueryTriggerInteraction.UseGlobal && s_QueriesHitTriggers);
            foreach (Collider c in LiveColliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger))
                    yield return c;
            }
        }

        private static List<Collider> LiveColliders()
        {
            s_Colliders.RemoveAll(c => c == null);
            return s_Colliders.FindAll(c => c.IsLive);
        }

        // ---------------------------------------------------------------- the fixed step

        /// <summary>A trigger collider and a collider it overlaps, compared by reference.</summary>
        private struct Contact
        {
            public Collider trigger, other;

            public Contact(Collider trigger, Collider other)
            {
                this.trigger = trigger;
                this.other = other;
            }
        }

        private sealed class ContactComparer : IEqualityComparer<Contact>
        {
            public bool Equals(Contact x, Contact y)
            {
                return ReferenceEquals(x.trigger, y.trigger) && ReferenceEquals(x.other, y.other);
            }

            public int GetHashCode(Contact c)
            {
                return RuntimeHelpers.GetHashCode(c.trigger) * 31 + RuntimeHelpers.GetHashCode(c.other);
            }
        }

        private static HashSet<Contact> s_Contacts = new HashSet<Contact>(new ContactComparer());

        /// <summary>
        /// One physics step: bodies given a velocity move (Rigidbody.Step), then each trigger collider is tested
        /// against the other colliders (at least one of the two needs a Rigidbody, and colliders of one body or on
        /// layers that ignore each other never touch, as in Unity) and OnTriggerEnter/Stay/Exit(Collider) go to both
        /// objects, and to the objects of their bodies. A collider that is disabled, deactivated or destroyed leaves
        /// without an exit, as in Unity.
        /// </summary>
        public static void Simulate(float step)
        {
            // This step only finds trigger pairs, so no OnCollisionEnter, OnCollisionStay or
            // OnCollisionExit is ever sent when two solid colliders meet, unlike Unity.
            s_Bodies.RemoveAll(b => b == null);
            foreach (Rigidbody body in s_Bodies.ToArray())
                body.Step(step);

            List<Collider> live = LiveColliders();
            Bounds[] bounds = new Bounds[live.Count];
            PhysicsVolume[] volumes = new PhysicsVolume[live.Count];
            bool[] convex = new bool[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                bounds[i] = live[i].bounds;
                convex[i] = live[i].GetVolume(out volumes[i]) && !(live[i] is TerrainCollider);
            }

            HashSet<Contact> now = new HashSet<Contact>(new ContactComparer());
            for (int i = 0; i < live.Count; i++)
            {
                Collider t = live[i];
                if (!t.isTrigger || !convex[i])
                    continue;
                Rigidbody tb = t.attachedRigidbody;
                for (int j = 0; j < live.Count; j++)
                {
                    Collider o = live[j];
                    // A pair of triggers is counted once, under the first of the two.
                    if (i == j || (o.isTrigger && j < i && convex[j]))
                        continue;
                    Rigidbody ob = o.attachedRigidbody;
                    if ((tb == null && ob == null) || (tb != null && ReferenceEquals(tb, ob))
                        || GetIgnoreLayerCollision(t.gameObject.layer, o.gameObject.layer))
                        continue;
                    if (bounds[i].Intersects(bounds[j]) && o.Overlaps(volumes[i]))
                        now.Add(new Contact(t, o));
                }
            }

            List<Contact> exits = new List<Contact>();
            foreach (Contact c in s_Contacts)
            {
                if (!now.Contains(c) && c.trigger.IsLive && c.other.IsLive)
                    exits.Add(c);
            }
            HashSet<Contact> before = s_Contacts;
            s_Contacts = now;
            foreach (Contact c in now)
                Send(c, before.Contains(c) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (Contact c in exits)
                Send(c, "OnTriggerExit");
        }

        private static void Send(Contact c, string message)
        {
            SendTo(c.trigger, c.other, message);
            SendTo(c.other, c.trigger, message);
        }

        private static void SendTo(Collider receiver, Collider other, string message)
        {
            if (!receiver.IsLive)
                return;
            GameObject go = receiver.gameObject;
            go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = receiver.attachedRigidbody;
            if (body != null && body.gameObject != go)
                body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
