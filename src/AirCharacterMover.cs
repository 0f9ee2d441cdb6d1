/*
 * Flies a unit through the states Init, Lifting, Flying, Landing and Landed, moving its transform
 * itself each update while the NavMeshAgent only plans and simulates the horizontal path.
 * SetDestination, SetLand and OnEnable switch states, and SubUpdate, called from the base class
 * update, moves the unit toward a flying point above the agent's next position or down to
 * landDestination. In Flying the agent is on and the obstacle is off. Lifting and Landing swap
 * these, with a stretched obstacle, and Landed keeps the obstacle on. Save and load record the
 * state and rebuild the agent and obstacle setup, and OnLoadFinished recalculates the flying path.
 */
using UnityEngine;
using UnityEngine.AI;

public class AirCharacterMover : CharacterMover
{
	/// <summary>
	/// Last position passed to SetDestination; it is the landing target and, while land is set, the
	/// reported destination.
	/// </summary>
	public Vector3 landDestination { get; private set; }

	[SerializeField]
	private NavMeshObstacle navObstacle;
	[SerializeField]
	private float landVerticalOffset;
	[SerializeField]
	private float stoppedMoveInterval;
	[SerializeField]
	private float stoppedMovingRadius;

	/// <summary>
	/// Built in Init from radius and speed and passed to every flying point lookup.
	/// </summary>
	private FlyUtils.GetFlyingPointData GetFlyingPointData;

	/// <summary>
	/// Carried between frames by UpdatePosition, so vertical motion keeps its speed from one frame
	/// to the next.
	/// </summary>
	float currentVerticalSpeed;
	/// <summary>
	/// Random value within plus or minus flyingHeightVariance, picked in Init and saved; it offsets
	/// wander targets and obstacle stretching.
	/// </summary>
	float flyingHeightOffset;
	Vector3 navObstacleDefaultSize;
	Vector3 navObstacleDefaultCenter;

	/// <summary>
	/// True while hovering at a reached destination with no path; OnDestinationChanged clears it.
	/// </summary>
	bool stoppedMoving;
	float timeToNextStoppedMove;

	State state;

	private const float LIFTING_MOVE_TO_TARGET_SPEED_RATIO = 0.33f;
	private const float DISTANCE_FROM_LAND_TOLERANCE = 0.1f;
	private const float DISTANCE_FROM_LAND_MOVE_HELP = 2f;

	/// <summary>
	/// Shared by all instances and created by the first Awake.
	/// </summary>
	private static Updater.IGroup<AirCharacterMover> _UpdaterGroup;

	enum State { Init, Lifting, Flying, Landing, Landed }

	public override Vector3 destination { get { return land ? landDestination : navAgent.destination; } }

	public override bool isAtDestination
	{
		get
		{
			if (land) return state == State.Landed;

			// Without land, arrival means no path and none pending while the agent is on the
			// NavMesh.
			if (!navAgent.hasPath && !navAgent.pathPending && navAgent.isOnNavMesh) return true;

			return false;
		}
	}

	public override float remainingDistance
	{
		get
		{
			// When landing, the remaining vertical drop is added: from the current height if the
			// unit is already over the target's location, otherwise from the flying height there.
			// Example: y 10, landDestination y 2, offset 1, over the target gives distance plus 7.
			if (land)
			{
				if (state == State.Landed)
					return 0f;

				if (IsOverPosition(landDestination))
					return UnitLocator.Distance(transform.position, landDestination) + (transform.position.y - landDestination.y - landVerticalOffset);
				else
					return UnitLocator.Distance(transform.position, landDestination) + (GetFlyingPoint(landDestination).y - landDestination.y - landVerticalOffset);
			}
			else
			{
				// A unit wandering around a reached destination counts as arrived.
				if (stoppedMoving)
					return 0f;

				return UnitLocator.Distance(transform.position, destination);
			}
		}
	}

	public override bool isMovingToDestination { get { return state == State.Landing || navAgent.hasPath; } }

