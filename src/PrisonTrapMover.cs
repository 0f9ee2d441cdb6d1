/*
 * Moves a prison trap between its dock, the air and the ground through a per-frame state machine:
 * Docked, then Lift (animation), Lifting (rise to flying height), Flying (NavMeshAgent steering),
 * Landing (descent), Land (animation), and finally Grounded or Docked. Deploy and Dock set the
 * destination and moving state and start or reverse a transition, and Update then advances it
 * frame by frame. The agent only plans the route on a flying plane, and the trap's transform is
 * eased toward a flying point derived from the agent's next position. SetState switches the
 * component off on entering Docked or Grounded, so Update mainly runs while the trap is in motion.
 * SaveGame and LoadGame store the raw state, and OnLoadFinished rebuilds parenting, navigation
 * components and the animator from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using AL.SoundManager;


public class PrisonTrapMover : MonoBehaviour, IColliderTriggerComponent, ITerrainNavigator, ISaveLoad
{
	/// <summary>
	/// updatePosition is switched off, so the agent never moves the transform itself. It is enabled
	/// only while Flying.
	/// </summary>
	[SerializeField][Header("Air")]			private NavMeshAgent			navAgent;
	/// <summary>
	/// Enabled and stretched toward the terrain while lifting or landing, in place of the agent.
	/// </summary>
	[SerializeField]						private NavMeshObstacle			navObstacle;
	/// <summary>
	/// Turn rate handed to the FlyUtils rotate helpers when turning toward the dock or the deploy
	/// rotation.
	/// </summary>
	[SerializeField]						private float					rotationAngularSpeed			= 180f;
	[Header("Reparenting")]
	[SerializeField]						private ReparentData[]			_reparenting;

	/// <summary>
	/// Found on the same GameObject in Awake. Positions are applied to its transform, while some
	/// rotations act on this transform.
	/// </summary>
	private PrisonTrap			prisonTrap;
	public Transform			dock						{ get; private set; }
	/// <summary>
	/// Parent while away from the dock. It is transform.parent at Awake and is replaced in
	/// InitOwner.
	/// </summary>
	private Transform			flyParent;
	/// <summary>
	/// Created once in Init. Enabled under the fly parent and disabled under the dock.
	/// </summary>
	private SphereCollider		placementObstacle;
	private State				state;
	private MovingState			movingState;
	public  bool				isDocked					{ get { return state == State.Docked; } }
	/// <summary>
	/// True when the current rise starts from the dock or the current descent ends on it. It
	/// selects the dock-based branches in Update.
	/// </summary>
	private bool				isOverDock;
	public  bool				isOnGround					{ get { return state == State.Grounded; } }
	/// <summary>
	/// Set only while grounded, by RegisterOnSector.
	/// </summary>
	public	Sector				sector						{ get; private set; }
	FlyUtils.GetFlyingPointData	GetFlyingPointData;
	/// <summary>
	/// Carried between frames by ref through MoveGameObjectToPositionInterpolateY, and reset to
	/// zero on touch-down.
	/// </summary>
	private float				currentVerticalSpeed;
	private Vector3?			_destination;
	public	Vector3?			destination
	{
		get { return _destination; }
		private set
		{
			// destinationChanged fires only on a real change. LoadGame writes _destination
			// directly, so loading raises no event.
			if (_destination != value)
			{
				_destination = value;
				if (destinationChanged != null)
					destinationChanged(value);
			}
		}
	}
	/// <summary>
	/// Yaw applied while landing away from the dock. It is set and cleared together with
	/// destination.
	/// </summary>
	public Quaternion?				destinationRotation			{ get; private set; }
	public float					radius						{ get { return navAgent.radius; } }
	private NavigationManager		navigationManager;
	private SectorManager			sectorManager;
	private Animator				animator;
	/// <summary>
	/// Captured by InitAirNavObstacle, and restored by UnstretchNavObstacle after each stretch.
	/// </summary>
	private Vector3					navObstacleDefaultSize;
	private Vector3					navObstacleDefaultCenter;
	/// <summary>
	/// Horizontal snap distance for docking, also used as the speed of the final nudge toward the
	/// dock.
	/// </summary>
	private const float				DISTANCE_FROM_DOCK_TOLERANCE				= 0.2f;
	/// <summary>
	/// Within this horizontal distance of the dock the agent gets an extra push. It is also the
	/// re-path threshold while docking.
	/// </summary>
	private const float				DISTANCE_FROM_DOCK_MOVE_HELP				= 2f;
	/// <summary>
	/// Horizontal snap distance for a deploy destination, and the tolerance passed to the vertical
	/// move helper.
	/// </summary>
	private const float				DISTANCE_FROM_DESTIONATION_TOLERANCE		= 0.1f;
	/// <summary>
	/// Scales the wait gap beside the prison: prison radius 3 plus trap radius 1 gives 4, and 4 ×
	/// 1.1 = 4.4.
	/// </summary>
	private const float				WAIT_TO_DOCK_DISTANCE_MULTIPLIER			= 1.1f;
	
	/// <summary>
	/// Hashed once. The capitalised names are animator states that Update polls, and the lower-case
	/// names are parameters that get set.
	/// </summary>
	private const string			ANIM_STATE_IDLE_NAME						= "Idle";
	private static int				animStateIdleID								= Animator.StringToHash(ANIM_STATE_IDLE_NAME);
	protected const string			ANIM_STATE_DOCKED_NAME						= "Docked";
	protected static int			animStateDockedID							= Animator.StringToHash(ANIM_STATE_DOCKED_NAME);
	private const string			ANIM_STATE_FLY_NAME							= "Fly";
	private static int				animStateFlyID								= Animator.StringToHash(ANIM_STATE_FLY_NAME);
	private const string			ANIM_STATE_LAND_NAME						= "Land";
	private static int				animStateLandID								= Animator.StringToHash(ANIM_STATE_LAND_NAME);
	private const string			ANIM_STATE_LIFT_NAME						= "Lift";
	private static int				animStateLiftID								= Animator.StringToHash(ANIM_STATE_LIFT_NAME);
	private const string			ANIM_LIFT_NAME								= "lift";
	private static int				animLiftID									= Animator.StringToHash(ANIM_LIFT_NAME);
	private const string			ANIM_LAND_NAME								= "land";
	private static int				animLandID									= Animator.StringToHash(ANIM_LAND_NAME);
	private const string			ANIM_DOCK_NAME								= "dock";
	private static int				animDockID									= Animator.StringToHash(ANIM_DOCK_NAME);
	
	public event Action<bool>			isDockedChanged;
	public event Action<bool>			isOnGroundChanged;
	public event Action<Vector3?>		destinationChanged;
	public event Action					startedLifting;
	
	
	/// <summary>
	/// Non-null while the hover loop plays, which keeps StartHoverSound from starting a second one.
	/// </summary>
	private AudioSource			_HoverAudioSource;
	
	/// <summary>
	/// Awake is called by Unity and again by Init, and this flag lets its body run only once.
	/// </summary>
	private bool		awaked;
	
	private void Awake()
	{
		if (awaked)
		{
			return;
		}
		
		awaked						= true;
		prisonTrap					= GetComponent<PrisonTrap>();
		flyParent					= transform.parent;
		navAgent.enabled			= false;
		navAgent.updatePosition		= false;
		navAgent.updateRotation		= true;
		navObstacle.enabled			= false;
		
		// Default obstacle size and center must be captured before any stretch changes them.
		if (navObstacle != null)
		{
			FlyUtils.InitAirNavObstacle(navObstacle, out navObstacleDefaultSize, out navObstacleDefaultCenter);
		}
		
		AwakeReparenting();
		
		// Every trap starts docked with Update switched off.
		isOverDock				= true;
		state					= State.Docked;
		enabled					= false;
	}

	/// <summary>
	/// Calls Awake first so the components exist even when Init runs before Unity's Awake. On a
	/// game load, state and parenting are left for LoadGame and OnLoadFinished.
	/// </summary>
	public void Init(bool gameLoading, NavigationManager navigationManager, SectorManager sectorManager, Animator animator)
	{
		Awake();
		
		this.navigationManager		= navigationManager;
		this.sectorManager			= sectorManager;
		this.animator				= animator;
		
		// Visibility events turn the animator off and on while the trap is airborne.
		if (prisonTrap.rendererEvents != null)
		{
			prisonTrap.rendererEvents.becameVisible		+= new Action(OnRendererBecameVisible);
			prisonTrap.rendererEvents.becameInvisible	+= new Action(OnRendererBecameInvisible);
		}
		
		// Checking for null first keeps repeated Init calls from creating a second obstacle.
		if (placementObstacle == null)
		{
			placementObstacle		= FlyUtils.CreatePlacementObstacle(navigationManager, transform, radius);
		}
		
		navAgent.enabled			= false;
		navObstacle.enabled			= false;
		
		GetFlyingPointData			= FlyUtils.CreateFlyingPointData(radius, navAgent.speed);
		_terrainRaycastAreasCounter	= 0;
		
		if (!gameLoading)
		{
			ReparentingReparent(ReparentData.EReparentingTarget.Ground);
			
			currentVerticalSpeed	= 0;
			isOverDock				= true;
			state					= State.Docked;
			enabled					= false;
		}
	}
	
	/// <summary>
	/// A null flyParent falls back to the detached attachments container. When loading, parenting
	/// is left to OnLoadFinished.
	/// </summary>
	public void InitOwner(bool gameLoading, Transform flyParent, Transform dock)
	{
		this.dock		= dock;
		
		if (flyParent != null)
		{
			this.flyParent	= flyParent;
		}
		else
		{
			this.flyParent	= GameLogic.instance.detachedAttachmentsContainer;
		}
		
		if (!gameLoading)
		{
			SetDockParent();
			
			transform.localRotation	= Quaternion.identity;
		}
	}

	private void Start()
	{
	}

	private void Update()
	{
		// Frames are skipped while a save or load is in progress, so the fields are not advanced
		// half-restored.
		if (GameLogic.isLoadingSaving)
			return;
		
		switch (state)
		{
			case State.Docked:		break;
			case State.Grounded:	break;
			
			// Waits until the lift animation reaches the Fly state, then starts the climb. Until
			// then, over the dock the yaw follows the dock without keeping the agent's rotation.
			case State.Lift:
			{
				AnimatorStateInfo	animState	= animator.GetCurrentAnimatorStateInfo(0);
				if (animState.shortNameHash == animStateFlyID)
				{
					SetLifting();
				}
				else if (isOverDock)
				{
					Quaternion	rotation	= GetYUpRotation(dock.rotation);
					UpdatePrisonTrapRotation(rotation, false);
				}
				break;
			}

			// Climbs toward the flying point above the dock, or above the current spot after a
			// landing was reversed elsewhere.
			case State.Lifting:
			{
				Vector3		flyingPoint;
				if (isOverDock)
				{
					flyingPoint				= GetFlyingPoint(dock.position);
					UpdatePrisonTrapPosition(flyingPoint);
					
					Quaternion	yUpRotation	= GetYUpRotation(dock.rotation);
					UpdatePrisonTrapRotation(yUpRotation, true);
					KeepNavAgentAndObstacleRotationYUp();
				}
				else
				{
					flyingPoint				= GetFlyingPoint(transform.position);
					UpdatePrisonTrapPosition(flyingPoint);
					KeepNavAgentAndObstacleRotationYUp();
					
					UpdatePrisonTrapRotationToNavAgentRotation();
				}
				
				// The trap counts as airborne once it is 1 unit or less below the flying point.
				// For example, a flying point at y 10 and the trap at y 9.2 gives 0.8, so it
				// switches to Flying.
				if (flyingPoint.y - prisonTrap.transform.position.y <= 1f)
				{
					SetFlying();
				}
				
				break;
			}

			case State.Flying:
			{
				if (movingState == MovingState.ToDeploy)
				{
					if (destination != null)
					{
						Vector3		destinationPoint			= destination.Value;
						Vector3		toDestination				= navigationManager.GetFlyingNavMeshPoint(destinationPoint);
						// The path is re-issued when the target changed or the agent has neither a
						// path nor a pending one, so a lost path gets re-requested.
						if (navAgent.destination != toDestination || (!navAgent.pathPending && !navAgent.hasPath))
						{
							navAgent.SetDestination(toDestination);
							navAgent.Resume();
						}
						// The trap follows the agent's next position, lifted to flying height.
						Vector3		flyingPoint					= GetFlyingPoint(navAgent.nextPosition);
						
						UpdatePrisonTrapPosition(flyingPoint);
						KeepNavAgentAndObstacleRotationYUp();
						UpdatePrisonTrapRotationToNavAgentRotation();
						
						// Only the XZ distance counts, because the trap stays at flying height
						// until Landing.
						float distanceToDestination				= Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(destinationPoint.x, destinationPoint.z));
						if (distanceToDestination < DISTANCE_FROM_DESTIONATION_TOLERANCE)
						{
							transform.position		= new Vector3(destinationPoint.x, transform.position.y, destinationPoint.z);
							navAgent.Stop();
							isOverDock				= false;
							// Before landing, the trap snaps horizontally onto the destination and
							// isOverDock is cleared so Landing samples the ground.
							UpdatePrisonTrapPosition(navigationManager.GetFlyingNavMeshPoint(destinationPoint));
							SetLanding();
						}
					}
					else
					{
						// With no destination left, the trap flies back to the dock.
						movingState		= MovingState.ToDock;
					}
				}
				else if (movingState == MovingState.ToDock || movingState == MovingState.ToDockStopped)
				{
					// The trap heads for the dock only while the prison is on the ground, and
					// otherwise waits beside it.
					if (movingState == MovingState.ToDock)
					{
						if (!prisonTrap.prison.IsOnGround())
							movingState		= MovingState.ToDockStopped;
					}
					else if (movingState == MovingState.ToDockStopped)
					{
						if (prisonTrap.prison.IsOnGround())
							movingState		= MovingState.ToDock;
					}
					else
						movingState		= MovingState.ToDockStopped;
					
					Vector3		target;
					if (movingState == MovingState.ToDock)
					{
						target				= dock.position;
					}
					else
					{
						// The wait point lies on the line from the prison's center through the
						// trap, at the wait distance. If both share the same XZ, Normalize yields
						// zero and the target becomes the prison's center.
						Vector2		toTrapDir2D		= new Vector2(prisonTrap.transform.position.x, prisonTrap.transform.position.z) - new Vector2(prisonTrap.prison.transform.position.x, prisonTrap.prison.transform.position.z);
						toTrapDir2D.Normalize();
						float		waitDistance		= prisonTrap.prison.radius + prisonTrap.radius;
						waitDistance				*= WAIT_TO_DOCK_DISTANCE_MULTIPLIER;
						Vector2		targetOffset2D		= toTrapDir2D * waitDistance;
						Vector2		target2D			= new Vector2(prisonTrap.prison.transform.position.x, prisonTrap.prison.transform.position.z) + targetOffset2D;
						target				= new Vector3(target2D.x, prisonTrap.prison.transform.position.y, target2D.y);
					}
					
					Vector3		toDestination = navigationManager.GetFlyingNavMeshPoint(target);
					
					// Re-plans only if the target moved 2 or more units or there is no path, so
					// small dock movements don't restart the path every frame.
					if (Vector3.Distance(navAgent.destination, toDestination) >= DISTANCE_FROM_DOCK_MOVE_HELP || (!navAgent.pathPending && !navAgent.hasPath))
					{
						navAgent.SetDestination(toDestination);
						navAgent.Resume();
					}
					
					if (movingState == MovingState.ToDock)
					{
						float	distanceToDestination	= Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(dock.position.x, dock.position.z));
						// Near the dock, the agent is pushed toward its destination at
						// DISTANCE_FROM_DOCK_TOLERANCE units per second on top of its normal
						// steering.
						if (distanceToDestination < DISTANCE_FROM_DOCK_MOVE_HELP)
						{
							navAgent.Move((navAgent.destination - navigationManager.GetFlyingNavMeshPoint(transform.position)).normalized * DISTANCE_FROM_DOCK_TOLERANCE * Time.deltaTime);
						}
					}
					
					Vector3		flyingPoint		= GetFlyingPoint(navAgent.nextPosition);
					UpdatePrisonTrapPosition(flyingPoint);
					KeepNavAgentAndObstacleRotationYUp();
					UpdatePrisonTrapRotationToNavAgentRotation();
					
					if (movingState == MovingState.ToDock)
					{
						float	distanceToDestination	= Vector2.Distance(new Vector2(transform.position.x, transform.position.z), new Vector2(dock.position.x, dock.position.z));
						// Snaps onto the dock's XZ and sets isOverDock so Landing aims at the dock
						// position and rotation.
						if (distanceToDestination <= DISTANCE_FROM_DOCK_TOLERANCE)
						{
							transform.position	= new Vector3(dock.position.x, transform.position.y, dock.position.z);
							navAgent.Stop();
							isOverDock			= true;
							UpdatePrisonTrapPosition(navigationManager.GetFlyingNavMeshPoint(dock.transform.position));
							SetLanding();
						}
					}
				}
				
				break;
			}

			// Descends onto the dock, or onto the sampled ground point turning toward
			// destinationRotation.
			case State.Landing:
			{
				Vector3		groundPoint;
				if (isOverDock)
				{
					groundPoint					= dock.position;
					UpdatePrisonTrapPosition(groundPoint);
					
					Quaternion	yUpRotation		= GetYUpRotation(dock.rotation);
					UpdatePrisonTrapRotation(yUpRotation, true);
					KeepNavAgentAndObstacleRotationYUp();
				}
				else
				{
					groundPoint				= navigationManager.GetGroundPoint(terrainSamplingType, transform.position);
					UpdatePrisonTrapPosition(groundPoint);
					
					if (destinationRotation != null)
						FlyUtils.RotateTowardsY(prisonTrap.transform, destinationRotation.Value.eulerAngles.y, rotationAngularSpeed);
					KeepNavAgentAndObstacleRotationYUp();
				}
				
				// Touch-down is detected with Mathf.Approximately, then the position snaps and the
				// vertical speed resets before SetLand.
				if (Mathf.Approximately(prisonTrap.transform.position.y, groundPoint.y))
				{
					transform.position		= groundPoint;
					currentVerticalSpeed	= 0f;
					SetLand();
				}
				
				break;
			}

			// The land animation ends in Idle or Docked depending on the dock bool set in SetLand,
			// and that state decides Grounded or Docked.
			case State.Land:
			{
				int		animStateHash		= animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
				if (animStateHash == animStateIdleID)
				{
					SetGrounded();
				}
				else if (animStateHash == animStateDockedID)
				{
					SetDocked();
				}
				else if (isOverDock)
				{
					// Over the dock this uses the dock's full orientation, not just its yaw.
					Quaternion	rotation			= Quaternion.LookRotation(dock.forward, dock.up);
					UpdatePrisonTrapRotation(rotation, false);
				}
				break;
			}

			default:	break;
		}
	}

	/// <summary>
	/// Draws the dock and the agent's completed path, with corners projected onto the terrain.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		Gizmos.color					= Color.yellow;
		
		if (dock != null)
		{
			Gizmos.DrawSphere(dock.position, 0.5f);
		}
		
		if (navAgent != null && navAgent.pathStatus == NavMeshPathStatus.PathComplete)
		{
			for (int i = 0; i < navAgent.path.corners.Length - 1; i++)
			{
				Vector3		from				= navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, navAgent.path.corners[i]);
				Vector3		to					= navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, navAgent.path.corners[i + 1]);
				Gizmos.DrawLine(from, to);
			}
			
			for (int i = 0; i < navAgent.path.corners.Length; i++)
			{
				Gizmos.DrawSphere(navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, navAgent.path.corners[i]), 0.5f);
			}
		}
		
		if (navAgent != null)
		{
			Gizmos.DrawLine(transform.position, transform.position + transform.forward * navAgent.radius * 2f);
		}
	}
	
	/// <summary>
	/// Same check as the full overload, with the overlap flags thrown away.
	/// </summary>
	public bool CanDeploy(Vector3 desiredDestination, out Vector3 destination)
	{
		bool	overlappingMover;
		bool	overlappingLandDestination;
		return CanDeploy(desiredDestination, out destination, out overlappingMover, out overlappingLandDestination);
	}

	/// <summary>
	/// The position is projected onto the terrain by raycast before testing. landPosition gets that
	/// ground point even when the result is false, and the overlap flags do not affect the result.
	/// </summary>
	public bool CanDeploy(Vector3 position, out Vector3 landPosition, out bool overlappingMover, out bool overlappingLandDestination, IList<IMover> overlappingMovers = null, IList<MoveDestination> overlappingLandDestinations = null)
	{
		position						= navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, position);
		bool	overObstacle;
		PlacementObstacleCast(position, radius, true, out overObstacle, out overlappingMover, out overlappingLandDestination, overlappingMovers, overlappingLandDestinations);
		landPosition					= position;

		Vector3	destinationPoint;
		bool	insideMovingBoundary	= FlyUtils.IsDestinationInsideMovingBoundary(navigationManager, navAgent, position, out destinationPoint);
		return
			   !overObstacle
			&& insideMovingBoundary;
	}

	/// <summary>
	/// Stores a target without moving. DeployToSetDestination can launch it later, and
	/// destinationChanged fires on change.
	/// </summary>
	public bool SetDeployDestination(Vector3 destination, Quaternion rotation)
	{
		Vector3		landPosition;
		if (CanDeploy(destination, out landPosition))
		{
			destinationRotation			= rotation;
			this.destination			= landPosition;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only takes effect while docked or grounded, so a target in use during flight is kept.
	/// </summary>
	public void UnsetDeployDestination()
	{
		if (isDocked || isOnGround)
		{
			destinationRotation			= null;
			destination					= null;
		}
	}

	/// <summary>
	/// From Docked, Grounded or Land this starts the lift animation, and from Landing it climbs
	/// again at once. In Lift, Lifting or Flying, Update just picks up the new destination.
	/// </summary>
	public bool Deploy(Vector3 destination, Quaternion rotation)
	{
		Vector3		landPosition;
		if (CanDeploy(destination, out landPosition))
		{
			movingState					= MovingState.ToDeploy;
			
			destinationRotation			= rotation;
			this.destination			= landPosition;
			
			if (state == State.Docked || state == State.Grounded || state == State.Land)
			{
				SetLift();
			}
			else if (state == State.Landing)
			{
				SetLifting();
			}
			
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// destinationRotation is read as a value, since this class otherwise sets and clears it
	/// together with destination.
	/// </summary>
	public bool DeployToSetDestination()
	{
		if (destination != null)
		{
			if (Deploy(destination.Value, destinationRotation.Value))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Reverses the current move. Over the dock a rise becomes a descent. Elsewhere a descent or a
	/// grounded trap lifts off again. A flying trap only changes its target.
	/// </summary>
	public void Dock()
	{
		if (state != State.Docked)
		{
			movingState						= MovingState.ToDock;
			
			destinationRotation				= null;
			destination						= null;
			
			if (isOverDock)
			{
				if (state == State.Lifting)
				{
					SetLanding();
				}
				else if (state == State.Lift)
				{
					SetLand();
				}
			}
			else
			{
				if (state == State.Landing)
				{
					SetLifting();
				}
				else if (state == State.Land || state == State.Grounded)
				{
					SetLift();
				}
			}
		}
	}

	/// <summary>
	/// Detaches the trap, leaves its sector and switches off obstacles, agent, effects and Update.
	/// </summary>
	public void Destroyed()
	{
		transform.SetParent(GameLogic.instance.detachedAttachmentsContainer);
		StopHoverSound();
		
		if (isOnGround)
		{
			DeregisterOnSector();
		}
		
		placementObstacle.enabled			= false;
		navAgent.enabled					= false;
		navObstacle.enabled					= false;
		DisableFlyEffects();
		enabled								= false;
	}
	
	/// <summary>
	/// Stops the hover loop so it does not outlive the object.
	/// </summary>
	private void OnDestroy()
	{
		StopHoverSound();
	}

	private void PlacementObstacleCast(Vector3 position, float radius, bool ignoreFlyingMovers, out bool overObstacle, out bool overMover, out bool overLandDestination, IList<IMover> overMovers, IList<MoveDestination> overLandDestinations)
	{
		FlyUtils.PlacementObstacleCast(navigationManager, NavigationManager.SamplingType.TerrainRaycast, prisonTrap, position, radius, ignoreFlyingMovers, out overObstacle, out overMover, out overLandDestination, overMovers, overLandDestinations);
	}

	/// <summary>
	/// Enabled and the events change only when Docked or Grounded is entered or left. For example,
	/// Land to Grounded switches Update off and raises isOnGroundChanged(true). The Docked check
	/// runs first.
	/// </summary>
	private void SetState(State newState)
	{
		if (newState != state)
		{
			State	prevState		= state;
			state					= newState;
			
			if (newState == State.Docked || prevState == State.Docked)
			{
				enabled				= newState != State.Docked;
				
				if (isDockedChanged != null)
				{
					isDockedChanged(newState == State.Docked);
				}
			}
			else if (newState == State.Grounded || prevState == State.Grounded)
			{
				enabled				= newState != State.Grounded;
				
				if (isOnGroundChanged != null)
				{
					isOnGroundChanged(newState == State.Grounded);
				}
			}
		}
	}
	
	/// <summary>
	/// Deregisters first so the trap is in at most one sector. No sector at the position leaves
	/// sector null.
	/// </summary>
	private void RegisterOnSector()
	{
		if (sector != null)
		{
			DeregisterOnSector();
		}
		
		sector			= sectorManager.GetSector(transform.position);
		
		if (sector != null)
		{
			sector.RegisterMover(prisonTrap);
		}
	}
	
	private void DeregisterOnSector()
	{
		if (sector != null)
		{
			sector.DeregisterMover(prisonTrap);
			sector		= null;
		}
	}
	
	/// <summary>
	/// Uses the current terrainSamplingType, while CanDeploy and the obstacle stretch always
	/// raycast.
	/// </summary>
	private Vector3 GetFlyingPoint(Vector3 position)
	{
		return FlyUtils.GetFlyingPoint(navigationManager, terrainSamplingType, GetFlyingPointData, position);
	}

	private void UpdatePrisonTrapPosition(Vector3 targetPosition)
	{
		FlyUtils.MoveGameObjectToPositionInterpolateY(prisonTrap.transform, navAgent, targetPosition, navAgent.speed, navAgent.acceleration, ref currentVerticalSpeed, 0.3f, DISTANCE_FROM_DESTIONATION_TOLERANCE);
	}
	
	private void UpdatePrisonTrapRotation(Quaternion targetRotation, bool keepNavAgentRotation = true)
	{
		FlyUtils.RotateGameObjectToRotation(transform, navAgent, targetRotation, rotationAngularSpeed, keepNavAgentRotation);
	}
	
	private void UpdatePrisonTrapRotationToNavAgentRotation()
	{
		FlyUtils.RotateGameObjectToNavAgentRotation(prisonTrap.transform, navAgent);
	}

	private Quaternion GetYUpRotation(Quaternion sourceRotation)
	{
		return FlyUtils.GetYUpRotation(sourceRotation);
	}
	
	private void SetNavAgentEnabled(bool navAgentEnabled)
	{
		FlyUtils.SetNavAgentEnabled(navAgent, navObstacle, navAgentEnabled);
	}
	
	private void SetNavObstacleEnabled(bool navObstacleEnabled)
	{
		FlyUtils.SetAirNavObstacleEnabled(navAgent, navObstacle, navObstacleEnabled);
	}
	
	private void KeepNavAgentAndObstacleRotationYUp()
	{
		FlyUtils.KeepRotationYUp(navAgent.transform);
	}

	private float GetDeltaHeightForNavObstacle()
	{
		return FlyUtils.GetDeltaHeightForNavObstacle(navigationManager, terrainSamplingType, transform.position);
	}
	private void StretchNavObstacle()
	{
		FlyUtils.StretchNavObstacle(navigationManager, NavigationManager.SamplingType.TerrainRaycast, transform.position, navObstacle, navObstacleDefaultSize, navObstacleDefaultCenter);
	}
	
	private void UnstretchNavObstacle()
	{
		FlyUtils.UnstretchNavObstacle(navObstacle, navObstacleDefaultSize, navObstacleDefaultCenter);
	}
	
	private void MoveNavAgentToFlyPlane()
	{
		FlyUtils.MoveNavAgentToFlyPlane(navigationManager, navAgent);
	}
	
	/// <summary>
	/// Docked traps need no placement obstacle, and SetFlyParent turns it back on.
	/// </summary>
	private void SetDockParent()
	{
		FlyUtils.SetDockParent(transform, dock, navAgent);
		placementObstacle.enabled		= false;
	}

	private void SetFlyParent()
	{
		placementObstacle.enabled		= true;
		FlyUtils.SetFlyParent(transform, flyParent, navAgent);
	}

	/// <summary>
	/// Resets the local pose under the dock before raising isDockedChanged.
	/// </summary>
	private void SetDocked()
	{
		transform.localPosition			= Vector3.zero;
		transform.localRotation			= Quaternion.identity;
		navAgent.transform.localRotation = Quaternion.identity;
		
		animator.ResetTrigger(animLandID);
		animator.ResetTrigger(animLiftID);
		
		ReparentingReparent(ReparentData.EReparentingTarget.Ground);
		
		SetState(State.Docked);
	}

	/// <summary>
	/// Clears the target, which fires destinationChanged, and registers with a sector before
	/// switching Update off.
	/// </summary>
	private void SetGrounded()
	{
		destinationRotation				= null;
		destination						= null;
		
		animator.ResetTrigger(animLandID);
		animator.ResetTrigger(animLiftID);
		
		ReparentingReparent(ReparentData.EReparentingTarget.Ground);
		
		RegisterOnSector();
		SetState(State.Grounded);
	}
	
	/// <summary>
	/// Clears isOverDock, swaps the obstacle for the agent, and moves the agent onto the fly plane
	/// before enabling it.
	/// </summary>
	private void SetFlying()
	{
		isOverDock						= false;
		SetNavObstacleEnabled(false);
		UnstretchNavObstacle();
		MoveNavAgentToFlyPlane();
		SetNavAgentEnabled(true);
		
		SetState(State.Flying);
	}
	
	/// <summary>
	/// Coming from Lift, this re-parents and raises the obstacle. Coming from Landing these are
	/// already in place. The animator is halted when not visible.
	/// </summary>
	private void SetLifting()
	{
		if (startedLifting != null)
			startedLifting();
		
		if (state == State.Lift)
		{
			SetFlyParent();
			KeepNavAgentAndObstacleRotationYUp();
			StretchNavObstacle();
			SetNavObstacleEnabled(true);
		}
		
		if (!prisonTrap.rendererEvents.isVisible)
		{
			animator.Stop();
			animator.enabled		= false;
		}
		
		StartHoverSound();
		SetState(State.Lifting);
	}

	/// <summary>
	/// Only a transition from Flying swaps the agent for the obstacle, since the obstacle is
	/// already active when coming from Lifting.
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
		
		if (!prisonTrap.rendererEvents.isVisible)
		{
			animator.Stop();
			animator.enabled		= false;
		}
		
		SetState(State.Landing);
	}

	/// <summary>
	/// Re-enables the animator, which may have been off while invisible. Leaving the ground also
	/// leaves the sector.
	/// </summary>
	private void SetLift()
	{
		if (!animator.enabled)
			animator.enabled		= true;
		
		animator.ResetTrigger(animLandID);
		animator.SetTrigger(animLiftID);
		
		ReparentingReparent(ReparentData.EReparentingTarget.Air);
		
		if (isOnGround)
		{
			SetState(State.Lift);
			
			DeregisterOnSector();
		}
		else
		{
			SetState(State.Lift);
		}
	}

	/// <summary>
	/// The dock bool picks the Docked or Idle end of the land animation. A disabled animator
	/// restarts at a random Fly phase and is updated once before the trigger is set again.
	/// </summary>
	private void SetLand()
	{
		if (state == State.Landing)
		{
			if (isOverDock)
			{
				SetDockParent();
			}
			
			SetNavObstacleEnabled(false);
			UnstretchNavObstacle();
		}
		
		animator.SetBool(animDockID, isOverDock);
		
		animator.ResetTrigger(animLiftID);
		animator.SetTrigger(animLandID);
		
		if (!animator.enabled)
		{
			animator.enabled	= true;
			animator.Play(animStateFlyID, 0, UnityEngine.Random.Range(0f, 1f));
			animator.Update(0f);
		}
		
		animator.ResetTrigger(animLiftID);
		animator.SetTrigger(animLandID);
		
		StopHoverSound();
		
		SetState(State.Land);
	}
	
	private void AwakeReparenting()
	{
	}

	private void ReparentingReparent(ReparentData.EReparentingTarget reparentTarget)
	{
		ReparentData.ReparentAll(_reparenting, reparentTarget);
	}
	
	private void EnableFlyEffects()
	{
		// includeInactive is true, so an inactive effects child is still found.
		MoverFlyFX	moverFlyFX	= GetComponentInChildren<MoverFlyFX>(true);
		if (moverFlyFX != null)
		{
			moverFlyFX.gameObject.SetActive(true);
		}
	}
	
	private void DisableFlyEffects()
	{
		MoverFlyFX	moverFlyFX	= GetComponentInChildren<MoverFlyFX>(true);
		if (moverFlyFX != null)
		{
			moverFlyFX.gameObject.SetActive(false);
		}
	}
	
	private void StartHoverSound()
	{
		// Plays only if no loop is active and a SoundManager exists.
		if (_HoverAudioSource == null && SoundManager.instanceExists)
		{
			_HoverAudioSource				= SoundManager.instance.PlaySoundEffectReference(prisonTrap.prison.structureSettings.commonStructureSettings.hoverSound, transform, true);
		}
	}
	
	private void StopHoverSound()
	{
		if (SoundManager.instanceExists && _HoverAudioSource != null)
		{
			SoundManager.instance.StopSoundEffect(_HoverAudioSource);
			_HoverAudioSource				= null;
		}
	}
	
	#region -= TERRAIN RAYCAST AREAS =-
	
	/// <summary>
	/// Raycast sampling is used while inside at least one raycast area, and TerrainData otherwise.
	/// </summary>
	protected NavigationManager.SamplingType	terrainSamplingType;
	private int						_terrainRaycastAreasCounter;
	
	TerrainNavigatorType	ITerrainNavigator.terrainNavigatorType		{ get { return TerrainNavigatorType.Both; } }
	
	void ITerrainNavigator.EnteredTerrainRaycastArea()
	{
		// The counter saturates at int.MaxValue and never drops below zero. Only the transitions
		// between 0 and 1 change the sampling type.
		if (_terrainRaycastAreasCounter < int.MaxValue)
		{
			_terrainRaycastAreasCounter++;
			
			if (_terrainRaycastAreasCounter == 1)
			{
				terrainSamplingType		= NavigationManager.SamplingType.TerrainRaycast;
			}
		}
	}
	
	void ITerrainNavigator.ExitedTerrainRaycastArea()
	{
		if (0 < _terrainRaycastAreasCounter)
		{
			_terrainRaycastAreasCounter--;
			
			if (_terrainRaycastAreasCounter == 0)
			{
				terrainSamplingType		= NavigationManager.SamplingType.TerrainData;
			}
		}
	}
	
	#endregion
	
	#region - colliders -
	
	public event Action<IColliderTriggerComponent, int> OnCollidersDisabled;
	
	/// <summary>
	/// Forwards the disabled layer to listeners together with this component.
	/// </summary>
	public void CollidersDisabled(int layer)
	{
		if (OnCollidersDisabled != null)
		{
			OnCollidersDisabled(this, layer);
		}
	}
	
	#endregion - colliders -
	
	#region - ANIMATOR -
	
	/// <summary>
	/// Airborne traps resume the animator at a random Fly phase.
	/// </summary>
	protected virtual void OnRendererBecameVisible()
	{
		if (!isOnGround && !isDocked && !animator.enabled)
		{
			animator.enabled		= true;
			animator.Play(animStateFlyID, 0, UnityEngine.Random.Range(0f, 1f));
			animator.Update(0f);
		}
	}
	
	protected virtual void OnRendererBecameInvisible()
	{
		// Lift and Land keep their animator running, because Update waits on its state to finish
		// them.
		if (!isOnGround && !isDocked)
		{
			if (state == State.Flying ||
				state == State.Lifting ||
				state == State.Landing
				)
			{
				animator.Stop();
				animator.enabled	= false;
			}
		}
	}
	
	/// <summary>
	/// These state callbacks repeat Update's polling, and the state checks make whichever fires
	/// second do nothing.
	/// </summary>
	private void OnAnimatorStateEnterFly()
	{
		if (state == State.Lift)
		{
			SetLifting();
		}
	}
	
	private void OnAnimatorStateExitFly()
	{
	}
	
	private void OnAnimatorStateEnterIdle()
	{
		if (state == State.Land)
		{
			SetGrounded();
		}
	}
	
	private void OnAnimatorStateEnterDocked()
	{
		if (state == State.Land)
		{
			SetDocked();
		}
	}
	
	#endregion - ANIMATOR -
	
	#region - SAVE LOAD -
	
	/// <summary>
	/// Held until OnLoadFinished, because the agent is only enabled there.
	/// </summary>
	private Vector3		_loadedNavAgentDestination;
	private Vector3		_loadedNavAgentVelocity;
	
	/// <summary>
	/// A dead trap saves only the alive flag. The keys and their order must match LoadGame, and the
	/// agent's route is saved only while Flying.
	/// </summary>
	public void SaveGame(ISaveLoadContext ctx)
	{
		bool		isAlive		= prisonTrap.isAlive;
		ctx.Custom("prisonTrap.IsAlive",	prisonTrap.isAlive);
		
		if (isAlive)
		{
			ctx.Custom("enabled",	enabled);
			ctx.Custom("sector",	sector);
			
			if (SaveLoadUtils.SaveMaybe(_destination.HasValue, ctx, "_destination"))
				ctx.Custom("_destination", _destination.Value);
			
			if (SaveLoadUtils.SaveMaybe(destinationRotation.HasValue, ctx, "destinationRotation"))
				ctx.Custom("destinationRotation", destinationRotation.Value);
			
			ctx.Custom("state",					state);
			ctx.Custom("movingState",			movingState);
			ctx.Custom("isOverDock",			isOverDock);
			ctx.Custom("currentVerticalSpeed",	currentVerticalSpeed);
			
			if (state == State.Flying)
			{
				ctx.Custom("navAgent.destination",	navAgent.destination);
				ctx.Custom("navAgent.velocity",		navAgent.velocity);
			}
		}
	}

	/// <summary>
	/// Writes the fields directly, bypassing SetState and the destination setter, so no events
	/// fire.
	/// </summary>
	public void LoadGame(ISaveLoadContext ctx)
	{
		bool		isAlive			= (bool)ctx.Custom("prisonTrap.IsAlive");
		
		if (isAlive)
		{
			enabled					= (bool)ctx.Custom("enabled");
			sector					= (Sector)ctx.Custom("sector", sector);
			
			if (SaveLoadUtils.LoadMaybe(ctx, "_destination"))
				_destination		= (Vector3)ctx.Custom("_destination");
			
			if (SaveLoadUtils.LoadMaybe(ctx, "destinationRotation"))
				destinationRotation	= (Quaternion)ctx.Custom("destinationRotation");
			
			state					= (State)ctx.Custom("state");
			movingState				= (MovingState)ctx.Custom("movingState", movingState);
			isOverDock				= (bool)ctx.Custom("isOverDock");
			currentVerticalSpeed	= (float)ctx.Custom("currentVerticalSpeed");
			
			if (state == State.Flying)
			{
				_loadedNavAgentDestination	= (Vector3)ctx.Custom("navAgent.destination");
				_loadedNavAgentVelocity		= (Vector3)ctx.Custom("navAgent.velocity");
			}
		}
	}
	
	/// <summary>
	/// Rebuilds parenting, obstacle, agent and reparenting to match the loaded state, and overrides
	/// the loaded enabled flag.
	/// </summary>
	public void OnLoadFinished(bool ignoreAnimator)
	{
		if (prisonTrap.isAlive)
		{
			switch (state)
			{
				case State.Docked:
				{
					enabled						= false;
					SetDockParent();
					SetNavObstacleEnabled(false);
					UnstretchNavObstacle();
					SetNavAgentEnabled(false);
					
					transform.localPosition						= Vector3.zero;
					transform.localRotation						= Quaternion.identity;
					navAgent.transform.localRotation	= Quaternion.identity;
					
					ReparentingReparent(ReparentData.EReparentingTarget.Ground);
					break;
				}
				
				case State.Grounded:
				{
					enabled						= false;
					SetFlyParent();
					SetNavObstacleEnabled(false);
					UnstretchNavObstacle();
					SetNavAgentEnabled(false);
					
					ReparentingReparent(ReparentData.EReparentingTarget.Ground);
					break;
				}
				
				case State.Flying:
				{
					enabled						= true;
					SetFlyParent();
					SetNavObstacleEnabled(false);
					UnstretchNavObstacle();
					MoveNavAgentToFlyPlane();
					SetNavAgentEnabled(true);

					ReparentingReparent(ReparentData.EReparentingTarget.Air);
					StartHoverSound();
					break;
				}
				
				case State.Lifting:
				case State.Landing:
				{
					enabled						= true;
					SetFlyParent();
					SetNavAgentEnabled(false);
					StretchNavObstacle();
					SetNavObstacleEnabled(true);
					
					ReparentingReparent(ReparentData.EReparentingTarget.Air);
					StartHoverSound();
					break;
				}
				
				case State.Lift:
				case State.Land:
				{
					enabled						= true;
					if (isOverDock)
					{
						SetDockParent();
					}
					else
					{
						SetFlyParent();
					}
					
					SetNavObstacleEnabled(false);
					UnstretchNavObstacle();
					SetNavAgentEnabled(false);
					
					ReparentingReparent(ReparentData.EReparentingTarget.Air);
					break;
				}
			}
			
			// The airborne states restart Fly at a random phase and apply one update, and the
			// animator is then left on only if visible. Lift and Land restart their clips from the
			// beginning.
			if (!ignoreAnimator)
			{
				switch (state)
				{
					case State.Lifting:
					case State.Flying:
					case State.Landing:
						animator.enabled			= true;
						animator.Play(animStateFlyID, 0, UnityEngine.Random.Range(0f, 1f));
						animator.Update(0f);
						animator.enabled			= prisonTrap.rendererEvents.isVisible;
						break;
					
					case State.Land:
						animator.enabled			= true;
						animator.Play(animStateLandID, 0, 0);
						animator.Update(0f);
						break;
					
					case State.Lift:
						animator.enabled			= true;
						animator.Play(animStateLiftID, 0, 0);
						animator.Update(0f);
						break;
				}
			}
			
			// Restores the route only after the Flying branch has enabled the agent.
			if (state == State.Flying)
			{
				navAgent.destination		= _loadedNavAgentDestination;
				navAgent.velocity			= _loadedNavAgentVelocity;
			}
		}
		else
		{
			DisableFlyEffects();
		}
	}
	
	#endregion - SAVE LOAD -
	
	
	/// <summary>
	/// Listed in flight order: dock or ground, lift animation, climb, flight, descent, land
	/// animation.
	/// </summary>
	private enum State
	{
		Docked,
		Grounded,
		Lift,
		Lifting,
		Flying,
		Landing,
		Land,
	}
	private enum MovingState
	{
		ToDock,
		ToDeploy,
		ToDockStopped,
	}
}
