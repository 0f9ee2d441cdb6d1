/*
 * Runs a single wandering unit, the nevidna veverica, inside a circular area. Clicking it pays
 * usable resources and hides it until a later respawn. The manager calls Init once and then
 * InternalUpdate each frame. InternalUpdate waits for the scheduled spawn time, places the unit on
 * a random NavMesh point and keeps giving it new random destinations. Select pays the reward,
 * posts a localized alert, tells the manager, hides the unit and schedules the next spawn 240–300
 * seconds of play time later by default. Only that spawn time is saved.
 */
using UnityEngine;
using UnityEngine.AI;
using Color = UnityEngine.Color;

[RequireComponent(typeof(NavMeshAgent))]
[RequireComponent(typeof(HighlightingSwitch))]
[RequireComponent(typeof(GroundCharacterMover))]
[RequireComponent(typeof(Animator))]
public class NevidnaVevericaController : MonoBehaviour, IIdentifiable, IUnit, ISaveLoad
{
    private HighlightingSwitch _HighlightSwitcher;
    private GroundCharacterMover _CharacterMover;
    /// <summary>
    /// Set when the unit is placed in the world and cleared by Select, so InternalUpdate knows when
    /// to pick a spawn point.
    /// </summary>
    private bool _hasSpawned;
    private Vector3 _areaCenter;
    private float _areaRadius;

    #region savegame

    /// <summary>
    /// Play time at which the unit may appear again. It defaults to 0, so the first spawn is tried
    /// as soon as updates run and play time has reached 0.
    /// </summary>
    private double _inGameSpawnTime;

    #endregion


    #region IUnit implementation

    public Renderer lod0 { get; private set; }
    public float radius { get; private set; }
    public UnitSettings settings { get; private set; }

    public virtual Vector3 actionsPosition
    {
        // Top centre of the first child renderer's bounds, or the transform position when there is
        // no renderer.
        get { return lod0 == null ? transform.position : new Vector3(lod0.bounds.center.x, lod0.bounds.max.y, lod0.bounds.center.z); }
    }

    public bool isInteractive
    {
        get { return true; }
    }

    public bool isSelected
    {
        get { return false; }
    }

    public bool isHighlighted
    {
        get { return false; }
    }

    [SerializeField]
    private Sprite sprSquirrel;

    private Color? _hightlightColor;

    public Color? highlightColor
    {
        get { return _hightlightColor; }

        set
        {
            // The highlightColorChanged event fires only on an actual change, so setting the same
            // color twice raises it once.
            if (_hightlightColor != value)
            {
                _hightlightColor = value;

                if (highlightColorChanged != null)
                {
                    highlightColorChanged(this, _hightlightColor);
                }
            }
        }
    }

    [SerializeField]
    [Tooltip("Usable resources that finding nevidna veverica gives.")]
    private UsableResources _usableResources = default(UsableResources);

    [Tooltip("Min/Max time delay (in seconds) until the next veverica is spawned when the current one is clicked.")]
    [SerializeField]
    private Vector2 _spawnDelay = new Vector2(240, 300); // 4 - 5min

    /// <summary>
    /// These events discard their handlers, so subscribers are never called. Only
    /// highlightColorChanged keeps its subscribers.
    /// </summary>
    public event System.Action<IUnit> destroyed { add { } remove { } }
    public event System.Action<IUnit> isInteractiveChanged { add { } remove { } }
    public event System.Action<IUnit, bool> isSelectedChanged { add { } remove { } }
    public event System.Action<IUnit, bool> isHighlightedChanged { add { } remove { } }
    public event System.Action<IUnit, Color?> highlightColorChanged;

    /// <summary>
    /// Handles a click on the unit. It credits the reward, builds the alert text, notifies the
    /// manager and then takes the unit out of the world.
    /// </summary>
    public void Select()
    {
        GameLogic.instance.player.resources.AddUsableResources(_usableResources);

        #region Message in alert window

        string message = I2.Loc.ScriptLocalization.Get("Alerts/SquirrelFoundBody");
        // Each amount is cast to int before formatting, so fractional resources are shown
        // truncated in the alert.
        message = message.Replace("{[NUM_A]}", FormatTextUtils.FormatNumber((int)_usableResources.resourceA));
        message = message.Replace("{[RESOURCE_A]}", "<sprite=\"" + "Omnifoam" + "\" index=0>");
        message = message.Replace("{[NUM_B]}", FormatTextUtils.FormatNumber((int)_usableResources.resourceB));
        message = message.Replace("{[RESOURCE_B]}", "<sprite=\"" + "Multicrete" + "\" index=0>");
        message = message.Replace("{[NUM_C]}", FormatTextUtils.FormatNumber((int)_usableResources.resourceC));
        message = message.Replace("{[RESOURCE_C]}", "<sprite=\"" + "Zapp" + "\" index=0>");

        MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/SquirrelFoundHeader"),
                                           message, sprSquirrel);
        #endregion
	        