	protected override void Awake()
	{
		// Init calls Awake again through the base class, so this guard keeps registration to one
		// time.
		if (awaked) return;

		if (_UpdaterGroup == null)
			_UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<AirCharacterMover>();
		_UpdaterElementState = _UpdaterGroup.CreateElementState(this);

		base.Awake();

		if (stoppedMoveInterval < 0f) stoppedMoveInterval = 0f;
		if (stoppedMovingRadius < 0f) stoppedMovingRadius = 0f;

		// SubUpdate moves the transform, so the agent only simulates its position and rotation.
		navAgent.updatePosition = false;
		navAgent.updateRotation = false;

		navObstacle.enabled = false;
		if (navObstacle != null)
			FlyUtils.InitAirNavObstacle(navObstacle, out navObstacleDefaultSize, out navObstacleDefaultCenter);
	}

	public override void Init(bool gameLoading, bool doSave, NavigationManager navigationManager, Animator animator, float walkingSpeedVariance, float flyingHeightVariance, float? initSpeed = null, float? acceleration = null, float? angularSpeed = null, float? speedMultiplier = null)
	{
		base.Init(gameLoading, doSave, navigationManager, animator, walkingSpeedVariance, flyingHeightVariance, initSpeed, acceleration, angularSpeed, speedMultiplier);

		currentVerticalSpeed = 0f;
		flyingHeightOffset = Random.Range(-1f, 1f) * flyingHeightVariance;
		GetFlyingPointData = FlyUtils.CreateFlyingPointData(radius, speed);

		stoppedMoving = false;
		timeToNextStoppedMove = stoppedMoveInterval;

		navObstacle.enabled = false;

		state = State.Init;
		// While loading, lifting is skipped here, because LoadGameInternal restores the saved
		// state.
		if (enabled && !gameLoading)
			SetLifting();
	}

	/// <summary>
	/// base.OnEnable is not called, so the agent is only turned on in Flying; during loading the
	/// agent and obstacle are left to LoadGameInternal.
	/// </summary>
	protected override void OnEnable()
	{
		_UpdaterElementState.Enabled = true;
		if (!_gameLoading)
		{
			if (state == State.Init)
				SetLifting();
			else if (state == State.Flying)
			{
				navAgent.enabled = true;
				navObstacle.enabled = false;
			}
			else
			{
				navAgent.enabled = false;
				navObstacle.enabled = true;
			}
		}
	}

	protected override void OnDisable()
	{
		base.OnDisable();

		if (navObstacle != null)
			navObstacle.enabled = false;
	}

	public override bool SetDestination(Vector3 position)
	{
		// Stored before the state check so landing always aims at the newest position; a landing
		// or landed unit that is no longer over it lifts off first.
		landDestination = position;

		if (state == State.Landing || state == State.Landed)
		{
			if (!IsOverPosition(position))
				SetLifting();
		}

		return base.SetDestination(position);
	}

	public override Vector3 GetNavMeshPoint(Vector3 position)
	{
		return navigationManager.GetFlyingNavMeshPoint(position);
	}

	public override void SetLand(bool land)
	{
		if (land != this.land)
		{
			this.land = land;
			// Landing starts here only when the unit is lifting over the target; from Flying,
			// SubUpdate starts it once the unit reaches the target horizontally.
			if (land)
			{
				if (state == State.Lifting && IsOverPosition(landDestination))
					SetLanding();
			}
			else if (state == State.Landing || state == State.Landed)
				SetLifting();
		}
	}

