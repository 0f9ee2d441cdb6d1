/*
 * Extends building settings with a recycling effect prefab and two sound clips. During settings
 * initialisation it asks the pool manager for a pool of that effect in the settings object's
 * scene.
 */
using UnityEngine;

public class RecycleSettings : BuildingSettings
{
    [Header("Recycling")]
    [SerializeField] private RecycleEffect recycleEffectPrefab;

    [Header("Recyclingf Sounds")]
    [SerializeField] private AudioClip _antimatterBallSound;
    [SerializeField] private AudioClip _recyclingSound;

    public Pool recycleEffectPool { get; private set; }
    /// <summary>
    /// Returns the clip's name rather than the clip itself, or null when no clip is assigned;
    /// recyclingSound works the same way.
    /// </summary>
    public string antimatterBallSound { get { return _antimatterBallSound == null ? null : _antimatterBallSound.name; } }
    public string recyclingSound { get { return _recyclingSound == null ? null : _recyclingSound.name; } }

    protected override void InitInternal(System.Collections.Generic.Dictionary<BaseSettings, BaseSettings> prefabToInstanceDict)
    {
        base.InitInternal(prefabToInstanceDict);

        // Without a prefab no pool is requested and recycleEffectPool stays null, so callers must
        // check it before use.
        if (recycleEffectPrefab != null)
        {
            recycleEffectPool = PoolManager.instance.GetPool(gameObject.scene, recycleEffectPrefab.gameObject);
        }
    }
}
