/*
 * Throws a volcanic rock on a repeating cycle. After a random delay measured against GameLogic
 * playTime, it picks a ground point in a ring around the spawn point, scales one reused rock
 * object at random and launches it as a ballistic projectile. The projectile's hit callback shows
 * the explosion and raises the impact event, and its disable callback prepares the next rock, so
 * the loop started by Init keeps running. HandleVictimsHit turns structure hits into an alert.
 * Saving stores enough to resume the wait, resume the flight or start a fresh rock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class Volcano : MonoBehaviour, IShooter, ISaveLoad
{
	[Header("Volcano")]
	[SerializeField]
	private Transform _SpawnPoint;

	[SerializeField]
	[Range(1f, 89f)]
	[Tooltip("Angle at which volcano throws rocks.")]
	private float _spawnAngle = 60f;

	[SerializeField]
	private GameObject _RockHandlerPrefab;

	[SerializeField]
	[Tooltip("Shortest time in seconds between two rock spawns.")]
	private float _minSpawnRate;

	[SerializeField]
	[Tooltip("Longest time in seconds between two rock spawns.")]
	private float _maxSpawnRate;

	[SerializeField]
	[Tooltip("Shortest distance a rock will be thrown.")]
	private float _minDistance;

	[SerializeField]
	[Tooltip("Longest distance a rock will be thrown.")]
	private float _maxDistance;

	[SerializeField]
	[Tooltip("Min scale of the volcanic rock.")]
	private float _minScale;

	[SerializeField]
	[Tooltip("Max scale of the volcanic rock.")]
	private float _maxScale;

	[SerializeField]
	private Sprite sprVolcano;

	public Vector3 RockPosition
	{
		get
		{
			return _VolcanicRock.transform.position;
		}
	}

	public event Action<Vector3> OnVolcanicRockImpact;

	public event Action OnStructureHitByVolcano;

	private GameObject _VolcanicRock;

	private double _VolcanoSpawnTime;

	private ITargetable _impactPosition;

	private bool testing;

	private BulletDamagerDamage _BulletDamagerDamage;

	private BulletDamagerDamage _BulletDamagerDamagePrefab;

	private BulletDamageAreaSphere _BulletDamageAreaSphere;

	private BulletDamageAreaSphere _BulletDamageAreaSpherePrefab;

	private BulletProjectileBallistic _BulletProjectileBallistic;

	private GameObject _Volcano_Explode;

	private GameObject _Volcano_Boulder;

	private GameObject _Volcano_Trail;

	private float _rockScale_Save;

	private bool _rockHit_Save;

	public void Init(bool gameLoading)
	{
		// The prefab is deactivated first so the instantiated copy starts inactive until
		// SpawnVolcanicRock turns it on.
		_RockHandlerPrefab.SetActive(false);
		_VolcanicRock = UnityEngine.Object.Instantiate(_RockHandlerPrefab);
		_VolcanicRock.name = _RockHandlerPrefab.name;
		_VolcanicRock.transform.parent = base.gameObject.transform;
		_BulletDamagerDamage = _VolcanicRock.GetComponent<BulletDamagerDamage>();
		// Prefab components are kept as unscaled reference values, which each spawn multiplies by
		// the rock scale.
		_BulletDamagerDamagePrefab = _RockHandlerPrefab.GetComponent<BulletDamagerDamage>();
		_BulletDamageAreaSphere = _VolcanicRock.GetComponent<BulletDamageAreaSphere>();
		_BulletDamageAreaSpherePrefab = _RockHandlerPrefab.GetComponent<BulletDamageAreaSphere>();
		_BulletProjectileBallistic = _VolcanicRock.GetComponent<BulletProjectileBallistic>();
		_Volcano_Explode = _VolcanicRock.transform.Find("Volcano_Explode").gameObject;
		_Volcano_Boulder = _VolcanicRock.transform.Find("Volcano_Boulder").gameObject;
		_Volcano_Trail = _VolcanicRock.transform.Find("Volcano_Trail").gameObject;
		// _rockHit_Save stays true from impact until the projectile is disabled; a save taken in
		// that window makes OnLoadFinished start a new rock.
		_BulletProjectileBallistic.OnBulletHit += delegate(BulletProjectileBallistic obj, bool anyHits)
		{
			_rockHit_Save = true;
			if (anyHits)
			{
				GameLogic.instance.uiTipsonManager.FireAction(UITipsonManager.ETipsonAction.Angry);
			}
			if (this.OnVolcanicRockImpact != null)
			{
				this.OnVolcanicRockImpact(obj.transform.position);
			}
			_Volcano_Explode.SetActive(true);
			_Volcano_Boulder.SetActive(false);
			obj.BallisticsDeactivate();
			GameLogic.instance.mainCamera.ShakeCamera(_VolcanicRock.transform.position, 1f);
		};
		// Disabling the projectile closes the cycle by scheduling the next rock.
		_BulletProjectileBallistic.OnBulletDisable += delegate
		{
			_Volcano_Trail.SetActive(false);
			_rockHit_Save = false;
			PrepareVolcanicRock();
		};
		// The rock is deactivated rather than destroyed, so the same object is reused for every
		// throw.
		_BulletProjectileBallistic.destroyFunction = delegate(GameObject obj)
		{
			obj.SetActive(false);
		};
		// A TargetDummy on a child object serves as the aim target, and CreateImpactPosition moves
		// it before each throw.
		GameObject impactPositionObject = new GameObject("ImpactPosition");
		impactPositionObject.transform.parent = base.gameObject.transform;
		_impactPosition = impactPositionObject.AddComponent<TargetDummy>();
		_BulletProjectileBallistic.Init(_spawnAngle, this, _impactPosition);
		if (!gameLoading)
		{
			PrepareVolcanicRock();
		}
	}

	private void PrepareVolcanicRock()
	{
		// The spawn time is absolute playTime, so it can be saved and compared after loading: with
		// playTime 300 and a roll of 45, the rock launches at 345.
		_VolcanoSpawnTime = UnityEngine.Random.Range(_minSpawnRate, _maxSpawnRate) + GameLogic.instance.playTime;
		if (testing)
		{
			_VolcanoSpawnTime = GameLogic.instance.playTime + 1.0;
		}
		CreateImpactPosition();
		_BulletProjectileBallistic.Init(_spawnAngle, this, _impactPosition);
		CoroutineHelper.CheckedStartCoroutine(this, () => SpawnCoroutine(_VolcanoSpawnTime));
	}

	private void CreateImpactPosition()
	{
		// Rejection sampling over a ring: points drawn from a disc of radius _maxDistance are
		// drawn again while they lie closer than _minDistance. With min 50 and max 200, a draw of
		// (30, 20), about 36 away, is rejected. The loop only ends if _minDistance is at most
		// _maxDistance.
		Vector2 vector;
		do
		{
			vector = UnityEngine.Random.insideUnitCircle * _maxDistance;
		}
		while (vector.sqrMagnitude < _minDistance * _minDistance);
		// The offset is applied on X and Z at the spawn point's height, then dropped onto the
		// terrain by raycast.
		Vector3 position = new Vector3(_SpawnPoint.position.x + vector.x, _SpawnPoint.position.y, _SpawnPoint.position.z + vector.y);
		_impactPosition.aimTarget.transform.position = GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, position);
	}

	private IEnumerator SpawnCoroutine(double spawnTime)
	{
		// The wait repeats until playTime reaches the spawn time, and it also pauses while the
		// game is loading or saving.
		while (spawnTime > GameLogic.instance.playTime)
		{
			yield return new WaitForSeconds((float)(spawnTime - GameLogic.instance.playTime));
			if (GameLogic.isLoadingSaving)
			{
				yield return new WaitWhileLoadingSaving();
			}
		}
		SpawnVolcanicRock();
	}

	private void SpawnVolcanicRock()
	{
		_Volcano_Boulder.SetActive(true);
		_Volcano_Trail.SetActive(true);
		_Volcano_Explode.SetActive(false);
		// One scale drives size, damage and blast radius together from the prefab values: with
		// scale 1.5, a prefab damage of 100 and a radius of 10 become 150 and 15. The scale is
		// saved so an in-flight rock can be rebuilt.
		_rockScale_Save = UnityEngine.Random.Range(_minScale, _maxScale);
		_VolcanicRock.transform.localScale = _RockHandlerPrefab.transform.localScale * _rockScale_Save;
		_BulletDamagerDamage.amount = _BulletDamagerDamagePrefab.damage.amount * _rockScale_Save;
		_BulletDamageAreaSphere.radius = _BulletDamageAreaSpherePrefab.radius * _rockScale_Save;
		if (testing)
		{
			// In testing mode the rock always aims at a fixed offset from the spawn point.
			_impactPosition.aimTarget.transform.position = GameLogic.instance.navigationManager.GetGroundPoint(NavigationManager.SamplingType.TerrainRaycast, _SpawnPoint.transform.position + new Vector3(-40f, 0f, 200f));
		}
		_BulletProjectileBallistic.Init(_spawnAngle, this, _impactPosition);
		_VolcanicRock.SetActive(true);
		GameLogic.instance.mainCamera.ShakeCamera(_SpawnPoint.position, 0.5f);
	}

	/// <summary>
	/// Testing also cuts the next delay to one second in PrepareVolcanicRock.
	/// </summary>
	public void SetTesting(bool testing)
	{
		this.testing = testing;
	}

	public Transform GetSpawnPoint(int index = 1)
	{
		return _SpawnPoint;
	}

	public void HandleVictimsHit(IEnumerable<IHealth> victimsHit)
	{
		// The alert goes out only when at least one structure was hit and no hit structure is
		// dead. A single dead structure suppresses it even if others survived, so victims [alive
		// structure, dead structure] report nothing. Victims that are not structures are ignored.
		bool reportImpact = false;
		foreach (IHealth item in victimsHit)
		{
			if (!(item is StructureController))
			{
				continue;
			}
			reportImpact = true;
			if (!((StructureController)item).IsAlive())
			{
				reportImpact = false;
				break;
			}
		}
		if (reportImpact)
		{
			MessageManager.instance.AddMessage(ScriptLocalization.Get("Alerts/VolcanoImpactHeader"), ScriptLocalization.Get("Alerts/VolcanoImpactBody"), _VolcanicRock.transform.position, sprVolcano);
			GameLogic.instance.miniMapRenderer.ShowWarning(_VolcanicRock.transform);
			if (this.OnStructureHitByVolcano != null)
			{
				this.OnStructureHitByVolcano();
			}
		}
	}

	public void BulletDeactivated(BulletControllerBase bullet)
	{
	}

	public void SaveGame(ISaveLoadContext ctx)
	{
		// Spawn time and aim are needed only while the rock has not hit, because after a hit
		// OnLoadFinished starts a new rock. The scale is always saved.
		ctx.Custom("_rockHit_Save", _rockHit_Save);
		if (!_rockHit_Save)
		{
			ctx.Custom("_VolcanoSpawnTime", _VolcanoSpawnTime);
			ctx.Trans("impactPosition", _impactPosition.aimTarget, true, false, false);
		}
		ctx.Custom("_rockScale_Save", _rockScale_Save);
	}

	public void LoadGame(ISaveLoadContext ctx)
	{
		// Reads in the same conditional order as SaveGame, so the keys line up.
		_rockHit_Save = (bool)ctx.Custom("_rockHit_Save");
		if (!_rockHit_Save)
		{
			_VolcanoSpawnTime = (double)ctx.Custom("_VolcanoSpawnTime");
			ctx.Trans("impactPosition", _impactPosition.aimTarget, true, false, false);
		}
		_rockScale_Save = (float)ctx.Custom("_rockScale_Save");
	}

	public void OnLoadFinished()
	{
		if (!_rockHit_Save)
		{
			// If the spawn time is still ahead, waiting resumes. Otherwise the rock was already
			// launched, so its look and scaled damage are restored and the projectile resumes its
			// flight.
			if (_VolcanoSpawnTime > GameLogic.instance.playTime)
			{
				_BulletProjectileBallistic.Init(_spawnAngle, this, _impactPosition);
				CoroutineHelper.CheckedStartCoroutine(this, () => SpawnCoroutine(_VolcanoSpawnTime));
			}
			else
			{
				_Volcano_Boulder.SetActive(true);
				_Volcano_Trail.SetActive(true);
				_Volcano_Explode.SetActive(false);
				_VolcanicRock.transform.localScale = _RockHandlerPrefab.transform.localScale * _rockScale_Save;
				_BulletDamagerDamage.amount = _BulletDamagerDamagePrefab.damage.amount * _rockScale_Save;
				_BulletDamageAreaSphere.radius = _BulletDamageAreaSpherePrefab.radius * _rockScale_Save;
				_BulletProjectileBallistic.OnLoadFinished();
			}
		}
		else
		{
			PrepareVolcanicRock();
		}
	}
}
