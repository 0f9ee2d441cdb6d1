using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Settings of one kind of drone (found under "Attachments" in the game settings, by name): the
/// drone prefab and its pool, how close the drone hovers around its target, its flying sound and
/// its levels. The pool exists once InitInternal has run.
/// </summary>
public class DroneSettings : BaseSettings
{
    /// <summary>
    /// One upgrade level of the drone; the drone's model level follows its owner's level.
    /// </summary>
    [Serializable]
    public class LevelData
    {
    }

    [Header("Drone")]
    [SerializeField]
    private GameObject _prefab;

    [Header("Flying")]
    [Tooltip("While the drone's destination stays within the target radius plus this distance, it only wanders around the target.")]
    [SerializeField]
    private float _distanceFromTargetRadiusToMoveCloser = 3f;
    [Tooltip("The drone locks on its target once it is within the target radius plus this horizontal distance.")]
    [SerializeField]
    private float _distanceFromTargetRadiusToLock = 1f;

    [Header("Sounds")]
    [SerializeField]
    private AudioClip _flyingSound;

    [Header("Levels")]
    [SerializeField]
    private List<LevelData> _levels = new List<LevelData>();

    /// <summary>
    /// The drone prefab; it carries a Drone component.
    /// </summary>
    public GameObject prefab { get { return _prefab; } }

    private Pool _pool;

    /// <summary>
    /// Pool of drone instances (made on first use if InitInternal has not run yet), or null when no
    /// prefab is set.
    /// </summary>
    public Pool pool {
        get {
            if (_pool == null && _prefab != null)
            {
                _pool = PoolManager.instance.GetPool(gameObject.scene, _prefab);
            }
            return _pool;
        }
    }

    public float distanceFromTargetRadiusToMoveCloser { get { return _distanceFromTargetRadiusToMoveCloser; } }
    public float distanceFromTargetRadiusToLock { get { return _distanceFromTargetRadiusToLock; } }

    /// <summary>
    /// The sound is exposed by clip name; an unset clip yields null.
    /// </summary>
    public string flyingSound { get { return _flyingSound != null ? _flyingSound.name : null; } }

    /// <summary>
    /// The drone's levels, lowest first. Subclasses with richer level data return theirs.
    /// </summary>
    public virtual IEnumerable<LevelData> levels { get { return _levels; } }

    /// <summary>
    /// Negative distances from the inspector are clamped to zero and the pool of drones is looked
    /// up.
    /// </summary>
    protected override void InitInternal(Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        _distanceFromTargetRadiusToMoveCloser = Mathf.Max(0f, _distanceFromTargetRadiusToMoveCloser);
        _distanceFromTargetRadiusToLock = Mathf.Max(0f, _distanceFromTargetRadiusToLock);

        if (_prefab != null)
        {
            _pool = PoolManager.instance.GetPool(gameObject.scene, _prefab);
        }
    }
}
