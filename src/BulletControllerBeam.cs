/*
 * Drives a beam that stays attached to the shooter's spawn point and damages whatever the child
 * FxBeam reports as its hit point a fixed number of times. Init parents the bullet to the spawn
 * point and loads the countdowns. Each UpdaterUpdate subtracts frame time, calls OnHit when a
 * check is due, catches up if one frame spans several intervals, and deactivates after activeTime
 * or once the source is gone. Deactivation reparents to the detached container first. Countdowns
 * and the cached interval are saved so a loaded beam resumes mid-sequence.
 */
using UnityEngine;
using static Updater;
using AL.SoundManager;
using Extensions.UnityEngine;

public class BulletControllerBeam : BulletControllerBase, Updater.IElement {
	[SerializeField] [Header("Beam Sounds")] private AudioClip _activeSound;
	public string activeSound { get { return (_activeSound == null ? null : _activeSound.name); } }

	[Tooltip("How long should the effect last")]
	[SerializeField] private float activeTime = 2f;

	[Tooltip("Time for first ray check")]
	[SerializeField] private float start= 0.5f;

	[Tooltip("Number of ray checks")][SerializeField] private int count = 4;
	[Tooltip("Time for last ray check")][SerializeField] private float end = 1.5f;

	/// <summary>
	/// Returns an interval differece between two neighbour ray checks.
	/// </summary>
	public float interval {
		// Spreads count checks evenly from start to end: start 0.5, end 1.5 and count 4 give 1/3,
		// so checks land at 0.5, 0.83, 1.17 and 1.5. A single check needs no interval.
		get {
			return count <= 1 ? 0 : (end - start) / (count-1);
		}
	}

	public override bool deactivateWithOwner {
		get {
			return true;
		}
	}

	/// <summary>
	/// Each ray check counts as one hit, so maxDamage scales with count.
	/// </summary>
	public override float maxHits {
		get {
			return count;
		}
	}

	private AudioSource _ActiveAudioSource; //play sound to the loop

	private float timeToNextHit;
	private float timeToDeactivate;
	private int remainingCount;
	
	/// <summary>
	/// Interval captured at Init and saved, so a loaded beam keeps the spacing it was fired with.
	/// </summary>
	private float _interval;
	
	FxBeam beam;
	
	/// <summary>
	/// One updater group shared by all beams and created by the first to wake; each instance
	/// registers an element that OnEnable and OnDisable switch on and off.
	/// </summary>
	static IGroup<BulletControllerBeam> _UpdaterGroup;
	IElementState<BulletControllerBeam> _UpdaterElementState;
	
	#region MonoBehaviour

	protected override void Awake() {
		if(awaked) return;
		base.Awake();
		if(_UpdaterGroup == null) _UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<BulletControllerBeam>();
		_UpdaterElementState = _UpdaterGroup.CreateElementState(this);

		// instantiate prefabs attached one of the children - used for beam damage areas 
		PrefabInstantiator.InstantiatePrefabsInChildren(transform);

		beam = GetComponentInChildren<FxBeam>();

		// Clamps inspector values so start is non-negative, end never precedes start and there is
		// at least one check.
		start = Mathf.Max(start, 0);
		end = Mathf.Max(start, end);
		count = Mathf.Max(count, 1);					
	}

	public override void Init(BulletSettings settings, IShooter source, ITargetable target) {
		base.Init(settings, source, target);

		timeToNextHit = start;
		timeToDeactivate = activeTime;
		remainingCount = count;
		_interval = interval;
		
		// Parenting to the spawn point makes the beam follow the shooter; the zeroed local
		// transform sets it exactly on that point.
		if (SpawnPoint != null) {
			transform.localScale = Vector3.one;
			transform.SetParent(SpawnPoint);
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}
	}

	protected override void OnDisable() {
		_UpdaterElementState.Enabled = false;
		base.OnDisable();
		
		timeToNextHit = 0;
		timeToDeactivate = 0;
		remainingCount = 0;
		
		// stop beam sound
		if (SoundManager.instanceExists && _ActiveAudioSource != null) {
			SoundManager.instance.StopSoundEffect(_ActiveAudioSource, 0.5f);
			_ActiveAudioSource = null;
		}

	}

	protected override void OnEnable() {
		_UpdaterElementState.Enabled = true;
		base.OnEnable();
		// start beam sound
		if (activeSound != null && SoundManager.instanceExists)
			_ActiveAudioSource = SoundManager.instance.PlaySoundEffectReference(activeSound, transform.position, true);
	}	
	
	public void UpdaterUpdate(Updater.Time time) {		

		// A lost shooter ends the beam immediately.
		if (source.IsNull()) {
			Deactivate();
			return;
		}
		
		if (remainingCount > 0) {
			timeToNextHit -= time.deltaTime;
		
			if(timeToNextHit <= 0) {
				// Overshoot past the due time; the next countdown itself restarts at a full
				// interval.
				float remainingTimeAfterLastHit = -timeToNextHit;
				timeToNextHit = _interval;
			
				RaycastHit hit = beam.hitPoint;
				OnHit(hit);
				remainingCount--;
			
				// Catch-up for long frames, reusing the same hit point: with an interval of 0.33,
				// an overshoot of 0.4 adds one extra hit and leaves 0.07 unused.
				while(remainingTimeAfterLastHit >= _interval && remainingCount > 0) {
					remainingTimeAfterLastHit -= _interval;
					OnHit(hit);
					remainingCount--;
				}
			}
		}
		
		timeToDeactivate -= time.deltaTime;
		if(timeToDeactivate <= 0) {
			Deactivate();
		}				
	}

	public void UpdaterLateUpdate(Updater.Time time) {		
	}
	#endregion
	
	public override void Deactivate() {
		// Detaches from the spawn point before returning, so the beam is not left parented to the
		// shooter.
		transform.SetParent(GameLogic.instance.detachedAttachmentsContainer);
		transform.localScale = Vector3.one;
		base.Deactivate();
	}

	public override void DeactivateAfter(float time) {
		transform.SetParent(GameLogic.instance.detachedAttachmentsContainer);
		transform.localScale = Vector3.one;
		base.DeactivateAfter(time);
	}

	protected override void SaveGameInternal(ISaveLoadContext ctx) {
		base.SaveGameInternal(ctx);
		ctx.Custom("timeToNextHit", timeToNextHit);
		ctx.Custom("timeToDeactivate", timeToDeactivate);
		ctx.Custom("remainingCount", remainingCount);
		ctx.Custom("_interval", _interval);
	}

	protected override void LoadGameInternal(ISaveLoadContext ctx) {
		base.LoadGameInternal(ctx);
		timeToNextHit = (float)ctx.Custom("timeToNextHit");
		timeToDeactivate = (float)ctx.Custom("timeToDeactivate");
		remainingCount = (int)ctx.Custom("remainingCount");
		_interval = (float)ctx.Custom("_interval");
	}
}