	protected override void SubUpdate(float deltaTime, bool hasPath)
	{
		switch (state)
		{
			case State.Lifting:
				{
					Vector3 position = transform.position;
					Quaternion rotation = transform.rotation;

					// Lifting climbs toward the flying point above the unit's own position.
					Vector3 target = GetFlyingPoint(position);

					UpdatePosition(ref position, target);

					if (FlyUtils.GetRotateTowardsUsingY(position, ref rotation, lookAtTarget, navAgent.angularSpeed * deltaTime))
					{
						transform.rotation = rotation;
						KeepNavAgentAndObstacleRotationYUp();
					}

					// Within 1 unit of flying height the agent takes over; e.g. target y 20 and
					// position y 19.2 switch to Flying.
					if (target.y - position.y <= 1f)
						SetFlying();

					transform.position = position;
				}
				break;
			case State.Flying:
				{
					Vector3 position = transform.position;
					Quaternion rotation = transform.rotation;

					if (!land)
					{
						if (!stoppedMoving)
						{
							// Stopping is detected only when wandering is enabled, using the
							// throttled hasPath from the base update.
							if (stoppedMovingRadius > 0f)
							{
								if (!hasPath && !pathPending && navAgent.isOnNavMesh)
									stoppedMoving = true;
							}
						}
						else
						{
							timeToNextStoppedMove -= deltaTime;
							if (timeToNextStoppedMove <= 0f)
							{
								timeToNextStoppedMove = stoppedMoveInterval;
								// Each interval the agent is sent to a random nearby point, so a
								// stopped unit keeps hovering around.
								navAgent.SetDestination(GetNavMeshPoint(GetNextStoppedMovePosition(position)));
							}
						}

						// The transform follows the agent's simulated next position, lifted to
						// flying height.
						Vector3 target = GetFlyingPoint(navAgent.nextPosition);

						UpdatePosition(ref position, target);

						if (FlyUtils.GetRotateTowardsUsingY(position, ref rotation, lookAtTarget, navAgent.angularSpeed * deltaTime))
						{
							transform.rotation = rotation;

							Vector3 euler = rotation.eulerAngles;
							if (euler.x != 0f || euler.z != 0f)
								navAgent.transform.rotation = Quaternion.Euler(0f, euler.y, 0f);
						}

						// Keeps the agent's base offset equal to the unit's height above the
						// flying NavMesh point.
						UpdateNavAgentBaseOffset(position);
						transform.position = position;
					}
					else
					{
						Vector3 navLandDestination = GetNavMeshPoint(landDestination);

						// The agent's destination is set again only when it differs from the
						// NavMesh point under landDestination.
						if (navAgent.destination != navLandDestination)
							navAgent.SetDestination(navLandDestination);

						float distance = Vector2.Distance(new Vector2(position.x, position.z), new Vector2(navLandDestination.x, navLandDestination.z));
						// Within 2 units horizontally, the agent is also moved straight toward its
						// destination at 0.1 units per second.
						if (distance < DISTANCE_FROM_LAND_MOVE_HELP)
							navAgent.Move((navAgent.destination - navigationManager.GetFlyingNavMeshPoint(position)).normalized * DISTANCE_FROM_LAND_TOLERANCE * deltaTime);

						{
							Vector3 target = GetFlyingPoint(navAgent.nextPosition);

							UpdatePosition(ref position, target);

							if (FlyUtils.GetRotateTowardsUsingY(position, ref rotation, lookAtTarget, navAgent.angularSpeed * deltaTime))
							{
								transform.rotation = rotation;
								KeepNavAgentAndObstacleRotationYUp();
							}

							distance = Vector2.Distance(new Vector2(position.x, position.z), new Vector2(navLandDestination.x, navLandDestination.z));
							// Within 0.1 units horizontally the unit snaps onto the target x and
							// z, stops the agent and starts Landing.
							if (distance <= DISTANCE_FROM_LAND_TOLERANCE)
							{
								position.x = navLandDestination.x;
								position.z = navLandDestination.z;
								navAgent.Stop();
								UpdatePosition(ref position, GetFlyingPoint(navLandDestination));
								SetLanding();
							}

							transform.position = position;
						}
					}
				}
				break;
			case State.Landing:
				{
					Vector3 position = transform.position;
					Quaternion rotation = transform.rotation;
					// Descends to landVerticalOffset above landDestination, and Landed follows
					// once the heights are approximately equal.
					Vector3 target = landDestination;
					target.y += landVerticalOffset;

					UpdatePosition(ref position, target);

					if (FlyUtils.GetRotateTowardsUsingY(position, ref rotation, lookAtTarget, navAgent.angularSpeed * deltaTime))
					{
						transform.rotation = rotation;
						KeepNavAgentAndObstacleRotationYUp();
					}

					transform.position = position;

					if (Mathf.Approximately(position.y, target.y))
						SetLanded();
				}
				break;
			case State.Landed:
				break;
		}
	}

