/*
 * Runs a recurring flood as a timer-driven state machine in InnerUpdate. It waits a random
 * interval, raises the FloodWater-tagged object to a target height, holds it there for a random
 * duration, lowers it again and draws the next interval. A child damager object holds spray
 * shooters and damage boxes; the damagers are switched on only while the water stands above the
 * damage height. The damage boxes decide whether a warning icon, an alert and the first-damage
 * event are raised. Init must run before InnerUpdate; on load, LoadGame restores the timers and
 * OnLoadFinished rebuilds the sprays, warning icon and damager state from them.
 */
using System;
using System.Collections.Generic;
using AL.SoundManager;
using I2.Loc;
using UnityEngine;

public class Flood : MonoBehaviour, IShooter, ISaveLoad
{
	[Header("Flood")]
	[SerializeField]
	private GameObject _FloodWatersDamagerPrefab;

	[SerializeField]
	[Tooltip("Height of the flood.")]
	private float _floodHeight;

	[SerializeField]
	[Tooltip("How fast the flood rises in meters per second.")]
	private float _floodRisingSpeed;

	[SerializeField]
	[Tooltip("Min flood duration at its peak in seconds.")]
	private float _minFloodDuration;

	[SerializeField]
	[Tooltip("Max flood duration at its peak in seconds.")]
	private float _maxFloodDuration;

	[SerializeField]
	[Tooltip("Min time between two floods in seconds.")]
	private float _minBetweenFloodTime;

	[SerializeField]
	[Tooltip("Max time between two floods in seconds.")]
	private float _maxBetweenFloodTime;

	[SerializeField]
	[Tooltip("How many seconds befor the flood, the flood warning is shown.")]
	private float _warningTime = 10f;

	[Tooltip("Height at which the flood starts damaging buildings in the canyon.")]
	[SerializeField]
	private float _damageFloodHeight;

	[SerializeField]
	[Tooltip("Target camera position when flooding message is clicked.")]
	private Transform _FloodMessageLocation;

	[SerializeField]
	private Sprite sprFlood;

	[SerializeField]
	private AudioClip _FloodingWarningSound;

	public event Action<float> OnFloodStarted;

	public event Action OnFirstStructureDamagedByFlood;

	public event Action OnFloodEnded;

	private GameObject _FloodWaters;

	private GameObject _FloodWatersDamager;

	private Vector3 _normalWaterPosition;

	private EFloodStatus _floodStatus;

	private float _floodTimer;

	private float _betweenFloodTime;

	private float _floodDuration;

	private float _floodedTime;

	private Vector3 _targetWaterPosition;

	private bool _floodingDisabled;

	private object _WarningIconIndex;

	private bool _showMessageChecked;

	private GameObject _Damagers;

	private Transform[] _SoundPoints;

	private AudioSource[] _FloodAudioSources;

	private BulletControllerSpray[] _SprayArray;

	private BulletDamageAreaBoxFromSource[] _DamageBoxArray;

	private bool _wasStructureDamagedByFlood;

	public Vector3 FloodPosition
	{
		get
		{
			return _FloodMessageLocation.position;
		}
	}

	public bool WasStructureDamagedByFlood
	{
		get
		{
			return _wasStructureDamagedByFlood;
		}
	}

