/*
 * Runs a building that spends resources to build a missile over time, opens a hatch, and then
 * launches the missile at a target position. A missile moves through the states Idle,
 * BuildingMissile, PreparingForLaunch, ReadyToLaunch and Launching, and returns to Idle when its
 * explosion ends. BuildMissile starts a countdown in Update, and the building reaches
 * PreparingForLaunch when the countdown runs out. It becomes ReadyToLaunch only in
 * OnAnimatorStateEnterOpenIdle. Changes in operational state, visibility, death and recycling
 * adjust the hatch animation, the looping printing sound and a flight obstacle. Save and load
 * write the state directly rather than through the property setter.
 */
using UnityEngine;
using System;
using Extensions.UnityEngine;
using AL.SoundManager;

public class ObliteratorController : BuildingController
{
	public enum EState
	{
		None,
		Idle,
		BuildingMissile,
		PreparingForLaunch,
		ReadyToLaunch,
		Launching,
	}
	/// <summary>
	/// Acts only on a real change. It fires the stop or start building events when leaving or
	/// entering BuildingMissile, and posts an alert on the BuildingMissile to PreparingForLaunch
	/// step. It raises OnStateChanged after _state holds the new value.
	/// </summary>
	public ObliteratorController.EState obliteratorState
	{
		get { return _state; }
		private set
		{
			if (_state != value)
			{
				if (_state == ObliteratorController.EState.BuildingMissile)
				{
					if (onStopBuildingMissile != null)
						onStopBuildingMissile.Invoke();
				}
				else if (value == ObliteratorController.EState.BuildingMissile)
				{
					if (onStartBuildingMissile != null)
						onStartBuildingMissile.Invoke();
				}
				if (_state == ObliteratorController.EState.BuildingMissile && value == ObliteratorController.EState.PreparingForLaunch)
					MessageManager.instance.AddMessage(I2.Loc.ScriptLocalization.Get("Alerts/MissileReadyHeader"), I2.Loc.ScriptLocalization.Get("Alerts/MissileReadyBody"), gameObject, settings.icon);
				_state = value;
				if (OnStateChanged != null)
					OnStateChanged(this, _state);
			}
		}
	}

	public float buildTimeLeft { get { return _buildTimer; } }
	/// <summary>
	/// Progress from 0 to 1; for example, a 60 second build with 15 seconds left gives 1 - 15/60 =
	/// 0.75.
	/// </summary>
	public float missleBuildRatio { get { return 1 - (_buildTimer / obliteratorSubsettings.MissileBuildTime); } }
	public float blastRadius { get { return _Missile.blastRadius; } }


	public event Action<ObliteratorController, ObliteratorController.EState> OnStateChanged;
	public event Action<ObliteratorController> OnBuildTimeChanged;


	/// <summary>
	/// Overridden with an empty body, so the base Start logic does not run for this building.
	/// </summary>
	protected override void Start()
	{
		
	}

	public override void Init(bool gameLoading, Player player, NavigationManager navigationManager, SectorManager sectorManager, StructureSettings settings, bool isBeingPrinted)
	{
		base.Init(gameLoading, player, navigationManager, sectorManager, settings, isBeingPrinted);


		obliteratorSubsettings = settings.GetSubsettings<ObliteratorSubsettings>();


		// One missile instance is created per building and kept inactive under the platform at
		// zero offset; it is reused for every build.
		_Missile = _MissilePrefab.gameObject.InstantiateInactive().GetComponent<MissileController>();
		_Missile.transform.parent = _Platform;
		_Missile.transform.localPosition = Vector3.zero;
		_Missile.transform.localRotation = Quaternion.identity;
		_Missile.Init();
		// Lets the end of an explosion return this building to Idle.
		_Missile.OnExplosionEnd += OnExplosionEnd_Handler;


		UnsetFlightObstacle();


		// Update only runs while a missile is being built; BuildMissile and regaining operation
		// turn it back on.
		enabled = false;
	}

