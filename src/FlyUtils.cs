/*
 * Static helpers for movers that switch between flying and grounded navigation on Unity's NavMesh.
 * Obstacle helpers turn an agent's air NavMeshObstacle and a root of ground obstacles on or off
 * while the agent is disabled. They then stretch, scale and place those obstacles from heights
 * that NavigationManager samples at the mover's position. Motion helpers snap X and Z straight to
 * a target and ease Y with a vertical speed the caller keeps between frames, and they turn the
 * body while the nav agent's own transform is held at identity local rotation. GetFlyingPoint
 * needs a GetFlyingPointData made by CreateFlyingPointData and samples one direction per call,
 * while PlacementObstacleCast sorts sphere-cast hits into movers, land destinations and other
 * obstacles.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;

public static class FlyUtils
{
    /// <summary>
    /// Per-mover state for GetFlyingPoint, carried between calls: queryStep is the next index into
    /// the sample directions, queryStepLimit is where it wraps (it must be 1 to 14, or the modulo
    /// or array index fails), queryMaxHeight is the highest sample in the running cycle and height
    /// is the value returned.
    /// </summary>
    public class GetFlyingPointData
    {
        public int queryStep;
        public int queryStepLimit;
        public float queryRadius = 1f;
        public float queryMaxHeight = float.NegativeInfinity;
        public float height = float.NegativeInfinity;
    }

    #region Members

    /// <summary>
    /// Fourteen offsets in two halves of seven, each half starting with a zero offset that samples
    /// the position itself. The first half has six horizontal directions 60 degrees apart, and the
    /// second has six more shifted by 30 degrees. Small query radii use only the first half.
    /// </summary>
    private static readonly Vector3[] GetFlyingPointSampleDirections = new Vector3[] {
        Vector3.zero,
        Quaternion.AngleAxis(  0, Vector3.up) * Vector3.forward,
        Quaternion.AngleAxis(180, Vector3.up) * Vector3.forward,
        Quaternion.AngleAxis( 60, Vector3.up) * Vector3.forward,
        Quaternion.AngleAxis(240, Vector3.up) * Vector3.forward,
        Quaternion.AngleAxis(120, Vector3.up) * Vector3.forward,
        Quaternion.AngleAxis(300, Vector3.up) * Vector3.forward,
        Vector3.zero,
        Quaternion.AngleAxis( 30, Vector3.up) * Vector3.forward,
        Quaternion.AngleAxis(210, Vector3.up) * Vector3.forward,
        Quaternion.AngleAxis( 90, Vector3.up) * Vector3.forward,
        Quaternion.AngleAxis(270, Vector3.up) * Vector3.forward,
        Quaternion.AngleAxis(150, Vector3.up) * Vector3.forward,
        Quaternion.AngleAxis(330, Vector3.up) * Vector3.forward,
    };

    /// <summary>
    /// Turns on carving for every NavMeshObstacle under the root, then deactivates the root so the
    /// obstacles start off. SetGroundNavObstaclesEnabled later reactivates it, and the root's
    /// activeSelf is what AreGroundNavObstaclesEnabled reports.
    /// </summary>
    public static void InitGroundNavObstacles(Transform groundNavObstaclesRoot, Object ctx = null)
    {
        var navMeshObstacles = groundNavObstaclesRoot.GetComponentsInChildren<NavMeshObstacle>();
        foreach(var navMeshObstacle in navMeshObstacles)
        {
            navMeshObstacle.carving = true;
        }
        groundNavObstaclesRoot.gameObject.SetActive(false);
    }
    
    // 需要保证navObstacle.enabled = false
    public static void InitAirNavObstacle(NavMeshObstacle navObstacle, out Vector3 navObstacleDefaultSize, out Vector3 navObstacleDefaultCenter)
    {
        // The minimum obstacle height is the diameter, e.g. radius 0.5 gives 1.
        var minHeight = navObstacle.radius * 2;
        var navObstacleSize = navObstacle.size;
        if (navObstacleSize.y < minHeight)
        {
            navObstacle.height = minHeight;
            navObstacle.size.Set(navObstacle.size.x, minHeight, navObstacle.size.z);
        }
        // The outputs are read here and become the base that StretchNavObstacle grows from and
        // UnstretchNavObstacle restores.
        navObstacleDefaultSize = navObstacle.size;
        navObstacleDefaultCenter = navObstacle.center;
    }

    public static void SetNavAgentEnabled(NavMeshAgent navAgent, NavMeshObstacle airNavObstacle, bool navAgentEnabled)
    {
        SetNavAgentEnabled(navAgent, airNavObstacle, null, navAgentEnabled);
    }

    public static void SetNavAgentEnabled(NavMeshAgent navAgent, NavMeshObstacle airNavObstacle, Transform groundNavObstaclesRoot, bool navAgentEnabled)
    {
        // Nothing happens when the agent is already in the requested state; an enabled agent is
        // stopped before it is disabled.
        if (navAgentEnabled != navAgent.enabled)
        {
            if (navAgent.enabled)
            {
                navAgent.Stop();
            }

            navAgent.enabled = navAgentEnabled;
        }
    }

    public static void SetAirNavObstacleEnabled(NavMeshAgent navAgent, NavMeshObstacle airNavObstacle, bool navObstacleEnabled)
    {
        if (airNavObstacle.enabled != navObstacleEnabled)
        {
            // The obstacle changes only while the agent is disabled; with the agent enabled the
            // call does nothing, so callers disable the agent first through SetNavAgentEnabled.
            if (!navAgent.enabled)
            {
                airNavObstacle.enabled = navObstacleEnabled;
            }
        }
    }

    public static bool AreGroundNavObstaclesEnabled(Transform groundNavObstaclesRoot)
    {
        return groundNavObstaclesRoot.gameObject.activeSelf;
    }

    public static void SetGroundNavObstaclesEnabled(NavMeshAgent navAgent, Transform groundNavObstaclesRoot, bool navObstaclesEnabled)
    {
        // A null root, or a root already in the requested state, is skipped; like the air
        // obstacle, the root is toggled only while the agent is disabled.
        if (groundNavObstaclesRoot != null && AreGroundNavObstaclesEnabled(groundNavObstaclesRoot) != navObstaclesEnabled)
        {
            if (!navAgent.enabled)
            {
                if(groundNavObstaclesRoot != null)
                    groundNavObstaclesRoot.gameObject.SetActive(navObstaclesEnabled);
            }
        }
    }

    /// <summary>
    /// How far the flying NavMesh sits above the ground, minus the configured fly height. E.g.
    /// flying NavMesh at Y 30, ground at 5 and fly height 20 give 30 - 5 - 20 = 5. The result is
    /// negative when the gap is smaller than the fly height.
    /// </summary>
    public static float GetDeltaHeightForNavObstacle(NavigationManager navigationManager, NavigationManager.SamplingType samplingType, Vector3 position)
    {
        var flyingNavMeshPointY = navigationManager.GetFlyingNavMeshPointY(position);
        var groundPointY = navigationManager.GetGroundPointY(samplingType, position);
        var deltaHeight = flyingNavMeshPointY - groundPointY;
        var flyHeight = navigationManager.GetFlyHeight();
        return deltaHeight - flyHeight;
    }

    public static void StretchNavObstacle(NavigationManager navigationManager, NavigationManager.SamplingType samplingType, Vector3 position, NavMeshObstacle navObstacle, Vector3 navObstacleDefaultSize, Vector3 navObstacleDefaultCenter)
    {
        var deltaHeight = GetDeltaHeightForNavObstacle(navigationManager, samplingType, position);
        // Size Y grows by the delta while center Y moves by half of it, so the bottom face stays
        // put and only the top rises. With default size Y 2, center Y 0 and delta 5, the box spans
        // -1..1 before and -1..6 after.
        navObstacle.size = new Vector3(
            navObstacleDefaultSize.x,
            navObstacleDefaultSize.y + deltaHeight,
            navObstacleDefaultSize.z
        );
        navObstacle.center = new Vector3(
            navObstacleDefaultCenter.x,
            navObstacleDefaultCenter.y + deltaHeight/2,
            navObstacleDefaultCenter.z
        );
    }

    /// <summary>
    /// Puts back the values captured by InitAirNavObstacle, undoing any stretch.
    /// </summary>
    public static void UnstretchNavObstacle(NavMeshObstacle navObstacle, Vector3 navObstacleDefaultSize, Vector3 navObstacleDefaultCenter)
    {
        navObstacle.size = navObstacleDefaultSize;
        navObstacle.center = navObstacleDefaultCenter;
    }

    public static void MoveNavAgentToFlyPlane(NavigationManager navigationManager, NavMeshAgent navAgent)
    {
        // The offset is the gap between the transform and the flying NavMesh below it, so the
        // agent follows the flying mesh while the body keeps its height; e.g. transform Y 25 over
        // mesh Y 20 gives baseOffset 5.
        navAgent.baseOffset = navAgent.transform.position.y - navigationManager.GetFlyingNavMeshPointY(navAgent.transform.position);
    }

    public static void MoveGroundNavObstaclesToGroundPlane(NavigationManager navigationManager, NavigationManager.SamplingType samplingType, Vector3 position, Transform groundNavObstaclesRoot, float radius, float groundedScale, out bool scaled)
    {
        // scaled is true when a sphere of radius plus NavMeshMaxEdge around the point hits
        // anything other than movers or move destinations, as decided by NavMeshEdgeDetectionCast.
        scaled = NavMeshEdgeDetectionCast(navigationManager, samplingType, position, radius + navigationManager.NavMeshMaxEdge);
        if (groundNavObstaclesRoot != null)
        {
            // Only X and Z shrink, to groundedScale. When nothing is hit, the scale is left as it
            // was, and only MoveGroundNavObstaclesToDefaultPosition puts it back to one.
            if (scaled)
            {
                groundNavObstaclesRoot.localScale = new Vector3(groundedScale, 1f, groundedScale);
            }
        }

        if (groundNavObstaclesRoot != null)
        {
            // The root's local Y is set to the ground NavMesh offset that NavigationManager
            // reports for this point, whether or not it was scaled.
            var offset = navigationManager.GetGroundNavMeshPointYOffset(samplingType, position);
            var localPosition = new Vector3(0, offset, 0);
            groundNavObstaclesRoot.localPosition = localPosition;
        }
    }

    /// <summary>
    /// Takes the smaller of two margins left after the agent radius, then keeps the part beyond
    /// NavMeshMaxEdge as a fraction of it. E.g. radius 10, agent radius 1, max edge 2: extent1 = 10
    /// - 1.415 = 8.585, extent2 = 9.24 - 1 = 8.24, extent 8.24, scale = 6.24 / 8.24 ≈ 0.757.
    /// </summary>
    public static float GetGroundNavObstaclesGroundedScale(NavigationManager navigationManager, float radius)
    {
        var offMeshLinkMaxExtent = 1.415f * navigationManager.navMeshAgentRadius;
        var extent1 = radius - offMeshLinkMaxExtent;

        var offMeshLinkMaxDescaleFactor = 0.924f;
        var extent2 = (offMeshLinkMaxDescaleFactor * radius) - navigationManager.navMeshAgentRadius;

        var extent = Mathf.Min(extent1, extent2);

        float scale;
        // An extent at or below the max edge, including a negative one for small radii, gives
        // scale 0 instead of a negative value or a division by zero.
        if (extent > navigationManager.NavMeshMaxEdge)
        {
            scale = (extent - navigationManager.NavMeshMaxEdge) / extent;
        }
        else
        {
            scale = 0;
        }
        return scale;
    }

    /// <summary>
    /// Returns true at the first hit that is neither a rigidbody carrying an IMover nor a
    /// rigidbody-less collider carrying a MoveDestination; no hits, or only such hits, give false.
    /// IMover is looked up on the rigidbody's object, MoveDestination on the collider's.
    /// </summary>
    public static bool NavMeshEdgeDetectionCast(NavigationManager navigationManager, NavigationManager.SamplingType samplingType, Vector3 position, float radius)
    {
        var hits = navigationManager.FlyingToGroundPointSphereCast(samplingType, position, radius);
        foreach (var hit in hits)
        {
            if (hit.rigidbody != null)
            {
                var avoidanceMover = hit.rigidbody.gameObject.GetComponent<IMover>();
                if (avoidanceMover == null)
                {
                    return true;
                }
            }
            else
            {
                var moveDestination = hit.collider.gameObject.GetComponent<MoveDestination>();
                if (moveDestination == null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Resets the scale and local position set by MoveGroundNavObstaclesToGroundPlane; a null root
    /// is ignored.
    /// </summary>
    public static void MoveGroundNavObstaclesToDefaultPosition(Transform groundNavObstaclesRoot)
    {
        if (groundNavObstaclesRoot != null)
        {
            groundNavObstaclesRoot.localScale = Vector3.one;
        }
        if (groundNavObstaclesRoot != null)
        {
            groundNavObstaclesRoot.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// X and Z jump to the target at once and only Y is eased. currentSpeed is a vertical speed the
    /// caller carries between frames, and it is reset to 0 once Y matches exactly.
    /// </summary>
    public static void MoveGameObjectToPositionInterpolateY(ref Vector3 transformPosition, Vector3 targetPosition,
        float maxSpeed, float maxAcceleration, ref float currentSpeed, float forceUp = 0.3f, float forceDown = 0.1f)
    {
        var transformPositionXZ = transformPosition;
        transformPositionXZ.x = targetPosition.x;
        transformPositionXZ.z = targetPosition.z;

        if (targetPosition.y != transformPosition.y)
        {
            // Calculate the target speed.
            var deltaToTarget = targetPosition.y - transformPosition.y;
            var absoluteDeltaToTarget = Mathf.Abs(deltaToTarget);
            // Caps the speed at the value from which maxAcceleration can still stop within the
            // remaining distance (v² = 2ad): acceleration 2 and distance 4 allow 4, and maxSpeed 3
            // then caps it at 3.
            var absoluteTargetSpeedForKinematic = Mathf.Min(maxSpeed, Mathf.Sqrt(2 * maxAcceleration * absoluteDeltaToTarget));
            var targetSpeed = Mathf.Sign(deltaToTarget) * absoluteTargetSpeedForKinematic;

            // Adjust "current speed" toward target speed.
            var previousSpeed = currentSpeed;
            // Speed changes by at most maxAcceleration per second, so it eases in and out instead
            // of jumping.
            currentSpeed = Mathf.MoveTowards(currentSpeed, targetSpeed, maxAcceleration * Time.deltaTime);

            // The "delta y" is calculated from the trapezoid area.
            var deltaY = ((previousSpeed + currentSpeed) / 2) * Time.deltaTime;

            // General speed adjustment function.
            if (deltaY < maxSpeed)
            {
                // When deltaY is below maxSpeed, it is nudged toward the full remaining gap by
                // maxSpeed times forceUp (rising) or forceDown (falling) per second. E.g. dt 0.1,
                // speed 0 toward 3, acceleration 2: speed becomes 0.2, deltaY 0.01, then forceUp
                // 0.3 adds 3 * 0.3 * 0.1 = 0.09 for a step of 0.1.
                var fDeltaToTarget = deltaToTarget > 0 ? forceUp : forceDown;
                deltaY = Mathf.MoveTowards(deltaY, deltaToTarget, maxSpeed * fDeltaToTarget * Time.deltaTime);
            }
            transformPositionXZ.y += deltaY;
        }
        else
        {
            currentSpeed = 0;
        }
        transformPosition = transformPositionXZ;
    }

    /// <summary>
    /// Same easing as the ref overload, but written straight to transform.position.
    /// </summary>
    public static void MoveGameObjectToPositionInterpolateY(Transform transform, NavMeshAgent navAgent, Vector3 targetPosition,
        float maxSpeed, float maxAcceleration, ref float currentSpeed, float forceUp = 0.3f, float forceDown = 0.1f)
    {
        // calculate position in XZ plane, keep transform.position.y
        var transformPosition = transform.position;
        var transformPositionXZ = transformPosition;
        transformPositionXZ.x = targetPosition.x;
        transformPositionXZ.z = targetPosition.z;

        if (targetPosition.y != transformPosition.y)
        {
            // Calculate the target speed.
            var deltaToTarget = targetPosition.y - transformPosition.y;
            var absoluteDeltaToTarget = Mathf.Abs(deltaToTarget);
            var absoluteTargetSpeedForKinematic = Mathf.Min(maxSpeed, Mathf.Sqrt(2 * maxAcceleration * absoluteDeltaToTarget));
            var targetSpeed = Mathf.Sign(deltaToTarget) * absoluteTargetSpeedForKinematic;

            // Adjust "current speed" toward target speed.
            var previousSpeed = currentSpeed;
            currentSpeed = Mathf.MoveTowards(currentSpeed, targetSpeed, maxAcceleration * Time.deltaTime);

            // The "delta y" is calculated from the trapezoid area.
            var deltaY = ((previousSpeed + currentSpeed) / 2) * Time.deltaTime;

            // General speed adjustment function.
            if (deltaY < maxSpeed)
            {
                var fDeltaToTarget = deltaToTarget > 0 ? forceUp : forceDown;
                deltaY = Mathf.MoveTowards(deltaY, deltaToTarget, maxSpeed * fDeltaToTarget * Time.deltaTime);
            }
            transformPositionXZ.y += deltaY;
        }
        else
        {
            currentSpeed = 0;
        }
        transform.position = transformPositionXZ;
    }

    public static void RotateGameObjectToNavAgentRotation(Transform transform, NavMeshAgent navAgent)
    {
        // The body takes the agent's world rotation, then the agent's local rotation is cleared;
        // if the agent's transform is a child of transform, its world facing ends up unchanged.
        transform.rotation = navAgent.transform.rotation;
        navAgent.transform.localRotation = Quaternion.identity;
    }

    public static void RotateGameObjectToRotation(Transform transform, NavMeshAgent navAgent, Quaternion targetRotation,
        float rotationAngularSpeed, bool keepNavAgentRotation = true)
    {
        // The agent's world rotation is saved and restored so that turning the body does not turn
        // the agent with it.
        if (keepNavAgentRotation)
        {
            var rotation = navAgent.transform.rotation;
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationAngularSpeed * Time.deltaTime);
            navAgent.transform.rotation = rotation;
        }
        else
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, rotationAngularSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// Turns rotation toward target by at most maxAngle degrees per call, using only the horizontal
    /// direction. It returns false without changing rotation when the target is straight above or
    /// below position, or when the dot product with the goal rotation is within 0.0001 of 1.
    /// </summary>
    public static bool GetRotateTowardsUsingY(Vector3 position, ref Quaternion rotation, Vector3 target, float maxAngle)
    {
        target.x -= position.x;
        target.z -= position.z;
        target.y = 0;
        if (Mathf.Approximately(target.x, 0) && Mathf.Approximately(target.z, 0))
        {
            return false;
        }

        Quaternion targetRotation = Quaternion.LookRotation(target);
        if (Mathf.Abs(Quaternion.Dot(rotation, targetRotation)- 1) < 0.0001f)
        {
            return false;
        }
        rotation = Quaternion.RotateTowards(rotation, targetRotation, maxAngle);
        return true;
    }

    public static bool IsAtPosition(NavigationManager navigationManager, NavMeshAgent navAgent, Vector3 position, float distanceTolerance)
    {
        // Both the given position and the agent's position go through GetFlyingNavMeshPoint before
        // the distance is taken; a distance equal to the tolerance still counts as arrived.
        var distance = Vector3.Distance(navigationManager.GetFlyingNavMeshPoint(position), navigationManager.GetFlyingNavMeshPoint(navAgent.transform.position));
        return distance <= distanceTolerance;
    }

        /// <summary>
        /// Keeps only yaw, dropping pitch and roll, and steps it by rotationAngularSpeed degrees
        /// per second; MoveTowardsAngle takes the short way, e.g. 350 toward 10 passes through 0.
        /// If yaw already equals angle exactly, the rotation, tilt included, is left as is.
        /// </summary>
        public static void RotateTowardsY(Transform transform, float angle, float rotationAngularSpeed)
    {
        var eulerAngles = transform.rotation.eulerAngles;
        if (eulerAngles.y != angle)
        {
            var maxDegreesDelta = Time.deltaTime * rotationAngularSpeed;
            transform.rotation = Quaternion.Euler(0, Mathf.MoveTowardsAngle(eulerAngles.y, angle, maxDegreesDelta), 0);
        }
    }

    /// <summary>
    /// Drops pitch and roll at once and keeps the current yaw.
    /// </summary>
    public static void KeepRotationYUp(Transform transform)
    {
        var eulerAngles = transform.rotation.eulerAngles;
        transform.rotation = Quaternion.Euler(0, eulerAngles.y, 0);
    }

    public static void SetDockParent(Transform transform, Transform dock, NavMeshAgent navAgent)
    {
        // SetParent keeps the world pose, then the zero localPosition snaps the body onto the
        // dock's origin; the world rotation is left as it was.
        transform.SetParent(dock);
        transform.localPosition = Vector3.zero;
        
        // The avoidance gameObject vehicle should not be changed.
        // Clear agent.transform's localRotation, make rotation available at top level.
        navAgent.transform.localRotation = Quaternion.identity;
    }

    public static void SetFlyParent(Transform transform, Transform flyParent, NavMeshAgent navAgent)
    {
        // The world position is kept; only the rotation is flattened to upright.
        transform.SetParent(flyParent);

        // Set rotation so it stays upright.
        transform.rotation = GetYUpRotation(transform.rotation);

        // The avoidance gameObject vehicle should not be changed.
        // Clear agent.transform's localRotation, make rotation available at top level.
        navAgent.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// Keeps the heading of sourceRotation on the horizontal plane with Y up. A rotation facing
    /// straight up or down has no horizontal heading and falls back to world forward.
    /// </summary>
    public static Quaternion GetYUpRotation(Quaternion sourceRotation)
    {
        var forward = sourceRotation * Vector3.forward;
        forward = new Vector3(forward.x, 0, forward.z);
        //bug fix null rotation (height vector)
        if (forward.x == 0 && forward.z == 0){
            forward = Vector3.forward;
        }
        forward.Normalize();
        return Quaternion.LookRotation(forward, Vector3.up);
    }
    #endregion

    #region Methods

    /// <summary>
    /// The query radius grows with the mover's radius and speed. Radius 3 and speed 10 give 3 + 5 +
    /// 15 = 23, which is above 20, so all 14 directions are used; radius 1 and speed 2 give 9, so
    /// only the first 7 are used.
    /// </summary>
    public static GetFlyingPointData CreateFlyingPointData(float radius, float speed)
    {
        var gfd = new GetFlyingPointData();
        gfd.queryRadius = radius + 5 + speed * 1.5f;
        if (20 < gfd.queryRadius)
        {
            gfd.queryStepLimit = GetFlyingPointSampleDirections.Length;
        }
        else
        {
            gfd.queryStepLimit = GetFlyingPointSampleDirections.Length / 2;
        }
        return gfd;
    }

    public static Vector3 GetFlyingPoint(NavigationManager navigationManager, NavigationManager.SamplingType samplingType, GetFlyingPointData flyingPointData, Vector3 position)
    {
        // One sample per call: the step advances and wraps at queryStepLimit, so a full cycle
        // takes queryStepLimit calls.
        var direction = GetFlyingPointSampleDirections[flyingPointData.queryStep];
        flyingPointData.queryStep = (flyingPointData.queryStep + 1) % flyingPointData.queryStepLimit;
        
        var queryHeight = navigationManager.GetFlyingPointY(samplingType, position + (flyingPointData.queryRadius * direction));
        if (flyingPointData.queryMaxHeight < queryHeight)
        {
            flyingPointData.queryMaxHeight = queryHeight;
        }

        // The returned height rises as soon as a sample exceeds it, but falls only when a cycle
        // ends, and then to that cycle's highest sample; the running maximum is cleared afterward.
        // E.g. with 7 steps and height 10, a sample of 12 lifts it at once, but if all seven
        // samples are 8 the height stays 10 until the seventh call sets it to 8.
        var lastQueryStep = flyingPointData.queryStep == 0;
        if (lastQueryStep || flyingPointData.height < flyingPointData.queryMaxHeight)
        {
            flyingPointData.height = flyingPointData.queryMaxHeight;
            if (lastQueryStep)
            {
                flyingPointData.queryMaxHeight = float.NegativeInfinity;
            }
        }
        // Only Y is replaced; X and Z of position are returned as given.
        position.y = flyingPointData.height;
        return position;
    }

    public static bool IsDestinationInsideMovingBoundary(NavigationManager navigationManager, NavMeshAgent navAgent, Vector3 desiredDestination, out Vector3 destination)
    {
        // The point is dropped to the ground by terrain raycast and returned as destination
        // whether or not it lies inside.
        Vector3 groundPoint = navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, desiredDestination);
        Bounds movingBoundary = navigationManager.moverMovingBoundary;
        // Bounds is a struct, so this shrinks a local copy: the X and Z half-extents lose the
        // agent radius so the whole agent fits, and Y is unchanged.
        movingBoundary.extents -= new Vector3(navAgent.radius, 0f, navAgent.radius);
        bool result = movingBoundary.Contains(groundPoint);
        destination = groundPoint;
        return result;
    }

    public static SphereCollider CreatePlacementObstacle(NavigationManager navigationManager, Transform parent, float radius)
    {
        var go = new GameObject("Placement");
        // With worldPositionStays false, the new object sits at the parent's origin.
        go.transform.SetParent(parent, false);
        go.layer = navigationManager.placementObstacleLayer;
        var sc = go.AddComponent<SphereCollider>();
        // A trigger collider on the manager's placement obstacle layer.
        sc.isTrigger = true;
        sc.radius = radius;
        return sc;
    }

    /// <summary>
    /// Sorts the hits of a sphere cast at position into other movers, other movers' move
    /// destinations and anything else. Each flag and list is reset first, so they describe this
    /// cast only; lists may be null and are kept free of duplicates.
    /// </summary>
    public static void PlacementObstacleCast(NavigationManager navigationManager, NavigationManager.SamplingType samplingType, IMover mover, Vector3 position, float radius, bool ignoreFlyingMovers, out bool overObstacle, out bool overMover, out bool overLandDestination, IList<IMover> overMovers, IList<MoveDestination> overLandDestinations)
    {
        var hits = navigationManager.FlyingToGroundPointSphereCast(samplingType, position, radius);
        overObstacle = false;
        overMover = false;
        overLandDestination = false;
        if (overMovers != null)
        {
            overMovers.Clear();
        }
        if (overLandDestinations != null)
        {
            overLandDestinations.Clear();
        }

        foreach (var hit in hits)
        {
            if (hit.rigidbody != null)
            {
                var avoidanceMover = hit.rigidbody.gameObject.GetComponent<IMover>();
                if (avoidanceMover != null)
                {
					// The calling mover's own body is ignored; with ignoreFlyingMovers set, only
					// movers that report being on the ground count.
					if(avoidanceMover != mover)
					{	
						if (!ignoreFlyingMovers || (ignoreFlyingMovers && avoidanceMover.IsOnGround()))
	                    {
	                        if (overMovers != null && !overMovers.Contains(avoidanceMover))
	                        {
	                            overMovers.Add(avoidanceMover);
	                        }
	                        overMover = true;
	                        overObstacle = true;
	                    }
					}
                }
                else
                {
                    // A rigidbody without an IMover counts as a plain obstacle.
                    overObstacle = true;
                }
            }
            else
            {
                var moveDestination = hit.collider.gameObject.GetComponent<MoveDestination>();
                if (moveDestination != null)
                {
                    // The mover's own destination marker is ignored; any other marker sets
                    // overLandDestination and overObstacle.
                    if (moveDestination.mover != mover)
                    {
                        if (overLandDestinations != null && !overLandDestinations.Contains(moveDestination))
                        {
                            overLandDestinations.Add(moveDestination);
                        }
                        overLandDestination = true;
                        overObstacle = true;
                    }
                }
                else
                {
                    // Any other collider is a plain obstacle.
                    overObstacle = true;
                }
            }
        }
    }
    #endregion
}