	public void Init(bool gameLoading)
	{
		// Covers a whole cycle at its longest: rise time, recede time and the longest peak. With
		// height 10, speed 2 and max duration 30 this is 10 / 2 * 2 + 30 = 40 seconds, a value
		// later passed to every spray's PreInit.
		_floodedTime = _floodHeight / _floodRisingSpeed * 2f + _maxFloodDuration;
		// The damager, its damage components and its sound points are set up before the water
		// check, so they exist even when flooding ends up disabled.
		_FloodWatersDamager = UnityEngine.Object.Instantiate(_FloodWatersDamagerPrefab);
		_FloodWatersDamager.transform.parent = base.gameObject.transform;
		_betweenFloodTime = UnityEngine.Random.Range(_minBetweenFloodTime, _maxBetweenFloodTime);
		_FloodWaters = GameObject.FindGameObjectWithTag("FloodWater");
		_Damagers = _FloodWatersDamager.transform.Find("Damagers").gameObject;
		_Damagers.SetActive(false);
		_SprayArray = _Damagers.GetComponentsInChildren<BulletControllerSpray>();
		_DamageBoxArray = _Damagers.GetComponentsInChildren<BulletDamageAreaBoxFromSource>();
		Transform transform = _FloodWatersDamager.transform.Find("SoundPoints");
		_SoundPoints = new Transform[transform.childCount];
		for (int i = 0; i < transform.childCount; i++)
		{
			_SoundPoints[i] = transform.GetChild(i);
		}
		// Without a FloodWater-tagged object the flood never runs, and _FloodAudioSources stays
		// null; StopFloodSound checks for that.
		if (_FloodWaters == null)
		{
			_floodingDisabled = true;
			return;
		}
		BulletControllerSpray[] sprayArray = _SprayArray;
		foreach (BulletControllerSpray bulletControllerSpray in sprayArray)
		{
			// Each spray's destroyFunction becomes an empty delegate, so the sprays stay in place
			// and can be set up again on every cycle.
			bulletControllerSpray.destroyFunction = delegate
			{
			};
		}
		// One audio slot per sound point, filled in the same order by PlayFloodSound.
		_FloodAudioSources = new AudioSource[transform.childCount];
		_normalWaterPosition = _FloodWaters.transform.position;
		// The peak position is the resting water position lifted by _floodHeight on Y only.
		_targetWaterPosition = new Vector3(_normalWaterPosition.x, _normalWaterPosition.y + _floodHeight, _normalWaterPosition.z);
		// Structures that land while a flood is under way trigger a fresh damage check through
		// OnStructureLanded_Handler.
		GameLogic.instance.player.structures.landedStructuresStructureAdded += OnStructureLanded_Handler;
		// When loading, the status and timer come from LoadGame instead of being reset here.
		if (!gameLoading)
		{
			_floodStatus = EFloodStatus.Normal;
			_floodTimer = 0f;
		}
	}