        //to nevidna veverica dobi samo usable, potem se lahko spet zažene random delay spawn
        GameLogic.instance.NevidnaVevericaManager.NevidnaVevericaClicked();

        // The mover is stopped and its colliders on the terrain navigator layer are turned off, so
        // the hidden unit no longer moves or collides.
        _CharacterMover.Stop();
        gameObject.SetActive(false);

        _CharacterMover.CollidersDisabled(WorldUtils.TerrainNavigatorLayer);

        // Clearing this makes InternalUpdate search for a fresh spawn point once the delay has
        // passed.
        _hasSpawned = false;

        UIManager.instance.DeselectUnit();

        _HighlightSwitcher.TurnOffImediate();

        #region savegame

        // Example: with play time 1000 and the default delay, the next spawn falls between 1240
        // and 1300.
        _inGameSpawnTime = GameLogic.instance.playTime + Random.Range(_spawnDelay.x, _spawnDelay.y);

        #endregion

    }

    public void Deselect()
    {
    }

    public void Highlight()
    {
        if (_HighlightSwitcher != null)
        {
            _HighlightSwitcher.TurnOn();
        }
    }

    public void Dehighlight()
    {
        highlightColor = null;

        if (_HighlightSwitcher != null)
        {
            _HighlightSwitcher.TurnOff();
        }
    }

    #endregion

    /// <summary>
    /// Must run before InternalUpdate or RandomDestination, because both use the mover and area
    /// values cached here.
    /// </summary>
    public void Init(
        Vector3 areaCenter,
        float areaRadius)
    {
        _HighlightSwitcher = GetComponent<HighlightingSwitch>();
        lod0 = GetComponentInChildren<Renderer>();

        _CharacterMover = GetComponent<GroundCharacterMover>();

        _areaCenter = areaCenter;
        _areaRadius = areaRadius;

        _CharacterMover.Init(
            false,
            false,
            GameLogic.instance.navigationManager,
            GetComponent<Animator>());


#region legendary settings
        // On legendary difficulty finding the unit gives nothing, and the alert then shows zero
        // amounts.
        if (GameLogic.instance.difficulty == GamePlayerSettings.EDifficulty.Legendary)
        {
            _usableResources = UsableResources.zero;
        }
#endregion
    }

    /// <summary>
    /// Called each frame by the manager. It does nothing until the spawn time is reached, then
    /// spawns once and keeps the unit wandering.
    /// </summary>
    public void InternalUpdate()
    {
        if (_inGameSpawnTime > GameLogic.instance.playTime)
        {
            return;
        }

        if (!_hasSpawned)
        {
            var spawnPosition = this.RandomDestination();

            // RandomDestination returns the current position when sampling fails, so equality
            // means no valid point was found and the spawn is retried next frame.
            if (spawnPosition != transform.position)
            {
                transform.position = GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, spawnPosition);
                gameObject.SetActive(true);
                _CharacterMover.enabled = true;
                _hasSpawned = true;
                // Velocity is cleared after the first destination is set, so the unit starts from
                // rest at its new position.
                _CharacterMover.SetDestination(this.RandomDestination());
                _CharacterMover.velocity = Vector3.zero;
            }
            else
            {
                return;
            }
        }

        // Replaces a path the NavMesh cannot complete with a new random target.
        if (_CharacterMover.pathStatus == NavMeshPathStatus.PathInvalid)
        {
            _CharacterMover.SetDestination(this.RandomDestination());
        }

        // Once a path is computed and the unit is within 1 unit of its target, it picks another
        // one, so it never stays idle.
        if (!_CharacterMover.pathPending
            && _CharacterMover.remainingDistance < 1f)
        {
            _CharacterMover.SetDestination(this.RandomDestination());
        }
    }

    /// <summary>
    /// Picks a random point within the area radius on the XZ plane at the centre's height. For
    /// example, radius 20, centre (100, y, 50) and circle sample (0.5, -0.25) give (110, y, 45).
    /// The point is snapped to the NavMesh within 3 units using the mover's area mask and must lie
    /// inside the terrain, or the current position is returned.
    /// </summary>
    private Vector3 RandomDestination()
    {
        Vector2 randCircle = Random.insideUnitCircle*_areaRadius;
        var unsampledPos = new Vector3(randCircle.x + _areaCenter.x, _areaCenter.y, randCircle.y + _areaCenter.z);
        NavMeshHit hit;

        if (NavMesh.SamplePosition(unsampledPos, out hit, 3f, _CharacterMover.areaMask)
            && GameLogic.instance.navigationManager.IsPointInsideTerrain(hit.position))
        {
            return hit.position;
        }

        return transform.position;
    }

    public void SaveGame(ISaveLoadContext ctx)
    {
        ctx.Custom("_inGameSpawnTime", _inGameSpawnTime);

    }

    public void LoadGame(ISaveLoadContext ctx)
    {
        _inGameSpawnTime = (double)ctx.Custom("_inGameSpawnTime");
    }

    string IIdentifiable.name
    {
        get { return name; }
    }

    GameObject IIdentifiable.gameObject
    {
        get { return gameObject; }
    }

}