	private void Update()
	{
		if (GameLogic.isLoadingSaving)
			return;

		// The fast build flag makes the countdown run 200 times faster.
		float dt = player.structures.fastMissileBuildTime ? Time.deltaTime * 200 : Time.deltaTime;
		_buildTimer -= dt;
		// On completion the missile is marked built, the hatch starts opening, the sound stops and
		// Update switches off.
		if (_buildTimer <= 0)
		{
			_Missile.MissileBuilt();
			obliteratorState = ObliteratorController.EState.PreparingForLaunch;
			OpenObliterator();
			StopPrintingSound();
			enabled = false;
		}
		else if (OnBuildTimeChanged != null)
		{
			// Fires only when the whole-second part changes; for example, 10.2 falling by 0.3 to
			// 9.9 gives 10 and 9, so listeners are notified.
			int prevTimerSec = (int)(_buildTimer + dt);
			int curTimerSec = (int)_buildTimer;
			if (prevTimerSec != curTimerSec)
				OnBuildTimeChanged(this);
		}
	}

	public bool CanBuildMissile()
	{
		// BuildMissile itself checks only the state and the resource request.
		return obliteratorState == ObliteratorController.EState.Idle && isOperational && player.resources.AreUsableResourcesAvailable(obliteratorSubsettings.MissileCost);
	}

	public bool BuildMissile()
	{
		if (obliteratorState == ObliteratorController.EState.Idle)
		{
			// Resources are taken only when the request succeeds; on failure the state stays Idle
			// and false is returned.
			if (player.resources.RequestUsableResources(obliteratorSubsettings.MissileCost))
			{
				_buildTimer = obliteratorSubsettings.MissileBuildTime;
				obliteratorState = ObliteratorController.EState.BuildingMissile;
				StartPrintingSound();
				enabled = true;
				return true;
			}
		}

		return false;
	}

	public bool LaunchMissile(Vector3 targetPosition)
	{
		// Launching is allowed only after the hatch has fully opened (ReadyToLaunch).
		if (obliteratorState == ObliteratorController.EState.ReadyToLaunch)
		{
			_Missile.Launch(targetPosition);
			obliteratorState = ObliteratorController.EState.Launching;
			CloseObliterator();
			if (onNoLongerReadyToLaunch != null)
				onNoLongerReadyToLaunch.Invoke();

			_Highliter.ReinitMaterials();

			return true;
		}

		return false;
	}

	public bool CanLaunchMissile()
	{
		return obliteratorState == ObliteratorController.EState.ReadyToLaunch;
	}

	public bool CanTargetPosition(Vector3 targetPosition)
	{
		return true;
	}
	
	
	/// <summary>
	/// Puts the missile back on the platform at zero offset so the next build starts from the same
	/// pose.
	/// </summary>
	void OnExplosionEnd_Handler()
	{
		obliteratorState = ObliteratorController.EState.Idle;
		_Missile.transform.parent = _Platform;
		_Missile.transform.localPosition = Vector3.zero;
		_Missile.transform.localRotation = Quaternion.identity;

		_Highliter.ReinitMaterials();
	}

	protected override void OnIsOperationalChanged(bool isOperational)
	{
		base.OnIsOperationalChanged(isOperational);


		// When the building stops operating, an open or opening hatch closes and the state falls
		// back to PreparingForLaunch. Regaining operation reopens the hatch, and
		// OnAnimatorStateEnterOpenIdle must run again before a launch is possible.
		if (!isOperational)
		{
			if (obliteratorState == ObliteratorController.EState.ReadyToLaunch)
			{
				if (onNoLongerReadyToLaunch != null)
					onNoLongerReadyToLaunch.Invoke();
			}
			if (IsAlive())
			{
				if (obliteratorState == ObliteratorController.EState.ReadyToLaunch || obliteratorState == ObliteratorController.EState.PreparingForLaunch)
				{
					CloseObliterator();
					obliteratorState = ObliteratorController.EState.PreparingForLaunch;
				}
			}
			// A build in progress is paused, not reset: _buildTimer keeps its value while Update
			// is off.
			StopPrintingSound();
			enabled = false;
		}
		else
		{
			if (obliteratorState == ObliteratorController.EState.PreparingForLaunch || obliteratorState == ObliteratorController.EState.ReadyToLaunch)
			{
				OpenObliterator();
			}
			else if (obliteratorState == ObliteratorController.EState.BuildingMissile)
			{
				StartPrintingSound();
				enabled = true;
			}
		}
	}

