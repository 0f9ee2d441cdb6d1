/*
 * Launches a projectile with a trigger collider on a gravity arc toward a target and reports how
 * it ended. The angle overload of Init computes the launch velocity with GetSpeed; physics then
 * moves the body while each updater tick counts the time in flight. The first trigger contact
 * stops the body, spawns an optional decal and sound, runs OnHit and raises OnBulletHit with its
 * result. If nothing is touched in time, the event fires with false instead.
 */
using UnityEngine;
using System;
using AL.SoundManager;

/// <summary>
/// Checkbox "Trigger" in the collider component of this prefab must be checked.
/// </summary>
[RequireComponent(typeof(Collider))]
[RequireComponent(typeof(Rigidbody))]
public class BulletProjectileBallistic : BulletControllerBase, Updater.IElement
{
	#region Variables
	[Tooltip("Deactivate delay time IF AND ONLY IF BallisticsDeactivate method is called!")]
	[SerializeField]
	private float _deactivateTime = 3;

	[Tooltip("Trigger collision (OnBulletHit) after number of seconds.")]
    [SerializeField]
    private float _collisionAfterTime = 10;

	[Header("Ballistic Sounds")]
	[SerializeField]
	private AudioClip _onFireSound;

	[SerializeField]
	private AudioClip _onHitSound;

	[Header("Decals")]
	[SerializeField]
	private GameObject _onHitDecalPrefab;

	[SerializeField]
	private float _decalScale = 1;

	/// <summary>
	/// Subscribers get the bullet and whether OnHit reported a real hit; the timeout path always
	/// passes false.
	/// </summary>
	private Action<BulletProjectileBallistic, bool> _OnBulletHit;
	/// <summary>
	/// Set by the first trigger contact or by the timeout, so the hit logic runs once per
	/// activation; OnDisable clears it.
	/// </summary>
	private bool _hit;
	private Rigidbody _RigidBody;
	private float _timeActive;
	private bool _gameLoading;
	#endregion Variables

	#region Updater Logic

	private static Updater.IGroup<BulletProjectileBallistic> _UpdaterGroup;
	private Updater.IElementState<BulletProjectileBallistic> _UpdaterElementState;
	#endregion Updater Logic

	#region Script Lifecycle
	public event Action<BulletProjectileBallistic, bool> OnBulletHit
	{
		add { _OnBulletHit += value; }
		remove { _OnBulletHit -= value; }
	}

	private Rigidbody Rigidbody
	{
		get
		{
			if (_RigidBody == null)
			{
				_RigidBody = GetComponent<Rigidbody>();
			}

			return _RigidBody;
		}
	}

    public string onFireSound
    {
        get
        {
            return _onFireSound != null ? _onFireSound.name : null;
        }
    }

    public string onHitSound
    {
        get
        {
            return _onHitSound != null ? _onHitSound.name : null;
        }
    }

	public override bool deactivateWithOwner
	{
		get
		{
			return false;
		}
	}

    protected override void Awake()
	{
		if (awaked) return;
		base.Awake();

		if (_UpdaterGroup == null)
		{
			_UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<BulletProjectileBallistic>();
        }

        _UpdaterElementState = _UpdaterGroup.CreateElementState(this);
	}

	/// <summary>
	/// The base signature only logs an error; callers must use the angle overload, which returns
	/// the launch velocity.
	/// </summary>
	public override void Init(BulletSettings settings, IShooter source, ITargetable target)
	{
		Log.LogError("Invalid Init() called");
	}

	/// <summary>
	/// Init bullet to be ready to start animation immediately.
	/// </summary>
	/// <param name="spawnAngle">angle in degrees at which the bullet is launched</param>
	public Vector3 Init(float spawnAngle, IShooter source, ITargetable target)
	{
		// No settings are passed to the base. SpawnPoint and target.aimTarget must be set, since
		// the velocity is aimed from one to the other.
		base.Init(null, source, target);

        Rigidbody.useGravity = true;

		_hit = false;

		var speed = GetSpeed(spawnAngle, SpawnPoint.position, target.aimTarget.transform.position);

		Rigidbody.velocity = speed;
		gameObject.transform.position = SpawnPoint.position;
		_timeActive = 0f;

        return speed;
    }

	protected override void OnDisable()
    {
		_UpdaterElementState.Enabled = false;
        _hit = false;
		_gameLoading = false;
		base.OnDisable();
    }

	public void UpdaterUpdate(Updater.Time time)
	{
		if (!_hit)
		{
			_timeActive += time.deltaTime;
			// A bullet that has touched nothing after _collisionAfterTime seconds reports a miss.
			if (_timeActive >= _collisionAfterTime)
			{
				_hit = true;
				if (_OnBulletHit != null)
				{
					_OnBulletHit(this, false);
				}
				_destroyOnLoad = true;
			}
		}
	}

	public void UpdaterLateUpdate(Updater.Time time)
	{
		// Not used
	}

