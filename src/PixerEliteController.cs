/*
 * Elite enemy controller that can fire a pooled bullet at a chosen spawn point through
 * SpawnStepBullet. Awake registers the enemy in an updater group shared by all instances of this
 * class, then runs the base setup. After that it makes sure spawn points exist and fetches the
 * step-bullet pool when a PoolManager is present.
 */
using UnityEngine;

public class PixerEliteController : EnemyController
{
    [SerializeField]
    [Tooltip("Bullet per step")]
    [Header("Walking - Bullet")]
    private BulletControllerShot _StepBulletPrefab;
    private Pool _StepBulletPool;
    /// <summary>
    /// Static, so a single updater group is created on the first Awake and reused by every later
    /// instance.
    /// </summary>
    private static Updater.IGroup<PixerEliteController> _UpdaterGroup;
    protected override void Awake()
    {
        if (awaked)
        {
            return;
        }
        if (_UpdaterGroup == null)
        {
            _UpdaterGroup = new UpdaterGroupUpdateWhenNotLoadingSaving<PixerEliteController>();
        }
        _UpdaterElementState = _UpdaterGroup.CreateElementState(this);
        base.Awake();
        // When attackType is not Bullet, the spawn points are built here so that SpawnStepBullet
        // can still look them up.
        if (attackType != AttackType.Bullet)
        {
            bulletSpawnPoints = new BulletSpawnPoints(base.gameObject);
        }
        if (PoolManager.tryInstance != null && _StepBulletPrefab != null)
        {
            _StepBulletPool = PoolManager.instance.GetPool(base.gameObject.scene, _StepBulletPrefab.gameObject);
        }
    }
    private void SpawnStepBullet(int bulletSpawnIndex)
    {
        // Spawns nothing unless the spawn point at that index exists and both the prefab and the
        // pool are set. Each spawned bullet receives its spawn index and is initialised with this
        // enemy's bullet settings.
        if ((bool)bulletSpawnPoints.GetBulletSpawnPoint(bulletSpawnIndex) && _StepBulletPrefab != null && _StepBulletPool != null)
        {
            _StepBulletPool.TakeInstance(delegate (GameObject instance)
            {
                BulletControllerBase component = instance.GetComponent<BulletControllerBase>();
                component.SpawnIndex = bulletSpawnIndex;
                component.Init(bulletSettings, this, null);
            });
        }
    }
    /// <summary>
    /// This override is empty, so the base invisibility handling does not run for this enemy.
    /// </summary>
    protected override void OnRendererBecameInvisibleInternal()
    {
    }
}