	protected override void UpdateShowingIsOperational()
	{
		if (!isOperational && IsAlive() && IsOnGround())
		{
			// While a non-idle animation is still running, it is left to play at normal speed;
			// OnAnimatorStateEnterIdle applies the base handling once idle is reached.
			if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != animStateIdleID)
				animator.speed = 1;
			else
				base.UpdateShowingIsOperational();
		}
		else
			base.UpdateShowingIsOperational();
	}
	private void OpenObliterator()
	{
		animator.enabled = true;
		// Only sets the animator parameter; the state changes when the open idle animation state
		// is entered.
		animator.SetBool(animOpenedHash, true);

		if (_HatchOpeningSound != null)
			SoundManager.instance.PlaySoundEffect(_HatchOpeningSound.name, transform.position);

		if (onHatchOpening != null)
			onHatchOpening.Invoke();
	}

	private void CloseObliterator()
	{
		animator.enabled = true;
		animator.SetBool(animOpenedHash, false);

		if (onHatchClosing != null)
			onHatchClosing.Invoke();
	}

	protected override void OnStructureMoverIsOnGroundChanged()
	{
		base.OnStructureMoverIsOnGroundChanged();
		RefreshFlightObstacle();
	}

	void SetFlightObstacle()
	{
		Vector3 pos = _FlightObstacle.transform.position;
		// Lifts the obstacle to the flying navmesh height before activating it.
		pos.y = navigationManager.GetFlyingNavMeshHeight();
		_FlightObstacle.transform.position = pos;
		_FlightObstacle.SetActive(true);
	}

	void UnsetFlightObstacle()
	{
		_FlightObstacle.SetActive(false);
	}

	void RefreshFlightObstacle()
	{
		// The obstacle stays active only for a living, grounded building that is neither marked
		// for nor undergoing recycling.
		if (IsAlive() && IsOnGround() && !isMarkedForRecycling && !isBeingRecycled)
			SetFlightObstacle();
		else
			UnsetFlightObstacle();
	}

	protected override void OnDied()
	{
		base.OnDied();

		RefreshFlightObstacle();

		// Unsubscribed first so that the missile's explosion cannot set a dead building back to
		// Idle.
		_Missile.OnExplosionEnd -= OnExplosionEnd_Handler;

		// A missile still in the hatch self-destructs; one in flight is removed after its
		// explosion.
		if (_state == ObliteratorController.EState.ReadyToLaunch || _state == ObliteratorController.EState.PreparingForLaunch)
			_Missile.SelfDestructMissile();
		else if (_state == ObliteratorController.EState.Launching)
			_Missile.RemoveAfterExplosion();
	}

	private void StartPrintingSound()
	{
		// The null check keeps a second looping sound from starting; the stored source is what
		// StopPrintingSound stops.
		if (_PrintingAudioSource == null)
		{
			if (_MissilePrintingSound != null)
				_PrintingAudioSource = SoundManager.instance.PlaySoundEffectReference(_MissilePrintingSound.name, transform.position, true);
		}

	}
	private void StopPrintingSound()
	{
		// If the sound manager no longer exists, the reference is kept and nothing is stopped.
		if (_PrintingAudioSource != null && SoundManager.instanceExists)
		{
			SoundManager.instance.StopSoundEffect(_PrintingAudioSource);
			_PrintingAudioSource = null;
		}
	}

	protected override void CreateHighlighter()
	{
		_Highliter = new UnitHighlightingSwitchController(this, gameObject);
	}

	#region recycling


	protected override void OnRecyclingStart()
	{
		base.OnRecyclingStart();

		RefreshFlightObstacle();
	}


	protected override void OnIsMarkedForRecyclingChanged()
	{
		base.OnIsMarkedForRecyclingChanged();

		RefreshFlightObstacle();
	}

	#endregion


	/// <summary>
	/// Hashes are computed once from the string constants declared near the end of the class.
	/// </summary>
	protected static int animOpenedHash = Animator.StringToHash(ANIM_OPENED_NAME);
	protected static int animStateOpenIdleHash = Animator.StringToHash(ANIM_STATE_OPEN_IDLE_NAME);

	[SerializeField]
	private GameObject _FlightObstacle;

	[SerializeField]
	[Header("Missile")]
	private Transform _Platform;
	[SerializeField]
	private MissileController _MissilePrefab;

	[SerializeField]
	[Header("Sounds")]
	private AudioClip _ReadyToLaunchSound;
	[SerializeField]
	private AudioClip _ReadyToLaunchVoice;
	[SerializeField]
	private AudioClip _MissilePrintingSound;
	[SerializeField]
	private AudioClip _HatchOpeningSound;

	[SerializeField]
	[Header("Obliterator events")]
	private UnityEngine.Events.UnityEvent onStartBuildingMissile;
	[SerializeField]
	private UnityEngine.Events.UnityEvent onStopBuildingMissile;
	[SerializeField]
	private UnityEngine.Events.UnityEvent onReadyToLaunch;
	[SerializeField]
	private UnityEngine.Events.UnityEvent onNoLongerReadyToLaunch;
	[SerializeField]
	private UnityEngine.Events.UnityEvent onHatchOpening;
	[SerializeField]
	private UnityEngine.Events.UnityEvent onHatchClosing;


	public ObliteratorSubsettings obliteratorSubsettings { get; private set; }

	/// <summary>
	/// Written directly during load, so no events fire for the restored value.
	/// </summary>
	private ObliteratorController.EState _state = ObliteratorController.EState.Idle;
	private float _buildTimer;
	private MissileController _Missile;
	private UnitHighlightingSwitchController _Highliter;
	private AudioSource _PrintingAudioSource;


	#region LevelObjectManager


	public void OnAnimatorStateEnterOpenIdle()
	{
		if (isOperational)
		{
			// The voice and sound play once per arrival in ReadyToLaunch, but onReadyToLaunch
			// fires on every entry while operational.
			if (obliteratorState != ObliteratorController.EState.ReadyToLaunch)
			{
				obliteratorState = ObliteratorController.EState.ReadyToLaunch;

				SoundManager.instance.PlaySoundEffect(_ReadyToLaunchVoice.name);
				SoundManager.instance.PlaySoundEffect(_ReadyToLaunchSound.name, transform.position);
			}

			// Stops the animator off-screen once the hatch is open; OnRendererBecameVisible
			// restarts it.
			if (!rendererEvents.isVisible && animator.GetBool(animOpenedHash))
				animator.enabled = false;

			if (onReadyToLaunch != null)
				onReadyToLaunch.Invoke();
		}
	}

	public void OnAnimatorStateEnterIdle()
	{
		// Completes the deferred base handling from UpdateShowingIsOperational once the closed
		// idle state is reached.
		if (!isOperational)
			base.UpdateShowingIsOperational();

		if (!rendererEvents.isVisible && !animator.GetBool(animOpenedHash))
			animator.enabled = false;
	}

	protected override void OnRendererBecameVisible()
	{
		// Only acts if the animator was stopped. Being printed freezes the birth state at its
		// first frame. When operational, the building jumps straight to the closed or open idle
		// state at a random point in that state.
		if (!animator.enabled)
		{
			ResetHit();

			animator.enabled = true;

			if (isBeingPrinted)
			{
				animator.Play(animStateBirthID, 0, 0);
				animator.Update(0);
				animator.speed = 0;
			}
			else if (isOperational)
			{
				if (obliteratorState == ObliteratorController.EState.Idle
					|| obliteratorState == ObliteratorController.EState.BuildingMissile
					|| obliteratorState == ObliteratorController.EState.Launching)
				{
					animator.Play(animStateIdleID, 0, UnityEngine.Random.Range(0.0f, 1.0f));
					animator.Update(0);
				}
				else
				{
					animator.Play(animStateOpenIdleHash, 0, UnityEngine.Random.Range(0.0f, 1.0f));
					animator.Update(0);
				}
			}
		}
	}

	protected override void OnRendererBecameInvisible()
	{
		// Only stable states stop the animator; PreparingForLaunch and Launching keep animating so
		// the hatch can finish moving.
		if (obliteratorState == ObliteratorController.EState.ReadyToLaunch
			|| obliteratorState == ObliteratorController.EState.Idle
			|| obliteratorState == ObliteratorController.EState.BuildingMissile)
			animator.enabled = false;
	}
	#region SaveLoad

	protected override void DoSaveGame(ISaveLoadContext ctx)
	{
		base.DoSaveGame(ctx);

		ctx.Custom("_state", _state);
		ctx.Custom("_buildTimer", _buildTimer);

		ctx.Custom("enabled", this.enabled);
		ctx.Custom("animatorEnabled", animator.enabled);
		ctx.Custom(ANIM_OPENED_NAME, animator.GetBool(animOpenedHash));
		// Clip and time are stored only for a running animator; load reads them back only under
		// the same condition.
		if (animator.enabled)
		{
			_animatorClip_Save = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
			_animatorTime_Save = animator.GetCurrentAnimatorStateInfo(0).normalizedTime;
			ctx.Custom("_animatorClip_Save", _animatorClip_Save);
			ctx.Custom("_animatorTime_Save", _animatorTime_Save);
		}

		// The missile's state is saved with the "_fix_" key prefix, and DoLoadGame reads it back
		// with the same prefix.
		_Missile.SaveGame(ctx, "_fix_");
	}

	protected override void DoLoadGame(ISaveLoadContext ctx)
	{
		base.DoLoadGame(ctx);

		_state = (ObliteratorController.EState)ctx.Custom("_state");
		_buildTimer = (float)ctx.Custom("_buildTimer");

		enabled = (bool)ctx.Custom("enabled");
		// The animator is switched on before SetBool and switched off again if it was saved
		// stopped.
		animator.enabled = true;
		animator.SetBool(animOpenedHash, (bool)ctx.Custom(ANIM_OPENED_NAME));
		if ((bool)ctx.Custom("animatorEnabled"))
		{
			_animatorClip_Save = (int)ctx.Custom("_animatorClip_Save");
			_animatorTime_Save = (float)ctx.Custom("_animatorTime_Save");
		}
		else
		{
			animator.enabled = false;
		}

		_Missile.LoadGame(ctx, "_fix_");

		// Because _state was set directly, the start building event is invoked here by hand.
		if (obliteratorState == ObliteratorController.EState.BuildingMissile && onStartBuildingMissile != null)
			onStartBuildingMissile.Invoke();

	}

	protected override void DoLoadGameAnimator()
	{
		if (animator.enabled)
		{
			// Resumes the saved animation state at its saved normalized time.
			animator.Play(_animatorClip_Save, 0, _animatorTime_Save);
			animator.Update(0);
		}
		else
			base.DoLoadGameAnimator();
	}

	protected override void DoOnLoadFinished()
	{
		base.DoOnLoadFinished();

		RefreshFlightObstacle();

		// Update is enabled only while building, so an enabled controller after load means the
		// printing sound must restart.
		if (this.enabled)
			StartPrintingSound();

		if (_state == ObliteratorController.EState.Launching)
			_Highliter.ReinitMaterials();

    }

	protected const string ANIM_OPENED_NAME = "opened";
	protected const string ANIM_STATE_OPEN_IDLE_NAME = "OpenIdle";

	int _animatorClip_Save = 0;
	float _animatorTime_Save = 0;

	#endregion

	#endregion
}