	public void InnerUpdate()
	{
		if (_floodingDisabled)
		{
			return;
		}
		switch (_floodStatus)
		{
		case EFloodStatus.Normal:
			_floodTimer += Time.deltaTime;
			// The warning step runs once per cycle, _warningTime seconds before the flood: with a
			// 120 s wait and a 10 s warning it runs at 110 s. If the wait is shorter than the
			// warning time, it runs on the first frame.
			if (!_showMessageChecked && _floodTimer >= _betweenFloodTime - _warningTime)
			{
				_showMessageChecked = true;
				for (int j = 0; j < _SprayArray.Length; j++)
				{
					// Each spray gets its array slot as SpawnIndex and this Flood as shooter;
					// OnLoadFinished repeats the same setup.
					_SprayArray[j].PreInit(float.PositiveInfinity, 0f, (int)_floodedTime, _floodedTime);
					_SprayArray[j].SpawnIndex = j;
					_SprayArray[j].Init(null, this, null);
				}
				ShowMessageWarning(true, true);
			}
			// At flood start, clearing _showMessageChecked rearms the warning for the next cycle,
			// and listeners receive the randomly chosen peak duration.
			if (_floodTimer >= _betweenFloodTime)
			{
				_showMessageChecked = false;
				_floodStatus = EFloodStatus.Flooding;
				_floodTimer = 0f;
				_floodDuration = UnityEngine.Random.Range(_minFloodDuration, _maxFloodDuration);
				PlayFloodSound();
				if (this.OnFloodStarted != null)
				{
					this.OnFloodStarted(_floodDuration);
				}
			}
			break;
		case EFloodStatus.Flooding:
		{
			// MoveTowards never overshoots and returns the target exactly once it is within one
			// step, so the exact equality check below does end the rise.
			_FloodWaters.transform.position = Vector3.MoveTowards(_FloodWaters.transform.position, _targetWaterPosition, _floodRisingSpeed * Time.deltaTime);
			Vector3 position3 = _FloodWaters.transform.position;
			// Damage starts only once the water is _damageFloodHeight or more above its resting
			// level; the activeSelf test keeps this to a single activation.
			if (position3.y - _normalWaterPosition.y >= _damageFloodHeight && !_Damagers.activeSelf)
			{
				_Damagers.SetActive(true);
			}
			Vector3 position4 = _FloodWaters.transform.position;
			if (position4.y == _targetWaterPosition.y)
			{
				_floodStatus = EFloodStatus.Flooded;
				_floodTimer = 0f;
			}
			break;
		}
		case EFloodStatus.Flooded:
			// Holds at the peak for _floodDuration seconds, counted from the moment the target was
			// reached.
			_floodTimer += Time.deltaTime;
			if (_floodTimer >= _floodDuration)
			{
				_floodStatus = EFloodStatus.Receding;
				_floodTimer = 0f;
			}
			break;
		case EFloodStatus.Receding:
		{
			// Recedes at the same speed it rose, and switches damage off once the level is back at
			// _damageFloodHeight or below.
			_FloodWaters.transform.position = Vector3.MoveTowards(_FloodWaters.transform.position, _normalWaterPosition, _floodRisingSpeed * Time.deltaTime);
			Vector3 position = _FloodWaters.transform.position;
			if (position.y - _normalWaterPosition.y <= _damageFloodHeight && _Damagers.activeSelf)
			{
				_Damagers.SetActive(false);
			}
			Vector3 position2 = _FloodWaters.transform.position;
			// Back at rest, a new random wait is drawn, the warning icon is removed and the
			// damaged flag is cleared. This lets ShowMessageWarning act again in the next cycle.
			if (position2.y == _normalWaterPosition.y)
			{
				_floodStatus = EFloodStatus.Normal;
				_floodTimer = 0f;
				_betweenFloodTime = UnityEngine.Random.Range(_minBetweenFloodTime, _maxBetweenFloodTime);
				if (_WarningIconIndex != null)
				{
					GameLogic.instance.miniMapRenderer.RemoveIcon(_WarningIconIndex);
					_WarningIconIndex = null;
				}
				_wasStructureDamagedByFlood = false;
				if (this.OnFloodEnded != null)
				{
					this.OnFloodEnded();
				}
				StopFloodSound();
			}
			break;
		}
		}
	}

	private void OnDestroy()
	{
		// StopFloodSound goes through SoundManager.instance, so it is skipped when no manager
		// instance exists.
		if (SoundManager.instanceExists)
		{
			StopFloodSound();
		}
	}

	private void StopFloodSound()
	{
		if (_FloodAudioSources != null)
		{
			for (int i = 0; i < _FloodAudioSources.Length; i++)
			{
				// Slots are cleared after stopping, so repeated calls stop each source only once.
				if (_FloodAudioSources[i] != null)
				{
					SoundManager.instance.StopSoundEffect(_FloodAudioSources[i]);
					_FloodAudioSources[i] = null;
				}
			}
		}
	}

	private void PlayFloodSound()
	{
		for (int i = 0; i < _SoundPoints.Length; i++)
		{
			_FloodAudioSources[i] = SoundManager.instance.PlaySoundEffectReference("flood", _SoundPoints[i], true);
		}
	}

