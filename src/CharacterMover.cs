/*
 * Base for unit movers built around a NavMeshAgent: it exposes the agent's settings, adds random
 * per-unit speed and avoidance variation, and drives a walking animator flag. UpdaterUpdate
 * samples hasPath every 0.2 seconds, passes that value to the subclass SubUpdate and toggles the
 * walking flag from it. Init must run before any movement, because it calls Awake, stores the
 * NavigationManager and decides from the area mask whether the unit flies. SaveGame and LoadGame
 * handle the shared fields and then pass the context to SaveGameInternal and LoadGameInternal.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

[DisallowMultipleComponent]
public abstract class CharacterMover : MonoBehaviour, IColliderTriggerComponent, Updater.IElement, ITerrainNavigator, ISaveLoad
{
	[SerializeField]
	protected NavMeshAgent navAgent;

	public abstract Vector3 destination { get; }

	public abstract bool isAtDestination { get; }

	public abstract float remainingDistance { get; }

	public abstract bool isMovingToDestination { get; }

	public Vector3 velocity { get { return navAgent.velocity; } set { navAgent.velocity = value; } }

	public float radius { get { return navAgent.radius; } }

	public float speed { get { return navAgent.speed; } set { navAgent.speed = value; } }

	public float angularSpeed { get { return navAgent.angularSpeed; } set { navAgent.angularSpeed = value; } }

	public float acceleration { get { return navAgent.acceleration; } set { navAgent.acceleration = value; } }

	public int areaMask { get { return navAgent.areaMask; } }

	public bool pathPending { get { return navAgent.pathPending; } }

	public bool hasPath { get { return navAgent.hasPath; } }

	public bool isPathStale { get { return navAgent.isPathStale; } }

	public NavMeshPath path { get { return navAgent.path; } set { navAgent.path = value; } }

	public NavMeshPathStatus pathStatus { get { return navAgent.pathStatus; } }

	public bool isOnNavMesh { get { return navAgent.isOnNavMesh; } }

	public float stoppingDistance { get { return navAgent.stoppingDistance; } set { navAgent.stoppingDistance = value; } }

	public int avoidancePriority { get { return navAgent.avoidancePriority; } set { navAgent.avoidancePriority = value; } }

	/// <summary>
	/// NavMesh target last set by SetDestination or CalculateAndSetPath; Init, Stop and OnDisable
	/// set it back to null.
	/// </summary>
	public Vector3? finalDestination { get; protected set; }

	public bool isFlyingType { get; private set; }
	public bool land { get; protected set; }

	protected bool doSave;
	protected NavigationManager navigationManager;
	protected Animator animator;
	protected bool animatorInitialized;
	protected Vector3 lookAtTarget;
	private bool walking;
	/// <summary>
	/// Picked in Init as 1 plus or minus walkingSpeedVariance, e.g. 0.8 to 1.2 for 0.2. It is only
	/// picked while 0, so later Init calls keep it.
	/// </summary>
	private float walkingSpeedModifier;
	private float defaultWalkingSpeed = 1f;
	private float defaultAnimatorWalkingSpeed = 1f;
	private float speedMultiplier = 1f;

	private const string ANIM_WALKING_NAME = "walking";
	private const string ANIM_WALKING_SPEED_NAME = "walking_speed";

	private static int animWalkingID = Animator.StringToHash(ANIM_WALKING_NAME);
	private static int animWalkingSpeedID = Animator.StringToHash(ANIM_WALKING_SPEED_NAME);

	/// <summary>
	/// The integer Random.Range excludes its upper bound, so priority shifts by -2 to 1.
	/// </summary>
	private const int AVOIDANCE_PRIORITY_VARIANCE = 2;

	protected bool animatorStartValuesSet;

	/// <summary>
	/// Throttled copy of hasPath used for SubUpdate and the walking flag.
	/// </summary>
	bool lastHasPath;

	float timeToNextCheckHasPath;
	const float CHECK_HAS_PATH_INTERVAL = 0.2f;

	protected bool awaked;

	protected Updater.IElementState _UpdaterElementState;

	protected NavigationManager.SamplingType terrainSamplingType;
	/// <summary>
	/// Counts overlapping terrain raycast areas: the first entry switches sampling to
	/// TerrainRaycast and the last exit switches it back to TerrainData.
	/// </summary>
	private int _terrainRaycastAreasCounter;

	public Animator Animator
	{
		get { return animator; }
		set
		{
			animator = value;
			if (animator != null)
				RefreshWalking();
		}
	}

	/// <summary>
	/// Runs its body only the first time, since Init calls it again; the component and agent start
	/// disabled.
	/// </summary>
	protected virtual void Awake()
	{
		if (awaked) return;
		awaked = true;

		defaultWalkingSpeed = navAgent.speed;

		enabled = false;
		navAgent.enabled = false;

		navAgent.avoidancePriority += UnityEngine.Random.Range(-AVOIDANCE_PRIORITY_VARIANCE, AVOIDANCE_PRIORITY_VARIANCE);
	}

	public virtual void Init(bool gameLoading, bool doSave, NavigationManager navigationManager, Animator animator, float walkingSpeedVariance = 0f, float flyingHeightVariance = 0f
		, float? initSpeed = null, float? acceleration = null, float? angularSpeed = null, float? speedMultiplier = null)
	{
		this.doSave = doSave;

		// Speed overrides come before Awake, so a first Awake reads the overridden agent speed as
		// the default walking speed.
		if (initSpeed != null)
		{
			navAgent.speed = (float)initSpeed;
			defaultWalkingSpeed = (float)initSpeed;
		}
		if (acceleration != null)
			navAgent.acceleration = (float)acceleration;
		if (angularSpeed != null)
			navAgent.angularSpeed = (float)angularSpeed;
		if (speedMultiplier != null)
			this.speedMultiplier = (float)speedMultiplier;

		Awake();

		this.navigationManager = navigationManager;

		this.animator = animator;

		if (walkingSpeedModifier == 0f)
			walkingSpeedModifier = 1f + UnityEngine.Random.Range(-walkingSpeedVariance, walkingSpeedVariance);

		// A flying unit's area mask must include every flyable area bit, and such units start with
		// land false.
		isFlyingType = (areaMask & navigationManager.flyableAreaMask) == navigationManager.flyableAreaMask;
		land = !isFlyingType;

		// Rebuilt from the default on each Init; e.g. default 3 and modifier 1.1 give 3.3.
		navAgent.speed = defaultWalkingSpeed * walkingSpeedModifier;
		_terrainRaycastAreasCounter = 0;

		navAgent.enabled = false;

		finalDestination = null;
	}

	protected virtual void OnEnable()
	{
		_UpdaterElementState.Enabled = true;
		navAgent.enabled = true;
	}

	protected virtual void OnDisable()
	{
		_UpdaterElementState.Enabled = false;
		navAgent.enabled = false;
		finalDestination = null;
	}

	void Start()
	{
		if (animator != null && animator.isInitialized)
			InitAnimator();
	}

	public void UpdaterUpdate(Updater.Time time)
	{
		// LoadGame starts this timer at a random point within the interval.
		timeToNextCheckHasPath -= time.deltaTime;
		if (timeToNextCheckHasPath <= 0f)
		{
			timeToNextCheckHasPath = CHECK_HAS_PATH_INTERVAL;
			lastHasPath = hasPath;
		}

		SubUpdate(time.deltaTime, lastHasPath);

		// The frame the animator first reports initialised sets the start values and the flag;
		// after that the flag only changes on transitions.
		if (!animatorInitialized)
		{
			animatorInitialized = animator != null && animator.isInitialized;
			if (animatorInitialized)
			{
				if (!animatorStartValuesSet)
					InitAnimator();

				if (lastHasPath)
					SetWalking();
				else
					SetNotWalking();
			}
		}
		else
		{
			if (lastHasPath)
			{
				if (!walking)
					SetWalking();
			}
			else
			{
				if (walking)
					SetNotWalking();
			}
		}
	}

	public void UpdaterLateUpdate(Updater.Time time)
	{
	}

	/// <summary>
	/// Turns toward lookAtTarget in the horizontal plane only, at most angularSpeed degrees per
	/// second; a target at the same x and z leaves the rotation untouched.
	/// </summary>
	protected void UpdateRotation2D(float deltaTime, Vector3 position)
	{
		Vector2 position2 = new Vector2(position.x, position.z);
		Vector2 lookAtTarget2 = new Vector2(lookAtTarget.x, lookAtTarget.z);
		Vector2 targetDir = lookAtTarget2 - position2;
		if (Mathf.Approximately(targetDir.sqrMagnitude, 0f))
			return;
		targetDir.Normalize();
		Vector3 actualTargetDir = new Vector3(targetDir.x, 0f, targetDir.y);
		Quaternion targetRotation = Quaternion.LookRotation(actualTargetDir);
		transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, navAgent.angularSpeed * deltaTime);
	}

	protected abstract void SubUpdate(float deltaTime, bool hasPath);

	/// <summary>
	/// Reads the animator's walking speed once and scales it, e.g. 1 × 1.1 × 2 gives 2.2. While
	/// loading, it sets the animator bool without changing the walking field.
	/// </summary>
	private void InitAnimator()
	{
		if (!animatorStartValuesSet)
		{
			defaultAnimatorWalkingSpeed = animator.GetFloat(animWalkingSpeedID);
			animator.SetFloat(animWalkingSpeedID, defaultAnimatorWalkingSpeed * walkingSpeedModifier * speedMultiplier);
			if (!GameLogic.isLoadingSaving)
			{
				if (navAgent.hasPath)
					SetWalking();
				else
					SetNotWalking();
			}
			else
				animator.SetBool(animWalkingID, navAgent.hasPath);
			animatorStartValuesSet = true;
		}
	}

	private void SetWalking()
	{
		walking = true;
		animator.SetBool(animWalkingID, true);
	}

	/// <summary>
	/// Stop can call this while no animator is assigned.
	/// </summary>
	private void SetNotWalking()
	{
		walking = false;
		if (animator != null)
			animator.SetBool(animWalkingID, false);
	}

	private void RefreshWalking()
	{
		animator.SetBool(animWalkingID, walking);
	}

	/// <summary>
	/// Snaps the position to the subclass NavMesh point. Returns false without a NavigationManager
	/// or when the agent rejects the point, leaving finalDestination unchanged.
	/// </summary>
	public virtual bool SetDestination(Vector3 position)
	{
		if (navigationManager == null)
			return false;

		Vector3 destination = GetNavMeshPoint(position);
		if (navAgent.SetDestination(destination))
		{
			if (navAgent.enabled && navAgent.isOnNavMesh)
				navAgent.Resume();
			finalDestination = destination;
			OnDestinationChanged();
			return true;
		}
		return false;
	}

	protected abstract void OnDestinationChanged();

	/// <summary>
	/// Computes the path from the NavMesh point under the current position and refreshes
	/// lastHasPath at once instead of waiting for the next sample. Unlike SetDestination, it stores
	/// the unsnapped destination, and notify false skips OnDestinationChanged.
	/// </summary>
	protected bool CalculateAndSetPath(Vector3 destination, bool notify = true)
	{
		if (navigationManager == null)
			return false;

		NavMeshPath newPath = new NavMeshPath();
		if (NavMesh.CalculatePath(GetNavMeshPoint(transform.position), GetNavMeshPoint(destination), areaMask, newPath))
		{
			path = newPath;
			if (navAgent.enabled && navAgent.isOnNavMesh)
				navAgent.Resume();
			lastHasPath = hasPath;
			finalDestination = destination;
			if (notify)
				OnDestinationChanged();
			return true;
		}
		return false;
	}

	public abstract Vector3 GetNavMeshPoint(Vector3 position);

	public virtual void SetLookAt(Vector3 target)
	{
		lookAtTarget = target;
	}

	public abstract void SetLand(bool land);

	public virtual void Stop()
	{
		if (navAgent.enabled && navAgent.isOnNavMesh)
		{
			navAgent.Stop();
			navAgent.ResetPath();
			finalDestination = null;
			SetNotWalking();
		}
	}

	public void SetSpeedRatio(float ratio)
	{
		navAgent.speed = defaultWalkingSpeed * walkingSpeedModifier * ratio;
	}

	public void ApplyVelocity(Vector3 velocity)
	{
		navAgent.velocity = velocity;
	}

	public void Warp(Vector3 newPosition)
	{
		navAgent.Warp(newPosition);
	}

	/// <summary>
	/// Uses the subclass destination; with ignoreHasPath false it does nothing unless the agent has
	/// a path.
	/// </summary>
	public void ForcePathRecalc(bool ignoreHasPath = false)
	{
		if (ignoreHasPath || navAgent.hasPath)
			CalculateAndSetPath(destination);
	}

	TerrainNavigatorType ITerrainNavigator.terrainNavigatorType
	{
		get { return isFlyingType ? TerrainNavigatorType.Flying : TerrainNavigatorType.Walking; }
	}

	void ITerrainNavigator.EnteredTerrainRaycastArea()
	{
		// The count is clamped at both ends, so an exit with no matching entry is ignored.
		if (_terrainRaycastAreasCounter < int.MaxValue)
		{
			_terrainRaycastAreasCounter++;
			if (_terrainRaycastAreasCounter == 1)
				terrainSamplingType = NavigationManager.SamplingType.TerrainRaycast;
		}
	}

	void ITerrainNavigator.ExitedTerrainRaycastArea()
	{
		if (0 < _terrainRaycastAreasCounter)
		{
			_terrainRaycastAreasCounter--;
			if (_terrainRaycastAreasCounter == 0)
				terrainSamplingType = NavigationManager.SamplingType.TerrainData;
		}
	}

	public event Action<IColliderTriggerComponent, int> OnCollidersDisabled;

	public void CollidersDisabled(int layer)
	{
		if (OnCollidersDisabled != null)
			OnCollidersDisabled(this, layer);
	}

	public void SaveGame(ISaveLoadContext ctx)
	{
		// A unit with doSave false writes nothing and is marked to be skipped on load.
		if (!doSave)
		{
			ctx.SkipOnLoad(true);
			return;
		}

		ctx.Custom("velocity", velocity);
		ctx.Custom("land", land);

		ctx.Custom("lookAtTarget", lookAtTarget);
		ctx.Custom(ANIM_WALKING_NAME, walking);
		ctx.Custom("walkingSpeedModifier", walkingSpeedModifier);

		ctx.Custom("navAgentSpeed", speed);

		SaveGameInternal(ctx);
	}

	public void LoadGame(ISaveLoadContext ctx)
	{
		// Keys must match those written in SaveGame, and the subclass part is read after the
		// shared fields.
		velocity = (Vector3)ctx.Custom("velocity");
		land = (bool)ctx.Custom("land");

		lookAtTarget = (Vector3)ctx.Custom("lookAtTarget");
		walking = (bool)ctx.Custom(ANIM_WALKING_NAME);
		walkingSpeedModifier = (float)ctx.Custom("walkingSpeedModifier");

		navAgent.speed = (float)ctx.Custom("navAgentSpeed");

		timeToNextCheckHasPath = UnityEngine.Random.Range(0f, CHECK_HAS_PATH_INTERVAL);

		LoadGameInternal(ctx);
	}

	protected virtual void SaveGameInternal(ISaveLoadContext ctx)
	{
	}

	protected virtual void LoadGameInternal(ISaveLoadContext ctx)
	{
	}

	public virtual void OnLoadFinished()
	{
	}
}
