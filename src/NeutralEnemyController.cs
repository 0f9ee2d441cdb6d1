/*
 * Moves one neutral enemy around a small ring of patrol points picked at random inside its zone.
 * The zone calls InternalUpdate each frame, which places the enemy, picks points, asks the mover
 * for paths and caches finished paths so later laps reuse them. While its model is pooled out, the
 * model controller disables this component, which pauses patrolling. RemoveFromGame switches it to
 * a walk toward the nearest hive spawner, and Update then destroys it.
 */
using UnityEngine;
using UnityEngine.AI;

[RequireComponent(typeof(GroundCharacterMover))]
public class NeutralEnemyController : MonoBehaviour
{
    [SerializeField]
    [Tooltip("Number of points the neutral enemy will 'patrol' between.")]
    private int _patrolPointCount = 2;
    [SerializeField]
    private NeutralEnemyModelController _ModelController = null;
    [SerializeField]
    private GroundCharacterMover _CharacterMover = null;
    [SerializeField]
    private GameObjectVisibilityToggler _VisibilityToggler = null;

    private NeutralEnemyZone _Zone;
    private bool _isSpawned;
    /// <summary>
    /// Sentinel marking a patrol point that isn't chosen yet.
    /// </summary>
    private Vector3 _nonExistentPoint = new Vector3(-1, -1, -1);
    private NavigationManager _NavigationManager;
    /// <summary>
    /// _PathArray[k] holds the path from patrol point k to point k+1, wrapping around.
    /// </summary>
    private NavMeshPath[] _PathArray;
    private Vector3[] _patrolPointArray;
    private float _distanceTolerance = 0.1f;
    /// <summary>
    /// Index of the patrol point currently being walked to.
    /// </summary>
    private int _nextPatrolPointIndex;
    /// <summary>
    /// True while the mover computes a path that should be cached once ready.
    /// </summary>
    private bool _pathBuilding;
    private bool _newStartingPoint;
    private bool _beingRemoved;

    private float _removeTimer;
    private Vector3 _removeDestionation;

    public void Init(NeutralEnemyZone Zone, NeutralEnemiesManager.NeutralEnemyModel ModelPrefab)
    {
        _Zone = Zone;
        _CharacterMover = GetComponent<GroundCharacterMover>();
        _NavigationManager = GameLogic.instance.navigationManager;
        _CharacterMover.Init(false, false, _NavigationManager, null, 0, 0, ModelPrefab.speed);
        _ModelController.Init(_CharacterMover, ModelPrefab.Model, this);
        _patrolPointArray = new Vector3[_patrolPointCount];
        _PathArray = new NavMeshPath[_patrolPointCount];
        for (int i = 0; i < _patrolPointArray.Length; i++)
        {
            _patrolPointArray[i] = _nonExistentPoint;
        }
        _nextPatrolPointIndex = 0;
    }

    /// <summary>
    /// An enemy being removed is destroyed as soon as this component is disabled, for example by
    /// its model controller.
    /// </summary>
    void OnDisable()
    {
        if (_beingRemoved)
        {
            Destroy(this.gameObject);
            return;
        }
    }

    void Update()
    {
        if (GameLogic.isLoadingSaving)
        {
            return;
        }
        if (_beingRemoved)
        {
            // For the first five seconds, re-issue the hive destination whenever the mover stops
            // elsewhere (y ignored); after that, destroy on arrival.
            if (_removeTimer > 5)
            {
                if (_CharacterMover.isAtDestination)
                {
                    Destroy(this.gameObject);
                    return;
                }
            }
            else
            {
                _removeTimer += Time.deltaTime;
                if (_CharacterMover.isAtDestination)
                {
                    var temp = _CharacterMover.destination;
                    temp.y = _removeDestionation.y;
                    if (temp != _removeDestionation)
                    {
                        _CharacterMover.SetDestination(_removeDestionation);
                    }
                }
            }
        }
    }

    public void InternalUpdate()
    {
        if (_beingRemoved) { return; }

        // Placement is retried on every call until a random point is found.
        if (!_isSpawned)
        {
            SetStartPosition();
            return;
        }
        // Patrolling runs only while the model controller keeps this component enabled.
        if (!enabled)
        {
            return;
        }
        if (_newStartingPoint)
        {
            var newDestination = RandomDestination();
            if (newDestination != this.transform.position) //the only way it can be is if it couldnt' find a suitable position
            {
                _patrolPointArray[_nextPatrolPointIndex] = newDestination;
                _pathBuilding = true;
                _CharacterMover.SetDestination(newDestination);
                _newStartingPoint = false;
            }
            else
            {
                return;
            }
        }
        // An invalid path, once computed or already set, drops both legs touching the next point
        // and forces a new point to be picked.
        if (_CharacterMover.pathStatus == NavMeshPathStatus.PathInvalid && (_CharacterMover.hasPath || !_CharacterMover.pathPending))
        {
            DeletePaths();
            return;
        }
        if (_pathBuilding && !_CharacterMover.pathPending)
        {
            _pathBuilding = false;
            // The new path is cached only if it starts within tolerance of the previous point, so
            // it is a real leg from point next-1 to point next.
            if (Vector3.Distance(_CharacterMover.path.corners[0], _patrolPointArray[Module(_nextPatrolPointIndex - 1, _patrolPointCount)]) > _distanceTolerance)
            {
                return;
            }
            _PathArray[Module(_nextPatrolPointIndex - 1, _patrolPointCount)] = _CharacterMover.path;
        }

        if (!_CharacterMover.pathPending && _CharacterMover.remainingDistance < _distanceTolerance)
        {
            // A cached leg from this point is reused. If the mover ends up with no path, the point
            // is skipped when already reached, and the legs are rebuilt.
            if (_PathArray[_nextPatrolPointIndex] != null)
            {
                _CharacterMover.path = _PathArray[_nextPatrolPointIndex];
                if (!_CharacterMover.hasPath)
                {
                    var temp = _patrolPointArray[_nextPatrolPointIndex];
                    temp.y = transform.position.y;
                    if (Vector3.Distance(temp, transform.position) < _distanceTolerance)
                    {
                        _nextPatrolPointIndex = Module(_nextPatrolPointIndex + 1, _patrolPointCount);
                    }
                    DeletePaths();
                    return;
                }

                _nextPatrolPointIndex = Module(_nextPatrolPointIndex + 1, _patrolPointCount);
            }
            else
            {
                // No cached leg: head for the following point if it is known and cache that path,
                // else pick a new point there. With two points, both legs are cached after the
                // first lap.
                if (_patrolPointArray[Module(_nextPatrolPointIndex + 1, _patrolPointCount)] != _nonExistentPoint)
                {
                    _nextPatrolPointIndex = Module(_nextPatrolPointIndex + 1, _patrolPointCount);
                    _CharacterMover.SetDestination(_patrolPointArray[_nextPatrolPointIndex]);
                    _pathBuilding = true;
                }
                else
                {
                    var newDestination = RandomDestination();
                    if (newDestination != this.transform.position)
                    {
                        _nextPatrolPointIndex = Module(_nextPatrolPointIndex + 1, _patrolPointCount);
                        _patrolPointArray[_nextPatrolPointIndex] = newDestination;
                        _pathBuilding = true;
                        _CharacterMover.SetDestination(newDestination);
                    }
                }
            }
        }
    }