	protected override void OnEnable()
	{
		_UpdaterElementState.Enabled = true;
		base.OnEnable();
		if (onFireSound != null && !_gameLoading)
		{
			SoundManager.instance.PlaySoundEffect(onFireSound, transform.position);
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!_hit)
		{
			_hit = true;

			// Stopping the body and turning off gravity keep the bullet at the contact point,
			// where the hit is taken.
			Rigidbody.velocity = Vector3.zero;
	        Rigidbody.useGravity = false;

			if (_onHitDecalPrefab != null)
            {
                DecalSpawner.Spawn(_onHitDecalPrefab, transform.position, _decalScale, 10f);
            }
            if (onHitSound != null)
            {
                SoundManager.instance.PlaySoundEffect(onHitSound, transform.position);
            }
			RaycastHit hit = new RaycastHit();
			hit.point = transform.position;
			bool isRealHit = OnHit(hit);
			if (_OnBulletHit != null)
			{
				_OnBulletHit(this, isRealHit);
			}
			_destroyOnLoad = true;
		}
	}

	/// <summary>
	/// If there's no newer method invoke than the current bullet will be disable after this period.
	/// </summary>
	public void BallisticsDeactivate()
	{
		DeactivateAfter(_deactivateTime);
	}

	#endregion Script Lifecycle

	#region Methods

	/// <summary>
	/// Returns the launch velocity that lands a projectile fired spawnAngle degrees above
	/// horizontal on target, using only the y component of Physics.gravity.
	/// </summary>
	private Vector3 GetSpeed(float spawnAngle, Vector3 source, Vector3 target)
    {
        var diff = target - source;
        var diffXZ = diff;
        diffXZ.y = 0f;

        // phi is the angle of the horizontal offset from +x. Turning the offset about Y by phi,
        // with the sign set by the side of z it lies on, swings it onto the x axis, leaving a 2D
        // problem in x and y. This needs a non-zero horizontal distance.
        var phi = Mathf.Acos(Vector3.Dot(diffXZ, Vector3.right) / diffXZ.magnitude);
        var right = diff.z > 0f;
        if (right)
        {
            diff = Quaternion.Euler(0f, phi * Mathf.Rad2Deg, 0f) * diff;
        }
        else
        {
            diff = Quaternion.Euler(0f, -phi * Mathf.Rad2Deg, 0f) * diff;
        }

        var start = Vector2.zero;
        var end = new Vector2(diff.x, diff.y);

        var x0 = start.x;
        var y0 = start.y;
        var x1 = end.x;
        var y1 = end.y;

        var tan = Mathf.Tan(spawnAngle * Mathf.Deg2Rad);

        // Fits y = a·x² + tan·x through the origin and the target. The target must lie below the
        // launch line (y1 < tan·x1), so that a is negative and the arc has a top.
        var a = (y1 - tan * x1) / (x1 * x1);
        var b = 0f;
        // c is the apex height of that parabola, and h is its height above the start.
        var c = b - tan * tan / (4 * a);

        var h = c - y0;

        // The time to fall from the apex gives the vertical launch speed, and dividing by
        // sin(angle) gives the full speed. Example: at 45 degrees, with the target 10 ahead at
        // equal height and gravity 9.81, a = -0.1, h = 2.5, time ≈ 0.71, vy ≈ 7.0 and speed ≈ 9.9.
        var time = Mathf.Sqrt(2 * h / -Physics.gravity.y);
        var vy = -Physics.gravity.y * time;

        var vxz = vy / Mathf.Sin(spawnAngle * Mathf.Deg2Rad);
        var speedVector = Quaternion.Euler(0f, 0f, spawnAngle) * Vector3.right;
        var speed = speedVector * vxz;

        // Undoes the earlier turn, so the velocity points toward the target again.
        if (right)
        {
            speed = Quaternion.Euler(0f, -phi * Mathf.Rad2Deg, 0f) * speed;
        }
        else
        {
            speed = Quaternion.Euler(0f, phi * Mathf.Rad2Deg, 0f) * speed;
        }

		return speed;
    }

	#endregion Methods

	#region SaveLoad
	protected override void SaveGameInternal(ISaveLoadContext ctx)
	{
		base.SaveGameInternal(ctx);
	    ctx.Custom("_timeActive", _timeActive);
		// Velocity is stored under the key speed and restored as is, so a loaded projectile
		// continues its arc.
		ctx.Custom("speed", Rigidbody.velocity);
	}

	protected override void LoadGameInternal(ISaveLoadContext ctx)
	{
		// Set before the base load, so OnEnable does not replay the fire sound.
		_gameLoading = true;
		base.LoadGameInternal(ctx);
	    _timeActive = (float)ctx.Custom("_timeActive");
		Rigidbody.velocity = (Vector3)ctx.Custom("speed");
    }
	#endregion SaveLoad
}
