/*
 * Holds a prison trap's configuration: prefab, effects, sound clips, trap range and capture
 * ranges, plus pools built at initialization. InitInternal clamps the trap range to be
 * non-negative. It resolves each enemy in the hologram list through the prefab-to-instance
 * dictionary and maps it to a pool for its hologram prefab. It also creates pools for the
 * destination and pointer-destination prefabs. Callers look up hologram pools by enemy settings
 * and get null for enemies without one. Sounds are exposed as clip names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PrisonTrapSettings : BaseSettings
{
	[SerializeField]
	GameObject _prefab;

	[SerializeField]
	EnemyHologramStruct[] _EnemyHologramPrefabs;

	[Header("Effects")]
	[SerializeField]
	Effect _areaEffect;
	[SerializeField]
	Effect _areaOverlapEffect;

	[SerializeField]
	MoveDestination _destinationPrefab;
	[SerializeField]
	UIPointerMoveDestination _pointerDestinationPrefab;

	[SerializeField]
	Effect _prisonTrapRangeEffect;

	[Header("Sounds")]
	[SerializeField]
	AudioClip _TrapAttachSound;
	[SerializeField]
	AudioClip _TrapDetachSound;
	[SerializeField]
	AudioClip _TrapHologramSound;
	[SerializeField]
	AudioClip _TrapOpenSound;
	[SerializeField]
	AudioClip _TrapCloseSound;
	[SerializeField]
	AudioClip _TrapClearBeforeCloseSound;

	[Header("Trapping")]
	[SerializeField]
	float _trapRange = 50;
	[Tooltip("Min and max number of enemies that can walk near a trap without being caught.")]
	[SerializeField]
	Vector2 _captureRange;
	[Tooltip("Min and max number of targeted enemies that can walk near a trap without being caught.")]
	[SerializeField]
	Vector2 _targetedCaptureRange;

	/// <summary>
	/// Filled only by InitInternal when a PoolManager exists; the first entry for an enemy wins,
	/// and later duplicates are skipped.
	/// </summary>
	Dictionary<EnemySettings, Pool> _EnemyHologramPoolsDict = new Dictionary<EnemySettings, Pool>();

	public GameObject prefab { get { return _prefab; } }
	public float trapRange { get { return _trapRange; } }
	public Vector2 CaptureRange { get { return _captureRange; } }
	public Vector2 TargetedCaptureRange { get { return _targetedCaptureRange; } }

	/// <summary>
	/// Lists only enemies that received a pool, so entries with a missing enemy or hologram prefab
	/// are absent.
	/// </summary>
	public IEnumerable<EnemySettings> enemiesWithHolograms { get { return _EnemyHologramPoolsDict.Keys; } }

	public Pool GetEnemyHologramPool(EnemySettings enemyType)
	{
		Pool pool;
		if (_EnemyHologramPoolsDict.TryGetValue(enemyType, out pool))
			return pool;

		return null;
	}

	public Effect areaEffect { get { return _areaEffect; } }
	public Effect areaOverlapEffect { get { return _areaOverlapEffect; } }

	/// <summary>
	/// Both stay null when the matching prefab is not assigned.
	/// </summary>
	public Pool destinationPool { get; private set; }
	public Pool pointerDestinationPool { get; private set; }

	public Effect prisonTrapRangeEffect { get { return _prisonTrapRangeEffect; } }

	/// <summary>
	/// Each sound getter returns the clip's name, or null when no clip is assigned.
	/// </summary>
	public string TrapAttachSound { get { return _TrapAttachSound == null ? null : _TrapAttachSound.name; } }
	public string TrapDetachSound { get { return _TrapDetachSound == null ? null : _TrapDetachSound.name; } }
	public string TrapHologramSound { get { return _TrapHologramSound == null ? null : _TrapHologramSound.name; } }
	public string TrapOpenSound { get { return _TrapOpenSound == null ? null : _TrapOpenSound.name; } }
	public string TrapCloseSound { get { return _TrapCloseSound == null ? null : _TrapCloseSound.name; } }
	public string TrapClearBeforeCloseSound { get { return _TrapClearBeforeCloseSound == null ? null : _TrapClearBeforeCloseSound.name; } }

	public Color MiniMapIconColor { get; set; }

	public float navMeshObstaclesGroundedScale { get; set; }

	protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
	{
		_trapRange = Mathf.Max(0, _trapRange);

		if(PoolManager.instance != null)
		{
			foreach (var s in _EnemyHologramPrefabs)
			{
				// The entry's enemy is overwritten with whatever Resolve returns for it from the
				// prefab-to-instance dictionary.
				s.enemy = Resolve(prefabToInstanceDict, s.enemy);

				if (s.enemy != null && s.hologramPrefab != null && !_EnemyHologramPoolsDict.ContainsKey(s.enemy))
				{
					_EnemyHologramPoolsDict.Add(s.enemy, PoolManager.instance.GetPool(gameObject.scene, s.hologramPrefab));
				}
			}
		}

		if(_destinationPrefab != null)
		{
			destinationPool = PoolManager.instance.GetPool(gameObject.scene, _destinationPrefab.gameObject);
		}

		if (_pointerDestinationPrefab != null)
		{
			pointerDestinationPool = PoolManager.instance.GetPool(gameObject.scene, _pointerDestinationPrefab.gameObject);
		}

		// Reset to -1 on every initialization, the value it holds until other code assigns one
		// through the public setter.
		navMeshObstaclesGroundedScale = -1;
	}

	[Serializable]
	class EnemyHologramStruct
	{
		public EnemySettings enemy;
		public GameObject hologramPrefab;
	}
}