    void OnDestroy()
    {
        _CharacterMover.CollidersDisabled(WorldUtils.TerrainNavigatorLayer);
    }

    /// <summary>
    /// Samples a random spot on the nav mesh inside the zone's circle. It returns the current
    /// position as a failure value, which also covers spots within 1 unit (ten times the tolerance)
    /// of either neighbouring patrol point and spots outside the terrain.
    /// </summary>
    private Vector3 RandomDestination()
    {
        Vector3 destinationOffset;
        Vector2 offset = Random.insideUnitCircle * _Zone.WalkableAreaRadius;
        destinationOffset = new Vector3(offset.x + _Zone.WalkableAreaCenter.x, -100, offset.y + _Zone.WalkableAreaCenter.z);
        NavMeshHit navHit;
        if (NavMesh.SamplePosition(destinationOffset, out navHit, 3, _CharacterMover.areaMask))
        {
            if (Vector3.Distance(navHit.position, _patrolPointArray[Module(_nextPatrolPointIndex + 1, _patrolPointCount)]) < _distanceTolerance * 10 ||
                Vector3.Distance(navHit.position, _patrolPointArray[Module(_nextPatrolPointIndex - 1, _patrolPointCount)]) < _distanceTolerance * 10)
            {
                return transform.position;
            }
            if (_NavigationManager.IsPointInsideTerrain(navHit.position))
            {
                return navHit.position;
            }
        }
        return transform.position;
    }

    private void SetStartPosition()
    {
        var newDestination = RandomDestination();
        if (newDestination != this.transform.position) //the only way it can be is if it couldnt' find a suitable position
        {
            _patrolPointArray[_nextPatrolPointIndex] = newDestination;
            _isSpawned = true;
            // The random point becomes point 0 of the ring, and the enemy is placed there on the
            // ground; the next point is picked on the next update.
            transform.position = _NavigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, newDestination);
            gameObject.SetActive(true);
            _CharacterMover.velocity = Vector3.zero;
            _newStartingPoint = true;
            _nextPatrolPointIndex = Module(_nextPatrolPointIndex + 1, _patrolPointCount);
            _VisibilityToggler.targetGameObject = _ModelController.gameObject;
            // The model is activated only if the toggler's renderer is visible; until then the
            // model controller keeps patrolling off.
            _ModelController.gameObject.SetActive(_VisibilityToggler.GetComponent<Renderer>().isVisible);
        }
    }

    /// <summary>
    /// Clears the legs into and out of the next point and unsets that point, so InternalUpdate
    /// picks a new point.
    /// </summary>
    private void DeletePaths()
    {
        _pathBuilding = false;
        _PathArray[_nextPatrolPointIndex] = null;
        _PathArray[Module(_nextPatrolPointIndex - 1, _patrolPointCount)] = null;
        _patrolPointArray[_nextPatrolPointIndex] = _nonExistentPoint;
        _newStartingPoint = true;
    }

    /// <summary>
    /// Only spawned enemies with an active model walk away. Reparenting out of the zone keeps them
    /// alive when the zone is destroyed, while the others are destroyed with it. If no hive spawner
    /// is found, the enemy only stops patrolling.
    /// </summary>
    public void RemoveFromGame()
    {
        if (_isSpawned && _ModelController.isActiveAndEnabled)
        {
            _beingRemoved = true;
            HiveEnemySpawner Closest = UnitLocator.ClosestComponent<HiveEnemySpawner>(transform.position, 500, 500, 5, WorldUtils.HiveLayerMask);
            if (Closest != null)
            {
                transform.parent = GameLogic.instance.unsavedDetachedAttachmentsContainer;
                _removeDestionation = (Closest.spawn ?? Closest.transform).position;
                _CharacterMover.SetDestination(_removeDestionation);
                enabled = true;
            }
        }
    }

    /// <summary>
    /// Keeps the remainder in 0 to n-1: Module(-1, 2) is 1 and Module(3, 2) is 1.
    /// </summary>
    private int Module(int k, int n) { return (k %= n) < 0 ? k + n : k; } //http://stackoverflow.com/questions/1082917/mod-of-negative-number-is-melting-my-brain/20766584#20766584
}