	/// <summary>
	/// With showWarning true, this acts at most once per cycle: once _WarningIconIndex is set,
	/// later calls return at once until the receding phase removes the icon. Only the first damage
	/// box that reports victims counts. showMessage adds the alert, the warning sound and the
	/// tipson reaction.
	/// </summary>
	private void ShowMessageWarning(bool showMessage, bool showWarning)
	{
		if (_WarningIconIndex != null)
		{
			return;
		}
		for (int i = 0; i < _DamageBoxArray.Length; i++)
		{
			if (_DamageBoxArray[i].AnyVictims())
			{
				if (showWarning)
				{
					_WarningIconIndex = GameLogic.instance.miniMapRenderer.ShowPermanentWarning(_FloodMessageLocation, false);
				}
				_wasStructureDamagedByFlood = true;
				if (this.OnFirstStructureDamagedByFlood != null)
				{
					this.OnFirstStructureDamagedByFlood();
				}
				if (showMessage)
				{
					MessageManager.instance.AddMessage(ScriptLocalization.Get("Alerts/FloodHeader"), ScriptLocalization.Get("Alerts/FloodBody"), _FloodMessageLocation.position, sprFlood);
					// A null name is passed when no warning clip is assigned.
					SoundManager.instance.PlaySoundEffect((!(_FloodingWarningSound == null)) ? _FloodingWarningSound.name : null);
					GameLogic.instance.uiTipsonManager.FireAction(UITipsonManager.ETipsonAction.Angry);
				}
				break;
			}
		}
	}

	private void OnStructureLanded_Handler(PlayerStructures PlayerStructures, IList<StructureController> StructureList, StructureController LandedStructure, int count)
	{
		// In the Normal state the check is left to the warning step in InnerUpdate.
		if (_floodStatus != EFloodStatus.Normal)
		{
			ShowMessageWarning(true, true);
		}
	}

	/// <summary>
	/// Returns the parent of the spray in slot index; the default index 1 needs at least two sprays
	/// to be in range.
	/// </summary>
	public Transform GetSpawnPoint(int index = 1)
	{
		return _SprayArray[index].transform.parent;
	}

	public void HandleVictimsHit(IEnumerable<IHealth> victimsHit)
	{
	}

	public void BulletDeactivated(BulletControllerBase bullet)
	{
	}

	public void SaveGame(ISaveLoadContext ctx)
	{
		// Only the cycle timers and the flag are saved. _floodedTime and the target position are
		// recomputed by Init, and the warning icon and damaged flag are rebuilt by OnLoadFinished.
		ctx.Custom("_floodStatus", _floodStatus);
		ctx.Custom("_floodTimer", _floodTimer);
		ctx.Custom("_betweenFloodTime", _betweenFloodTime);
		ctx.Custom("_floodDuration", _floodDuration);
		ctx.Custom("_showMessageChecked", _showMessageChecked);
		if (_FloodWaters != null)
		{
			ctx.Trans("floodPosition", _FloodWaters.transform, true, false, false);
		}
	}

	public void LoadGame(ISaveLoadContext ctx)
	{
		// Keys and casts must match SaveGame exactly.
		_floodStatus = (EFloodStatus)ctx.Custom("_floodStatus");
		_floodTimer = (float)ctx.Custom("_floodTimer");
		_betweenFloodTime = (float)ctx.Custom("_betweenFloodTime");
		_floodDuration = (float)ctx.Custom("_floodDuration");
		_showMessageChecked = (bool)ctx.Custom("_showMessageChecked");
		if (_FloodWaters != null)
		{
			ctx.Trans("floodPosition", _FloodWaters.transform, true, false, false);
		}
	}

	public void OnLoadFinished()
	{
		for (int i = 0; i < _SprayArray.Length; i++)
		{
			_SprayArray[i].OnLoadFinished();
		}
		// Past the warning point or in the middle of a flood, the warning step in InnerUpdate has
		// already passed, so the sprays are set up here. The icon is then restored without
		// repeating the alert message.
		if (_floodStatus != EFloodStatus.Normal || _floodTimer >= _betweenFloodTime - _warningTime)
		{
			for (int j = 0; j < _SprayArray.Length; j++)
			{
				_SprayArray[j].PreInit(float.PositiveInfinity, 0f, (int)_floodedTime, _floodedTime);
				_SprayArray[j].SpawnIndex = j;
				_SprayArray[j].Init(null, this, null);
			}
			ShowMessageWarning(false, true);
		}
		// Damagers start inactive from Init. Only the Flooding step turns them on by height, so
		// they are switched on here for a save taken at the peak.
		if (_floodStatus == EFloodStatus.Flooded)
		{
			_Damagers.SetActive(true);
		}
	}
}
