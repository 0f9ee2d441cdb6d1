/*
 * Delivers one delayed hit on the given target. After start seconds it adds the target as a victim
 * and calls OnHit at its own position, facing back along its forward axis. It deactivates once
 * activeTime has passed. Init places it at the spawn point without parenting it. The touch sound
 * is skipped when the object is enabled while a save is being restored.
 */
using UnityEngine;
using AL.SoundManager;

public class BulletControllerTouch : BulletControllerBase, Updater.IElement
{
	#region Variables
	[Tooltip("How long should the effect last")]
	[SerializeField]
	private float activeTime = 2;

    [Tooltip("Time for area check/damage")]
    [SerializeField]
    private float start;

    private ITargetable target;

	private bool hit;
    private float timeToHit;
    private float timeToDeactivate;

	[Header("Touch Sounds")]
	[SerializeField]
	private AudioClip _onTouchSound;

	/// <summary>
	/// Set by LoadGameInternal before the base load, so OnEnable skips the sound; OnDisable clears
	/// it.
	/// </summary>
	private bool _gameLoading;

	#endregion Variables

	public string onTouchSound
    {
        get
        {
            return _onTouchSound != null ? _onTouchSound.name : null;
        }
    }

	public override bool deactivateWithOwner
	{
		get
		{
			return false;
		}
	}

	#region Updater Logic

	private static Updater.IGroup<BulletControllerTouch> _UpdaterGroup;
	private Updater.IElementState<BulletControllerTouch> _UpdaterElementState;
	#endregion Updater Logic

	#region Script Lifecycle

	protected override void Awake()
	{
		if (awaked) return;
		base.Awake();

		if (_UpdaterGroup == null)
		{
			_UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<BulletControllerTouch>();
        }

        _UpdaterElementState = _UpdaterGroup.CreateElementState(this);

		// With start at 0, the hit fires on the first tick.
		this.start = Mathf.Max(this.start, 0);
	}

	public override void Init(BulletSettings settings, IShooter source, ITargetable target)
    {
        base.Init(settings, source, target);
        this.target = target;
		hit = false;
		timeToHit = start;
		timeToDeactivate = activeTime;

		// Requires SpawnPoint. The pose is copied once, so the effect stays put if the shooter
		// moves.
		transform.position = SpawnPoint.position;
		transform.rotation = SpawnPoint.rotation;
	}

	protected override void OnDisable()
    {
		_UpdaterElementState.Enabled = false;
        base.OnDisable();
		hit = false;
		timeToHit = 0f;
		timeToDeactivate = 0f;
		_gameLoading = false;
    }

	protected override void OnEnable()
    {
		_UpdaterElementState.Enabled = true;
		base.OnEnable();

		if (onTouchSound != null && !_gameLoading)
		{
			SoundManager.instance.PlaySoundEffect(onTouchSound, transform.position);
		}
	}

	public void UpdaterUpdate(Updater.Time time)
	{
		if (!hit)
		{
			timeToHit -= time.deltaTime;
			if (timeToHit <= 0f)
			{
				hit = true;
				RaycastHit raycastHit = new RaycastHit();
				raycastHit.point = transform.position;
				raycastHit.normal = -transform.forward;
				// The target is added to victimHits before OnHit, so it is already listed when the
				// hit is processed.
				IHealth victim = target;
				if (!Extensions.UnityEngine.ObjectExtensions.IsNull(target) && victim != null)
                {
                    victimHits.Add(new VictimHit(victim));
                }
				OnHit(raycastHit);
			}
		}

		// This timer runs whether or not the hit has fired. If activeTime is shorter than start,
		// the object deactivates before hitting; if they are equal, both happen in one tick, with
		// the hit first.
		timeToDeactivate -= time.deltaTime;
		if (timeToDeactivate <= 0f)
		{
			Deactivate();
		}
	}

	public void UpdaterLateUpdate(Updater.Time time)
	{
		// Not used
	}
	#endregion Script Lifecycle

	#region SaveLoad
	/// <summary>
	/// The target and both timers are saved, so a restored effect resumes its countdown and still
	/// knows whom to hit.
	/// </summary>
	protected override void SaveGameInternal(ISaveLoadContext ctx)
	{
		base.SaveGameInternal(ctx);
		ctx.Custom("target", target);
		ctx.Custom("hit", hit);
		ctx.Custom("timeToHit", timeToHit);
		ctx.Custom("timeToDeactivate", timeToDeactivate);
	}

	protected override void LoadGameInternal(ISaveLoadContext ctx)
	{
		_gameLoading = true;
		base.LoadGameInternal(ctx);
		target = (ITargetable)ctx.Custom("target", target);
		hit = (bool)ctx.Custom("hit");
		timeToHit = (float)ctx.Custom("timeToHit");
		timeToDeactivate = (float)ctx.Custom("timeToDeactivate");
	}
	#endregion SaveLoad
}
