/*
 * Fires a one-off area shot: after start seconds it runs a single OnHit at the bullet's position,
 * with the hit normal pointing back along its forward axis, and deactivates once activeTime has
 * elapsed. The hit flag and two countdowns are the only saved state; a loading flag silences the
 * fire sound on a restored shot.
 */
using UnityEngine;
using AL.SoundManager;
using static Updater;

public class BulletControllerShot : BulletControllerBase, Updater.IElement {
	[Header("Shot Sounds")][SerializeField] private AudioClip _onFireSound;
	public string onFireSound { get { return (_onFireSound == null ? null : _onFireSound.name); } }
	
	[Tooltip("How long should the effect last")]
	[SerializeField] private float activeTime = 2f;

	[Tooltip("Time for area check")][SerializeField] private float start= 0.5f;

	public override bool deactivateWithOwner {
		get {
			return false;
		}
	}

	private float timeToHit;
	private float timeToDeactivate;
	private bool hit;
	
	#region MonoBehaviour
	static IGroup<BulletControllerShot> _UpdaterGroup;
	IElementState<BulletControllerShot> _UpdaterElementState;
	protected override void Awake() {
		if(awaked) return;
		base.Awake();

		if(_UpdaterGroup == null) _UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<BulletControllerShot>();
		_UpdaterElementState = _UpdaterGroup.CreateElementState(this);

		// start is clamped to be non-negative.
		start = Mathf.Max(start, 0);
	}

	public override void Init(BulletSettings settings, IShooter source, ITargetable target) {
		base.Init(settings, source, target);
		hit = false;
		timeToHit = start;
		timeToDeactivate = activeTime;
		// Reads SpawnPoint without a null check, so Init needs a source that supplies a spawn
		// point.
		transform.position = SpawnPoint.position;
		transform.rotation = SpawnPoint.rotation;
	}

	protected override void OnDisable() {
		_UpdaterElementState.Enabled = false;
		base.OnDisable();
		hit = false;
		timeToHit = 0;
		timeToDeactivate = 0;
		_gameLoading = false;
	}

	protected override void OnEnable() {
		_UpdaterElementState.Enabled = true;
		base.OnEnable();
		
		// start fire shot
		if (onFireSound != null && !_gameLoading)
			SoundManager.instance.PlaySoundEffect(onFireSound, transform.position);
	}
	
	public void UpdaterUpdate(Updater.Time time){		
		// The hit flag makes the area check fire at most once per shot, even while timeToHit stays
		// at or below zero.
		if(!hit) {
			timeToHit -= time.deltaTime;			
		
			if(timeToHit <= 0) {
				hit = true;
		
				// Synthetic hit: the point is the bullet's own position and the normal faces back
				// along its forward direction.
				RaycastHit raycastHit = new RaycastHit();
				raycastHit.point = transform.position;
				raycastHit.normal = -transform.forward;
				OnHit(raycastHit);
			}
		}

		// Lifetime runs independently of the hit, so a shot whose activeTime is shorter than start
		// deactivates before it checks.
		timeToDeactivate -= time.deltaTime;
		if(timeToDeactivate <= 0) {
			Deactivate();
		}				
	}

	public void UpdaterLateUpdate(Updater.Time time){		
	}
	#endregion

	protected override void SaveGameInternal(ISaveLoadContext ctx) {
		base.SaveGameInternal(ctx);
		ctx.Custom("hit", hit);
		ctx.Custom("timeToHit", timeToHit);
		ctx.Custom("timeToDeactivate", timeToDeactivate);
	}

	private bool _gameLoading;
	
	protected override void LoadGameInternal(ISaveLoadContext ctx) {
		// Set before the shot is re-enabled so OnEnable does not replay the fire sound; OnDisable
		// clears it.
		_gameLoading = true;
		base.LoadGameInternal(ctx);
		hit = (bool)ctx.Custom("hit");
		timeToHit = (float)ctx.Custom("timeToHit");
		timeToDeactivate = (float)ctx.Custom("timeToDeactivate");
	}
}