	protected override void OnDestinationChanged()
	{
		stoppedMoving = false;
	}

	/// <summary>
	/// From Init or Flying the agent is turned off and a stretched obstacle turned on. From Landed
	/// the obstacle is already on and is only stretched again. From Lifting or Landing only the
	/// state changes.
	/// </summary>
	private void SetLifting()
	{
		if (state == State.Init || state == State.Flying)
		{
			SetNavAgentEnabled(false);
			KeepNavAgentAndObstacleRotationYUp();
			StretchNavObstacle();
			SetNavObstacleEnabled(true);
		}
		else if (state == State.Landed)
		{
			KeepNavAgentAndObstacleRotationYUp();
			StretchNavObstacle();
		}
		state = State.Lifting;
	}

	private void SetFlying()
	{
		SetNavObstacleEnabled(false);
		UnstretchNavObstacle();
		SetNavAgentEnabled(true);
		state = State.Flying;
	}

	/// <summary>
	/// Only leaving Flying needs the agent and obstacle swap, because Lifting already has the agent
	/// off and the obstacle stretched.
	/// </summary>
	private void SetLanding()
	{
		if (state == State.Flying)
		{
			SetNavAgentEnabled(false);
			KeepNavAgentAndObstacleRotationYUp();
			StretchNavObstacle();
			SetNavObstacleEnabled(true);
		}
		state = State.Landing;
	}

	private void SetLanded()
	{
		KeepNavAgentAndObstacleRotationYUp();
		UnstretchNavObstacle();
		state = State.Landed;
	}

	/// <summary>
	/// True when both points fall in the same UnitLocator location, not only on an exact match.
	/// </summary>
	private bool IsOverPosition(Vector3 position)
	{
		return UnitLocator.Location(position) == UnitLocator.Location(transform.position);
	}

	private Vector3 GetFlyingPoint(Vector3 position)
	{
		return FlyUtils.GetFlyingPoint(navigationManager, terrainSamplingType, GetFlyingPointData, position);
	}

	private Vector3 GetNextStoppedMovePosition(Vector3 position)
	{
		Vector3 result = navigationManager.GetFlyingPoint(terrainSamplingType, position);
		result.y += flyingHeightOffset;

		// Offset length is 0.5 to 1 times the radius, with the vertical part cut to 20%; e.g.
		// radius 10 gives up to 10 horizontally and up to 2 vertically.
		Vector3 random = Random.onUnitSphere * Random.Range(0.5f, 1f) * stoppedMovingRadius;
		random.y *= 0.2f;
		result += random;

		return result;
	}

	private void UpdatePosition(ref Vector3 position, Vector3 targetPosition)
	{
		FlyUtils.MoveGameObjectToPositionInterpolateY(ref position, targetPosition, navAgent.speed, navAgent.acceleration, ref currentVerticalSpeed,
			0.4f, DISTANCE_FROM_LAND_TOLERANCE);
	}

	private void KeepNavAgentAndObstacleRotationYUp()
	{
		FlyUtils.KeepRotationYUp(navAgent.transform);
	}

	private void UpdateNavAgentBaseOffset(Vector3 position)
	{
		// E.g. a flying NavMesh point at y 5 and a position at y 12 give a baseOffset of 7.
		navAgent.baseOffset = -(navigationManager.GetFlyingNavMeshPointY(position) - position.y);
	}

	private void UpdateNavAgentBaseOffset()
	{
		navAgent.baseOffset = -(navigationManager.GetFlyingNavMeshPointY(transform.position) - transform.position.y);
	}

	/// <summary>
	/// Before the agent is turned off its path is cleared; before it is turned on its base offset
	/// is matched to the current transform height.
	/// </summary>
	private void SetNavAgentEnabled(bool navAgentEnabled)
	{
		if (navAgentEnabled != navAgent.enabled)
		{
			if (navAgent.enabled)
			{
				if (navAgent.isOnNavMesh)
				{
					navAgent.Stop();
					navAgent.ResetPath();
				}
			}
			else
				UpdateNavAgentBaseOffset();

			FlyUtils.SetNavAgentEnabled(navAgent, navObstacle, navAgentEnabled);
		}
	}

