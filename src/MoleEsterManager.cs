/*
 * Runs a mole enemy event: once started, it waits, then searches a shuffled list of spawn
 * positions for one near, but not too near, a structure, and spawns or moves the single mole
 * there. Update does the search a few positions per frame and turns the component off once a spot
 * is used. The mole's killed and despawned events turn it back on with a wait time, after which a
 * fresh search starts. The search state (positions, occupied flags, index, widened distance,
 * fallback index) is saved and restored, so a search can resume part way through after loading.
 */
using UnityEngine;
using System;
using Extensions.UnityEngine; // InstantiateInactive

public class MoleEsterManager : MonoBehaviour, ISaveLoad
{
    [SerializeField]
    [Tooltip("Preferred min and max distance from closest building to the molehill.")]
    private Vector2 _preferredDistance = Vector2.zero;
	[SerializeField]
	[Tooltip("Time in seconds it takes for a new mole to spawn once the current one was killed.")]
	private float _newMoleSpawnTime = 1f;
	[SerializeField]
	[Tooltip("Time in seconds it takes for the current mole to respawn at a new locations.")]
	private float _respawnTime = 1f;
    [SerializeField]
	[Tooltip("How long it takes for the first mole to spawn (in seconds) after the player gets some sort of notification.")]
	private float _startWaitTime = 300f;
	[SerializeField]
	[Tooltip("Positions where moles can spawn")]
	private Vector3[] _SpawnPositionArray = new Vector3[0];
	[SerializeField]
	[Header("Sounds")]
	private AudioClip _MoleEsterSpawnedVoice = null;

	private EnemySettings _MoleEsterSettings = null;
	private NavigationManager _NavigationManager = null;
    private SectorManager _SectorManager = null;
    private CommonStructureSettings _CommonSettings = null;
    /// <summary>
    /// Matches _SpawnPositionArray by index; true rules a position out for the rest of the current
    /// search (it has no sector, or its sector has movers). Cleared after each shuffle.
    /// </summary>
    private bool[] _PositionOccupiedArray;
    private int _currentIndex;
    private bool _eventStarted;
    private bool initialized;
    /// <summary>
    /// Last position in the current search with a structure inside the minimum distance, kept as a
    /// fallback when a pass ends without a spot; -1 means none.
    /// </summary>
    private int _tooCloseIndex = -1;
    /// <summary>
    /// Working copy of _preferredDistance whose y grows after each exhausted pass.
    /// </summary>
    private Vector2 _currentPreferredDistance;
    public bool EventStarted { get { return _eventStarted; } }
    /// <summary>
    /// Countdown; when it reaches zero, Update starts a new search through SpawnMoleEster.
    /// </summary>
    private float _waitTime;
    private MoleEsterController _Mole;
    public event Action OnMoleEventStarted;
    public event Action OnFirstMoleSpawned;
    private bool _firstMole;

