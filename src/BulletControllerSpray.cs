/*
 * Runs a timed area effect that checks for victims a fixed number of times and then deactivates.
 * Init copies the serialized or PreInit timing into countdowns, and updater ticks drive the
 * periodic OnHit calls. Deactivate detaches the object from the spawn point again. A sound runs
 * between OnEnable and OnDisable, and the countdowns and the initial facing are written to saves
 * and read back from them.
 */
using UnityEngine;
using AL.SoundManager;

public class BulletControllerSpray : BulletControllerBase, Updater.IElement
{
	#region Variables

	[Header("Spray Sounds")]
	[SerializeField]
	private AudioClip _activeSound;

	[Tooltip("How long should the effect last")]
	[SerializeField]
	private float activeTime = 2;

    [Tooltip("Time for first area check")]
    [SerializeField]
    private float start = 0.5f;

	[Tooltip("Number of area checks")]
    [SerializeField]
    private int count = 4;

	[Tooltip("Time for last area check")]
	[SerializeField]
	private float end = 1.5f;

	[Tooltip("Should the damage area follow the source")]
	[SerializeField]
	private bool damageAreaFollowSource = true;

    /// <summary>
    /// Countdowns are set by Init and reduced by UpdaterUpdate; remainingCount starts at count and
    /// is zero once every check has fired.
    /// </summary>
    private float timeToNextHit;
    private float timeToDeactivate;
    private int remainingCount;
    private AudioSource _ActiveAudioSource;
	/// <summary>
	/// The facing captured at Init is used as the hit normal when the area must not follow the
	/// source.
	/// </summary>
	private Vector3 initNormal;
    private float _interval;

	#endregion Variables

	public string activeSound
    {
        get
        {
            return _activeSound != null ? _activeSound.name : null;
        }
    }

	public override bool deactivateWithOwner
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Spacing that puts the first check at start and the last at end. With start 0.5, end 1.5 and
	/// count 4 it is 1/3, so checks fall at 0.5, about 0.83, about 1.17 and 1.5; with count 1 it is
	/// 0.
	/// </summary>
	public float interval
	{
		get
		{
			return count <= 1 ? 0 : (end - start) / (count - 1);
		}
	}

	public override float maxHits
	{
		get
		{
			return count;
		}
	}

	#region Updater Logic

	private static Updater.IGroup<BulletControllerSpray> _UpdaterGroup;
	private Updater.IElementState<BulletControllerSpray> _UpdaterElementState;
	#endregion Updater Logic

	#region Script Lifecycle

	protected override void Awake()
	{
		if (awaked) return;
		base.Awake();

		if (_UpdaterGroup == null)
		{
			_UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<BulletControllerSpray>();
        }

        _UpdaterElementState = _UpdaterGroup.CreateElementState(this);

		// Keeps start non-negative, end no earlier than start and at least one check, so interval
		// is never negative.
		this.start = Mathf.Max(this.start, 0);
        this.end = Mathf.Max(this.start, this.end);
        this.count = Mathf.Max(this.count, 1);
    }

	/// <summary>
	/// Overwrites the timing fields; Init copies them into the countdowns, so they apply from the
	/// next Init on.
	/// </summary>
	public void PreInit(float activeTime, float start, int count, float end)
	{
		this.activeTime = activeTime;
		this.start = start;
		this.count = count;
		this.end = end;
	}

	public override void Init(BulletSettings settings, IShooter source, ITargetable target)
	{
		base.Init(settings, source, target);
		timeToNextHit = start;
		timeToDeactivate = activeTime;
		remainingCount = count;
		_interval = interval;

        // Parenting to the spawn point with an identity local pose makes the area move and turn
        // with the shooter.
        if (SpawnPoint != null)
        {
            transform.localScale = Vector3.one;
            transform.SetParent(SpawnPoint);
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
        }

        initNormal = -transform.forward;
    }

