/*
 * Runs a recurring roaming storm that alternates between random calm periods and random active
 * periods, counted down by one shared timer in InnerUpdate. Init must run first. It picks the
 * candidate area centres, the first spawn point and destination, then builds an inactive copy of
 * the storm prefab and caches its NavMeshAgent, spray controller and first child. While a storm is
 * active, the agent wanders between random points inside the current area, its scale animates in
 * and out, and the child is snapped to terrain height. SaveGame and LoadGame persist the timer,
 * area, route and transform, and OnLoadFinished completes the restore.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class ElectricStorm : MonoBehaviour, IShooter, ISaveLoad
{
    [SerializeField]
    [Header("Storm")]
    GameObject _StormHandlerPrefab;

    [Tooltip("Center of the area where storm can travel. This value will be rewriten with VDTP position if VDTP exists.")]
    [SerializeField]
    Vector3 _stormAreaCenter = Vector3.zero;


    [Tooltip("Radius of the area where storm can travel.")]
    [SerializeField]
    float _stormAreaRadius;

    [Tooltip("Min storm duration in seconds.")]
    [SerializeField]
    float _minStormDuration;

    [Tooltip("Max storm duration in seconds.")]
    [SerializeField]
    float _maxStormDuration;

    [Tooltip("Min calm inbetween two storms in seconds.")]
    [SerializeField]
    float _minStormCalm;

    [Tooltip("Max calm inbetween two storms in seconds.")]
    [SerializeField]
    float _maxStormCalm;

    [Tooltip("Max distance a storm will travel before changing direciton.")]
    [SerializeField]
    float _maxStormDistance;

    [Tooltip("Y coordinate of the NavMesh plane.")]
    [SerializeField]
    float _navMeshY = 100;
    
    [Tooltip("Min movement speed of the storm.")]
    [SerializeField]
    float _minStormSpeed;

    [Tooltip("Max movement speed of the storm.")]
    [SerializeField]
    float _maxStormSpeed;


    /// <summary>
    /// The time of the last key sets the animation length. The curve is evaluated in seconds: from
    /// zero upward for the scale-in, and with the remaining storm time for the scale-out.
    /// </summary>
    [SerializeField]
    private AnimationCurve _StormScaleAnimation = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    [SerializeField]
    private Sprite sprStormnado;

    public Vector3 StormPosition { get { return _Storm.transform.position; } }

    private GameObject _Storm;


    /// <summary>
    /// Counts down by frame time. While calm it is the time until the next storm, and while a storm
    /// is active it is the storm's remaining lifetime.
    /// </summary>
    private float _stormTimer;
    
    private bool _stormActive;

    private bool _disabled;

    /// <summary>
    /// Horizontal diagonal of the damage box. A box of 3 by 4 on X and Z gives 5. It widens the
    /// structure check in ShowMessageWarning.
    /// </summary>
    private float _stormSize;
    /// <summary>
    /// Handle returned by the minimap. Null means no warning icon is shown, which is why
    /// ShowMessageWarning adds at most one icon per storm.
    /// </summary>
    private object _WarningIconIndex;

    public bool WasStructureDamagedByStorm { 
        get => _wasStructureDamagedByStorm; 
        set => _wasStructureDamagedByStorm = value; 
    }

    /// <summary>
    /// Candidate centres with Y forced to _navMeshY. _stormAreaIndex selects the current one, which
    /// InsideStormArea and ShowMessageWarning both read.
    /// </summary>
    private List<Vector3> _stormAreaCenterArray;
    private int _stormAreaIndex;


    private float _animationDuration;
    private Vector3 _defaultScale;
    private float _scaleInTimer;

    private NavMeshAgent _StormAgent;
    private Transform _WrapperTransform;
    private BulletControllerSpray _BulletControllerSpray;

    public event Action<Vector3> OnStormSpawned;

    public event Action OnStormEnded;

    private bool _wasStructureDamagedByStorm = false;

    // Save game variables.
    private float _speed_Save;
    private Vector3 _destination_Save = Vector3.zero;
    private Vector3 _spawnPoint_Save = Vector3.zero;
    private Transform _bulletParent_Save;
    private NavigationManager _navigationManager;

    /// <summary>
    /// When gameLoading is true, area selection and the first calm timer are skipped because
    /// LoadGame restores them. Instantiation and caching still happen in both cases, and LoadGame
    /// relies on the cached spray and agent.
    /// </summary>
    public void Init(NavigationManager navigationManager, bool gameLoading, SaveGameHeader header)
    {
        _navigationManager = navigationManager;

        BulletDamageAreaBoxFromSource component = _StormHandlerPrefab.GetComponentInChildren<BulletDamageAreaBoxFromSource>();
        Vector3 componentSize = component.Size;

        // For example, a box size of (6, y, 8) gives a storm size of 10.
        _stormSize = Mathf.Sqrt(componentSize.x * componentSize.x + componentSize.z * componentSize.z);

        if (!gameLoading)
        {
            _stormAreaCenterArray = GameLogic.instance.sectorManager.GetCollectableResourcePositions(GameResources.CollectableResourceType.CollectableResourceC);
            // With no collectable resource positions, the inspector centre becomes the only area.
            if (_stormAreaCenterArray.Count == 0)
            {
                _stormAreaCenterArray.Add(_stormAreaCenter);
            }

            for (int i = 0; i < _stormAreaCenterArray.Count; i++)
            {
                Vector3 center = _stormAreaCenterArray[i];
                center.y = _navMeshY;
                _stormAreaCenterArray[i] = center;

                // A single center off the terrain disables the whole component. The storm is still
                // instantiated so it can be saved, and the disabled check in InnerUpdate must stay
                // first there.
                if (!GameLogic.instance.navigationManager.IsPointInsideTerrain(_stormAreaCenterArray[i]))
                {
                    Log.Warning("Storm area is not inside terrain.");
                    _disabled = true;
                    break;
                }
            }

            // The spawn point lies within the area radius. The first destination lies within
            // _maxStormDistance of the spawn point, and InsideStormArea still keeps it inside the
            // area.
            _stormAreaIndex = UnityEngine.Random.Range(0, _stormAreaCenterArray.Count);
            _spawnPoint_Save = InsideStormArea(_stormAreaCenterArray[_stormAreaIndex], _stormAreaRadius);
            _destination_Save = InsideStormArea(_spawnPoint_Save, _maxStormDistance);

            _stormTimer = UnityEngine.Random.Range(_minStormCalm, _maxStormCalm);
        }

        // Deactivating the prefab before Instantiate makes the copy start inactive, so nothing on
        // it runs until CreateStorm activates it.
        _StormHandlerPrefab.SetActive(false);
        _Storm = Instantiate(_StormHandlerPrefab);
        _Storm.transform.parent = gameObject.transform;

        // With the default curve the last key is at time 1, so both animations last one second.
        _animationDuration = _StormScaleAnimation.keys[_StormScaleAnimation.length - 1].time;

        _defaultScale = _Storm.transform.localScale;

        _stormActive = false;

        _BulletControllerSpray = _Storm.GetComponentInChildren<BulletControllerSpray>();
        _StormAgent = _Storm.GetComponent<NavMeshAgent>();
        _WrapperTransform = _Storm.transform.GetChild(0);

        // Every landed structure re-runs the warning check while a storm is visible.
        GameLogic.instance.player.structures.landedStructuresStructureAdded += OnStructureLanded_Handler;

        if (gameLoading && header.saveVersion < 1)
        {
            // This is here because in the older version the Storm LearnedSkill Totem damaged storm and was setting it as child.
            // Then the old save game move bullet parent to storm. Now it's not needed so we need to move it back to be compatible with the save game from before the fix.
            _bulletParent_Save = _BulletControllerSpray.transform.parent;
            _BulletControllerSpray.transform.SetParent(_BulletControllerSpray.transform.parent.parent);
            _BulletControllerSpray.transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// A playTime of exactly zero pauses the whole cycle, including the calm countdown.
    /// </summary>
    public void InnerUpdate(double playTime)
    {
        if (_disabled || playTime == 0)
            return;

        _stormTimer -= Time.deltaTime;
        if (!_stormActive)
        {
            if (_stormTimer <= 0)
                CreateStorm();
        }
        else 
        {
            // Scale-in animation.
            if (_scaleInTimer < _animationDuration)
            {
                _scaleInTimer += Time.deltaTime;
                _Storm.transform.localScale = _defaultScale * _StormScaleAnimation.Evaluate(Mathf.Min(_scaleInTimer, _animationDuration));
            }

            // Scale-out animation.
            if (_stormTimer < _animationDuration && _stormTimer > 0)
                _Storm.transform.localScale = _defaultScale * _StormScaleAnimation.Evaluate(_stormTimer);

            // End storm!
            if (_stormTimer <= 0)
            {
                // Ending resets the damage flag and removes the icon. The next area, spawn point
                // and destination are chosen now, so CreateStorm and any save in between use them.
                _stormTimer =UnityEngine.Random.Range(_minStormCalm, _maxStormCalm);
                _stormActive = false;
                _Storm.SetActive(false);
                WasStructureDamagedByStorm = false;

                if (OnStormEnded != null)
                    OnStormEnded();


                if (_WarningIconIndex != null)
                {
                    GameLogic.instance.miniMapRenderer.RemoveIcon(_WarningIconIndex);
                    _WarningIconIndex = null;
                }

                // Select new storm area.
                _stormAreaIndex = UnityEngine.Random.Range(0, _stormAreaCenterArray.Count);
                _spawnPoint_Save = InsideStormArea(_stormAreaCenterArray[_stormAreaIndex], _stormAreaRadius);
                _destination_Save = InsideStormArea(_spawnPoint_Save, _maxStormDistance);
            }
            else
            {
                // Once the agent has finished computing its path and is within one unit of its
                // target, a new destination near its current position is picked along with a new
                // random speed.
                if (!_StormAgent.pathPending && _StormAgent.remainingDistance < 1)
                {
                    _destination_Save = InsideStormArea(_Storm.transform.position, _maxStormDistance);
                    _StormAgent.destination = _destination_Save;

                    _speed_Save = UnityEngine.Random.Range(_minStormSpeed, _maxStormSpeed);
                    _StormAgent.speed = _speed_Save;
                }


                // Runs every active frame so the child follows the terrain height as the agent
                // moves.
                CorrectPositionWrapper();
            }
        }

    }


    /// <summary>
    /// Called only from InnerUpdate when the calm timer runs out. It reuses the spawn point and
    /// destination prepared earlier.
    /// </summary>
    private void CreateStorm()
    {
        _Storm.transform.position = _spawnPoint_Save;

        _stormTimer = UnityEngine.Random.Range(_minStormDuration, _maxStormDuration);

        // The spray receives the storm duration twice: truncated to an int in one argument and
        // unrounded in the other.
        _BulletControllerSpray.PreInit(float.PositiveInfinity, 0, (int)_stormTimer, _stormTimer);
        _BulletControllerSpray.Init(null, this, null);

        _Storm.SetActive(true);
        _stormActive = true;

        _StormAgent.destination = _destination_Save;
        _speed_Save = UnityEngine.Random.Range(_minStormSpeed, _maxStormSpeed);
        _StormAgent.speed = _speed_Save;

        CorrectPositionWrapper();
        ShowMessageWarning(true, true);

        GameLogic.instance.uiTipsonManager.FireAction(UITipsonManager.ETipsonAction.Angry);

        // Starts at curve(0) so the scale-in grows from the curve's first value and never flashes
        // at full size.
        _Storm.transform.localScale = _defaultScale * _StormScaleAnimation.Evaluate(0);
        _scaleInTimer = 0;
        
        if (OnStormSpawned != null) 
            OnStormSpawned(_Storm.transform.position);
    }

    /// <summary>
    /// Tries up to ten random points and returns the first that is on terrain. If the start is
    /// inside the current area, candidates lie within radius of it and must also stay inside the
    /// area. Otherwise candidates are drawn anywhere in the area, so a storm outside is pulled back
    /// in. If every try fails, the input is returned unchanged with its own Y.
    /// </summary>
    private Vector3 InsideStormArea(Vector3 stormPosition, float radius)
    {
        Vector2 position2D = new Vector2(stormPosition.x, stormPosition.z);
        Vector2 stormCenter2d = new Vector2(_stormAreaCenterArray[_stormAreaIndex].x, _stormAreaCenterArray[_stormAreaIndex].z);

        // If we are inside move it inside.
        if (Vector2.SqrMagnitude(position2D - stormCenter2d) <= _stormAreaRadius * _stormAreaRadius)
        {
            // Generate position inside visitable zone
            for (int i = 0; i < 10; i++)
            {
                // For example, with radius 20 a candidate lies up to 20 units from the start
                // before the area check.
                Vector2 movement = UnityEngine.Random.insideUnitCircle * radius;
                Vector2 vPosition2D = position2D + movement;

                // Check constraints
                Vector3 position3D = new Vector3(vPosition2D.x, _navMeshY, vPosition2D.y);
                if (GameLogic.instance.navigationManager.IsPointInsideTerrain(position3D) && 
                    Vector2.SqrMagnitude(vPosition2D - stormCenter2d) <= _stormAreaRadius * _stormAreaRadius)
                    return position3D;
            }
        }
        else
        {
            // We are outside and need to have perfect destination.
            // Generate position inside visitable zone
            for (int i = 0; i < 10; ++i)
            {
                Vector2 movement = UnityEngine.Random.insideUnitCircle * _stormAreaRadius;
                Vector2 vPosition2D = new Vector2(_stormAreaCenterArray[_stormAreaIndex].x , _stormAreaCenterArray[_stormAreaIndex].z) + movement;

                // Check constraints
                Vector3 position3D = new Vector3(vPosition2D.x, _navMeshY, vPosition2D.y);
                if (GameLogic.instance.navigationManager.IsPointInsideTerrain(position3D))
                    return position3D;
            }
        }

        // Nothing found return orginal value.
        return stormPosition;
    }


    /// <summary>
    /// Projects the child onto the terrain-sampled flying point and then subtracts the fly height,
    /// so the child sits that far below the sampled point.
    /// </summary>
    private void CorrectPositionWrapper()
    {
        Vector3 position = _navigationManager.GetFlyingPoint(NavigationManager.SamplingType.TerrainData, _WrapperTransform.position);
        position.y = position.y - _navigationManager.GetFlyHeight();
        _WrapperTransform.position = position;
    }

    /// <summary>
    /// Sphere test around the area centre with radius _stormAreaRadius plus _stormSize. It includes
    /// triggers and checks building and tower layers. Nothing happens when no such structure is
    /// near or when an icon already exists.
    /// </summary>
    private void ShowMessageWarning(bool showMessage, bool showWarning)
    {
        if (_WarningIconIndex == null && Physics.CheckSphere(_stormAreaCenterArray[_stormAreaIndex], _stormAreaRadius + _stormSize, WorldUtils.BuildingLayerMask | WorldUtils.TowerLayerMask, QueryTriggerInteraction.Collide))
        {
            if (showWarning)
                _WarningIconIndex = GameLogic.instance.miniMapRenderer.ShowPermanentWarning(_Storm.transform, true);

            if (showMessage)
                MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/TornadoHeader"), I2.Loc.ScriptLocalization.Get("Alerts/TornadoBody"), _Storm, sprStormnado);
        }
    }

    /// <summary>
    /// A structure landing inside a live storm's area raises the warning and message, but only if
    /// no icon exists yet.
    /// </summary>
    private void OnStructureLanded_Handler(PlayerStructures PlayerStructures, IList<StructureController> StructureList, StructureController LandedStructure, int count)
    {
        if (_Storm.activeSelf)
            ShowMessageWarning(true, true);
    }

    #region IShooter Interface
    /// <summary>
    /// Ignores the index and always returns the spray's parent.
    /// </summary>
    public Transform GetSpawnPoint(int index = 1)
    {
        return _BulletControllerSpray.transform.parent;
    }

    public void HandleVictimsHit(IEnumerable<IHealth> victimsHit){ }

    public void BulletDeactivated(BulletControllerBase bullet) { }

    #endregion

    #region ISaveLoad
    /// <summary>
    /// Keys must match those read in LoadGame. The velocity is stored under "stormSpeed",
    /// separately from the chosen _speed_Save.
    /// </summary>
    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom<float>("_stormTimer", _stormTimer);
        ctx.Custom<bool>("_stormActive", _stormActive);
        ctx.Custom<float>("_speed_Save", _speed_Save);
        ctx.Custom<Vector3>("_destination_Save", _destination_Save);
        ctx.Custom<Vector3>("_spawnPoint_Save", _spawnPoint_Save);
        ctx.Custom<List<Vector3>>("_stormAreaCenterArray", _stormAreaCenterArray);
        ctx.Custom<int>("_stormAreaIndex", _stormAreaIndex);

        ctx.Trans("stormPosition", _Storm, true, true, false);
        ctx.Custom<Vector3>("stormSpeed", _StormAgent.velocity);
        ctx.Custom<float>("_scaleInTimer", _scaleInTimer);
    }

    /// <summary>
    /// Reads in the same keys as SaveGame. This must run after Init, because it uses _Storm, the
    /// spray and the agent that Init creates.
    /// </summary>
    public void LoadGame(ISaveLoadContext ctx)
    {
        _stormTimer = (float)ctx.Custom("_stormTimer");
        _stormActive = (bool)ctx.Custom("_stormActive");
        _speed_Save = (float)ctx.Custom("_speed_Save");
        _destination_Save = (Vector3)ctx.Custom("_destination_Save");
        _spawnPoint_Save = (Vector3)ctx.Custom("_spawnPoint_Save");
        _stormAreaCenterArray = (List<Vector3>)ctx.Custom<List<Vector3>>("_stormAreaCenterArray", _stormAreaCenterArray);
        // A center off the terrain disables the storm again, as it did in the saved game.
        _disabled = _stormAreaCenterArray.Exists(center => !GameLogic.instance.navigationManager.IsPointInsideTerrain(center));
        _stormAreaIndex = (int)ctx.Custom("_stormAreaIndex");
        ctx.Custom<float>("_scaleInTimer", _scaleInTimer);

        // The transform load moves children along with the storm, so the spray's local offset is
        // captured here and put back afterwards.
        Vector3 bulletLocalPos = _BulletControllerSpray.transform.localPosition;
        ctx.Trans("stormPosition", _Storm, true, true, false); // Can't load the position of parent with child, so we load the child and correct the wrapper position afterwards.
        CorrectPositionWrapper();
        _BulletControllerSpray.transform.localPosition = bulletLocalPos; // Restore bullet controller position.

        _StormAgent.velocity = (Vector3)ctx.Custom("stormSpeed");
        // The destination and speed are applied only after SetActive, while the agent is active.
        if (_stormActive)
        {
            _Storm.SetActive(true);
            _StormAgent.destination = _destination_Save;
            _StormAgent.speed = _speed_Save;
        }
    }

    /// <summary>
    /// Runs after every LoadGame. The spray is reparented before its own OnLoadFinished so that it
    /// starts from the correct position.
    /// </summary>
    public void OnLoadFinished()
    {
        // This is needed to get correct position of the bullet before it gets init.
        if (_bulletParent_Save != null)
        {
            _BulletControllerSpray.transform.SetParent(_bulletParent_Save);
            _bulletParent_Save = null;
        }

        if (_stormActive)
            _BulletControllerSpray.OnLoadFinished();

        // Passes false for the message so a loaded game restores only the minimap icon and does
        // not repeat the alert.
        if (_Storm.activeSelf)
            ShowMessageWarning(false, true);
    }

    #endregion
}