    public void Init(bool gameLoading, GameSettings Settings, NavigationManager Navigation, SectorManager Sector)
    {
        _MoleEsterSettings = Settings.Enemy(EEnemy.MoleEster);
        _CommonSettings = Settings.structure;
        _NavigationManager = Navigation;
        _SectorManager = Sector;
        // When loading, positions and flags come from LoadGame instead, so they are neither
        // snapped again nor reallocated.
        if (!gameLoading)
        {
            for (int i = 0; i < _SpawnPositionArray.Length; i++)
            {
                _SpawnPositionArray[i] = _NavigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainData, _SpawnPositionArray[i]);
            }
            _PositionOccupiedArray = new bool[_SpawnPositionArray.Length];
        }
        initialized = true;
        // Stays off until StartMoleEsterEvent or a mole event turns it on.
        enabled = false;
    }

    void Update()
    {
        if (GameLogic.isLoadingSaving)
        {
            return;
        }

        if (!initialized)
        {
            enabled = false;
            return;
        }

        if (_waitTime > 0)
        {
            _waitTime -= Time.deltaTime;
            if (_waitTime <= 0)
            {
                SpawnMoleEster();
            }
            return;
        }
        for (int i = 0; i < 3; i++) // iterate a few times per frame, but still allow enough cycles for a new spawn location to be found this frame
        {
            if (_currentIndex < _SpawnPositionArray.Length)
            {
                // Skipping an occupied position doesn't use up one of the three tries, because i
                // is stepped back; the index still advances at the bottom.
                if (_PositionOccupiedArray[_currentIndex])
                {
                    //position has already been determined to be occupied so skip
                    i--;
                }
                else
                {
                    Sector sector = _SectorManager.GetSector(_SpawnPositionArray[_currentIndex]);
                    if (sector == null || sector.anyMovers)
                    {
                        _PositionOccupiedArray[_currentIndex] = true;
                    }
                    else if (UnitLocator.AnyStructureInSphere(_SpawnPositionArray[_currentIndex], _currentPreferredDistance.x))
                    {
                        _tooCloseIndex = _currentIndex;
                    }
                    else if (UnitLocator.AnyStructureInSphere(_SpawnPositionArray[_currentIndex], _currentPreferredDistance.y))
                    {
                        // The position is in the band: a structure lies within y but none within
                        // x. A non-empty sphere cast result rules it out for this pass only,
                        // without marking it occupied; continue skips the shared increment below,
                        // since the index was already advanced.
                        if (_NavigationManager.FlyingToGroundPointSphereCast(NavigationManager.SamplingType.TerrainData, _SpawnPositionArray[_currentIndex], _MoleEsterSettings.radius).Length > 0)
                        {
                            _currentIndex++;
                            continue;
                        }
                        else
                        {
                            // The first spot creates the mole and subscribes to its events; later
                            // spots only move the existing mole.
                            if (_Mole == null)
                            {
                                _Mole = SpawnMoleEsterAt(_SpawnPositionArray[_currentIndex]);
                                _Mole.OnMoleDespawned += OnMoleDespawned_Handler;
                                _Mole.OnMoleKilled += OnMoleKilled;
                            }
                            else
                            {
                                _Mole.Spawn(_SpawnPositionArray[_currentIndex]);
                            }
                            // Turning off ends the search; only a kill or a despawn turns it back
                            // on.
                            base.enabled = false;
                            break;
                        }
                    }
                }
                // Positions farther than y from every structure reach here unmarked, so the
                // widened pass tests them again.
                _currentIndex++;
            }
            else
            {
                // The pass is exhausted; fall back to the remembered too-close position if its
                // sphere cast finds nothing.
                if (_tooCloseIndex >= 0 && _NavigationManager.FlyingToGroundPointSphereCast(NavigationManager.SamplingType.TerrainData, _SpawnPositionArray[_tooCloseIndex], _MoleEsterSettings.radius).Length == 0)
                {
                    if (_Mole == null)
                    {
                        _Mole = SpawnMoleEsterAt(_SpawnPositionArray[_tooCloseIndex]);
                        _Mole.OnMoleDespawned += OnMoleDespawned_Handler;
                        _Mole.OnMoleKilled += OnMoleKilled;

                    }
                    else
                    {
                        _Mole.Spawn(_SpawnPositionArray[_tooCloseIndex]);
                    }
                    base.enabled = false;
                    break;
                }
                bool unoccupiedPositionFound = false;
                for (int j = 0; j < _PositionOccupiedArray.Length; j++)
                {
                    if (!_PositionOccupiedArray[j])
                    {
                        //there are still positions to check in the current max preferred distance
                        unoccupiedPositionFound = true;
                        break;
                    }
                }
                // With nothing left to test, wait _newMoleSpawnTime and then start a fresh search
                // with its state reset.
                if (!unoccupiedPositionFound)
                {
                    OnMoleKilled(null);
                }
                // When the band has no width, widening cannot reach new spots, so each exhausted
                // pass restarts the wait instead.
                if (_preferredDistance.y <= _preferredDistance.x)
                {
                    OnMoleKilled(null);
                }
                _currentIndex = 0;
                // Widen by the band's width: with (10, 30), y becomes 50, then 70. If OnMoleKilled
                // ran above, the next frames count down instead, and SpawnMoleEster resets y.
                _currentPreferredDistance.y += _preferredDistance.y - _preferredDistance.x;
            }
        }
    }

    /// <summary>
    /// Runs once; later calls return. SpawnMoleEster here mainly enables the component, so Update
    /// counts down _startWaitTime; the search state is reset again when that countdown ends.
    /// </summary>
    public void StartMoleEsterEvent()
    {
        if (_eventStarted) { return; }
        _eventStarted = true;
        _waitTime = _startWaitTime;
        _firstMole = true;
        SpawnMoleEster();
        if (OnMoleEventStarted != null)
        {
            OnMoleEventStarted();
        }
    }

    /// <summary>
    /// Flags are cleared after the shuffle because the shuffle moves positions but not their flags.
    /// </summary>
    private void SpawnMoleEster()
    {
        _currentIndex = 0;
        _currentPreferredDistance = _preferredDistance;
        _tooCloseIndex = -1;
        ShufflePositions();
        for (int i = 0; i < _PositionOccupiedArray.Length; i++)
        {
            _PositionOccupiedArray[i] = false;
        }
        enabled = true;
    }

    /// <summary>
    /// Only the first mole of the event unlocks the enemy type and raises OnFirstMoleSpawned. The
    /// mole is created inactive, parented here and initialised before Spawn. The voice is played by
    /// clip name, or with null when no clip is set.
    /// </summary>
    public MoleEsterController SpawnMoleEsterAt(Vector3 position)
    {
        if (_firstMole)
        {
            _firstMole = false;
            GameLogic.instance.enemyManager.UnlockEnemyType(_MoleEsterSettings);
            if (OnFirstMoleSpawned != null)
            {
                OnFirstMoleSpawned();
            }
        }
        MoleEsterController mole = _MoleEsterSettings.prefab.InstantiateInactive().GetComponent<MoleEsterController>();
        mole.transform.parent = transform;
        mole.Init(_MoleEsterSettings, _NavigationManager, _CommonSettings);
        mole.Spawn(position);
        AL.SoundManager.SoundManager.instance.PlaySoundEffect(_MoleEsterSpawnedVoice == null ? null : _MoleEsterSpawnedVoice.name);
        return mole;
    }

    private void ShufflePositions()
    {
        //Fisher-Yates shuffle
        for (int i = 0; i < _SpawnPositionArray.Length - 1; i++)
        {
            // Range with int arguments excludes the upper bound, so index lies in i+1 to Length-1;
            // the loop stops one short because the last slot has no later slot.
            int index = UnityEngine.Random.Range(i + 1, _SpawnPositionArray.Length);
            Vector3 tmp = _SpawnPositionArray[index];
            _SpawnPositionArray[index] = _SpawnPositionArray[i];
            _SpawnPositionArray[i] = tmp;
        }
    }

    private void OnMoleDespawned_Handler(MoleEsterController Mole)
    {
        _waitTime = _respawnTime;
        enabled = true;
    }

    /// <summary>
    /// Also called with null from Update to restart the search after a failed pass.
    /// </summary>
    private void OnMoleKilled(MoleEsterController Mole)
    {
        _waitTime = _newMoleSpawnTime;
        enabled = true;
    }

    #region Save/Load

    public void SaveGame(ISaveLoadContext ctx)
    {
        // This key differs from the field name and must match the one read in LoadGame.
        ctx.Custom("_PositionArray", _SpawnPositionArray);
        ctx.Custom(nameof(_PositionOccupiedArray), _PositionOccupiedArray);
        ctx.Custom(nameof(_currentIndex), _currentIndex);
        ctx.Custom(nameof(_currentPreferredDistance), _currentPreferredDistance);
        ctx.Custom(nameof(_tooCloseIndex), _tooCloseIndex);
        ctx.Custom(nameof(_waitTime), _waitTime);
        ctx.Custom(nameof(_Mole), _Mole);
        ctx.Custom(nameof(_eventStarted), _eventStarted);
        ctx.Custom(nameof(_firstMole), _firstMole);
        ctx.Custom("enabled", enabled);
    }

    /// <summary>
    /// Holds the loaded enabled state until OnLoadFinished applies it, after the mole's handlers
    /// are attached.
    /// </summary>
    bool _enabled_Save;
    public void LoadGame(ISaveLoadContext ctx)
    {
        _SpawnPositionArray = (Vector3[])ctx.Custom("_PositionArray");
        _PositionOccupiedArray = (bool[])ctx.Custom(nameof(_PositionOccupiedArray));
        _currentIndex = (int)ctx.Custom(nameof(_currentIndex));
        _currentPreferredDistance = (Vector2)ctx.Custom(nameof(_currentPreferredDistance));
        _tooCloseIndex = (int)ctx.Custom(nameof(_tooCloseIndex));
        _waitTime = (float)ctx.Custom(nameof(_waitTime));
        _Mole = (MoleEsterController)ctx.Custom(nameof(_Mole), _Mole);
        _eventStarted = (bool)ctx.Custom(nameof(_eventStarted));
        _firstMole = (bool)ctx.Custom(nameof(_firstMole));
        _enabled_Save = (bool)ctx.Custom("enabled");
    }

    public void OnLoadFinished()
    {
        // A loaded mole's events need this manager's handlers subscribed again.
        if (_Mole != null)
        {
            _Mole.OnLoadFinished();
            _Mole.OnMoleDespawned += OnMoleDespawned_Handler;
            _Mole.OnMoleKilled += OnMoleKilled;
        }
        enabled = _enabled_Save;
    }

    /// <summary>
    /// Builds a bare mole for the loader to fill: the same set-up as SpawnMoleEsterAt, but without
    /// Spawn, the sound or the first-mole handling.
    /// </summary>
    public GameObject GetLoadingInstance(SaveLoadContextManager ctx)
    {
        MoleEsterController mole = _MoleEsterSettings.prefab.InstantiateInactive().GetComponent<MoleEsterController>();
        mole.transform.parent = transform;
        mole.Init(_MoleEsterSettings, _NavigationManager, _CommonSettings);
        return mole.gameObject;
    }

    #endregion
}