    /// <summary>
    /// Stops the updater ticks, clears the countdowns and, if the sound manager still exists, stops
    /// the sound started in OnEnable.
    /// </summary>
    protected override void OnDisable()
    {
		_UpdaterElementState.Enabled = false;
        base.OnDisable();
		timeToNextHit = 0f;
		timeToDeactivate = 0f;
		remainingCount = 0;
		if (SoundManager.instanceExists && _ActiveAudioSource != null)
		{
			SoundManager.instance.StopSoundEffect(_ActiveAudioSource, 0.5f);
			_ActiveAudioSource = null;
		}
    }

    protected override void OnEnable()
    {
		_UpdaterElementState.Enabled = true;
        base.OnEnable();
		if (activeSound != null)
		{
			_ActiveAudioSource = SoundManager.instance.PlaySoundEffectReference(activeSound, transform.position, true);
        }
	}

    /// <summary>
    /// A missing source ends the effect at once. Otherwise each tick counts down to the next check.
    /// When a long frame overshoots, the missed checks fire in the same tick, and the next check is
    /// then a full interval away.
    /// </summary>
    public void UpdaterUpdate(Updater.Time time)
	{
		if (!Extensions.UnityEngine.ObjectExtensions.IsNull(source))
		{
			if (remainingCount > 0)
			{
				timeToNextHit -= time.deltaTime;
				if (timeToNextHit <= 0f)
				{
					float restTime = -timeToNextHit;
					timeToNextHit = _interval;
					RaycastHit hit = new RaycastHit();
					hit.point = transform.position;
					hit.normal = damageAreaFollowSource ? -transform.forward : initNormal;
					OnHit(hit);
					--remainingCount;

					// Example: with an interval of 1/3, 0.1 left and a 0.8 frame, restTime is 0.7,
					// giving one hit above and two here, with 0.03 left over. With an interval of
					// 0 and a count above 1, all remaining checks fire at once.
					while (restTime >= _interval && remainingCount > 0)
					{
						restTime -= _interval;
						OnHit(hit);
						--remainingCount;
					}
				}
			}

			// Deactivation runs on its own timer, so checks still pending when activeTime runs out
			// are not made.
			timeToDeactivate -= time.deltaTime;
			if (timeToDeactivate <= 0f)
			{
				Deactivate();
			}
		}
		else
		{
			Deactivate();
		}
	}

	public void UpdaterLateUpdate(Updater.Time time)
	{
		// Not used
	}

	/// <summary>
	/// Moves the object off the spawn point before the base deactivation, undoing the parenting
	/// done in Init; DeactivateAfter does the same.
	/// </summary>
	public override void Deactivate()
	{
        transform.SetParent(GameLogic.instance.detachedAttachmentsContainer);
        transform.localScale = Vector3.one;
        base.Deactivate();
	}

    public override void DeactivateAfter(float time)
    {
        transform.SetParent(GameLogic.instance.detachedAttachmentsContainer);
        transform.localScale = Vector3.one;
        base.DeactivateAfter(time);
    }

    #endregion Script Lifecycle


	#region SaveLoad

	protected override void SaveGameInternal(ISaveLoadContext ctx)
	{
		base.SaveGameInternal(ctx);
		ctx.Custom("timeToNextHit", timeToNextHit);
		ctx.Custom("timeToDeactivate", timeToDeactivate);
		ctx.Custom("remainingCount", remainingCount);
		ctx.Custom("_interval", _interval);
        ctx.Custom("initNormal", initNormal);
    }

	protected override void LoadGameInternal(ISaveLoadContext ctx)
	{
		base.LoadGameInternal(ctx);
		timeToNextHit = (float)ctx.Custom("timeToNextHit");
		timeToDeactivate = (float)ctx.Custom("timeToDeactivate");
		remainingCount = (int)ctx.Custom("remainingCount");
		_interval = (float)ctx.Custom("_interval");
        // Saves below version 1 hold no initNormal, which then keeps its current value.
        if (1 <= ctx.Version)
        {
            initNormal = (Vector3)ctx.Custom("initNormal");
        }
    }

    #endregion SaveLoad
}