	private void SetNavObstacleEnabled(bool navObstacleEnabled)
	{
		FlyUtils.SetAirNavObstacleEnabled(navAgent, navObstacle, navObstacleEnabled);
	}

	private void StretchNavObstacle()
	{
		Vector3 position = transform.position;
		position.y += flyingHeightOffset;
		// Always samples with TerrainRaycast, whatever the current terrainSamplingType is.
		FlyUtils.StretchNavObstacle(navigationManager, NavigationManager.SamplingType.TerrainRaycast, position, navObstacle, navObstacleDefaultSize, navObstacleDefaultCenter);
	}

	private void UnstretchNavObstacle()
	{
		FlyUtils.UnstretchNavObstacle(navObstacle, navObstacleDefaultSize, navObstacleDefaultCenter);
	}

	/// <summary>
	/// Set at load start and cleared in OnLoadFinished; while set, OnEnable leaves the agent and
	/// obstacle alone.
	/// </summary>
	bool _gameLoading;
	/// <summary>
	/// Flying destination read on load and applied in OnLoadFinished.
	/// </summary>
	Vector3 _destination_Save;

	protected override void SaveGameInternal(ISaveLoadContext ctx)
	{
		ctx.Custom("landDestination", landDestination);

		ctx.Custom("currentVerticalSpeed", currentVerticalSpeed);
		ctx.Custom("flyingHeightOffset", flyingHeightOffset);

		ctx.Custom("stoppedMoving", stoppedMoving);
		ctx.Custom("timeToNextStoppedMove", timeToNextStoppedMove);

		ctx.Custom("state", state);
		ctx.Custom("enabled", enabled);

		// Written only while the agent path is in use; LoadGameInternal reads it under the same
		// condition, so the two must stay in step.
		if (enabled && !land)
			ctx.Custom("destination", navAgent.destination);
	}

	protected override void LoadGameInternal(ISaveLoadContext ctx)
	{
		{
			_gameLoading = true;

			landDestination = (Vector3)ctx.Custom("landDestination");

			currentVerticalSpeed = (float)ctx.Custom("currentVerticalSpeed");
			flyingHeightOffset = (float)ctx.Custom("flyingHeightOffset");

			stoppedMoving = (bool)ctx.Custom("stoppedMoving");
			timeToNextStoppedMove = (float)ctx.Custom("timeToNextStoppedMove");

			state = (State)ctx.Custom("state");
			enabled = (bool)ctx.Custom("enabled");

			if (enabled && !land)
				_destination_Save = (Vector3)ctx.Custom("destination");
		}

		// Rebuilds the agent and obstacle setup for the loaded state. Init is not handled here,
		// and Landed ends with the agent off and the obstacle on.
		switch (state)
		{
			case State.Flying:
				SetNavObstacleEnabled(false);
				UnstretchNavObstacle();
				UpdateNavAgentBaseOffset();
				SetNavAgentEnabled(true);
				break;
			case State.Landed:
				SetNavAgentEnabled(false);
				SetNavObstacleEnabled(true);
				KeepNavAgentAndObstacleRotationYUp();
				UnstretchNavObstacle();
				break;
			case State.Landing:
				SetNavAgentEnabled(false);
				KeepNavAgentAndObstacleRotationYUp();
				StretchNavObstacle();
				SetNavObstacleEnabled(true);
				break;
			case State.Lifting:
				SetNavAgentEnabled(false);
				KeepNavAgentAndObstacleRotationYUp();
				StretchNavObstacle();
				SetNavObstacleEnabled(true);
				break;
		}
	}

	/// <summary>
	/// Rebuilds the saved flying path; if no path is found, the destination is assigned to the
	/// agent directly.
	/// </summary>
	public override void OnLoadFinished()
	{
		base.OnLoadFinished();
		if (enabled && !land && state == State.Flying)
			if (!CalculateAndSetPath(_destination_Save, true))
				navAgent.destination = _destination_Save;
		_gameLoading = false;
	}
}
