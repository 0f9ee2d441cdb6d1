/*
 * Ground-bound CharacterMover that keeps its NavMeshAgent on the ground NavMesh. On enable the
 * body is dropped to the ground point. On each SubUpdate, the agent's base offset and height are
 * reset from the ground NavMesh offset at the current position, and while idle the body turns in
 * 2D. Saving writes only the enabled state and the final destination, and OnLoadFinished computes
 * a path to that destination again after load.
 */
using UnityEngine;
using UnityEngine.AI;

public class GroundCharacterMover : CharacterMover
{
    // Fields
    private float defaultHeight;

    public override Vector3 destination
    {
        get
        {
            return navAgent.destination;
        }
    }

    public override bool isAtDestination
    {
        get
        {
            // At destination means there is no path, nothing is pending and the agent is on the
            // NavMesh; an agent off the mesh never counts as arrived.
            return !navAgent.hasPath && !navAgent.pathPending && navAgent.isOnNavMesh;
        }
    }

    public override float remainingDistance
    {
        get
        {
            return UnitLocator.Distance(transform.position, destination);
        }
    }

    public override bool isMovingToDestination
    {
        get
        {
            return hasPath;
        }
    }

    protected override void Awake()
    {
        // The awaked flag stops setup from running twice. The updater group is static and shared
        // by all ground movers, and the first one creates it.
        if (awaked)
        {
            return;
        }
        if (_UpdaterGroup == null)
        {
            _UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<GroundCharacterMover>();
        }
        _UpdaterElementState = _UpdaterGroup.CreateElementState(this);
        base.Awake();
        // Captured once, before UpdateNavMeshAgent starts changing the agent height.
        defaultHeight = navAgent.height;
    }

    protected override void OnEnable()
    {
        transform.position = navigationManager.GetGroundPoint(terrainSamplingType, transform.position);

        UpdateNavMeshAgent(0, hasPath);

        base.OnEnable();
    }

    public override Vector3 GetNavMeshPoint(Vector3 position)
    {
        return navigationManager.GetGroundNavMeshPoint(position);
    }

    public override void SetLand(bool land)
    {
    }

    protected override void SubUpdate(float deltaTime, bool hasPath)
    {
        UpdateNavMeshAgent(deltaTime, hasPath);
    }

    protected override void OnDestinationChanged()
    {
    }

    void UpdateNavMeshAgent(float deltaTime, bool hasPath)
    {
        var avoidPosition = transform.position;
        // Negated ground offset: an offset of -0.5 gives baseOffset 0.5 and, with a default height
        // of 2, an agent height of 2.5, so the height grows by the same amount as the offset.
        var navAgentBaseOffset = -navigationManager.GetGroundNavMeshPointYOffset(terrainSamplingType, avoidPosition);
        // Set NavMeshAgent height and offset so feet are on ground
        navAgent.baseOffset = navAgentBaseOffset;
        navAgent.height = navAgentBaseOffset + defaultHeight;
        // Rotation is updated only when idle with no path pending.
        if (!hasPath)
        {
            if(!pathPending)
            {
                UpdateRotation2D(deltaTime, avoidPosition);
            }
        }
    }

    protected override void SaveGameInternal(ISaveLoadContext ctx)
    {
        // Fields are written in the order LoadGameInternal reads them; the destination is written
        // only when has_finalDestination is true.
        ctx.Custom("enabled", enabled);
        if (enabled)
        {
            ctx.Custom("has_finalDestination", finalDestination != null);
            if (finalDestination != null)
            {
                ctx.Custom("finalDestination", finalDestination.Value);
            }
        }
    }

    protected override void LoadGameInternal(ISaveLoadContext ctx)
    {
        enabled = (bool) ctx.Custom("enabled");
        if (enabled)
        {
            if ((bool) ctx.Custom("has_finalDestination"))
            {
                _destination_Save = (Vector3)ctx.Custom("finalDestination");
                finalDestination = _destination_Save;
            }
        }
    }

    public override void OnLoadFinished()
    {
        base.OnLoadFinished();
        if (enabled)
        {
            // If no path can be computed to the saved destination, it is handed to the agent
            // directly.
            if (finalDestination != null && !CalculateAndSetPath(_destination_Save, true))
            {
                navAgent.destination = _destination_Save;
            }
        }
    }

    private Vector3 _destination_Save;
    static Updater.IGroup <GroundCharacterMover> _UpdaterGroup;

}
